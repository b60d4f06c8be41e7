/*
 * Migrates user settings and the data folder from an older per-user install location.
 * MigrateFromLocal runs three steps in order: it finds the newest legacy user.config and copies
 * each matching setting into Settings.Default, then moves the legacy data folder to the new one,
 * then deletes the legacy per-user folders. Progress notes, skipped settings and caught exceptions
 * are collected as strings in one list, which the caller gets back instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Ixnetec.SignPro.Helpers
{
    internal class LegacyConfigHelper
    {
        public static List<string> MigrateFromLocal()
        {
            List<string> retVal = new List<string>();
            try
            {
                LocateAndCopyLegacyConfig(retVal);
                CopyDataFromLocal(retVal);

                //  delete Local at the end to ensure we have a backup if something goes
                //  wrong in the process...
                //
                DeleteLocal();
            }
            catch(Exception e)
            {
                // An exception escaping a step, such as an unreadable legacy user.config, ends the
                // run here. DeleteLocal is then skipped, so the legacy files stay in place.
                retVal.Add(@"Exception migrating settings: " + e.Message);
            }
            return retVal;
        }

        private static string FindLatestConfig()
        {
            // A 64-bit process checks the roaming profile location first and falls back to the
            // local one; any other process checks only the local location.
            if (Environment.Is64BitProcess == true)
            {
                return FindLatestConfig6432();
            }
            return FindLatestLocalConfig();
        }
        private static bool LocateAndCopyLegacyConfig(List<string> issues)
        {
            string latestConfig = FindLatestConfig();
            // Null means no versioned legacy folder holding a user.config was found; nothing is
            // copied and no note is added.
            if (latestConfig == null)
            {
                return false;
            }

            issues.Add(@"Migrating Settings from " + latestConfig);
            XmlDocument doc = new XmlDocument();
            doc.Load(latestConfig);

            //  for every value, read the legacy version and assign to the new version
            //
            foreach (Object o in Ixnetec.SignPro.Properties.Settings.Default.Properties)
            {
                string name = ((SettingsProperty)o).Name;
                // The XPath selects the setting element by the current setting's name, so only
                // settings that still exist in Settings.Default are migrated and legacy-only
                // entries are ignored.
                string xPath = "/configuration/userSettings/Ixnetec.SignPro.Properties.Settings/setting[@name='" + name + "']";
                try
                {
                    XmlNode item = doc.SelectSingleNode(xPath);
                    XmlNode value = item?.SelectSingleNode(@"value");
                    // A setting absent from the legacy file, or one without a value child, keeps
                    // its current value and gets no note.
                    if (value != null)
                    {
                        Type valueType = Ixnetec.SignPro.Properties.Settings.Default.Properties[name].PropertyType;

                        //  Bit of a gamble here.
                        //  It appears that there are two different serializers used -
                        //  one for a type that's one string from a type converter, the other for complex XML.
                        //  there's an attribute in the XML, serializeAs
                        //   - But it might just be enum-specific for all we know...
                        //
                        switch(item.Attributes[@"serializeAs"]?.Value?.ToLower())
                        {
                            // The serializeAs attribute picks the reader: "string" goes through
                            // the type's TypeConverter and "xml" through XmlSerializer. ToLower
                            // makes the match case-insensitive, and a missing attribute falls to
                            // default and is reported.
                            case @"string":
                                Ixnetec.SignPro.Properties.Settings.Default[name] = DeserializeString(value.InnerXml, valueType);
                                break;
                            case @"xml":
                                Ixnetec.SignPro.Properties.Settings.Default[name] = DeserializeXML(value.InnerXml, valueType);
                                break;
                            default:
                                issues.Add(@"Don't know how to deserialize Settings.Default." + name + @" from " + item.Attributes[@"serializeAs"]?.Value);
                                break;
                        }
                    }
                }
                catch(Exception e)
                {
                    // Catching per setting lets one bad entry be reported with its full exception
                    // text while the remaining settings still migrate.
                    issues.Add(String.Format("Exception migrating Settings.Default.{0}: {1}", name, e));
                }
            }

            return true;
        }
        private static void DeleteLocal()
        {
            // This returns the correct exe.config file name.
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            string directory = Path.GetDirectoryName(new FileInfo(configuration.FilePath).Directory.Parent.FullName);
            if (Directory.Exists(directory))
            {
                foreach (string dir in Directory.GetDirectories(directory))
                {
                    Directory.Delete(dir, true);
                }
            }
        }
        private static string FindLatestLocalConfig()
        {
            // This returns the correct exe.config file name.
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            string directory = Path.GetDirectoryName(new FileInfo(configuration.FilePath).Directory.Parent.FullName);

            return FindLatestConfig(directory);
        }
        private static string FindLatestConfig6432()
        {
            string retVal = FindLatestConfigRoaming6432();
            if (retVal == null)
            {
                retVal = FindLatestConfigLocal6432();
            }
            return retVal;
        }
        private static string FindLatestConfigRoaming6432()
        {
            // This returns the correct exe.config file name.
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoaming);
            // PerUserRoaming yields the roaming user.config path, so the same two-level walk gives
            // the roaming base folder.
            string directory = Path.GetDirectoryName(new FileInfo(configuration.FilePath).Directory.Parent.FullName);

            return FindLatestConfig(directory);
        }
        private static string FindLatestConfigLocal6432()
        {
            // This returns the correct exe.config file name.
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            string directory = Path.GetDirectoryName(new FileInfo(configuration.FilePath).Directory.Parent.FullName);

            return FindLatestConfig(directory);
        }

        private static string FindLatestConfig(string localSettings)
        {
            if (Directory.Exists(localSettings))
            {
                // Only subfolders whose names start with the fixed executable URL prefix are
                // searched; their version subfolders are pooled together.
                var allLocalDir = Directory.EnumerateDirectories(localSettings, "Sign_Pro_PDF.exe_Url*");

                //  for each one, find the newest version we have, and note that it's newest per directory
                //

                SortedDictionary<Version, string> latestConfig = new SortedDictionary<Version, string>();
                foreach (var prefixDir in allLocalDir)
                {
                    var dirs = Directory.GetDirectories(prefixDir);
                    foreach (var dir in dirs)
                    {
                        Version d;
                        // Only folder names that parse as a Version count; any other folder is
                        // skipped.
                        if (Version.TryParse(Path.GetFileName(dir), out d) == true)
                        {
                            // When two prefix folders hold the same version, the first one
                            // enumerated is kept.
                            if (latestConfig.ContainsKey(d) == false)
                            {
                                latestConfig.Add(d, dir);
                            }

                        }
                    }

                }
                if (latestConfig.Count > 0)
                {
                    string userConfig = Path.Combine(latestConfig.LastOrDefault().Value, @"user.config");
                    if (File.Exists(userConfig) == false)
                    {
                        return null;
                    }
                    return userConfig;

                }
            }

            return null;

        }


        private static object DeserializeXML(string input, Type type)
        {
            // <?xml version="1.0" encoding="utf-16"?>
            // <ArrayOfAnyType xmlns:xsi = "http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd = "http://www.w3.org/2001/XMLSchema">
            //  <anyType xsi:type = "xsd:string">en-US</anyType>
            // </ArrayOfAnyType>
            XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(type);
            XmlTextReader reader = new System.Xml.XmlTextReader(new StringReader(input));
            // DTDs are rejected and no external resources are resolved while the stored value is
            // read.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.XmlResolver = null;
            object retVal = ser.Deserialize(reader);
            return retVal;
        }
        private static object DeserializeString(string input, Type type)
        {
            TypeConverter c = TypeDescriptor.GetConverter(type);
            // Returns null when the type has no converter from string, and that null is then
            // assigned to the setting.
            if (c.CanConvertFrom(typeof(string)) == true)
            {
                return c.ConvertFrom(input);
            }
            return null;
        }

        private static void CopyDataFromLocal(List<string> issues)
        {
            try
            {
                // An existing new data folder is never overwritten or merged; the move is skipped
                // and only noted.
                if (Directory.Exists(Common.Constants.DataFolder))
                {
                    issues.Add("Data folder '" + Common.Constants.DataFolder + "' already exists");
                    return;
                }
                else
                {
                    if (Directory.Exists(Common.Constants.LegacyDataFolder))
                    {
                        DirectoryInfo i = new DirectoryInfo(Common.Constants.DataFolder);
                        // Directory.Move needs the destination's parent to exist, so the parent is
                        // created first.
                        if (Directory.Exists(i.Parent.FullName) == false)
                        {
                            Directory.CreateDirectory(i.Parent.FullName);
                        }
                        issues.Add("Moving '" + Common.Constants.LegacyDataFolder + "' => '" + Common.Constants.DataFolder + "'");
                        // The folder is moved rather than copied, so after success the legacy
                        // folder no longer exists.
                        Directory.Move(Common.Constants.LegacyDataFolder, Common.Constants.DataFolder);
                    }
                    else
                    {
                        issues.Add("Legacy data folder '" + Common.Constants.LegacyDataFolder + "' not found");
                    }
                }
            }
            catch (Exception e)
            {
                if (issues == null)
                {
                    issues = new List<string>();
                }
                issues.Add(String.Format("Exception moving data folder: {0}", e));
            }

        }
    }
}
