using MahApps.Metro.Controls;

namespace UICore.Views
{
	/// <summary>
	/// Language and proxy settings; everything is bound to its view model, whose confirm command
	/// gets the window to close it.
	/// </summary>
	public partial class SettingWindow : MetroWindow
	{
		public SettingWindow()
		{
			InitializeComponent();
		}
	}
}
