using MahApps.Metro.Controls;

namespace UICore.Views
{
	/// <summary>
	/// Backup and restore of the ports; the work is in its view model.
	/// </summary>
	public partial class SPImportExportWindow : MetroWindow
	{
		public SPImportExportWindow()
		{
			InitializeComponent();
		}
	}
}
