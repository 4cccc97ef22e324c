using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using Caliburn.Micro;
using DRARILIA.BackupManager.Caliburn.Micro;
using DRARILIA.BackupManager.ViewModels;
using DRARILIA.HelperLib;

namespace DRARILIA.BackupManager
{
	/// <summary>
	/// Starts the program: creates the logger, shows <see cref="MainViewModel"/> in the ShellView and closes the log on exit.
	/// </summary>
	public class AppBootstrapper : BootstrapperBase
	{
		public AppBootstrapper()
		{
			this.Initialize();
		}

		protected override void Configure()
		{
			// The main window is ShellView, not the MainView that the naming convention looks for.
			ViewLocator.NameTransformer.AddRule("^" + Regex.Escape(typeof(MainViewModel).FullName) + "$", typeof(ShellView).FullName);
		}

		protected override void OnStartup(object sender, StartupEventArgs e)
		{
			MainViewModel.logger = new Logger(Assembly.GetExecutingAssembly(), Logger.LoggerType.File, false);
			this.DisplayRootViewFor<MainViewModel>();
		}

		protected override void OnExit(object sender, EventArgs e)
		{
			MainViewModel.logger.CloseLog();
		}
	}
}
