/*
 * Backs one open PDF in the viewer. It holds the document model, tracks unsaved edits through
 * form-field events, and keeps a read handle on the source file so the file stays locked while
 * open. Saving runs as a chain: BeginSaving lets handlers veto, a destination is chosen, Saving is
 * raised and the code waits on DocumentSavingCompleted. The document service then writes the file,
 * and a fresh view model loaded from it is published with DocumentOpenedEvent, carrying over the
 * view state. Closing and reopening are announced through the Prism event aggregator, and printing
 * goes through a Windows Forms print dialog that refuses certain PDF printers.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Unity;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Printing;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Ixnetec.SignPro.Controls.SignProPdfViewer;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.ViewModels.Dialogs;
using EventArgs = System.EventArgs;
using DrawingPrinting = System.Drawing.Printing;
using WindowsForms = System.Windows.Forms;
using Microsoft.Win32;
using Patagames.Pdf.Net.BasicTypes;
using IOPath = System.IO.Path;
using Patagames.Pdf.Net.Controls.WinForms;
using Patagames.Pdf.Net;

namespace Ixnetec.SignPro.ViewModels
{
    public class PdfDocumentViewModel : BindableBase, IDisposable
    {
        #region Private Fields

        private DelegateCommand _closeDocumentCommand;
        private DelegateCommand _printDocumentCommand;

        /// <summary>
        /// Null until a mode is assigned; TrySave copies it into the reloaded instance after a
        /// save.
        /// </summary>
        private PdfDocumentMode? _documentMode;
        private bool _hasChanges;
        private PdfDocumentModel _documentModel;
        /// <summary>
        /// Path the document came from, or the literal "API", for which no file lock is taken and
        /// no Title notification is raised.
        /// </summary>
        private string _originalFilePath;
        private readonly IPdfDocumentService _documentService;

        /// <summary>
        /// Read handle on OriginalFilePath that blocks writers while the document is open; it is
        /// released before saving over the same path and on Dispose.
        /// </summary>
        private Stream _fileStream;
        private bool _isNewlyOpened;
        private double _verticalScrollingOffset;
        private SignAndFillManipulationMode _manipulationMode;
        private double _zoom;

        #endregion Private Fields

        #region Properties

        public event EventHandler DocumentUpdated;

        /// <summary>
        /// Raised even when no destination was chosen; Save then awaits DocumentSavingCompleted, so
        /// the write only proceeds once a handler sets that task's result to true.
        /// </summary>
        public event EventHandler<CancelEventArgs> Saving;

        /// <summary>
        /// Raised when the dialog was cancelled or DocumentSavingCompleted resulted in false; a
        /// failed write inside the service does not raise it.
        /// </summary>
        public event EventHandler<EventArgs> SavingFailed;

        /// <summary>
        /// First event of a save; any handler setting Cancel stops the save before a dialog is
        /// shown.
        /// </summary>
        public event EventHandler<CancelEventArgs> BeginSaving;

        /// <summary>
        /// Raised on the reloaded view model after a successful save, not on the instance that
        /// started the save, so handlers attached here do not receive it.
        /// </summary>
        public event EventHandler<CancelEventArgs> Saved;

        protected virtual void OnDocumentUpdated()
        {
            DocumentUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSaving(CancelEventArgs e) => Saving?.Invoke(this, e);

        protected virtual void OnSavingFailed(EventArgs e) => SavingFailed?.Invoke(this, e);

        protected virtual void OnBeginSaving(CancelEventArgs e) => BeginSaving?.Invoke(this, e);

        protected virtual void OnSaved(CancelEventArgs e) => Saved?.Invoke(this, e);

        /// <summary>
        /// Both commands are created on first access and the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand CloseDocumentCommand => _closeDocumentCommand ?? (_closeDocumentCommand = new DelegateCommand(CloseDocument));

        public DelegateCommand PrintDocumentCommand => _printDocumentCommand ?? (_printDocumentCommand = new DelegateCommand(Print));

        /// <summary>
        /// Filled by Unity property injection; CloseDocument and TrySave dereference it, so it must
        /// be set before either runs.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public PdfDocument Document => DocumentModel?.Document;

        /// <summary>
        /// Example: a title "Report" with DisplayDocTitle false or absent yields the file name; the
        /// stored title wins only when it is non-blank and that flag is true.
        /// </summary>
        public string Title
        {
            get 
            {                
                //get ViewerPreferences->DisplayDocTitle value if exists
                bool isDisplayDocTitleEnabled = Document.Root.TryGetValue<PdfTypeBoolean>("ViewerPreferences.DisplayDocTitle")?.Value ?? false;
                //check if the Title property exists, otherwise return the FileName
                if (!String.IsNullOrWhiteSpace(Document?.Title))
                {
                    if (isDisplayDocTitleEnabled)
                    {
                        return Document.Title; //returns the title stored into PdfDocument
                    }
                }
                return _documentService.GetFileName(OriginalFilePath); //fail-safe: return the filename
            }
        }

        public bool IsSigned => DocumentModel?.IsSigned ?? false;

        public SecureString DocumentPassword
        {
            get => DocumentModel?.DocumentPassword;
        }

        public string OriginalFilePath
        {
            get => _originalFilePath;
            private set
            {
                _originalFilePath = value;
                // do not lock a file when opened through the API
                if (value != "API")
                {
                    // File.Open throws if the path cannot be opened for reading, so an unreadable
                    // path makes this setter, and the constructor, fail.
                    LockFile(value);
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        public PdfDocumentMode? DocumentMode
        {
            get => _documentMode;
            set => SetProperty(ref _documentMode, value);
        }

        public double VerticalScrollingOffset
        {
            get => _verticalScrollingOffset;
            set => SetProperty(ref _verticalScrollingOffset, value);
        }
        public bool IsNewlyOpened
        {
            get => _isNewlyOpened;
            set => SetProperty(ref _isNewlyOpened, value);
        }
        public SignAndFillManipulationMode ManipulationMode
        {
            get => _manipulationMode;
            set => SetProperty(ref _manipulationMode, value);
        }
        public double Zoom
        {
            get => _zoom;
            set => SetProperty(ref _zoom, value);
        }

        public bool HasChanges
        {
            get => _hasChanges;
            set => SetProperty(ref _hasChanges, value);
        }

        public PdfDocumentModel DocumentModel
        {
            get => _documentModel;
            set
            {
                // The FieldChanged handler moves from the old document to the new one, so edits in
                // a replaced document stop marking this view model as changed.
                if (_documentModel?.Document != null)
                {
                    _documentModel.Document.FormFill.FieldChanged -= OnFormFieldChanged;                    
                }
                
                _documentModel = value;
                
                RaisePropertyChanged(nameof(Document));

                if (_documentModel?.Document != null)
                {
                    _documentModel.Document.FormFill.FieldChanged += OnFormFieldChanged;                    
                }

                // a new instance of PdfDocument is created
                // in a following situation:
                // 1. A document is reloaded after saving
                // 2. A document is reloaded after performing
                //    a signing session in writing modes.
                // This resets the HasChanges value to false. 
                // It needs to be set to true for any of the
                // these cases to start again.
                HasChanges = true;
            }
        }

        /// <summary>
        /// Save replaces this with a new instance on every attempt before raising Saving, so
        /// handlers always complete the one for the current attempt.
        /// </summary>
        public TaskCompletionSource<bool> DocumentSavingCompleted { get; set; }

        #endregion Properties

        public PdfDocumentViewModel(PdfDocumentModel documentModel, string originalFilePath, IPdfDocumentService documentService)
        {
            AutoMeasurement.Client.TrackScreenView("PdfDocumentView");
            
            DocumentModel = documentModel;
            OriginalFilePath = originalFilePath;
            // Assigning DocumentModel above sets HasChanges to true, so this reset has to come
            // after it for a freshly opened document to start unchanged.
            HasChanges = false;
            _documentService = documentService;
            _isNewlyOpened = true;
            // Starts as NaN; TrySave passes whatever value it holds to the reloaded instance.
            Zoom = double.NaN;
        }

        #region Public Methods
        public void Print()
        {
            AutoMeasurement.Client.TrackEvent("PrintingDocument", "SignAndFillView", null);
            try
            {
                PdfFieldHelper.EnsureAllFieldsAreSaved(Document);

                // Pages print at actual size and centred, with the left and top margins cleared
                // below.
                PdfPrintDocument printDocument = new PdfPrintDocument(Document, 0)
                {
                    DocumentName = Title,
                    PrintSizeMode = PrintSizeMode.ActualSize,
                    AutoCenter = true,
                };
                printDocument.DefaultPageSettings.Margins.Left = 0;
                printDocument.DefaultPageSettings.Margins.Top = 0;

                // The dialog offers the current page and page ranges but no selection; UseEXDialog
                // requests the newer Windows dialog style.
                System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog
                {
                    AllowCurrentPage = true,
                    AllowSomePages = true,
                    AllowSelection = false,
                    UseEXDialog = true,
                    Document = printDocument
                };

                var printResult = printDialog.ShowDialog();
                if (printResult == WindowsForms.DialogResult.OK)
                {//user selected print (clicked OK on print dialog) and not cancelled
                    var printerName = printDocument.PrinterSettings.PrinterName;//get Printer name

                    string printer_driver_name = "";
                    // The driver lookup is best-effort: on any failure the name stays empty, and
                    // only the printer-name comparison can block printing.
                    try
                    {
                        PrintServer ps = new LocalPrintServer();
                        PrintQueue pq = ps.GetPrintQueue(printerName);
                        printer_driver_name = pq.QueueDriver.Name;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Exception in Print() #1: {ex.Message}");
                        /*IGNORE EXCEPTION*/ }

    //if user selected print using sign pro PDF printer driver or sign pro PDF printer then show error message box
                    if (printerName == "sign pro PDF" || (printer_driver_name.Trim().Length > 0 && printer_driver_name.Contains("novaPDF")))
                    {//does not print and show error Send only unsigned PDF to Ixnetec sign pro PDF printer
                        // In this branch the error dialog replaces printing entirely, and nothing
                        // is sent to the printer.
                        DisplayPopupHelper.Display("MessageDialogView",
                                new MessageDialogInfo
                                {
                                    Title = Resources.PrintErrorMsg2,
                                    Message = Resources.PrintErrorMsg1,
                                    PrimaryButtonText = Resources.OK
                                }, shouldClose: true);
                    }
                    else
                    {//call the print method if not sign pro printer
                        printDocument.Print();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while preparing or printing is only traced; the caller gets no
                // result or exception.
                Trace.WriteLine($"Exception in Print() #2: {ex.Message}");
                /*IGNORE ANY OTHER EXCEPTION & DOES NOT PRINT*/
            }
        }

        public void WarnSignedDocumentOnModeChange() 
        {
            // Informational only: the dialog's return value is discarded, and the document mode is
            // not touched here.
            DisplayPopupHelper.DisplayForValueResult<bool>(
                "MessageDialogView",
                new MessageDialogInfo
                {
                    Title = Resources.SignedModeSwitchWarningTitle,
                    Message = Resources.SignedModeSwitchWarningMessage,
                    PrimaryButtonText = Resources.OK
                }, true);
        }

        public async Task<bool> TrySaveDocument(string displayedMessage, bool shouldCloseDocument = true)
        {
            var shouldSave = DisplayPopupHelper.DisplayForValueResult<bool>(
                "MessageDialogView",
                new MessageDialogInfo
                {
                    Title = Resources.MandatorySaveTitle,
                    Message = displayedMessage,
                    PrimaryButtonText = Resources.OK,
                    SecondButtonText = Resources.Cancel
                }, true);
            // A null result, meaning the dialog closed without a choice, counts as declining. Save
            // runs with isQuickSave false, so the user always picks a path, and after a successful
            // write the current document is announced closed with shouldCloseDocument passed
            // through.
            if (!shouldSave.GetValueOrDefault() || !await Save(false, shouldCloseDocument))
            {
                return false;
            }
            return true;
        }

        public async Task<bool> Save(bool isQuickSave, bool shouldCloseDocument = true)
        {
            AutoMeasurement.Client.TrackEvent("SavingDocument", "SignAndFillView", null);
            // A missing document or a BeginSaving veto ends the save before any dialog is shown or
            // any later event is raised.
            if (Document == null || !AreAllFormsValid())
            {
                return false;
            }
            bool hasDestinationPath = TryGetDestinationPath(isQuickSave, out string saveDocPath);
            DocumentSavingCompleted = new TaskCompletionSource<bool>();
            OnSaving(new CancelEventArgs());
            if (!hasDestinationPath
              // Wait for all INotifyPropertyChanged events to reach our form
              // field view models before we save the Pdf file.
              || !await DocumentSavingCompleted.Task)
            {
                OnSavingFailed(new EventArgs());
                return false;
            }
            // TrySave hands back the reloaded view model, which is null only when the write
            // failed.
            var (saveSucceeded, savedDocumentViewModel) = await TrySave(saveDocPath, isQuickSave, shouldCloseDocument);
            if (saveSucceeded)
            {
                savedDocumentViewModel?.OnSaved(new CancelEventArgs());
            }
            return saveSucceeded;
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Raises Document even though the instance is unchanged, so bindings re-read the
        /// document's content.
        /// </summary>
        public void RaiseDocumentUpdated()
        {
            OnDocumentUpdated();
            RaisePropertyChanged(nameof(Document));

        }
        #endregion Internal Methods

        #region Private Methods

        private void CloseDocument() => CloseDocument(promptSaveChanges: true);

        /// <summary>
        /// Only publishes DocumentClosedEvent; removing or disposing the view is left to
        /// subscribers. After a successful save-as, promptSaveChanges is passed as false.
        /// </summary>
        private void CloseDocument(bool promptSaveChanges, bool shouldCloseDocument = true)
        {
            EventAggregator.GetEvent<DocumentClosedEvent>().Publish(new DocumentClosedEventArgs
            {
                PdfDocumentViewModel = this,
                ShouldPromptSaveChanges = promptSaveChanges,
                ShouldCloseDocument = shouldCloseDocument
            });
        }

        private void LockFile(string filePath)
        {
            // FileShare.Read lets other processes read the file but makes any open for writing
            // fail while this stream exists. Each call replaces _fileStream with a new handle.
            _fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        private void UnlockFile()
        {
            // Frees the handle so the service can overwrite the original path; the field keeps the
            // disposed stream until LockFile reassigns it.
            _fileStream?.Dispose();
        }

        /// <summary>
        /// Any form-field edit in the current document marks unsaved changes; within this class
        /// only the constructor sets HasChanges back to false.
        /// </summary>
        private void OnFormFieldChanged(object sender, EventArgs e) => HasChanges = true;

        private bool GetDialogResponse(WindowsForms.SaveFileDialog dialog)
        {
            if (dialog.ShowDialog() != WindowsForms.DialogResult.OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every BeginSaving handler receives the same args object, so a single handler setting
        /// Cancel is enough to fail validation.
        /// </summary>
        private bool AreAllFormsValid()
        {
            CancelEventArgs canceler = new CancelEventArgs();
            OnBeginSaving(canceler);
            if (canceler.Cancel == true)
            { return false; }
            return true;
        }

        private bool TryGetDestinationPath(bool isQuickSave, out string destinationPath)
        {
            // Quick save writes in place unless the original path contains the temp folder path.
            // Example: GetTempPath "C:\Temp\" gives "C:\Temp", so "C:\Temp\a.pdf" goes to the
            // dialog while "D:\Docs\a.pdf" is overwritten directly.
            if (isQuickSave && 
                !OriginalFilePath.Contains(IOPath.GetDirectoryName(IOPath.GetTempPath())))
            {
                destinationPath = OriginalFilePath;
                return true;
            }
            // The dialog opens in the configured save folder with environment variables expanded,
            // proposes the original file name, and adds .pdf when the extension is missing.
            WindowsForms.SaveFileDialog saveFileDialog1 = new WindowsForms.SaveFileDialog()
            {
                DefaultExt = ".pdf",
                AddExtension = true,
                Filter = "Portable Document Format (*.pdf)|*.pdf",
                InitialDirectory = Environment.ExpandEnvironmentVariables(Settings.Default.DocumentsSaveLocation),
                FileName = IOPath.GetFileName(OriginalFilePath)
            };
            using (saveFileDialog1)
            {
                if (!GetDialogResponse(saveFileDialog1))
                {
                    // Cancelling returns an empty path and false; Save then still raises Saving,
                    // followed by SavingFailed.
                    destinationPath = string.Empty;
                    return false;
                }
                destinationPath = saveFileDialog1.FileName;
            }
            return true;
        }

        private async Task<(bool, PdfDocumentViewModel savedViewModel)> TrySave(string destinationPath, bool isQuickSave, bool shouldCloseDocument = true)
        {
            PdfDocumentViewModel savedDocument = null;
            // unlock the document path if we want to save on itself
            if (destinationPath == OriginalFilePath)
            {
                // Without this, the service could not write over the file this instance holds
                // open.
                UnlockFile();
            }
            bool isSavedSuccessfully = _documentService.TrySave(DocumentModel, destinationPath);
            if (isSavedSuccessfully)
            {                
                // The saved file is reopened with the same password, with up to five load retries,
                // and wrapped in a new view model. That object is built with new, so the
                // aggregator is not injected and is copied along with the view state. Its
                // constructor locks destinationPath and starts with HasChanges false.
                savedDocument = (new PdfDocumentViewModel(await _documentService.Load(destinationPath, DocumentModel.DocumentPassword, maxRetries: 5), destinationPath, _documentService)
                {
                    EventAggregator = EventAggregator,
                    DocumentMode = DocumentMode,
                    IsNewlyOpened = IsNewlyOpened,
                    VerticalScrollingOffset = VerticalScrollingOffset,
                    ManipulationMode = ManipulationMode,
                    Zoom = Zoom
                });
                //if save doc is click then only document is still open after saving as well
                //we don't want to close him, so we raise an additional parameter to avoid closing
                if (!isQuickSave)
                {
                    CloseDocument(promptSaveChanges: false, shouldCloseDocument);
                }
                // Published for quick save and save-as alike; for save-as the old instance is
                // first announced as closed, without a save prompt.
                EventAggregator.GetEvent<DocumentOpenedEvent>().Publish(savedDocument);
            }
            else
            {
                // re-lock the original file if save was unsuccessful                
                LockFile(OriginalFilePath);
            }
            // Callers get the reloaded view model only on success; on failure it is null and the
            // original file has been locked again.
            return (isSavedSuccessfully, savedDocument);
        }

        #endregion Private Methods

        public void Dispose()
        {
            _documentModel.Dispose();
            _documentModel = null;
            // Disposing the stream releases the file lock on OriginalFilePath.
            _fileStream?.Dispose();
            _fileStream = null;
        }
    }
}
