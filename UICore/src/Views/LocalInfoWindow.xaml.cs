using System.Windows;

namespace UICore.Views
{
	/// <summary>
	/// LocalInfoWindow.xaml 的交互逻辑
	/// </summary>
	public partial class LocalInfoWindow
	{
		/// <summary>
		/// Window has no logic; content is defined in XAML.
		/// </summary>
		public LocalInfoWindow()
		{
			InitializeComponent();
		}
	}
}
