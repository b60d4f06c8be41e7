using System.IO;
using System.Threading.Tasks;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;

namespace Ixnetec.SignPro
{
    /// <summary>
    /// The first screen the program shows.
    /// </summary>
    internal enum StartRoute
    {
        EnterpriseApi,
        OpenFile,
        FirstRun,
        Library
    }

    /// <summary>
    /// The parts of the start that need no window: which screen comes first, and the licence the
    /// settings hold.
    /// </summary>
    internal static class AppStartup
    {
        /// <summary>
        /// The first command-line argument is either a PDF file to open or, in enterprise API
        /// mode, the Base64-encoded JSON parameters (Base64 has no dot, so it never looks like a
        /// file name with an extension).
        /// </summary>
        public static StartRoute GetRoute(string argument, bool isFteCompleted)
        {
            if (!string.IsNullOrEmpty(argument))
            {
                return File.Exists(argument) || Path.HasExtension(argument) ? StartRoute.OpenFile : StartRoute.EnterpriseApi;
            }

            return isFteCompleted ? StartRoute.Library : StartRoute.FirstRun;
        }

        /// <summary>
        /// Hands the stored licence code to the licence service, skipping the online activation
        /// when the stored activation token is valid. Without a code, or when the service refuses
        /// it, the stored mode is restored: Evaluation, or else Lite.
        /// </summary>
        public static async Task RestoreLicence(ILicenseService licenseService)
        {
            string licenceCode = Settings.Default.LicenceCode;
            if (!string.IsNullOrEmpty(licenceCode))
            {
                string activationToken = Settings.Default.ActivationToken;
                bool isActivated = !string.IsNullOrEmpty(activationToken) &&
                    ActivationTokenHelper.CheckActivationToken(activationToken) == ActivationTokenHelper.TokenStatus.Valid;

                if (await licenseService.SetLicenceStringAsync(licenceCode, isActivated))
                {
                    return;
                }
            }

            if (Settings.Default.LicenceStatus == LicenceStatus.Evaluation)
            {
                licenseService.ToEvaluationMode();
            }
            else
            {
                licenseService.ToLiteMode();
            }
        }
    }
}
