/*
 * Formats a DateTime as an XML timestamp in UTC, converting local and unspecified values first.
 */
using System;
using System.Xml;

namespace OCCommon.Extensions
{
    public static class DateTimeExtensions
    {
        public static string ToRfc3339(this DateTime me)
        {
            return XmlConvert.ToString(me, XmlDateTimeSerializationMode.Utc);
        }
    }
}
