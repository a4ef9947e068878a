using MahApps.Metro.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;
using UICore.ViewModels;
using UICore.Wpf;

namespace UICore.Views
{
	/// <summary>
	/// Cloud sign-in; the work is in its view model, which gets the password box as the command
	/// parameter. The title bar holds the way back to LAN mode and the settings.
	/// </summary>
	public partial class LoginWindow : MetroWindow
	{
		private readonly IRpcModeManager modeManager;

		public LoginWindow(IRpcModeManager modeManager)
		{
			this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
			InitializeComponent();
		}

		/// <summary>
		/// As MainWindow switches to cloud mode: the service takes the mode and restarts, and the
		/// starting window waits for it and opens the LAN main window. Opened over a running main
		/// window, the login window is not the main window, so it closes itself here.
		/// </summary>
		private void btnLan_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBoxResult.OK != Application.Current.ShowWindowsConfirm(this, Application.Current.FindResourceSafe<string>("Msg_Switch_Lan_Mode_Acknowledgement")))
			{
				return;
			}
			_ = Application.Current.ShowNotMainProgressDialogTask(() =>
			{
				modeManager.ChangeToLanMode(changeCache: false, useRpc: true);
				Application.Current.Invoke(() =>
				{
					foreach (Window window in Application.Current.Windows)
					{
						if (window is DataMonitoringWindow)
						{
							window.Close();
						}
					}
					var isMainWindow = Application.Current.MainWindow == this;
					Application.Current.OpenNewMainWindow<StartingWindow, StartingViewForWindowModel>();
					if (!isMainWindow)
					{
						Close();
					}
					// The switch to cloud mode that MainWindow began is over, so it may run again.
					GlobalHelper.Default.CloseSwitch("Login_Flag");
				});
				return Task.CompletedTask;
			}, this, null, "LoginWindow_CreateRootDialog");
		}

		private void btnSetting_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.OpenNewWindowDialog<SettingByLoginWindow, SettingByLoginWindowViewModel>(GlobalConstant.DIALOG1_SHOW, out var dialogResult, this);
		}
	}
}
