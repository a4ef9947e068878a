using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// Data context of LocalEditWindow, which gets the port and does the editing in its own code.
    /// </summary>
    public class LocalEditViewModel : BaseViewModel
    {
    }
}
