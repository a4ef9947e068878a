using MahApps.Metro.Controls;

namespace UICore.Views
{
	/// <summary>
	/// Cloud sign-in; the work is in its view model, which gets the password box as the command
	/// parameter.
	/// </summary>
	public partial class LoginWindow : MetroWindow
	{
		public LoginWindow()
		{
			InitializeComponent();
		}
	}
}
