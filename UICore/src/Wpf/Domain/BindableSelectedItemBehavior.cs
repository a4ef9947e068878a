/*
 * Gives a TreeView a bindable SelectedItem, since the control's own SelectedItem is read-only. On
 * attach it listens to SelectedItemChanged and copies each new selection into the dependency
 * property, and on detach it unsubscribes. Setting the property from a binding only selects
 * something when the value is a TreeViewItem container.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace UICore.Wpf.Domain
{
    public class BindableSelectedItemBehavior : Behavior<TreeView>
    {
        #region SelectedItem Property

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedItem.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
            "SelectedItem",
            typeof(object),
            typeof(BindableSelectedItemBehavior),
            new UIPropertyMetadata(null, OnSelectedItemChanged));

        #endregion

        #region OnSelectedItemChanged

        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Data items fail this cast and are ignored, so binding a view-model object here does
            // not select its node. Only a TreeViewItem gets marked as selected.
            var item = e.NewValue as TreeViewItem;
            item?.SetValue(TreeViewItem.IsSelectedProperty, true);
        }
        #endregion

        #region OnAttached / OnDetaching

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // AssociatedObject can already be null at this point, so the unsubscribe is guarded.
            if (AssociatedObject != null)
            {
                this.AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            }
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // This write re-enters OnSelectedItemChanged, which for a data item does nothing more.
            this.SelectedItem = e.NewValue;
        }

        #endregion
    }
}
