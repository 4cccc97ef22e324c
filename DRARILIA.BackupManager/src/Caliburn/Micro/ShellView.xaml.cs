#region

using System.Windows;

#endregion

namespace DRARILIA.BackupManager.Caliburn.Micro
{
	/// <summary>
	/// The window that hosts the UI content.
	/// </summary>
	public partial class ShellView : Window
	{
		public ShellView()
		{
			InitializeComponent();
		}
	}
}
