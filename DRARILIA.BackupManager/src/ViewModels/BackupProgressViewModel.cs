/*
 * Shows the progress of a backup or restore. Its public handlers match the events a backup helper
 * raises, and each one turns an event into a bindable property change or a new line in Messages.
 * Every message is also written to the logger passed to the constructor, so the window and the log
 * carry the same text.
 */
using System;
using Caliburn.Micro;
using DRARILIA.HelperLib;
using DRARILIA.ZipLibrary;

namespace DRARILIA.BackupManager.ViewModels
{
	/// <summary>
	/// Progress window of a backup or restore: the overall percent, the current step and the messages.
	/// </summary>
	public class BackupProgressViewModel : Screen
	{
		private readonly ILogger logger;
		private readonly BindableCollection<string> MessagesValue = new BindableCollection<string>();
		private int PercentValue;
		private string StatusValue;

		public BackupProgressViewModel(ILogger logger)
		{
			this.logger = logger;
			this.DisplayName = "Progress";
		}

		public BindableCollection<string> Messages
		{
			get { return this.MessagesValue; }
		}

		public int Percent
		{
			get
			{
				return this.PercentValue;
			}
			set
			{
				this.PercentValue = value;
				this.NotifyOfPropertyChange(() => this.Percent);
			}
		}

		public string Status
		{
			get
			{
				return this.StatusValue;
			}
			set
			{
				this.StatusValue = value;
				this.NotifyOfPropertyChange(() => this.Status);
			}
		}

		/// <summary>
		/// Resets the window for the next job; because the setters raise notifications, the bound
		/// view clears as well.
		/// </summary>
		public void Clear()
		{
			this.Messages.Clear();
			this.Percent = 0;
			this.Status = String.Empty;
		}

		public void BackupHelper_MessageOutput(object sender, MessageOutputEventArgs e)
		{
			this.logger.AddToLog(e.LogLevel, e.Message);
			this.Messages.Add(e.Message);
		}

		public void BackupHelper_SaveProgress(object sender, ZipProgressEventArgs e)
		{
			// The format "{0:00}" pads to two digits, so 5 shows as "Saving: 05% done" and 100 as
			// "Saving: 100% done".
			this.Status = String.Format("Saving: {0:00}% done", e.Percent);
		}

		public void BackupHelper_ExtractProgress(object sender, ZipProgressEventArgs e)
		{
			this.Status = String.Format("Extracting: {0:00}% done", e.Percent);
		}

		public void BackupHelper_EncryptionProgress(object sender, EventArgs e)
		{
			this.CryptoStatus("Encrypting", sender);
		}

		public void BackupHelper_DecryptionProgress(object sender, EventArgs e)
		{
			this.CryptoStatus("Decrypting", sender);
		}

		/// <summary>
		/// These events carry the percent in the sender, not in the event args. A sender that is
		/// not a boxed int leaves the status unchanged.
		/// </summary>
		private void CryptoStatus(string type, object sender)
		{
			if (sender is int)
			{
				this.Status = String.Format("{0} file.. {1:00} %", type, (int)sender);
			}
		}

		public void BackupHelper_ProgressPercent(object sender, EventArgs e)
		{
			// Uses the same convention: only an int sender changes Percent.
			if (sender is int)
			{
				this.Percent = (int)sender;
			}
		}

		public void BackupHelper_FinishedBackupTask(object sender, EventArgs e)
		{
			this.Status = "Backup finished.";
		}

		public void BackupHelper_FinishedRestoreTask(object sender, EventArgs e)
		{
			this.Status = "Restore finished.";
		}
	}
}
