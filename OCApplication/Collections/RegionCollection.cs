/*
 * Observable list of region DTOs, with no members beyond ObservableCollection.
 */
using System.Collections.ObjectModel;
using OCCommon.Services.Remoting.Types.Dto;

namespace OCApplication.Collections
{
    internal class RegionCollection : ObservableCollection<RegionDto>
    {
    }
}
