// Stand-in for Ops.UtilOps, the driver's language, licence and activation helpers (can't be had).
// It has no licence reader: no key is found, no licence is a trial, and the activation and
// blacklist checks refuse.
using System;
using System.Windows;

namespace Ops
{
    public enum FileType
    {
        License
    }

    public static class UtilOps
    {
        /// <summary>Loads the program's string resources into the application's resources.</summary>
        public static bool SetLanguage(string oemId, string resourceUri)
        {
            try
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(resourceUri, UriKind.RelativeOrAbsolute) });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsTrial(string oemId)
        {
            return false;
        }

        public static string GetKey(string oemId, string key, FileType fileType)
        {
            return string.Empty;
        }

        public static bool ValidActivationLicense(string oemId)
        {
            return false;
        }

        public static bool ValidBlackListLicense(string oemId)
        {
            return false;
        }
    }
}
