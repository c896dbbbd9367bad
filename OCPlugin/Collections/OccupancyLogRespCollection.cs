/*
 * A named Telerik observable collection of occupancy log responses that views can bind to.
 */
using OCCommon.Services.WebServer.Types.Responses;
using Telerik.Windows.Controls;

namespace OCPlugin.Collections
{
    internal class OccupancyLogRespCollection : RadObservableCollection<OccupancyLogResp>
    {
    }
}
