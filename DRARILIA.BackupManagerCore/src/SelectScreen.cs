/*
 * Shows a checkbox list in one of two modes chosen at construction. In backup mode it lists the
 * configured paths from Settings.Files that exist on disk. In restore mode it lists the .zip and
 * .pie archives of one dated backup folder at a time, and the Previous and Next buttons page
 * between folders. UpdateContentView fills the list and re-ticks entries remembered in
 * Settings.CachedBackup or Settings.CachedRestore. GetSelectedFiles returns the ticked items and
 * overwrites the matching cache, so the next dialog starts with the same choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using DRARILIA.HelperLib;
using DRARILIA.BackupManagerCore.Configuration;

namespace DRARILIA.BackupManagerCore
{
    public partial class SelectScreen : Form
    {
        #region local fields

        /// <summary>
        /// In restore mode, the dated backup folder paths from BuildDate up to today, in day order,
        /// so the last entry is the newest. In backup mode, a copy of Settings.Files used only for
        /// its count.
        /// </summary>
        private List<string> Backups;
        /// <summary>
        /// Position in Backups of the folder shown in restore mode, set by Shift; it is -1 in
        /// backup mode, where no folder is shown.
        /// </summary>
        private int index;
        private ILogger logger;
        /// <summary>
        /// Mode fixed at construction; every switch in the form branches on it, and it decides
        /// which cache GetSelectedFiles overwrites.
        /// </summary>
        private BackupType type;

        #endregion

        #region constructor

        /// <summary>
        /// Create a new instance of this select screen.
        /// </summary>
        /// <param name="log"><see cref="ILogger"/> instance of a logger.</param>
        /// <param name="type"><see cref="BackupType"/> Defines between backup or restore show.</param>
        public SelectScreen(ILogger log, BackupType type)
        {
            this.type = type;
            // Must run before the switch below, because Shift and UpdateContentView write to
            // lblStatus, lstView and the buttons it creates.
            InitializeComponent();
            logger = log;
            Backups = new List<string>();
            switch (type)
            {
                case BackupType.Restore:
                    // Get all the backups to select from
                    DateTime day = BackupHelper.BuildDate;
                    // Walks one day at a time from BuildDate while the day is before this moment
                    // tomorrow, so today is included; folders are appended in day order, which
                    // makes the last index the newest backup.
                    while (day < DateTime.Now.AddDays(1))
                    {
                        var dirs = BackupHelper.GetDateDirs(day);
                        if (dirs != null && dirs.Length > 0)
                        {
                            // Add all backup dirs to this list
                            for (int i = 0; i < dirs.Length; i++)
                            {
                                // Add path to backup list.
                                Backups.Add(dirs[i]);
                            }
                        }
                        day = day.AddDays(1);
                    }
                    // Starts at the last index so the step in Shift(1) is clamped back onto it:
                    // with three backups index is 2, Shift raises it to 3 and the clamp returns 2,
                    // disabling Next and enabling Previous. With no backups the label says so and
                    // the list stays empty.
                    index = Backups.Count - 1;
                    // Show the latest backup.
                    Shift(1);
                    break;
                case BackupType.Backup:
                    // Make label start loading or asking a message
                    lblStatus.Text = "Select files to backup..";
                    if (Settings.Files != null)
                    {
                        // Fill the initial list with all defaults
                        for (int i = 0; i < Settings.Files.Count; i++)
                        {
                            Backups.Add(Settings.Files[i]);
                        }
                    }
                    // No folder is paged in backup mode, so the index is not used and the paging
                    // buttons are hidden; the list is filled straight from Settings.Files.
                    index = -1;
                    btnPrev.Visible = btnNext.Visible = false;
                    UpdateContentView();
                    break;
                default:
                    // Reached only for a value cast into BackupType outside its two members; the
                    // list is then left empty.
                    logger.AddToLog(LogLevel.Error, string.Format("Unknown BackupType '{0}'.", type));
                    break;
            }
        }

        #endregion

        #region eventhandlers

        /// <summary>
        /// Called when the user decided to finish selecting files and have clicked Ok.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // Setting OK before Close lets SelectScreen_FormClosing keep it instead of turning it
            // into Cancel.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Called when the user wants to see the next backup.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            Shift(1);
        }

        /// <summary>
        /// Called when the user wants to see the previous backup.
        /// </summary>
        private void btnPrev_Click(object sender, EventArgs e)
        {
            Shift(-1);
        }

        /// <summary>
        /// Update the view to list the content of the next/previous backup if available.
        /// </summary>
        /// <param name="direction">Direction to shift if -1 then shift back, if 1 then shift next.</param>
        private void Shift(int direction)
        {
            // Reduces any step to -1, 0 or 1, so Shift(5) moves one backup and Shift(0) just
            // redraws the current one.
            if (direction > 0)
                direction = 1;
            else if (direction < 0)
                direction = -1;
            else
                direction = 0;
            index += direction;
            // Make sure we are within the limits.
            index = MathHelper.Clamp<int>(index, 0, Backups.Count - 1);
            // The buttons follow the clamped index: Previous is off on the oldest backup and Next
            // on the newest.
            btnPrev.Enabled = index > 0;
            btnNext.Enabled = index < Backups.Count - 1;
            // UpdateContentView reads Backups[index] in restore mode, so it is only called when
            // there is a backup to show.
            if (Backups.Count > 0)
            {
                lblStatus.Text = string.Format("Listing backup '{0}", Backups[index]);
                UpdateContentView();
            }
            else
            {
                lblStatus.Text = "No backups to restore from!";
            }
        }

        /// <summary>
        /// Update the list to list the content of this backup.
        /// </summary>
        private void UpdateContentView()
        {
            // Clear old list
            lstView.Items.Clear();
            List<FileSystemInfo> files = new List<FileSystemInfo>();
            switch (type)
            {
                // Rebuilt from Settings.Files on every call rather than from Backups; paths that
                // are neither a folder nor a file are logged and left out of the list.
                case BackupType.Backup:
                    if (Settings.Files != null)
                    {
                        // Add files
                        for (int i = 0; i < Settings.Files.Count; i++)
                        {
                            // Directory exists
                            if (Directory.Exists(Settings.Files[i]))
                            {
                                files.Add(new DirectoryInfo(Settings.Files[i]));
                            }
                            // File exists
                            else if (File.Exists(Settings.Files[i]))
                            {
                                files.Add(new FileInfo(Settings.Files[i]));
                            }
                            else
                            {
                                logger.AddToLog(LogLevel.Warning, string.Format("Item '{0}' does not exist. Skipping..", Settings.Files[i]));
                            }
                        }
                    }
                    break;
                case BackupType.Restore:
                    // Lists only the .zip and .pie archives directly inside the current dated
                    // folder, or nothing if that folder no longer exists.
                    files = DirectoryHelper.GetFilesAsSystemInfo(Backups[index]);
                    break;
            }

            // Add to list
            if (files != null)
            {
                for (int i = 0; i < files.Count; i++)
                {
                    // The item text is the full path; both the re-ticking below and
                    // GetSelectedFiles work from this text.
                    lstView.Items.Add(new ListViewItem(files[i].FullName));
                }
            }

            // Check files that were selected before
            switch (type)
            {
                case BackupType.Backup:
                    // Backup ticks need an exact, case-sensitive full-path match with a cached
                    // entry; each item stops at its first match.
                    if (Settings.CachedBackup != null)
                    {
                        for (int i = 0; i < lstView.Items.Count; i++)
                        {
                            for (int j = 0; j < Settings.CachedBackup.Count; j++)
                            {
                                if (lstView.Items[i].Text.Equals(Settings.CachedBackup[j]))
                                {
                                    lstView.Items[i].Checked = true;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case BackupType.Restore:
                    if (Settings.CachedRestore != null)
                    {
                        for (int i = 0; i < lstView.Items.Count; i++)
                        {
                            var item = lstView.Items[i].Text;
                            // Restore ticks compare only the part after the last path separator, so a
                            // name ticked in one dated folder is ticked again in any folder
                            // holding a file of that name: a cached X:\a\docs.zip ticks
                            // X:\b\docs.zip. Entries without a separator never match.
                            if (!string.IsNullOrEmpty(item) && item.Contains(Path.DirectorySeparatorChar.ToString()))
                            {
                                item = item.Substring(item.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                for (int j = 0; j < Settings.CachedRestore.Count; j++)
                                {
                                    var check = Settings.CachedRestore[j];
                                    if (!string.IsNullOrEmpty(check) && check.Contains(Path.DirectorySeparatorChar.ToString()))
                                    {
                                        check = check.Substring(check.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                        if (item.Equals(check))
                                        {
                                            lstView.Items[i].Checked = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
        }

        #endregion

        public List<FileSystemInfo> GetSelectedFiles()
        {
            // Collects the ticked items that still exist on disk, as DirectoryInfo for folders and
            // FileInfo for files; ticked paths that have vanished are logged and dropped.
            List<FileSystemInfo> files = new List<FileSystemInfo>();
            for (int i = 0; i < lstView.Items.Count; i++)
            {
                if (lstView.Items[i].Checked)
                {
                    // Directory exists
                    if (Directory.Exists(lstView.Items[i].Text))
                    {
                        files.Add(new DirectoryInfo(lstView.Items[i].Text));
                    }
                    // File exists
                    else if (File.Exists(lstView.Items[i].Text))
                    {
                        files.Add(new FileInfo(lstView.Items[i].Text));
                    }
                    else
                    {
                        logger.AddToLog(LogLevel.Warning, string.Format("Item '{0}' does not exist. Skipping..", lstView.Items[i].Text));
                    }
                }
            }
            // Each call overwrites the cache for the current mode with the full paths just
            // collected, so unticked or vanished items are forgotten and the next dialog ticks
            // exactly this set.
            switch (type)
            {
                case BackupType.Backup:
                    if (files != null)
                    {
                        List<string> t = new List<string>();
                        for (int i = 0; i < files.Count; i++)
                        {
                            t.Add(files[i].FullName);
                        }
                        Settings.CachedBackup = t;
                    }
                    else
                    {
                        Settings.CachedBackup = new List<string>();
                    }
                    break;
                case BackupType.Restore:
                    if (files != null)
                    {
                        List<string> t = new List<string>();
                        for (int i = 0; i < files.Count; i++)
                        {
                            t.Add(files[i].FullName);
                        }
                        Settings.CachedRestore = t;
                    }
                    else
                    {
                        Settings.CachedRestore = new List<string>();
                    }
                    break;
            }
            return files;
        }

        private void SelectScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close that did not come through btnOk_Click reports Cancel to the caller.
            if (DialogResult != DialogResult.OK)
                DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Select the default content of restore list.
        /// </summary>
        public void SelectDefaultFiles()
        {
            // Only the status label changes; in backup mode Backups holds the configured paths, so
            // the check passes whenever any are configured.
            if (Backups.Count > 0)
            {
                lblStatus.Text = "Select default files..";
            }
        }

        #region BackupType enum

        /// <summary>
        /// BackupType to show.
        /// </summary>
        public enum BackupType
        {
            Backup, Restore, BACKUP = Backup, RESTORE = Restore
        }

        #endregion
    }

    #region SelectedEventArgs Class

    /// <summary>
    /// EventArgs for selected event.
    /// </summary>
    public class SelectedEventArgs : EventArgs
    {
        #region properties

        /// <summary>
        /// Files that has been selected.
        /// </summary>
        public List<FileSystemInfo> Files { get; set; }

        /// <summary>
        /// Date the backup was from.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Index of the selected backup.
        /// </summary>
        public int Index { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// Create a new instance of SelectedEventArgs.
        /// </summary>
        public SelectedEventArgs(List<FileSystemInfo> files, DateTime date, int index)
        {
            // The list is stored by reference, so later changes to it by the caller show through
            // Files.
            Files = files;
            Date = date;
            Index = index;
        }

        #endregion
    }

    #endregion
}
