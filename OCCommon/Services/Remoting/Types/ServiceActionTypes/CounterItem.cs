/*
 * Serializable pair of an analytic id and a name, both set once by the constructor and read-only
 * after that.
 */
using System;

namespace OCCommon.Services.Remoting.Types.ServiceActionTypes
{
    [Serializable]
    public class CounterItem
    {
        public string AnalyticId { get; }
        public string Name { get; }

        public CounterItem(string analyticId, string name)
        {
            AnalyticId = analyticId;
            Name = name;
        }
    }
}
