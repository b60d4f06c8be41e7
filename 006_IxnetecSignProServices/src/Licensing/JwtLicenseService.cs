using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using OAuth;
using Newtonsoft.Json;

using Ixnetec.Licensing;

using Ixnetec.SignPro.Services.Helpers;

namespace Ixnetec.SignPro.Services.Licensing
{
    internal static class CountedLicenceHelper
    {
        private static string ActivateMachineURL => Properties.Settings.Default.SeatsServerUrl + "api/seats/v1/activate";
        private static string DeactivateMachineURL => Properties.Settings.Default.SeatsServerUrl + "api/seats/v1/deactivate";

        private class CountedLicenceResponse
        {
            public string message { get; set; }
            public int code { get; set; }
        }

        /// <summary>
        /// Treats any response within 10 seconds, including an error status, as connected; only
        /// exceptions count as offline. The call blocks on .Result.
        /// </summary>
        internal static bool CheckConnection()
        {
            bool connected = true;
            try
            {
                using(var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    var x = httpClient.GetAsync(Properties.Settings.Default.SeatsServerUrl).Result;
                }
            }
            catch(Exception)
            {
                connected = false;
            }
            return connected;
        }
        
        internal static async Task<CountedLicenceStatus> ActivateMachine(string licUid)
        {
            if (CheckConnection())
            {
                // The machine id is built into the URL here, not passed in by the caller.
                string url = ActivateMachineURL + "?lic_uid=" + licUid + "&machine_id=" + MachineIdHelper.GetMachineId();
                OAuthRequest oAuthRequest = OAuthRequest.ForRequestToken("<OAUTH_CONSUMER_KEY>", "<OAUTH_CONSUMER_SECRET>");
                oAuthRequest.RequestUrl = url;
                oAuthRequest.Method = "PUT";
                oAuthRequest.SignatureMethod = OAuthSignatureMethod.HmacSha1;
                using(var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", oAuthRequest.GetAuthorizationHeader());
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    // Blocks on .Result inside an async method; a timeout or network error here is
                    // thrown to the caller.
                    var response = httpClient.PutAsync(url, new StringContent("")).Result;
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    var cResponse = (CountedLicenceResponse)JsonConvert.DeserializeObject(jsonResponse, typeof(CountedLicenceResponse));
                    // The server's numeric code is cast straight to CountedLicenceStatus, so the
                    // server and the enum must use the same numbers.
                    return (CountedLicenceStatus)cResponse.code;

                }
            }
            // An unreachable server is reported as Error without a request being sent.
            return CountedLicenceStatus.Error;
        }

        internal static async Task<CountedLicenceStatus> DeactivateMachine(string licUid, string machineId)
        {
            if (CheckConnection())
            {
                // Unlike activation, this method URL-encodes the machine id, because it comes from
                // the caller.
                var url = DeactivateMachineURL + "?lic_uid=" + licUid + "&machine_id=" + WebUtility.UrlEncode(machineId);
                OAuthRequest oAuthRequest = OAuthRequest.ForRequestToken("<OAUTH_CONSUMER_KEY>", "<OAUTH_CONSUMER_SECRET>");
                oAuthRequest.RequestUrl = url;
                oAuthRequest.Method = "PUT";
                oAuthRequest.SignatureMethod = OAuthSignatureMethod.HmacSha1;
                using(var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", oAuthRequest.GetAuthorizationHeader());
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    var response = httpClient.PutAsync(url, new StringContent("")).Result;
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    var cResponse = (CountedLicenceResponse)JsonConvert.DeserializeObject(jsonResponse, typeof(CountedLicenceResponse));
                    return (CountedLicenceStatus)cResponse.code;
                }
            }
            return CountedLicenceStatus.Error;
        }
    }

    /// Licensing mechanism using JWT. This is the component interfaces with the LicenseValidator and retrieves the current statuses.
    public sealed class JwtLicenseService : ILicenseService
    {
        // Signed JWT Tokens
        private readonly string LiteModeLicence = "<LITE_MODE_LICENCE_JWT>";
        private readonly string EvalModeLicence = "<EVALUATION_MODE_LICENCE_JWT>";

