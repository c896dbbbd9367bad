/*
 * Holds three region names, each equal to its own constant's name, and an identifier made from a
 * new GUID once per process.
 */
using System;

namespace OCApplication.Types
{
    internal static class Const
    {
        public const string TopRegion = nameof(TopRegion);
        public const string MainRegion = nameof(MainRegion);
        public const string BottomRegion = nameof(BottomRegion);

        public static readonly string RemotingAppId = Guid.NewGuid().ToString();
    }
}
