using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// For windows whose work is all in their own code: no data, no commands.
    /// </summary>
    public class EmptyViewModel : BaseViewModel
    {
    }
}
