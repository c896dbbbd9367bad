/*
 * Wraps one RTSP stream. It turns each analytic line's running total into positive deltas per
 * enrollment and raises MetaReceived for each delta on a separate long-running loop. The RTSP
 * handler only enqueues items and signals an AutoResetEvent, and QueueTask waits on that event and
 * drains the queue. Stop must follow Start, because it cancels the token and awaits the task that
 * Start created. _counterCache holds the last total seen for each line id.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.Rtsp;
using OCCommon.Services.Rtsp.Types;
using Prism.Mvvm;

namespace OCService.Services.RtspMgr.Types
{
    internal class CameraModel : BindableBase
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IRtspSvc _rtsp;

        private CameraModelData _cameraData;
        private bool _isReceiving;

        private ConcurrentQueue<CameraLineData> _lineQueue;
        private CancellationTokenSource _queueCts;
        private Task _queueTask;
        private AutoResetEvent _queueReset;
        /// <summary>
        /// Last total per analytic line id. Deltas are measured against it, and Stop clears it.
        /// </summary>
        private ConcurrentDictionary<string, long> _counterCache;

        #region Properties

        public bool IsReceiving
        {
            get => _isReceiving;
            set => SetProperty(ref _isReceiving, value);
        }

        #endregion

        #region Methods

        public event EventHandler<CameraLineData> MetaReceived;

        public CameraModel(IRtspSvc rtsp, CameraModelData cameraData)
        {
            _rtsp = rtsp;
            _cameraData = cameraData;
            _lineQueue = new ConcurrentQueue<CameraLineData>();
            _queueReset = new AutoResetEvent(false);
            _counterCache = new ConcurrentDictionary<string, long>();
        }

        public async Task Start()
        {
            _queueCts = new CancellationTokenSource();
            // The consumer loop starts before the stream does, so every signal finds a reader.
            _queueTask = TaskExtensions.RunLong(QueueTask);

            _rtsp.IsReceiving += OnIsReceiving;
            _rtsp.MetaReceived += OnMetaReceived;
            await _rtsp.Start(_cameraData.RtspInfo);
        }

        public async Task Stop()
        {
            _rtsp.IsReceiving -= OnIsReceiving;
            _rtsp.MetaReceived -= OnMetaReceived;
            await _rtsp.Stop();
            _queueCts.Cancel();
            // Cancelling alone would leave the loop blocked in WaitOne. Set wakes it so it sees
            // cancellation and ends, and awaiting it means MetaReceived is no longer raised once
            // Stop continues.
            _queueReset.Set();
            await _queueTask;
            // Drops any signal left over so the next Start does not wake at once on an empty
            // queue.
            _queueReset.Reset();
            QueueExtensions.Clear(_lineQueue);
            // The next Start measures totals from scratch.
            _counterCache.Clear();
        }

        #endregion

        #region Helpers

        private void OnIsReceiving(object sender, bool isReceiving)
        {
            IsReceiving = isReceiving;
            Log.Info((IsReceiving ? "Is" : "Is NOT") + " receiving data from " + _cameraData.RtspInfo.Host);
        }

        private void OnMetaReceived(object sender, LineMetadata[] lines)
        {
            // A whole batch is skipped while earlier items are still queued. No count is lost,
            // because the cache is not updated, so the next handled batch's delta also covers the
            // skipped one.
            if (_lineQueue.IsEmpty)
            {
                foreach (var line in lines)
                {
                    var enrollments = _cameraData.Enrollments.Where(ce => ce.Counter.AnalyticId == line.Id);
                    if (!enrollments.Any())
                        continue;
                    var total = line.Total;
                    var cacheTotal = _counterCache.GetOrAdd(line.Id, s => total);
                    // On the first sighting of a line, the cache takes the current total, so the
                    // delta is 0. Example: totals 40 then 43 give deltas 0 then 3, and the cache
                    // ends at 43. A total that falls gives a negative delta, which is ignored, but
                    // the cache still moves to the new total.
                    var delta = (int) (total - cacheTotal);
                    _counterCache[line.Id] = total;
                    if (delta <= 0)
                        continue;
                    foreach (var enrollment in enrollments)
                    {
                        // Every enrollment of the line gets the same delta, together with the
                        // thresholds of its own region.
                        var thresholds = _cameraData.Thresholds.Where(t => t.Region.Id!.Value == enrollment.Region.Id!.Value);
                        var cameraLineData = new CameraLineData(enrollment, thresholds, delta);
                        _lineQueue.Enqueue(cameraLineData);
                    }

                    _queueReset.Set();
                }
            }
        }

        #endregion

        #region Tasks

        private Task QueueTask()
        {
            while (!_queueCts.IsCancellationRequested)
            {
                _queueReset.WaitOne();
                // Stops mid-drain on cancellation. Anything left in the queue is cleared by Stop.
                while (_lineQueue.TryDequeue(out var lineData) && !_queueCts.IsCancellationRequested)
                {
                    MetaReceived?.Invoke(this, lineData);
                }
            }

            // The loop runs synchronously until cancelled, so a completed task is returned only
            // after it exits.
            return Task.CompletedTask;
        }

        #endregion
    }
}
