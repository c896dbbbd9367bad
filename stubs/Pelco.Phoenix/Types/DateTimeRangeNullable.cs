// Stand-in for Phoenix's DateTimeRangeNullable: a time range whose ends may be unset.
using System;

namespace Pelco.Phoenix.Common.Types
{
    public class DateTimeRangeNullable
    {
        public DateTimeRangeNullable(DateTime? start, DateTime? end)
        {
            Start = start;
            End = end;
        }

        public DateTime? Start { get; set; }

        public DateTime? End { get; set; }
    }
}
