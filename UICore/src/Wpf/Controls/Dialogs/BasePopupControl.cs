using System.Windows;
using System.Windows.Controls;

namespace UICore.Wpf.Controls.Dialogs
{
    /// <summary>
    /// Content of a DialogHost popup that shows the application is busy until the dialog is
    /// closed through DialogHost.CloseDialogCommand.
    /// </summary>
    public class BasePopupControl : UserControl
    {
        public BasePopupControl()
        {
            Padding = new Thickness(24);
            Content = new ProgressBar { IsIndeterminate = true, Width = 160, Height = 8 };
        }
    }
}
