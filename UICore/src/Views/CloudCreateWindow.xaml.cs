/*
 * Code-behind for a cloud-create dialog. It fills the serial-port combo box on construction and
 * reloads a serial combo box's list each time its drop-down opens, passing the current text to
 * GetComs. Cancel sets DialogResult to false and closes, and a grid selection change marks the
 * first added Serial2GroupViewModel as selected.
 */
using Common.Utils;
using System;
using UICore.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace UICore.Views
{
    /// <summary>
    /// CloudCreateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloudCreateWindow : MahApps.Metro.Controls.MetroWindow
    {
        public CloudCreateWindow()
        {
            InitializeComponent();
            this.cmbS2DPorts.ItemsSource = SerialPortExtensions.GetComs();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cmbSerial_DropDownOpened(object sender, EventArgs e)
        {
            if (sender is not ComboBox)
            {
                return;
            }

            var oldValue = ((ComboBox)sender).Text;
            ((ComboBox)sender).ItemsSource = SerialPortExtensions.GetComs(oldValue);
        }

        private void dgS2GData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != this.dgS2GData)
            {
                return;
            }

            // Marking the routed event handled stops it bubbling on to parent handlers.
            e.Handled = true;

            if (e.AddedItems.Count > 0)
            {
                ((Serial2GroupViewModel)e.AddedItems[0]).IsSelected = true;
            }
        }
    }
}
