/*
 * Combo-box option pairing a caption with a generic Id. Both go through the base SetProperty,
 * while Tag is a plain auto-property that bypasses it.
 */
using UICore.Wpf.Mvvm.ViewModels;

namespace UICore.Wpf.Mvvm.Models
{
    public class ComboxItemViewModel<TID> : BaseViewModel
    {

        private string caption;
        public string Caption
        {
            get { return caption; }
            set { SetProperty(ref caption, value); }
        }

        private TID id;
        public TID Id
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }

        public object Tag { get; set; }
    }
}
