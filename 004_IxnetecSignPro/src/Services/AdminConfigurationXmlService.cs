/*
 * Applies an administrator-supplied XML file to the persisted application settings and locks the
 * matching settings screens. ApplyAdminConfiguration deserializes the file into AdminConfiguration
 * and, for each section that is present, calls a private Update method that writes values to
 * Settings.Default and sets that section's Disable…UI flag. For each section that is absent, it
 * clears that flag instead. Every Update method shares one success flag passed by ref, so a
 * failure in any step makes the final pass reset all Disable…UI flags. Values already written by
 * earlier steps stay in Settings.Default and are saved along with the reset flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.ViewModels.Dialogs;

namespace Ixnetec.SignPro.Services
{
    class AdminConfigurationXmlService : IAdminConfigurationService
    {
        private readonly ICertificateService _certificateService;
        private readonly ILogger _logger;
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// A relative name, so File.Exists and File.ReadAllText resolve it against the process's
        /// current directory rather than the executable's folder.
        /// </summary>
        private readonly string configFile = "administratorConfig.xml";

        public AdminConfigurationXmlService(ILicenseService licenseService, ILogger logger, ICertificateService certificateService)
        {
            _certificateService = certificateService;
            _logger = logger;
            _licenseService = licenseService;
        }

        /// <summary>
        /// Returns true only when the file exists, parses, and no step reports failure. A missing
        /// file also returns false and passes through the rollback branch, so that branch's error
        /// log is written even when no file was present.
        /// </summary>
        public bool ApplyAdminConfiguration()
        {
            bool updated = false;

            if (File.Exists(configFile))
            {
                _logger.Information("Found: " + configFile);
                updated = true; // optimistic

                XmlSerializer serializer = new XmlSerializer(typeof(AdminConfiguration));

                using (StringReader reader = new StringReader(File.ReadAllText(configFile)))
                {
                    try
                    {
                        // Prohibiting DTDs with no resolver makes a document that contains a DTD
                        // throw, which the catch below treats like any other parse failure.
                        AdminConfiguration adminConfig = (AdminConfiguration)serializer.Deserialize(XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                        // The licence is handled first. With no key, the licence screen is
                        // unlocked and the licence service drops to lite mode.
                        if (!string.IsNullOrEmpty(adminConfig.LicenceKey))
                        {
                            UpdateLicence(ref updated, adminConfig); // updated is passed by ref here...
                        }
                        else
                        {
                            Settings.Default.DisableLicenceSettingsUI = false;
                            _licenseService.ToLiteMode();
                        }
                        // This is a setting value rather than a screen lock, so a failure
                        // elsewhere never reverts it. The no-file and rollback branches, however,
                        // force it back to false.
                        if (adminConfig.DisableLicenseExpiryWarning.HasValue)
                        {
                            Settings.Default.DisableLicenseExpiryWarning = adminConfig.DisableLicenseExpiryWarning.Value;
                        }
                        // Unlike the other sections, this lock is set directly and does not depend
                        // on the shared success flag.
                        if (adminConfig.IsSignatureInformationDisplayed.HasValue)
                        {
                            Settings.Default.IsSignatureInformationDisplayed = adminConfig.IsSignatureInformationDisplayed.Value;
                            Settings.Default.DisableIsSignatureInformationDisplayedUI = true;
                        }
                        // Checked against null rather than empty, because an empty path is a valid
                        // instruction that UpdateEncryptionKey treats as "clear encryption".
                        if (adminConfig.EncryptionCertificatePath != null)
                        {
                            UpdateEncryptionKey(ref updated, adminConfig);
                        }
                        else
                        {
                            Settings.Default.DisableEncryptionCertificateSettingsUI = false;
                        }
                        if (!String.IsNullOrEmpty(adminConfig.SignatureFormat))
                        {
                            UpdateSignatureFormat(ref updated, adminConfig);
                        }
                        else
                        {
                            Settings.Default.DisableSignatureFormatSettingsUI = false;
                        }
                        // A thumbprint takes precedence over a file path. The path is consulted
                        // only when no thumbprint is given.
                        if (!String.IsNullOrEmpty(adminConfig.SigningCertificateThumbprint))
                        {
                            UpdateSigningCertificateByThumbprint(ref updated, adminConfig);
                        }
                        else if (!String.IsNullOrEmpty(adminConfig.SigningCertificatePath))
                        {
                            UpdateSigningCertificateByFile(ref updated, adminConfig.SigningCertificatePath);
                        }
                        else
                        {
                            Settings.Default.DisableSigningCertificateSettingsUI = false;
                        }
                        if (!String.IsNullOrEmpty(adminConfig.DocumentsSaveLocation))
                        {
                            UpdateDocumentsSaveLocation(ref updated, adminConfig);
                        }
                        else
                        {
                            Settings.Default.DisableDocumentsSaveLocationSettingUI = false;
                        }
                        if (!String.IsNullOrEmpty(adminConfig.SignatureMinimumSize))
                        {
                            UpdateSignatureMinSize(ref updated, adminConfig);
                        }
                        else
                        {
                            Settings.Default.DisableSignatureMinimumSizeUI = false;
                        }
                        // Each Update method also returns the flag, but only the ref value is used
                        // here.
                        if (adminConfig.SignatureDeviceSelectionMode.HasValue)
                        {
                            UpdateSignatureDevice(ref updated, adminConfig);
                        }
                        else
                        {
                            Settings.Default.DisableSignatureDeviceSelectionSettingsUI = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // XmlSerializer normally wraps parse errors in an
                        // InvalidOperationException whose inner exception holds the position and
                        // cause, so both messages are logged.
                        string text = ex.Message ?? "";
                        if (ex.InnerException != null)
                        {
                            text += ": " + ex.InnerException.Message;
                        }
                        _logger.Error("administratorConfig: " + text);
                        updated = false; // forces all settings to be reverted
                    }
                }
            }
            else
            {
                // No file means no administrator control, so every screen lock is cleared and
                // saved. Because updated stays false, the same reset runs again in the branch
                // below.
                Settings.Default.DisableSigningCertificateSettingsUI = false;
                Settings.Default.DisableSignatureFormatSettingsUI = false;
                Settings.Default.DisableLicenceSettingsUI = false;
                Settings.Default.DisableEncryptionCertificateSettingsUI = false;
                Settings.Default.DisableDocumentsSaveLocationSettingUI = false;
                Settings.Default.DisableLicenseExpiryWarning = false;
                Settings.Default.DisableIsSignatureInformationDisplayedUI = false;
                Settings.Default.DisableSignatureMinimumSizeUI = false;
                Settings.Default.DisableSignatureDeviceSelectionSettingsUI = false;
                Settings.Default.Save();
                Settings.Default.Reload();
            }

            if (updated)
            {
                // First-time setup is only marked complete when the licence, save location and
                // signing certificate were all locked in this run. At this point each of those
                // flags was either set by a successful Update method or cleared in its else
                // branch.
                if (Settings.Default.DisableLicenceSettingsUI && Settings.Default.DisableDocumentsSaveLocationSettingUI && Settings.Default.DisableSigningCertificateSettingsUI)
                    Settings.Default.IsFteCompleted = true;
                Settings.Default.Save();
                Settings.Default.Reload();
            }
            else
            {
                // Only the Disable…UI flags are reset here, which reopens every settings screen to
                // the user.
                _logger.Error("administratorConfig: Rolling back settings");
                Settings.Default.DisableSigningCertificateSettingsUI = false;
                Settings.Default.DisableSignatureFormatSettingsUI = false;
                Settings.Default.DisableLicenceSettingsUI = false;
                Settings.Default.DisableEncryptionCertificateSettingsUI = false;
                Settings.Default.DisableDocumentsSaveLocationSettingUI = false;
                Settings.Default.DisableLicenseExpiryWarning = false;
                Settings.Default.DisableIsSignatureInformationDisplayedUI = false;
                Settings.Default.DisableSignatureMinimumSizeUI = false;
                Settings.Default.DisableSignatureDeviceSelectionSettingsUI = false;
                Settings.Default.Save();
                Settings.Default.Reload();
            }
            return updated;
        }

        /// <summary>
        /// Searches only the current user's personal store. Because validOnly is false, expired or
        /// untrusted certificates can also match. When several match, the first one is used.
        /// </summary>
        private bool UpdateSigningCertificateByThumbprint(ref bool ok, AdminConfiguration adminConfig)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, adminConfig.SigningCertificateThumbprint, false);
            if (certificates.Count > 0)
            {
                X509Certificate2 cert = certificates[0];
                // The display name falls back to the subject distinguished name when the
                // certificate has no friendly name. For store certificates, Path holds the serial
                // number string rather than a file path.
                CertificateModel certificate = new CertificateModel(string.IsNullOrEmpty(cert.FriendlyName) ? cert.SubjectName.Name : cert.FriendlyName, cert)
                {
                    Path = cert.GetSerialNumberString(),
                    IsFromWindowsStore = true
                };
                // UpdateSigningCertificate may set ok to false, so the check below reflects both
                // the lookup and the save.
                UpdateSigningCertificate(ref ok, certificate);
            }
            else
            {
                _logger.Error("administratorConfig: Cannot find SigningCertificate with Thumbprint '" + adminConfig.SigningCertificateThumbprint + "' in CurrentUser Store");
                ok = false;
            }
            // Because ok is shared, this lock is skipped if any earlier section has already
            // failed, even when the certificate was found.
            if (ok)
                Settings.Default.DisableSigningCertificateSettingsUI = true;
            return ok;
        }

        /// <summary>
        /// Any exception from loading or from the model constructor is reduced to one log line and
        /// a failed flag, so the original cause is not recorded.
        /// </summary>
        private bool UpdateSigningCertificateByFile(ref bool ok, string signingCertificatePath)
        {
            try
            {
                SecureString password = null;
                X509Certificate2 cert = _certificateService.LoadCertificate(signingCertificatePath, out password, 5);

                CertificateModel certificate = new CertificateModel(string.IsNullOrEmpty(cert.FriendlyName) ? cert.SubjectName.Name : cert.FriendlyName, cert)
                {
                    Path = signingCertificatePath,
                    IsFromWindowsStore = false
                };
                UpdateSigningCertificate(ref ok, certificate);
            }
            catch (Exception)
            {
                _logger.Error("administratorConfig: Failed to load certificate '" + signingCertificatePath + "'");
                ok = false;
            }
            if (ok)
                Settings.Default.DisableSigningCertificateSettingsUI = true;
            return ok;
        }

        /// <summary>
        /// Matches by thumbprint against the certificates the certificate service already knows. A
        /// known certificate is only made default when the service's default path differs from its
        /// path, which avoids a redundant change. An unknown certificate is saved first and made
        /// default only if SaveCertificate returns true.
        /// </summary>
        private bool UpdateSigningCertificate(ref bool ok, CertificateModel certificate)
        {
            CertificateModel configuredCertificate = _certificateService.GetCertificates().Where(x => x.Thumbprint == certificate.Thumbprint).FirstOrDefault();
            if (configuredCertificate != null)
            {
                if (_certificateService.GetDefaultCertificatePath() != configuredCertificate.Path)
                {
                    _certificateService.MakeCertificateDefault(configuredCertificate);
                }
                _logger.Information("administratorConfig: SigningCertificate set to " + certificate.Thumbprint);
            }
            else if (_certificateService.SaveCertificate(certificate, null, null))
            {
                _certificateService.MakeCertificateDefault(certificate);
                _logger.Information("administratorConfig: SigningCertificate set to " + certificate.Thumbprint);
            }
            else
            {
                _logger.Error("administratorConfig: Failed to set Signing Certificate");
                ok = false;
            }
            if (ok)
                Settings.Default.DisableSigningCertificateSettingsUI = true;
            return ok;
        }

        /// <summary>
        /// The comparison uses invariant culture and ignores case, so "fss" or "Iso" are accepted.
        /// "FSS" maps to the WISPTab format value. Any other text fails the whole configuration.
        /// </summary>
        private bool UpdateSignatureFormat(ref bool ok, AdminConfiguration adminConfig)
        {
            if (String.Equals("FSS", adminConfig.SignatureFormat, System.StringComparison.InvariantCultureIgnoreCase))
            {
                Settings.Default.SignatureFormat = SignatureFormat.WISPTab;
                _logger.Information("administratorConfig: SignatureFormat set to FSS");
            }
            else if (String.Equals("ISO", adminConfig.SignatureFormat, System.StringComparison.InvariantCultureIgnoreCase))
            {
                Settings.Default.SignatureFormat = SignatureFormat.ISO;
                _logger.Information("administratorConfig: SignatureFormat set to ISO");
            }
            else
            {
                _logger.Error("administratorConfig: Unrecognised SignatureFormat in administratorConfig.xml");
                ok = false;
            }
            if (ok)
                Settings.Default.DisableSignatureFormatSettingsUI = true;
            return ok;
        }

        /// <summary>
        /// Only the Default selection mode needs a named device. Other modes store just the mode.
        /// </summary>
        private bool UpdateSignatureDevice(ref bool ok, AdminConfiguration adminConfig)
        {
            if (adminConfig.SignatureDeviceSelectionMode.Value == SignatureDeviceSelectionMode.Default)
            {
                if (!String.IsNullOrEmpty(adminConfig.DefaultSignatureDevice))
                {
                    Settings.Default.DefaultDevice = adminConfig.DefaultSignatureDevice;
                    _logger.Information("administratorConfig: DefaultDevice set to " + adminConfig.DefaultSignatureDevice);
                }
                else
                {
                    _logger.Error("administratorConfig: DefaultSignatureDevice missing in administratorConfig.xml");
                    ok = false;
                }
            }
            // The mode is written only while ok is still true. A failure in any earlier section
            // therefore leaves the previous selection mode in place, not just the lock.
            if (ok)
            {
                Settings.Default.DeviceSelectionMode = adminConfig.SignatureDeviceSelectionMode.Value;
                _logger.Information($"administratorConfig: DeviceSelectionMode set to {adminConfig.SignatureDeviceSelectionMode.Value}");
                Settings.Default.DisableSignatureDeviceSelectionSettingsUI = true;
            }
            return ok;
        }

        /// <summary>
        /// Three outcomes are possible. An empty path turns encryption off and clears the stored
        /// path. An existing file turns encryption on with that path. A missing file fails the run,
        /// logged at information level.
        /// </summary>
        private bool UpdateEncryptionKey(ref bool ok, AdminConfiguration adminConfig)
        {
            if (adminConfig.EncryptionCertificatePath == "")
            {
                Settings.Default.IsEncryptionActive = false;
                Settings.Default.DefaultEncryptionCertificatePath = null;
                _logger.Information("administratorConfig: EncryptionCertificatePath cleared");
            }
            else if (File.Exists(adminConfig.EncryptionCertificatePath))
            {
                Settings.Default.IsEncryptionActive = true;
                Settings.Default.DefaultEncryptionCertificatePath = adminConfig.EncryptionCertificatePath;
                _logger.Information("administratorConfig: EncryptionCertificatePath set to " + adminConfig.EncryptionCertificatePath);
            }
            else
            {
                _logger.Information("administratorConfig: EncryptionCertificatePath file '" + adminConfig.EncryptionCertificatePath + "' not found");
                ok = false;
            }
            if (ok)
                Settings.Default.DisableEncryptionCertificateSettingsUI = true;
            return ok;
        }

        /// <summary>
        /// Licence problems never set ok to false, so an expired or rejected key shows a dialog and
        /// falls back to lite mode without triggering the rollback. The key and status are still
        /// stored either way.
        /// </summary>
        private bool UpdateLicence(ref bool ok, AdminConfiguration adminConfig)
        {
            string activationToken = Settings.Default.ActivationToken;
            bool bRtn = false;
            // An existing activation token is checked first. A valid token passes true into
            // SetLicenceStringAsync. A token issued for another machine causes that machine's
            // activation to be deactivated under the new key. Any other status leaves bRtn false.
            if (!string.IsNullOrEmpty(activationToken))
            {
                switch (ActivationTokenHelper.CheckActivationToken(activationToken))
                {
                    case ActivationTokenHelper.TokenStatus.Valid:
                        bRtn = true;
                        break;
                    case ActivationTokenHelper.TokenStatus.MachineIdMismatch:
                        string machineId = ActivationTokenHelper.GetMachineIdFromActivationToken(activationToken);
                        _licenseService.DeactivateLicence(adminConfig.LicenceKey, machineId, _logger);
                        break;
                }
            }
            // .Result blocks the calling thread until the asynchronous licence check finishes.
            if (!_licenseService.SetLicenceStringAsync(adminConfig.LicenceKey, bRtn).Result)
            {
                DisplayPopupHelper.Display(nameof(Views.Dialogs.MessageDialogView), new MessageDialogInfo
                {
                    Title               = Resources.LicenseExpiredTitle,
                    Message             = Resources.LicenseExpiredMessage,
                    PrimaryButtonText   = Resources.OK
                }, true);
                _licenseService.ToLiteMode();
            }

            // A fresh token is generated only when no valid token existed and the service reports
            // the counted licence as not activated. This prevents a valid token from being
            // overwritten.
            if (!bRtn && _licenseService.CountedLicenceStatus == CountedLicenceStatus.NotActivated)
            {
                // Apply count license token
                Settings.Default.ActivationToken = ActivationTokenHelper.GenerateLicenceActivationToken();
            }

            Settings.Default.LicenceCode = adminConfig.LicenceKey;
            Settings.Default.LicenceStatus = _licenseService.LicenceStatus;
            _logger.Information("administratorConfig: Licence set to " + _licenseService.LicenceStatus.ToString());

            if (ok)
            {
                Settings.Default.DisableLicenceSettingsUI = true;
            }
            return ok;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders. An invalid path, or
        /// one without access, throws and fails the run.
        /// </summary>
        private bool UpdateDocumentsSaveLocation(ref bool ok, AdminConfiguration adminConfig)
        {
            try
            {
                if (!Directory.Exists(adminConfig.DocumentsSaveLocation))
                {
                    Directory.CreateDirectory(adminConfig.DocumentsSaveLocation);
                }
                Settings.Default.DocumentsSaveLocation = adminConfig.DocumentsSaveLocation;
                _logger.Information("administratorConfig: DocumentsSaveLocation set to " + adminConfig.DocumentsSaveLocation);
            }
            catch (Exception)
            {
                _logger.Information("administratorConfig: DocumentsSaveLocation directory '" + adminConfig.DocumentsSaveLocation + "' could not be created");
                ok = false;
            }
            if (ok)
                Settings.Default.DisableDocumentsSaveLocationSettingUI = true;
            return ok;
        }

        /// <summary>
        /// The value is "width,height". For example, "640,200" yields width 640 and height 200.
        /// Because uint.Parse allows surrounding whitespace, "640, 200" works too. "640" alone
        /// throws IndexOutOfRangeException, "-5,10" throws OverflowException, and "0,100" is
        /// rejected by the check below. All of these are caught and fail the run. Values after the
        /// second comma are ignored.
        /// </summary>
        private bool UpdateSignatureMinSize(ref bool ok, AdminConfiguration adminConfig)
        {
            try
            {
                string[] values = adminConfig.SignatureMinimumSize.Split(',');
                uint width = uint.Parse(values[0]);
                uint height = uint.Parse(values[1]);
                if (width == 0 || height == 0) // uint so not < than 0 neccesary
                    throw new ArgumentOutOfRangeException();
                Settings.Default.MinSignatureWidth = width;
                Settings.Default.MinSignatureHeight = height;
                _logger.Information("administratorConfig: SignatureMinimumSize set to " + adminConfig.SignatureMinimumSize);
            }
            catch (Exception)
            {
                _logger.Information("administratorConfig: SignatureMinimumSize '" + adminConfig.SignatureMinimumSize + "' invalid");
                ok = false;
            }
            if (ok)
                Settings.Default.DisableSignatureMinimumSizeUI = true;
            return ok;
        }
    }
}
