/*
 * Shows details of one group taken from a Serial2GroupViewModel. On Loaded, it first copies the
 * group's name, virtual device number and device count into bindable properties. It then runs an
 * RpcCloudAPI.GetTransGroup call inside a progress dialog owned by the window. The returned
 * devices fill DeviceList as rows of serial number and name. The nested types give that list a
 * concrete sortable binding type and a per-row view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UICore.ViewModels;
using UICore.Wpf;
using Application = System.Windows.Application;
using UICore.Wpf.Mvvm;
using UICore.CloudAPIs;
using UICore.Wpf.ComponentModel;
using Common.Abstractions;
using Common;
using Common.Models.APIResult;
using Common.Utils;
using Common.Models;
using Autofac;
using UICore.Wpf.Domain;

namespace UICore.ViewModels
{
    public class TransGroupInfoViewModel : BaseViewModel
    {
        private readonly Window owner;
        private readonly Serial2GroupViewModel transGroup;
        private readonly RpcCloudAPI rpcCloudAPI;
        private readonly IUserManager userManager;

        private string groupName;
        private string virtualDeviceNo;
        private long deviceCount;
        private GroupInfoDevicesSortableBindingList deviceList;

        public TransGroupInfoViewModel(
            Window owner,
            Serial2GroupViewModel transGroup,
            RpcCloudAPI rpcCloudAPI,
            IUserManager userManager)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.transGroup = transGroup ?? throw new ArgumentNullException(nameof(transGroup));
            this.rpcCloudAPI = rpcCloudAPI ?? throw new ArgumentNullException(nameof(rpcCloudAPI));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        }

        public string GroupName
        {
            get { return groupName; }
            set { SetProperty(ref groupName, value); }
        }
        public string VirtualDeviceNo
        {
            get { return virtualDeviceNo; }
            set { SetProperty(ref virtualDeviceNo, value); }
        }
        public long DeviceCount
        {
            get { return deviceCount; }
            set { SetProperty(ref deviceCount, value); }
        }

        public GroupInfoDevicesSortableBindingList DeviceList
        {
            get
            {
                return deviceList;
            }
            set
            {
                SetProperty(ref deviceList, value);
            }
        }

        public ICommand LoadedCommand
        {
            get
            {
                return new AnotherCommandImplementation(Loaded);
            }
        }

        private void Loaded(object obj)
        {
            // The property setters and the start of the progress dialog run on a worker thread,
            // not the UI thread.
            Task.Run(() =>
            {
                VirtualDeviceNo = transGroup.VirtualDeviceNo;
                GroupName = transGroup.Name;
                DeviceCount = transGroup.DeviceIdsCount;
                Application.Current.ShowNotMainProgressDialogTask(async () =>
                {
                    // Uses the UToken of the current user, so CurrentUser must be set, or this
                    // throws inside the dialog task. The group's DeviceIdsCount is passed along
                    // with 1 as the last two arguments.
                    GetTransGroupResult r = await rpcCloudAPI.GetTransGroup(userManager.CurrentUser.UToken, transGroup.Id, 1, transGroup.DeviceIdsCount);
                    // Each returned item becomes one row, mapping DeviceNo to SN and DeviceName to
                    // Name. The whole list object is replaced, so bindings see a single change.
                    DeviceList = new GroupInfoDevicesSortableBindingList(r.DeviceIdsInfo.List.Select(i => new GroupInfoDeviceViewModel
                    {
                        SN = i.DeviceNo,
                        Name = i.DeviceName
                    }).ToList());
                }, owner, null, "TransGroupInfoWindow_CreateRootDialog", null, null, null, true, true, false, null, null);
            });
        }

        /// <summary>
        /// Adds no members; it passes the given list to the SortableBindingList base.
        /// </summary>
        public class GroupInfoDevicesSortableBindingList : SortableBindingList<GroupInfoDeviceViewModel>
        {
            public GroupInfoDevicesSortableBindingList(IList<GroupInfoDeviceViewModel> list) : base(list)
            {
            }
        }

        /// <summary>
        /// One row of DeviceList; both properties raise change notifications through SetProperty.
        /// </summary>
        public class GroupInfoDeviceViewModel : BaseViewModel
        {
            private string sN;
            private string name;

            public string SN
            {
                get { return sN; }
                set { SetProperty(ref sN, value); }
            }

            public string Name
            {
                get { return name; }
                set { SetProperty(ref name, value); }
            }
        }
    }
}
