/*
 * Nested enums for data source types and device states. Unknown comes first in each, so it is the
 * value of any unset field.
 */
namespace OCCommon.Services.VxSdk.Types
{
    public class Primitives
    {
        public enum DataSourceTypes
        {
            Unknown,
            Video,
            Audio,
            Metadata
        }

        public enum States
        {
            Unknown,
            Offline,
            Online
        }
    }
}
