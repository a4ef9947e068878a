/*
 * Code-behind for a Metro-styled window whose constructor loads the XAML-declared components; the
 * grid selection-changed handler has no body.
 */
using Serilog;
using System.Windows;
using System.Windows.Controls;

namespace UICore.Views
{
    /// <summary>
    /// CloudSerialSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloudSerialSelectWindow : MahApps.Metro.Controls.MetroWindow
    {
        public CloudSerialSelectWindow()
        {
            InitializeComponent();
        }

        private void dgData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
