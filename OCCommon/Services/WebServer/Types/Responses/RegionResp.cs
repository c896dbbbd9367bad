/*
 * JSON response describing a region by id, name and max_occupancy. IsPopulated depends only on the
 * id; a missing name stays null and a missing max_occupancy reads as 0.
 */
using System;
using Newtonsoft.Json;

namespace OCCommon.Services.WebServer.Types.Responses
{
    public class RegionResp : BaseMessage
    {
        #region Public Properties
        
            [JsonProperty("id")]
            public Guid? Id { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("max_occupancy")]
            public int MaxOccupancy { get; set; }

        #endregion Public Properties
        
        #region Implements BaseMessage
        
            public override bool IsPopulated()
            {
                return Id.HasValue;
            }
        
        #endregion Implements BaseMessage
    }
}
