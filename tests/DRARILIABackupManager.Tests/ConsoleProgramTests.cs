/*
 * Starts the console program in its own folder through TestSupport.RunConsole, passing start
 * arguments and typed input. The tests check the printed output, the log files written beside the
 * program and the settings file it saves. Every run has to end on its own, including runs whose
 * input stops partway through a prompt.
 */
using System.IO;
using DRARILIA.BackupManagerCore.Configuration;
using Xunit;

namespace DRARILIABackupManager.Tests
{
    /// <summary>The console program started as a user starts it, with its input typed in.</summary>
    public class ConsoleProgramTests
    {
        private readonly string folder = TestSupport.NewConsoleFolder();

        [Fact]
        public void StartRefusesEmptyInputPrintsHelpAndQuits()
        {
            // The input is an empty line, which triggers the "Nothing specified" error, followed
            // by two help requests and quit.
            string output = TestSupport.RunConsole(folder, string.Empty, "\n/?\n/help\nquit\n");

            Assert.StartsWith("DRARILIABackupManagerConsole v1.0.0.0", output);
            Assert.Contains("Nothing specified, cannot proceed.", output);
            // Splitting on the help banner gives one more part than there are banners, so two
            // requests give three parts and the count is 2.
            Assert.Equal(2, output.Split(new[] { "Requested help..." }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("/nojunction :", output);

            // At the end of input the program ends, as after quit.
            TestSupport.RunConsole(folder, string.Empty, "/?\n");
        }

        [Fact]
        public void EachSessionIsLoggedBesideTheProgram()
        {
            // An empty line, then exit; the error that the empty line causes shows that core.log
            // records errors alongside plain log lines.
            TestSupport.RunConsole(folder, string.Empty, "\nexit\n");

            string core = File.ReadAllText(Path.Combine(folder, "log", "core.log"));
            Assert.Contains("LOG ", core);
            Assert.Contains("ERR ", core);
            Assert.Contains("Nothing specified, cannot proceed.", core);
            Assert.Contains("End of session.", File.ReadAllText(Path.Combine(folder, "log", "all.log")));
        }

        [Fact]
        public void SettingsMenuSavesWhatIsTypedAndLoadsItAtTheNextStart()
        {
            string sources = TestSupport.NewSources();
            string note = Path.Combine(sources, "note.txt");
            string missing = Path.Combine(sources, "missing");
            // The answers, in order: a quoted note.txt and a missing path on one line, then
            // note.txt again; a missing and then a quoted destination; Y for encryption; the
            // password; "!" to abort the salt change; 0 and "ten", both refused, before 3; then
            // save and leave.
            string input = "settings\n"
                + "1\n1\n\"" + note + "\" | " + missing + "\n" + note + "\n\n3\n"
                + "2\n" + missing + "\n\"" + sources + "\"\n"
                + "3\nY\n"
                + "4\nsecret\n"
                + "5\n!\n"
                + "6\n0\nten\n3\n"
                + "9\n10\nexit\n";

            string output = TestSupport.RunConsole(folder, string.Empty, input);

            Assert.Contains(string.Format("File or directory '{0}' does not exist.", missing), output);
            Assert.Contains(string.Format("File or directory '{0}' is already in the list!", note), output);
            Assert.Contains(string.Format("Directory '{0}' does not exist. Cannot use.", missing), output);
            Assert.Contains("User: Aborted salt change.", output);
            Assert.Contains("Iteration counter must be > 0.", output);
            Assert.Contains("Expected integral value > 0.", output);
            Assert.Contains("Successfully saved!", output);

            // Points Settings at the file the program saved beside itself, so the typed values can
            // be loaded and checked.
            TestSupport.ResetSettings(Path.Combine(folder, "DRARILIABackupManagerConsole.exe.dat"));
            Assert.True(Settings.Load(new NullLogger()));
            Assert.Equal(new[] { note }, Settings.Files);
            Assert.Equal(sources, Settings.Destination);
            Assert.True(Settings.UseEncryption);
            Assert.Equal("secret", Settings.Password);
            // The aborted salt change leaves the salt unset.
            Assert.Null(Settings.Salt);
            Assert.Equal(3, Settings.Iterations);

            // Removes note.txt, then answers Y to discard the changes when leaving, so the saved
            // file still lists note.txt.
            output = TestSupport.RunConsole(folder, string.Empty, "settings\n1\n2\n1\nN\n1\nY\n0\n2\n10\nY\nexit\n");

            Assert.Contains("1 file(s) and folder(s) to backup", output);
            Assert.Contains(string.Format("User: Removed file/directory '{0}' from backup.", note), output);
            Assert.Contains("0 file(s) and folder(s) to backup.", output);
            Assert.Contains("Discard all changes? Y/N?", output);
            Assert.True(Settings.Load(new NullLogger()));
            Assert.Equal(new[] { note }, Settings.Files);

            // Input that ends at any question of the menu ends the program too.
            foreach (string unfinished in new[] { "settings\n1\n2\n1\n", "settings\n2\n", "settings\n3\n", "settings\n3\nY\n10\n" })
            {
                TestSupport.RunConsole(folder, string.Empty, unfinished);
            }
        }

        [Fact]
        public void ArgumentsAtStartRunTheJobSilentlyAndQuit()
        {
            string sources = TestSupport.NewSources();
            string destination = TestSupport.NewFolder();
            // The saved settings already name the destination and the docs folder, so the start
            // arguments need no typed input.
            TestSupport.ResetSettings(Path.Combine(folder, "DRARILIABackupManagerConsole.exe.dat"), destination, Path.Combine(sources, "docs"));
            Settings.Save(new NullLogger());

            string output = TestSupport.RunConsole(folder, "backup select silent /quit", string.Empty);

            Assert.Contains("Saving: 100% done", output);
            Assert.Contains("Finished backing up", output);
            // Expects exactly one dated folder, holding only docs.zip.
            string dated = Assert.Single(Directory.GetDirectories(destination));
            Assert.Equal(Path.Combine(dated, "docs.zip"), Assert.Single(Directory.GetFiles(dated)));
        }
    }
}
