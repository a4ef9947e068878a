using MahApps.Metro.Controls;

namespace UICore.Views
{
	/// <summary>
	/// A transparent group and its devices, loaded by its view model when the window loads.
	/// </summary>
	public partial class TransGroupInfoWindow : MetroWindow
	{
		public TransGroupInfoWindow()
		{
			InitializeComponent();
		}
	}
}
