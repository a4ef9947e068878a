// Small stand-in for the MahApps.Metro library, written for this project.
// Only what UICore's XAML and code use: MetroWindow (a plain Window whose client area shows the
// window commands in a strip at the top), WindowCommands and ProgressRing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MahApps.Metro.Controls
{
    /// <summary>A plain Window. Left/RightWindowCommands are shown left and right in a strip above the content
    /// (template in Themes/Generic.xaml); the title bar is the normal system one.</summary>
    public class MetroWindow : Window
    {
        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public static readonly DependencyProperty LeftWindowCommandsProperty = DependencyProperty.Register(
            nameof(LeftWindowCommands), typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(
            nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null));

        public WindowCommands LeftWindowCommands
        {
            get => (WindowCommands)GetValue(LeftWindowCommandsProperty);
            set => SetValue(LeftWindowCommandsProperty, value);
        }

        public WindowCommands RightWindowCommands
        {
            get => (WindowCommands)GetValue(RightWindowCommandsProperty);
            set => SetValue(RightWindowCommandsProperty, value);
        }
    }

    /// <summary>An ItemsControl that lays its items out in a row.</summary>
    public class WindowCommands : ItemsControl
    {
        static WindowCommands()
        {
            var panel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)));
            panel.VisualTree.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(panel));
        }
    }

    /// <summary>A busy indicator: an indeterminate bar while IsActive is true, collapsed otherwise.</summary>
    public class ProgressRing : Control
    {
        static ProgressRing()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(true));

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }
    }
}

// UICore imports these namespaces without using anything from them; a type must exist in each for
// the using directives to compile.
namespace MahApps.Metro.Controls.Dialogs { internal static class NamespaceMarker { } }
namespace MahApps.Metro.Theming { internal static class NamespaceMarker { } }
// Separate assembly (MahApps.Metro.IconPacks) in the real world; only its namespace is imported.
namespace MahApps.Metro.IconPacks { internal static class NamespaceMarker { } }
