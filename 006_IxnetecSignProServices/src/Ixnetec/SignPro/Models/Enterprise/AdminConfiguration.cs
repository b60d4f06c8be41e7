using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Models.Enterprise
{
    /// <summary>
    /// The administrator's configuration (administratorConfig.xml, read with XmlSerializer). An
    /// element left out leaves its setting as it is; EncryptionCertificatePath empty turns
    /// encryption off, SignatureFormat is "FSS" or "ISO", SignatureMinimumSize is "width,height".
    /// </summary>
    public class AdminConfiguration
    {
        public string LicenceKey { get; set; }

        public bool? DisableLicenseExpiryWarning { get; set; }

        public bool? IsSignatureInformationDisplayed { get; set; }

        public string EncryptionCertificatePath { get; set; }

        public string SignatureFormat { get; set; }

        public string SigningCertificateThumbprint { get; set; }

        public string SigningCertificatePath { get; set; }

        public string DocumentsSaveLocation { get; set; }

        public string SignatureMinimumSize { get; set; }

        public SignatureDeviceSelectionMode? SignatureDeviceSelectionMode { get; set; }

        public string DefaultSignatureDevice { get; set; }
    }
}
