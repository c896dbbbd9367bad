/*
 * Holds the lock and the last locked-log time for one region. Starting at MinValue makes the first
 * crossing always write a locked log.
 */
using System;
using OCCommon.Types;

namespace OCService.Services.RtspMgr.Types
{
    internal class RegionState
    {
        public Locker Locker { get; }
        public DateTime LastLockedLog { get; set; }

        public RegionState()
        {
            Locker = new Locker();
            LastLockedLog = DateTime.MinValue;
        }
    }
}
