/*
 * Computes the machine identifiers that activation tokens embed and compares a token's ID with
 * this machine, all from one shared SystemInfo instance that SetSystemInfo can replace. Format 1
 * IDs are Base64 of the URL-encoded MAC address plus drive serial, format 2 is the system drive
 * serial, and format 3, the current one, comes from GetMachineId_v3. As a last resort
 * GetMachineId_v3 uses a random GUID kept in a file protected with machine-scope DPAPI and reused
 * on later calls.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;

namespace Ixnetec.SignPro.Services.Helpers
{
    public static class MachineIdHelper
    {
        private static SystemInfo _systemInfo = new SystemInfo();

        public static string GetMachineId()
        {
            return GetMachineId_v3();
        }

        /// <summary>
        /// Format 1 compares only the drive-serial tail of the ID, 2 compares the ID with the
        /// system drive serial, and 3 recomputes the current ID. Comparisons are exact and
        /// case-sensitive. Any other format number throws ArgumentOutOfRangeException.
        /// </summary>
        public static bool HasMatchingId(string machineId, int formatVersion)
        {
            switch (formatVersion)
            {
                case 1:
                    return HasMatchingHDDSerial(machineId);
                case 2:
                    return machineId == _systemInfo.SystemDriveSerialNumber;
                case 3:
                    return machineId == GetMachineId_v3();
                default:
                    throw new ArgumentOutOfRangeException("formatVersion", "Invalid format version");
            }
        }

        /// <summary>
        /// When IsRunningInCitrixOrRDP is false, the result is the BIOS UUID followed by the system
        /// drive serial, leaving out whichever part is blank. When it is true, the method tries the
        /// machine SID if domain-joined, then the BIOS UUID alone, then the stored GUID. The same
        /// machine can therefore give different IDs inside and outside such a session.
        /// </summary>
        internal static string GetMachineId_v3()
        {
            if (!_systemInfo.IsRunningInCitrixOrRDP)
            {
                var hddSerial = _systemInfo.SystemDriveSerialNumber;
                var uuid = _systemInfo.BiosUuid;
                var builder = new StringBuilder();

                if (!string.IsNullOrWhiteSpace(uuid))
                    builder.Append(uuid);
                if (!string.IsNullOrWhiteSpace(hddSerial))
                    builder.Append(hddSerial);

                if (builder.Length >= 0)
                    return builder.ToString();
            }

            if (_systemInfo.IsDomainJoined)
            {
                var machineSid = _systemInfo.MachineSid;
                if (!string.IsNullOrWhiteSpace(machineSid))
                    return machineSid;
            }

            var biosUuid = _systemInfo.BiosUuid;
            if (!string.IsNullOrWhiteSpace(biosUuid))
                return biosUuid;

            return GetOrCreateStoredFallbackId();
        }

        internal static string GetMachineId_v2()
        {
            return _systemInfo.SystemDriveSerialNumber;
        }

        internal static string GetMachineId_v1()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(_systemInfo.MacAddress + _systemInfo.HddSerial) ?? string.Empty));
        }

        /// <summary>
        /// Replaces the SystemInfo that every method here reads, so IDs computed and compared
        /// afterwards use the new instance.
        /// </summary>
        internal static void SetSystemInfo(SystemInfo systemInfo)
        {
            _systemInfo = systemInfo;
        }

        /// <summary>
        /// A v1 ID decodes to the UTF-8 bytes of the URL-encoded MAC address plus drive serial. Its
        /// last N bytes, where N is the length of the URL-encoded current drive serial, are
        /// compared with that encoding, and the MAC part is ignored. Invalid Base64, or a decoded
        /// ID shorter than N, throws.
        /// </summary>
        private static bool HasMatchingHDDSerial(string machineIdOld)
        {
            byte[] encryptedData = Convert.FromBase64String(machineIdOld);
            byte[] drive = Encoding.UTF8.GetBytes(WebUtility.UrlEncode(_systemInfo.HddSerial));
            var encryptedDrive = new ArraySegment<byte>(encryptedData, encryptedData.Length - drive.Length, drive.Length);
            return encryptedDrive.SequenceEqual(drive);
        }

        /// <summary>
        /// If machine.id exists under CommonApplicationData, its DPAPI-protected contents are
        /// decrypted and returned. Otherwise a new GUID is written there protected and returned.
        /// Any I/O or DPAPI failure gives an empty string instead of an exception.
        /// </summary>
        private static string GetOrCreateStoredFallbackId()
        {
            try
            {
                var idFilePath = Path.Combine(_systemInfo.CommonApplicationData, "Ixnetec.SignPro", "machine.id");

                if (File.Exists(idFilePath))
                {
                    byte[] storedId = ProtectedData.Unprotect(File.ReadAllBytes(idFilePath), null, DataProtectionScope.LocalMachine);
                    return Encoding.UTF8.GetString(storedId);
                }

                var fallbackId = Guid.NewGuid().ToString();
                byte[] protectedId = ProtectedData.Protect(Encoding.UTF8.GetBytes(fallbackId), null, DataProtectionScope.LocalMachine);
                Directory.CreateDirectory(Path.GetDirectoryName(idFilePath));
                File.WriteAllBytes(idFilePath, protectedId);
                return fallbackId;
            }
            catch
            {
            }

            return string.Empty;
        }
    }
}
