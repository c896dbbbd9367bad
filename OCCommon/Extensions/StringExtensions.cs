/*
 * IsValid rejects null, empty and whitespace-only text; FromRfc3339 parses an XML timestamp and
 * returns it in UTC.
 */
using System;
using System.Linq;
using System.Xml;

namespace OCCommon.Extensions
{
    public static class StringExtensions
    {
        public static bool IsValid(this string me)
        {
            return !string.IsNullOrWhiteSpace(me);
        }

        // Convert RFC 3339 datetime string to C# datetime type
        public static DateTime FromRfc3339(this string me)
        {
            XmlDateTimeSerializationMode mode = XmlDateTimeSerializationMode.Local;
            // A "Z" anywhere selects UTC parsing; other text is read in local mode and then
            // converted to UTC.
            if (me.Contains("Z"))
            {
                mode = XmlDateTimeSerializationMode.Utc;
            }
            return XmlConvert.ToDateTime(me, mode).ToUniversalTime();
        }
    }
}
