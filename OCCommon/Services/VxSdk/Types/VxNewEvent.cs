/*
 * Describes an event to create. Its properties are a list of pairs rather than a dictionary, so
 * duplicate keys are allowed.
 */
using System;
using System.Collections.Generic;
using OCCommon.Extensions;

namespace OCCommon.Services.VxSdk.Types
{
    public class VxNewEvent
    {
        public string SituationType { get; set; }
        public string GeneratorDeviceId { get; set; }
        public string SourceDeviceId { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; }
        public DateTime Time { get; set; }

        public VxNewEvent()
        {
            Properties = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Properties are not checked. Time fails when it is left at default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        public bool IsValid => SituationType.IsValid() && 
                               GeneratorDeviceId.IsValid() && 
                               SourceDeviceId.IsValid() && 
                               Time != default;
    }
}
