using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.Encryption;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Permissions;
using Ixnetec.SignPro.Services.Signatures;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Xunit;
using SignatureFormat = Ixnetec.SignPro.Services.Signatures.SignatureFormat;
using Rect = System.Windows.Rect;
using PdfUserAccessPermission = Patagames.Pdf.Enums.PdfUserAccessPermission;
using SaveFlags = Patagames.Pdf.Enums.SaveFlags;

namespace SignProServices.Tests
{
    /// <summary>Signing through the program's signer and reading the signatures back through its reader.</summary>
    public class SigningTests
    {
        private static PdfDocumentModel WithSignatureField()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Create(new[] { (72f, 700f, "Purchase agreement") }));
            PdfSignatureHelper.CreateSignatureArea(model.Document, 0, new FS_RECTF(72, 200, 252, 140), true, "Ann Lee", "Approval", out _, fieldName: "Buyer");
            return model;
        }

        private static SignatureCaptureResult SignField(PdfDocumentModel model, out PdfDocumentModel signed, int certificationLevel = 0,
            EncryptionSettings encryption = null, PadStandIn pad = null)
        {
            UnsignedFieldModel field = new PdfiumSignatureReader().GetUnsignedFields(model.Document).Single();
            return TestSigning.Signer(pad ?? new PadStandIn()).SignDocumentWithUnsignedField(model, field, TestSigning.Appearance, TestSigning.Info,
                TestSigning.Certificate(), certificationLevel, encryption ?? new EncryptionSettings(), SignatureFormat.FssB64, null, out signed);
        }

        [Fact]
        public void ASignatureFieldIsSignedAndReadsBackValidWithItsDetails()
        {
            PdfDocumentModel model = WithSignatureField();
            var output = new MemoryStream();
            model.Document.Save(output, SaveFlags.NoIncremental);
            var pad = new PadStandIn();

            Assert.Equal(SignatureCaptureResult.Success, SignField(model, out PdfDocumentModel signed, pad: pad));

            // The pad was handed the hash of the bytes that were then signed.
            Assert.Equal(Convert.ToBase64String(SHA512.Create().ComputeHash(output.ToArray())), pad.DocumentHash);
            Assert.True(signed.IsSigned);
            SignedFieldModel field = TestSigning.SignedFields(signed).Single();
            Assert.Equal(("Buyer", 0, "Ann Lee", "Approval", "Leeds", "ann@example.com"), (field.FieldName, field.Page, field.Name, field.Reason, field.Location, field.Contact));
            Assert.Equal((true, false, TestSigning.SignerSubject), (field.IsValid, field.HasUpdates, field.DigitalId));
            Assert.Equal(new Rect(72, 140, 180, 60), field.Rect);
            Assert.Matches(@"^D:\d{14}[+-]\d\d'\d\d'$", field.Time);
            Assert.Empty(new PdfiumSignatureReader().GetUnsignedFields(signed.Document));
        }

        [Fact]
        public void ASignatureAreaOnAnUpsideDownPageIsPlacedWhereItIsShown()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(1));
            PdfPage page = model.Document.Pages[0];
            page.Rotation = Patagames.Pdf.Enums.PageRotate.Rotate180;

            PdfSignatureHelper.CreateSignatureArea(model.Document, 0, new FS_RECTF(72, 200, 252, 140), true, "Ann Lee", "Approval", out UnsignedFieldModel field);

            // Turned about the centre of the page.
            Rect r = field.Rect;
            Assert.Equal(new Rect(Math.Round(page.Width) - 252, Math.Round(page.Height) - 200, 180, 60),
                new Rect(Math.Round(r.X), Math.Round(r.Y), Math.Round(r.Width), Math.Round(r.Height)));
        }

        [Fact]
        public void AManualSignatureIsAddedAndTheFirstSignatureStaysValid()
        {
            SignField(WithSignatureField(), out PdfDocumentModel signed);

            SignatureCaptureResult result = TestSigning.Signer(new PadStandIn()).SignDocumentWithManualSignature(signed, 0, new FS_RECTF(300, 200, 480, 140),
                TestSigning.Appearance, TestSigning.Info, TestSigning.Certificate(), 0, new EncryptionSettings(), SignatureFormat.FssB64, null, out PdfDocumentModel twice);

            Assert.Equal(SignatureCaptureResult.Success, result);
            Dictionary<string, SignedFieldModel> fields = TestSigning.SignedFields(twice).ToDictionary(f => f.FieldName);
            Assert.Equal(new[] { "Buyer", "Signature1" }, fields.Keys.OrderBy(k => k).ToArray());
            Assert.Equal((true, true), (fields["Buyer"].IsValid, fields["Buyer"].HasUpdates));
            Assert.Equal((true, false), (fields["Signature1"].IsValid, fields["Signature1"].HasUpdates));
            Assert.Equal(new Rect(300, 140, 180, 60), fields["Signature1"].Rect);
        }

        [Fact]
        public void TheReaderListsASignatureWhoseBytesChangedAsNotValid()
        {
            SignField(WithSignatureField(), out PdfDocumentModel signed);
            byte[] bytes = TestSigning.Bytes(signed);
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(bytes);
            bytes[text.IndexOf("(Purchase agreement)", StringComparison.Ordinal) + 1] = (byte)'p';

            SignedFieldModel field = TestSigning.SignedFields(TestPdf.Open(bytes, isSigned: true)).Single();
            Assert.Equal(("Buyer", false), (field.FieldName, field.IsValid));
        }

        [Fact]
        public void TheSignerCertifiesAtTheLevelItIsGiven()
        {
            SignField(WithSignatureField(), out PdfDocumentModel signed, certificationLevel: (int)CertificationLevel.FormFieldFilling);

            var permissions = new PdfPermissionService();
            permissions.Initialize(signed);

            Assert.Equal(CertificationLevel.FormFieldFilling, permissions.DocMdpCertificationLevel);
        }

        [Fact]
        public void AnEncryptedSignedDocumentNeedsItsPasswordAndGrantsOnlyItsPermissions()
        {
            PdfDocumentModel unsigned = WithSignatureField();
            var model = new PdfDocumentModel(unsigned.Document, SecureStringHelper.StringToSecureString("user"), false);
            var encryption = new EncryptionSettings
            {
                EncryptDocument = true,
                DocumentOwnerPassword = SecureStringHelper.StringToSecureString("owner"),
                DocumentUserPassword = SecureStringHelper.StringToSecureString("user"),
                DocumentPermissions = PdfUserAccessPermission.PermitPrint | PdfUserAccessPermission.PermitFillForm
            };

            SignField(model, out PdfDocumentModel signed, encryption: encryption);

            Assert.ThrowsAny<Exception>(() => PdfDocument.Load(TestSigning.Bytes(signed), new PdfForms()));
            var permissions = new PdfPermissionService();
            permissions.Initialize(signed);
            Assert.Equal((true, false, true, false, false), (permissions.HasPrintPermission, permissions.HasPrintHqPermission,
                permissions.HasFormFillPermission, permissions.HasAnnotatePermission, permissions.HasSignPermission));
            // A later signature goes into the encrypted document as another update.
            TestSigning.Signer(new PadStandIn()).SignDocumentWithManualSignature(signed, 0, new FS_RECTF(300, 200, 480, 140), TestSigning.Appearance, TestSigning.Info,
                TestSigning.Certificate(), 0, new EncryptionSettings(), SignatureFormat.FssB64, null, out PdfDocumentModel twice);
            Assert.Equal(new[] { ("Buyer", true, "Ann Lee"), ("Signature1", true, "Ann Lee") },
                TestSigning.SignedFields(twice).Select(f => (f.FieldName, f.IsValid, f.Name)).OrderBy(f => f.FieldName).ToArray());
        }

        [Fact]
        public void WhenThePadGivesNoSignatureNothingIsSigned()
        {
            Assert.Equal(SignatureCaptureResult.PadError, SignField(WithSignatureField(), out PdfDocumentModel signed, pad: new PadStandIn(SignatureCaptureResult.PadError)));

            Assert.Null(signed);
        }
    }
}
