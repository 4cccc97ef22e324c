/*
 * Tests for the Sierra storage layer. StorableObject saves and loads a small sample type in every
 * format and location, the text format is read leniently, and the File and Directory helpers
 * resolve paths under a Location. The constructor initialises storage before each test, and each
 * test works under a GUID-based name.
 */
using System;
using System.IO;
using System.Linq;
using DRARILIA.Sierra.Storage;
using Xunit;
using SierraDirectory = DRARILIA.Sierra.Storage.Directory;
using SierraFile = DRARILIA.Sierra.Storage.File;

namespace DRARILIABackupManager.Tests
{
    public enum SampleMode
    {
        Off,
        Daily,
        Weekly
    }

    /// <summary>
    /// Holds one property of each kind the formats must round-trip: string, int, bool and enum.
    /// </summary>
    public class Sample : StorableObject<Sample>
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public bool Enabled { get; set; }
        public SampleMode Mode { get; set; }
    }

    public class SierraStorageTests
    {
        /// <summary>
        /// Unique per test instance, so tests in different formats and locations never read each
        /// other's files.
        /// </summary>
        private readonly string name = Guid.NewGuid().ToString("N");

        public SierraStorageTests()
        {
            // Runs before every test, since xUnit builds a new instance for each one.
            SierraFile.Initialize(new StorageSettings(string.Empty));
        }

        [Theory]
        [InlineData(Location.User, StorageType.Xml)]
        [InlineData(Location.User, StorageType.Text)]
        [InlineData(Location.User, StorageType.SharpSerializer)]
        [InlineData(Location.Assembly, StorageType.Xml)]
        [InlineData(Location.Assembly, StorageType.Text)]
        [InlineData(Location.Assembly, StorageType.SharpSerializer)]
        public void StorableObjectSavesAndLoadsItsValues(Location location, StorageType format)
        {
            // The first object has a longer name, so the second save must fully replace it, with
            // no leftover content, before the load.
            Sample.Save(location, name, new Sample { Name = "a much longer name than the next", Count = 1, Mode = SampleMode.Daily }, format);
            Sample.Save(location, name, new Sample { Name = "backup", Count = 42, Enabled = true, Mode = SampleMode.Weekly }, format);

            Sample loaded = Sample.Load(location, name, format);

            Assert.Equal("backup", loaded.Name);
            Assert.Equal(42, loaded.Count);
            Assert.True(loaded.Enabled);
            Assert.Equal(SampleMode.Weekly, loaded.Mode);
            SierraFile.Delete(location, name);
        }

        [Fact]
        public void TextFormatSkipsLinesWithoutAColonAndUnknownNames()
        {
            // These lines exercise the text parser: no space after the colon, a missing colon, an
            // empty line, an unknown name and a lower-case enum value.
            SierraFile.WriteAllLines(Location.User, name, new[] { "Name:no space", "Count 7", "", "Unknown: 1", "Mode: weekly", "Enabled: True" });

            Sample loaded = Sample.Load(Location.User, name, StorageType.Text);

            Assert.Equal("no space", loaded.Name);
            // The line without a colon is skipped, so Count keeps its default of zero.
            Assert.Equal(0, loaded.Count);
            // The lower-case value must parse, so enum names are read without regard to case.
            Assert.Equal(SampleMode.Weekly, loaded.Mode);
            Assert.True(loaded.Enabled);
            SierraFile.Delete(Location.User, name);
        }

        [Fact]
        public void FileAndDirectoryWorkUnderALocation()
        {
            string folder = Path.Combine(name, "sub");
            SierraDirectory.CreateDirectory(Location.User, folder);
            Assert.True(SierraDirectory.Exists(Location.User, folder));

            string file = Path.Combine(folder, "x.a");
            SierraFile.WriteAllText(Location.User, file, "one");
            SierraFile.AppendAllText(Location.User, file, "\ntwo");
            Assert.Equal("one\ntwo", SierraFile.ReadAllText(Location.User, file));
            Assert.Equal(new[] { "one", "two" }, SierraFile.ReadAllLines(Location.User, file));
            SierraFile.WriteAllBytes(Location.User, Path.Combine(folder, "y.b"), new byte[] { 1, 2 });
            Assert.Equal(new byte[] { 1, 2 }, SierraFile.ReadAllBytes(Location.User, Path.Combine(folder, "y.b")));
            SierraFile.WriteAllText(Location.User, Path.Combine(folder, "z.c"), string.Empty);

            // Patterns are separated by bars. A trailing empty pattern adds nothing, so only x.a
            // and y.b match and z.c is left out.
            Assert.Equal(new[] { "x.a", "y.b" }, SierraDirectory.GetFiles(Location.User, folder, "*.a|*.b|").Select(Path.GetFileName).OrderBy(n => n));
            // With an empty pattern between two bars, the call is expected to return all three
            // files.
            Assert.Equal(3, SierraDirectory.GetFiles(Location.User, folder, "*.a||*.b").Length);

            SierraFile.Delete(Location.User, file);
            Assert.False(SierraFile.Exists(Location.User, file));
            Assert.True(SierraFile.Exists(Location.User, Path.Combine(folder, "y.b")));
            // Removes the whole test folder, whose path is resolved the same way the storage
            // settings resolve the User location.
            System.IO.Directory.Delete(Path.Combine(new StorageSettings(string.Empty).GetPath(Location.User), name), true);
        }

        [Fact]
        public void LocalKeepsAbsolutePathsAndResolvesRelativeOnesFromTheWorkingDirectory()
        {
            string absolute = Path.Combine(TestSupport.NewFolder(), "abs.txt");
            // Under Local, an absolute path is written exactly where it points.
            SierraFile.WriteAllText(Location.Local, absolute, "abs");
            Assert.Equal("abs", System.IO.File.ReadAllText(absolute));

            SierraFile.WriteAllText(Location.Local, name, "rel");
            Assert.Equal("rel", System.IO.File.ReadAllText(Path.Combine(Environment.CurrentDirectory, name)));
            SierraFile.Delete(Location.Local, name);
        }
    }
}
