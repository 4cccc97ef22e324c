/*
 * Main window logic for a backup tool: keeps a bound list of file and folder paths plus a
 * destination folder, loads both from the shared settings on construction and writes them back
 * after each edit. Add, RemoveSelected and SelectDestination change the list or destination, then
 * SaveSettings copies both into the settings and saves them. The four Can guards all need a
 * non-empty list and an existing destination directory, and RefreshButtons re-raises them after
 * changes. Backup and Restore attach one shared progress view model to BackupHelper's static
 * events, show it, start the task, then detach the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using DRARILIA.BackupManagerCore;
using DRARILIA.BackupManagerCore.Configuration;
using DRARILIA.HelperLib;
using BackupSettings = DRARILIA.BackupManagerCore.Configuration.Settings;


namespace DRARILIA.BackupManager.ViewModels
{
	public class MainViewModel : PropertyChangedBase
	{
		/// <summary>
		/// Static and never assigned here; every log call in this class dereferences it, so it
		/// needs a value before SelectCachedBackup or SelectCachedRestore run.
		/// </summary>
		internal static ILogger logger;
		private BindableCollection<string> ListViewValue = new BindableCollection<string>();
		private string SelectedListViewValue;
		private string EncryptionLabelValue;
		private string DestinationLabelValue;
		private string DestinationLabelColorValue;
		private static BackupProgressViewModel _progressView;

		/// <summary>
		/// The first read builds the instance with the current logger; every later read returns
		/// that same instance after calling Clear, so each Backup or Restore reuses one reset
		/// progress model.
		/// </summary>
		public static BackupProgressViewModel BackupProgressVMSingleton
		{
			get
			{
				if(_progressView == null)
				{
					_progressView = new BackupProgressViewModel(logger);
				}
				else
				{
					_progressView.Clear();
				}
				return _progressView;
			}
		}

		public BindableCollection<string> ListView
		{
			get
			{
				return this.ListViewValue;
			}
			set
			{
				// Replacing the whole collection changes Count, so the guards are re-raised; Add
				// edits the collection in place and refreshes them itself.
				this.ListViewValue = value;
				this.NotifyOfPropertyChange(() => this.ListView);
				this.RefreshButtons();
			}
		}

		public string SelectedListView
		{
			get
			{
				return this.SelectedListViewValue;
			}
			set
			{
				this.SelectedListViewValue = value;
				this.NotifyOfPropertyChange(() => this.SelectedListView);
			}
		}

		public string EncryptionLabel
		{
			get
			{
				return this.EncryptionLabelValue;
			}
			set
			{
				this.EncryptionLabelValue = value;
				this.NotifyOfPropertyChange(() => this.EncryptionLabel);
			}
		}

		public string DestinationLabel
		{
			get
			{
				return this.DestinationLabelValue;
			}
			set
			{
				this.DestinationLabelValue = value;
				this.NotifyOfPropertyChange(() => this.DestinationLabel);
				// The colour follows whether the path exists right now: an existing folder gives
				// "Black", while an empty or deleted path gives "Red".
				if (System.IO.Directory.Exists(this.DestinationLabel))
				{
					this.DestinationLabelColor = "Black";
				}
				else
				{
					this.DestinationLabelColor = "Red";
				}
				// The guards also test Directory.Exists on this value, so they must be
				// re-evaluated whenever the destination changes.
				this.RefreshButtons();
				this.NotifyOfPropertyChange(() => this.DestinationLabelColor);
			}
		}

		public string DestinationLabelColor
		{
			get
			{
				return this.DestinationLabelColorValue;
			}
			set
			{
				this.DestinationLabelColorValue = value;
				this.NotifyOfPropertyChange(() => this.DestinationLabelColor);
			}
		}

		/// <summary>
		/// Caliburn.Micro enables a button from the matching Can property, but these are computed
		/// getters, so change notifications have to be raised by hand.
		/// </summary>
		private void RefreshButtons()
		{
			this.NotifyOfPropertyChange(() => this.DestinationLabel);
			this.NotifyOfPropertyChange(() => this.CanSelectCachedBackup);
			this.NotifyOfPropertyChange(() => this.CanSelectCachedRestore);
			this.NotifyOfPropertyChange(() => this.CanBackup);
			this.NotifyOfPropertyChange(() => this.CanRestore);
		}

		public MainViewModel()
		{
			// Load must run before Destination and Files are read; when Files is non-empty, Add
			// saves the settings straight back.
			BackupSettings.Load(logger);
			this.DestinationLabel = BackupSettings.Destination;
			this.RefreshEncryptionInfo();
			if(BackupSettings.Files != null)
			{
				this.Add(BackupSettings.Files.ToArray());
			}
			this.RefreshButtons();
		}

		private void RefreshEncryptionInfo()
		{
			this.EncryptionLabel = String.Format("Encryption: {0}", BackupSettings.UseEncryption ? "AES" : "None");
		}

		public void Settings()
		{
			var settings = new SettingsViewModel();
			var windowManager = new WindowManager();
			windowManager.ShowDialog(settings);

			// The dialog is modal, so the label is rebuilt only after it closes and reflects any
			// change to UseEncryption.
			this.EncryptionLabel = String.Format("Encryption: {0}", BackupSettings.UseEncryption ? "AES" : "None");
			this.NotifyOfPropertyChange(() => this.EncryptionLabel);
		}

		public bool CanSelectCachedBackup
		{
			get { return this.ListView.Count > 0 && !String.IsNullOrEmpty(this.DestinationLabel) && System.IO.Directory.Exists(this.DestinationLabel); }
		}

		public void SelectCachedBackup()
		{
			logger.AddToLog(LogLevel.INFO, "Selecting default files for backup..");
			var screen = new SelectScreen(logger, SelectScreen.BackupType.Backup);
			screen.SelectDefaultFiles();
			// Settings are saved only when the dialog returns OK; any other result just logs the
			// abort.
			if (screen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				logger.AddToLog(LogLevel.INFO, "User: Selected files. Saving..");
				screen.GetSelectedFiles();
				BackupSettings.Save(logger);
				logger.AddToLog(LogLevel.INFO, "Default files for backup saved.");
			}
			else
			{
				logger.AddToLog(LogLevel.INFO, "User: Aborted.");
			}
		}

		public bool CanBackup
		{
			get { return this.ListView.Count > 0 && !String.IsNullOrEmpty(this.DestinationLabel) && System.IO.Directory.Exists(this.DestinationLabel); }
		}

		public void Backup()
		{
			// Reading the singleton clears any output from the previous run.
			BackupProgressViewModel window = BackupProgressVMSingleton;

			// Handlers are attached before the window is shown and the task starts, so the window
			// gets the first events.
			BackupHelper.MessageOutput += window.BackupHelper_MessageOutput;
			BackupHelper.SaveProgress += window.BackupHelper_SaveProgress;
			BackupHelper.EncryptionProgress += window.BackupHelper_EncryptionProgress;
			BackupHelper.ProgressPercent += window.BackupHelper_ProgressPercent;
			BackupHelper.FinishedBackupTask += window.BackupHelper_FinishedBackupTask;

			var windowManager = new WindowManager();
			windowManager.ShowWindow(window);

			// Start task
			BackupHelper.Backup(logger, true, false);

			// The events are static and the window model is reused, so handlers left attached
			// would run once more for every later run.
			BackupHelper.FinishedBackupTask -= window.BackupHelper_FinishedBackupTask;
			BackupHelper.ProgressPercent -= window.BackupHelper_ProgressPercent;
			BackupHelper.EncryptionProgress -= window.BackupHelper_EncryptionProgress;
			BackupHelper.SaveProgress -= window.BackupHelper_SaveProgress;
			BackupHelper.MessageOutput -= window.BackupHelper_MessageOutput;
		}

		public bool CanSelectCachedRestore
		{
			get { return this.ListView.Count > 0 && !String.IsNullOrEmpty(this.DestinationLabel) && System.IO.Directory.Exists(this.DestinationLabel); }
		}

		public void SelectCachedRestore()
		{
			logger.AddToLog(LogLevel.INFO, "Selecting default files for restore..");
			var screen = new SelectScreen(logger, SelectScreen.BackupType.Restore);
			screen.SelectDefaultFiles();
			if (screen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				screen.GetSelectedFiles();
				logger.AddToLog(LogLevel.INFO, "User: Selected files. Saving..");
				BackupSettings.Save(logger);
				logger.AddToLog(LogLevel.INFO, "Default files for backup saved.");
			}
			else
			{
				logger.AddToLog(LogLevel.INFO, "User: Aborted.");
			}
		}

		public bool CanRestore
		{
			get { return this.ListView.Count > 0 && !String.IsNullOrEmpty(this.DestinationLabel) && System.IO.Directory.Exists(this.DestinationLabel); }
		}

		public void Restore()
		{
			BackupProgressViewModel window = BackupProgressVMSingleton;

			BackupHelper.MessageOutput += window.BackupHelper_MessageOutput;
			BackupHelper.ExtractProgress += window.BackupHelper_ExtractProgress;
			BackupHelper.DecryptionProgress += window.BackupHelper_DecryptionProgress;
			BackupHelper.ProgressPercent += window.BackupHelper_ProgressPercent;
			BackupHelper.FinishedRestoreTask += window.BackupHelper_FinishedRestoreTask;

			var windowManager = new WindowManager();
			windowManager.ShowWindow(window);

			// Start
			BackupHelper.Restore(logger, true);
			BackupHelper.FinishedRestoreTask -= window.BackupHelper_FinishedRestoreTask;
			BackupHelper.ProgressPercent -= window.BackupHelper_ProgressPercent;
			BackupHelper.DecryptionProgress -= window.BackupHelper_DecryptionProgress;
			BackupHelper.ExtractProgress -= window.BackupHelper_ExtractProgress;
			BackupHelper.MessageOutput -= window.BackupHelper_MessageOutput;
		}

		/// <summary>
		/// Set only by AddDirectory; it is null until then and is used as the starting folder for
		/// all three dialogs.
		/// </summary>
		private string prevSelected;

		public void SelectDestination()
		{
			var dialog = new FolderBrowserDialog();
			dialog.RootFolder = Environment.SpecialFolder.Desktop;
			dialog.SelectedPath = this.prevSelected;
			dialog.ShowNewFolderButton = true;
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				this.DestinationLabel = dialog.SelectedPath;
			}
			// Runs even when the dialog is cancelled, re-saving the unchanged destination and
			// list.
			this.SaveSettings();
		}

		private void SaveSettings()
		{
			BackupSettings.Destination = this.DestinationLabel;
			var list = new List<string>();
			// Copies into a new list, so the settings hold a list separate from the bound
			// collection.
			for(var i = 0; i < this.ListView.Count; i++)
			{
				list.Add(this.ListView[i]);
			}
			BackupSettings.Files = list;
			BackupSettings.Save(logger);
		}

		public void AddFile()
		{
			var dialog = new OpenFileDialog();
			dialog.Multiselect = true;
			dialog.InitialDirectory = this.prevSelected;
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				this.Add(dialog.FileNames);
			}
		}

		public void AddDirectory()
		{
			var dialog = new FolderBrowserDialog();
			dialog.RootFolder = Environment.SpecialFolder.Desktop;
			dialog.SelectedPath = this.prevSelected;
			dialog.ShowNewFolderButton = true;
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				this.prevSelected = dialog.SelectedPath;
				string[] path = new[] {dialog.SelectedPath};
				this.Add(path);
			}
		}

		public void RemoveSelected()
		{
			if(this.SelectedListView != null)
			{
				// Removes the first equal string; Add never stores duplicates, so that is the only
				// match.
				this.ListView.Remove(this.SelectedListView);
			}
			this.RefreshButtons();
			this.SaveSettings();
		}

		private void Add(string[] files)
		{
			// A null or empty array adds nothing, skips the guard refresh and does not save.
			if(files != null && files.Length > 0)
			{
				for(var i = 0; i < files.Length; i++)
				{
					// Exact, case-sensitive string match: "C:\a" and "c:\a" would both be kept.
					if(!this.ListView.Contains(files[i]))
					{
						this.ListView.Add(files[i]);
					}
				}
				this.RefreshButtons();
				this.SaveSettings();
			}
		}
	}
}
