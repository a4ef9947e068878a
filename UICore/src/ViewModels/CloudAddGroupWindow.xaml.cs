/*
 * Drives a dialog that creates a cloud group from one organization and a set of picked devices.
 * Loading fetches the organization tree and then the device tree behind a progress dialog.
 * Changing the organization clears the picks and reloads the devices. Picked devices live in a
 * cacheable list compared by serial number, which a keyword can filter. Confirm checks the name,
 * the organization and the device count, sends the serial numbers to AddTransGroup, and passes a
 * callback that sets DialogResult to true and closes the owner window.
 */
using Common.Exceptions;
using Common.Models.APIResult;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows;
using UICore.CloudAPIs;
using UICore.Wpf;
using UICore.Wpf.ComponentModel;
using UICore.Wpf.Mvvm.ViewModels;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MessageBoxOptions = System.Windows.MessageBoxOptions;

namespace UICore.ViewModels
{
    public class CloudAddGroupViewModel : Wpf.Mvvm.BaseViewModel
    {
        private readonly Window owner;
        private readonly RpcCloudAPI rpcCloudAPI;
        private readonly Common.Abstractions.IUserManager userManager;

        /// <summary>
        /// Throws ArgumentNullException for any null dependency, and starts the device query type
        /// at index 0.
        /// </summary>
        public CloudAddGroupViewModel(Window owner, RpcCloudAPI rpcCloudAPI, Common.Abstractions.IUserManager userManager) : base()
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.rpcCloudAPI = rpcCloudAPI ?? throw new ArgumentNullException(nameof(rpcCloudAPI));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));

            this.allDeviceQueryTypeSelectedIndex = 0;
        }

        private string name;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        private AddDeviceTreeNode groups;

        public AddDeviceTreeNode Groups
        {
            get => groups;
            set => SetProperty(ref groups, value);
        }

        private AddDeviceTreeNode selectedOrg;
        public AddDeviceTreeNode SelectedOrg
        {
            get => selectedOrg;
            set => SetProperty(ref selectedOrg, value);
        }

        /// <summary>
        /// Each of these getters builds a new command object on every read.
        /// </summary>
        public ICommand LoadedCommand => new Wpf.Domain.AnotherCommandImplementation((o) => Loaded(o));
        public ICommand SelectedChangedCommand => new Wpf.Domain.AnotherCommandImplementation((o) => SelectedChanged(o));
        public ICommand ConfirmCommand => new Wpf.Domain.AnotherCommandImplementation((o) => Confirm(o));
        private int allDeviceQueryTypeSelectedIndex;

        public int AllDeviceQueryTypeSelectedIndex
        {
            get => allDeviceQueryTypeSelectedIndex;
            set => SetProperty(ref allDeviceQueryTypeSelectedIndex, value);
        }

        private string allDeviceQueryKeyword;

        public string AllDeviceQueryKeyword
        {
            get => allDeviceQueryKeyword;
            set => SetProperty(ref allDeviceQueryKeyword, value);
        }


        /// <summary>
        /// Starts as an empty root, so the tree is not null before the first load replaces it.
        /// </summary>
        private AllDeviceBaseTreeNode allDevicesRoot = new AllDeviceBaseTreeNode(null);

        public AllDeviceBaseTreeNode AllDevicesRoot
        {
            get => allDevicesRoot;
            set => SetProperty(ref allDevicesRoot, value);
        }

        public ICommand DeviceQueryCommand => new Wpf.Domain.AnotherCommandImplementation((o) => DeviceQuery(o));

        /// <summary>
        /// Reloads only the device tree, using the current keyword and organization, not the
        /// organization list.
        /// </summary>
        private void DeviceQuery(object obj)
        {
            Task.Run(() =>
            {
                System.Windows.Application.Current.ShowNotMainProgressDialogTask(async () =>
                {
                    await LoadDevices();
                }, owner, null, "CloudAddGroupWindow_CreateRootDialog");
            });

        }

        private string selectedDeviceQueryKeyword;

        public string SelectedDeviceQueryKeyword
        {
            get => selectedDeviceQueryKeyword;
            set => SetProperty(ref selectedDeviceQueryKeyword, value);
        }


        /// <summary>
        /// Cleared together with SelectedDevices whenever the selected organization changes.
        /// </summary>
        internal List<long> AddedGroupsIds { get; } = new List<long>();

        /// <summary>
        /// The comparer treats two entries as equal when their Sn values match, whatever their
        /// Name.
        /// </summary>
        private CacheableList<SelectedDeviceViewModel> selectedDevices = new CacheableList<SelectedDeviceViewModel>(
            new SimpleKeyIEqualityComparer<SelectedDeviceViewModel, string>((d) => d.Sn));

        public CacheableList<SelectedDeviceViewModel> SelectedDevices
        {
            get => selectedDevices;
            set => SetProperty(ref selectedDevices, value);
        }

        public ICommand SelectedDeviceQueryCommand => new Wpf.Domain.AnotherCommandImplementation((o) => SelectedDeviceQuery(o));

        public ICommand DeleteSelectedDeviceCommand => new Wpf.Domain.AnotherCommandImplementation((o) => DeleteSelectedDevice(o));

        private void SelectedDeviceQuery(object obj)
        {
            // A null keyword becomes "". Contains("") is true for any string, so an empty keyword
            // shows every cached device. Matching is case-sensitive.
            var keyword = this.selectedDeviceQueryKeyword ?? "";
            this.SelectedDevices.RePresent(i => i.Sn.Contains(keyword) || i.Name.Contains(keyword));
        }

        private void DeleteSelectedDevice(object obj)
        {
            // The command parameter must be a SelectedDeviceViewModel, or the cast throws
            // InvalidCastException.
            var device = (SelectedDeviceViewModel)obj;
            this.SelectedDevices.Remove(device);
        }

        private void Loaded(object obj)
        {
            Task.Run(() =>
            {
                System.Windows.Application.Current.ShowNotMainProgressDialogTask(async () =>
                {
                    // The awaits run in sequence, so the organizations are fetched before the
                    // devices.
                    await LoadOrgs();
                    await LoadDevices();
                }, owner, null, "CloudAddGroupWindow_CreateRootDialog");
            });

        }

        /// <summary>
        /// Clears the picks so that devices chosen under the previous organization do not carry
        /// over. Unlike Loaded, this does not wrap the dialog call in Task.Run.
        /// </summary>
        private void SelectedChanged(object obj)
        {
            this.SelectedDevices.Clear();
            this.AddedGroupsIds.Clear();
            System.Windows.Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                await LoadDevices();
            }, owner, null, "CloudAddGroupWindow_CreateRootDialog");
        }

        private void Confirm(object obj)
        {
            System.Windows.Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                // Verify throws inside the dialog task, so AddTransGroup is not reached when a
                // check fails.
                this.Verify();
                // The serial numbers come from GetCacheList, and the name and organization id are
                // read straight from the backing fields.
                await rpcCloudAPI.AddTransGroup(userManager.CurrentUser.UToken, name, selectedOrg.Id,
                    selectedDevices.GetCacheList().Select(i => i.Sn).ToArray()
                );
            }, owner, null, "CloudAddGroupWindow_CreateRootDialog", null, null, null, true, true, false, null, () =>
            {
                // Setting DialogResult and closing the window are marshalled onto the UI thread
                // through Invoke.
                System.Windows.Application.Current.Invoke(() =>
                {
                    this.owner.DialogResult = true;
                    this.owner.Close();
                });
            });
        }

        private void Verify()
        {
            ThrowHelper.CheckNullOrEmpty(this.name,
                string.Format((string)System.Windows.Application.Current.FindResourceSafe("Dict_String_Template_CanNot_Empty"),
                (string)System.Windows.Application.Current.FindResourceSafe("Common_Name")));
            ThrowHelper.CheckNullOrEmpty(this.selectedOrg?.Name,
                string.Format((string)System.Windows.Application.Current.FindResourceSafe("Dict_String_Template_CanNot_Empty"),
                (string)System.Windows.Application.Current.FindResourceSafe("Common_Organization")));
            // The count is turned into a string for CheckInt32, with bounds 2 and 500. For
            // example, one picked device fails the check, two pass, and 501 fail.
            ThrowHelper.CheckInt32(this.selectedDevices.GetCacheList().Count.ToString(),
                string.Format((string)System.Windows.Application.Current.FindResourceSafe("Dict_String_Template_Collection_Length"),
                (string)System.Windows.Application.Current.FindResourceSafe("Dict_Device"), "(2-500)"), 2, 500);
        }


        private async Task LoadOrgs()
        {
            // Asks for projects with no organization filter and an empty keyword, then builds the
            // organization tree from the result.
            var orgs = await rpcCloudAPI.GetAllProjectsAsync(userManager.CurrentUser.UToken, 1, null, "");
            this.Groups = AddDeviceTreeNode.FromApi(orgs);
        }

        /// <summary>
        /// With an empty keyword, this fetches all devices and the projects under the selected
        /// organization and builds a tree that mixes both. Otherwise it fetches only the devices
        /// that match the keyword and hangs them as flat children of a fresh root.
        /// </summary>
        private async Task LoadDevices()
        {
            var rootNode = new AllDeviceBaseTreeNode(null);
            GetAllProjectsResult orgs = null;
            GetAllDeviceList devices;
            if (string.IsNullOrEmpty(AllDeviceQueryKeyword))
            {
                devices = await rpcCloudAPI.GetAllDeviceListAsync(userManager.CurrentUser.UToken, true, selectedOrg?.Id, "");
                orgs = await rpcCloudAPI.GetAllProjectsAsync(userManager.CurrentUser.UToken, 1, selectedOrg?.Id,
                    allDeviceQueryKeyword);
                
                rootNode = AllDeviceBaseTreeNode.FromApi(orgs, devices, this);

            }
            else if (AllDeviceQueryKeyword != "")
            {
                devices = await rpcCloudAPI.GetAllDeviceListAsync(userManager.CurrentUser.UToken, true, selectedOrg?.Id, allDeviceQueryKeyword);
                foreach (var d in devices.List)
                {
                    // Each device becomes a leaf. A device with Name "Pump", Sn "A1" and Devid 7
                    // gives the caption "Pump (A1)" and the NodeId "d_7".
                    rootNode.AddChild((p) => new AllDeviceBaseTreeNodeDevice(p) { Caption = d.Name + " (" + d.Sn + ")", Tag = d,NodeId = "d_"+d.Devid})  ;
                }
            }
            
            // Replaces the whole tree through the property, which raises a change notification,
            // rather than editing the old tree in place.
            this.AllDevicesRoot = rootNode;

        }
 
    }

    /// <summary>
    /// Holds the name and serial number of one picked device, with a combined label for display.
    /// </summary>
    public class SelectedDeviceViewModel : Wpf.Mvvm.BaseViewModel
    {
        private string name;

        public string Sn
        {
            get => sn;
            set => SetProperty(ref sn, value);

        }

        private string sn;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);

        }

        /// <summary>
        /// Computed on each read and not raised by SetProperty, so a change to Name or Sn does not
        /// notify DisplayName by itself. Name "Pump" and Sn "A1" give "Pump (A1)".
        /// </summary>
        public string DisplayName => Name + " (" + Sn + ")";
    }
}
