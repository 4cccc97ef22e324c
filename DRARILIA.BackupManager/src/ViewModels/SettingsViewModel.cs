/*
 * Edits a copy of the static backup settings. Save writes the copy back and persists it; closing
 * without Save leaves the settings as they were.
 */
using Caliburn.Micro;
using BackupSettings = DRARILIA.BackupManagerCore.Configuration.Settings;

namespace DRARILIA.BackupManager.ViewModels
{
	/// <summary>
	/// Dialog to edit the encryption settings and save them.
	/// </summary>
	public class SettingsViewModel : Screen
	{
		private int IterationsValue;

		public SettingsViewModel()
		{
			this.DisplayName = "Settings";
			this.UseEncryption = BackupSettings.UseEncryption;
			this.Password = BackupSettings.Password;
			this.Salt = BackupSettings.Salt;
			// Values below 1 are raised to 1, so a stored 0 shows as 1 and the dialog opens with
			// Save enabled.
			this.Iterations = BackupSettings.Iterations < 1 ? 1 : BackupSettings.Iterations;
		}

		public bool UseEncryption { get; set; }

		public string Password { get; set; }

		public string Salt { get; set; }

		public int Iterations
		{
			get
			{
				return this.IterationsValue;
			}
			set
			{
				this.IterationsValue = value;
				this.NotifyOfPropertyChange(() => this.Iterations);
				// Caliburn.Micro binds CanSave as the guard of Save, so this notification enables
				// or disables the Save button whenever the count changes.
				this.NotifyOfPropertyChange(() => this.CanSave);
			}
		}

		public bool CanSave
		{
			get { return this.Iterations > 0; }
		}

		public void Save()
		{
			BackupSettings.UseEncryption = this.UseEncryption;
			BackupSettings.Password = this.Password;
			BackupSettings.Salt = this.Salt;
			BackupSettings.Iterations = this.Iterations;
			BackupSettings.Save(MainViewModel.logger);
			this.TryClose(true);
		}
	}
}
