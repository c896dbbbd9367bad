/*
 * Serializable occupancy snapshot for a region, holding running in and out totals and a lock flag.
 * Update copies every field and clones the region, so copies stay independent.
 */
using System;

namespace OCCommon.Services.Remoting.Types.Dto
{
    [Serializable]
    public class OccupancyLogDto : IBaseDto
    {
        #region Properties

        public Guid? Id { get; set; }
        public DateTime? Timestamp { get; set; }
        public int Occupancy { get; set; }
        public long TotalIn { get; set; }
        public long TotalOut { get; set; }
        public RegionDto Region { get; set; }
        public bool Locked { get; set; }

        #endregion

        public OccupancyLogDto()
        {
        }

        public OccupancyLogDto(OccupancyLogDto other)
        {
            Update(other);
        }

        public void Update(OccupancyLogDto other)
        {
            Id = other.Id;
            Timestamp = other.Timestamp;
            Occupancy = other.Occupancy;
            TotalIn = other.TotalIn;
            TotalOut = other.TotalOut;
            // The region is cloned through RegionDto's copy constructor, and a null region stays
            // null.
            Region = other.Region != null ? new RegionDto(other.Region) : null;
            Locked = other.Locked;
        }
    }
}
