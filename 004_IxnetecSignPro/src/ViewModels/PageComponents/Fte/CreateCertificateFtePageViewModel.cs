/*
 * Lets a first-run page obtain a signing certificate in one of three ways: generating one from
 * dialog input, importing a PKCS#12 file from disk, or picking a certificate from the current
 * user's Windows store. Each way ends by saving the certificate through the certificate service
 * and, when the save reports success, making it the default. Before doing anything, each command
 * checks the state of the other two and returns early if either reports busy. Listeners receive
 * CreateCertificateStarted before the save and CreateCertificateFinish after it. A cancelled
 * dialog or picker raises neither event.
 */
using Prism.Commands;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.ViewModels.Dialogs;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Ixnetec.SignPro.Extensions;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Fte
{
    using Settings = Ixnetec.SignPro.Properties.Settings;

    public class CreateCertificateFtePageViewModel
    {
        private readonly ICertificateService _certificateService;
        private readonly IFileSystemStoreService _fileSystemStoreService;

        public CreateCertificateFtePageViewModel(ICertificateService certificateService, IFileSystemStoreService fileSystemStoreService)
        {
            _certificateService = certificateService;
            _fileSystemStoreService = fileSystemStoreService;

            // The two async operations are wrapped in TaskRelayCommand, and the other commands
            // consult its IsExecuting flag to tell whether they are still running.
            CreateNewCertificateCommand = new TaskRelayCommand(CreateNewCertificate);
            BrowseCertificatesCommand = new DelegateCommand(BrowseCertificates);
            BrowseWindowsStoreCertificatesCommand = new TaskRelayCommand(BrowseWindowsStoreCertificates);
        }

        public TaskRelayCommand CreateNewCertificateCommand { get; set; }
        public DelegateCommand BrowseCertificatesCommand { get; set; }
        public TaskRelayCommand BrowseWindowsStoreCertificatesCommand { get; set; }

        public event EventHandler CreateCertificateStarted;

        public event EventHandler CreateCertificateFinish;

        private async Task CreateNewCertificate()
        {
            // Returns without showing the dialog while the file-browse command reports active or
            // the store picker is still executing.
            if (BrowseCertificatesCommand.IsActive || BrowseWindowsStoreCertificatesCommand.IsExecuting)
                return;

            // A null result means the dialog was left without confirming, so nothing is created
            // and no event fires.
            var viewModel = DisplayPopupHelper.DisplayForResult<CreateCertificateViewModel>("CreateCertificateView");

            if (viewModel == null)
                return;

            CreateCertificateStarted?.Invoke(this, null);

            // Creation, saving and the optional store import run on a thread-pool thread. The
            // default is set and the import done only when SaveCertificate returns true.
            await Task.Run(() =>
            {
                var cert = _certificateService.CreateCertificate(viewModel.KeyName, viewModel.FullName, viewModel.Department,
                    viewModel.Organization, viewModel.Location, viewModel.Country, viewModel.StateProvince, viewModel.ValidityPeriod);

                if (_certificateService.SaveCertificate(cert, viewModel.Password))
                {
                    _certificateService.MakeCertificateDefault(cert);

                    if (viewModel.ShouldImportToCertificateStore)
                        _certificateService.ImportCertificateToWindowsStore(cert);
                }
            });

            CreateCertificateFinish?.Invoke(this, null);
        }

        private void BrowseCertificates()
        {
            if (BrowseWindowsStoreCertificatesCommand.IsExecuting || CreateNewCertificateCommand.IsExecuting)
                return;

            // Environment variables in the configured directory are expanded, and the folder is
            // created if missing so the dialog can open inside it.
            var certificatesDir = Environment.ExpandEnvironmentVariables(Settings.Default.DefaultCertificateDirectory);
            if (!Directory.Exists(certificatesDir))
                Directory.CreateDirectory(certificatesDir);

            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".p12, .pfx",
                Multiselect = false,
                Filter = "PKCS#12 files (*.p12;*.pfx)|*.p12;*.pfx",
                InitialDirectory = certificatesDir
            };

            SecureString password = null;
            if (dlg.ShowDialog() == true)
            {
                // LoadCertificate hands back the password through the out parameter. That password
                // and the chosen file name are passed on to SaveCertificate.
                var loadedCert = _certificateService.LoadCertificate(dlg.FileName, out password);
                if (loadedCert != null)
                {
                    CreateCertificateStarted?.Invoke(this, null);

                    var certModel = new CertificateModel(loadedCert.GetSafeName(), loadedCert);
                    if (_certificateService.SaveCertificate(certModel, password, dlg.FileName))
                        _certificateService.MakeCertificateDefault(certModel);

                    // Raised whether or not the save succeeded, once a certificate was loaded.
                    CreateCertificateFinish?.Invoke(this, null);
                }
            }
        }

        private async Task BrowseWindowsStoreCertificates()
        {
            if (BrowseCertificatesCommand.IsActive || CreateNewCertificateCommand.IsExecuting)
                return;

            CertificateModel certificate = null;
            try
            {
                // The personal store is opened with OpenExistingOnly. Certificates are then
                // narrowed to those valid at the current time and then to those with the
                // DigitalSignature key usage. validOnly is false, so the chain is not checked.
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                var coll = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

                coll = coll.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);

                var certificates = X509Certificate2UI.SelectFromCollection(coll,
                    Resources.WindowsStoreSelectKeyTitle,
                    Resources.WindowsStoreSelectKeyMessage,
                    X509SelectionFlag.SingleSelection);

                store.Close();

                if (certificates.Count > 0)
                {
                    var selectedCert = certificates[0];

                    // The display name falls back to the subject's distinguished name when the
                    // friendly name is empty. Path holds the serial number string rather than a
                    // file path, and IsFromWindowsStore marks the origin.
                    certificate = new CertificateModel(
                        string.IsNullOrEmpty(selectedCert.FriendlyName) ? selectedCert.SubjectName.Name : selectedCert.FriendlyName,
                        selectedCert)
                    { Path = selectedCert.GetSerialNumberString(), IsFromWindowsStore = true };
                }
            }
            catch (Exception)
            { }

            // Any exception while opening the store or picking is swallowed and leaves certificate
            // null, so the method ends silently, as it does when the user selects nothing.
            if (certificate == null)
                return;

            CreateCertificateStarted?.Invoke(this, null);

            await Task.Run(() =>
            {
                // Store certificates are saved with a null password.
                if (_certificateService.SaveCertificate(certificate, null))
                {
                    _certificateService.MakeCertificateDefault(certificate);
                }
            });

            CreateCertificateFinish?.Invoke(this, null);
        }
    }
}
