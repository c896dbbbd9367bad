/*
 * Loads historical occupancy logs for the selected region over a chosen time range, limits that
 * range to six months, and shows the logs on a chart with a zoomable selection. After each load it
 * centres a default selection on the middle quarter of the data. It reports the lowest and highest
 * occupancy inside the user's selection. Export writes the loaded logs to a CSV file that the user
 * chooses. The IsUpdating flag, watched through a property observer, disables Update and Export
 * while work is in progress.
 */
using Microsoft.Win32;
using OCCommon.Extensions;
using OCCommon.Services.WebServer.Types;
using OCCommon.Services.WebServer.Types.Requests;
using OCCommon.Services.WebServer.Types.Responses;
using OCPlugin.Events;
using Pelco.Phoenix.Common.Events;
using Pelco.Phoenix.Common.Extensions;
using Pelco.Phoenix.Common.Types;
using Pelco.Phoenix.Common.Util;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace OCPlugin.ViewModels
{
    internal class DashboardReviewViewModel : BaseViewModel
    {
        private Collections.OccupancyLogRespCollection _logs;
        private DateTimeRangeNullable _selectedTimeRange;
        private SelectionRange<DateTime> _timeSelection;
        private DateTime? _selectionStart;
        private DateTime? _selectionEnd;
        private int _maxOccupancy;
        private int _minOccupancy;
        private readonly PropertyObserver<BaseViewModel> _baseObserver;

        public DashboardReviewViewModel()
        {
            _baseObserver = new PropertyObserver<BaseViewModel>(this);
            // The commands test IsUpdating in their can-execute checks, so they must be
            // re-evaluated whenever it changes.
            _baseObserver.RegisterHandler(b => b.IsUpdating, _ => UpdatingChanged());

            Logs = new Collections.OccupancyLogRespCollection();

            // The default range runs from midnight three days ago to the next midnight, which
            // spans four calendar days.
            SelectedTimeRange = new DateTimeRangeNullable(DateTime.Now.AddDays(-3).Date, DateTime.Now.AddDays(1).Date);

            TimeSelectionChangedCmd = new DelegateCommand(OnTimeSelectionChanged);

            UpdateCmd = new DelegateCommand(OnUpdate, () => SelectedRegion != null && !IsUpdating);
            ExportCmd = new DelegateCommand(OnExport, () => SelectedRegion != null && !IsUpdating);

            OnSelectedRegionChanged += SelectedRegionChanged;
            Aggregator.GetEvent<AuthChanged>().Subscribe(OnAuthChanged, ThreadOption.UIThread, true);

            // The logs are still empty here, so the selection is left unset and PeriodStart and
            // PeriodEnd fall back to the selected range.
            PulsePropertyChanged();
        }

        #region Properties

        public Collections.OccupancyLogRespCollection Logs
        {
            get => _logs;
            set => SetProperty(ref _logs, value);
        }

        public DelegateCommand UpdateCmd { get; }
        public DelegateCommand ExportCmd { get; }
        public DelegateCommand TimeSelectionChangedCmd { get; }

        public DateTime? SelectionStart
        {
            get => _selectionStart;
            set => SetProperty(ref _selectionStart, value);
        }

        public DateTime? SelectionEnd
        {
            get => _selectionEnd;
            set => SetProperty(ref _selectionEnd, value);
        }

        public int MaxOccupancy
        {
            get => _maxOccupancy;
            set => SetProperty(ref _maxOccupancy, value);
        }

        public int MinOccupancy
        {
            get => _minOccupancy;
            set => SetProperty(ref _minOccupancy, value);
        }

        public DateTime SelectedTimeStart => SelectedTimeRange.Start.Value.ToLocalTime();

        public DateTime SelectedTimeEnd => SelectedTimeRange.End.Value.ToLocalTime();

        /// <summary>
        /// These take the first and last logs as the period bounds, so they rely on the logs being
        /// in time order as returned. With no logs, they fall back to the selected range.
        /// </summary>
        public DateTime PeriodStart => Logs.FirstOrDefault()?.Timestamp ?? SelectedTimeStart;
        public DateTime PeriodEnd => Logs.LastOrDefault()?.Timestamp ?? SelectedTimeEnd;
        public SelectionRange<DateTime> TimeSelection
        {
            get => _timeSelection;
            set => SetProperty(ref _timeSelection, value);
        }

        public DateTimeRangeNullable SelectedTimeRange
        {
            get => _selectedTimeRange;
            set => SetProperty(ref _selectedTimeRange, value);
        }

        #endregion

        #region Methods

        private void OnAuthChanged()
        {
            Logs.Clear();
        }

        private void UpdatingChanged()
        {
            UpdateCmd.RaiseCanExecuteChanged();
            ExportCmd.RaiseCanExecuteChanged();
        }

        private void SelectedRegionChanged(object sender, EventArgs e)
        {
            if (SelectedRegion != null)
            {
                OnUpdate();
            }
        }

        /// <summary>
        /// SpecifyKind only relabels the selection bounds as local time without shifting them. Min
        /// starts at int.MaxValue so that the first valid log in range replaces it. If nothing
        /// matches, min is still the placeholder object, so setting it to 0 changes no log.
        /// </summary>
        private void OnTimeSelectionChanged()
        {
            SelectionStart = DateTime.SpecifyKind(TimeSelection.Start, DateTimeKind.Local);
            SelectionEnd = DateTime.SpecifyKind(TimeSelection.End, DateTimeKind.Local);

            OccupancyLogResp max = new OccupancyLogResp();
            OccupancyLogResp min = new OccupancyLogResp { Occupancy = int.MaxValue };

            foreach (var item in Logs)
            {
                if (!item.IsValid())
                {
                    continue;
                }

                if (item.Timestamp.Value >= SelectionStart.Value && item.Timestamp.Value <= SelectionEnd.Value)
                {
                    if (item.Occupancy > max.Occupancy)
                    {
                        max = item;
                    }
                    if (item.Occupancy < min.Occupancy)
                    {
                        min = item;
                    }
                }
            }

            if (min.Occupancy == int.MaxValue)
            {
                min.Occupancy = 0;
            }

            MaxOccupancy = max.Occupancy;
            MinOccupancy = min.Occupancy;
        }

        /// <summary>
        /// Builds the report as comma-separated text: a header block, two blank lines, then one row
        /// per loaded log. Telerik's CSV provider parses that text into a workbook and writes it to
        /// the chosen file. If the dialog is cancelled, nothing is written.
        /// </summary>
        private void OnExport()
        {
            IsUpdating = true;

            var sb = new StringBuilder();
            sb.AppendLine("Title, Occupancy Counting Report");
            sb.AppendLine($"Start Time, {SelectedTimeStart}");
            sb.AppendLine($"End Time, {SelectedTimeEnd}");
            sb.AppendLine($"Region, {SelectedRegion.Name}");
            sb.AppendLine(string.Empty);
            sb.AppendLine(string.Empty);
            sb.AppendLine("Time, Occupancy, Total In, Total Out");

            foreach (var log in Logs)
            {
                sb.AppendLine($"{log.Timestamp.Value}, {log.Occupancy}, {log.TotalIn}, {log.TotalOut}");
            }

            var provider = new CsvFormatProvider();
            Workbook workbook = provider.Import(sb.ToString());

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The filter uses the provider's first supported extension.
            saveFileDialog.Filter = "csv files|*" + provider.SupportedExtensions.First();

            if (saveFileDialog.ShowDialog() == true)
            {
                using (var output = saveFileDialog.OpenFile())
                {
                    provider.Export(workbook, output);
                }
            }

            IsUpdating = false;
        }

        /// <summary>
        /// If the range is over six months, the end is moved back to six months after the start.
        /// The request below reads the clamped values, so a range of eight months loads only the
        /// first six.
        /// </summary>
        private async void OnUpdate()
        {
            var max = SelectedTimeStart.AddMonths(6);
            if (SelectedTimeEnd > max)
            {
                ShowConfirmDialog("Alert", "The maximum timespan to review at once is 6 months");
                SelectedTimeRange = new DateTimeRangeNullable(SelectedTimeStart, max);
            }

            IsUpdating = true;

            var req = new OccupancyLogsReq
            {
                RegionId = SelectedRegion.Id,
                StartTime = SelectedTimeStart,
                EndTime = SelectedTimeEnd
            };

            var resp = await OCApi.GetOccupancyLogs(req);
            if (req.RegionId != SelectedRegion?.Id)
            {
                return; // The region changed meanwhile; its own update fills the logs
            }

            // The clear and bulk add reach the chart as one refresh.
            Logs.SuspendNotifications();
            Logs.Clear();
            Logs.AddRange(resp);
            Logs.ResumeNotifications();

            // Recomputes the default selection and notifies the period bounds for the new data.
            PulsePropertyChanged();

            IsUpdating = false;
        }

        private void PulsePropertyChanged()
        {
            CalculateSelection();

            RaisePropertyChanged(nameof(PeriodStart));
            RaisePropertyChanged(nameof(PeriodEnd));
        }

        /// <summary>
        /// With fewer than three logs, the previous selection is kept. Otherwise the selection is a
        /// quarter of the data span, centred on its midpoint: 24 hours of logs give a selection
        /// from hour 9 to hour 15.
        /// </summary>
        private void CalculateSelection()
        {
            if (Logs.Count < 3)
            {
                return;
            }

            var start = Logs.First().Timestamp.Value;
            var range = Logs.Last().Timestamp.Value - start;

            var zoomAmount = range.TotalSeconds / 4 / 2;
            var center = start.AddSeconds(range.TotalSeconds / 2);

            TimeSelection = new SelectionRange<DateTime>(center.AddSeconds(-zoomAmount), center.AddSeconds(zoomAmount));
        }

        #endregion
    }
}
