using System;
using System.Threading.Tasks;

namespace Ixnetec.SignPro.Services.Licensing
{
    /// <summary>
    /// The result of checking a counted, activation-limited licence; RegularLicence means the
    /// licence is a subscription and not counted.
    /// </summary>
    public enum CountedLicenceStatus
    {
        /// <summary>
        /// No problems.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Error status.
        /// </summary>
        Error = 1,

        /// <summary>
        /// Maximum number of activation reached.
        /// </summary>
        Full = 2,

        /// <summary>
        /// The machine is already blacklisted.
        /// </summary>
        Blacklisted = 3,

        /// <summary>
        /// Not found in the activations sheet, probably deleted.
        /// </summary>
        MachineNotFound = 4,

        /// <summary>
        /// Licence not found in list.
        /// </summary>
        LicenceNotFound = 5,

        /// <summary>
        /// A regular subscription licence.
        /// </summary>
        RegularLicence = 6,

        // The names the program's licence dialogs use for the codes above.
        SeatError = Error,
        SeatFull = Full,
        SeatBlacklist = Blacklisted,
        SeatInBlacklist = Blacklisted,
        SeatNotFound = MachineNotFound,
        LicenceCodeError = LicenceNotFound,
        FreeLicence = RegularLicence,

        /// <summary>
        /// The machine id is not one the activations accept.
        /// </summary>
        InvalidMachine = 7,

        /// <summary>
        /// The machine has not been activated.
        /// </summary>
        NotActivated = 8,

        /// <summary>
        /// The licence could not be decrypted with the key held.
        /// </summary>
        DecryptKeyMismatch = 9
    }

    /// <summary>
    /// Holds the current licence and its status, switches between Lite and Evaluation modes, and
    /// activates or deactivates licences through an online call.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Gets the licence string.
        /// </summary>
        string LicenceString { get; }

        /// <summary>
        /// Gets the licence status.
        /// </summary>
        LicenceStatus LicenceStatus { get; }

        /// <summary>
        /// Counted licence status.
        /// </summary>
        CountedLicenceStatus CountedLicenceStatus { get; }
        
        /// <summary>
        /// Gets or returns the name of the licence owner, or the registration number for the current machine.
        /// </summary>
        string LicenceName { get; }

        /// <summary>
        /// The licence expiry date. Null if the licence expires never.
        /// </summary>
        DateTime? LicenceExpiry { get; }

        /// <summary>
        /// Sets the licence service to Lite mode (Standard functionality).
        /// </summary>
        void ToLiteMode();

        /// <summary>
        /// Sets the licence service to Evaluation mode (Standard functionality + Watermarks).
        /// </summary>
        void ToEvaluationMode();

        /// <summary>
        /// Given a well-formed licence string, provides the validation result of it.
        /// </summary>
        /// <param name="skipActivationCheck">If true, skip the online verification/heartbeat API call.</param>
        Task<bool> SetLicenceStringAsync(string licence, bool skipActivationCheck = false);

        /// <summary>
        /// Sends an API call to ixnetec services to deactivate the licence.
        /// </summary>
        Task<bool> DeactivateLicence(string licence, string machineId, ILogger logger);
    }

    /// <summary>
    /// The possible license types supported.
    /// </summary>
    public enum LicenceStatus
    {
        /// <summary>
        /// An invalid type.
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// An unlicensed version of the SignPro.Core library.
        /// </summary>
        Evaluation = 1,

        /// <summary>
        /// A licensed version.
        /// </summary>
        Lite = 2,

        /// <summary>
        /// A licensed full Pro version. Currently does not do anything special, but it might in the future.
        /// </summary>
        Full = 3,

        /// <summary>
        /// Alternative licence type used to unlock 'advanced API' where appropriate.
        /// </summary>
        FullAPI = 4,

        /// <summary>
        /// Alternative licence type used to unlock 'advanced API' where appropriate.
        /// </summary>
        LiteAPI = 5,

        /// <summary>
        /// No licence: the name the program's licence pages use for Invalid.
        /// </summary>
        Unlicensed = Invalid,

        // The states the program's licence pages name beside those above.
        Standard = 6,
        Counting = 7,
        NonCounting = 8,
        Enterprise = 9,
        Enterprise_Trial = 10,
        Enterprise_Trial_Expired = 11,
        Error = 12,
        Inactive = 13,
        Deactivated = 14,
        Expired = 15
    }
}
