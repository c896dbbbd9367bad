/*
 * Receives an RTSP metadata stream through a VxMetadataPlayer and turns the XML documents into
 * LineMetadata for person unidirectional line counters, raising MetaReceived. The pipeline's sink
 * calls OnMetaReceived, which sets the shared _isReceiving flag to true. A delayer sets the flag
 * back to false. A long-running loop reads the flag and rebuilds the player when the service is
 * started but not receiving. Start must come before Stop. Stop cancels and awaits the loop before
 * it disposes the player.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using OCCommon.Extensions;
using OCCommon.Services.Rtsp.Types;
using Pelco.Media.Common;
using Pelco.Media.Metadata;
using Pelco.Phoenix.Common.Threading;

namespace OCCommon.Services.Rtsp
{
    internal class RtspSvc : IRtspSvc
    {
        #region Logger

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Carries the counters parsed from one document; it is raised only when at least one
        /// element qualified.
        /// </summary>
        public event EventHandler<LineMetadata[]> MetaReceived;
        /// <summary>
        /// Raised with true when documents begin arriving. Raised with false from Start, Stop and
        /// the delayer, even when the value has not changed.
        /// </summary>
        public event EventHandler<bool> IsReceiving;

        public bool IsStarted {get; set;}

        public RtspSvc()
        {
            // OnMetaReceived hands this delayer FireIsReceiving(false) on every document. While
            // the service is started, the delayer, set to 5 seconds here, is the path that returns
            // the receiving state to false.
            _rtspReconnect = new ActionDelayer(TimeSpan.FromSeconds(5), false, false);
        }

        #endregion

        #region Methods

        public async Task Start(RtspEndpointInfo info)
        {
            //  Sanity
            if (IsStarted)
            {
                Log.Info("Attempted to Start, already started");
                return;
            }

            try
            {
                _info = info;
                _reconnectCts = new CancellationTokenSource();
                // The loop runs before the player exists, which is why the catch below calls
                // Stop(true). IsStarted is still false there, and only the forced stop cancels and
                // awaits this task.
                _reconnectTask = Extensions.TaskExtensions.RunLong(ReconnectTask);

                var config = new PlayerConfiguration
                {
                    Uri = new Uri(_info.Endpoint),
                    TypeFilter = MimeType.ONVIF_APPLICATION,
                    PipelineFactory = new MetaPipelineFactory(OnMetaReceived)
                };

                _metaPlayer = new VxMetadataPlayer(config);
                _metaPlayer.Initialize();
                _metaPlayer.Start(usePreferTcp: _info.PreferTcp);

                IsStarted = true;
                // Announces the initial not-receiving state; the first parsed document flips it to
                // true.
                FireIsReceiving(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while Start");
                await Stop(true);
            }
        }

        public async Task Stop()
        {
            //  Sanity
            if (!IsStarted)
            {
                Log.Info("Attempted to Stop, already stopped");
                return;
            }
            
            await Stop(false);
        }

        /// <summary>
        /// force skips the IsStarted check so a half-finished Start can still cancel the loop it
        /// launched.
        /// </summary>
        private async Task Stop(bool force = false)
        {
            //  Sanity
            if (!force && !IsStarted)
            {
                Log.Info("Attempted to Stop, already stopped");
                return;
            }

            try
            {
                _reconnectCts.Cancel();
                // Awaiting the loop before disposing the player keeps ReconnectTask from calling
                // TryReconnect on a player that this method is tearing down.
                await _reconnectTask;
                
                _metaPlayer?.Dispose();
                _info = null;
                _metaPlayer = null;
                _isReceiving = false;
                IsStarted = false;

                FireIsReceiving(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while Stop");
            }
        }

        /// <summary>
        /// Replaces the player with a fresh one built from the same _info, synchronously, and
        /// returns a completed task. A failure is only logged and _isReceiving stays false, so the
        /// loop tries again about 15 seconds later.
        /// </summary>
        private Task TryReconnect()
        {
            try
            {
                _metaPlayer?.Dispose();
                _metaPlayer = null;

                var config = new PlayerConfiguration
                {
                    Uri = new Uri(_info.Endpoint),
                    TypeFilter = MimeType.ONVIF_APPLICATION,
                    PipelineFactory = new MetaPipelineFactory(OnMetaReceived)
                };

                _metaPlayer = new VxMetadataPlayer(config);
                _metaPlayer.Initialize();
                _metaPlayer.Start(usePreferTcp: _info.PreferTcp)
                    ;
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while TryReconnect");
            }
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// The first 15 second wait gives the initial connection time to deliver data. Example:
        /// when _isReceiving drops to false, the next 1 second poll sees it, waits 15 more seconds
        /// and rechecks. If the flag is still false it reconnects, so a dead stream is retried
        /// about 16 seconds after the flag drops and then every 15 seconds.
        /// </summary>
        private async Task ReconnectTask()
        {
            await Extensions.TaskExtensions.ShortcutDelay(TimeSpan.FromSeconds(15), _reconnectCts.Token);

            // Started and not Receiving means we should attempt to re-establish
            while (!_reconnectCts.IsCancellationRequested)
            {
                // Access to is started is not synchro'd. However I doubt this will matter since it
                // can only switch from started (true) -> stopped (false)
                // In that window of time the connection is attempted it would be ignored in most cases.
                if (IsStarted && !_isReceiving)
                {
                    await Extensions.TaskExtensions.ShortcutDelay(TimeSpan.FromSeconds(15), _reconnectCts.Token);
                    // The second check skips the reconnect when data resumed or Stop ran during
                    // the wait.
                    if (IsStarted && !_isReceiving)
                        await TryReconnect();
                }
                else
                {
                    await Extensions.TaskExtensions.ShortcutDelay(TimeSpan.FromSeconds(1), _reconnectCts.Token);
                }
            }
        }

        /// <summary>
        /// The field is set before the event is raised, so ReconnectTask and handlers see the same
        /// value.
        /// </summary>
        private void FireIsReceiving(bool isReceiving)
        {
            _isReceiving = isReceiving;
            IsReceiving?.Invoke(this, _isReceiving);
        }

        private void OnMetaReceived(XDocument doc)
        {
            // Raises true only on a change from false, so subscribers get one event when data
            // starts rather than one per document.
            if (!_isReceiving)
                FireIsReceiving(true);
            
            //  Delay the receive notification so we don't trigger unneeded reconnects
            _rtspReconnect.Execute(() => FireIsReceiving(false));

            try
            {
                // Keeps ObjectLineCounterMetadata elements in the advanced analytics namespace
                // that pass all of these checks. The TotalCount child's value and its Correction
                // attribute must pass IsValid, as must the Id and FriendlyName attributes.
                // ObjectType must equal person and Type must equal UniDirectional, compared
                // exactly and case-sensitively. Attributes are read with no namespace.
                var metaData = doc.Descendants(XName.Get(ObjectLineCounterMetadataElem, AdvancedNs)).Where(el =>
                {
                    var totalCountElem = el.Element(XName.Get(TotalCountElem, AdvancedNs));
                    if (totalCountElem == null || !totalCountElem.Value.IsValid()
                                               || !(totalCountElem.Attribute(XName.Get(CorrectionAttr, string.Empty))?.Value.IsValid() ?? false))
                        return false;

                    if (!(el.Attribute(XName.Get(IdAttr, string.Empty))?.Value.IsValid() ?? false))
                        return false;
                    
                    if (!(el.Attribute(XName.Get(FriendlyNameAttr, string.Empty))?.Value.IsValid() ?? false))
                        return false;

                    if (el.Attribute(XName.Get(ObjectTypeAttr, string.Empty))?.Value != PersonValue)
                        return false;
                    
                    if (el.Attribute(XName.Get(TypeAttr, string.Empty))?.Value != UnidirectionalValue)
                        return false;

                    return true;
                })
                .Select(el =>
                {
                    LineMetadata metadata = null;
                    
                    var id = el.Attribute(XName.Get(IdAttr, string.Empty)).Value;
                    var name = el.Attribute(XName.Get(FriendlyNameAttr, string.Empty)).Value;
                    var totalCountElem = el.Element(XName.Get(TotalCountElem, AdvancedNs));
                    var correction = totalCountElem.Attribute(XName.Get(CorrectionAttr, string.Empty)).Value;

                    // Both numbers must parse as long or the element becomes null and is dropped.
                    // Example: Id 3, FriendlyName Door, TotalCount text 17 and Correction -2 give
                    // LineMetadata(3, Door, 17, -2), while a Correction of 1.5 fails TryParse and
                    // yields nothing.
                    if (id.IsValid() && 
                        name.IsValid() && 
                        long.TryParse(totalCountElem.Value, out var total) &&
                        long.TryParse(correction, out var corrVal))
                        metadata = new LineMetadata(id, name, total, corrVal);

                    return metadata;

                }).Where(lm => lm != null).ToArray();

                if (metaData.Any())
                    MetaReceived?.Invoke(this, metaData);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while OnMetaReceived");
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// These names and values must match the metadata XML exactly, because the XName lookups
        /// and the value comparisons are ordinal.
        /// </summary>
        private const string AdvancedNs = "urn:schemas-pelco-com:onvif:advanced_analytics:1";
        private const string ObjectLineCounterMetadataElem = "ObjectLineCounterMetadata";
        private const string TotalCountElem = "TotalCount";
        private const string IdAttr = "Id";
        private const string CorrectionAttr = "Correction";
        private const string FriendlyNameAttr = "FriendlyName";
        private const string ObjectTypeAttr = "ObjectType";
        private const string TypeAttr = "Type";
        private const string PersonValue = "person";
        private const string UnidirectionalValue = "UniDirectional";

        private RtspEndpointInfo _info;
        private VxMetadataPlayer _metaPlayer;
        private ActionDelayer _rtspReconnect;
        /// <summary>
        /// OnMetaReceived writes this on the sink's notify thread, the delayer's action also writes
        /// it, and ReconnectTask reads it, all without a lock.
        /// </summary>
        private bool _isReceiving;
        private Task _reconnectTask;
        private CancellationTokenSource _reconnectCts;

        #endregion
    }
}
