/*
 * Serializable camera record for remoting. The copy constructor and Update overwrite every
 * property with the other instance's values, so the copy is independent, and a null argument
 * throws NullReferenceException.
 */
using System;

namespace OCCommon.Services.Remoting.Types.Dto
{
    [Serializable]
    public class CameraDto : IBaseDto
    {
        #region Properties

        public Guid? Id { get; set; }
        public DateTime? Timestamp { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string VxDeviceId { get; set; }

        #endregion

        public CameraDto()
        {
        }

        public CameraDto(CameraDto other)
        {
            Update(other);
        }

        public void Update(CameraDto other)
        {
            Id = other.Id;
            Timestamp = other.Timestamp;
            Host = other.Host;
            Port = other.Port;
            VxDeviceId = other.VxDeviceId;
        }
    }
}
