/*
 * Runs the main page of the app: it keeps the list of opened PDF documents and the one shown, and
 * wires the title-bar commands for save, share, rotate, undo, redo and navigation. Other parts
 * drive it through event-aggregator events for opening, closing, signing, app closing, license
 * update and item loading. Those handlers change the list, the current document and two busy
 * flags. Setting CurrentPdfDocument sends the content region to the document view and refreshes
 * the Save and Rotate commands. Both busy flags, IsDocumentSaving and
 * IsLoadingDocumentRendableItems, are always followed by a SaveCommand.RaiseCanExecuteChanged
 * call, because CanSave reads them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Ixnetec.SignPro.Behaviors;
using Ixnetec.SignPro.Exceptions;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.Services.Rotation;
using Ixnetec.SignPro.ViewModels.Dialogs;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;
using Ixnetec.SignPro.Views.PageComponents.MainPage;

namespace Ixnetec.SignPro.ViewModels.Pages
{
    public class MainPageViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly ILibraryItemService _libraryItemService;
        private readonly IMailClientService _mailClientService;
        private readonly PdfiumPageRotationService _rotationService;

        private DelegateCommand _goToSettingCommand;
        private DelegateCommand<bool?> _saveCommand;
        private DelegateCommand _shareCommand;
        private DelegateCommand _goToLibraryCommand;
        private DelegateCommand _rotateCommand;
        private DelegateCommand _openFileCommand;
        private DelegateCommand _undoCommand;
        private DelegateCommand _redoComand;

        private PdfDocumentViewModel _currentPdfDocument;

        /// <summary>
        /// True only while the quit confirmation in OnApplicationClosing is on screen; false at all
        /// other times.
        /// </summary>
        private bool _shouldHighlightUnsavedDocuments;

        public bool ShouldHighlightUnsavedDocuments
        {
            get => _shouldHighlightUnsavedDocuments;
            private set => SetProperty(ref _shouldHighlightUnsavedDocuments, value);
        }

        /// <summary>
        /// Shown document; null after GoToLibrary, and it may still point to a closed document
        /// after the last one is closed.
        /// </summary>
        public PdfDocumentViewModel CurrentPdfDocument
        {
            get => _currentPdfDocument;
            set
            {
                // The return value of SetProperty is not checked, so the lines below run even when
                // the same document is set again, which means the navigation is requested again.
                SetProperty(ref _currentPdfDocument, value);

                // Save and Rotate are re-evaluated here because CanSave and CanRotate both read
                // this property.
                SaveCommand.RaiseCanExecuteChanged();
                RotateCommand.RaiseCanExecuteChanged();

                if (value != null)
                {
                    // The document is passed under the assembly-qualified name of
                    // PdfDocumentViewModel, so the receiving view model must read it back with
                    // that same key.
                    var parameters = new NavigationParameters
                    {
                        {
                            typeof(PdfDocumentViewModel).AssemblyQualifiedName,
                            CurrentPdfDocument
                        }
                    };

                    _regionManager.RequestNavigate(
                        Regions.MainPageContentRegion,
                        nameof(DocumentSignAndFillView),
                        parameters);
                }

                // CanRotate is a computed property with no backing field, so its change has to be
                // raised here by hand.
                RaisePropertyChanged(nameof(CanRotate));
            }
        }

        /// <summary>
        /// Go to library command.
        /// </summary>
        public DelegateCommand GoToLibraryCommand =>
            _goToLibraryCommand ?? (_goToLibraryCommand = new DelegateCommand(GoToLibrary));

        /// <summary>
        /// The parameter selects quick save: only true passes true to Save; null and false both
        /// pass false.
        /// </summary>
        public DelegateCommand<bool?> SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand<bool?>(SaveFile, CanSave));

        /// <summary>
        /// Order matters: LoadDocument keeps a reopened file at its old position, and
        /// NavigateUponClosing picks the next document by index.
        /// </summary>
        public ObservableCollection<PdfDocumentViewModel> OpenedPdfDocuments { get; } =
            new ObservableCollection<PdfDocumentViewModel>();

        private bool _isDocumentSaving;

        /// <summary>
        /// Raised by SaveFile before its first await and cleared in its finally block, so CanSave
        /// disables Save for the whole save.
        /// </summary>
        public bool IsDocumentSaving
        {
            get => _isDocumentSaving;
            set => SetProperty(ref _isDocumentSaving, value);
        }

        private bool _isLoadingDocumentRendableItems;

        /// <summary>
        /// Driven only by the LoadDocumentRendableItemsStarted and Ended events; while true,
        /// CanSave blocks saving.
        /// </summary>
        public bool IsLoadingDocumentRendableItems
        {
            get => _isLoadingDocumentRendableItems;
            set => SetProperty(ref _isLoadingDocumentRendableItems, value);
        }

        /// <summary>
        /// Rotation needs a document and is refused once that document is signed.
        /// </summary>
        public bool CanRotate => CurrentPdfDocument != null && !CurrentPdfDocument.IsSigned;

        /// <summary>
        /// Share file command.
        /// </summary>
        public DelegateCommand ShareCommand =>
            _shareCommand ?? (_shareCommand = new DelegateCommand(Share));

        /// <summary>
        /// Go to settings command.
        /// </summary>
        public DelegateCommand GoToSettingCommand =>
            _goToSettingCommand ?? (_goToSettingCommand = new DelegateCommand(GoToSetting));

        public DelegateCommand RotateCommand =>
            _rotateCommand ?? (_rotateCommand = new DelegateCommand(RotateDocument, CanRotateCommandExecute));

        public DelegateCommand OpenFileCommand =>
            _openFileCommand ?? (_openFileCommand = new DelegateCommand(OpenFile));

        /// <summary>
        /// Undo and redo are asked of the document shown; its view model keeps the history.
        /// </summary>
        public DelegateCommand UndoCommand =>
            _undoCommand ?? (_undoCommand = new DelegateCommand(() => _eventAggregator.GetEvent<UndoRequestedEvent>().Publish()));

        /// <summary>
        /// Same as UndoCommand: redo is only published as an event, and this class keeps no
        /// history.
        /// </summary>
        public DelegateCommand RedoCommand =>
            _redoComand ?? (_redoComand = new DelegateCommand(() => _eventAggregator.GetEvent<RedoRequestedEvent>().Publish()));

        /// <summary>
        /// The subscriptions are made once here, so each handler below runs for the whole lifetime
        /// of this instance.
        /// </summary>
        public MainPageViewModel(
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            ILibraryItemService libraryItemService,
            IMailClientService mailClientService,
            PdfiumPageRotationService rotationService)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _libraryItemService = libraryItemService;
            _mailClientService = mailClientService;
            _rotationService = rotationService;

            eventAggregator.GetEvent<DocumentOpenedEvent>().Subscribe(LoadDocument);
            eventAggregator.GetEvent<DocumentClosedEvent>().Subscribe(CloseDocument);
            // The event payload is ignored; signing only changes whether rotation is allowed, so
            // RotateCommand is re-evaluated.
            eventAggregator.GetEvent<DocumentSignedEvent>().Subscribe(_ => RotateCommand.RaiseCanExecuteChanged());
            eventAggregator.GetEvent<ApplicationClosingEvent>().Subscribe(OnApplicationClosing);
            eventAggregator.GetEvent<UpdateLicenseRequestedEvent>().Subscribe(OpenLicenceUpdateDialog);
            eventAggregator.GetEvent<RequestHasOpenedDocumentsEvent>().Subscribe(PublishHasOpenedDocumentsEvent);
            eventAggregator.GetEvent<LoadDocumentRendableItemsStartedEvent>().Subscribe(
                OnLoadDocumentRendableItemsStarted);
            eventAggregator.GetEvent<LoadDocumentRendableItemsEndedEvent>().Subscribe(
                OnLoadDocumentRendableItemsEnded);
        }

        private void GoToSetting()
        {
            _regionManager?.RequestNavigate(Regions.MainRegion, "SettingsPage");
        }

        private bool CanRotateCommandExecute()
        {
            return CanRotate;
        }

        /// <summary>
        /// An async void command, so all failures of Save are handled inside it. The busy flag is
        /// set before the await so the Save button is disabled at once and a second click cannot
        /// start a second save.
        /// </summary>
        private async void SaveFile(bool? isQuickSave)
        {
            IsDocumentSaving = true;
            SaveCommand.RaiseCanExecuteChanged();

            _eventAggregator.GetEvent<DocumentSavingStartedEvent>().Publish();

            try
            {
                // Example: a null parameter gives HasValue false, so Save(false) runs. CanSave
                // keeps this command off when there is no document.
                await CurrentPdfDocument.Save(isQuickSave.HasValue && isQuickSave.Value);

                // DocumentSavingEndedEvent is published on both the success and the failure path,
                // so listeners of the started event always get a matching end.
                _eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
                // Undo history is cleared only after a successful save; a failed save keeps it.
                _eventAggregator.GetEvent<ClearUndoRedoServiceEvent>().Publish();
            }
            catch
            {
                _eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
                // The null-conditional on Title keeps the error dialog from throwing if the
                // document was cleared during the await.
                DisplayPopupHelper.Display(
                    ViewNames.MessageDialogView,
                    new MessageDialogInfo
                    {
                        Title = Resources.SaveFileFailedGenericTitle,
                        Message = string.Format(Resources.SaveFileFailedGenericMessage, CurrentPdfDocument?.Title),
                        PrimaryButtonText = Resources.OK
                    },
                    true);
            }
            finally
            {
                IsDocumentSaving = false;
                // The flag is reset before this call, so CanSave sees the new value and enables
                // Save again.
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The command parameter is ignored; only the document and the two busy flags decide.
        /// </summary>
        private bool CanSave(bool? value)
        {
            return CurrentPdfDocument != null 
                && !IsDocumentSaving
                && !IsLoadingDocumentRendableItems;
        }

        private async void Share()
        {
            // The mail gets the file on disk, so unsaved edits are saved first. The document's own
            // TrySaveDocument shows the mandatory-save message, and a false result stops sharing.
            if (CurrentPdfDocument.HasChanges)
            {
                bool couldSaveDocument = await CurrentPdfDocument.TrySaveDocument(
                    Resources.SharingMandatorySaveMessage,
                    true);

                if (!couldSaveDocument)
                {
                    return;
                }
            }

            try
            {
                Client.TrackEvent("SharingDocument", "SignAndFillView", null);
                // OriginalFilePath is attached, not an in-memory copy, which is why the save above
                // has to come first.
                _mailClientService.Attach(CurrentPdfDocument.OriginalFilePath);
                _mailClientService.CreateMail(null, null);
            }
            catch (NoMailClientException)
            {
                DisplayPopupHelper.Display(
                    ViewNames.MessageDialogView,
                    new MessageDialogInfo
                    {
                        Title = Resources.NoMailClientMessageTitle,
                        Message = Resources.NoMailClientMessage,
                        PrimaryButtonText = Resources.OK
                    },
                    false);
            }
        }

        /// <summary>
        /// Answers RequestHasOpenedDocumentsEvent and is also called after each open and close,
        /// with true when the list is not empty.
        /// </summary>
        private void PublishHasOpenedDocumentsEvent()
        {
            _eventAggregator.GetEvent<HasOpenedDocumentsEvent>().Publish(OpenedPdfDocuments.Any());
        }

        /// <summary>
        /// Pending changes are saved through the local TrySaveDocument first; a refusal or a
        /// failure stops the rotation.
        /// </summary>
        private async void RotateDocument()
        {
            if (CurrentPdfDocument.HasChanges)
            {
                bool couldSaveDocument = await TrySaveDocument();

                if (!couldSaveDocument)
                {
                    return;
                }
            }

            Client.TrackEvent("RotatingDocument", "SignAndFillView", null);

            // All pages get the same Rotate.Rotate270 value through the service.
            _rotationService.RotateAllPagesClockwise(CurrentPdfDocument.Document, Rotate.Rotate270);
            // The rotation itself is marked as an unsaved change, so later closing or sharing
            // prompts for a save.
            CurrentPdfDocument.HasChanges = true;
            foreach (var page in CurrentPdfDocument.Document.Pages)
            {
                // The page objects are disposed before RaiseDocumentUpdated, so whatever handles
                // that update works on fresh pages rather than these ones.
                page.Dispose();
            }
            CurrentPdfDocument.RaiseDocumentUpdated();
        }

        /// <summary>
        /// Returns true only when the dialog result is exactly true and Save(false) reports
        /// success. Any other dialog result, or a false from Save, returns false. An exception
        /// shows the generic save-failure dialog and also returns false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TrySaveDocument()
        {
            try
            {
                if (DisplayPopupHelper.DisplayForValueResult<bool>(
                    ViewNames.MessageDialogView,
                    new MessageDialogInfo
                    {
                        Title = Resources.QuitWithoutSavingDialogTitle,
                        Message = string.Format(Resources.SaveBeforeRotateDialog, CurrentPdfDocument.Title),
                        PrimaryButtonText = Resources.OK,
                        SecondButtonText = Resources.Cancel
                    }) == true)
                {
                    var saved = await CurrentPdfDocument.Save(false);
                    if (!saved)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch
            {
                DisplayPopupHelper.Display(
                    ViewNames.MessageDialogView,
                    new MessageDialogInfo
                    {
                        Title = Resources.SaveFileFailedGenericTitle,
                        Message = string.Format(Resources.SaveFileFailedGenericMessage, CurrentPdfDocument.Title),
                        PrimaryButtonText = Resources.OK
                    },
                    true);

                return false;
            }
        }

        /// <summary>
        /// The main page does not pick files itself; it only publishes the request.
        /// </summary>
        private void OpenFile()
        {
            _eventAggregator.GetEvent<OpenFileInvokedEvent>().Publish();
        }

        /// <summary>
        /// Opens Settings with TabOperation.PrepareLicenseUpdate under
        /// SettingsPageViewModel.TabOperationKeyName. SettingsPageViewModel reads that key when it
        /// is navigated to.
        /// </summary>
        private void OpenLicenceUpdateDialog()
        {
            var parameters = new NavigationParameters
            {
                { SettingsPageViewModel.TabOperationKeyName, TabOperation.PrepareLicenseUpdate }
            };

            _regionManager?.RequestNavigate(
                Regions.MainRegion,
                "SettingsPage",
                parameters);
        }

        /// <summary>
        /// Runs only when at least one open document has changes. The primary button is Cancel, and
        /// e.Cancel is set when the result is anything but false. So only the second button (OK)
        /// lets the app close; a dismissed dialog keeps it open.
        /// </summary>
        private void OnApplicationClosing(CancelEventArgs e)
        {
            if (OpenedPdfDocuments.Any(vm => vm.HasChanges))
            {
                ShouldHighlightUnsavedDocuments = true;
                e.Cancel = DisplayPopupHelper.DisplayForValueResult<bool>(
                    ViewNames.MessageDialogView,
                    new MessageDialogInfo
                    {
                        Title = Resources.QuitWithoutSavingDialogTitle,
                        Message = Resources.QuitWithoutSavingDialogMessage,
                        PrimaryButtonText = Resources.Cancel,
                        SecondButtonText = Resources.OK
                    }) != false;

                ShouldHighlightUnsavedDocuments = false;
            }
        }

        /// <summary>
        /// The Started and Ended handlers toggle the loading flag and refresh Save, so saving stays
        /// off while a document's items load.
        /// </summary>
        private void OnLoadDocumentRendableItemsStarted()
        {
            IsLoadingDocumentRendableItems = true;
            SaveCommand.RaiseCanExecuteChanged();
        }

        private void OnLoadDocumentRendableItemsEnded()
        {
            IsLoadingDocumentRendableItems = false;
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The document is cleared first so Save and Rotate are disabled. The setter does not
        /// navigate on null, so the Library navigation below is the only one.
        /// </summary>
        private void GoToLibrary()
        {
            CurrentPdfDocument = null;
            _regionManager.RequestNavigate(Ixnetec.SignPro.Framework.Regions.MainPageContentRegion, "Library");
        }

        /// <summary>
        /// Documents match by OriginalFilePath. Example: with [A, B, C] open, reopening B finds
        /// index 1, removes the old B and inserts the new one at 1, giving [A, B', C]. Setting
        /// CurrentPdfDocument then shows it.
        /// </summary>
        private void LoadDocument(PdfDocumentViewModel pdfDocument)
        {
            var docAlreadyOpened = OpenedPdfDocuments.FirstOrDefault(p => p.OriginalFilePath == pdfDocument.OriginalFilePath);

            if (docAlreadyOpened == null)
            {
                OpenedPdfDocuments.Add(pdfDocument);
            }
            else
            {
                var indexOfOpened = OpenedPdfDocuments.IndexOf(docAlreadyOpened);
                OpenedPdfDocuments.Remove(docAlreadyOpened);
                OpenedPdfDocuments.Insert(indexOfOpened, pdfDocument);
            }

            CurrentPdfDocument = pdfDocument;
            PublishHasOpenedDocumentsEvent();
        }

        private void CloseDocument(DocumentClosedEventArgs documentClosedEventArgs)
        {
            var pdfDocument = documentClosedEventArgs.PdfDocumentViewModel;
            var shouldDisplayPrompt = documentClosedEventArgs.ShouldPromptSaveChanges;

            // The prompt shows only for changed documents when the caller asks for it. As in
            // OnApplicationClosing, any result but false, including Cancel or a dismissed dialog,
            // keeps the document open.
            if (pdfDocument.HasChanges
                && shouldDisplayPrompt
                && DisplayPopupHelper.DisplayForValueResult<bool>(
                    ViewNames.MessageDialogView,
                    new MessageDialogInfo
                    {
                        Title = Resources.QuitWithoutSavingDialogTitle,
                        Message = string.Format(Resources.SaveDialogMessageSingleFile, pdfDocument.Title),
                        PrimaryButtonText = Resources.Cancel,
                        SecondButtonText = Resources.OK
                    }) != false)
                return;

            // Both indexes are taken before RemoveAt, because removing shifts the later items. A
            // document not in the list gives -1 and skips both the removal and the reselection.
            var indexOfClosed = OpenedPdfDocuments.IndexOf(pdfDocument);
            var indexOfCurrent = OpenedPdfDocuments.IndexOf(CurrentPdfDocument);

            if (indexOfClosed > -1)
            {
                OpenedPdfDocuments.RemoveAt(indexOfClosed);
            }

            // The current document is only replaced when it was the one just closed; otherwise
            // the user stays on the document they were viewing.
            if (indexOfClosed > -1 && indexOfCurrent == indexOfClosed)
            {
                NavigateUponClosing(indexOfClosed);
            }

            PublishHasOpenedDocumentsEvent();

            // When set, the view showing this document is removed from the content region and its
            // document disposed. Without it, only the list entry goes.
            if (documentClosedEventArgs.ShouldCloseDocument)
            {

                var mainRegion = _regionManager.Regions[Regions.MainPageContentRegion];
                DocumentSignAndFillViewModel pdfDocView = null;
                // The lambda sets pdfDocView as a side effect of the search. After a miss it may
                // still hold the view model of the last view checked, so the removal below checks
                // the search result, not that variable.
                var pdfView = mainRegion.Views.FirstOrDefault(x =>
                        {
                            if (x is DocumentSignAndFillView dsfa)
                            {
                                pdfDocView = dsfa.DataContext as DocumentSignAndFillViewModel;
                                if (pdfDocView?.OpenedDocument == pdfDocument)
                                {
                                    return true;
                                }
                            }

                            return false;
                        }
                    ) as DocumentSignAndFillView;

                // Both checks are needed: pdfView is the real search result, and pdfDocView is
                // what gets disposed.
                if (pdfView != null && pdfDocView != null)
                {
                    mainRegion.Remove(pdfView);

                    pdfDocView.OpenedDocument.Dispose();
                }
            }

            // Runs on every close that passes the prompt, whether or not anything was disposed,
            // and undo history is then cleared.
            GC.Collect();
            _eventAggregator.GetEvent<ClearUndoRedoServiceEvent>().Publish();
        }

        /// <summary>
        /// Called after removal with the old index. Example: closing B from [A, B, C] leaves [A,
        /// C], and index 1 picks A at index 0. Closing A at index 0 picks the new first item.
        /// Closing the last document goes to Library, and CurrentPdfDocument is left unchanged.
        /// </summary>
        private void NavigateUponClosing(int indexOfRemovedDoc)
        {
            if (indexOfRemovedDoc > 0)
            {
                CurrentPdfDocument = OpenedPdfDocuments[indexOfRemovedDoc - 1];
            }
            else if (OpenedPdfDocuments.Any())
            {
                CurrentPdfDocument = OpenedPdfDocuments[indexOfRemovedDoc];
            }
            else
            {
                _regionManager.RequestNavigate(Regions.MainPageContentRegion, "Library");
            }
        }

        /// <summary>
        /// Fills the title-bar region with the main page buttons and passes this instance under its
        /// assembly-qualified type name, so those buttons bind to these commands.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Client.TrackScreenView(ViewNames.MainPageView);
            var parameters = new NavigationParameters
            {
                { typeof(MainPageViewModel).AssemblyQualifiedName, this }
            };

            _regionManager?.RequestNavigate(
                Regions.MainTitleBarRegion,
                ViewNames.MainPageTitleBarButtons,
                parameters);
        }

        /// <summary>
        /// Always true, so Prism reuses this instance, with its open documents, when the main page
        /// is navigated to again.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Nothing is released on leaving, so opened documents survive a trip to Settings.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
