/*
 * A serializable named threshold value. Copying goes through Update, which overwrites the name and
 * the threshold and throws when the source is null.
 */
using System;

namespace OCCommon.Services.Remoting.Types.ServiceActionTypes
{
    [Serializable]
    public class ThresholdItem
    {
        public string Name { get; set; }
        public int Threshold { get; set; }

        public ThresholdItem() { }
        public ThresholdItem(ThresholdItem other)
        {
            Update(other);
        }

        public void Update(ThresholdItem other)
        {
            Name = other.Name;
            Threshold = other.Threshold;
        }
    }
}
