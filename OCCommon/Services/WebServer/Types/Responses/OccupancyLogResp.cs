/*
 * JSON response holding one occupancy log entry. Only the timestamp is nullable and checked by
 * IsPopulated; the counts are plain numbers that read as 0 when the JSON omits them, so a missing
 * count looks the same as a zero.
 */
using System;
using Newtonsoft.Json;

namespace OCCommon.Services.WebServer.Types.Responses
{
    public class OccupancyLogResp : BaseMessage
    {
        #region Public Properties

            [JsonProperty("timestamp")]
            public DateTime? Timestamp { get; set; }
            [JsonProperty("occupancy")]
            public int Occupancy { get; set; }
            [JsonProperty("total_in")]
            public long TotalIn { get; set; }
            [JsonProperty("total_out")]
            public long TotalOut { get; set; }
            [JsonProperty("max_occupancy")]
            public int MaxOccupancy { get; set; }
        
        #endregion Public Properties

        #region Implements BaseMessage
        
            public override bool IsPopulated()
            {
                return Timestamp.HasValue;
            }
        
        #endregion Implements BaseMessage        
    }
}
