using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.IdentityModel.Tokens;

namespace Ixnetec.SignPro.Services.Helpers
{
    /// <summary>
    /// System information
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Values follow the native WTS_INFO_CLASS order, so WTSClientProtocolType must stay at 16;
        /// reordering or inserting members changes what gets queried.
        /// </summary>
        private enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        /// <summary>
        /// Passed with a null server handle, this selects the session the calling process runs in.
        /// </summary>
        private const int WTS_CURRENT_SESSION = -1;

        /// <summary>
        /// Any memory returned through ppBuffer is owned by the API and has to be released with
        /// WTSFreeMemory.
        /// </summary>
        [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation")]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("Wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
        private static extern void WTSFreeMemory(IntPtr pointer);

        [DllImport("Kernel32.dll", EntryPoint = "WTSGetActiveConsoleSessionId")]
        private static extern int WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Gets a boolean value indicating if the machine is domain joined
        /// </summary>
        /// <remarks>https://bytes.com/topic/net/answers/653246-how-tell-if-machine-joined-domain</remarks>
        public virtual bool IsDomainJoined
        {
            get
            {
                // Note: This is not safe if you are not yet logged in and using
                // the Welcome screen. In that case, you would want to use	the
                // NetGetJoinInformation API and look for the nameBuffer 
                // returned. 

                try
                {
                    // A local logon reports the machine name as its domain, so any other domain
                    // name is read as domain joined.
                    return
                        !string.Equals(
                            Environment.UserDomainName,
                            Environment.MachineName, StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                    // Any failure reading the environment is reported as not joined.
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a boolean value indicating of the device is running within a Citrix Xendesktop session
        /// </summary>
        public virtual bool IsRunningInCitrixOrRDP
        {
            get
            {
                try
                {
                    // The protocol type is a 16-bit value: 0 means the console session, any
                    // non-zero value means a remote protocol such as ICA or RDP.
                    if (WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSClientProtocolType, out var lpBuffer, out _))
                    {
                        var sessionData = Marshal.ReadInt16(lpBuffer);
                        // The buffer is freed only when the query succeeded; the value is read
                        // into a local first so nothing touches the buffer after it is released.
                        WTSFreeMemory(lpBuffer);
                        return 0 != sessionData;
                    }
                }
                catch { /* ignored */ }

                // A failed query or an exception from the native call is treated as a local
                // session.
                return false;
            }
        }

        /// <summary>
        /// Gets the hard disk drive Serial Numver
        /// </summary>
        /// <returns>Hard disk drive Serial Numver</returns>
        public virtual string HddSerial
        {
            get
            {
                var serial = string.Empty;

                // Only the first medium that reports a serial is used, so the result depends on
                // WMI enumeration order; with no serial anywhere it stays empty.
                var mangmnt = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");

                foreach (ManagementObject wmi_HD in mangmnt.Get())
                {
                    if (wmi_HD["SerialNumber"] is object)
                    {
                        // Trimmed because the reported serial can carry surrounding spaces, which
                        // would otherwise change the licensing identifier.
                        serial = wmi_HD["SerialNumber"].ToString().Trim();
                        break;
                    }
                }

                return serial;
            }
        }

        /// <summary>
        /// Gets the system drive Serial Numver
        /// </summary>
        /// <returns>System drive Serial Numver</returns>
        public virtual string SystemDriveSerialNumber
        {
            get
            {
                // Keeps the drive letter and colon, for example "C:" from "C:\Windows", which is
                // the form Win32_LogicalDisk.DeviceID expects.
                var systemRoot =
                    Environment.GetEnvironmentVariable("SystemRoot").Substring(0, 2);

                var driveLetter = new ManagementObject($"Win32_LogicalDisk.DeviceID=\"{systemRoot}\"");
                // Unlike the other identifiers, WMI failures and a missing serial are not caught
                // here and reach the caller.
                driveLetter.Get();

                var sysSerialNumber = driveLetter["VolumeSerialNumber"];

                return sysSerialNumber.ToString();
            }
        }

        /// <summary>
        /// Gets the bios flash UUID as per https://topic.alibabacloud.com/a/how-to-get-bios-uuid-in-windows_8_8_10162278.html
        /// </summary>
        /// <returns>Bios UUID</returns>
        public virtual string BiosUuid
        {
            get
            {
                try
                {
                    var mos = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
                    foreach (var managementBaseObject in mos.Get())
                    {
                        var moc = (ManagementObject)managementBaseObject;
                        // A null UUID property throws here; the exception is swallowed and the
                        // empty result returned.
                        var uuidFromWmiMethod = moc["UUID"].ToString();

                        // All-zero and all-F UUIDs are skipped so machines sharing such a
                        // placeholder do not collide on one identifier.
                        if (!uuidFromWmiMethod.IsNullOrEmpty() && !IsBogusUuid(uuidFromWmiMethod))
                        {
                            return uuidFromWmiMethod;
                        }
                    }
                }
                catch
                {
                    // ignored
                }

                // Empty means no usable UUID was found or WMI failed.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets Machine unique SID
        /// </summary>
        /// <remarks>https://wiki.archlinux.org/index.php/Generating_unique_machine_IDs
        /// </remarks>
        /// <returns>Machine unique SID</returns>
        public virtual string MachineSid
        {
            get
            {
                try
                {
                    // The account is looked up by its fixed name, so if it has been renamed the
                    // translation fails and the empty result is returned.
                    var ntAccount = new NTAccount($@"{Environment.MachineName}\Administrator");
                    var identifier = (SecurityIdentifier)ntAccount.Translate(typeof(SecurityIdentifier));

                    // The final RID is dropped, leaving only the machine part of the SID shared by
                    // all local accounts.
                    return TruncateSid(identifier.Value);
                }
                catch
                {
                    // ignored
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets machine MAC address
        /// </summary>
        /// <returns>MAC address of the first network interface that is up.</returns>
        public virtual string MacAddress
        {
            get
            {
                var macAddresses = string.Empty;

                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only the first interface that is up counts, so the value can change as
                    // adapters come and go or enumeration order changes.
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        // PhysicalAddress.ToString gives uppercase hex with no separators, for
                        // example "00155D012345".
                        macAddresses += nic.GetPhysicalAddress().ToString();
                        break;
                    }
                }

                return macAddresses;
            }
        }

        /// <summary>
        /// Gets machine general application data directory which is common to all machine users
        /// </summary>
        /// <returns>Location of the application data directory common to all users.</returns>
        public virtual string CommonApplicationData => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// Checks if the UUID is bogus or invalid
        /// </summary>
        /// <param name="uuid">UUID</param>
        /// <returns>Boolean</returns>
        private static bool IsBogusUuid(string uuid)
        {
            // This is common on VMs

            return uuid == "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF" || uuid == "00000000-0000-0000-0000-000000000000";
        }

        /// <summary>
        /// Truncate the machine SID to remove the last block (This section is random and can change for example if the machine is statically assigned to a DHCP reservation, in which case it will be identified as being a new machine by the licensing server)
        /// </summary>
        /// <param name="sid">User SID</param>
        /// <returns>Truncated SID</returns>
        private static string TruncateSid(string sid)
        {
            // Guards against whitespace input so the split below always has at least one element
            // to drop.
            if (string.IsNullOrWhiteSpace(sid))
            {
                return string.Empty;
            }

            var items = sid.Split('-');

            // For example "S-1-5-21-111-222-333-500" becomes "S-1-5-21-111-222-333"; a string with
            // no dash yields an empty result.
            return string.Join("-", items.Take(items.Length - 1));
        }
    }
}
