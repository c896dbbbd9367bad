/*
 * An immutable, serializable snapshot of occupancy with running totals in and out and a locked
 * flag. The parameterless constructor gives zero counts and unlocked; the other sets all four
 * values.
 */
using System;

namespace OCCommon.Services.Remoting.Types.ServiceActionTypes
{
    [Serializable]
    public class OccupancyLogItem
    {
        public int Occupancy { get; }
        public long TotalIn { get; }
        public long TotalOut { get; }
        public bool Locked { get; }

        public OccupancyLogItem()
        {
            Occupancy = 0;
            TotalIn = 0;
            TotalOut = 0;
            Locked = false;
        }

        public OccupancyLogItem(int occupancy, long totalIn, long totalOut, bool locked)
        {
            Occupancy = occupancy;
            TotalIn = totalIn;
            TotalOut = totalOut;
            Locked = locked;
        }
    }
}
