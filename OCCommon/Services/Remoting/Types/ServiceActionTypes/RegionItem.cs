/*
 * A serializable region name with its maximum occupancy. The copy constructor goes through Update,
 * which overwrites both fields and throws on a null source.
 */
using System;

namespace OCCommon.Services.Remoting.Types.ServiceActionTypes
{
    [Serializable]
    public class RegionItem
    {
        public string Name { get; set; }
        public int MaxOccupancy { get; set; }

        public RegionItem() { }

        public RegionItem(RegionItem other)
        {
            Update(other);
        }

        public void Update(RegionItem other)
        {
            Name = other.Name;
            MaxOccupancy = other.MaxOccupancy;
        }
    }
}
