/*
 * Declares a view model with only an empty constructor, adding nothing to its base.
 */
namespace OCApplication.ViewModels
{
    internal class TopViewModel : BaseViewModel
    {

        public TopViewModel()
        {
        }
    }
}
