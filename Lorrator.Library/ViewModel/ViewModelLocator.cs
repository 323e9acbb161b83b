namespace Lorrator.Library.ViewModel
{
    /// <summary>
    /// The program's view models are reached through the one locator it sets here at start-up.
    /// </summary>
    public class ViewModelLocator
    {
        public static ViewModelLocator Instance { get; set; }
    }
}
