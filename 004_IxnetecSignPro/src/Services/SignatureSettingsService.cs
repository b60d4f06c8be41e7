/*
 * Reads and writes the signing options in the user's settings, and each setter saves at once, so
 * no separate save call is needed. IsDocumentCertificationActive has no stored value of its own:
 * it reads and writes CurrentCertificationLevel, so its changes are saved through that property.
 */
using System;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// The signing options, read from the user's settings and saved there at each change.
    /// </summary>
    public class SignatureSettingsService : ISignatureSettingsService
    {
        public CertificationLevel CurrentCertificationLevel
        {
            get => Settings.Default.CurrentCertificationLevel;
            set
            {
                Settings.Default.CurrentCertificationLevel = value;
                // Saving on every set writes the change to disk immediately.
                Settings.Default.Save();
            }
        }

        public string DefaultEncryptionCertificatePath
        {
            get => Settings.Default.DefaultEncryptionCertificatePath;
            set
            {
                Settings.Default.DefaultEncryptionCertificatePath = value;
                Settings.Default.Save();
            }
        }

        public PdfDocumentMode DefaultPdfDocumentMode
        {
            get => Settings.Default.DefaultPdfDocumentMode;
            set
            {
                Settings.Default.DefaultPdfDocumentMode = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Certification is off at the level None, which the signer then receives; turned on again,
        /// it starts at the setting's default level.
        /// </summary>
        public bool IsDocumentCertificationActive
        {
            // Any level other than None counts as active.
            get => CurrentCertificationLevel != CertificationLevel.None;
            set
            {
                // Setting true while certification is already active keeps the current level; only
                // a switch from None restores the default.
                if (!value)
                {
                    CurrentCertificationLevel = CertificationLevel.None;
                }
                else if (!IsDocumentCertificationActive)
                {
                    // The default is declared in its string form, so it is parsed back by member
                    // name; Enum.Parse throws if that string names no CertificationLevel.
                    string defaultLevel = (string)Settings.Default.Properties[nameof(Settings.CurrentCertificationLevel)].DefaultValue;
                    CurrentCertificationLevel = (CertificationLevel)Enum.Parse(typeof(CertificationLevel), defaultLevel);
                }
            }
        }

        public bool IsEncryptionEnabled
        {
            get => Settings.Default.IsEncryptionActive;
            set
            {
                // The stored setting is IsEncryptionActive, exposed here under the name
                // IsEncryptionEnabled.
                Settings.Default.IsEncryptionActive = value;
                Settings.Default.Save();
            }
        }

        public SignatureFormat SignatureFormat
        {
            get => Settings.Default.SignatureFormat;
            set
            {
                Settings.Default.SignatureFormat = value;
                Settings.Default.Save();
            }
        }
    }
}
