/*
 * JSON request naming one region by region_id; because the Guid is nullable, IsPopulated is false
 * when the field is missing or null.
 */
using System;
using Newtonsoft.Json;

namespace OCCommon.Services.WebServer.Types.Requests
{
    public class OccupancyLogReq : BaseMessage
    {
        #region Public Properties
        
            [JsonProperty("region_id")]
            public Guid? RegionId { get; set; }
        
        #endregion Public Properties
        
        #region Implements BaseMessage
        
            public override bool IsPopulated()
            {
                return RegionId.HasValue;
            }
        
        #endregion Implements BaseMessage        
    }
}
