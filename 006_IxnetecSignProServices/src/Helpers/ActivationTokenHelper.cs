/*
 * Builds and checks licence activation tokens of the form body.hash, where the hash is the
 * uppercase hex SHA-512 of the body's UTF-8 bytes. GenerateLicenceActivationToken produces format
 * 3 bodies: "#3;", the current Unix time in seconds, ';' and the machine ID from
 * MachineIdHelper.GetMachineId. CheckActivationToken splits off the hash and verifies it. It then
 * reads the format number from the body and hands the body to the matching checker, which rejects
 * timestamps not in the past and asks MachineIdHelper.HasMatchingId whether the embedded ID
 * belongs to this machine. Formats 1 and 2 are still accepted but report Obsolete, and any
 * exception along the way becomes Invalid.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Ixnetec.SignPro.Services.Helpers
{
    public static class ActivationTokenHelper
    {
        /// <summary>
        /// Written into every v3 body as the number after '#'. GetFormatVersion reads it back, and
        /// CheckActivationToken has checkers only for 1, 2 and 3; any other number gives Invalid.
        /// </summary>
        private const int TokenFormatVersion = 3;
        /// <summary>
        /// Splits the body from its hash. CheckActivationToken needs exactly two parts, so neither
        /// the body nor the hash may contain '.'.
        /// </summary>
        private static readonly char HashSeparator = '.';

        /// <summary>
        /// Each format has its own field separator so GetFormatVersion can tell v1 and v2 bodies
        /// apart by which character they contain; v3 bodies are recognised by their leading '#'
        /// instead.
        /// </summary>
        private static readonly char v1TokenSeparator = ',';
        private static readonly char v2TokenSeparator = '!';
        private static readonly char v3TokenSeparator = ';';

        /// <summary>
        /// Valid and OK share a value, as do NotValid, MachineIdMismatch and Invalid, so a result
        /// compares equal to any of its names.
        /// </summary>
        public enum TokenStatus
        {
            OK,
            Obsolete,
            Invalid,
            // The names the program's licence pages use: a token that does not check out,
            // including one made on another machine, is Invalid.
            Valid = OK,
            NotValid = Invalid,
            MachineIdMismatch = Invalid,
            InvalidMachine
        }

        /// <summary>
        /// Reports whether a GET to the configured licensing server URL completes within 10
        /// seconds. Any exception, including a timeout or an unreachable host, gives false. The
        /// HTTP status code is not examined, so an error response still counts as connected.
        /// </summary>
        public static bool CheckConnection()
        {
            bool connected = true;

            try
            {
                using (var client = new HttpClient())
                {
                    // Set a reasonable timeout for the request
                    client.Timeout = TimeSpan.FromSeconds(10);
                    var response = client.GetAsync(Properties.Settings.Default.LicensingServerUrl).Result;
                }
            }
            catch
            {
                connected = false;
            }

            return connected;
        }

        public static string GenerateLicenceActivationToken()
        {
            return GenerateLicenceActivationToken_v3();
        }

        /// <summary>
        /// For text starting with '#', returns the integer between '#' and the first ';', or 0 if
        /// that is not an integer; "#3;123;ABC" gives 3. Otherwise it returns 2 if '!' appears
        /// after position 0, else 1 if ',' does, else 0, so a body containing both characters
        /// counts as 2. Null or empty input gives 0.
        /// </summary>
        public static int GetFormatVersion(string activationToken)
        {
            if (!string.IsNullOrEmpty(activationToken))
            {
                if (activationToken.StartsWith("#"))
                {
                    // v3 or later
                    var fields = activationToken.Split(v3TokenSeparator);
                    if (fields.Length > 0)
                    {
                        if (int.TryParse(fields[0].Substring(1), out int version))
                        {
                            return version;
                        }
                    }
                }
                else
                {
                    // v2 or earlier
                    if (activationToken.IndexOf(v2TokenSeparator) > 0)
                    {
                        // v2
                        return 2;
                    }
                    else if (activationToken.IndexOf(v1TokenSeparator) > 0)
                    {
                        // v1
                        return 1;
                    }
                    else
                    {
                        // Format unknown
                        return 0;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns Invalid for null or empty input, for anything that does not split into exactly
        /// one body and one hash, for a hash mismatch, for an unknown format number, and for any
        /// exception raised by the checks, such as a timestamp outside DateTimeOffset's range or a
        /// v1 ID that is not Base64.
        /// </summary>
        public static TokenStatus CheckActivationToken(string activationToken)
        {
            if (!string.IsNullOrEmpty(activationToken))
            {
                try
                {
                    var fields = activationToken.Split(HashSeparator);
                    if (fields.Length != 2)
                        return TokenStatus.Invalid;

                    string token = fields[0];
                    string hash = fields[1];

                    // The hash is checked before the body is parsed, so a body changed after
                    // generation fails here even if it is well formed.
                    if (!HashCheck(token, hash))
                        return TokenStatus.Invalid;

                    switch (GetFormatVersion(token))
                    {
                        case 1:
                            return CheckTokenV1(token);  
                        case 2:
                            return CheckTokenV2(token);
                        case 3:
                            return CheckTokenV3(token);
                        default:
                            break;

                    }
                }
                catch (Exception)
                {

                }
            }

            return TokenStatus.Invalid;
        }

        /// <summary>
        /// Returns the machine ID embedded in a token, or an empty string for null, empty,
        /// unrecognised or malformed input. The hash is not verified. The version is read from the
        /// whole token, while the ID comes from the body before the first '.'.
        /// </summary>
        public static string GetMachineIdFromActivationToken(string activationToken)
        {
            if (!string.IsNullOrEmpty(activationToken))
            {
                try
                {
                    string token = activationToken.Split(HashSeparator)[0];
                    switch (GetFormatVersion(activationToken))
                    {
                        case 1: 
                            return GetMachineIdFromTokenV1(token);
                        case 2:
                            return GetMachineIdFromTokenV2(token);
                        case 3:
                            return GetMachineIdFromTokenV3(token);
                    }
                }
                catch (Exception)
                { }
            }

            return string.Empty;
        }

        /// <summary>
        /// The v1 and v2 generators write the timestamp, the separator (',' for v1, '!' for v2) and
        /// the ID from the matching MachineIdHelper method, then '.' and the hash.
        /// </summary>
        internal static string GenerateLicenceActivationToken_v1()
        {
            var token = string.Format("{0}{1}{2}", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), v1TokenSeparator, MachineIdHelper.GetMachineId_v1());
            var hash = GetHashString(token);
            return string.Format("{0}{1}{2}", token, HashSeparator, hash);
        }

        internal static string GenerateLicenceActivationToken_v2()
        {
            var token = string.Format("{0}{1}{2}", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), v2TokenSeparator, MachineIdHelper.GetMachineId_v2());
            var hash = GetHashString(token);
            return string.Format("{0}{1}{2}", token, HashSeparator, hash);
        }

        /// <summary>
        /// With machine ID M and Unix time T the body is "#3;T;M", and the token is that body, '.',
        /// and the hash of the body.
        /// </summary>
        internal static string GenerateLicenceActivationToken_v3()
        {
            var token = string.Format("#{0}{1}{2}{3}{4}", TokenFormatVersion, v3TokenSeparator, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), v3TokenSeparator, MachineIdHelper.GetMachineId());
            var hash = GetHashString(token);
            return string.Format("{0}{1}{2}", token, HashSeparator, hash);
        }

        /// <summary>
        /// A v1 body needs exactly two ','-separated parts, a past timestamp and an ID whose
        /// decoded tail matches this machine's drive serial. A match reports Obsolete, not OK.
        /// </summary>
        private static TokenStatus CheckTokenV1(string token)
        {
            var fields = token.Split(v1TokenSeparator);
            if (fields.Length != 2)
                return TokenStatus.Invalid;

            string timeStampString = fields[0];
            string machineId = fields[1];

            if (!IsTimeStampReasonable(timeStampString))
                return TokenStatus.Invalid;

            if (MachineIdHelper.HasMatchingId(machineId, 1))
                return TokenStatus.Obsolete;
            else
                return TokenStatus.Invalid;
        }

        /// <summary>
        /// Same rules as v1 with '!' as the separator, but the ID must equal the system drive
        /// serial number exactly. A match still reports Obsolete.
        /// </summary>
        private static TokenStatus CheckTokenV2(string token)
        {
            var fields = token.Split(v2TokenSeparator);
            if (fields.Length != 2)
                return TokenStatus.Invalid;

            string timeStampString = fields[0];
            string machineId = fields[1];

            if (!IsTimeStampReasonable(timeStampString))
                return TokenStatus.Invalid;

            if (!MachineIdHelper.HasMatchingId(machineId, 2))
                return TokenStatus.Invalid;

                return TokenStatus.Obsolete;
        }

        /// <summary>
        /// The v3 body has three parts: the "#3" tag, the timestamp and the machine ID. An ID
        /// containing ';' adds parts and makes the token Invalid. Only this format yields OK.
        /// </summary>
        private static TokenStatus CheckTokenV3(string token)
        {
            var fields = token.Split(v3TokenSeparator);
            if (fields.Length != 3)
                return TokenStatus.Invalid;

            string timeStampString = fields[1];
            string machineId = fields[2];

            if (!IsTimeStampReasonable(timeStampString))
                return TokenStatus.Invalid;

            if (!MachineIdHelper.HasMatchingId(machineId, 3))
                return TokenStatus.Invalid;

            return TokenStatus.OK;
        }

        private static string GetMachineIdFromTokenV1(string token)
        {
            var fields = token.Split(v1TokenSeparator);

            if (fields.Length == 2)
            {
                string machineId = fields[1];
                return machineId;
            }

            return string.Empty;
        }

        private static string GetMachineIdFromTokenV2(string token)
        {
            var fields = token.Split(v2TokenSeparator);

            if (fields.Length == 2)
            {
                string machineId = fields[1];
                return machineId;
            }

            return string.Empty;
        }

        private static string GetMachineIdFromTokenV3(string token)
        {
            var fields = token.Split(v3TokenSeparator);

            if (fields.Length == 3)
            {
                string machineId = fields[2];
                return machineId;
            }

            return string.Empty;
        }

        /// <summary>
        /// True only for an integer Unix time in seconds strictly earlier than now, and unparsable
        /// text gives false. A number outside DateTimeOffset's range throws, and
        /// CheckActivationToken turns that into Invalid.
        /// </summary>
        private static bool IsTimeStampReasonable(string timeStampString)
        {
            return (long.TryParse(timeStampString, out long timeStamp)
                        && DateTimeOffset.FromUnixTimeSeconds(timeStamp) < DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// Recomputes the body's hash and compares it with the supplied hex case-insensitively, so
        /// lowercase hex still matches.
        /// </summary>
        private static bool HashCheck(string token, string hash)
        {
            return GetHashString(token).Equals(hash, StringComparison.InvariantCultureIgnoreCase);
        }

        private static byte[] GetHash(string inputString)
        {
            using (HashAlgorithm algorithm = SHA512.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        /// <summary>
        /// Each hash byte becomes two uppercase hex digits (0x0A gives "0A"), so SHA-512's 64 bytes
        /// give 128 characters.
        /// </summary>
        private static string GetHashString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }
    }
}
