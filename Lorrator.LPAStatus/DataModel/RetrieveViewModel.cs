/*
 * Fetches the StatusViewModel from the shared ViewModelLocator instance. It returns null unless
 * that instance is a StatusViewModelLocator, and every caller shown checks for null.
 */
using Lorrator.Library.ViewModel;
using Lorrator.LPAStatus.ViewModel;

namespace Lorrator.LPAStatus.DataModel
{
    class RetrieveViewModel
    {
        public static StatusViewModel GetStatusViewModel()
        {
            StatusViewModel viewmodel = null;

            // dynamic lets the StatusViewModel property be read at run time after the type check.
            dynamic dynamicViewModelLocator = ViewModelLocator.Instance;
            if (dynamicViewModelLocator is StatusViewModelLocator)
            {
                viewmodel = dynamicViewModelLocator.StatusViewModel;
            }
            return viewmodel;
        }
    }
}
