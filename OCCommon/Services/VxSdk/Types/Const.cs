/*
 * Holds the two situation type strings that are ensured at login. The named fields pick them out
 * of the list by position, 0 and 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace OCCommon.Services.VxSdk.Types
{
    public class Const
    {
        public static readonly IEnumerable<string> Situations = new[] { "external/pelco/occupancy_over", "external/pelco/occupancy_under" };

        public static readonly string OccupancyOverSituation = Situations.ElementAt(0);
        public static readonly string OccupancyUnderSituation = Situations.ElementAt(1);
    }
}
