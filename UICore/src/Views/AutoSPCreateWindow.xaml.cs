/*
 * Code-behind for a MetroWindow that only loads its XAML-defined content through
 * InitializeComponent and adds no behavior of its own.
 */
using MahApps.Metro.Controls;
using Common.Utils;
using System.IO.Ports;
using UICore.ViewModels;
using System.Windows.Controls;
using System.Windows;
using Common.Abstractions;

namespace UICore.Views
{
    /// <summary>
    /// Interaction logic for AutoSPCreateWindow.xaml
    /// </summary>
    public partial class AutoSPCreateWindow : MetroWindow
    {
        public AutoSPCreateWindow()
        {
            InitializeComponent();
        }
    }
}
