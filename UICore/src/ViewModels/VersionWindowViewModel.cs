/*
 * Empty view model for the version window, adding nothing to BaseViewModel.
 */
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    public class VersionWindowViewModel : BaseViewModel
    {
        
    }
}
