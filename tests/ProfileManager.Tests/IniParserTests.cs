/*
 * Tests IniParser by writing lines to a temporary .nve file and parsing that file. Sections that
 * contain a PublicProfile key become entries of profiles, in file order, and map to true for 1 and
 * false for 0. GetSetting reads a key from the section of a given profile pair. Each test instance
 * gets its own file name, and Dispose deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProfileManager;
using Xunit;

namespace ProfileManager.Tests
{
    /// <summary>
    /// The reader of old (.nve) exports, as ImportProfilesWindow and MainWindow.ReadProfiles use it.
    /// </summary>
    public class IniParserTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "ProfileManager.Tests." + Guid.NewGuid().ToString("N") + ".nve");

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Overwrites the file with the given lines and builds a parser from its path.
        /// </summary>
        private IniParser Parse(params string[] lines)
        {
            File.WriteAllLines(file, lines);
            return new IniParser(file);
        }

        [Fact]
        public void ReadsTheProfilesOfAnOldExport()
        {
            IniParser parser = Parse(
                "[Office]", "PublicProfile=1", "Page Width=210000",
                "[Mine]", "PublicProfile=0", "Page Width=215900");

            Assert.Equal(new[] { "Office", "Mine" }, parser.profiles.Keys);
            Assert.True(parser.profiles["Office"]);
            Assert.False(parser.profiles["Mine"]);
            // Last() is the Mine pair; GetSetting takes the whole pair and returns the raw string
            // value.
            Assert.Equal("215900", parser.GetSetting(parser.profiles.Last(), "Page Width"));
        }

        [Fact]
        public void AMissingKeyGivesNull()
        {
            IniParser parser = Parse("[Office]", "PublicProfile=1", "Email Change To Extension=");

            // A missing key gives null, while a key with nothing after its = gives an empty
            // string, so the two cases stay distinguishable.
            Assert.Null(parser.GetSetting(parser.profiles.First(), "Email Change Zip Extension"));
            Assert.Equal(string.Empty, parser.GetSetting(parser.profiles.First(), "Email Change To Extension"));
        }

        [Fact]
        public void AValueKeepsEveryEqualsSignAfterTheFirst()
        {
            // The spaces around the first = are trimmed, and every = after it stays in the value.
            IniParser parser = Parse("[Office]", "PublicProfile=1", "Signature Cert Subject = CN=Sample Signer, OU=Unit");

            Assert.Equal("CN=Sample Signer, OU=Unit", parser.GetSetting(parser.profiles.First(), "Signature Cert Subject"));
        }

        [Fact]
        public void OnlySectionsWithAPublicProfileKeyAreProfiles()
        {
            IniParser parser = Parse(
                "Version=7", "; exported profiles", "",
                "[General]", "Count=1",
                "[Office]", "PublicProfile=1");

            Assert.Equal(new[] { "Office" }, parser.profiles.Keys);
            // Neither lines before the first section nor sections without PublicProfile count as
            // profiles; asking for Version through a pair with an empty name still gives null.
            Assert.Null(parser.GetSetting(new KeyValuePair<string, bool>(string.Empty, false), "Version"));
        }
    }
}
