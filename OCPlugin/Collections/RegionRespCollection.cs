/*
 * A named observable collection of region responses that raises change notifications for views.
 */
using OCCommon.Services.WebServer.Types.Responses;
using System.Collections.ObjectModel;

namespace OCPlugin.Collections
{
    internal class RegionRespCollection : ObservableCollection<RegionResp>
    {
    }
}
