/*
 * RTSP connection details. Port defaults to 554, the standard RTSP port; RtspSvc reads Endpoint
 * and PreferTcp.
 */
namespace OCCommon.Services.Rtsp.Types
{
    public class RtspEndpointInfo
    {
        public string Host { get; set; }
        public ushort Port { get; set; }
        public string Endpoint { get; set; }
        public bool PreferTcp { get; set; }

        public RtspEndpointInfo()
        {
            Port = 554;
        }
    }
}
