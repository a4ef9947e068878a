/*
 * Empty abstract base that main-window view models derive from, adding no members.
 */
namespace UICore.Wpf.Mvvm.ViewModels
{
    public abstract class BaseMainWindowViewModel : BaseViewModel
    {
    }
}
