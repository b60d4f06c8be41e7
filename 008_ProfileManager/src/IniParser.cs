using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ProfileManager
{
    /// <summary>
    /// Reads an old (version 5-7) profile export, an INI file with one section per profile. The
    /// sections that have a PublicProfile key are the profiles, with true when that key is "1".
    /// </summary>
    public class IniParser
    {
        public struct SectionPair
        {
            public string Section;
            public string Key;
        }

        public Hashtable keyPairs = new Hashtable();

        public Dictionary<string, bool> profiles = new Dictionary<string, bool>();

        public IniParser(string iniPath)
        {
            string section = null;
            foreach (string rawLine in File.ReadAllLines(iniPath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (section == null || equals < 0)
                {
                    continue;
                }
                SectionPair pair = new SectionPair { Section = section, Key = line.Substring(0, equals).Trim() };
                string value = line.Substring(equals + 1).Trim();
                keyPairs[pair] = value;
                if (pair.Key == "PublicProfile")
                {
                    profiles[section] = value == "1";
                }
            }
        }

        /// <summary>The value of the key in the profile's section; null when there is none.</summary>
        public string GetSetting(KeyValuePair<string, bool> profile, string key)
        {
            return (string)keyPairs[new SectionPair { Section = profile.Key, Key = key }];
        }
    }
}
