// Stand-in for the VideoXpert SDK's (VxSdkNet) data types: users, devices, data sources, data interfaces, analytics,
// situations, events and data objects of the one VX system that VXSystem reads from its stand-in file.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace VxSdkNet.Results
{
    public enum Value { SESSION_ERROR, SUCCESS, receiving_Metadata, PERMISSION_ERROR, UNAUTHORIZED }
}

namespace VxSdkNet.Filters
{
    public enum Value { DEVICE_ID, DEVICE_TYPE, DEVICE_ON_LINE, DEVICE_MANUFACTURER, DEVICE_ANALYTIC_ENABLED, DATASOURCE_ANLY_ENABLED, STATE, STREAMS_AVAILABLE, TYPE }
}

namespace VxSdkNet
{
    using Filter = Dictionary<Filters.Value, string>;

    public class Role { public string Name { get; set; } }

    public class User
    {
        public string Name { get; set; }
        public List<Role> Roles { get; set; }
        [JsonProperty] internal string Password, Token;
    }

    public class Device
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string Type { get; set; }
        public string State { get; set; }
        public string Manufacturer { get; set; }
        public string Version { get; set; }
        public List<string> LicensedFeatures { get; set; }
        [JsonProperty] internal List<DataSource> DataSources = new List<DataSource>();

        public List<DataSource> GetDataSources(Filter filters) => DataSources.Where(d => d.Matches(filters)).ToList();

        internal bool Matches(Filter filters) => VXSystem.Matches(filters, k => k switch
        {
            Filters.Value.DEVICE_ID => Id,
            Filters.Value.DEVICE_TYPE => Type,
            Filters.Value.DEVICE_ON_LINE => State,
            Filters.Value.DEVICE_MANUFACTURER => Manufacturer,
            Filters.Value.DEVICE_ANALYTIC_ENABLED => DataSources.Any(d => d.AnalyticsEnabled),
            _ => null
        });
    }

    public class DataSource
    {
        public enum Types { Unknown, Video, Audio, Metadata }

        public string Id { get; set; }
        public Types Type { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public bool AnalyticsEnabled { get; set; }
        public List<DataInterface> DataInterfaces { get; set; }
        public List<AnalyticConfig> AnalyticConfigs { get; set; }
        [JsonIgnore] public Device HostDevice { get; internal set; }

        internal bool Matches(Filter filters) => VXSystem.Matches(filters, k => k switch
        {
            Filters.Value.DEVICE_ID => Id,
            Filters.Value.DEVICE_TYPE or Filters.Value.TYPE => Type,
            Filters.Value.DEVICE_ON_LINE or Filters.Value.STATE => HostDevice.State,
            Filters.Value.DATASOURCE_ANLY_ENABLED => AnalyticsEnabled,
            Filters.Value.STREAMS_AVAILABLE => DataInterfaces?.Count > 0,
            _ => null
        });
    }

    public class DataInterface
    {
        public enum StreamProtocols { Rtp }
        public enum RenderTypes { Video, Metadata }
        public enum StreamFormats { Xml, Json, H264, Mpj, Mpeg2, Mjpeg }

        public StreamProtocols Protocol { get; set; }
        public RenderTypes RenderType { get; set; }
        public StreamFormats Format { get; set; }
        public bool SupportsMulticast { get; set; }
        public bool IsTranscoded { get; set; }
        public string DataEndpoint { get; set; }
    }

    public class AnalyticConfig { public List<AnalyticBehavior> AnalyticBehaviors { get; set; } }

    public class AnalyticBehavior
    {
        public enum AnalyticBehaviorType { OBJECT_LINE_COUNTER }

        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public AnalyticBehaviorType BehaviorType { get; set; }
        public ObjectLineCounter ObjectLineCounter { get; set; }
    }

    public class ObjectLineCounter
    {
        public enum LineCounterTypes { UNIDIRECTIONAL }

        public LineCounterTypes LineCounterType { get; set; }
    }

    public class NewSituation
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string SourceDeviceId { get; set; }
        public bool IsAckNeeded { get; set; }
        public bool ShouldAudiblyNotify { get; set; }
        public bool ShouldExpandBanner { get; set; }
        public bool ShouldLog { get; set; }
        public bool ShouldNotify { get; set; }
        public bool ShouldPopupBanner { get; set; }
        public int AudibleLoopDelay { get; set; }
        public int AudiblePlayCount { get; set; }
        public int AutoAcknowledge { get; set; }
        public int Severity { get; set; }
        public List<int> SnoozeIntervals { get; set; }
    }

    public class NewEvent
    {
        public string SituationType { get; set; }
        public string GeneratorDeviceId { get; set; }
        public string SourceDeviceId { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; }
        public DateTime Time { get; set; }
    }

    public class NewDataObject
    {
        public bool IsPrivate { get; set; }
        public string ClientType { get; set; }
        public string Data { get; set; }
    }

    public class DataObject : NewDataObject
    {
        public string OwnerName { get; internal set; }
    }

    public class InternalEvent
    {
        public enum EventType { CONNECTED, ZOMBIE, NETWORK_DISCONNECTED, LICENSE_DENIED }

        public EventType Type { get; set; }
    }
}
