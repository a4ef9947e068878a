using System.Collections.Generic;
using UICore.Wpf.ComponentModel;

namespace UICore.ViewModels
{
    /// <summary>
    /// One page of local virtual ports, as the main windows' grid shows it.
    /// </summary>
    public class MainDataSortableBindingList : SortableBindingList<VsPortViewModel>
    {
        public MainDataSortableBindingList(IList<VsPortViewModel> list) : base(list)
        {
        }
    }

    /// <summary>
    /// One page of cloud virtual ports, as the cloud main window's grid shows it.
    /// </summary>
    public class MainCloudDataSortableBindingList : SortableBindingList<CloudVsPortViewModel>
    {
        public MainCloudDataSortableBindingList(IList<CloudVsPortViewModel> list) : base(list)
        {
        }
    }

    /// <summary>
    /// The serial channels of one cloud device in a transparent session.
    /// </summary>
    public class CloudSerialDeviceBindingList : SortableBindingList<CloudSerialDeviceViewModel>
    {
        public CloudSerialDeviceBindingList(IList<CloudSerialDeviceViewModel> list) : base(list)
        {
        }
    }
}
