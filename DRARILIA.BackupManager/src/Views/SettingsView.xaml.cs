using System.Windows.Controls;

namespace DRARILIA.BackupManager.Views
{
	/// <summary>
	/// The settings dialog of <see cref="ViewModels.SettingsViewModel"/>.
	/// </summary>
	public partial class SettingsView : UserControl
	{
		public SettingsView()
		{
			InitializeComponent();
		}
	}
}
