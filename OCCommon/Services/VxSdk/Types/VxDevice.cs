/*
 * Wraps one VxSdkNet device, giving display values with fallbacks and listing its enabled
 * unidirectional object line counters. The listing asks the device, through IVxSdkSvc.Run, for
 * online video data sources with streams available. It then walks each source's analytic
 * configurations and behaviors, skipping null collections, and keeps an id and name for each
 * qualifying behavior.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OCCommon.Extensions;
using VxSdkNet.Filters;

namespace OCCommon.Services.VxSdk.Types
{
    public class VxDevice
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IVxSdkSvc _vxSdk;
        private readonly VxSdkNet.Device _device;

        /// <summary>
        /// Returns Not Set when the device name fails IsValid.
        /// </summary>
        public string Name => !_device.Name.IsValid() ? "Not Set" : _device.Name;
        public string DeviceId => _device.Id;
        public string Host => _device.Ip;
        /// <summary>
        /// A port of 0 becomes 80; any other value is cast to ushort, so 8443 stays 8443.
        /// </summary>
        public ushort Port => (ushort) (_device.Port == 0 ? 80 : _device.Port);

        public VxDevice(IVxSdkSvc vxSdk, VxSdkNet.Device device)
        {
            _vxSdk = vxSdk;
            _device = device;
        }

        public async Task<IEnumerable<VxAnalyticBehavior>> GetUnidirectionalLineCounters()
        {
            var counters = new List<VxAnalyticBehavior>();

            try
            {
                var filters = new Dictionary<Value, string>
                {
                    {Value.STATE, "online"},
                    {Value.STREAMS_AVAILABLE, "true"},
                    {Value.TYPE, "video"}
                };
                
                var dataSources = await _vxSdk.Run(() => _device.GetDataSources(filters));

                //  Only video includes analytics.
                foreach (var dataSource in dataSources)
                {
                    //  Safety first, I suppose
                    if (dataSource.AnalyticConfigs == null)
                        continue;

                    foreach (var analyticConfig in dataSource.AnalyticConfigs)
                    {
                        if (analyticConfig.AnalyticBehaviors == null)
                            continue;
                        
                        foreach (var behavior in analyticConfig.AnalyticBehaviors)
                        {
                            // A behavior is kept only when it is enabled, is of
                            // OBJECT_LINE_COUNTER type and has a unidirectional line counter; any
                            // other moves on to the next behavior.
                            if (!behavior.IsEnabled)
                                continue;
                            
                            if (behavior.ObjectLineCounter == null)
                                continue;

                            if (behavior.ObjectLineCounter.LineCounterType != VxSdkNet.ObjectLineCounter.LineCounterTypes.UNIDIRECTIONAL)
                                continue;
                            
                            if (behavior.BehaviorType != VxSdkNet.AnalyticBehavior.AnalyticBehaviorType.OBJECT_LINE_COUNTER)
                                continue;
                            
                            counters.Add(new VxAnalyticBehavior(behavior.Id, behavior.Name));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the counters gathered so far are returned, so the
                // result may be partial or empty but is not null.
                Log.Error(e, "Threw while GetLineCounters");
            }

            return counters;
        }
    }
}
