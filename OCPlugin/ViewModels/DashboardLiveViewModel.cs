/*
 * Polls the latest occupancy log for the selected region about once a second, in an endless loop
 * started from the constructor, and adds every fifth sample to a rolling chart collection. Each
 * poll replaces LatestLog, which feeds the computed occupancy and quarter-band properties and
 * raises their change notifications. A region change or an auth change clears both the logs and
 * LatestLog, and a region change also re-evaluates the commands. The reset and set commands send
 * their request for the selected region to OCApi.
 */
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.WebServer.Types.Requests;
using OCCommon.Services.WebServer.Types.Responses;
using OCCommon.Services.WebServer.Types;
using OCPlugin.Events;
using Prism.Commands;
using Prism.Events;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls;
using Pelco.Phoenix.Common.Extensions;

namespace OCPlugin.ViewModels
{
    internal class DashboardLiveViewModel : BaseViewModel
    {
        private Collections.OccupancyLogRespCollection _logs;
        private OccupancyLogResp _latestLog;

        public DashboardLiveViewModel()
        {
            Logs = new Collections.OccupancyLogRespCollection();

            // Starts at 0 so the set-occupancy input shows a number before the user types one.
            SetOccupancyValue = 0;

            TrackInfoUpdatedCmd = new DelegateCommand<TrackBallInfoEventArgs>(OnTrackInfoUpdated);
            // Each of these three commands can run only while a region is selected;
            // SelectedRegionChanged re-evaluates that through RaiseCanExecuteChanged.
            ResetOccupancyCmd = new DelegateCommand(OnResetOccupancy, () => SelectedRegion != null);
            ResetTotalsCmd = new DelegateCommand(OnResetTotals, () => SelectedRegion != null);
            SetOccupancyCmd = new DelegateCommand(OnSetOccupancy, () => SelectedRegion != null);

            OnSelectedRegionChanged += SelectedRegionChanged;
            // The true argument keeps a strong reference to this subscriber, and the handler runs
            // on the UI thread.
            Aggregator.GetEvent<AuthChanged>().Subscribe(OnAuthChanged, ThreadOption.UIThread, true);

            // Init never returns, so this starts a fire-and-forget polling loop that lasts as long
            // as the process.
            TaskExtensions.RunAsync(Init());
        }

        #region Properties
        private int? _setOccupancyValue;
        public int? SetOccupancyValue
        {
            get => _setOccupancyValue;
            set => SetProperty(ref _setOccupancyValue, value);
        }

        public OccupancyLogResp LatestLog
        {
            get => _latestLog;
            set => SetProperty(ref _latestLog, value, LatestLogChanged);
        }

        public Collections.OccupancyLogRespCollection Logs
        {
            get => _logs;
            set => SetProperty(ref _logs, value);
        }

        public DelegateCommand ResetOccupancyCmd { get; }
        public DelegateCommand ResetTotalsCmd { get; }
        public DelegateCommand SetOccupancyCmd { get; }
        public DelegateCommand<TrackBallInfoEventArgs> TrackInfoUpdatedCmd { get; }

        public int MaxOccupancy => LatestLog?.MaxOccupancy ?? 0;

        /// <summary>
        /// Clamped to MaxOccupancy, so a log reporting 57 with a maximum of 50 shows 50; with no
        /// log both values are 0.
        /// </summary>
        public int Occupancy => Math.Min(MaxOccupancy, LatestLog?.Occupancy ?? 0);

        /// <summary>
        /// The bands split the maximum into quarters, except that the top band stops at 90%: a
        /// maximum of 100 gives 25, 50, 75 and 90.
        /// </summary>
        public double OneOccupancyMax => (MaxOccupancy / 4.0) * 1;
        public double TwoOccupancyMax => OneOccupancyMax * 2;
        public double ThreeOccupancyMax => OneOccupancyMax * 3;
        public double FourOccupancyMax => (OneOccupancyMax * 4) * 0.9;

        #endregion

