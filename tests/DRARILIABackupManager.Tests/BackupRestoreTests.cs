/*
 * Runs backup and restore end to end through the static BackupHelper and the select screens, using
 * fresh source and destination folders from TestSupport. Before each test, the settings are reset
 * to a new settings file whose destination is this destination and whose defaults are the docs
 * folder and note.txt. Messages and save percents raised during a test are collected for the
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRARILIA.BackupManagerCore;
using DRARILIA.BackupManagerCore.Configuration;
using DRARILIA.HelperLib;
using DRARILIA.ZipLibrary;
using Xunit;

namespace DRARILIABackupManager.Tests
{
    /// <summary>Backup, restore and their select screens, through BackupHelper as the console program calls it.</summary>
    public class BackupRestoreTests : IDisposable
    {
        private readonly string sources = TestSupport.NewSources();
        private readonly string destination = TestSupport.NewFolder();
        private readonly List<string> messages = new List<string>();
        private readonly List<int> saved = new List<int>();
        private readonly string docs;
        private readonly string note;

        public BackupRestoreTests()
        {
            docs = Path.Combine(sources, "docs");
            note = Path.Combine(sources, "note.txt");
            TestSupport.ResetSettings(Path.Combine(TestSupport.NewFolder(), "settings.dat"), destination, docs, note);
            // These events are static, so Dispose must remove the handlers; otherwise later tests
            // would keep filling this instance's lists.
            BackupHelper.MessageOutput += OnMessage;
            BackupHelper.SaveProgress += OnSaveProgress;
        }

        public void Dispose()
        {
            BackupHelper.MessageOutput -= OnMessage;
            BackupHelper.SaveProgress -= OnSaveProgress;
        }

        private void OnMessage(object sender, MessageOutputEventArgs e)
        {
            messages.Add(e.Message);
        }

        private void OnSaveProgress(object sender, ZipProgressEventArgs e)
        {
            saved.Add(e.Percent);
        }

        private static string Today(string suffix = "")
        {
            // Builds the name of today's dated folder; a second backup on the same day gets " (1)"
            // appended, as the first test shows.
            return string.Format("{0:yyyy_MM_dd}{1}", DateTime.Now, suffix);
        }

        private static string[] Names(string folder)
        {
            // Returns the file names sorted, so the assertions do not depend on the order the file
            // system returns.
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void BackupZipsTheDefaultsIntoANewDatedFolderEachTime()
        {
            // With only note.txt cached, the first backup archives note.txt alone; after docs is
            // added, the second backup archives both.
            Settings.CachedBackup = new List<string> { note };

            BackupHelper.Backup(new NullLogger(), false, false);
            Settings.CachedBackup.Add(docs);
            BackupHelper.Backup(new NullLogger(), false, false);

            Assert.Equal(new[] { "note.txt.zip" }, Names(Path.Combine(destination, Today())));
            Assert.Equal(new[] { "docs.zip", "note.txt.zip" }, Names(Path.Combine(destination, Today(" (1)"))));
            // Each archive reports 100 once: one in the first backup and two in the second.
            Assert.Equal(3, saved.Count(p => p == 100));
            Assert.Equal(Path.Combine(destination, Today(" (1)")), BackupHelper.GetLastDateDir());
        }

        [Fact]
        public void BackupWithNothingSelectedSaysSoAndWritesNothing()
        {
            Settings.CachedBackup = new List<string>();

            BackupHelper.Backup(new NullLogger(), false, false);

            Assert.Contains("No files to backup.", messages);
            Assert.Empty(Directory.GetDirectories(destination));
        }

        [Fact]
        public void RestoreExtractsTheDefaultsOfTheLastBackupOverTheirOrigins()
        {
            BackupHelper.Backup(new NullLogger(), false, false);
            // The cached entries point into a folder that does not exist, yet the restore still
            // extracts the last backup's archives with those names.
            Settings.CachedRestore = new List<string> { Path.Combine("elsewhere", "docs.zip"), Path.Combine("elsewhere", "note.txt.zip") };
            // Changes one file, deletes a nested one and changes note.txt, so each archive has
            // something to put back.
            File.WriteAllText(Path.Combine(docs, "a.txt"), "changed");
            File.Delete(Path.Combine(docs, "sub", "b.txt"));
            File.WriteAllText(note, "changed");

            BackupHelper.Restore(new NullLogger(), false);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(docs, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(docs, "sub", "b.txt")));
            Assert.Equal("note", File.ReadAllText(note));
            Assert.Equal(2, Settings.CachedRestore.Count);

            // Archives are found by the default patterns; a given pattern finds its own files.
            MethodInfo getFiles = typeof(BackupHelper).Assembly.GetType("DRARILIA.BackupManagerCore.DirectoryHelper").GetMethod("GetFilesAsSystemInfo", new[] { typeof(string), typeof(string) });
            // Only note.txt matches; docs/a.txt is not returned, so the search does not enter
            // subfolders.
            Assert.Equal(new[] { note }, ((List<FileSystemInfo>)getFiles.Invoke(null, new object[] { sources, "*.txt" })).Select(f => f.FullName));
        }

        [Fact]
        public void EncryptedBackupWritesPieFilesThatRestoreDecryptsAndExtracts()
        {
            Settings.UseEncryption = true;
            Settings.Password = "secret";
            Settings.Salt = "pepper";
            Settings.Iterations = 2;
            List<int> encrypted = new List<int>();
            // Encryption progress passes its percent as the sender, which is also what the
            // progress window expects.
            EventHandler onEncryption = (sender, e) => encrypted.Add((int)sender);
            BackupHelper.EncryptionProgress += onEncryption;
            try
            {
                BackupHelper.Backup(new NullLogger(), false, false);
            }
            finally
            {
                // Removing the handler in finally keeps a failing backup from leaving it attached
                // to the static event.
                BackupHelper.EncryptionProgress -= onEncryption;
            }
            string dated = Path.Combine(destination, Today());
            // With encryption on, each archive is stored as .pie in place of .zip.
            Assert.Equal(new[] { "docs.pie", "note.txt.pie" }, Names(dated));
            Assert.Contains(100, encrypted);
            // The text between the first pair of quotes in the first "Encrypting file" message is
            // the path of the zip being encrypted; that zip's folder must be gone once the backup
            // ends.
            string zipped = messages.First(m => m.StartsWith("Encrypting file '")).Split('\'')[1];
            Assert.False(Directory.Exists(Path.GetDirectoryName(zipped)));

            // Restore is given the .pie files themselves, which it decrypts and then extracts.
            Settings.CachedRestore = new List<string> { Path.Combine(dated, "docs.pie"), Path.Combine(dated, "note.txt.pie") };
            File.WriteAllText(Path.Combine(docs, "a.txt"), "changed");
            File.WriteAllText(note, "changed");
            BackupHelper.Restore(new NullLogger(), false);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(docs, "a.txt")));
            Assert.Equal("note", File.ReadAllText(note));

            Settings.Password = "wrong";
            File.WriteAllText(note, "changed");
            // With a wrong password the decryption fails: an error message names the file, and
            // note.txt keeps the text written just before.
            BackupHelper.Restore(new NullLogger(), false);

            Assert.Contains(messages, m => m.StartsWith("Unable to decrypt file '" + Path.Combine(dated, "note.txt.pie")));
            Assert.Equal("changed", File.ReadAllText(note));
        }

        private static ListView List(SelectScreen screen)
        {
            // Reads the private lstView field by reflection, so the tests can inspect and tick the
            // listed items.
            return (ListView)typeof(SelectScreen).GetField("lstView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        [Fact]
        public void BackupSelectScreenTicksTheDefaultsAndKeepsTheTickedOnes()
        {
            Settings.CachedBackup = new List<string> { note };
            using (SelectScreen screen = new SelectScreen(new NullLogger(), SelectScreen.BackupType.BACKUP))
            {
                ListView list = List(screen);
                // The backup screen lists every default but ticks only the ones in CachedBackup.
                Assert.Equal(new[] { docs, note }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(new[] { false, true }, list.Items.Cast<ListViewItem>().Select(i => i.Checked));

                list.Items[0].Checked = true;
                list.Items[1].Checked = false;
                Assert.Equal(new[] { docs }, screen.GetSelectedFiles().Select(f => f.FullName));
            }
            // After the screen is disposed, CachedBackup holds only the items that were ticked on
            // it.
            Assert.Equal(new[] { docs }, Settings.CachedBackup);
        }

        [Fact]
        public void RestoreSelectScreenPagesThroughDatedFoldersAndTicksCachedNames()
        {
            // The first backup archives both defaults; the second, with only note.txt cached,
            // archives note.txt alone.
            BackupHelper.Backup(new NullLogger(), false, false);
            Settings.CachedBackup = new List<string> { note };
            BackupHelper.Backup(new NullLogger(), false, false);
            Settings.CachedRestore = new List<string> { Path.Combine("elsewhere", "docs.zip") };

            using (SelectScreen screen = new SelectScreen(new NullLogger(), SelectScreen.BackupType.RESTORE))
            {
                ListView list = List(screen);
                // The restore screen opens on the newest dated folder.
                Assert.Equal(new[] { Path.Combine(destination, Today(" (1)"), "note.txt.zip") }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

                // Invokes the private Shift method by reflection; -1 pages back to the older dated
                // folder.
                typeof(SelectScreen).GetMethod("Shift", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { -1 });

                string first = Path.Combine(destination, Today());
                Assert.Equal(new[] { Path.Combine(first, "docs.zip"), Path.Combine(first, "note.txt.zip") }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
                // docs.zip is selected because its name is cached, even though the cached path
                // points elsewhere.
                Assert.Equal(new[] { Path.Combine(first, "docs.zip") }, screen.GetSelectedFiles().Select(f => f.FullName));
            }
        }
    }
}
