/*
 * Reads one value from a key under HKEY_LOCAL_MACHINE through the 32-bit registry view, returning
 * null when the key or the value is missing.
 */
using Microsoft.Win32;

namespace Ixnetec.SignPro.Helpers
{
    internal static class RegHelper
    {
        public static object GetValue32(string keyName, string valueName)
        {
            using (RegistryKey localMachineX32 =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey rk = localMachineX32?.OpenSubKey(keyName, writable: false))
                {
                    return rk?.GetValue(valueName);
                }
            }
        }
    }
}
