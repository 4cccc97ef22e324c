/*
 * Shared helpers for the tests: temporary folders and a small source tree, a reset of the static
 * Settings, and a copy of the console program run as a child process. There is also a logger that
 * discards everything. Folders get a GUID-based name under the system temp path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DRARILIA.BackupManagerCore.Configuration;
using DRARILIA.HelperLib;
using Xunit;

// Settings and BackupHelper are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRARILIABackupManager.Tests
{
    internal static class TestSupport
    {
        internal static string NewFolder()
        {
            // The GUID keeps the folders of different tests and runs apart.
            string path = Path.Combine(Path.GetTempPath(), "drarilia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Sample tree: root/docs/a.txt, root/docs/sub/b.txt, root/note.txt.</summary>
        internal static string NewSources()
        {
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "docs", "sub"));
            File.WriteAllText(Path.Combine(root, "docs", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(root, "docs", "sub", "b.txt"), "beta");
            File.WriteAllText(Path.Combine(root, "note.txt"), "note");
            return root;
        }

        /// <summary>Empties the static settings and points their file at <paramref name="datFile"/>.</summary>
        internal static void ResetSettings(string datFile, string destination = null, params string[] files)
        {
            // The settings file path is redirected first, so later Save and Load calls touch only
            // the test's own file.
            Settings.path = datFile;
            Settings.UseEncryption = false;
            Settings.Password = null;
            Settings.Salt = null;
            Settings.Iterations = 1;
            Settings.Destination = destination;
            Settings.Files = new List<string>(files);
            // CachedBackup gets its own copy of the same paths, and CachedRestore starts empty.
            Settings.CachedBackup = new List<string>(files);
            Settings.CachedRestore = new List<string>();
        }

        /// <summary>Copies the console program into a new folder, where its settings and log stay apart.</summary>
        internal static string NewConsoleFolder()
        {
            string folder = NewFolder();
            string built = AppDomain.CurrentDomain.BaseDirectory;
            // Only files whose names start with one of the two prefixes are taken from the build
            // output.
            foreach (string file in Directory.GetFiles(built))
            {
                string name = Path.GetFileName(file);
                if (name.StartsWith("DRARILIA") || name.StartsWith("Polenter"))
                {
                    File.Copy(file, Path.Combine(folder, name));
                }
            }
            return folder;
        }

        /// <summary>Starts the console program in <paramref name="folder"/> with the input typed in, and returns all it printed.</summary>
        internal static string RunConsole(string folder, string arguments, string input)
        {
            string exe = Path.Combine(folder, "DRARILIABackupManagerConsole.exe");
            // Under the Mono runtime, the program is started through mono, with the quoted
            // executable path placed before the arguments. Elsewhere it is run directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : string.Empty) + arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                // Closing standard input marks the end of input, so a program reading more
                // keystrokes sees no more instead of blocking.
                process.StandardInput.Close();
                // Output is read asynchronously before waiting, so a full output pipe cannot stall
                // the child while this waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync();
                // Allows 60 seconds. A program still running then is killed, and the test fails
                // with whatever it printed.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    Assert.Fail("The console program did not end: " + output.Result);
                }
                Assert.Equal(0, process.ExitCode);
                return output.Result;
            }
        }
    }

    /// <summary>
    /// Logger for calls that require one but whose log the test does not check; each call is
    /// ignored.
    /// </summary>
    internal class NullLogger : ILogger
    {
        public void AddToLog(LogLevel level, string message, params object[] param)
        {
        }

        public void CloseLog()
        {
        }
    }
}
