using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// Data context of LocalCreateWindow, which does the creating in its own code.
    /// </summary>
    public class LocalCreateViewModel : BaseViewModel
    {
    }
}
