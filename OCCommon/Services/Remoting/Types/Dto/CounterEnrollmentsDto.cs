/*
 * Serializable link between a region and a counter. Update deep-copies both nested DTOs, so edits
 * to the copy do not reach the source.
 */
using System;

namespace OCCommon.Services.Remoting.Types.Dto
{
    [Serializable]
    public class CounterEnrollmentsDto : IBaseDto
    {
        #region Properties

        public Guid? Id { get; set; }
        public DateTime? Timestamp { get; set; }
        public RegionDto Region { get; set; }
        public CounterDto Counter { get; set; }

        #endregion

        public CounterEnrollmentsDto()
        {
        }

        public CounterEnrollmentsDto(CounterEnrollmentsDto other)
        {
            Update(other);
        }

        public void Update(CounterEnrollmentsDto other)
        {
            Id = other.Id;
            Timestamp = other.Timestamp;
            Region = other.Region != null ? new RegionDto(other.Region) : null;
            // Cloning the counter also clones its camera, so the whole chain is copied.
            Counter = other.Counter != null ? new CounterDto(other.Counter) : null;
        }
    }
}
