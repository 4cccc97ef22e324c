using System.Windows;

namespace DRARILIA.BackupManager
{
	/// <summary>
	/// The application; its resources create the <see cref="AppBootstrapper"/>.
	/// </summary>
	public partial class App : Application
	{
	}
}
