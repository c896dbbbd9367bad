/*
 * A serializable pairing of one camera with its counters. The copy constructor and Update build a
 * new CameraItem and a new array of CounterItems from each AnalyticId and Name, so the copy shares
 * no item objects with the source. A null source or null Counters throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OCCommon.Services.Remoting.Types.ServiceActionTypes
{
    [Serializable]
    public class CameraAssociation
    {
        public CameraItem Camera { get; set; }
        public IEnumerable<CounterItem> Counters { get; set;}

        public CameraAssociation()
        {
            Camera = new CameraItem();
            Counters = new List<CounterItem>();
        }

        public CameraAssociation(CameraAssociation other)
        {
            Update(other);
        }

        public void Update(CameraAssociation other)
        {
            Camera = new CameraItem(other.Camera);
            Counters = other.Counters.Select(c => new CounterItem(c.AnalyticId, c.Name)).ToArray();
        }
    }
}
