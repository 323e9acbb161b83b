/*
 * Locator whose one StatusViewModel the console start wires up and returns.
 */
using Lorrator.Library.ViewModel;

namespace Lorrator.LPAStatus.ViewModel
{
    public class StatusViewModelLocator : ViewModelLocator
    {
        public StatusViewModel StatusViewModel { get; } = new StatusViewModel();
    }
}
