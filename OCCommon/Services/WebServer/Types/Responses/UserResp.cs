/*
 * JSON response holding a username; it keeps the base IsPopulated, which is always true.
 */
using Newtonsoft.Json;

namespace OCCommon.Services.WebServer.Types.Responses
{
    public class UserResp : BaseMessage
    {
        #region Public Properties
        
            [JsonProperty("username")]
            public string Username { get; set; }
        
        #endregion Public Properties
    }
}
