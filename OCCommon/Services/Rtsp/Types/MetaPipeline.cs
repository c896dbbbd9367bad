/*
 * Builds a metadata pipeline that turns raw stream buffers into XML documents and hands them to a
 * callback. Each pipeline runs source, then MetaTransform, then MetaSink. The transform joins
 * chunks into one text per XML declaration. The sink throttles, parses and queues each document
 * for its own long-running task, which invokes the callback outside WriteBuffer. Stopping the sink
 * ends that task and discards anything still queued.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using OCCommon.Extensions;
using Pelco.Media.Metadata.Api;
using Pelco.Media.Pipeline;

namespace OCCommon.Services.Rtsp.Types
{
    #region MetaPipelineFactory

    internal class MetaPipelineFactory : IPipelineFactory
    {
        private readonly Action<XDocument> _callback;

        public MetaPipelineFactory(Action<XDocument> callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Each call creates a new transform and sink, so held text and queued documents are not
        /// shared between pipelines; isLive is not used.
        /// </summary>
        public MediaPipeline CreatePipeline(ISource src, bool isLive)
        {
            return MediaPipeline.CreateBuilder()
                .Source(src)
                .Transform(new MetaTransform()) 
                .Sink(new MetaSink(_callback))
                .Build();
        }
    }

    #endregion

    #region Sink / Transform

    internal class MetaSink : SinkBase
    {
        #region Logger

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        public MetaSink(Action<XDocument> callback)
        {
            _callback = callback;
            _queue = new System.Collections.Concurrent.ConcurrentQueue<XDocument>();
            _logDelayer = new Pelco.Phoenix.Common.Threading.ActionDelayer(TimeSpan.FromSeconds(5), true, false);
            _notifyEvent = new System.Threading.AutoResetEvent(false);
            _notifyCts = new System.Threading.CancellationTokenSource();
            // The notify task starts with the sink and blocks on _notifyEvent until WriteBuffer
            // queues a document.
            _notifyTask = Extensions.TaskExtensions.RunLong(NotifyTask);
        }

        #endregion

        #region Methods

        public override void Stop()
        {
            _notifyCts.Cancel();
            // Cancelling alone would leave NotifyTask blocked in WaitOne. The Set wakes it so it
            // sees the cancellation and leaves its loop before the queue is cleared.
            _notifyEvent.Set();
            _notifyTask.RunSync();
            
            _notifyEvent.Reset();
            _queue.Clear();
            base.Stop();
        }

        public override bool WriteBuffer(ByteBuffer buffer)
        {
            //  Speedbump
            var now = DateTime.Now;
            // Any buffer that arrives within 200 ms of the last accepted one is dropped but still
            // reported as true. Example: a buffer is accepted at 0 ms; one at 150 ms is dropped
            // and the mark stays at 0; one at 250 ms is accepted and moves the mark to 250. The
            // first buffer passes because _lastMetadata starts at DateTime.MinValue.
            if (now < _lastMetadata.AddMilliseconds(200))
                return true;
            
            // The mark moves before parsing, so a buffer that fails to parse still blocks the next
            // 200 ms.
            _lastMetadata = now;
            var str = buffer.ToString(System.Text.Encoding.UTF8);
            try
            {
                var doc = XDocument.Parse(str);
                _queue.Enqueue(doc);
                _notifyEvent.Set();
            }
            catch (Exception e)
            {
                //  Exception expected, we're filtering
                _logDelayer.Execute(() => Log.Debug(e, "Threw while WriteBuffer - Shouldn't be a huge deal"));
            }
            return true;
        }

        private void NotifyTask()
        {
            while (!_notifyCts.IsCancellationRequested)
            {
                // An auto-reset event can fold several Sets into one wake, so the inner loop
                // drains every queued document on each wake.
                _notifyEvent.WaitOne();

                while (_queue.TryDequeue(out var doc))
                {
                    // Checked per document so Stop does not wait behind a backlog of callbacks.
                    if (_notifyCts.IsCancellationRequested)
                        break;
                    
                    _callback.Invoke(doc);
                }
            }
        }

        #endregion

        #region Members

        private Pelco.Phoenix.Common.Threading.ActionDelayer _logDelayer;
        private Action<XDocument> _callback;
        private System.Collections.Concurrent.ConcurrentQueue<XDocument> _queue;
        private Task _notifyTask;
        private System.Threading.CancellationTokenSource _notifyCts;
        private System.Threading.AutoResetEvent _notifyEvent;
        private DateTime _lastMetadata;

        #endregion
    }

    internal class MetaTransform : TransformBase
    {
        #region Constructor

        public MetaTransform()
        {
            _builder = new System.Text.StringBuilder();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Holds the text from one XML declaration until the next declaration arrives, then pushes
        /// the held text as one buffer. Example: chunks "&lt;?xml A", "B" and "&lt;?xml C" push
        /// "&lt;?xml AB" on the third call and keep "&lt;?xml C" held, so a document is pushed only
        /// when another one follows it. Returns PushBuffer's result when it pushes and false
        /// otherwise.
        /// </summary>
        public override bool WriteBuffer(ByteBuffer buffer)
        {
            var ret = false;
            
            var str = buffer.ToString(System.Text.Encoding.UTF8);
            if (str.IsValid())
            {
                if (str.StartsWith("<?xml"))
                {
                    if (_builder.Length == 0)
                    {
                        _builder.Append(str);
                    }
                    else
                    {
                        var xml = _builder.ToString();
                        _builder.Clear();
                        _builder.Append(str);

                        buffer = new ByteBuffer(System.Text.Encoding.UTF8.GetBytes(xml));
                        ret = PushBuffer(buffer);
                    }
                }
                else
                {
                    // Text that arrives before any declaration has nothing to join and is dropped.
                    if (_builder.Length > 0)
                        _builder.Append(str);
                }
            }
            else
            {
                // A chunk that fails IsValid throws away the partial document being held.
                _builder.Clear();
            }

            return ret;
        }

        #endregion

        #region Members

        private System.Text.StringBuilder _builder;

        #endregion
    }

    #endregion
}
