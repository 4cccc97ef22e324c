/*
 * Runs one backup or restore job from the keywords in Program.arguments. DoJob reads the flags
 * through Command and subscribes handlers to the static events of BackupHelper only for the
 * duration of the call. It removes them afterwards, so later jobs do not print each message
 * several times. Progress events are drawn on one console line that is rewritten in place, and
 * MessageOutput goes to both console and log through Helper.LogHelper. The outcome is left in
 * SUCCESS for MainMenu to read.
 */
using System;
using DRARILIA.BackupManagerCore.Configuration;
using DRARILIA.HelperLib;
using DRARILIA.ZipLibrary;

namespace DRARILIA.BackupManagerConsole.Menu
{
    internal class BackupMenu : BaseMenu
    {
        #region variables

            /// <summary>
            /// Static, so the job number keeps counting across every BackupMenu created in one run,
            /// starting at 0.
            /// </summary>
            static int currentJobCounter = 0;

        #endregion

        #region .ctor

        public BackupMenu(ILogger logger)
            : base(logger)
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// Set by Run. It is true when DoJob found a backup or restore keyword, and false when
        /// neither was present.
        /// </summary>
        public bool SUCCESS { get; set; }

        #endregion

        #region methods

        internal override void Run()
        {
            SUCCESS = DoJob();
        }

        private bool DoJob()
        {
            Console.WriteLine("Beginning job '{0}'..", currentJobCounter++);
            {
                // When both keywords are given, backup wins because it is tested first below.
                if (Command.Backup() || Command.Restore())
                {
                    bool silent = Command.Silent();
                    // Encryption is on when either the saved setting or the encrypt keyword asks
                    // for it, so the keyword can only force it on, never off.
                    bool encrypt = Settings.UseEncryption || Command.Encrypt();
                    bool select = Command.Select();
                    bool ignoreJunction = Command.IgnoreJunctions();
                    if (Command.Backup())
                    {
                        BackupManagerCore.BackupHelper.SaveProgress += new EventHandler<ZipProgressEventArgs>(BackupHelper_SaveProgress);
                        BackupManagerCore.BackupHelper.EncryptionProgress += new EventHandler(BackupHelper_EncryptionProgress);
                        BackupManagerCore.BackupHelper.MessageOutput += new EventHandler<MessageOutputEventArgs>(BackupHelper_MessageOutput);

                        // The shared setting is overridden only for this one backup call and put
                        // back right after it, so the in-memory configuration ends up as it was
                        // before the job.
                        bool encBefore = Settings.UseEncryption;
                        if (encrypt != Settings.UseEncryption)
                            Settings.UseEncryption = encrypt;

                        // Silent overrides select, so the selection screen is never requested in
                        // silent mode.
                        if (silent) // do not select files
                            BackupManagerCore.BackupHelper.Backup(logger, false, ignoreJunction);
                        else
                            BackupManagerCore.BackupHelper.Backup(logger, select, ignoreJunction);

                        Settings.UseEncryption = encBefore;

                        BackupManagerCore.BackupHelper.SaveProgress -= BackupHelper_SaveProgress;
                        BackupManagerCore.BackupHelper.EncryptionProgress -= BackupHelper_EncryptionProgress;
                        BackupManagerCore.BackupHelper.MessageOutput -= BackupHelper_MessageOutput;
                    }
                    else
                        if (Command.Restore())
                        {
                            BackupManagerCore.BackupHelper.ExtractProgress += new EventHandler<ZipProgressEventArgs>(BackupHelper_ExtractProgress);
                            BackupManagerCore.BackupHelper.DecryptionProgress += new EventHandler(BackupHelper_DecryptionProgress);
                            BackupManagerCore.BackupHelper.MessageOutput += new EventHandler<MessageOutputEventArgs>(BackupHelper_MessageOutput);

                            // Same silent-over-select rule as for backup; restore is passed no
                            // junction or encryption flag.
                            if (silent)
                                BackupManagerCore.BackupHelper.Restore(logger, false);
                            else
                                BackupManagerCore.BackupHelper.Restore(logger, select);

                            BackupManagerCore.BackupHelper.MessageOutput -= this.BackupHelper_MessageOutput;
                            BackupManagerCore.BackupHelper.DecryptionProgress -= BackupHelper_DecryptionProgress;
                            BackupManagerCore.BackupHelper.ExtractProgress -= this.BackupHelper_ExtractProgress;
                        }
                        else
                        {
                            Console.WriteLine("What are you doing here?");
                            return false;
                        }
                    return true;
                }
            }
            Console.WriteLine("Missing keyword 'backup' or 'restore'.");

            return false;
        }

        private void BackupHelper_EncryptionProgress(object sender, EventArgs e)
        {
            CryptoMessage("Encrypting", sender);
        }

        private void BackupHelper_DecryptionProgress(object sender, EventArgs e)
        {
            CryptoMessage("Decrypting", sender);
        }

        private void CryptoMessage(string type, object sender)
        {
            // The percentage arrives boxed in sender rather than in the event args; any other
            // sender type is ignored.
            if (sender is int)
            {
                int prog = (int)sender;
                // e.g. 7 prints "Encrypting file.. 07 %"; at 100 a newline ends the rewritten
                // line.
                DrawMessage(string.Format("{0} file.. {1:00} %", type, prog), true);
                if (prog >= 100) Console.WriteLine();
            }
        }

        private void BackupHelper_MessageOutput(object sender, MessageOutputEventArgs e)
        {
            Helper.LogHelper(e.LogLevel, e.Message);
        }

        private void BackupHelper_SaveProgress(object sender, ZipProgressEventArgs e)
        {
            DrawMessage(string.Format("Saving: {0:00}% done", e.Percent), true);
            // Writing a line holding a single space ends the line that was being overwritten, so
            // the next output starts on a fresh line.
            if (e.Percent >= 100) DrawMessage(" ", false);
        }

        private void BackupHelper_ExtractProgress(object sender, ZipProgressEventArgs e)
        {
            DrawMessage(string.Format("Extracting: {0:00}% done", e.Percent), true);
            if (e.Percent >= 100) DrawMessage(" ", false);
        }

        #region private helper methods

        /// <summary>
        /// With overwriteLast, "\r" returns to column 0 and the new text is written over the old
        /// one. The trailing space covers one leftover character when the text shrinks by one. A
        /// null or empty message writes nothing.
        /// </summary>
        private void DrawMessage(string message, bool overwriteLast = false)
        {
            if (!string.IsNullOrEmpty(message))
            {
                if (overwriteLast)
                    Console.Write("\r" + message + " ");
                else
                    Console.WriteLine(message);
            }
        }

        #endregion

        #endregion
    }
}
