/*
 * Carries the API host and port used in request URIs; port defaults to 5443.
 */
namespace OCPlugin.Services.OCApi.Types
{
    internal class OCEndpointInfo
    {
        public string Host { get; set; }

        public ushort Port { get; set; }

        public OCEndpointInfo()
        {
            Port = 5443;
        }
    }
}
