using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// Data context of CloudSerialSelectWindow, opened by CloudCreateViewModel for a device with
    /// several serial ports: one row per device port (channel). Confirm leaves one flag per channel
    /// in GlobalHelper.lisSerialSelect (true = create a virtual port for it) and closes the window
    /// with DialogResult true; the caller reads both.
    /// </summary>
    public class CloudSerialSelectViewModel : BaseViewModel
    {
        /// <summary>
        /// CloudCreateViewModel keeps 8 slots per device (its per-channel arrays), so no more
        /// channels are offered.
        /// </summary>
        public const int MAX_CHANNELS = 8;

        private readonly Window owner;

        public CloudSerialSelectViewModel(Window owner, int serial2DevicePortNum)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            DataList = Enumerable.Range(0, Math.Clamp(serial2DevicePortNum, 0, MAX_CHANNELS))
                .Select(i => new CloudSerialSelectItemViewModel(i))
                .ToList();
        }

        public IReadOnlyList<CloudSerialSelectItemViewModel> DataList { get; }

        public ICommand ConfirmCommand => new AnotherCommandImplementation(Confirm);

        private void Confirm(object obj)
        {
            if (!DataList.Any(i => i.IsChecked))
            {
                Application.Current.ShowWindowsMessageBox(owner, Application.Current.FindResourceSafe<string>("NO_PORTS_SELECTED"));
                return;
            }

            GlobalHelper.lisSerialSelect.Clear();
            GlobalHelper.lisSerialSelect.AddRange(DataList.Select(i => i.IsChecked));
            owner.DialogResult = true;
        }
    }

    /// <summary>One channel of the device; Name is its one-based number.</summary>
    public class CloudSerialSelectItemViewModel : BaseViewModel
    {
        private bool isChecked = true;

        public CloudSerialSelectItemViewModel(int index)
        {
            Index = index;
            Name = (index + 1).ToString();
        }

        public int Index { get; }

        public string Name { get; }

        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }
    }
}
