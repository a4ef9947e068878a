/*
 * Dialog code-behind that builds its XAML content and, on cancel, sets DialogResult to false and
 * closes the window.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using UICore.Abstractions;
using UICore.Rpc;
using UICore.Wpf;
using Common.Exceptions;

namespace UICore.Views
{
    /// <summary>
    /// Interaction logic for CloudAddGroupWindow.xaml
    /// </summary>
    public partial class CloudAddGroupWindow : MetroWindow
    {
      
        public CloudAddGroupWindow()
        {
            InitializeComponent();
        }

        private void btn_CancelClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also ends the dialog, so
            // ShowDialog returns false to the caller.
            this.DialogResult = false;
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            

        }
    }
}
