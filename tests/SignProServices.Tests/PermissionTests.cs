using System.IO;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.Permissions;
using Patagames.Pdf.Net;
using Xunit;
using PS = PdfSharp.Pdf;

namespace SignProServices.Tests
{
    public class PermissionTests
    {
        /// <summary>A one-page document whose catalog names a certifying signature with DocMDP level p.</summary>
        private static byte[] Certified(int p)
        {
            var doc = new PS.PdfDocument();
            doc.AddPage();
            var transformParams = new PS.PdfDictionary(doc);
            transformParams.Elements["/Type"] = new PS.PdfName("/TransformParams");
            transformParams.Elements["/P"] = new PS.PdfInteger(p);
            var reference = new PS.PdfDictionary(doc);
            reference.Elements["/Type"] = new PS.PdfName("/SigRef");
            reference.Elements["/TransformMethod"] = new PS.PdfName("/DocMDP");
            reference.Elements["/TransformParams"] = transformParams;
            var signature = new PS.PdfDictionary(doc);
            signature.Elements["/Type"] = new PS.PdfName("/Sig");
            signature.Elements["/Reference"] = new PS.PdfArray(doc, reference);
            doc.Internals.AddObject(signature);
            var perms = new PS.PdfDictionary(doc);
            perms.Elements["/DocMDP"] = signature.Reference;
            doc.Internals.Catalog.Elements["/Perms"] = perms;
            var output = new MemoryStream();
            doc.Save(output);
            return output.ToArray();
        }

        private static PdfPermissionService Initialized(PdfDocumentModel model)
        {
            var service = new PdfPermissionService();
            service.Initialize(model);
            return service;
        }

        [Fact]
        public void TheDocMdpLevelOfACertifiedDocumentLimitsWhatMayBeDone()
        {
            PdfPermissionService formFilling = Initialized(TestPdf.Open(Certified(2), isSigned: true));
            Assert.Equal(CertificationLevel.FormFieldFilling, formFilling.DocMdpCertificationLevel);
            Assert.Equal((true, false, true, true), (formFilling.HasSignPermission, formFilling.HasAnnotatePermission, formFilling.HasFormFillPermission, formFilling.HasPrintPermission));

            PdfPermissionService noChanges = Initialized(TestPdf.Open(Certified(1), isSigned: true));
            Assert.Equal(CertificationLevel.NoChanges, noChanges.DocMdpCertificationLevel);
            Assert.Equal((false, false, false), (noChanges.HasSignPermission, noChanges.HasAnnotatePermission, noChanges.HasFormFillPermission));
        }

        [Fact]
        public void AnUnsignedDocumentIsNotCertifiedWhateverItsCatalogSays()
        {
            PdfPermissionService service = Initialized(TestPdf.Open(Certified(1), isSigned: false));

            Assert.Equal(CertificationLevel.None, service.DocMdpCertificationLevel);
            Assert.True(service.HasSignPermission && service.HasAnnotatePermission && service.HasFormFillPermission && service.HasPrintHqPermission);
        }

        [Fact]
        public void AnEncryptedDocumentsAccessFlagsNarrowThePermissions()
        {
            var doc = new PS.PdfDocument();
            doc.AddPage();
            doc.SecuritySettings.UserPassword = "user";
            doc.SecuritySettings.OwnerPassword = "owner";
            doc.SecuritySettings.PermitAnnotations = false;
            doc.SecuritySettings.PermitPrint = true;
            doc.SecuritySettings.PermitFullQualityPrint = false;
            var output = new MemoryStream();
            doc.Save(output);
            var model = new PdfDocumentModel(PdfDocument.Load(new MemoryStream(output.ToArray()), new PdfForms(), "user"), Ixnetec.SignPro.Services.Helpers.SecureStringHelper.StringToSecureString("user"), false);

            PdfPermissionService service = Initialized(model);

            Assert.Equal((false, false, true, false), (service.HasSignPermission, service.HasAnnotatePermission, service.HasPrintPermission, service.HasPrintHqPermission));
        }

        [Fact]
        public void PermissionsCannotBeReadBeforeInitialize()
        {
            Assert.Throws<ObjectNotInitializedException>(() => new PdfPermissionService().HasSignPermission);
        }
    }
}
