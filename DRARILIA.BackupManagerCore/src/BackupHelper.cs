/*
 * Runs backup and restore jobs. Backup takes files from a selection dialog or from the cached
 * lists in Settings, zips them with ZipHelper into a date-named folder under Settings.Destination,
 * and can encrypt each archive to a .pie file with PieHelper. Restore decrypts .pie files into a
 * temp folder, then extracts the archives to paths matched against Settings.Files. Progress events
 * from ZipHelper and PieHelper are rescaled into one 0–100 ProgressPercent stream. This uses
 * static counters and min/max bounds that Backup and Restore set before each phase and reset
 * afterwards. Helper messages are re-raised through MessageOutput.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DRARILIA.BackupManagerCore.Configuration;

using DRARILIA.HelperLib;
using DRARILIA.ZipLibrary;
using DRARILIA.CryptoLibrary;

namespace DRARILIA.BackupManagerCore
{
	/// <summary>
	/// Helper class for any backup/extract/encryption/decryption actions
	/// </summary>
	public static class BackupHelper
	{
		/// <summary>
		/// The <see cref="System.DateTime"/> of when this assembly was builded
		/// </summary>
		internal static DateTime BuildDate
		{
			// Fixed lower bound for GetLastDateDir: when it walks back one day at a time, it stops
			// and returns null once the date falls before this value.
			get
			{
				return new DateTime(2010, 01, 01);
			}
		}
		#region Events
		/// <summary>
		/// Event raised when a backup job is finished.
		/// </summary>
		public static event EventHandler FinishedBackupTask;
		/// <summary>
		/// Event raised when a restore job is finished.
		/// </summary>
		public static event EventHandler FinishedRestoreTask;
		/// <summary>
		/// Event raised when the overall-progress is known
		/// </summary>
		public static event EventHandler ProgressPercent;
		/// <summary>
		/// Helper method to raise the ProgressPercent event 
		/// </summary>
		/// <param name="percent">Overall progrss against 100</param>
		private static void ReportProgress(int percent)
		{
			// Nothing is computed when no one listens. The percent is passed as the event's
			// sender, boxed as an int, not inside the EventArgs.
			if (ProgressPercent != null)
			{
				// Keeps the value within 0..100 even if rounding in the scaled handlers below
				// pushes it slightly outside.
				percent = MathHelper.Clamp(percent, 0, 100);
				ProgressPercent(percent, EventArgs.Empty);
			}
		}
		#endregion

		#region BACKUP
		/// <summary>
		/// Start a backup procedure
		/// </summary>
		/// <param name="logger">Events performed will be written to this logger object</param>
		public static void Backup(ILogger logger, bool requireSelectScreen, bool ignoreJunctions)
		{
			LogWrapper(LogLevel.Info, "Backing up...");

			ReportProgress(0);

			// An empty list covers three cases: the user cancelled the dialog, nothing was cached,
			// or no cached item still exists. Each of them takes the "No files to backup" branch
			// and counts as a failure.
			List<FileSystemInfo> toBackup = GetFilesToBackup(logger, requireSelectScreen);

			#region Ensure user files have been selected before starting the backup
			bool isFailed = false;
			if (toBackup != null && toBackup.Count > 0)
			{
				// Helper messages are relayed through this class's MessageOutput. Every += here
				// has a matching -= further down, so handlers do not pile up across repeated jobs.
				ZipHelper.MessageOutput += new EventHandler<MessageOutputEventArgs>(MessageOutputEvent);

				// The zip progress relay is attached only if someone listens to SaveProgress at
				// this moment. The removal below checks the same condition again.
				if (SaveProgress != null)
				{
					ZipHelper.SaveProgress += new EventHandler<ZipProgressEventArgs>(ZipHelper_SaveProgress);
				}

				#region Create a temp dir for zipfiles in encryption is used
				string outputDirForZipfiles;
				// With encryption, the zips are an intermediate product, so they go to a fresh
				// temp folder that is deleted afterwards. Only the .pie files land in the dated
				// destination folder.
				if (Settings.UseEncryption)
				{
					outputDirForZipfiles = GetTempPath();
				}
				else
				{
					// Save zipfiles in last "date dir"
					outputDirForZipfiles = Path.Combine(Settings.Destination, GetNewDateDir());
				}
				#endregion

				#region ZIP
				// The count is doubled with encryption so that zipping fills only 0–50%, leaving
				// 50–100% for encryption. For example, 3 items give a total of 6, so the last
				// finished zip reports 2/6, about 33%.
				CurrentSavedZipFile = 0;
				TotalZipFileCountToSave = Settings.UseEncryption ? toBackup.Count * 2 : toBackup.Count;

				logger.AddToLog(LogLevel.Info, "Before zipping..");
				// A zip failure is recorded but does not stop the method. Encryption still runs
				// over whatever .zip files exist in the output folder.
				if (!ZipHelper.CreateArchives(logger, toBackup, outputDirForZipfiles, ignoreJunctions))
				{
					LogWrapper(LogLevel.Info, "Failed to zip files. Backup aborted..");
					isFailed = true;
				}
				logger.AddToLog(LogLevel.Info, "After zipping (and before encryption)..");
				#endregion

				#region ENCRYPTION
				if (Settings.UseEncryption)
				{
					logger.AddToLog(LogLevel.Info, "Detect zipped files..");
					// The files to encrypt are found by scanning the folder, not from toBackup,
					// because ZipHelper decides the archive names.
					string[] allZipFiles = Directory.GetFiles(outputDirForZipfiles, "*.zip");
					List<FileInfo> zipFiles = new List<FileInfo>();
					for (int i = 0; i < allZipFiles.Length; i++)
					{
						zipFiles.Add(new FileInfo(allZipFiles[i]));
					}
					PieHelper helper = new PieHelper();
					helper.EncryptionProgress += new EventHandler(helper_EncryptionProgress);
					helper.MessageOutput += new EventHandler<MessageOutputEventArgs>(MessageOutputEvent);
					// The dated folder for the encrypted output is chosen once, before the loop,
					// so every .pie file of this run lands in the same folder.
					string outputDirForEncryption = Path.Combine(Settings.Destination, GetNewDateDir());

					logger.AddToLog(LogLevel.Info, "Encrypt zipped files..");
					for (int i = 0; i < zipFiles.Count; i++)
					{
						logger.AddToLog(LogLevel.Info, "Encrypt file {0}/{1}", i + 1, zipFiles.Count);
						// Swaps the extension, so for example "Docs.zip" becomes "Docs.pie" in the
						// dated folder.
						string encryptedFile = Path.Combine(outputDirForEncryption, zipFiles[i].Name.Substring(0, zipFiles[i].Name.Length - zipFiles[i].Extension.Length) + ".pie");

						// Each file gets its own slice of the 50–100 range. With 4 files, i = 1
						// gives Min = 50 + 12 = 62 and Max = 50 + 25 = 75.
						// helper_EncryptionProgress maps the helper's 0–100 into that slice.
						MinEncryptionValue = 50 + (int)((float)i / zipFiles.Count * 50);
						MaxEncryptionValue = 50 + (int)((float)(i + 1) / zipFiles.Count * 50);
						if (!helper.Encrypt(logger, zipFiles[i].FullName, encryptedFile, Settings.Password, Settings.Salt, Settings.Iterations))
						{
							LogWrapper(LogLevel.Info, string.Format("Failed to encrypt file '{0}'.", zipFiles[i].FullName));
							isFailed = true;
						}
						// Now the pie has been encrypted, delete the zip-file
						zipFiles[i].Delete();
					}
					logger.AddToLog(LogLevel.Info, "Files encrypted.");
					// Ensure that we have reset this properly
					MinEncryptionValue = MaxEncryptionValue = 0;
					// Removing a newly created delegate works because delegate equality compares
					// the target and the method, not the instance.
					helper.MessageOutput -= new EventHandler<MessageOutputEventArgs>(MessageOutputEvent);
					helper.EncryptionProgress -= new EventHandler(helper_EncryptionProgress);

					// Backup done, now cleanup the temp dir for zipfiles
					DirectoryInfo tempDir = new DirectoryInfo(outputDirForZipfiles);
					// Deletes the temp folder and any zips left in it, recursively.
					tempDir.Delete(true);
				}
				#endregion
				logger.AddToLog(LogLevel.Info, "After encryption..");
				// Detaches the same handlers attached above, under the same conditions.
				ZipHelper.MessageOutput -= new EventHandler<MessageOutputEventArgs>(MessageOutputEvent);

				if (SaveProgress != null)
				{
					ZipHelper.SaveProgress -= new EventHandler<ZipProgressEventArgs>(ZipHelper_SaveProgress);
				}
			}
			else
			{
				LogWrapper(LogLevel.Info, "No files to backup.");
				isFailed = true;
			}
			#endregion

			// Settings are saved only on success. This persists, among other things, the
			// CachedBackup list rewritten in GetFilesToBackup.
			if (!isFailed)
			{
                Settings.Save(new DummyLogger());

				LogWrapper(LogLevel.Info, string.Format("Finished backing up @{0:00}:{1:00}", DateTime.Now.Hour, DateTime.Now.Minute));
			}
            
			// Runs on both success and failure, so listeners always see the bar finish.
			ReportProgress(100); // Reset progressbar
            
			// The sender is the type, because there is no instance.
			if (FinishedBackupTask != null)
			{
				FinishedBackupTask(typeof(BackupHelper), EventArgs.Empty);
			}
		}

		#region EncryptionProgress
		/// <summary>
		/// Event raised when encryption processing
		/// </summary>
		public static event EventHandler EncryptionProgress;
		/// <summary>
		/// Bounds of the current file's slice of overall progress, set per file in Backup. Zero for
		/// both means no encryption is running.
		/// </summary>
		private static int MinEncryptionValue;
		private static int MaxEncryptionValue;
		/// <summary>
		/// Forwards the raw event first, then converts the sender's percent into overall progress.
		/// </summary>
		private static void helper_EncryptionProgress(object sender, EventArgs e)
		{
			if (EncryptionProgress != null)
			{
				EncryptionProgress(sender, e);
			}
			if (sender is int)
			{
				// Min is at least 50 during Backup, so zero here means the bounds were reset and
				// late events are ignored.
				if (MinEncryptionValue != 0 && MaxEncryptionValue != 0)
				{
					if (MinEncryptionValue != MaxEncryptionValue)
					{
						int percent = (int)sender;
						// Linear interpolation. With Min 62, Max 75 and the helper at 40%, this
						// gives 62 + (int)(13 × 0.4) = 67.
						ReportProgress(MinEncryptionValue + (int)((MaxEncryptionValue - MinEncryptionValue) * (percent / 100f)));
					}
				}
			}
		}
		#endregion

		#region ZipProgress
		/// <summary>
		/// Event raised when zipping (to temp directory)
		/// </summary>
		public static event EventHandler<ZipProgressEventArgs> SaveProgress;
		/// <summary>
		/// Count of zips finished so far, reset to 0 by Backup before zipping. Together with
		/// TotalZipFileCountToSave, it turns per-file completion into overall progress.
		/// </summary>
		private static int CurrentSavedZipFile = 0;
		private static int TotalZipFileCountToSave = 0;
		/// <summary>
		/// Only events at 100% move the overall bar, and the value is read before the increment.
		/// The first finished zip therefore reports 0 and the n-th reports (n-1)/total.
		/// </summary>
		private static void ZipHelper_SaveProgress(object sender, ZipProgressEventArgs e)
		{
			if (e.Percent >= 100)
			{
				ReportProgress((int)((float)CurrentSavedZipFile++ / TotalZipFileCountToSave * 100));
			}
			// Every zip progress event, not only completions, is forwarded to SaveProgress
			// listeners.
			if (SaveProgress != null)
			{
				SaveProgress(sender, e);
			}
		}
		#endregion

		/// <summary>
		/// Helper method to determine which files to backup
		/// </summary>
		/// <param name="logger">The <see cref="ILogger"/> to send log data to</param>
		/// <returns></returns>
		private static List<FileSystemInfo> GetFilesToBackup(ILogger logger, bool requireSelectScreen)
		{
			LogWrapper(LogLevel.Info, "GetFilesToBackup()..");

			// With the dialog, the user's choice replaces the cache and the cache is left
			// untouched. Without it, the previous backup's list is reused.
			if (requireSelectScreen)
			{
				#region Select screen
				LogWrapper(LogLevel.Info, "User:Picking files to backup..");
				SelectScreen selecter = new SelectScreen(logger, SelectScreen.BackupType.Backup);
				// Anything other than OK, including closing the window, returns an empty list.
				if (selecter.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					LogWrapper(LogLevel.Info, "User:Picked files successfully!");
					// Clicked "OK" return result:
					return selecter.GetSelectedFiles();
				}
				else
				{
					LogWrapper(LogLevel.Info, "User:Aborted file picking!");
					// Clicked "X" (Abort) return empty list:
					return new List<FileSystemInfo>();
				}
				#endregion
			}
			else
			{
				#region Cached backup
				LogWrapper(LogLevel.Info, "Retrieving files previously backed up..");
				List<FileSystemInfo> filesAndFolders = new List<FileSystemInfo>();
				if (Settings.Files != null)
				{
					// NOTE: If entries from "Settings.Files" have been removed they should not be added here
					List<string> doneBackup = new List<string>();
					LogWrapper(LogLevel.Info, "Assembling list..");
					// Iterates Settings.Files, not CachedBackup, so an item only in the cache is
					// dropped. The result keeps the order of Settings.Files.
					for (int i = 0; i < Settings.Files.Count; i++)
					{
						// An item qualifies only if it is both configured and part of the last
						// cached backup.
						if (Settings.CachedBackup != null && Settings.CachedBackup.Contains(Settings.Files[i]))
						{
							// Directories are tested first, so a path that is a folder becomes a
							// DirectoryInfo.
							if (Directory.Exists(Settings.Files[i]))
							{
								filesAndFolders.Add(new DirectoryInfo(Settings.Files[i]));
							}
							else if (File.Exists(Settings.Files[i]))
							{
								filesAndFolders.Add(new FileInfo(Settings.Files[i]));
							}
							else
							{
								// Missing items are logged and skipped, and they are also left out
								// of doneBackup, so the rewritten cache drops them.
								LogWrapper(LogLevel.Warning, string.Format("Item '{0}' does no longer exist. Skipping backup for it..", Settings.Files[i]));
								continue;
							}
							// Collects what was actually backed up. After the loop this list
							// replaces Settings.CachedBackup and is persisted by Settings.Save in
							// Backup on success.
							doneBackup.Add(Settings.Files[i]);
						}
					}

					// Update the settings cache with the correct files done for a backup
					Settings.CachedBackup = doneBackup;
					return filesAndFolders;
				}
				else
				{
					// No configured files means nothing to back up. The cache is left as it was.
					return new List<FileSystemInfo>();
				}
				#endregion
			}
		}
		#endregion

		#region RESTORE
		/// <summary>
		/// Start a restore procedure
		/// </summary>
		/// <param name="logger">Events performed will be written to this logger object</param>
		public static void Restore(ILogger logger, bool requireSelectScreen)
		{
			LogWrapper(LogLevel.Info, "Restoring...");

			ReportProgress(0);

			// Items may be .zip or .pie archives. Only those that exist as files are kept in the
			// next step.
			List<FileSystemInfo> toRestore = GetFilesToRestore(logger, requireSelectScreen);
			
			#region NOTE: Some information is not available to the ZipHelper extraction helper, Fix this file list..
			bool isFailed = false;
			// Unlike Backup, an empty selection does not set isFailed, so settings are still saved
			// and the finish message is logged.
			if (toRestore != null && toRestore.Count > 0)
			{
				List<FileInfo> zipfiles = new List<FileInfo>();
				for(int i = 0; i < toRestore.Count; i++)
				{
					// Rebuilds plain FileInfo objects, dropping directories and paths that no
					// longer exist.
					if(File.Exists(toRestore[i].FullName))
					{
						zipfiles.Add(new FileInfo(toRestore[i].FullName));
					}
				}

				// Attached only when someone listens to ExtractProgress, and removed below under
				// the same condition.
				if (ExtractProgress != null)
				{
					ZipHelper.ExtractProgress += new EventHandler<ZipProgressEventArgs>(ZipHelper_ExtractProgress);
				}

				ZipHelper.MessageOutput += new EventHandler<MessageOutputEventArgs>(MessageOutputEvent);
				// Kept parallel to zipfiles: entry i holds the extract target for archive i, or
				// null when no configured path matches.
				List<FileSystemInfo> extractPaths = new List<FileSystemInfo>();
				if(Settings.Files != null)
				{
					for (int i = 0; i < zipfiles.Count; i++)
					{
						for (int j = 0; j < Settings.Files.Count; j++)
						{
							// Matches when a configured path ends with the archive's base name.
							// For example, "Docs.pie" matches a path ending in "Docs", and the
							// first such path wins.
							if (zipfiles[i] != null && Settings.Files[j].EndsWith(zipfiles[i].Name.Substring(0, zipfiles[i].Name.Length - zipfiles[i].Extension.Length)))
							{
								if (Directory.Exists(Settings.Files[j]))
								{
									string dirPath = Settings.Files[j];
									// Trailing separators are removed first, so cutting at the
									// last separator yields the parent folder rather than the
									// folder itself.
									while(dirPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
									{
										dirPath = dirPath.Substring(0, dirPath.Length - 1); // Strip trailing separator
									}
									// For example, a path ending "…\Data\Docs\" becomes "…\Data",
									// so the archive's folder is recreated inside its original
									// parent.
									if(dirPath.Contains(Path.DirectorySeparatorChar.ToString()))
									{
										dirPath = dirPath.Substring(0, dirPath.LastIndexOf(Path.DirectorySeparatorChar));
									}
									extractPaths.Add(new DirectoryInfo(dirPath));
									break;
								}
								else
								{
									// A file target is added only if the file still exists. The
									// loop breaks either way, and the padding below then fills the
									// gap.
									if (File.Exists(Settings.Files[j]))
									{
										extractPaths.Add(new FileInfo(Settings.Files[j]));
									}
									break;
								}
							}
						}
						// Pads with null when no match was added for this archive, so the indexes
						// of extractPaths and zipfiles stay aligned.
						if (extractPaths.Count < (i + 1)) { extractPaths.Add(null); } // NOTE: Could not find file path for current item!
					}
				}

				#region DECRYPTION
				// The temp folder is created even when nothing needs decrypting, and it is deleted
				// after extraction either way.
				string tempPath = GetTempPath();
				bool decrypted = false;
				PieHelper helper = new PieHelper();
				helper.MessageOutput += new EventHandler<MessageOutputEventArgs>(MessageOutputEvent);
				helper.DecryptionProgress += new EventHandler(helper_DecryptionProgress);
				for (int i = 0; i < zipfiles.Count; i++)
				{
					// The comparison is case-sensitive, so only a lowercase ".pie" extension is
					// decrypted. Other archives pass through unchanged.
					if (zipfiles[i].Extension.Equals(".pie"))
					{
						decrypted = true;
						// The decrypted output keeps the base name with ".zip", for example
						// "Docs.pie" becomes "Docs.zip" in the temp folder.
						string decryptedFile = Path.Combine(tempPath, zipfiles[i].Name.Substring(0, zipfiles[i].Name.Length - zipfiles[i].Extension.Length) + ".zip");

						// Decryption gets 0–50% of overall progress, sliced per file. With 2
						// files, i = 0 gives 0..25 and i = 1 gives 25..50.
						MinDecryptionValue = (int)((float)i / zipfiles.Count * 50);
						MaxDecryptionValue = (int)((float)(i + 1) / zipfiles.Count * 50);
						if (!helper.Decrypt(logger, zipfiles[i].FullName, decryptedFile, Settings.Password, Settings.Salt, Settings.Iterations))
						{
							LogWrapper(LogLevel.Warning, string.Format("Failed to decrypt file'{0}'.", zipfiles[i].FullName));
							// Replacing the entry in place, rather than removing it, keeps the
							// indexes aligned with extractPaths.
							zipfiles[i] = null; // Prevent extraction from happening
						}
						else
						{
							// Points the entry at the decrypted zip, so extraction reads the temp
							// copy.
							zipfiles[i] = new FileInfo(decryptedFile);
						}
					}
				}
				// Ensure that we have reset this properly
				MinDecryptionValue = MaxDecryptionValue = 0;
				// Detaches the handlers only after the bounds have been zeroed.
				helper.DecryptionProgress -= new EventHandler(helper_DecryptionProgress);
				helper.MessageOutput -= new EventHandler<MessageOutputEventArgs>(MessageOutputEvent);
				#endregion

				#region EXTRACT
				LogWrapper(LogLevel.Info, "Unzipping files...");
				CurrentExtractedZipFile = 0;
				// The total is the size of the original selection, including entries that were
				// dropped because they are not existing files.
				TotalZipFileCountToExtract = toRestore.Count;
				// Parallel lists are passed in. The select-screen flag is handed on to
				// ZipHelper.Extract.
				if (!ZipHelper.Extract(logger, zipfiles, extractPaths, requireSelectScreen))
				{
					LogWrapper(LogLevel.Warning, "Failed to unzip files. Backup aborted..");
					isFailed = true;
				}
				#endregion

				#region Clean temp dirs
				if (decrypted)
				{
					LogWrapper(LogLevel.Info, "Deleting temp files..");
				}
				#endregion

				if (ExtractProgress != null)
				{
					ZipHelper.ExtractProgress -= new EventHandler<ZipProgressEventArgs>(ZipHelper_ExtractProgress);
				}

				ZipHelper.MessageOutput -= new EventHandler<MessageOutputEventArgs>(MessageOutputEvent);

				#region Cleanup temp dir
				// Recursively removes the temp folder and every decrypted zip in it.
				DirectoryInfo tempDir = new DirectoryInfo(tempPath);
				tempDir.Delete(true);
				#endregion
			}
			else
			{
				LogWrapper(LogLevel.Info, "No files to restore.");
			}
			#endregion

			// Settings are saved only when extraction succeeded. This persists the CachedRestore
			// list rewritten in GetFilesToRestore.
			if (!isFailed)
			{
                Settings.Save(new DummyLogger());

				LogWrapper(LogLevel.Info, string.Format("Finished restoring @{0:00}:{1:00}", DateTime.Now.Hour, DateTime.Now.Minute));
			}
                
			ReportProgress(100); // Reset progressbar
            
			// Raised in every case, including when there was nothing to restore.
			if (FinishedRestoreTask != null)
			{
				FinishedRestoreTask(typeof(BackupHelper), EventArgs.Empty);
			}
		}

		#region DecryptionProgress
		/// <summary>
		/// Event raised when decryption processing
		/// </summary>
		public static event EventHandler DecryptionProgress;
		/// <summary>
		/// Per-file slice of the 0–50 decryption range, set in Restore and reset to 0 afterwards.
		/// </summary>
		private static int MinDecryptionValue;
		private static int MaxDecryptionValue;
		/// <summary>
		/// Forwards the raw event, then maps the sender's percent into overall progress.
		/// </summary>
		private static void helper_DecryptionProgress(object sender, EventArgs e)
		{
			if (DecryptionProgress != null)
			{
				DecryptionProgress(sender, e);
			}
			if(sender is int)
			{
				// Here Min may legitimately be 0 for the first file, so only an empty slice (Min
				// equal to Max, for example after the reset) is skipped.
				if (MinDecryptionValue != MaxDecryptionValue)
				{
					int percent = (int)sender;
					// For example, a slice of 25..50 with the helper at 60% gives 25 + (int)(25 ×
					// 0.6) = 40.
					ReportProgress(MinDecryptionValue + (int)((MaxDecryptionValue - MinDecryptionValue) * (percent / 100f)));
				}
			}
		}
		#endregion
		#region ExtractProgress
		/// <summary>
		/// Event raised when extracting
		/// </summary>
		public static event EventHandler<ZipProgressEventArgs> ExtractProgress;
		/// <summary>
		/// Count of finished extractions, reset by Restore before extracting. Extraction maps onto
		/// 50–100% of overall progress.
		/// </summary>
		private static int CurrentExtractedZipFile = 0;
		private static int TotalZipFileCountToExtract = 0;
		private static void ZipHelper_ExtractProgress(object sender, ZipProgressEventArgs e)
		{
			if (e.Percent >= 100)
			{
				// Uses the value before the increment, so the first completed archive reports 50.
				// With 4 archives, the fourth reports 50 + 37 = 87.
				ReportProgress(50 + (int)((float)CurrentExtractedZipFile++ / TotalZipFileCountToExtract * 50));
			}
			if (ExtractProgress != null)
			{
				ExtractProgress(sender, e);
			}
		}
		#endregion

		/// <summary>
		/// Helper method to determine which files to restore
		/// </summary>
		/// <param name="logger">The <see cref="ILogger"/> to send log data to</param>
		/// <returns></returns>
		private static List<FileSystemInfo> GetFilesToRestore(ILogger logger, bool requireSelectScreen)
		{
			LogWrapper(LogLevel.Info, "GetFilesToRestore()..");
			// The dialog result, if used, bypasses the cache entirely. Cancelling yields an empty
			// list.
			if (requireSelectScreen)
			{
				#region Select screen
				LogWrapper(LogLevel.Info, "User:Picking files to restore..");
				SelectScreen selecter = new SelectScreen(logger, SelectScreen.BackupType.Restore);
				if (selecter.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					LogWrapper(LogLevel.Info, "User:Picked files successfully!");
					// Clicked "OK" return result
					return selecter.GetSelectedFiles();
				}
				else
				{
					LogWrapper(LogLevel.Info, "User:Aborted file picking!");
					// Clicked "X" (Abort) return empty list
					return new List<FileSystemInfo>();
				}
				#endregion
			}
			else
			{
				#region Cached restore
				LogWrapper(LogLevel.Info, "Retrieving files previously extracted..");
				List<FileSystemInfo> filesRelevantForExtract = new List<FileSystemInfo>();
				// The cache is resolved against files in the most recent dated backup folder.
				if (Settings.CachedRestore != null && Settings.CachedRestore.Count > 0)
				{
					// The empty array is passed as the second argument.
					List<FileSystemInfo> foundFilesFromCache = DirectoryHelper.GetFilesAsSystemInfo(GetLastDateDir(), new string[0]);
					if (foundFilesFromCache != null && foundFilesFromCache.Count > 0)
					{
						List<string> doneRestore = new List<string>();
						LogWrapper(LogLevel.Info, "Assembling list..");
						for (int i = 0; i < Settings.CachedRestore.Count; i++)
						{
							string cachedFileName = Settings.CachedRestore[i];
							// Only entries with a directory separator are used. From each, just
							// the file name after the last separator is kept.
							if (!string.IsNullOrEmpty(cachedFileName) && cachedFileName.Contains(Path.DirectorySeparatorChar.ToString()))
							{
								cachedFileName = cachedFileName.Substring(cachedFileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
								string currentPath = null;
								for (int j = 0; j < foundFilesFromCache.Count; j++)
								{
									// Names are compared exactly, and the first match wins.
									if (foundFilesFromCache[j].Name.Equals(cachedFileName))
									{
										currentPath = foundFilesFromCache[j].FullName;
										// Prevent multiple events (cached files are all unique)
										foundFilesFromCache.RemoveAt(j);
										// Removing the matched file means two cache entries with
										// the same name cannot both resolve to one file.
										break;
									}
								}
								// A name with no match is logged and skipped, so it drops out of
								// the rewritten cache.
								if (!string.IsNullOrEmpty(currentPath))
								{
									// The cache is rewritten with the full paths found in the
									// dated folder, not the original entries.
									if (File.Exists(currentPath))
									{
										filesRelevantForExtract.Add(new FileInfo(currentPath));
										doneRestore.Add(currentPath);
									}
								}
								else
								{
									LogWrapper(LogLevel.Warning, string.Format("Item '{0}' does no longer exist. Skipping restoring for it..", Settings.CachedRestore[i]));
									continue;
								}
							}
						}
						// Update the settings cache with the correct files done for a restore
						Settings.CachedRestore = doneRestore;
					}
					else
					{
						LogWrapper(LogLevel.Warning, "No files to backup found.");
					}
				}

				// Without a cache, or with no files in the last dated folder, this list stays
				// empty.
				return filesRelevantForExtract;
				#endregion
			}
		}
		#endregion

		#region BACKUP/RESTORE commonly used methods
		/// <summary>
		/// Retrieves current drive folder (for backup/restore)
		/// </summary>
		/// <returns></returns>
		public static string GetNewDateDir()
		{
			// Builds names of the form year_MM_dd under the destination. If that name is taken, it
			// appends " (1)", " (2)", and so on.
			string basePath = Settings.Destination;

			DateTime dt = DateTime.Now;
			int i = 0;
			// Probes for existence only. The folder itself is not created here.
			while (Directory.Exists(Path.Combine(basePath, string.Format("{0}_{1:00}_{2:00}", dt.Year, dt.Month, dt.Day)
				+ (i > 0 ? " (" + i.ToString() + ")" : string.Empty))))
			{
				i++;
			}
			// For example, if both the plain name and " (1)" exist, this returns the " (2)"
			// variant.
			return Path.Combine(basePath, string.Format("{0}_{1:00}_{2:00}", dt.Year, dt.Month, dt.Day)
				+ (i > 0 ? " (" + i.ToString() + ")" : string.Empty));
		}

		/// <summary>
		/// Returns array of paths to directories that has backups made within the given day (<paramref name="date"/>)
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static string[] GetDateDirs(DateTime date)
		{
			// Only the numbered " (n)" variants match this pattern. The plain folder is added
			// separately at the end.
			string[] dirsWithinDir = Directory.GetDirectories(Settings.Destination, string.Format("{0}_{1:00}_{2:00} (*)", date.Year, date.Month, date.Day));
			List<string> dirsWithinDirList = new List<string>();
            if (dirsWithinDir != null && dirsWithinDir.Length > 0)
            {
                for (int i = 0; i < dirsWithinDir.Length; i++)
                {
                    dirsWithinDirList.Add(dirsWithinDir[i]);
                }
            }
			// Maps each parsed number to its folder, so the loop below can emit the folders in
			// ascending numeric order rather than file-system order.
			Dictionary<int, string> foundDirs = new Dictionary<int, string>();
			int highestiValue = int.MinValue;
			for (int i = 0; i < dirsWithinDirList.Count; i++)
			{
				// Takes the text after the last "(" and removes ")", for example "… (12)" gives
				// "12".
				string tmp = dirsWithinDirList[i].Substring(dirsWithinDirList[i].LastIndexOf("(") + 1);
				tmp = tmp.Replace(")", "").Trim();
				int tmpi;
				// Names whose bracket content is not an integer are ignored.
				if (int.TryParse(tmp, out tmpi))
				{
					if (tmpi > highestiValue)
					{
						highestiValue = tmpi;
					}
					foundDirs.Add(tmpi, dirsWithinDirList[i]);
				}
			}
			List<string> retVal = new List<string>();
			// If no numbered folder parsed, highestiValue stays int.MinValue and this loop does
			// nothing.
			for (int i = 0; i <= highestiValue; i++)
			{
				string tmp;
				if (foundDirs.ContainsKey(i) && foundDirs.TryGetValue(i, out tmp))
				{
					retVal.Add(tmp);
				}
			}
			// The plain folder goes first, so the returned array runs from oldest to newest and
			// its last element is the latest run of that day.
			if (Directory.Exists(Path.Combine(Settings.Destination, string.Format("{0}_{1:00}_{2:00}", date.Year, date.Month, date.Day))))
			{
				retVal.Insert(0, Path.Combine(Settings.Destination, string.Format("{0}_{1:00}_{2:00}", date.Year, date.Month, date.Day)));
			}
			return retVal.ToArray();
		}

		/// <summary>
		/// Returns the last made backup, from today and if not available; the last folder available for today
		/// </summary>
		/// <returns></returns>
		public static string GetLastDateDir()
		{
			// Searches from today backwards.
			return BackupHelper.GetLastDateDir(DateTime.Now);
		}

		/// <summary>
		/// Returns the last date for where backups has been made, for current date (<paramref name="dt"/>) and minimum directory is the construction date of the app.
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static string GetLastDateDir(DateTime dt)
		{
			// An empty day moves the search back one day at a time until a dated folder is found.
			string[] availableDirs = BackupHelper.GetDateDirs(dt);
			while (availableDirs == null || availableDirs.Length == 0)
			{
				// Returns null once the date falls before BuildDate, which keeps the search from
				// running forever.
				if (dt < BuildDate)
				{ return null; }
				dt = dt.AddDays(-1);
				availableDirs = BackupHelper.GetDateDirs(dt);
			}
			// The last entry is the highest-numbered folder of that day, as ordered by
			// GetDateDirs.
			return availableDirs[availableDirs.Length - 1];
		}
		#endregion

		/// <summary>
		/// Creates and returns a new, unique folder under the system temp path. Its name combines a
		/// timestamp and a new Guid.
		/// </summary>
		private static string GetTempPath()
		{
			string rand = Guid.NewGuid().ToString();
			DateTime dt = DateTime.Now;
			string retVal = Path.Combine(Path.GetTempPath(), string.Format("DRARILIA.BackupManager.Core_{0}_{1:00}_{2:00}-{3:00}.{4:00}.{5:00}.{6:00}_{7}", 
						dt.Year,
						dt.Month,
						dt.Day,
						dt.Hour,
						dt.Minute,
						dt.Second,
						dt.Millisecond,
						rand));
			// On the unlikely existing name, it tries again with a fresh Guid and time.
			if (!Directory.Exists(retVal))
			{
				Directory.CreateDirectory(retVal);
				return retVal;
			}
			else
			{
				return GetTempPath();
			}
		}

		#region MessageOutput
		/// <summary>
		/// Single message stream for this class and the helpers it drives.
		/// </summary>
		public static event EventHandler<MessageOutputEventArgs> MessageOutput;

		/// <summary>
		/// Does nothing when there are no subscribers. Messages are sent with the BackupHelper type
		/// as the sender.
		/// </summary>
		private static void LogWrapper(LogLevel logLevel, string message)
		{
			if (MessageOutput != null)
			{
				MessageOutput(typeof(BackupHelper), new MessageOutputEventArgs() { LogLevel = logLevel, Message = message });
			}
		}
		/// <summary>
		/// Relays messages from ZipHelper and PieHelper, so they reach listeners with this class as
		/// the sender.
		/// </summary>
		private static void MessageOutputEvent(object sender, MessageOutputEventArgs e)
		{
			LogWrapper(e.LogLevel, e.Message);
		}
		#endregion
	}
}
