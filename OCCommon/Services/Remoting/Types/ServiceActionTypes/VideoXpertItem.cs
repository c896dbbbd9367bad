/*
 * Serializable connection settings: a host, a port and credentials. Copying goes through Update,
 * which overwrites all four fields from the source.
 */
using System;
using OCCommon.Extensions;

namespace OCCommon.Services.Remoting.Types.ServiceActionTypes
{
    [Serializable]
    public class VideoXpertItem
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public VideoXpertItem() { }

        public VideoXpertItem(VideoXpertItem other)
        {
            Update(other);
        }

        public void Update(VideoXpertItem other)
        {
            Host = other.Host;
            Port = other.Port;
            Username = other.Username;
            Password = other.Password;
        }

        /// <summary>
        /// Host, Username and Password must all be non-null or Trim throws NullReferenceException;
        /// Port is left as it is.
        /// </summary>
        public void Trim()
        {
            Host = Host.Trim();
            Username = Username.Trim();
            Password = Password.Trim();
        }
    }
}
