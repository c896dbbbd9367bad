/*
 * Wraps an SDK DataSource and exposes its type, number, name and host device id straight from the
 * wrapped object. DeviceId is null when there is no host device. A unicast metadata URL is picked
 * once, in the constructor.
 */
using System.Linq;
using VxSdkNet;
using static VxSdkNet.DataInterface;

namespace OCCommon.Services.VxSdk.Types
{
    /// <summary>
    /// Represents a simplified Vx DataSource.
    /// </summary>
    public class VxDataSource
    {
        private readonly DataSource _dataSource;
        public Primitives.DataSourceTypes Type => (Primitives.DataSourceTypes)_dataSource.Type;
        public int Number => _dataSource.Number;
        public string Name => _dataSource.Name;
        public string DeviceId => _dataSource.HostDevice?.Id;
        public string UnicastMetadataUrl { get; private set; }

        public VxDataSource(DataSource dataSource)
        {
            _dataSource = dataSource;
            Init();
        }

        private void Init()
        {
            // Takes the endpoint of the first RTP interface that renders metadata, has none of the
            // excluded formats, and is neither multicast-capable nor transcoded. The result is
            // null when DataInterfaces is null or nothing matches.
            UnicastMetadataUrl = _dataSource.DataInterfaces?.FirstOrDefault(di =>
                di.Protocol == StreamProtocols.Rtp &&
                di.RenderType == RenderTypes.Metadata &&
                di.Format != StreamFormats.Json &&
                di.Format != StreamFormats.H264 &&
                di.Format != StreamFormats.Mpj &&
                di.Format != StreamFormats.Mpeg2 &&
                di.Format != StreamFormats.Mjpeg &&
                !di.SupportsMulticast && !di.IsTranscoded)?.DataEndpoint;
        }
    }
}
