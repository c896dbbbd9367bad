/*
 * A message counts as valid only when it is non-null and IsPopulated returns true.
 */
using OCCommon.Services.WebServer.Types;

namespace OCCommon.Extensions
{
    public static class BaseMessageExtensions
    {
        public static bool IsValid(this BaseMessage message)
        {
            return message != null && message.IsPopulated();
        }
    }
}
