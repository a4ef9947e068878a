using System;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// Data context of LocalInfoWindow: the shown port, whose fields update live.
    /// </summary>
    public class LocalInfoViewModel : BaseViewModel
    {
        public LocalInfoViewModel(VsPortViewModel vsPort)
        {
            VsPort = vsPort ?? throw new ArgumentNullException(nameof(vsPort));
        }

        public VsPortViewModel VsPort { get; }
    }
}
