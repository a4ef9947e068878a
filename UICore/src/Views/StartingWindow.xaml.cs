using MahApps.Metro.Controls;

namespace UICore.Views
{
	/// <summary>
	/// The start-up screen. Its view model runs the start-up checks from the window's Loaded event
	/// and closes the window when they end.
	/// </summary>
	public partial class StartingWindow : MetroWindow
	{
		public StartingWindow()
		{
			InitializeComponent();
		}
	}
}
