/*
 * JSON request for the occupancy logs of one region over a time range. IsPopulated needs
 * region_id, start_time and end_time; any one missing makes it false, and the two times are not
 * compared with each other.
 */
using System;
using Newtonsoft.Json;

namespace OCCommon.Services.WebServer.Types.Requests
{
    public class OccupancyLogsReq : BaseMessage
    {
        #region Public Properties
        
            [JsonProperty("region_id")]
            public Guid? RegionId { get; set; }
            [JsonProperty("start_time")]
            public DateTime? StartTime { get; set; }
            [JsonProperty("end_time")]
            public DateTime? EndTime { get; set; }

        #endregion Public Properties
        
        #region Implements BaseMessage
        
            public override bool IsPopulated()
            {
                return RegionId.HasValue && StartTime.HasValue && EndTime.HasValue;
            }
        
        #endregion Implements BaseMessage        
    }
}
