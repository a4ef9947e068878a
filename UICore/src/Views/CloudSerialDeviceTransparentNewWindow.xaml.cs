/*
 * Code-behind that makes a right mouse press select the grid row under the cursor.
 * GetElementFromPoint hit-tests the point and walks up the visual tree until it reaches an item
 * container.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace UICore.Views
{
    /// <summary>
    /// CloudSerialDeviceTransparentNewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloudSerialDeviceTransparentNewWindow : MahApps.Metro.Controls.MetroWindow
    {
        public CloudSerialDeviceTransparentNewWindow()
        {
            InitializeComponent();
        }

        private void dgData_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //鼠标右键单击时 直接选中当前行
            var item = GetElementFromPoint((System.Windows.Controls.ItemsControl)sender, e.GetPosition((System.Windows.Controls.ItemsControl)sender));
            dgData.SelectedItem = item;
        }

        internal static object? GetElementFromPoint(System.Windows.Controls.ItemsControl itemsControl, Point point)
        {
            // Walks from the hit element up through its visual parents; reaching the ItemsControl
            // itself means the point is outside any row, so null is returned.
            for (UIElement element = itemsControl.InputHitTest(point) as UIElement; element is not null; element = (UIElement)VisualTreeHelper.GetParent(element))
            {
                if (element == itemsControl)
                {
                    return null;
                }

                // ItemFromContainer returns DependencyProperty.UnsetValue for elements that are
                // not item containers, so the walk moves on to the parent.
                object? item = itemsControl.ItemContainerGenerator.ItemFromContainer(element);
                if (!item.Equals(DependencyProperty.UnsetValue))
                {
                    return item;
                }
            }
            // Reached when nothing was hit or the parent chain ended.
            return null;
        }
    }
}
