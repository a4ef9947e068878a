/*
 * Generic combo-box entry holding a value and a display name, each written through the base
 * SetProperty.
 */
using UICore.Wpf.Mvvm.ViewModels;

namespace UICore.Wpf.Mvvm.ViewModels
{
    public class ComboxItem<T>:BaseViewModel
    {
        private T value;
        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                // this.value names the field, because the setter's value parameter shadows it.
                SetProperty(ref this.value, value);
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                SetProperty(ref name, value);
            }
        }

    }


}
