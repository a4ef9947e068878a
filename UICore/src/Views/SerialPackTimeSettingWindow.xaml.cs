/*
 * Reads both global channel parameters from the LAN device command client when the window loads,
 * and writes both back in one request on confirm. Any error in either step goes into a message box
 * over the window, which then stays open; this includes a box whose text is not a whole number.
 */
using Common.Rpc.Grpc.Device;
using Google.Protobuf.WellKnownTypes;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using UICore.Rpc;
using UICore.Wpf;
using UICore.Wpf.Internals;

namespace UICore.Views
{
	/// <summary>
	/// Shows and sets the global serial packing time and length of the local ports. A set that
	/// the service accepts closes the window with DialogResult true.
	/// </summary>
	public partial class SerialPackTimeSettingWindow : MetroWindow
	{
		private readonly RpcClientManager rpcClientManager;

		public SerialPackTimeSettingWindow(RpcClientManager rpcClientManager)
		{
			this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
			InitializeComponent();
		}

		private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Both text boxes stay as the designer left them until this reply arrives, so a
				// failed read leaves them unfilled.
				var globalParams = await rpcClientManager.GetLanDeviceCommandClient().GetGlobalChannelParams(new Empty());
				tbPackageTime.Text = globalParams.PackageTime.ToString();
				tbPackageLength.Text = globalParams.PackageLength.ToString();
			}
			catch (Exception ex)
			{
				Application.Current.ShowWindowsMessageBox(this, ex.GetFriendlyError());
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog, and that call returns
			// this value.
			DialogResult = false;
		}

		private async void btnConfirm_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The two flags are combined so one request sets both values; int.Parse throws on
				// empty or non-numeric text before any request is sent, and the catch below shows
				// that error.
				await rpcClientManager.GetLanDeviceCommandClient().SetGlobalChannelParams(new SetGlobalChannelParamsRequest
				{
					Type = GlobalChannelParamsType.Packagetime | GlobalChannelParamsType.Packagelength,
					PackageTime = int.Parse(tbPackageTime.Text),
					PackageLength = int.Parse(tbPackageLength.Text),
				}).Ok();
				// Reached only once the awaited set has finished without an exception, so a
				// refused or failed set keeps the dialog open.
				DialogResult = true;
			}
			catch (Exception ex)
			{
				Application.Current.ShowWindowsMessageBox(this, ex.GetFriendlyError());
			}
		}
	}
}
