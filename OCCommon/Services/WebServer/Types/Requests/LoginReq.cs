/*
 * JSON login request body with snake_case field names. IsPopulated accepts either credential form:
 * username and password that both pass IsValid, or an auth token alone, so a token with no
 * username is enough.
 */
using Newtonsoft.Json;
using OCCommon.Extensions;

namespace OCCommon.Services.WebServer.Types.Requests
{
    public class LoginReq : BaseMessage
    {
        #region Public Properties

            [JsonProperty("username")]
            public string Username { get; set; }
            [JsonProperty("password")]
            public string Password { get; set; }
            [JsonProperty("auth_token")]
            public string AuthToken { get; set; }

        #endregion Public Properties
        
        #region Implements BaseMessage
        
            public override bool IsPopulated()
            {
                return (Username.IsValid() && Password.IsValid()) || AuthToken.IsValid();
            }
        
        #endregion Implements BaseMessage        
    }
}
