/*
 * Backs the key and certificate settings tab: it lists the certificates held by the certificate
 * service and flags the one whose path equals the stored default path. It adds certificates from a
 * PKCS#12 file, from the current user's Windows personal store or from a creation dialog, and each
 * is saved through the service before it joins AvailableCertificates. A CollectionChanged handler
 * makes an added certificate the default while no default path exists. Initialize prunes the
 * file-system store off the UI thread and removes the returned paths on the dispatcher. The
 * setters of SelectedCertificate and of the two progress flags refresh command availability.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Ixnetec.SignPro.Extensions;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.ViewModels.Dialogs;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
    using Settings = Ixnetec.SignPro.Properties.Settings;

    public class KeyCertificateTabViewModel : BindableBase
    {
        private readonly ICertificateService _certificateService;
        private readonly IFileSystemStoreService _fileSystemStoreService;

        /// <summary>
        /// Indicates whether selected signing certificated may be changed by the user.
        /// </summary>
        public bool CanChangeCertificate
        {
            get => _canChangeCertificate; 
            // Set only by the constructor from DisableSigningCertificateSettingsUI; the
            // SelectedCertificate setter also raises its change notification, so bindings re-read
            // it on every selection.
            private set => SetProperty(ref _canChangeCertificate, value);
        }

        /// <summary>
        /// The constructor attaches the collection-changed handler to the instance it assigns here,
        /// and the other methods work on the backing field. A collection assigned later through
        /// this setter would not carry that handler.
        /// </summary>
        public ObservableCollection<CertificateViewModel> AvailableCertificates
        {
            get => _availableCertificates;
            set => SetProperty(ref _availableCertificates, value);
        }

        private ObservableCollection<CertificateViewModel> _availableCertificates;
        private ICommand _deleteSelectedCertificateCommand;
        private DelegateCommand _makeSelectedCertificateDefaultCommand;
        private CertificateViewModel _selectedCertificate;
        private TaskRelayCommand _createNewCertificateCommand;
        private ICommand _browseCertificatesCommand;
        private DelegateCommand _browseWindowsStoreCertificatesCommand;
        private bool _isCreatingNewCertificateInProgress;
        private bool _isWindowsStoreOpened;
        private bool _canChangeCertificate;

        public bool IsCreatingNewCertificateInProgress
        {
            get => _isCreatingNewCertificateInProgress;
            private set
            {
                // Only CanExecuteChanged is raised here. That is what makes the create command
                // re-check its predicate, `!IsCreatingNewCertificateInProgress`, so it greys out
                // while a creation runs.
                _isCreatingNewCertificateInProgress = value;
                CreateNewCertificateCommand.RaiseCanExecuteChanged();
            }
        }

        public CertificateViewModel SelectedCertificate
        {
            get => _selectedCertificate;
            set
            {
                // After the selection is stored, the make-default command re-queries
                // CanMakeCertificateDefault, which depends on the newly selected item's IsDefault.
                SetProperty(ref _selectedCertificate, value);
                MakeSelectedCertificateDefaultCommand?.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(CanChangeCertificate));
            }
        }

        public ICommand DeleteSelectedCertificateCommand
        {
            get => _deleteSelectedCertificateCommand;
            set => SetProperty(ref _deleteSelectedCertificateCommand, value);
        }

        public DelegateCommand MakeSelectedCertificateDefaultCommand
        {
            get => _makeSelectedCertificateDefaultCommand;
            set => SetProperty(ref _makeSelectedCertificateDefaultCommand, value);
        }

        public TaskRelayCommand CreateNewCertificateCommand
        {
            get => _createNewCertificateCommand;
            set => SetProperty(ref _createNewCertificateCommand, value);
        }


        public ICommand BrowseCertificatesCommand
        {
            get => _browseCertificatesCommand;
            set => SetProperty(ref _browseCertificatesCommand, value);
        }

        public DelegateCommand BrowseWindowsStoreCertificatesCommand
        {
            get => _browseWindowsStoreCertificatesCommand;
            set => SetProperty(ref _browseWindowsStoreCertificatesCommand, value);
        }

        /// <summary>
        /// True while the Windows store selection dialog is open; its setter re-evaluates the
        /// browse-store command, so that command cannot be started a second time meanwhile.
        /// </summary>
        private bool IsWindowsStoreOpened
        {
            get => _isWindowsStoreOpened;
            set
            {
                _isWindowsStoreOpened = value;
                BrowseWindowsStoreCertificatesCommand.RaiseCanExecuteChanged();
            }
        }

        public KeyCertificateTabViewModel(ICertificateService certificateService, IFileSystemStoreService fileSystemStoreService)
        {
            // Read once: CanChangeCertificate does not follow later changes to this setting.
            CanChangeCertificate = !Settings.Default.DisableSigningCertificateSettingsUI;

            _certificateService = certificateService;
            _fileSystemStoreService = fileSystemStoreService;

            // Fetched once before the projection, so every certificate is compared against the
            // same path; a certificate whose Path equals it gets IsDefault true and all others
            // false.
            string defaultCertificatePath = _certificateService.GetDefaultCertificatePath();
            AvailableCertificates =
                new ObservableCollection<CertificateViewModel>(_certificateService.GetCertificates()
                    .Select(c => new CertificateViewModel(c) {IsDefault = c.Path == defaultCertificatePath }));
            // Subscribed after the initial fill, so the certificates loaded here do not go through
            // the auto-default logic; only later additions do.
            _availableCertificates.CollectionChanged += OnAvailableCertificatesCollectionChanged;

            DeleteSelectedCertificateCommand = new DelegateCommand(DeleteSelectedCertificate);
            MakeSelectedCertificateDefaultCommand = new DelegateCommand(MakeSelectedCertificateDefault, CanMakeCertificateDefault);
            CreateNewCertificateCommand = new TaskRelayCommand(CreateNewCertificate, () => !IsCreatingNewCertificateInProgress);
            BrowseCertificatesCommand = new DelegateCommand(BrowseCertificates);
            BrowseWindowsStoreCertificatesCommand = new DelegateCommand(BrowseWindowsStoreCertificates, () => !IsWindowsStoreOpened);
        }

        /// <summary>
        /// CleanFileSystemStore runs on a thread-pool thread. An empty result returns without
        /// touching the dispatcher; otherwise the matching entries are removed inside
        /// Dispatcher.InvokeAsync, so the bound collection is changed on the UI thread.
        /// </summary>
        public Task Initialize()
        {
            return Task.Run(async () =>
            {
                List<string> obsoletePaths = _certificateService.CleanFileSystemStore().ToList();
                if (obsoletePaths.Count == 0)
                {
                    return;
                }

                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    foreach (string path in obsoletePaths)
                    {
                        // Entries are matched by Model.Path, and only the first match per path is
                        // removed; a returned path with no entry in the list is ignored.
                        CertificateViewModel certificateViewModel =
                            _availableCertificates.FirstOrDefault(c => c.Model.Path == path);
                        if (certificateViewModel != null)
                        {
                            _availableCertificates.Remove(certificateViewModel);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Only Add is handled. When the service already reports a non-empty default path, the new
        /// item is left alone. Otherwise the first new item is made default both in the service and
        /// in its view model, so the first certificate added while no default exists becomes the
        /// default. Only NewItems[0] is considered, which fits the single-item Add calls in this
        /// class.
        /// </summary>
        private void OnAvailableCertificatesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (!string.IsNullOrEmpty(_certificateService.GetDefaultCertificatePath()))
                    {
                        break;
                    }

                    if (e.NewItems[0] is CertificateViewModel certificateViewModel)
                    {
                        _certificateService.MakeCertificateDefault(certificateViewModel.Model);
                        certificateViewModel.IsDefault = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// Any exception inside the try leaves newCertificateModel null, so nothing is saved or
        /// listed. The progress flag is reset after the try/catch on both paths.
        /// </summary>
        private void BrowseWindowsStoreCertificates()
        {
            CertificateModel newCertificateModel = null;

            try
            {
                // Set before the store is opened so the command stays disabled while the modal
                // selection dialog is up.
                IsWindowsStoreOpened = true;
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                // FindByTimeValid with DateTime.Now keeps certificates whose validity period
                // covers the current time. The second filter keeps those whose key usage includes
                // digital signature. The false arguments return matches without a chain-validity
                // check.
                X509Certificate2Collection certificateList = store.Certificates
                    .Find(X509FindType.FindByTimeValid, DateTime.Now, false)
                    .Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                X509Certificate2Collection certificates =
                    X509Certificate2UI.SelectFromCollection(certificateList,
                        Resources.WindowsStoreSelectKeyTitle, Resources.WindowsStoreSelectKeyMessage,
                        X509SelectionFlag.SingleSelection);
                store.Close();
                // An empty selection, for example when the user cancels the dialog, leaves
                // newCertificateModel null.
                if (certificates.Count > 0)
                {
                    X509Certificate2 x509Certificate2 = certificates[0];
                    // The display name is FriendlyName, or the subject name when FriendlyName is
                    // empty. The serial number string serves as Path, which Initialize and the
                    // default-path comparison match on.
                    newCertificateModel = new CertificateModel(
                        string.IsNullOrEmpty(x509Certificate2.FriendlyName) ? x509Certificate2.SubjectName.Name : x509Certificate2.FriendlyName,
                        x509Certificate2)
                    {
                        Path = x509Certificate2.GetSerialNumberString(),
                        IsFromWindowsStore = true
                    };
                }
            }
            catch (Exception)
            {
            }

            IsWindowsStoreOpened = false;
            if (newCertificateModel == null)
            {
                return;
            }

            // When SaveCertificate returns false the list stays unchanged; when it returns true,
            // the Add may also make this certificate the default through the collection-changed
            // handler.
            if (_certificateService.SaveCertificate(newCertificateModel))
            {
                _availableCertificates.Add(new CertificateViewModel(newCertificateModel));
            }

        }

        private void BrowseCertificates()
        {
            // The configured directory has environment variables expanded and is created if
            // absent, so the file dialog can start in it.
            string defaultDirectory =
                Environment.ExpandEnvironmentVariables(Settings.Default.DefaultCertificateDirectory);
            if (!Directory.Exists(defaultDirectory))
            {
                Directory.CreateDirectory(defaultDirectory);
            }

            OpenFileDialog fileDialog = new OpenFileDialog
            {
                DefaultExt = ".p12, .pfx",
                Multiselect = false,
                Filter = "PKCS#12 files (*.p12;*.pfx)|*.p12;*.pfx",
                InitialDirectory = defaultDirectory
            };
            // ShowDialog returns a nullable bool, and both null and false skip the import.
            if (fileDialog.ShowDialog() ?? false)
            {
                const int maximumPasswordAttempts = 5;

                SecureString password;
                // LoadCertificate gets the limit of 5 password attempts and hands back the
                // password through the out parameter. That password, together with the chosen file
                // path, is passed on to SaveCertificate.
                X509Certificate2 certificate = _certificateService.LoadCertificate(fileDialog.FileName, out password, maximumPasswordAttempts);

                // Validate refuses a null certificate, and also a certificate that is already
                // stored, for which it shows a message first.
                if (!Validate(certificate))
                {
                    return;
                }

                // check dates
                if (DateTime.Now > certificate.NotAfter)
                {
                    // A certificate whose NotAfter lies before the current local time is refused
                    // with a message and is not saved.
                    MessageDialogInfo info = new MessageDialogInfo
                    {
                        Title = Resources.FullAppName,
                        Message = Resources.ExpiredCertificateMessage,
                        PrimaryButtonText = Resources.OK
                    };
                    DisplayPopupHelper.Display("MessageDialogView", info, false);
                    return;
                }

                CertificateModel newCertificateModel = new CertificateModel(certificate.GetSafeName(), certificate);
                if (_certificateService.SaveCertificate(newCertificateModel, password, fileDialog.FileName))
                {
                    _availableCertificates.Add(new CertificateViewModel(newCertificateModel));
                }
            }
        }

        /// <summary>
        /// The duplicate check compares thumbprints against the service's current list rather than
        /// AvailableCertificates; a null list counts as no duplicates.
        /// </summary>
        private bool Validate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return false;
            }

            var localCertificates = _certificateService.GetCertificates();
            var isAlreadyAdded = localCertificates?.Any(x => x.Thumbprint == certificate.Thumbprint) ?? false;

            if (isAlreadyAdded)
            {
                var info = new MessageDialogInfo
                {
                    Title = Resources.CertificateAlreadyAddedTitle,
                    Message = Resources.CertificateAlreadyAddedMessage,
                    PrimaryButtonText = Resources.OK
                };
                DisplayPopupHelper.Display("MessageDialogView", info, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null dialog result returns before the in-progress flag is set. Creation, saving and
        /// the optional import into the Windows store run on the thread pool. The import happens
        /// only after a successful save, and the task yields null when saving failed.
        /// </summary>
        private async Task CreateNewCertificate()
        {
            CreateCertificateViewModel viewModel =
                DisplayPopupHelper.DisplayForResult<CreateCertificateViewModel>("CreateCertificateView");
            if (viewModel == null)
            {
                return;
            }

            IsCreatingNewCertificateInProgress = true;

            Task<CertificateModel> createCertificateTask = Task.Run(() =>
            {
                CertificateModel newCertificateModel = _certificateService.CreateCertificate(
                    viewModel.KeyName,
                    viewModel.FullName,
                    viewModel.Department,
                    viewModel.Organization,
                    viewModel.Location,
                    viewModel.Country,
                    viewModel.StateProvince,
                    viewModel.ValidityPeriod);

                bool successfullySavedCertificate = _certificateService.SaveCertificate(newCertificateModel, viewModel.Password);

                if (successfullySavedCertificate && viewModel.ShouldImportToCertificateStore)
                {
                    _certificateService.ImportCertificateToWindowsStore(newCertificateModel);
                }

                return successfullySavedCertificate ? newCertificateModel : null;
            });

            //Let user see the progress ring for at least 0.75s (for better UX).
            await Task.WhenAll(Task.Delay(750), createCertificateTask);

            // Result does not block, because WhenAll has already completed the task. A null result
            // adds nothing.
            CertificateModel certificateModel = createCertificateTask.Result;
            if (certificateModel != null)
            {
                AvailableCertificates.Add(new CertificateViewModel(certificateModel));
            }

            IsCreatingNewCertificateInProgress = false;
        }

        /// <summary>
        /// True only when a certificate is selected and it is not already the default; with no
        /// selection, `null == false` evaluates to false.
        /// </summary>
        private bool CanMakeCertificateDefault()
        {
            return SelectedCertificate?.IsDefault == false;
        }

        /// <summary>
        /// Every listed certificate is cleared before the selected one is flagged, so only the
        /// selected entry stays marked as default. The command is then re-evaluated because the
        /// selected item's IsDefault changed.
        /// </summary>
        private void MakeSelectedCertificateDefault()
        {
            if (SelectedCertificate == null)
            {
                return;
            }

            _certificateService.MakeCertificateDefault(SelectedCertificate.Model);
            foreach (CertificateViewModel certificate in _availableCertificates)
            {
                certificate.IsDefault = false;
            }

            SelectedCertificate.IsDefault = true;
            MakeSelectedCertificateDefaultCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The certificate is deleted through the service first and then removed from the list. The
        /// resulting Remove notification is ignored by the collection-changed handler.
        /// </summary>
        private void DeleteSelectedCertificate()
        {
            if (SelectedCertificate == null)
            {
                return;
            }

            _certificateService.DeleteCertificate(SelectedCertificate.Model);
            _availableCertificates.Remove(SelectedCertificate);
        }
    }
}
