/*
 * Serializable counter record. Update copies its scalar fields and clones the nested camera
 * through CameraDto's copy constructor, so the copy shares no CameraDto with its source.
 */
using System;

namespace OCCommon.Services.Remoting.Types.Dto
{
    [Serializable]
    public class CounterDto : IBaseDto
    {
        #region Properties

        public Guid? Id { get; set; }
        public DateTime? Timestamp { get; set; }
        public string AnalyticId { get; set; }
        public string Direction { get; set; }
        public string Name { get; set; }
        public CameraDto Camera { get; set; }

        #endregion

        public CounterDto()
        {
        }

        public CounterDto(CounterDto other)
        {
            Update(other);
        }

        public void Update(CounterDto other)
        {
            Id = other.Id;
            Timestamp = other.Timestamp;
            AnalyticId = other.AnalyticId;
            Direction = other.Direction;
            Name = other.Name;
            // A null camera stays null instead of being passed to CameraDto's copy constructor,
            // which would throw on it.
            Camera = other.Camera != null ? new CameraDto(other.Camera) : null;
        }
    }
}