        private readonly string SignProLicenceFeature = "SIGNPRO_ACCESS";
        private readonly string SignProV4EncryptionLicenceFeature = "SIG_SDK_ENCRYPTION";
        private readonly string SignProV4IsoLicenceFeature = "SIG_SDK_ISO";
        private readonly string SignProAPILicenceFeature = "SIGNPRO_API_ACCESS";
        private readonly string IdmlLicenceFeature = "BAXTER_ACCESS";
        private LicenceStatus _licenceStatus;
        private CountedLicenceStatus _countedLicenceStatus;

        static readonly LicenseValidator LicenseValidator = LicenseValidator.Instance;
        /// <summary>
        /// Lazy creation makes one shared instance; the private constructor stops any others from
        /// being made.
        /// </summary>
        static readonly Lazy<JwtLicenseService> Lazy = new Lazy<JwtLicenseService>(() => new JwtLicenseService());

        private string _licenceString;


        CountedLicenceStatus ILicenseService.CountedLicenceStatus
        {
            get
            {
                return _countedLicenceStatus;
            }
        }

        /// <summary>
        ///  Gets a JwtLicenseService instance.
        /// </summary>
        public static JwtLicenseService Instance
        {
            get
            {
                return Lazy.Value;
            }
        }

        /// <summary>
        ///  Gets the currently configured licence string
        /// </summary>
        public string LicenceString
        {
            get
            {
                return _licenceString;
            }
        }

        /// <summary>
        ///  Gets a Ixnetec.SignPro.Services.Licensing.LicenceStatus instance that indicates what licence states this SDK is in.
        /// </summary>
        LicenceStatus ILicenseService.LicenceStatus
        {
            get
            {
                return _licenceStatus;
            }
        }

        /// <summary>
        ///  Gets the licence name configured for this instance of the SDK. The friendly name is used by SignPro to output to the licence page.
        /// </summary>
        string ILicenseService.LicenceName
        {
            get
            {
                if(_licenceStatus != LicenceStatus.Full && _licenceStatus != LicenceStatus.FullAPI)
                    return "";

                return LicenseValidator.Name();
            }
        }

        /// <summary>
        ///  Gets the expiry of the currently set licence (if configured). It expiries at 00:00am (12am) on the given expiry date for the licence.
        /// </summary>
        DateTime? ILicenseService.LicenceExpiry
        {
            get
            {
                if(_licenceStatus != LicenceStatus.Full && _licenceStatus != LicenceStatus.FullAPI)
                    return null;

                return LicenseValidator.ExpiryDate();
            }
        }

        /// <summary>
        ///  Releases the seat of a counted licence for the given machine. Returns false for licences without seats or when the deactivation fails.
        /// </summary>
        async Task<bool> ILicenseService.DeactivateLicence(string license, string machineId, ILogger logger)
        {
            logger?.Information("Deactivating licence on machine " + machineId);
            string licUID = "";
            // Uses the licence already loaded in the validator when there is one, so the license
            // argument is used only if none is loaded.
            if (LicenseValidator.HasLicense)
                licUID = LicenseValidator.LicUid();
            else
            {
                LicenseValidator.SetLicense(license);
                licUID = LicenseValidator.LicUid();
            }
            var count = LicenseValidator.Seats();
            // A licence with no seats has nothing to release; it reports Ok status but still
            // returns false.
            if (count == 0)
            {
                _countedLicenceStatus = CountedLicenceStatus.Ok;
                return false;
            }
            var task = CountedLicenceHelper.DeactivateMachine(licUID, machineId);
            // .Result blocks until the server replies; the status of a failed call is kept for
            // callers to read through CountedLicenceStatus.
            if (task.Result != CountedLicenceStatus.Ok)
            {
                logger?.Error($"Failed to deactivate licence on machine {machineId}: {task.Result}");
                _countedLicenceStatus = task.Result;
                return false;
            }
            return true;
        }

