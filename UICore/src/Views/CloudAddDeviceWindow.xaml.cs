/*
 * Dialog code-behind that collects a device's name, group, template, serial number and MAC address
 * and adds the device through IRpcDeviceManager. The group is picked from a tree shown in a popup,
 * and selecting a node stores it both in currentGroupNode and in the view model. The confirm
 * handler uses that node's Id when it adds the device. Confirm runs the add inside a progress
 * dialog helper, gives it a callback that runs Verify on the UI thread, and shows errors in a
 * message box. It closes the window with DialogResult true when the helper's result is true.
 */
using UICore.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UICore.Abstractions;
using UICore.Rpc;
using UICore.Wpf;
using Common.Exceptions;
using Common.Abstractions;

namespace UICore.Views
{
    /// <summary>
    /// Interaction logic for CloudAddDeviceWindow.xaml
    /// </summary>
    public partial class CloudAddDeviceWindow : MetroWindow
    {
        private readonly IRpcDeviceManager rpcDeviceManager;
        private int mode = 1;
        /// <summary>
        /// Set only by treeGroup_SelectedItemChanged, and its Id becomes the group argument of
        /// AddDevice, so it stays null until a tree node has been selected.
        /// </summary>
        private AddDeviceTreeNode currentGroupNode;

        public CloudAddDeviceWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The parameterless constructor runs first to build the XAML controls, and a null manager
        /// throws here rather than later at confirm time.
        /// </summary>
        public CloudAddDeviceWindow(IRpcDeviceManager rpcDeviceManager) : this()
        {
            this.rpcDeviceManager = rpcDeviceManager ?? throw new ArgumentNullException(nameof(rpcDeviceManager));
        }

        private void btn_ConfirmClick(object sender, RoutedEventArgs e)
        {
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                // Control values are read inside Application.Current.Invoke and returned as a
                // tuple, so the async work that follows uses plain values instead of the controls.
                var data = Application.Current.Invoke(() =>
                {
                    var name = this.txtName.Text;
                    var group = this.txtGroup.Text;
                    // SelectedIndex -1 means no template is chosen and gives null; otherwise
                    // SelectedValue is unboxed as a long.
                    var templateId = this.cbTemplate.SelectedIndex == -1 ? (long?)null : (long)this.cbTemplate.SelectedValue;
                    var sn = this.txtSn.Text;
                    var mac = this.txtMac.Text;
                    return (name, group, templateId, sn, mac);
                });

                // Only the selected node's Id is sent for the group; the group text box value read
                // above is not passed on.
                await this.rpcDeviceManager.AddDevice(currentGroupNode.Id, data.templateId, data.mac,data.sn,data.name);

            }, this, () =>
            {

                Application.Current.Invoke(() =>
                {
                    // Verify reads the text boxes, so it is run through
                    // Application.Current.Invoke; the callback then reports true.
                    this.Verify();

                }, System.Windows.Threading.DispatcherPriority.Normal);
                return Task.FromResult(true);
            }, nameof(CloudAddDeviceWindow_CreateRootDialog), null, null,
            (ex, msg) =>
            {
                // Failures are reported in a message box owned by this window, using the message
                // the helper supplies.
                Application.Current.ShowWindowsMessageBox(this, msg);
            }).ContinueWith(t =>
           {
               // The window closes with DialogResult true only when the helper's task ends with
               // true; any other result leaves the dialog open for correction.
               if (t.Result == true)
               {
                   Application.Current.Invoke(() =>
                   {
                       this.DialogResult = true;
                       this.Close();

                   }, System.Windows.Threading.DispatcherPriority.Normal);

               }
           });


        }

        /// <summary>
        /// Checks name, group, serial number and MAC in that order, and the first empty one throws.
        /// Each message fills the shared "cannot be empty" template with that field's localized
        /// label.
        /// </summary>
        private void Verify()
        {
            ThrowHelper.CheckNullOrEmpty(this.txtName.Text,
                            string.Format((string)Application.Current.FindResourceSafe("Dict_String_Template_CanNot_Empty"),
                                (string)Application.Current.FindResourceSafe("Common_Name")));
            ThrowHelper.CheckNullOrEmpty(this.txtGroup.Text,
                               string.Format((string)Application.Current.FindResourceSafe("Dict_String_Template_CanNot_Empty"),
                                   (string)Application.Current.FindResourceSafe("Common_Organization")));
            ThrowHelper.CheckNullOrEmpty(this.txtSn.Text,
                                string.Format((string)Application.Current.FindResourceSafe("Dict_String_Template_CanNot_Empty"),
                                    (string)Application.Current.FindResourceSafe("Common_Sn")));

            ThrowHelper.CheckNullOrEmpty(this.txtMac.Text,
                                string.Format((string)Application.Current.FindResourceSafe("Dict_String_Template_CanNot_Empty"),
                                    (string)Application.Current.FindResourceSafe("Common_Mac")));
        }

        private void btn_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Path_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // When mode is 2, closing by any route, including the title bar, reports DialogResult
            // true to the caller.
            if (mode == 2)
            {

                this.DialogResult = true;
            }
            base.OnClosing(e);
        }

        private void txtGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing on the group box opens the tree popup used to pick the group.
            popGroup.IsOpen = true;
        }

        private void treeGroup_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // SelectedItem can be null when the selection is cleared; the group text is then
            // cleared too.
            var node = (sender as TreeView).SelectedItem as AddDeviceTreeNode;
            // Assumes DataContext is a CloudAddDeviceViewModel; the selection is mirrored there
            // and in currentGroupNode.
            var vm = (this.DataContext as CloudAddDeviceViewModel);
            vm.SelectedItem = node;
            currentGroupNode = node;
            this.popGroup.IsOpen = false;
            txtGroup.Text = node?.Name.ToString();
        }


        private void popGroup_LostFocus(object sender, RoutedEventArgs e)
        {
            popGroup.IsOpen = false;
        }

        private void txtGroup_LostFocus(object sender, RoutedEventArgs e)
        {
            // The static treeFocus flag keeps the popup open when focus left the text box for the
            // tree; it is reset on every call so it only applies once.
            if (!AddDeviceTreeNode.treeFocus)
            {
                popGroup.IsOpen = false;
            }
            AddDeviceTreeNode.treeFocus = false;
        }

        private void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the window background moves focus to the name box, which can make the group
            // box lose focus and close the popup.
            txtName.Focus();
        }
    }
}
