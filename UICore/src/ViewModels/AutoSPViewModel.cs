/*
 * Holds one row for a discovered device and a sortable list of such rows. The constructor copies
 * the device's MAC, name and IP text together with the given terminal type and creation result,
 * and starts the row unselected; after that, each property raises change notification through
 * SetProperty.
 */
using System.Collections.Generic;
using UICore.Wpf.ComponentModel;
using UICore.AutoSP.Devices;
using UICore.Wpf.Mvvm.ViewModels;
using UICore.ViewModels;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;
using Common.Rpc.Grpc.Device;


namespace UICore.ViewModels
{
    /// <summary>
    /// 自动发现的ViewModel
    /// </summary>
    public class AutoSpPortViewModel : BaseViewModel
    {
        private bool isSelected;

        private string devMac;

        private string devName;

        private string devIp;

        private TerminalType devNetType;

        private string createResult;

        /// <summary>
        /// Fields are written directly, not through SetProperty, so building a row raises no change
        /// notifications; IP is stored as its string form.
        /// </summary>
        public AutoSpPortViewModel(DiscoveredDevice disDevs, TerminalType devNetType, string createResult)
        {
            this.isSelected = false;
            this.devMac = disDevs.MAC;
            this.devName = disDevs.Name;
            this.devIp = disDevs.IP.ToString();
            this.devNetType = devNetType;

            this.createResult = createResult;
        }

        public bool IsSelected { get => this.isSelected; set => this.SetProperty(ref this.isSelected, value); }

        public string DevMac { get => this.devMac; set => this.SetProperty(ref this.devMac, value); }

        public string DevName { get => this.devName; set => this.SetProperty(ref this.devName, value); }

        public string DevIp { get => this.devIp; set => this.SetProperty(ref this.devIp, value); }

        public TerminalType DevNetType { get => this.devNetType; set => this.SetProperty(ref this.devNetType, value); }

        public string CreateResult { get => this.createResult; set => this.SetProperty(ref this.createResult, value); }

    }

    /// <summary>
    /// Sortable binding list of discovered-device rows; one constructor wraps an existing list and
    /// the other starts empty.
    /// </summary>
    public class AutoDataSortableBindingList : SortableBindingList<AutoSpPortViewModel>
    {
        public AutoDataSortableBindingList(IList<AutoSpPortViewModel> list) : base(list) { }

        public AutoDataSortableBindingList()
        {

        }

    }
}