        /// Set the current licence string to the one passed for in this configuration. If the licence is invalid/expired/corrupt then this will throw a LicenceException
        /// with the appropriate message and inner exception.
        /// <param name="licence">The new value to set the licence to.</param>
        /// <param name="skipActivationCheck">Skips caling the activation endpoint.</param>
        /// <returns>A boolean that is true if the licence retrieved from the current LicenseProvider is valid; otherwise, it is false. In all known issues, the above method just throws exceptions on corrupt/invalid licences'.</returns>
        async Task<bool> ILicenseService.SetLicenceStringAsync(string licence, bool skipActivationCheck)
        {
            var result = false;
            try
            {
                LicenseValidator.SetLicense(licence);

                if (LicenseValidator.HasFeature(SignProLicenceFeature))
                {
                    // A production licence must be unexpired in UTC to reach the feature checks.
                    // Expiry exactly equal to now matches neither this branch nor the lapsed
                    // branch.
                    if (LicenseValidator.Type() == "prod" && LicenseValidator.ExpiryDate() > DateTime.UtcNow)
                    {
                        // Seat activation runs before the features are checked. If activation
                        // fails, the method returns false and the previous licence status is kept.
                        if (LicenseValidator.Seats() > 0 && !skipActivationCheck)
                        {
                            var task = CountedLicenceHelper.ActivateMachine(LicenseValidator.LicUid());
                            _countedLicenceStatus = task.Result;
                            if (_countedLicenceStatus != CountedLicenceStatus.Ok)
                                return false;
                        }
                        // Marks licences without seats as regular. A counted licence skipped by
                        // skipActivationCheck keeps its earlier counted status.
                        if (LicenseValidator.Seats() == 0)
                            _countedLicenceStatus = CountedLicenceStatus.RegularLicence;

                        // The tiers are tested from most to fewest features, so a licence that
                        // qualifies for several gets the richest one.
                        if (LicenseValidator.HasFeature(SignProV4EncryptionLicenceFeature) &&
                            LicenseValidator.HasFeature(SignProV4IsoLicenceFeature) &&
                            LicenseValidator.HasFeature(SignProAPILicenceFeature) &&
                            LicenseValidator.HasFeature(IdmlLicenceFeature))
                        {
                            // The licence has the full API 
                            _licenceStatus = LicenceStatus.FullAPI;
                            _licenceString = licence;
                            result = true;
                        }
                        else if (LicenseValidator.HasFeature(SignProV4EncryptionLicenceFeature) &&
                                LicenseValidator.HasFeature(SignProV4IsoLicenceFeature) &&
                                LicenseValidator.HasFeature(IdmlLicenceFeature))
                        {
                            // The licence has no API so is a standard Full licence
                            _licenceStatus = LicenceStatus.Full;
                            _licenceString = licence;
                            result = true;
                        }
                        else if (LicenseValidator.HasFeature(SignProAPILicenceFeature) && LicenseValidator.HasFeature(IdmlLicenceFeature))
                        {
                            // The licence has API only and is a Lite licence
                            _licenceStatus = LicenceStatus.LiteAPI;
                            _licenceString = licence;
                            result = true;
                        }
                        else
                        {
                            // No appropriate features debug mode
                            ToEvaluationMode();
                        }
                    }
                    else if (LicenseValidator.Type() == "prod" && LicenseValidator.ExpiryDate() < DateTime.UtcNow)
                    {
                        // Lapsed
                        ToEvaluationMode();
                    }
                    else if (LicenseValidator.Type() == "eval")
                        // Licence for debugging or local evaluation purposes only
                        ToEvaluationMode();
                    else
                        // Unknown licence type so go to debug
                        ToEvaluationMode();
                }
                // Runs even when the SignPro feature is missing or the licence fell back to
                // evaluation. This replaces the IDML licence set in ToEvaluationMode with the one
                // passed in.
                if (LicenseValidator.HasFeature(IdmlLicenceFeature))
                {
                    Ixnetec.IDML.Utility.setLicense(licence);
                }
            }
            catch(Exception)
            {
                // Any failure, including activation network errors, gives false. The status fields
                // may already have been changed.
                result = false;
            }
            return result;
        }

        private JwtLicenseService() { }

        /// <summary>
        /// Switches to the built-in lite licence and hands the same licence to the IDML library so
        /// both stay in step.
        /// </summary>
        public void ToLiteMode()
        {
            _licenceStatus = LicenceStatus.Lite;
            _licenceString = LiteModeLicence;
            Ixnetec.IDML.Utility.setLicense(_licenceString);
        }

        /// <summary>
        /// Switches to the built-in evaluation licence and hands the same licence to the IDML
        /// library so both stay in step.
        /// </summary>
        public void ToEvaluationMode()
        {
            _licenceStatus = LicenceStatus.Evaluation;
            _licenceString = EvalModeLicence;
            Ixnetec.IDML.Utility.setLicense(_licenceString);
        }
    }
}
