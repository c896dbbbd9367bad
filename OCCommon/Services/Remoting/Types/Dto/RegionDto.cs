/*
 * Serializable region record with a name and a maximum occupancy. Its fields are all scalar, so
 * Update and the copy constructor give an independent copy; a null source throws.
 */
using System;

namespace OCCommon.Services.Remoting.Types.Dto
{
    [Serializable]
    public class RegionDto : IBaseDto
    {
        #region Properties

        public Guid? Id { get; set; }
        public DateTime? Timestamp { get; set; }
        public string Name { get; set; }
        public int MaxOccupancy { get; set; }

        #endregion

        public RegionDto()
        {
        }

        public RegionDto(RegionDto other)
        {
            Update(other);
        }

        public void Update(RegionDto other)
        {
            Id = other.Id;
            Timestamp = other.Timestamp;
            Name = other.Name;
            MaxOccupancy = other.MaxOccupancy;
        }
    }
}
