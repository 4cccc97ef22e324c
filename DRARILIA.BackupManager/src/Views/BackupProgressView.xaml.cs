using System.Windows.Controls;

namespace DRARILIA.BackupManager.Views
{
	/// <summary>
	/// The progress window of <see cref="ViewModels.BackupProgressViewModel"/>.
	/// </summary>
	public partial class BackupProgressView : UserControl
	{
		public BackupProgressView()
		{
			InitializeComponent();
		}
	}
}
