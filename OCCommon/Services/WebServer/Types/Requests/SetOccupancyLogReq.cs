/*
 * JSON body carrying occupancy and in/out totals as nullable values; it keeps BaseMessage's
 * IsPopulated, which is always true, so absent fields are not rejected there.
 */
using Newtonsoft.Json;

namespace OCCommon.Services.WebServer.Types.Requests
{
    public class SetOccupancyLogReq : BaseMessage
    {
        #region Public Properties

            [JsonProperty("occupancy")]
            public int? Occupancy { get; set; }
            [JsonProperty("total_in")]
            public long? TotalIn { get; set; }
            [JsonProperty("total_out")]
            public long? TotalOut { get; set; }

        #endregion Public Properties
    }
}
