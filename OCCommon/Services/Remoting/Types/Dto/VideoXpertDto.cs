/*
 * Serializable connection settings for remoting: host, port, username and password. The copy
 * constructor and Update copy every field as it stands, and a null source throws
 * NullReferenceException.
 */
using System;

namespace OCCommon.Services.Remoting.Types.Dto
{
    [Serializable]
    public class VideoXpertDto : IBaseDto
    {
        #region Properties

        public Guid? Id { get; set; }
        public DateTime? Timestamp { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        #endregion

        public VideoXpertDto()
        {
        }

        public VideoXpertDto(VideoXpertDto other)
        {
            Update(other);
        }

        public void Update(VideoXpertDto other)
        {
            Id = other.Id;
            Timestamp = other.Timestamp;
            Host = other.Host;
            Port = other.Port;
            Username = other.Username;
            Password = other.Password;
        }
    }
}
