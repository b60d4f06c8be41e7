/*
 * Checks that LegacyConfigHelper.MigrateFromLocal takes over user settings written by older
 * versions under the isolated local folder. Each test writes one user.config per version folder,
 * calls the migration, then asserts on Settings.Default and on the log lines it returns. The first
 * test also plants a lite.db in the legacy data folder and expects it copied to the data folder
 * and the legacy settings folder removed. The second feeds a value that names no LibrarySortBy
 * member and expects it logged while the values beside it still arrive.
 */
using System.IO;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Properties;
using Xunit;

namespace SignPro.Tests
{
    public class LegacyConfigHelperTests
    {
        /// <summary>
        /// The "local" folder under the isolated root, the one TestEnvironment sets as
        /// XDG_DATA_HOME; the legacy configs are written beneath it.
        /// </summary>
        private readonly string _local;

        public LegacyConfigHelperTests()
        {
            _local = Path.Combine(TestEnvironment.Isolate(), "local");
        }

        [Fact]
        public void TheNewestLegacySettingsAndTheDataFolderAreTakenOver()
        {
            WriteLegacyConfig("1.0.0.0", "C:\\Old");
            WriteLegacyConfig("2.1.0.0", "C:\\Newest");
            // The data folder is taken over only while it doesn't exist; other tests' services make it.
            if (Directory.Exists(Constants.DataFolder))
                Directory.Delete(Constants.DataFolder, true);
            Directory.CreateDirectory(Constants.LegacyDataFolder);
            File.WriteAllText(Path.Combine(Constants.LegacyDataFolder, "lite.db"), "library");

            var log = LegacyConfigHelper.MigrateFromLocal();

            Assert.Equal("C:\\Newest", Settings.Default.DocumentsSaveLocation);
            Assert.Equal(LibrarySortBy.Name, Settings.Default.LibraryTemplatesSortBy);
            Assert.Equal("Jane Doe", Settings.Default.SignatureInfoSettings.SignatoryName);
            Assert.Equal("library", File.ReadAllText(Path.Combine(Constants.DataFolder, "lite.db")));
            // The legacy settings folder, with every version folder beneath it, is expected gone
            // once the migration is done.
            Assert.False(Directory.Exists(Path.Combine(_local, "Sign_Pro_PDF.exe_Url_legacy")));
            Assert.Contains(log, line => line.StartsWith("Migrating Settings from"));
            // The taken-over lite.db is no database for the other tests.
            Directory.Delete(Constants.DataFolder, true);
        }

        [Fact]
        public void AValueThatCannotBeReadIsLoggedAndTheRestIsTakenOver()
        {
            // Sideways is no LibrarySortBy name, so reading that setting fails, while the save
            // location in the same file is still expected to be taken over.
            WriteLegacyConfig("3.0.0.0", "C:\\Kept", sortBy: "Sideways");

            var log = LegacyConfigHelper.MigrateFromLocal();

            Assert.Equal("C:\\Kept", Settings.Default.DocumentsSaveLocation);
            Assert.Contains(log, line => line.Contains("Settings.Default.LibraryTemplatesSortBy"));
        }

        private void WriteLegacyConfig(string version, string saveLocation, string sortBy = "Name")
        {
            // Each version gets its own folder below the legacy folder; CreateDirectory makes the
            // missing parents too and returns an existing folder unchanged.
            string folder = Directory.CreateDirectory(Path.Combine(_local, "Sign_Pro_PDF.exe_Url_legacy", version)).FullName;
            File.WriteAllText(Path.Combine(folder, "user.config"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <userSettings>
    <Ixnetec.SignPro.Properties.Settings>
      <setting name=""DocumentsSaveLocation"" serializeAs=""String"">
        <value>{saveLocation}</value>
      </setting>
      <setting name=""LibraryTemplatesSortBy"" serializeAs=""String"">
        <value>{sortBy}</value>
      </setting>
      <setting name=""SignatureInfoSettings"" serializeAs=""Xml"">
        <value>
          <SignatureInfoSettings xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <SignatoryName>Jane Doe</SignatoryName>
          </SignatureInfoSettings>
        </value>
      </setting>
    </Ixnetec.SignPro.Properties.Settings>
  </userSettings>
</configuration>");
        }
    }
}
