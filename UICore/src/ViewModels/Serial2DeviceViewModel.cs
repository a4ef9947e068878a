/*
 * View models for device rows and group rows tied to serial ports, plus a sortable binding-list
 * wrapper for each row type. Each row property notifies bindings through SetProperty. A device
 * row's status can be fed from I/O channel change data via UpdateStatus, and that also refreshes
 * its localized status text.
 */
using Common.Models;
using Common.Rpc.Grpc.Event;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using UICore.Wpf;
using UICore.Wpf.ComponentModel;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// 可排序设备集合
    /// </summary>
    public class Serial2DeviceSortableBindingList : SortableBindingList<Serial2DeviceViewModel>
    {
        /// <summary>
        /// Hands the given list to the SortableBindingList base unchanged, so all sorting comes
        /// from the base.
        /// </summary>
        public Serial2DeviceSortableBindingList(IList<Serial2DeviceViewModel> list) : base(list)
        {
        }
    }

    /// <summary>
    /// 可排序设备组合
    /// </summary>
    public class Serial2GroupSortableBindingList : SortableBindingList<Serial2GroupViewModel>
    {
        /// <summary>
        /// Same wrapper as the device list, but for group rows.
        /// </summary>
        public Serial2GroupSortableBindingList(IList<Serial2GroupViewModel> list) : base(list)
        {
        }
    }

    /// <summary>
    /// Row state for one device. Apart from DeviceStatus, whose setter also notifies the display
    /// text, every property simply stores its value through SetProperty.
    /// </summary>
    public class Serial2DeviceViewModel : BaseViewModel
    {
        private bool isSelected;

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected
        {
            get => isSelected; set =>
                SetProperty(ref isSelected, value);
        }

        private bool isRowEnabled;

        /// <summary>
        /// 该项是否可用
        /// </summary>
        public bool IsRowEnabled
        {
            get => isRowEnabled; set =>
                SetProperty(ref isRowEnabled, value);
        }

        private Brush rowColor;

        /// <summary>
        /// 行颜色
        /// </summary>
        public Brush RowColor
        {
            get => rowColor; set =>
                 SetProperty(ref rowColor, value);
        }

        private DeviceStatus deviceStatus;

        /// <summary>
        /// 设备状态
        /// </summary>
        public DeviceStatus DeviceStatus
        {
            get => deviceStatus; set
            {
                // DeviceStatusDisplay is computed and has no backing field, so it has to be
                // notified by hand here. Without that, bound text would keep showing the old
                // status.
                SetProperty(ref deviceStatus, value);
                // The display text maps Offline and Online to resource strings found with
                // FindResourceSafe. Any other status gives the literal UnKnown.
                RaisePropertyChanged(nameof(DeviceStatusDisplay));
            }
        }

        /// <summary>
        /// 设备状态
        /// </summary>
        public string DeviceStatusDisplay => deviceStatus switch
        {
            DeviceStatus.Offline => Application.Current.FindResourceSafe<string>("Status_Panel_NetworkType_Offline"),
            DeviceStatus.Online => Application.Current.FindResourceSafe<string>("Status_Panel_NetworkType_Online"),
            _ => "UnKnown",
        };

        private string deviceId;

        /// <summary>
        /// 设备编号
        /// </summary>
        public string DeviceId
        {
            get => deviceId; set =>
                  SetProperty(ref deviceId, value);
        }

        /// <summary>
        /// Held as an int rather than a bool. This class only stores the value and notifies on
        /// change.
        /// </summary>
        private int isOldDevice;

        /// <summary>
        /// 该设备是否是旧设备
        /// </summary>
        public int IsOldDevice
        {
            get => isOldDevice; set =>
                  SetProperty(ref isOldDevice, value);
        }

        private string deviceName;

        public string DeviceName
        {
            get => deviceName; set =>
                  SetProperty(ref deviceName, value);
        }

        private string portName;
        /// <summary>
        /// 串口名
        /// </summary>
        public string PortName
        {
            get => portName;
            set => SetProperty(ref portName, value);
        }

        /// <summary>
        /// Only the DeviceStatus type changes the row. Temperature, Humidity, Appversion, Sn,
        /// RestTime and any unlisted type are accepted and ignored.
        /// </summary>
        public void UpdateStatus(IoChannelChangedOriginalDataType t, IoChannelChangedOriginalData od)
        {
            switch (t)
            {
                case IoChannelChangedOriginalDataType.Temperature:
                case IoChannelChangedOriginalDataType.Humidity:
                case IoChannelChangedOriginalDataType.Appversion:
                case IoChannelChangedOriginalDataType.Sn:
                case IoChannelChangedOriginalDataType.RestTime:
                    break;
                case IoChannelChangedOriginalDataType.DeviceStatus:
                    // The raw status is cast to the DeviceStatus enum and assigned through the
                    // property, so DeviceStatusDisplay refreshes as well. A value matching neither
                    // Offline nor Online displays as UnKnown.
                    DeviceStatus = (DeviceStatus)od.NewData.DeviceStatus;
                    break;
                default:
                    break;
            }
        }
    }
}
