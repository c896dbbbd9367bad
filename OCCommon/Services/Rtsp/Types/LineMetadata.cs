/*
 * An immutable reading for one counting line. RtspSvc fills Total from the TotalCount text and
 * Correction from its attribute, both parsed as long.
 */
namespace OCCommon.Services.Rtsp.Types
{
    public class LineMetadata
    {
        public string Id { get; }
        public string Name { get; }
        public long Total { get; }
        public long Correction { get; }

        public LineMetadata(string id, string name, long total, long correction)
        {
            Id = id;
            Name = name;
            Total = total;
            Correction = correction;
        }
    }
}
