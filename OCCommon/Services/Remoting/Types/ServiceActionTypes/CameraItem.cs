using System;

namespace OCCommon.Services.Remoting.Types.ServiceActionTypes
{
    //  @note: The purpose of this type is to wrap up an IPC needed item without
    //  needed to have the actual task that retrieve this information perform the wrapping
    //  a bit of a stretch, perhaps...
    
    [Serializable]
    public class CameraItem
    {
        public string VxDeviceId { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        
        public CameraItem() {}

        public CameraItem(CameraItem other)
        {
            Update(other);
        }

        /// <summary>
        /// Copies every field, and other must not be null. The strings are immutable, so the copy
        /// is independent.
        /// </summary>
        public void Update(CameraItem other)
        {
            VxDeviceId = other.VxDeviceId;
            Name = other.Name;
            Host = other.Host;
            Port = other.Port;
        }
    }
}
