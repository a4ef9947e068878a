/*
 * Code-behind for a MahApps MetroWindow whose content comes from its XAML.
 */
using MahApps.Metro.Controls;

namespace UICore.Wpf.Controls.Tests
{
    public partial class ControlsWindow : MetroWindow
    {
        public ControlsWindow()
        {
            InitializeComponent();
        }
    }
}
