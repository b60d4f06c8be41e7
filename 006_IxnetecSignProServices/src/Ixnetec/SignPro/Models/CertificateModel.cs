using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;

namespace Ixnetec.SignPro.Models
{
    /// <summary>
    /// A signing or encryption certificate: from a file (Path is the file and Password opens it) or
    /// from the Windows store (Path is its serial number).
    /// </summary>
    public class CertificateModel
    {
        public CertificateModel(string name, X509Certificate2 keyCertificate)
        {
            Name = name;
            KeyCertificate = keyCertificate;
        }

        public string Name { get; set; }

        public X509Certificate2 KeyCertificate { get; set; }

        public string Path { get; set; }

        public bool IsFromWindowsStore { get; set; }

        public SecureString Password { get; set; }

        public string Thumbprint => KeyCertificate?.Thumbprint;

        public DateTime ExpirationDate => KeyCertificate?.NotAfter ?? DateTime.MinValue;

        /// <summary>The certificate's public key as PEM (SubjectPublicKeyInfo).</summary>
        public string RetrievePublicKeyAsPem()
        {
            var certificate = new X509CertificateParser().ReadCertificate(KeyCertificate.RawData);
            byte[] publicKeyInfo = certificate.CertificateStructure.SubjectPublicKeyInfo.GetDerEncoded();
            return "-----BEGIN PUBLIC KEY-----\n" +
                   Convert.ToBase64String(publicKeyInfo, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n") +
                   "\n-----END PUBLIC KEY-----\n";
        }
    }
}
