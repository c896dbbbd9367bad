/*
 * Snapshot of one camera's settings. The camera, enrollments and thresholds are each rebuilt
 * through their DTO constructor from the value passed in, and the collections are stored as new
 * arrays, so later changes to the caller's sequences do not reach a running camera. The RTSP
 * endpoint is kept as given.
 */
using System.Collections.Generic;
using System.Linq;
using OCCommon.Services.Remoting.Types.Dto;
using OCCommon.Services.Rtsp.Types;

namespace OCService.Services.RtspMgr.Types
{
    internal class CameraModelData
    {
        public CameraDto CameraDto { get; }
        public IEnumerable<CounterEnrollmentsDto> Enrollments { get; }
        public IEnumerable<ThresholdDto> Thresholds { get; }
        public RtspEndpointInfo RtspInfo { get; }

        public CameraModelData(CameraDto cameraDto, IEnumerable<CounterEnrollmentsDto> enrollments, IEnumerable<ThresholdDto> thresholds,
            RtspEndpointInfo rtspInfo)
        {
            CameraDto = new CameraDto(cameraDto);
            Enrollments = enrollments.Select(ce => new CounterEnrollmentsDto(ce)).ToArray();
            Thresholds = thresholds.Select(t => new ThresholdDto(t)).ToArray();
            RtspInfo = rtspInfo;
        }
    }
}
