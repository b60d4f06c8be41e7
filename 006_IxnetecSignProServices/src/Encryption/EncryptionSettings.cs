using System.Security;
using Ixnetec.SignPro.Models;
using Patagames.Pdf.Enums;

namespace Ixnetec.SignPro.Services.Encryption
{
    /// <summary>
    /// What signing encrypts: the signature data (with the public key of SignatureEncryptionCertificate)
    /// and the document (with the owner and user passwords, granting DocumentPermissions).
    /// </summary>
    public class EncryptionSettings
    {
        public bool EncryptSignature { get; set; }

        public CertificateModel SignatureEncryptionCertificate { get; set; }

        public bool EncryptDocument { get; set; }

        public SecureString DocumentOwnerPassword { get; set; }

        public SecureString DocumentUserPassword { get; set; }

        public PdfUserAccessPermission DocumentPermissions { get; set; }
    }

    /// <summary>
    /// The possible encryption algorithms (RC4 or AES for now).
    /// </summary>
    public enum EncryptionAlgorithm
    {
        /// <summary>
        /// Not encrypted.
        /// </summary>
        NotEncrypted = 0,

        /// <summary>
        /// RC4 Encryption.
        /// </summary>
        RC4Encryption = 1,

        /// <summary>
        /// AES (Advanced Encryption Standard)
        /// </summary>
        AESEncryption = 2
    }

    /// <summary>
    /// The possible encryption strengths (not encrypted, 40-bit, 128-bit and 256-bit).
    /// </summary>
    public enum EncryptionStrength
    {
        /// <summary>
        /// No encryption.
        /// </summary>
        NotEncrypted = 0,

        /// <summary>
        /// Key length of 40-bit.
        /// </summary>
        FortyBit = 40,

        /// <summary>
        /// Key length of 128-bit.
        /// </summary>
        OneTwoEightBit = 128,

        /// <summary>
        /// Key length of 256-bit.
        /// </summary>
        TwoFiveSixBit = 256
    }
}
