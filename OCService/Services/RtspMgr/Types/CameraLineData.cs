/*
 * Holds one positive count increase for one counter enrollment, with the thresholds of that
 * enrollment's region.
 */
using System.Collections.Generic;
using System.Linq;
using OCCommon.Services.Remoting.Types.Dto;

namespace OCService.Services.RtspMgr.Types
{
    internal class CameraLineData
    {
        #region Properties

        public CounterEnrollmentsDto Enrollment { get; }
        public IEnumerable<ThresholdDto> Thresholds { get; }
        public int Delta { get; }
        /// <summary>
        /// True only when the counter's direction is exactly "in". Any other value, or a missing
        /// enrollment or counter, counts as out.
        /// </summary>
        public bool IsIn => Enrollment?.Counter?.Direction == "in";

        #endregion

        #region Methods

        public CameraLineData(CounterEnrollmentsDto enrollment, IEnumerable<ThresholdDto> thresholds, int delta)
        {
            Enrollment = enrollment;
            // Copied into an array so the query passed in is run once, at construction.
            Thresholds = thresholds.ToArray();
            Delta = delta;
        }

        #endregion
    }
}
