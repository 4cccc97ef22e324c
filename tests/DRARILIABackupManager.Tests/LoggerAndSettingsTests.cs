/*
 * Tests for the HelperLib Logger and the static Settings store. The logger tests write through one
 * instance, close it, then read the files it produced. The settings tests set the static state
 * with TestSupport.ResetSettings before a save and reset it again before a load, so only values
 * read from the file can pass the asserts.
 */
using System;
using System.IO;
using DRARILIA.BackupManagerCore.Configuration;
using DRARILIA.HelperLib;
using Xunit;

namespace DRARILIABackupManager.Tests
{
    public class LoggerAndSettingsTests
    {
        [Fact]
        public void LoggerWritesEveryNameOfALevelAsLogWrnOrErr()
        {
            string folder = TestSupport.NewFolder();
            Logger logger = new Logger(GetType().Assembly, Logger.LoggerType.DayBased, folder);
            // Each level is paired with the prefix it must be written with. Info, Normal, DEBUG
            // and INFO map to LOG, WARNING maps to WRN, and Critical and ERROR map to ERR.
            var cases = new[]
            {
                Tuple.Create(LogLevel.Info, "LOG"), Tuple.Create(LogLevel.Normal, "LOG"), Tuple.Create(LogLevel.DEBUG, "LOG"),
                Tuple.Create(LogLevel.INFO, "LOG"), Tuple.Create(LogLevel.WARNING, "WRN"), Tuple.Create(LogLevel.Critical, "ERR"),
                Tuple.Create(LogLevel.ERROR, "ERR")
            };
            for (int i = 0; i < cases.Length; i++)
            {
                logger.AddToLog(cases[i].Item1, "message {0}", i);
            }
            ((ILogger)logger).AddToLog(LogLevel.Warning, "file '/data/a{1}.txt'");
            logger.CloseLog();

            // Day-based logs are named after the current date in year_month_day form.
            string log = File.ReadAllText(Path.Combine(folder, string.Format("{0:yyyy_MM_dd}.log", DateTime.Now)));
            for (int i = 0; i < cases.Length; i++)
            {
                // Multiline mode anchors each pattern to a whole line; the optional carriage
                // return allows Windows line endings.
                Assert.Matches("(?m)^" + cases[i].Item2 + @" \d\d:\d\d:\d\d: message " + i + @"\r?$", log);
            }
            Assert.Contains("file '/data/a{1}.txt'", log);
        }

        [Fact]
        public void InstanceLogStartsAnewAndIsAddedToAllLogWhenClosed()
        {
            string folder = TestSupport.NewFolder();
            // File-type logging keeps core.log for the current session and collects closed
            // sessions in all.log.
            Logger first = new Logger(GetType().Assembly, Logger.LoggerType.File, folder);
            first.AddToLog(LogLevel.WARNING, "first session");
            first.CloseLog();
            Logger second = new Logger(GetType().Assembly, Logger.LoggerType.File, folder);
            second.AddToLog(LogLevel.INFO, "second session");

            string core = File.ReadAllText(Path.Combine(folder, "core.log"));
            // The second logger must start core.log anew rather than append to the first session.
            Assert.DoesNotContain("first session", core);
            Assert.Contains("second session", core);
            second.CloseLog();
            string all = File.ReadAllText(Path.Combine(folder, "all.log"));
            // Once the second logger is closed, its session is added after the first one, keeping
            // their order.
            Assert.True(all.IndexOf("first session") < all.IndexOf("second session"));
        }

        [Fact]
        public void SettingsSaveEncryptedAndLoadBack()
        {
            string dat = Path.Combine(TestSupport.NewFolder(), "settings.dat");
            TestSupport.ResetSettings(dat, "/backups", "/data/a", "/data/b");
            Settings.UseEncryption = true;
            Settings.Password = "secret";
            Settings.Iterations = 4;
            Assert.True(Settings.Save(new NullLogger()));
            // With encryption on, the saved file must not show the source paths as plain text.
            Assert.DoesNotContain("/data/a", File.ReadAllText(dat));

            // Clears every value, so the asserts below can only pass if Load read them back from
            // the file.
            TestSupport.ResetSettings(dat);
            Assert.True(Settings.Load(new NullLogger()));

            Assert.True(Settings.UseEncryption);
            Assert.Equal("secret", Settings.Password);
            Assert.Equal(4, Settings.Iterations);
            Assert.Equal("/backups", Settings.Destination);
            Assert.Equal(new[] { "/data/a", "/data/b" }, Settings.Files);
            Assert.Equal(new[] { "/data/a", "/data/b" }, Settings.CachedBackup);
            Assert.Empty(Settings.CachedRestore);
        }

        [Fact]
        public void SettingsLoadRefusesAMissingOrDamagedFile()
        {
            string dat = Path.Combine(TestSupport.NewFolder(), "settings.dat");
            TestSupport.ResetSettings(dat, "/kept");
            // ResetSettings does not create the file, so this load finds nothing and must return
            // false.
            Assert.False(Settings.Load(new NullLogger()));

            File.WriteAllBytes(dat, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 });
            // Sixteen arbitrary bytes cannot be read as settings; the failed load must keep the
            // current Destination.
            Assert.False(Settings.Load(new NullLogger()));
            Assert.Equal("/kept", Settings.Destination);
        }
    }
}
