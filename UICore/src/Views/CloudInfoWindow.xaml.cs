/*
 * Code-behind for a Metro-styled window whose constructor only loads its XAML-declared components.
 */
using System.Windows;

namespace UICore.Views
{
    /// <summary>
    /// CloudInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloudInfoWindow : MahApps.Metro.Controls.MetroWindow
    {
        public CloudInfoWindow()
        {
            InitializeComponent();
        }
    }
}
