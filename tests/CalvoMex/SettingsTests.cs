/*
 * Round-trips settings through Settings files in a fresh folder per test. Typed values and an int
 * list are written by one instance and reread by a second one. Unreadable or missing entries fall
 * back to the caller's default, which is then written to the file. A first run creates a missing
 * folder and writes the parent window entry ahead of the other values.
 */
using System.Collections.Generic;
using System.IO;
using CalvoMex.Data;
using Xunit;

namespace Audit.Tests.CalvoMex
{
    [Collection("CalvoMex")]
    public class SettingsTests
    {
        private readonly string folder;

        public SettingsTests(CalvoMexFolder calvoMexFolder)
        {
            // xUnit builds a new class instance for each test, so every test gets its own folder
            // and cannot see another test's .data files; the base path comes from the CalvoMex
            // collection fixture.
            folder = Path.Combine(calvoMexFolder.Path, "settings-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        [Fact]
        public void TypedValuesAndListsAreWrittenAndReadBack()
        {
            var settings = new Settings(new List<string> { folder }, "Audit");
            settings.SetSetting("Count", 42);
            settings.SetSetting("Enabled", true);
            settings.SetSetting("Name", "Door A");
            settings.SetSettingList("Ids", new List<int> { 3, 1, 2 });

            var reread = new Settings(new List<string> { folder }, "Audit");

            // Values are stored as Name=value lines in a file named after the second constructor
            // argument plus .data.
            Assert.Contains("Count=42", File.ReadAllLines(Path.Combine(folder, "Audit.data")));
            Assert.Equal(42, reread.GetSetting("Count", 0));
            Assert.True(reread.GetSetting("Enabled", false));
            Assert.Equal("Door A", reread.GetSetting("Name", ""));
            Assert.Equal(new List<int> { 3, 1, 2 }, reread.GetSettingList("Ids", new List<int>()));
        }

        [Fact]
        public void MissingOrUnreadableValuesGiveTheDefaultWhichIsThenStored()
        {
            // A value that cannot be parsed and a line with no separator are both expected to be
            // tolerated when the file is loaded.
            File.WriteAllLines(Path.Combine(folder, "Bad.data"), new[] { "Count=many", "no separator" });
            var settings = new Settings(new List<string> { folder }, "Bad");

            Assert.Equal(7, settings.GetSetting("Count", 7));
            Assert.Equal(2.5, settings.GetSetting("Factor", 2.5));
            // A fresh instance asked with a different default still returns 2.5, which shows the
            // earlier default was written to the file.
            Assert.Equal(2.5, new Settings(new List<string> { folder }, "Bad").GetSetting("Factor", 0.0));
            Assert.Null(settings.GetSetting<string>("Label", null));
        }

        [Fact]
        public void AFirstRunInAMissingFolderCreatesItAndKeepsTheParentEntry()
        {
            var subFolder = Path.Combine(folder, "new");
            var settings = new Settings(new List<string> { subFolder }, "First", "Main");
            settings.SetSetting("Count", 1);

            // The third constructor argument is written as ParentWindow on the first line, before
            // Count.
            Assert.Equal(new[] { "ParentWindow=Main", "Count=1" }, File.ReadAllLines(Path.Combine(subFolder, "First.data")));
        }
    }
}
