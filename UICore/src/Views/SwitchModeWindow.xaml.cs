using MahApps.Metro.Controls;
using System;
using System.Windows;

namespace UICore.Views
{
	/// <summary>
	/// Lets the user pick LAN or cloud mode. The choice is kept in the mode cache and the window
	/// closes with DialogResult true; closing it any other way leaves the mode unset.
	/// </summary>
	public partial class SwitchModeWindow : MetroWindow
	{
		private readonly IRpcModeManager modeManager;
		private readonly bool firstRun;

		public SwitchModeWindow(IRpcModeManager modeManager, bool firstRun)
		{
			this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
			this.firstRun = firstRun;
			InitializeComponent();
		}

		private void btnLan_Click(object sender, RoutedEventArgs e)
		{
			SwitchMode("lan");
		}

		private void btnCloud_Click(object sender, RoutedEventArgs e)
		{
			SwitchMode("cloud");
		}

		/// <summary>
		/// On the first run the service is not started yet and reads the mode from the cache when it
		/// starts, so only a later switch tells a running service.
		/// </summary>
		private void SwitchMode(string mode)
		{
			modeManager.ChangeAppMode(mode, true, !firstRun);
			DialogResult = true;
		}
	}
}
