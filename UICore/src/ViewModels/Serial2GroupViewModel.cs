/*
 * Row view model for one device group. It holds selection and enabled flags plus the group's
 * number, name, device count and port name, and each of these notifies bindings through
 * SetProperty; only Id does not.
 */
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    public class Serial2GroupViewModel : BaseViewModel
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

        /// <summary>
        /// Plain auto-property, so changing Id raises no change notification. Bound views see only
        /// the value present when they read it.
        /// </summary>
        public long Id { get; set; }

        private string groupSn;

        /// <summary>
        /// 组编号
        /// </summary>
        public string VirtualDeviceNo
        {
            // Stored in the field groupSn, although the property is named VirtualDeviceNo.
            get => groupSn; set =>
                  SetProperty(ref groupSn, value);
        }

        private string groupName;

        public string Name
        {
            get => groupName; set =>
                  SetProperty(ref groupName, value);
        }

        private long deviceCount;

        /// <summary>
        /// 设备编号数量
        /// </summary>
        public long DeviceIdsCount
        {
            // Holds the count exactly as the caller sets it. Nothing here recomputes it from a
            // list of devices.
            get => deviceCount; set =>
                  SetProperty(ref deviceCount, value);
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

    }
}
