/*
 * Serializable threshold for a region, with a value and a direction. Update copies the scalars and
 * clones the nested region, so the copy shares no RegionDto with its source.
 */
using System;

namespace OCCommon.Services.Remoting.Types.Dto
{
    [Serializable]
    public class ThresholdDto : IBaseDto
    {
        #region Properties

        public Guid? Id { get; set; }
        public DateTime? Timestamp { get; set; }
        public string Name { get; set; }
        public int Threshold { get; set; }
        public string Direction { get; set; }
        public RegionDto Region { get; set; }

        #endregion

        public ThresholdDto()
        {
        }

        public ThresholdDto(ThresholdDto other)
        {
            Update(other);
        }

        public void Update(ThresholdDto other)
        {
            Id = other.Id;
            Timestamp = other.Timestamp;
            Name = other.Name;
            Threshold = other.Threshold;
            Direction = other.Direction;
            // A null region is kept null instead of being passed to RegionDto's copy constructor.
            Region = other.Region != null ? new RegionDto(other.Region) : null;
        }
    }
}
