/*
 * Joins settings services, view models and PDF services as the running program would, and checks
 * that a setting reaches the work it governs. The tests cover the listed and chosen capture
 * format, the rollback of admin configuration locks, watermarking by license mode, and a shared
 * PDF staying writable after a mail draft. The constructor saves three settings and Dispose writes
 * them back, since Settings.Default is shared by every test in the run. The nested Pad lets the
 * signing path run without a device and records the capture format it is handed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments;
using Ixnetec.SignPro.Exceptions;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers.FormFieldNameGeneration;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Annotations;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Permissions;
using Ixnetec.SignPro.Services.Screens;
using Ixnetec.SignPro.Services.Search;
using Ixnetec.SignPro.Services.Signatures;
using Ixnetec.SignPro.Services.StuIdle;
using Ixnetec.SignPro.Services.UndoRedoService;
using Ixnetec.SignPro.Services.Watermark;
using Ixnetec.SignPro.ViewModels;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;
using Ixnetec.SignPro.ViewModels.PageComponents.Settings;
using IxnetecSignatureCaptureLibrary;
using Patagames.Pdf.Enums;
using Prism.Events;
using Prism.Regions;
using Xunit;
using CaptureFormat = Ixnetec.SignPro.Services.Signatures.SignatureFormat;
using SignatureFormat = Ixnetec.SignPro.Models.Enums.SignatureFormat;

namespace SignPro.Tests
{
    /// <summary>
    /// The settings and the jobs they reach, joined as App joins them.
    /// </summary>
    public class SettingsJoinTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test for PDFs, certificates and the admin configuration file.
        /// </summary>
        private readonly string _folder;
        /// <summary>
        /// Signature format, signature details and the display flag as they were before the test,
        /// written back in Dispose.
        /// </summary>
        private readonly (SignatureFormat, SignatureInfoSettings, bool) _previousSettings;

        public SettingsJoinTests()
        {
            _folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Isolate(), "settings-" + Guid.NewGuid().ToString("N"))).FullName;
            _previousSettings = (Settings.Default.SignatureFormat, Settings.Default.SignatureInfoSettings, Settings.Default.IsSignatureInformationDisplayed);
        }

        /// <summary>
        /// The other tests find the settings as they were.
        /// </summary>
        public void Dispose()
        {
            (Settings.Default.SignatureFormat, Settings.Default.SignatureInfoSettings, Settings.Default.IsSignatureInformationDisplayed) = _previousSettings;
        }

        [Fact]
        public void TheSettingsListTheFourCaptureFormatsWithTheStoredOneSelected()
        {
            // Stored through one service instance while the view model gets another, so the
            // selection can only come from the stored setting.
            new SignatureSettingsService().SignatureFormat = SignatureFormat.ISOevolved2014;

            var settings = new ManageSignatureSettingsViewModel(new SignatureSettingsService(), JwtLicenseService.Instance, new EventAggregator());

            // Exactly these four formats, in this order, are expected in the list.
            Assert.Equal(new List<SignatureFormat> { SignatureFormat.FreeStyle, SignatureFormat.ISOdefault, SignatureFormat.ISOevolved2014, SignatureFormat.ISOevolved2021 },
                settings.SignatureFormats.Select(f => f.SignatureFormat));
            Assert.Equal(SignatureFormat.ISOevolved2014, settings.SignatureFormat.SignatureFormat);
        }

        /// <summary>
        /// Each stored format maps to exactly one capture format, which the pad must have been
        /// handed by the time signing is done.
        /// </summary>
        [Theory]
        [InlineData(SignatureFormat.FreeStyle, CaptureFormat.FssB64)]
        [InlineData(SignatureFormat.ISOdefault, CaptureFormat.IsoXml)]
        [InlineData(SignatureFormat.ISOevolved2014, CaptureFormat.Iso2014)]
        [InlineData(SignatureFormat.ISOevolved2021, CaptureFormat.Iso2021)]
        public void TheChosenFormatReachesTheCapture(SignatureFormat chosen, CaptureFormat captured)
        {
            // The default certificate directory is the test's own folder, so no certificate lands
            // outside the run.
            Settings.Default.DefaultCertificateDirectory = _folder;
            Settings.Default.SignatureInfoSettings = new SignatureInfoSettings { SignatoryName = "Ann Lee", SignatoryReason = "Approval" };
            // The signer draws these details with a font it finds by a Windows path.
            Settings.Default.IsSignatureInformationDisplayed = false;
            var certificates = new CertificateService(new TestPrompt());
            CertificateModel certificate;
            // A key Mono's PKCS#12 export keeps (see CertificateServiceTests), saved without a
            // password so that signing asks for none.
            do certificate = certificates.CreateCertificate("Signer", "Ann Lee", "", "", "", "US", "", CertificateValidity.OneYear);
            while (!new X509Certificate2(certificate.KeyCertificate.Export(X509ContentType.Pkcs12, "check"), "check").HasPrivateKey);
            // Saved and made the default, this certificate is what in-place signing is expected to
            // use.
            Assert.True(certificates.SaveCertificate(certificate));
            certificates.MakeCertificateDefault(certificate);
            // Only this setting differs between the four cases.
            var settings = new SignatureSettingsService { SignatureFormat = chosen };
            // The pad keeps the format it is set to; the assert reads it after signing.
            var pad = new Pad();
            var eventAggregator = new EventAggregator();
            var documentService = new PdfDocumentService();
            // Real Pdfium services throughout; the only capture service is the test's Pad, passed
            // to the document signer.
            var viewModel = new DocumentSignAndFillViewModel(new PdfiumNoteAnnotationService(), new PdfiumTextMarkupAnnotationService(),
                new PdfiumInkAnnotationService(), new PdfiumSignatureReader(),
                new PdfiumDocumentSigner(JwtLicenseService.Instance, pad, new ComSigSdkStuIdleService(true, null)),
                certificates, documentService, eventAggregator, settings, new PdfiumFormFieldService(),
                new UniqueNameGenerator<FormFieldType, INameConflictAware>(new LocalizedUniqueNameTemplateProvider()),
                new PdfPermissionService(), new UndoRedoService(), JwtLicenseService.Instance, new FormsScreenManager(), new PdfSearchService());
            string path = WritePdf();
            // Load is awaited synchronously with 0 as its second argument; the document view model
            // shares the test's event aggregator.
            var document = new PdfDocumentViewModel(documentService.Load(path, 0).Result, path, documentService) { EventAggregator = eventAggregator };
            // The parameter key is the assembly-qualified name of PdfDocumentViewModel, with the
            // document as its value.
            viewModel.OnNavigatedTo(new NavigationContext(new NavigationParameters { { typeof(PdfDocumentViewModel).AssemblyQualifiedName, document } }));

            try
            {
                // Signs page 0 in a 200 by 80 rectangle at 72, 400 on an unrotated page, which
                // runs the capture through the pad.
                viewModel.InPlaceSignCommand.Execute(new InPlaceSigningRequestedEventArgs(0, new System.Windows.Rect(72, 400, 200, 80), PageRotate.Normal));

                Assert.Equal(captured, pad.Format);
            }
            finally
            {
                // Runs even when the assert fails, so the document is closed and the saved
                // certificate removed after every case.
                document.Dispose();
                certificates.DeleteCertificate(certificate);
            }
        }

        [Fact]
        public void ARollBackReleasesTheLocksOfTheMinimumSizeAndTheDevice()
        {
            // The service is expected to find administratorConfig.xml in the current directory, so
            // it is moved to the test folder here and put back in finally.
            string previousDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _folder;
            string file = Path.Combine(_folder, "administratorConfig.xml");
            // Two locks, a minimum size of 300,100 and device selection Auto; Write wraps any
            // elements in an AdminConfiguration root.
            const string locks = "<SignatureMinimumSize>300,100</SignatureMinimumSize><SignatureDeviceSelectionMode>Auto</SignatureDeviceSelectionMode>";
            void Write(string elements) => File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AdminConfiguration>" + elements + "</AdminConfiguration>");

            try
            {
                using (var logger = new FileLogger(Path.Combine(_folder, "SignPro.log")))
                {
                    var service = new AdminConfigurationXmlService(JwtLicenseService.Instance, logger, null);
                    Write(locks);
                    // A valid file applies and sets both Disable flags.
                    Assert.True(service.ApplyAdminConfiguration());
                    Assert.True(Settings.Default.DisableSignatureMinimumSizeUI && Settings.Default.DisableSignatureDeviceSelectionSettingsUI);

                    // A bad value rolls back every lock, those a file set before included.
                    Write("<SignatureFormat>none</SignatureFormat>" + locks);
                    // none names no signature format, so applying fails and both flags, set by the
                    // earlier call, are cleared.
                    Assert.False(service.ApplyAdminConfiguration());
                    Assert.False(Settings.Default.DisableSignatureMinimumSizeUI || Settings.Default.DisableSignatureDeviceSelectionSettingsUI);
                }
            }
            finally
            {
                Environment.CurrentDirectory = previousDirectory;
            }
        }

        [Fact]
        public void DocumentsOpenedInEvaluationModeAreWatermarkedAndInLiteModeNot()
        {
            // One shared license service; the test moves it from evaluation to lite mode and opens
            // a document in each.
            ILicenseService licenseService = JwtLicenseService.Instance;
            var eventAggregator = new EventAggregator();
            var libraryItems = new LibraryItemService(eventAggregator);
            // Library items need WPF's Application: the library starts empty.
            foreach (LibraryCategory category in Enum.GetValues(typeof(LibraryCategory)))
                foreach (LibraryItemModel item in libraryItems.GetLibraryItemsForCategory(category).ToList())
                    libraryItems.TryDelete(item.Path);
            // The event aggregator holds its subscribers weakly: the test keeps the library alive,
            // as the program's region does.
            var library = new LibraryViewModel(eventAggregator, new RegionManager(null), licenseService, new PdfiumWatermarker(), new PdfiumSignatureReader(),
                libraryItems, new PdfDocumentService(), new SignatureSettingsService());
            // Opens a new PDF as if from outside, waits up to 30 seconds for DocumentOpenedEvent
            // and tells whether any page carries a Watermark annotation; each call subscribes
            // again, and TrySetResult leaves an already completed source unchanged.
            bool OpenedWatermarked()
            {
                var opened = new TaskCompletionSource<PdfDocumentViewModel>();
                eventAggregator.GetEvent<DocumentOpenedEvent>().Subscribe(document => opened.TrySetResult(document));
                eventAggregator.GetEvent<PdfDocumentOpenedExternallyEvent>().Publish(WritePdf());
                Assert.True(opened.Task.Wait(TimeSpan.FromSeconds(30)));
                // The opened document is disposed once its pages are checked.
                using (PdfDocumentViewModel document = opened.Task.Result)
                    return document.Document.Pages.Any(page => page.Annots?.Any(a => a.Dictionary.GetStringBy("Subtype") == "Watermark") == true);
            }

            // Evaluation mode must watermark; lite mode, set next on the same service and library,
            // must not.
            licenseService.ToEvaluationMode();
            Assert.True(OpenedWatermarked());

            licenseService.ToLiteMode();
            Assert.False(OpenedWatermarked());
            // Keeps the library reachable until both opens are done; without it the weakly held
            // subscriber could be collected and no document would be opened.
            GC.KeepAlive(library);
        }

        /// <summary>
        /// As MailAndLogTests: no program opens the draft here, so the mail is reported unsent
        /// once the .eml is written.
        /// </summary>
        [Fact]
        public void TheSharedDocumentCanBeSavedAgainAfterTheMailIsCreated()
        {
            string path = WritePdf();
            var service = new MailClientService();
            string searchPath = Environment.GetEnvironmentVariable("PATH");
            // PATH points at an empty folder for the mail call only and is restored in finally.
            Environment.SetEnvironmentVariable("PATH", Directory.CreateDirectory(Path.Combine(_folder, "no-programs")).FullName);

            try
            {
                service.Attach(path);
                // The summary above has the .eml written before the throw, so the attachment has
                // been handled by the time the exception comes.
                Assert.Throws<NoMailClientException>(() => service.CreateMail("Contract", null));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", searchPath);
            }

            // FileMode.Create truncates the PDF for writing; this fails if creating the mail left
            // the file locked, and one byte is enough to show it can be saved again.
            using (var saved = new FileStream(path, FileMode.Create, FileAccess.Write))
                saved.WriteByte(0x25);
        }

        /// <summary>
        /// Each call saves a fresh one-page PDF under a new GUID name in the test folder.
        /// </summary>
        private string WritePdf()
        {
            var document = new PdfSharp.Pdf.PdfDocument();
            document.AddPage();
            string path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".pdf");
            document.Save(path);
            return path;
        }

        /// <summary>
        /// The signature pad: the real capture service needs one. It offers one device, keeps the
        /// format it is set to and answers with signature data.
        /// </summary>
        private sealed class Pad : ISignatureCaptureService
        {
            /// <summary>
            /// Set on the pad during in-place signing; TheChosenFormatReachesTheCapture compares it
            /// with the expected capture format.
            /// </summary>
            public CaptureFormat Format { get; set; }
            public int? CaptureExtentX { get; set; }
            public int? CaptureExtentY { get; set; }

            public SignatureCaptureResult CaptureSignature(ILicenseService licenseService, ISignatureDevice signatureDevice, Color inkColour, float inkWidth,
                string signingName, string signingReason, string sha512DocumentHash, long documentSize, out string sigText)
            {
                // Gives fixed base64 text as the signature data and always reports success,
                // whatever device or document it is handed.
                sigText = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("pen data"));
                return SignatureCaptureResult.Success;
            }

            public IList<SignatureDevice> GetDeviceList(ILicenseService licenseService, SignatureDeviceSelectionMode selectionMode, string defaultDevice, out SignatureDevice preferredDevice)
            {
                // One device, handed back both as the preferred device and as the whole list.
                preferredDevice = new SignatureDevice(null);
                return new List<SignatureDevice> { preferredDevice };
            }
        }
    }
}
