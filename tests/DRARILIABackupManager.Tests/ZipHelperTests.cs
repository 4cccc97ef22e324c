/*
 * Tests for ZipHelper, which turns a list of folders and files into one archive each and extracts
 * archives back to their origins. Its events are static, so the constructor attaches this
 * instance's handlers and Dispose removes them. This keeps messages and progress values from one
 * test out of the next. Each test builds archives from a fresh sample tree into a fresh output
 * folder. It then checks the entries, the returned flag, the collected messages or the progress
 * percentages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DRARILIA.HelperLib;
using DRARILIA.ZipLibrary;
using Xunit;

namespace DRARILIABackupManager.Tests
{
    public class ZipHelperTests : IDisposable
    {
        /// <summary>
        /// A fresh copy of the sample tree for every test, since extraction and the symlink test
        /// change it.
        /// </summary>
        private readonly string sources = TestSupport.NewSources();
        private readonly string output = TestSupport.NewFolder();
        private readonly List<string> messages = new List<string>();
        private readonly List<int> saved = new List<int>();
        private readonly List<int> extracted = new List<int>();

        public ZipHelperTests()
        {
            ZipHelper.MessageOutput += OnMessage;
            ZipHelper.SaveProgress += OnSaveProgress;
            ZipHelper.ExtractProgress += OnExtractProgress;
        }

        /// <summary>
        /// xUnit calls this after each test. Without the removal, handlers of earlier instances
        /// would stay on the static events and keep collecting.
        /// </summary>
        public void Dispose()
        {
            ZipHelper.MessageOutput -= OnMessage;
            ZipHelper.SaveProgress -= OnSaveProgress;
            ZipHelper.ExtractProgress -= OnExtractProgress;
        }

        private void OnMessage(object sender, MessageOutputEventArgs e)
        {
            messages.Add(e.Message);
        }

        private void OnSaveProgress(object sender, ZipProgressEventArgs e)
        {
            saved.Add(e.Percent);
        }

        private void OnExtractProgress(object sender, ZipProgressEventArgs e)
        {
            extracted.Add(e.Percent);
        }

        /// <summary>
        /// One folder and one single file, the two kinds of item an archive is built from.
        /// </summary>
        private List<FileSystemInfo> Items()
        {
            return new List<FileSystemInfo> { new DirectoryInfo(Path.Combine(sources, "docs")), new FileInfo(Path.Combine(sources, "note.txt")) };
        }

        private static string[] Entries(string archive)
        {
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                // Sorted so that the asserts do not depend on entry order inside the archive.
                return zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
            }
        }

        [Fact]
        public void ArchivesHoldAFolderUnderItsNameAndAFileAlone()
        {
            // A folder that does not exist yet, so CreateArchives must create it.
            string dated = Path.Combine(output, "new");

            Assert.True(ZipHelper.CreateArchives(new NullLogger(), Items(), dated, false));

            // The folder archive is named after the folder and keeps it as the top entry, with an
            // entry for each directory. The file archive appends .zip to the full file name.
            Assert.Equal(new[] { "docs/", "docs/a.txt", "docs/sub/", "docs/sub/b.txt" }, Entries(Path.Combine(dated, "docs.zip")));
            Assert.Equal(new[] { "note.txt" }, Entries(Path.Combine(dated, "note.txt.zip")));
        }

        [Fact]
        public void ProgressReachesHundredOncePerArchive()
        {
            Assert.True(ZipHelper.CreateArchives(new NullLogger(), Items(), output, false));
            List<FileInfo> archives = new List<FileInfo> { new FileInfo(Path.Combine(output, "docs.zip")), new FileInfo(Path.Combine(output, "note.txt.zip")) };
            // Archives and origins are paired by index: docs.zip goes back into the parent of
            // docs, and note.txt.zip onto note.txt.
            Assert.True(ZipHelper.Extract(new NullLogger(), archives, new List<FileSystemInfo> { new DirectoryInfo(sources), new FileInfo(Path.Combine(sources, "note.txt")) }, false));

            foreach (List<int> progress in new[] { saved, extracted })
            {
                // There are two archives, so 100 must appear exactly twice in both lists, and
                // every value must stay between 0 and 100.
                Assert.Equal(2, progress.Count(p => p == 100));
                Assert.All(progress, p => Assert.InRange(p, 0, 100));
                Assert.Equal(100, progress.Last());
            }
        }

        [Fact]
        public void SymlinkedFoldersAreLeftOutOnlyWhenJunctionsAreIgnored()
        {
            string linked = TestSupport.NewFolder();
            File.WriteAllText(Path.Combine(linked, "far.txt"), "far");
            // Relies on the ln command to create the symbolic link inside docs.
            Process.Start("ln", string.Format("-s \"{0}\" \"{1}\"", linked, Path.Combine(sources, "docs", "link"))).WaitForExit();
            List<FileSystemInfo> docs = Items().Take(1).ToList();

            Assert.True(ZipHelper.CreateArchives(new NullLogger(), docs, Path.Combine(output, "followed"), false));
            // With the last argument true, the linked folder is reported as a junction and
            // skipped.
            Assert.True(ZipHelper.CreateArchives(new NullLogger(), docs, Path.Combine(output, "ignored"), true));

            Assert.Contains("docs/link/far.txt", Entries(Path.Combine(output, "followed", "docs.zip")));
            Assert.DoesNotContain(Entries(Path.Combine(output, "ignored", "docs.zip")), e => e.StartsWith("docs/link"));
            Assert.Contains(string.Format("Skipping junction '{0}'.", Path.Combine(sources, "docs", "link")), messages);
        }

        [Fact]
        public void ExtractSkipsUnknownAndFailedArchivesAndReportsDamagedOnes()
        {
            Assert.True(ZipHelper.CreateArchives(new NullLogger(), Items(), output, false));
            File.WriteAllText(Path.Combine(sources, "note.txt"), "changed");
            FileInfo note = new FileInfo(Path.Combine(output, "note.txt.zip"));

            // A null archive is skipped, and an archive whose paired origin is null is reported
            // and skipped. Neither makes Extract return false.
            Assert.True(ZipHelper.Extract(new NullLogger(), new List<FileInfo> { null, note }, new List<FileSystemInfo> { new DirectoryInfo(sources), null }, false));
            Assert.Contains("Origin of 'note.txt.zip' is unknown. Skipping..", messages);
            // note.txt keeps its changed text because its archive was skipped.
            Assert.Equal("changed", File.ReadAllText(Path.Combine(sources, "note.txt")));

            // A file that is not a zip makes extraction fail, and the call must return false.
            File.WriteAllText(note.FullName, "not a zip");
            Assert.False(ZipHelper.Extract(new NullLogger(), new List<FileInfo> { note }, new List<FileSystemInfo> { new FileInfo(Path.Combine(sources, "note.txt")) }, false));
            Assert.Contains(messages, m => m.StartsWith("Unable to extract archive '" + note.FullName));
        }

        [Fact]
        public void CreateArchivesFailsWhenAnArchiveCannotBeWritten()
        {
            File.WriteAllText(Path.Combine(output, "note.txt.zip"), "already there");

            // An existing note.txt.zip makes writing that archive fail.
            Assert.False(ZipHelper.CreateArchives(new NullLogger(), Items(), output, false));

            // The failure does not stop other archives: docs.zip is still written.
            Assert.True(File.Exists(Path.Combine(output, "docs.zip")));
            Assert.Contains(messages, m => m.StartsWith("Unable to write archive '" + Path.Combine(output, "note.txt.zip")));
        }
    }
}
