/*
 * Code-behind for a Metro-styled window whose constructor only loads the components declared in
 * its XAML markup.
 */
using System.Windows;

namespace UICore.Views
{
    /// <summary>
    /// CloudSerialDeviceTransparentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloudSerialDeviceTransparentWindow : MahApps.Metro.Controls.MetroWindow
    {
        public CloudSerialDeviceTransparentWindow()
        {
            InitializeComponent();
        }
    }
}