        private async Task Init()
        {
            var sequence = 0L;
            var secSpacing = 5;
            // 1800 seconds divided by the 5-second spacing gives 360 points, which is about a
            // 30-minute window. Because the trim runs before the add, the collection settles at
            // 361 entries.
            var maxItems = 60 * 30 / secSpacing;
            var lastRegion = SelectedRegion;

            while (true)
            {
                var region = SelectedRegion;
                if (region == null)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    continue;
                }

                // Resetting the counter makes the first sample for a new region land on 0, so it
                // is charted at once.
                if (region != lastRegion)
                {
                    sequence = 0;
                    lastRegion = region;
                }

                // The remove and add then reach the chart as a single refresh when notifications
                // resume.
                Logs.SuspendNotifications();
                await UpdateLatestLog(region);
                // The region is compared again after the await so that a response for a region
                // that is no longer selected is not charted.
                if (LatestLog != null && region == SelectedRegion)
                {
                    // With one poll per second, samples 0, 5, 10 and so on are kept, so the chart
                    // gets one point every 5 seconds. LatestLog still updates on every poll.
                    if (sequence++ % secSpacing == 0)
                    {
                        if (Logs.Count > maxItems)
                        {
                            Logs.RemoveAt(0);
                        }

                        Logs.Add(LatestLog);
                    }
                }
                Logs.ResumeNotifications();

                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }

        private void OnAuthChanged()
        {
            Clear();
        }

        private void SelectedRegionChanged(object sender, EventArgs e)
        {
            Clear();

            RaiseCanExecuteChanged();
        }

        private void Clear()
        {
            Logs.Clear();
            LatestLog = null;
        }

        /// <summary>
        /// The computed properties have no setters, so their change notifications are raised here
        /// whenever LatestLog is replaced.
        /// </summary>
        private void LatestLogChanged()
        {
            RaisePropertyChanged(nameof(Occupancy));

            RaisePropertyChanged(nameof(OneOccupancyMax));
            RaisePropertyChanged(nameof(TwoOccupancyMax));
            RaisePropertyChanged(nameof(ThreeOccupancyMax));
            RaisePropertyChanged(nameof(FourOccupancyMax));
        }

        /// <summary>
        /// Moves the chart's trackball info panel so that it sits 60 units above the hovered point.
        /// For example, a point at Y 200 in a plot area starting at Y 40 gives a top margin of 100;
        /// points near the top clamp the margin to 0.
        /// </summary>
        private void OnTrackInfoUpdated(TrackBallInfoEventArgs infoArgs)
        {
            var closest = infoArgs.Context.ClosestDataPoint;
            if (closest != null && closest.DataPoint.DataItem is OccupancyLogResp)
            {
                var ctl = closest.Series.Chart.FindChildByType<TrackBallInfoControl>();

                var margin = closest.DataPoint.LayoutSlot.Y - closest.Series.Chart.PlotAreaClip.Y - 60;
                margin = Math.Max(0, margin);

                ctl.Margin = new Thickness(0, margin, 0, 0);
            }
        }

        /// <summary>
        /// The command's can-execute check ensures SelectedRegion is not null when this runs.
        /// </summary>
        private void OnResetOccupancy()
        {
            OCApi.ResetOccupancy(SelectedRegion.Id.Value);
        }

        private void OnResetTotals()
        {
            OCApi.ResetTotals(SelectedRegion.Id.Value);
        }

        private void OnSetOccupancy()
        {
            if (SetOccupancyValue.HasValue)
            {
                OCApi.SetOccupancy(SelectedRegion.Id.Value, SetOccupancyValue.Value);
            }
        }

        /// <summary>
        /// The server's timestamp is replaced with the local time of receipt, so chart points are
        /// placed by the client clock. A null response sets LatestLog to null, which the polling
        /// loop then skips.
        /// </summary>
        private async Task UpdateLatestLog(RegionResp region)
        {
            var req = new OccupancyLogReq
            {
                RegionId = region.Id
            };

            var resp = await OCApi.GetLatestOccupancyLog(req);
            if (resp != null)
            {
                resp.Timestamp = DateTime.Now;
            }

            LatestLog = resp;
        }

        /// <summary>
        /// Also re-evaluates this view model's own commands, so they follow the region selection.
        /// </summary>
        protected override void RaiseCanExecuteChanged()
        {
            base.RaiseCanExecuteChanged();

            ResetOccupancyCmd.RaiseCanExecuteChanged();
            ResetTotalsCmd.RaiseCanExecuteChanged();
            SetOccupancyCmd.RaiseCanExecuteChanged();
            TrackInfoUpdatedCmd.RaiseCanExecuteChanged();
        }
    }
}
