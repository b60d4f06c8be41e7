using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Signatures;
using Ixnetec.SignPro.Services.StuIdle;
using IxnetecPDFSDK;
using IxnetecSignatureCaptureLibrary;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Patagames.Pdf.Enums;

namespace SignProServices.Tests
{
    /// <summary>
    /// What signing needs in the tests: a certificate made here (a PFX with a password), the
    /// signer as the program builds it, and the signatory's details.
    /// </summary>
    internal static class TestSigning
    {
        public const string SignerSubject = "CN=Test Signer";

        private static readonly Lazy<byte[]> Pfx = new Lazy<byte[]>(() => MakePfx("secret"));

        /// <summary>
        /// A self-signed RSA certificate with its key, as a PFX protected by the password. The key
        /// comes from a fixed seed, the same on every run: Mono's PFX export garbles some keys.
        /// </summary>
        private static byte[] MakePfx(string password)
        {
            SecureRandom random = SecureRandom.GetInstance("SHA256PRNG", false);
            random.SetSeed(System.Text.Encoding.ASCII.GetBytes("SignProServices.Tests"));
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();
            var generator = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            var name = new X509Name(SignerSubject);
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(keys.Public);
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private));
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("signer", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            var output = new MemoryStream();
            store.Save(output, password.ToCharArray(), random);
            return output.ToArray();
        }

        /// <summary>The certificate from its PFX file, as the program keeps it: with the password that opens it.</summary>
        public static CertificateModel Certificate() =>
            new CertificateModel("Test Signer", new X509Certificate2(Pfx.Value, "secret", X509KeyStorageFlags.Exportable))
            {
                Password = SecureStringHelper.StringToSecureString("secret")
            };

        public static PdfiumDocumentSigner Signer(ISignatureCaptureService capture) =>
            new PdfiumDocumentSigner(JwtLicenseService.Instance, capture, new ComSigSdkStuIdleService(true, null));

        public static readonly SignatureAppearanceSettings Appearance = new SignatureAppearanceSettings
        {
            InkColor = Color.DarkBlue,
            InkWidth = 1.0f,
            PageRotation = PageRotate.Normal,
            TransparentBackground = true
        };

        public static readonly SignatureInfoSettings Info = new SignatureInfoSettings
        {
            SignatoryName = "Ann Lee",
            SignatoryReason = "Approval",
            SignatoryLocation = "Leeds",
            SignatoryContact = "ann@example.com"
        };

        /// <summary>The signed fields, read as the program reads them: through an engine made from the document.</summary>
        public static List<SignedFieldModel> SignedFields(PdfDocumentModel model)
        {
            using (PDFEngine engine = PdfEngineHelper.Create(model))
                return new PdfiumSignatureReader().GetSignedFields(engine, model.DocumentPassword);
        }

        public static byte[] Bytes(PdfDocumentModel model)
        {
            var output = new MemoryStream();
            model.Document.Save(output, SaveFlags.Incremental);
            return output.ToArray();
        }
    }

    /// <summary>
    /// The signature pad in the tests: the real capture service needs a pad, so this one answers
    /// with a fixed result and signature data, and keeps the document hash it was handed.
    /// </summary>
    internal sealed class PadStandIn : ISignatureCaptureService
    {
        private readonly SignatureCaptureResult _result;

        public PadStandIn(SignatureCaptureResult result = SignatureCaptureResult.Success)
        {
            _result = result;
        }

        public SignatureFormat Format { get; set; }
        public int? CaptureExtentX { get; set; }
        public int? CaptureExtentY { get; set; }
        public string DocumentHash { get; private set; }

        public SignatureCaptureResult CaptureSignature(ILicenseService licenseService, ISignatureDevice signatureDevice, Color inkColour, float inkWidth,
            string signingName, string signingReason, string sha512DocumentHash, long documentSize, out string sigText)
        {
            DocumentHash = sha512DocumentHash;
            sigText = _result == SignatureCaptureResult.Success ? Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("pen data of " + signingName)) : "";
            return _result;
        }

        public IList<SignatureDevice> GetDeviceList(ILicenseService licenseService, Ixnetec.SignPro.Models.Enums.SignatureDeviceSelectionMode selectionMode,
            string defaultDevice, out SignatureDevice preferredDevice)
        {
            preferredDevice = null;
            return new List<SignatureDevice>();
        }
    }
}
