/*
 * Backs the library screen by building three document categories (recent, templates, signed) from
 * the library item service and keeping them in step through pub/sub events. It opens PDFs chosen
 * in the library, in a file dialog, passed as a navigation parameter or opened from outside. Every
 * open goes through TryOpenFile, which enforces a cap on open documents, loads the file,
 * watermarks it in evaluation mode and publishes DocumentOpenedEvent. DocumentClosedEvent lowers
 * the shared open-document counter. At construction it also checks the licence expiry date, and
 * may show a warning and switch the licence to lite mode.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Extensions;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Signatures;
using Ixnetec.SignPro.Services.Watermark;
using Ixnetec.SignPro.ViewModels.Dialogs;
using Ixnetec.SignPro.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.ViewModels.PageComponents.MainPage
{
    public class LibraryViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The key navigation callers must use to pass a file to open.
        /// </summary>
        public const string OpenFileParameterKeyName = "OpenFilePath";

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Counts documents this view model has published as opened, minus received close events.
        /// TryOpenFile compares it with _maxNumOpenDocuments.
        /// </summary>
        private int _numOpenDocuments;
        private readonly IRegionManager _regionManager;
        private readonly ILicenseService _licenceService;
        private readonly IPdfWatermarker<Patagames.Pdf.Net.PdfDocument> _waterMarkMaker;
        private readonly ISignatureReader<Patagames.Pdf.Net.PdfDocument> _signatureReader;
        private readonly ILibraryItemService _libraryItemService;
        private readonly IPdfDocumentService _documentService;
        private readonly ISignatureSettingsService _signatureSettingsService;
        private DelegateCommand _browseFilesCommand;
        private bool _isShowingCertificateWarning;
        private DelegateCommand _updateLicenseCommand;
        private DateTime _licenseExpiryDate;

        /// <summary>
        /// When the counter reaches this limit, TryOpenFile shows a message containing this number
        /// instead of opening the file.
        /// </summary>
        private const int _maxNumOpenDocuments = 20;

        public DateTime LicenseExpiryDate
        {
            get => _licenseExpiryDate;
            set
            {
                _licenseExpiryDate = value;
                RaisePropertyChanged(nameof(LicenseExpiryDate));
            }
        }

        /// <summary>
        /// Both commands are created on first access and reused afterwards.
        /// </summary>
        public DelegateCommand BrowseFilesCommand => _browseFilesCommand ?? (_browseFilesCommand = new DelegateCommand(BrowseFiles));
        public ICommand UpdateLicenseCommand => _updateLicenseCommand ?? (_updateLicenseCommand = new DelegateCommand(UpdateLicense));
        public LibraryCategoryViewModel[] Categories { get; set; }

        public LibraryViewModel(
            IEventAggregator eventAggregator, IRegionManager regionManager,
            ILicenseService licenceService, IPdfWatermarker<Patagames.Pdf.Net.PdfDocument> waterMarkMaker, 
            ISignatureReader<Patagames.Pdf.Net.PdfDocument> signatureReader, ILibraryItemService libraryItemService, IPdfDocumentService documentService, 
            ISignatureSettingsService signatureSettingsService
            )
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _licenceService = licenceService;
            _waterMarkMaker = waterMarkMaker;
            _signatureReader = signatureReader;
            _libraryItemService = libraryItemService;
            _documentService = documentService;
            _signatureSettingsService = signatureSettingsService;

            // Categories are built once here from stored items. Later changes arrive through
            // LibraryItemUpdatedEvent and the delete handler.
            Categories = GetItemsByCategory(eventAggregator);

            eventAggregator.GetEvent<LibraryItemUpdatedEvent>().Subscribe(OnLibraryItemUpdated);
            eventAggregator.GetEvent<LibraryItemSelectedEvent>().Subscribe(OnLibraryItemSelected);
            eventAggregator.GetEvent<PdfDocumentOpenedExternallyEvent>().Subscribe(OpenFileExternally);
            eventAggregator.GetEvent<OpenFileInvokedEvent>().Subscribe(BrowseFiles);
            // Each close event decrements the counter, with no lower bound.
            eventAggregator.GetEvent<DocumentClosedEvent>().Subscribe(DocumentClosedEvent => _numOpenDocuments--);
            eventAggregator.GetEvent<DeleteDocumentFromLibraryEvent>().Subscribe(OnDocumentDeleted);

            SetupLicenseNotifications();
        }

        private void OnDocumentDeleted(string path)
        {
            // Only an explicit true from the confirmation dialog deletes. False or null cancels.
            var result = DisplayPopupHelper.DisplayForValueResult<bool>(nameof(MessageDialogView), new MessageDialogInfo
            {
                Title = Resources.DeleteItemMessageTitle,
                Message = Resources.DeleteItemMessage,
                PrimaryButtonText = Resources.OK,
                SecondButtonText = Resources.Cancel
            });
            if (result == true)
            {
                _libraryItemService.TryDelete(path);
                foreach (LibraryCategoryViewModel category in Categories)
                {
                    // Categories that do not hold the path are left unchanged, because removing
                    // the null returned by FirstOrDefault finds nothing. Each category then
                    // refreshes its matched documents.
                    category.Documents.Remove(category.Documents.FirstOrDefault(d => d.Path == path));
                    category.RefreshMatchedDocuments();
                }
            }
        }

        private void BrowseFiles()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".pdf",
                AddExtension = true,
                Filter = "Portable Document Format (*.pdf)|*.pdf",
                Multiselect = true
            };

            // Several files can be picked, and OpenSelectedFiles opens them in dialog order.
            if (openFileDialog.ShowDialog() == true)
            {
                OpenSelectedFiles(openFileDialog.FileNames);
            }

            // Tracked even when the dialog is cancelled.
            Client.TrackEvent("BrowsingFiles", "LibraryView");
        }

        private void UpdateLicense()
        {
            _eventAggregator.GetEvent<UpdateLicenseRequestedEvent>().Publish();
            // The warning banner is hidden as soon as the update request is published.
            IsShowingCertificateWarning = false;
        }

        /// <summary>
        /// Each category wraps the service's items for it in LibraryItemViewModel. The array order
        /// is Recent, Templates, SignedDocuments.
        /// </summary>
        private LibraryCategoryViewModel[] GetItemsByCategory(IEventAggregator eventAggregator)
        {
            var recentItems = new LibraryCategoryViewModel(eventAggregator)
            {
                Category = LibraryCategory.Recent,
                Documents = new System.Collections.ObjectModel.ObservableCollection<LibraryItemViewModel>
                (
                    _libraryItemService.GetLibraryItemsForCategory(LibraryCategory.Recent).Select(i => new LibraryItemViewModel(i))
                )
            };

            var templates = new LibraryCategoryViewModel(eventAggregator)
            {
                Category = LibraryCategory.Templates,
                Documents = new System.Collections.ObjectModel.ObservableCollection<LibraryItemViewModel>
                (
                    _libraryItemService.GetLibraryItemsForCategory(LibraryCategory.Templates).Select(i => new LibraryItemViewModel(i))
                )
            };

            var signedItems = new LibraryCategoryViewModel(eventAggregator)
            {
                Category = LibraryCategory.SignedDocuments,
                Documents = new System.Collections.ObjectModel.ObservableCollection<LibraryItemViewModel>
                (
                    _libraryItemService.GetLibraryItemsForCategory(LibraryCategory.SignedDocuments).Select(i => new LibraryItemViewModel(i))
                )
            };

            return new[]
            {
                recentItems,
                templates,
                signedItems,
            };
        }

        /// <summary>
        /// For each category: if the item is absent and the category is the event's category or
        /// Recent, it is added. If present there, it is updated to the new category. If present
        /// anywhere else, it is removed. For example, an item moving to SignedDocuments is updated
        /// in Recent, added to SignedDocuments, and removed from Templates if it was there.
        /// </summary>
        private void OnLibraryItemUpdated(LibraryItemUpdatedEventArgs e)
        {
            foreach (var category in Categories)
            {
                var alreadyHasItem = category?.Documents.FirstOrDefault(d => d.Path == e.Item.Path);
                var isCurrentCategory = category.Category == e.Category;
                var isRecent = category.Category == LibraryCategory.Recent;

                if (alreadyHasItem == null && (isCurrentCategory || isRecent))
                {
                    // An empty collection is replaced by a new one holding the item instead of
                    // being appended to.
                    if (!category.Documents.Any())
                        category.Documents = new System.Collections.ObjectModel.ObservableCollection<LibraryItemViewModel> { new LibraryItemViewModel(e.Item) };
                    else
                        category.Documents.Add(new LibraryItemViewModel(e.Item));
                }
                else if (alreadyHasItem != null && (isCurrentCategory || isRecent))
                {
                    alreadyHasItem.Update(e.Category);
                }
                else if (alreadyHasItem != null && !isCurrentCategory && !isRecent)
                {
                    category.Documents.Remove(alreadyHasItem);
                }
                // Every category is flagged for re-sorting, whether or not it changed.
                category.ShouldRepeatSorting = true;
            }
        }

        private async void OnLibraryItemSelected(LibraryItemViewModel item) => await TryOpenFile(item.Path, item.Model.Category);

        private async void OpenFileExternally(string path) => await TryOpenFile(path);

        private void SetupLicenseNotifications()
        {
            if (!_licenceService.LicenceExpiry.HasValue)
                return;

            LicenseExpiryDate = _licenceService.LicenceExpiry.Value;
            // Whole days from today's midnight to the expiry moment, which is negative once
            // expired. An expiry exactly 14 days ahead gives 14, which passes
            // ShouldDisplayNotification.
            var daysLeft = (LicenseExpiryDate - DateTime.Now.Date).Days;

            if (!ShouldDisplayNotification(daysLeft))
                return;

            var lastShownCertificateWarrning = Properties.Settings.Default.LastShownCertificateWarrning.ShownAt;

            // For an expired licence, the warning is not repeated if it was last shown after the
            // expiry moment. Otherwise the licence is switched to lite mode before showing it.
            if (LicenseExpiryDate < DateTime.Now)
            {
                if (lastShownCertificateWarrning > LicenseExpiryDate)
                    return;

                _licenceService.ToLiteMode();
            }

            // Records when the warning was shown and which licence string it concerned, for the
            // expired-licence check on later runs.
            Properties.Settings.Default.LastShownCertificateWarrning = new CertificateWarningModel
            {
                ShownAt = DateTime.Now,
                CertificateString = _licenceService.LicenceString
            };
            IsShowingCertificateWarning = true;
        }

        /// <summary>
        /// True for seven or fewer days, including negative values after expiry, and for exactly
        /// 14, 30 or 365 days. For example, 8 gives false, 14 gives true and 15 gives false.
        /// </summary>
        private bool ShouldDisplayNotification(int daysLeft)
        {
            var twoWeeks = daysLeft == 14;
            var oneMonth = daysLeft == 30;
            var oneYear = daysLeft == 365;

            return daysLeft <= 7 || twoWeeks || oneMonth || oneYear;
        }

        /// <summary>
        /// Files open one at a time. The loop stops at the first false, which TryOpenFile returns
        /// only when the cap is reached or the path is null.
        /// </summary>
        private async void OpenSelectedFiles(string[] fileNames)
        {
            foreach (string file in fileNames)
            {
                var success = await TryOpenFile(file);
                if (!success) break;
            }
        }

        private bool _isLoadingDocument;
        public bool IsShowingCertificateWarning {
            get { return _isShowingCertificateWarning; }
            set
            {
                _isShowingCertificateWarning = value;
                RaisePropertyChanged(nameof(IsShowingCertificateWarning));
            }
        }
        public bool IsLoadingDocument {
            get { return _isLoadingDocument; }
            set {
                SetProperty(ref _isLoadingDocument, value);
            }
        }

        /// <summary>
        /// Returns false only for the open-document cap or a null path. A failed load or deleted
        /// entry still returns true, so OpenSelectedFiles continues with the next file.
        /// </summary>
        private async Task<bool> TryOpenFile(string path, LibraryCategory category = LibraryCategory.Recent)
        {
            if (_numOpenDocuments >= _maxNumOpenDocuments)
            {
                DisplayPopupHelper.Display(nameof(MessageDialogView), new MessageDialogInfo
                {
                    Title = Resources.FullAppName,
                    Message = string.Format(Resources.LibraryMaxNumOpenDocumentsMessage, _maxNumOpenDocuments),
                    PrimaryButtonText = Resources.OK
                });
                return false;
            }
            
            if (path == null)
                return false;
            // The loading indicator is turned on only when the file exists, so a missing file
            // shows no spinner.
            IsLoadingDocument = File.Exists(path);
            // The service returns the document (possibly null) and a flag saying whether the
            // library entry for a missing file was deleted. It tries up to five times.
            var result = await _documentService.LoadOrDeleteMissing(path, maxAttempts: 5);
            PdfDocumentModel doc = result.Item1;
            bool documentDeleted = result.Item2;

            if (doc != null)
            {
                var document = new PdfDocumentViewModel(doc, path, _documentService)
                {
                    EventAggregator = _eventAggregator
                };

                // In continuous-signing mode an already signed document is not published or
                // counted. The user is warned instead.
                if (_signatureSettingsService.DefaultPdfDocumentMode == PdfDocumentMode.ContinuouseSigning && document.IsSigned)
                {
                    this.IsLoadingDocument = false;
                    document.WarnSignedDocumentOnModeChange();
                }
                else 
                {
                    // Evaluation mode is standard functionality with watermarks.
                    if (_licenceService.LicenceStatus == LicenceStatus.Evaluation)
                        _waterMarkMaker.AddWatermark(doc.Document, Resources.EvaluationModeWatermarkText, System.Globalization.CultureInfo.CurrentUICulture.LCID);
                    // The counter grows only for published documents, matching the decrement on
                    // close. IsLoadingDocument stays set here; OnNavigatedTo clears it.
                    _numOpenDocuments++;
                    _eventAggregator.GetEvent<DocumentOpenedEvent>().Publish(document);                    
                }
            }
            else {
                this.IsLoadingDocument = false;
            }

            if (documentDeleted)
            {
                _libraryItemService.TryDelete(path);
                // OnLibraryItemSelected is detached while entries for the deleted path are removed
                // from every category, then reattached. Selection events raised in between
                // therefore do not reach it.
                _eventAggregator.GetEvent<LibraryItemSelectedEvent>().Unsubscribe(OnLibraryItemSelected);
                foreach (LibraryCategoryViewModel libraryCategory in Categories)
                {
                    libraryCategory.Documents.Remove(libraryCategory.Documents.FirstOrDefault(d => d.Path == path));
                }
                _eventAggregator.GetEvent<LibraryItemSelectedEvent>().Subscribe(OnLibraryItemSelected);
            }

            return true;
        }

        /// <summary>
        /// Returns null for a null or missing path or a failed load. Unlike TryOpenFile, it neither
        /// counts nor publishes the document.
        /// </summary>
        private async Task<PdfDocumentViewModel> OpenFile(string path, LibraryCategory category = LibraryCategory.Recent)
        {
            if (path == null || !File.Exists(path))
                return null;

            PdfDocumentViewModel document = null;
            var doc = await _documentService.Load(path, maxAttempts: 5);
            if (doc != null)
            {
                document = new PdfDocumentViewModel(doc, path, _documentService)
                {
                    EventAggregator = _eventAggregator
                };
            }
            return document;
        }

        /// <summary>
        /// Clears the loading flag, records the screen view, and opens a non-empty path passed
        /// under OpenFileParameterKeyName.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsLoadingDocument = false;
            Client.TrackScreenView("LibraryView");

            if (navigationContext.Parameters.ContainsKey(OpenFileParameterKeyName))
            {
                var path = navigationContext.Parameters[OpenFileParameterKeyName].ToString();

                if (!string.IsNullOrEmpty(path))
                {
                    await TryOpenFile(path);
                }
            }
        }


        /// <summary>
        /// Returning true makes Prism reuse this existing instance for every navigation to the
        /// view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
