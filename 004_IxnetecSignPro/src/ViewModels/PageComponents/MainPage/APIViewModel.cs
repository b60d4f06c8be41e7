using Microsoft.IdentityModel.Tokens;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Controls.SignProPdfViewer;
using Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Helpers.FormFieldNameGeneration;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Contracts;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.API;
using Ixnetec.SignPro.Services.Annotations;
using Ixnetec.SignPro.Services.Encryption;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Permissions;
using Ixnetec.SignPro.Services.Screens;
using Ixnetec.SignPro.Services.Signatures;
using Ixnetec.SignPro.ViewModels.Dialogs;
using static System.Collections.ObjectModel.CollectionExtensions;
using SignatureFormat = Ixnetec.SignPro.Services.Signatures.SignatureFormat;

namespace Ixnetec.SignPro.ViewModels.PageComponents.MainPage
{
    public class APIViewModel : BindableBase, INavigationAware
    {
        #region Members

        private const string EncryptionCertificateName = "SignProEncryptionCertificate";
        private readonly ISignatureReader<Patagames.Pdf.Net.PdfDocument> _signatureReader;
        private readonly IDocumentSigner<PdfDocumentModel> _documentSigner;
        private readonly ICertificateService _certificateService;
        private readonly IPdfDocumentService _documentService;
        private readonly IScreenManager<System.Windows.Forms.Screen> _screenManager;
        private readonly IPdfPermissionService<PdfDocumentModel> _permissionService;
        private readonly INoteAnnotationService<Patagames.Pdf.Net.PdfDocument> _noteAnnotationService;
        private readonly ITextMarkupAnnotationService<TextMarkupAnnotationInfo> _textMarkupAnnotationService;
        private readonly IInkAnnotationService _inkAnnotationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IEnterpriseAPI<PdfDocumentModel> _enterpriseApi;
        private readonly ILogger _logger;
        private readonly ISignatureSettingsService _signatureSettingsService;
        private readonly IFormFieldService<PdfDocumentModel> _formFieldService;
        private readonly IFieldUniqueNameGenerator<FormFieldType, INameConflictAware> _formFieldNameGenerator;
        private readonly RadioButtonGroupNameManager _radioButtonGroupManager;
        private readonly RadioButtonChoiceValueManager _radioButtonChoiceValueManager;
        private ObservableCollection<TextCommentAnnotationViewModel> _textAnnotations = new ObservableCollection<TextCommentAnnotationViewModel>();
        private ObservableCollection<TextMarkupAnnotationInfo> _markupAnnotations = new ObservableCollection<TextMarkupAnnotationInfo>();
        private ObservableCollection<UnsignedFieldViewModel> _unsignedFields = new ObservableCollection<UnsignedFieldViewModel>();
        private ObservableCollection<SignedFieldViewModel> _signedFields = new ObservableCollection<SignedFieldViewModel>();
        private ObservableCollection<IInkAnnotationInfo> _inkAnnotations = new ObservableCollection<IInkAnnotationInfo>();

        private SignAndFillManipulationMode _manipulationMode;
        private DelegateCommand _loadedCommand;
        private DelegateCommand _goToAboutCommand;
        private DelegateCommand _apiSaveCommand;
        private DelegateCommand<TextMarkupAnnotationInfo> _deleteTextMarkupAnnotation;
        private DelegateCommand<IEnumerable<TextMarkupAnnotationInfo>> _addTextMarkupAnnotation;
        private DelegateCommand<TextCommentAnnotationCreationRequestEventArgs> _createAnnotationCommand;
        private DelegateCommand<TextCommentAnnotationViewModel> _saveCommentCommand;
        private DelegateCommand<TextCommentAnnotationViewModel> _deleteCommentCommand;
        private DelegateCommand<TextCommentAnnotationViewModel> _resetCommentCommand;
        private DelegateCommand<InkStrokeEventArgs> _inkStrokeAddedCommand;
        private DelegateCommand<IUnsignedFieldInfo> _signInFieldCommand;
        private DelegateCommand<InPlaceSigningRequestedEventArgs> _inPlaceSignCommand;
        private DelegateCommand<IInkAnnotationInfo> _eraseInkCommand;
        private PdfDocumentViewModel _openedDocument;
        private System.Windows.Media.Color _selectedDrawingColor;
        private bool _hasSignPermission;
        private bool _hasAnnotatePermission;
        private bool _hasFormFillPermission;
        private bool _isSigningInProgress;
        private bool _allowManualSignatures;
        private bool _saveReady;
        private GridLength _showDocumentPane;
        private bool _showAnnotation;
        private ObservableCollection<IFormFieldInfo> _formFields;
        private CertificationLevel _signatureCertificateLevel;
        private double _originalZoom = double.NaN;
        private int _topBarHeight;
        private int _bottomBarHeight;
        private bool _fitWidth;
        private int? _captureExtentX;
        private int? _captureExtentY;
        private bool _isFinishingAPI;

        #endregion Members

        #region Commands

        public DelegateCommand GoToAboutCommand
        {
            get
            {
                return _goToAboutCommand ?? (_goToAboutCommand = new DelegateCommand(GoToAbout));
            }
        }
        public DelegateCommand<InPlaceSigningRequestedEventArgs> InPlaceSignCommand
        {
            get
            {
                return _inPlaceSignCommand ?? (_inPlaceSignCommand = new DelegateCommand<InPlaceSigningRequestedEventArgs>(InPlaceSign));
            }
        }
        public ObservableCollection<IInkAnnotationInfo> InkAnnotations
        {
            get => _inkAnnotations;
            set
            {
                _inkAnnotations = value;
                RaisePropertyChanged(nameof(InkAnnotations));
            }
        }

        /// <summary>
        /// Moves the main window onto the chosen tablet screen, borderless and non-resizable.
        /// Screen bounds are in physical pixels and are scaled to WPF units by the screen's
        /// effective DPI. For example, at 144 DPI the factor is 1.5, so a 1920-pixel width becomes
        /// 1280.
        /// </summary>
        void Loaded()
        {
            if (ApiParams.Configuration.TabletDisplay)
            {
                // An empty TabletSelection falls back to the screen manager's tablet screen. If no
                // screen is found, the window stays where it is.
                var selectedScreen = string.IsNullOrEmpty(ApiParams.Configuration.TabletSelection) ? _screenManager.TabletScreen : FormsScreenManager.SelectScreen(ApiParams.Configuration.TabletSelection);

                if (selectedScreen != null)
                {
                    selectedScreen.GetDpi(W32ScreenImports.DpiType.Effective, out uint dpiX, out uint dpiY);
                    // Only the horizontal DPI is used, for both axes.
                    double dipsPerInch = dpiX / 96.0;

                    Application.Current.MainWindow.Top = selectedScreen.Bounds.Top / dipsPerInch;
                    Application.Current.MainWindow.Left = selectedScreen.Bounds.Left / dipsPerInch;
                    Application.Current.MainWindow.Height = selectedScreen.Bounds.Height / dipsPerInch;
                    Application.Current.MainWindow.Width = selectedScreen.Bounds.Width / dipsPerInch;
                    Application.Current.MainWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
                    ((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow).UseNoneWindowStyle = true;
                    // On a portrait screen, signature capture is limited to 95% of the width and
                    // 30% of the height. For example, 800x1280 gives 760x384. In landscape, the
                    // extents stay null.
                    if (selectedScreen.Bounds.Height > selectedScreen.Bounds.Width)
                    {
                        _captureExtentX = (int)(selectedScreen.Bounds.Width * 0.95);
                        _captureExtentY = (int)(selectedScreen.Bounds.Height * 0.3);
                    }
                }
            }
        }

        public ObservableCollection<IFormFieldInfo> FormFields 
        {  
            get => _formFields;
            set 
            {
                SetProperty(ref _formFields, value, nameof(FormFields));
            }
        }
        public DelegateCommand LoadedCommand
        {
            get
            {
                return _loadedCommand ?? (_loadedCommand = new DelegateCommand(Loaded));
            }
        }
        public DelegateCommand ApiSaveCommand
        {
            get
            {
                return _apiSaveCommand ?? (_apiSaveCommand = new DelegateCommand(StartSave));
            }
        }
        public DelegateCommand<TextCommentAnnotationCreationRequestEventArgs> CreateAnnotationCommand
        {
            get
            {
                return _createAnnotationCommand ?? (_createAnnotationCommand = new DelegateCommand<TextCommentAnnotationCreationRequestEventArgs>(CreateCommentAnnotation));
            }
        }

        public DelegateCommand<IEnumerable<TextMarkupAnnotationInfo>> AddTextMarkupAnnotationsCommand
        {
            get
            {
                return _addTextMarkupAnnotation ?? (_addTextMarkupAnnotation = new DelegateCommand<IEnumerable<TextMarkupAnnotationInfo>>(AddTextMarkupAnnotations));
            }
        }

        public DelegateCommand<TextMarkupAnnotationInfo> DeleteTextMarkupAnnotationCommand
        {
            get
            {
                return _deleteTextMarkupAnnotation ?? (_deleteTextMarkupAnnotation = new DelegateCommand<TextMarkupAnnotationInfo>(RemoveTextMarkupAnnotation));
            }
        }

        public DelegateCommand<TextCommentAnnotationViewModel> SaveCommentCommand
        {
            get
            {
                return _saveCommentCommand ?? (_saveCommentCommand = new DelegateCommand<TextCommentAnnotationViewModel>(SaveComment));
            }
        }

        public DelegateCommand<TextCommentAnnotationViewModel> DeleteCommentCommand
        {
            get
            {
                return _deleteCommentCommand ?? (_deleteCommentCommand = new DelegateCommand<TextCommentAnnotationViewModel>(DeleteComment));
            }
        }

        public DelegateCommand<TextCommentAnnotationViewModel> ResetCommentCommand
        {
            get
            {
                return _resetCommentCommand ?? (_resetCommentCommand = new DelegateCommand<TextCommentAnnotationViewModel>(ResetComment));
            }
        }

        public DelegateCommand<InkStrokeEventArgs> InkStrokeAddedCommand
        {
            get
            {
                return _inkStrokeAddedCommand ?? (_inkStrokeAddedCommand = new DelegateCommand<InkStrokeEventArgs>(AddInkStroke));
            }
        }
        public DelegateCommand<IInkAnnotationInfo> InkStrokeErasedCommand
        {
            get
            {
                return _eraseInkCommand ?? (_eraseInkCommand = new DelegateCommand<IInkAnnotationInfo>(EraseInkStroke));
            }
        }
        public DelegateCommand<IUnsignedFieldInfo> SignInFieldCommand
        {
            get
            {
                return _signInFieldCommand ?? (_signInFieldCommand = new DelegateCommand<IUnsignedFieldInfo>(InitiateSigningInSignatureArea));
            }
        }

        #endregion Commands

        #region Properties
        public PdfDocumentViewModel OpenedDocument
        {
            get => _openedDocument;
            set => SetProperty(ref _openedDocument, value);
        }

        public System.Windows.Media.Color SelectedDrawingColor
        {
            get
            {
                return _selectedDrawingColor;
            }
            set
            {
                SetProperty(ref _selectedDrawingColor, value);
            }
        }

        public List<System.Windows.Media.Color> DrawingColors { get; } = ApplicationColors.Colors;

        public bool HasSignPermission
        {
            get => _hasSignPermission;
            set => SetProperty(ref _hasSignPermission, value);
        }

        public bool HasAnnotatePermission
        {
            get => _hasAnnotatePermission;
            set => SetProperty(ref _hasAnnotatePermission, value);
        }

        public bool HasFormFillPermission
        {
            get => _hasFormFillPermission;
            set => SetProperty(ref _hasFormFillPermission, value);
        }

        public ObservableCollection<TextCommentAnnotationViewModel> TextAnnotations
        {
            get => _textAnnotations;
            private set => SetProperty(ref _textAnnotations, value);
        }

        public ObservableCollection<TextMarkupAnnotationInfo> MarkupAnnotations
        {
            get => _markupAnnotations;
            private set => SetProperty(ref _markupAnnotations, value);
        }

        /// <summary>
        /// Setting the collection recomputes SaveReady: saving is allowed only when no required
        /// unsigned field remains. Adding or removing items afterwards does not recompute it.
        /// </summary>
        public ObservableCollection<UnsignedFieldViewModel> UnsignedFields
        {
            get => _unsignedFields;
            set
            {
                SetProperty(ref _unsignedFields, value);
                if (_unsignedFields.Any(x => x.IsRequired)) SaveReady = false;
                else SaveReady = true;
            }
        }

        public ObservableCollection<SignedFieldViewModel> SignedFields
        {
            get => _signedFields;
            set => SetProperty(ref _signedFields, value);
        }

        public ApiParameterModel ApiParams { get; private set; }
        public bool SaveReady
        {
            get => _saveReady;
            set
            {
                _saveReady = value;
                RaisePropertyChanged(nameof(SaveReady));
            }
        }
        public bool IsFinishingAPI
        {
            get { return _isFinishingAPI; }
            set { SetProperty(ref _isFinishingAPI, value); }
        }

        public bool FitWidth
        {
            get => _fitWidth;
            set
            {
                _fitWidth = value;
                RaisePropertyChanged(nameof(FitWidth));
            }
        }

        public double? ZoomFactor { get; private set; }

        public bool AllowManualSignature
        {
            get { return _allowManualSignatures; }
            set
            {
                _allowManualSignatures = value;
                RaisePropertyChanged(nameof(AllowManualSignature));
            }
        }

        public int TopBarHeight
        {
            get => _topBarHeight;
            set
            {
                _topBarHeight = value;
                RaisePropertyChanged(nameof(TopBarHeight));
            }
        }

        public int BottomBarHeight
        {
            get => _bottomBarHeight;
            set
            {
                _bottomBarHeight = value;
                RaisePropertyChanged(nameof(BottomBarHeight));
            }
        }

        public GridLength ShowDocumentPane
        {
            get => _showDocumentPane;
            set
            {
                _showDocumentPane = value;
                RaisePropertyChanged(nameof(ShowDocumentPane));
            }
        }

        public SignAndFillManipulationMode ManipulationMode
        {
            get { return _manipulationMode; }
            set
            {
                // The early return skips SetProperty for an unchanged value, which SetProperty
                // would skip anyway.
                if (value == _manipulationMode) return;
                SetProperty(ref _manipulationMode, value);
            }
        }
        public bool ShowAnnotation
        {
            get => _showAnnotation;
            set
            {
                _showAnnotation = value;
                RaisePropertyChanged(nameof(ShowAnnotation));
            }
        }
        public bool AutoSave { get; private set; }

        public CertificationLevel SignatureCertificateLevel
        {
            get => _signatureCertificateLevel;
            set => SetProperty(ref _signatureCertificateLevel, value);
        }

        public bool CanUseHandWritingTextRecognition { get; } = true;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Subscribes to the saving events so IsFinishingAPI follows each save. DrawingColors[4]
        /// requires ApplicationColors.Colors to hold at least five entries.
        /// </summary>
        public APIViewModel(INoteAnnotationService<Patagames.Pdf.Net.PdfDocument> noteAnnotationService,
                    ITextMarkupAnnotationService<TextMarkupAnnotationInfo> textMarkupAnnotationService,
                    IInkAnnotationService inkAnnotationService,
                    ISignatureReader<Patagames.Pdf.Net.PdfDocument> signatureReader,
                    IDocumentSigner<PdfDocumentModel> documentSigner,
                    ICertificateService certificateService,
                    IPdfDocumentService documentService,
                    IEventAggregator eventAggregator,
                    IEnterpriseAPI<PdfDocumentModel> enterpriseApi,
                    ILogger logger,
                    ISignatureSettingsService signatureSettingsService,
                    IFormFieldService<PdfDocumentModel> formFieldService,
                    IFieldUniqueNameGenerator<FormFieldType, INameConflictAware> formFieldNameGenerator,
                    IPdfPermissionService<PdfDocumentModel> permissionService,
                    IScreenManager<System.Windows.Forms.Screen>  screenManager)
        {
            _logger = logger;
            _enterpriseApi = enterpriseApi;
            _noteAnnotationService = noteAnnotationService;
            _textMarkupAnnotationService = textMarkupAnnotationService;
            _inkAnnotationService = inkAnnotationService;
            _signatureReader = signatureReader;
            _documentSigner = documentSigner;
            _certificateService = certificateService;
            _signatureSettingsService = signatureSettingsService;
            _documentService = documentService;
            _screenManager = screenManager;
            _permissionService = permissionService;
            SelectedDrawingColor = DrawingColors[4];
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<APIStartedEvent>().Subscribe(StartAPI);
            _formFieldService = formFieldService;
            _eventAggregator.GetEvent<DocumentSavingStartedEvent>().Subscribe(()=> IsFinishingAPI = true);
            _eventAggregator.GetEvent<DocumentSavingEndedEvent>().Subscribe(()=> IsFinishingAPI = false);
            _formFieldNameGenerator = formFieldNameGenerator;
            _radioButtonGroupManager = new RadioButtonGroupNameManager(_formFieldNameGenerator);
            _radioButtonChoiceValueManager = new RadioButtonChoiceValueManager();
            ManipulationMode = SignAndFillManipulationMode.Sign;
        }

        #endregion Constructor

        #region Event Handling

        /// <summary>
        /// Applies the caller's configuration and opens the handed-over document. Bar heights are
        /// fixed: 70 for the top bar and 35 for the bottom bar, 0 when hidden.
        /// </summary>
        private void StartAPI(Tuple<ApiParameterModel, PdfDocumentModel> apiTuple)
        {
            ApiParams = apiTuple.Item1;
            ShowAnnotation = ApiParams.Configuration.ShowAnnotate;
            TopBarHeight = ApiParams.Configuration.ShowTopBar ? 70 : 0;
            BottomBarHeight = ApiParams.Configuration.ShowBottomBar ? 35 : 0;
            ShowDocumentPane = ApiParams.Configuration.ShowDocumentPane ? GridLength.Auto : new GridLength(0);
            FitWidth = ApiParams.Configuration.FitWidth;
            if (!FitWidth)
            {
                // Only a zoom of 10 to 1000 percent is honoured; it is stored as a factor, so 150
                // becomes 1.5. Anything outside that range, or missing, leaves the stored default
                // untouched.
                if (ApiParams.Configuration.ZoomFactor != null && ApiParams.Configuration.ZoomFactor >= 10 && ApiParams.Configuration.ZoomFactor <= 1000)
                {
                    // The previous default is remembered only if one was in use, so StartSave can
                    // restore it. If none was in use, _originalZoom stays NaN and the override is
                    // left in the settings.
                    if (Properties.Settings.Default.IsDefaultZoomUsed)
                    {
                        _originalZoom = Properties.Settings.Default.DefaultDocumentZoom;
                    }
                    Properties.Settings.Default.IsDefaultZoomUsed = true;
                    Properties.Settings.Default.DefaultDocumentZoom = (double)ApiParams.Configuration.ZoomFactor.Value / 100;
                }
            }
            AllowManualSignature = ApiParams.Configuration.ShowManualSignature;
            var openedDocument = new PdfDocumentViewModel(apiTuple.Item2, "API", _documentService)
            {
                EventAggregator = _eventAggregator
            };

            OpenedDocument = openedDocument;

            // Must run before the AutoSave check, because that check reads the unsigned fields
            // loaded here.
            LoadRendableItemsFromDocument();
            AutoSave = false;
            // Auto-save applies when the caller asks for it, or when the top bar (and with it the
            // save button) is hidden, and only if there is at least one required signature field
            // to wait for.
            if (ApiParams.Configuration.AutoSave ||
                (!ApiParams.Configuration.ShowTopBar))
            {
                if (_unsignedFields.Any(x => x.IsRequired))
                    AutoSave = true;
            }

            ResetPermissions();
        }

        /// <summary>
        /// Quits the process with exit code 0 only when finishing succeeds. On an enterprise API
        /// error it shows the message, switches off auto-save and brings the top bar back (70) so
        /// the user can retry by hand. Only EnterpriseApiException is caught here; any other
        /// exception escapes this async void method.
        /// </summary>
        public async void StartSave()
        {
            _eventAggregator.GetEvent<DocumentSavingStartedEvent>().Publish();
            bool ok = true;
            try
            {
                await Task.Run(() => ApiSave());
            }
            catch (Services.Exceptions.EnterpriseApiException ex)
            {
                _logger.Error(ex, "Error finishing API");
                var msgInfo = new MessageDialogInfo
                {
                    Title = Properties.Resources.APIErrorFinishing,
                    Message = ex.Message,
                    PrimaryButtonText = Properties.Resources.OK
                };
                DisplayPopupHelper.Display(nameof(Views.Dialogs.MessageDialogView), msgInfo, true);
                ok = false;
            }

            // The ended event is published on both paths so IsFinishingAPI is cleared even after a
            // failure.
            _eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
            // Puts the user's own default zoom back if StartAPI replaced it for this session; NaN
            // means nothing was replaced.
            if (!double.IsNaN(_originalZoom))
            {
                Properties.Settings.Default.DefaultDocumentZoom = _originalZoom;
                Properties.Settings.Default.Save();
            }
            if (ok)
            {
                Environment.Exit(0);
            }
            else
            {
                AutoSave = false;
                TopBarHeight = 70;
            }
        }
        /// <summary>
        /// Runs on a worker thread via StartSave, so the focus kill has to be marshalled to the
        /// dispatcher; it commits any form-field text still being edited before the document is
        /// handed over.
        /// </summary>
        public async Task ApiSave()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                OpenedDocument.Document.FormFill?.ForceToKillFocus();
            }));
            // A document that already carries a signature is saved with the normal flag, otherwise
            // incremental flags are used together with the opened-document flag.
            var saveFlag = OpenedDocument.DocumentModel.IsSigned ? SaveFlags.FPDFSAVE_NORMAL :
                           SaveFlags.FPDFSAVE_INCREMENTAL | SaveFlags.PDFSAVE_DOC_OPENED;
            // The log file is opened read-only with FileShare.Write so the logger can keep writing
            // to it while the stream is passed along with the result.
            var fileStream = new System.IO.FileStream(_logger.LogFileAbsolutePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Write);
            await _enterpriseApi.FinishAPIAsync(OpenedDocument.DocumentModel, ApiParams, fileStream, saveFlag);
        }

        /// <summary>
        /// The service addresses a markup by its position among the same page's markups in this
        /// collection. The index is therefore taken before the item is removed.
        /// </summary>
        private void RemoveTextMarkupAnnotation(TextMarkupAnnotationInfo info)
        {
            int elementIndex = _markupAnnotations.Where(a => a.PageIndex == info.PageIndex).ToList().IndexOf(info);
            _textMarkupAnnotationService.RemoveMarkup(info, _openedDocument.Document, elementIndex);
            MarkupAnnotations.Remove(info);
        }

        private void AddTextMarkupAnnotations(IEnumerable<TextMarkupAnnotationInfo> a)
        {
            List<TextMarkupAnnotationInfo> addedAnnotations = a.ToList();
            foreach (var annotation in addedAnnotations)
            {
                _textMarkupAnnotationService.AddMarkup(annotation, _openedDocument.Document);
            }
            MarkupAnnotations.AddRange(addedAnnotations);
        }

        private void CreateCommentAnnotation(TextCommentAnnotationCreationRequestEventArgs e)
        {
            TextCommentAnnotationViewModel annotation =
                new TextCommentAnnotationViewModel(_noteAnnotationService.CreateEmpty(e.Page,
                    e.Point,
                    OpenedDocument.Document));
            TextAnnotations.Add(annotation);
        }

        /// <summary>
        /// The note index counts only notes on the same page, in collection order, and must stay in
        /// step with the service's order.
        /// </summary>
        private void SaveComment(TextCommentAnnotationViewModel viewModel)
        {
            viewModel.UpdateModel();
            int elementIndex = _textAnnotations.Where(a => a.PageIndex == viewModel.PageIndex).ToList().IndexOf(viewModel);
            _noteAnnotationService.UpdateNoteAnnotationByIndex(viewModel.Model, elementIndex, OpenedDocument.Document);
        }

        private void DeleteComment(TextCommentAnnotationViewModel viewModel)
        {
            int elementIndex = _textAnnotations.Where(a => a.PageIndex == viewModel.PageIndex).ToList().IndexOf(viewModel);
            _noteAnnotationService.DeleteNoteAnnotationByIndex(viewModel.Model, elementIndex, OpenedDocument.Document);
            TextAnnotations.Remove(viewModel);
        }

        private void ResetComment(TextCommentAnnotationViewModel annotation)
        {
            annotation.Reset();
        }

        private void AddInkStroke(InkStrokeEventArgs e)
        {
            var ink = _inkAnnotationService.Create(_openedDocument.Document, 
                e.Page, string.Empty, e.Width, e.Color, e.Points);
            InkAnnotations.Add(ink);
        }

        /// <summary>
        /// A stroke not found among the page's strokes is ignored, so erasing the same stroke twice
        /// does nothing.
        /// </summary>
        private void EraseInkStroke(IInkAnnotationInfo annotation)
        {
            int elementIndex = _inkAnnotations.Where(a => a.PageIndex == annotation.PageIndex).ToList().IndexOf(annotation);
            if (elementIndex == -1) return;
            _inkAnnotationService.DeleteInkAnnotationByIndex(_openedDocument.Document, annotation as InkAnnotationModel, elementIndex);
            _inkAnnotations.Remove(annotation);
        }

        /// <summary>
        /// The _isSigningInProgress flag drops repeated requests while a capture is running. The
        /// flag is cleared in finally, so an early return or an error never leaves it set.
        /// </summary>
        private async void InitiateSigningInSignatureArea(IUnsignedFieldInfo unsignedFieldInfo)
        {
            if (_isSigningInProgress)
            {
                return;
            }

            try
            {
                _isSigningInProgress = true;

                if (!(unsignedFieldInfo is UnsignedFieldViewModel unsignedField))
                {
                    // Any argument that is not an UnsignedFieldViewModel, including null, throws
                    // here. The outer block has no catch, so the exception escapes this async void
                    // handler.
                    throw new ArgumentNullException(nameof(unsignedField));
                }

                try
                {
                    if (!PrepareSigningParameters(unsignedFieldInfo, unsignedFieldInfo.PageIndex, out CertificateModel certificate,
                        out var signatureAppearanceSettings, out SignatureCaptureInfoModel captureParams,
                        out EncryptionSettings encryptionSettings, out SignatureFormat signatureServiceFormat))
                    {
                        return;
                    }

                    var eligibleDocumentModel = OpenedDocument.DocumentModel;

                    var signingResult = _documentSigner.SignDocumentWithUnsignedField(eligibleDocumentModel, unsignedField.UnsignedFieldModel,
                                                                                      signatureAppearanceSettings,
                                                                                      captureParams,
                                                                                      certificate,
                                                                                      (int)_signatureSettingsService.CurrentCertificationLevel,
                                                                                      encryptionSettings,
                                                                                      signatureServiceFormat,
                                                                                      captureParams.Device.Interface,
                                                                                      out var outputModel,
                                                                                      captureExtentX: _captureExtentX,
                                                                                      captureExtentY: _captureExtentY);

                    HandleSigningOperationResult(signingResult);

                    // On success, the signer's output model replaces the open document. The old
                    // model is disposed only after the swap, and the signature lists are reloaded
                    // from the new model.
                    if (signingResult == SignatureCaptureResult.Success)
                    {
                        OpenedDocument.DocumentModel = outputModel;
                        eligibleDocumentModel.Dispose();
                        LoadSignatureFieldsFromDocument();
                    }
                }
                catch (Exception ex)
                {
                    var messageInfo = new MessageDialogInfo
                    {
                        Title = Properties.Resources.SigningFailedDialogTitle,
                        Message = ex.Message,
                        PrimaryButtonText = Properties.Resources.OK
                    };

                    DisplayPopupHelper.Display(nameof(Views.Dialogs.MessageDialogView), messageInfo, true);
                    return;
                }

                // Permissions are read again because signing, for example with certification, can
                // change what the document still allows. Without sign permission, the mode drops
                // to Select.
                ResetPermissions();
                if (!_hasSignPermission)
                {
                    ManipulationMode = SignAndFillManipulationMode.Select;
                }
                _eventAggregator.GetEvent<DocumentSignedEvent>().Publish(OpenedDocument);
            }
            finally
            {
                _isSigningInProgress = false;
            }
            // Auto-save starts once no required field remains, and only after the signing flag has
            // been cleared.
            if (SaveReady && AutoSave)
            {
                StartSave();
            }
        }

        /// <summary>
        /// Freehand signing at a rectangle the user picked. This is ignored unless manual
        /// signatures are allowed, and the page rotation is taken from the request rather than from
        /// the page.
        /// </summary>
        private async void InPlaceSign(InPlaceSigningRequestedEventArgs args)
        {
            if (!AllowManualSignature) return;
            try
            {

                if (!PrepareSigningParameters(null, args.Page, out CertificateModel certificate,
                    out var signatureAppearanceSettings, out SignatureCaptureInfoModel captureParams,
                    out EncryptionSettings encryptionSettings, out SignatureFormat signatureServiceFormat))
                {
                    return;
                }
                var eligibleDocumentModel = OpenedDocument.DocumentModel;
                signatureAppearanceSettings.PageRotation = args.PageRotation;

                var signingResult = _documentSigner.SignDocumentWithManualSignature(eligibleDocumentModel, 
                                                                                    args.Page, args.Rect.ToPdfiumRect(),
                                                                                    signatureAppearanceSettings,
                                                                                    captureParams,
                                                                                    certificate,
                                                                                    (int)_signatureSettingsService.CurrentCertificationLevel,
                                                                                    encryptionSettings,
                                                                                    signatureServiceFormat,
                                                                                    captureParams.Device.Interface,
                                                                                    out var outputModel,
                                                                                    _captureExtentX,
                                                                                    _captureExtentY);

                HandleSigningOperationResult(signingResult);

                if (signingResult == SignatureCaptureResult.Success)
                {
                    OpenedDocument.DocumentModel = outputModel;
                    eligibleDocumentModel.Dispose();
                }
            }
            catch (Exception ex)
            {
                var messageInfo = new MessageDialogInfo
                {
                    Title = Properties.Resources.SigningFailedDialogTitle,
                    Message = ex.Message,
                    PrimaryButtonText = Properties.Resources.OK
                };

                DisplayPopupHelper.Display(nameof(Views.Dialogs.MessageDialogView), messageInfo, true);
                return;
            }
            LoadSignatureFieldsFromDocument();
            ResetPermissions();
            if (!_hasSignPermission)
            {
                ManipulationMode = SignAndFillManipulationMode.Select;
            }
            _eventAggregator.GetEvent<DocumentSignedEvent>().Publish(OpenedDocument);
            if (SaveReady && AutoSave)
            {
                StartSave();
            }
        }

        /// <summary>
        /// Turns every non-success capture result into an exception carrying a localized message,
        /// so the callers' catch shows it. Success and any unlisted value return quietly. Cancelled
        /// reports the same message as OtherError.
        /// </summary>
        private void HandleSigningOperationResult(SignatureCaptureResult result)
        {
            string errorMessage;
            switch (result)
            {
                case SignatureCaptureResult.Success:
                default:
                    return;
                case SignatureCaptureResult.PadError:
                    errorMessage = Properties.Resources.SignatureCaptureResultPadErrorMessage;
                    break;
                case SignatureCaptureResult.LicenseError:
                    errorMessage = Properties.Resources.SignatureCaptureResultNotLicensedMessage;
                    break;
                case SignatureCaptureResult.OtherError:
                case SignatureCaptureResult.Cancelled:
                    errorMessage = Properties.Resources.SignatureCaptureResultOtherErrorMessage;
                    break;
            }

            throw new Exception(errorMessage);
        }

        /// <summary>
        /// Returns false when the user backs out, either with no certificate or a dismissed
        /// signatory dialog; the caller then stops silently. Every out value is set first, so they
        /// are defined on that path too.
        /// </summary>
        private bool PrepareSigningParameters(IUnsignedFieldInfo unsignedFieldInfo, int pageIndex,
            out CertificateModel certificate, out SignatureAppearanceSettings signatureAppearanceSettings, out SignatureCaptureInfoModel captureParams,
            out EncryptionSettings encryptionSettings, out SignatureFormat signatureServiceFormat)
        {
            signatureAppearanceSettings = null;
            captureParams = null;
            encryptionSettings = null;
            signatureServiceFormat = SignatureFormat.FssB64;

            certificate = PrepareSigningCertificate();
            if (certificate == null)
            {
                return false;
            }

            signatureAppearanceSettings = new SignatureAppearanceSettings
            {
                InkColor = System.Drawing.Color.DarkBlue,
                InkWidth = 1.0f,
                PageRotation = OpenedDocument.Document.Pages[pageIndex].Rotation,
                ShowSignatureInfo = Properties.Settings.Default.IsSignatureInformationDisplayed,
                TransparentBackground = true
            };

            captureParams = PrepareSignatoryInfo(unsignedFieldInfo);
            if (captureParams == null)
            {
                return false;
            }

            bool encryptSignature = _signatureSettingsService.IsEncryptionEnabled;
            // The encryption certificate is loaded even when encryption is off; it may be null if
            // loading fails.
            CertificateModel encryptionCertificate = PrepareEncryptionCertificate();

            encryptionSettings = new EncryptionSettings
            {
                EncryptDocument = false,
                EncryptSignature = encryptSignature,
                SignatureEncryptionCertificate = encryptionCertificate
            };

            // A field's own format overrides the global setting. The signing service knows no
            // container formats: P7M, CAdES and the legacy format all give the FSS signature data,
            // as any other value does.
            switch (unsignedFieldInfo?.SignatureFormat ?? _signatureSettingsService.SignatureFormat)
            {
                case Ixnetec.SignPro.Models.Enums.SignatureFormat.P7M:
                    signatureServiceFormat = SignatureFormat.FssB64;
                    break;
                case Ixnetec.SignPro.Models.Enums.SignatureFormat.CAdES:
                    signatureServiceFormat = SignatureFormat.FssB64;
                    break;
                case Ixnetec.SignPro.Models.Enums.SignatureFormat.IxnetecLegacy:
                    signatureServiceFormat = SignatureFormat.FssB64;
                    break;
            }

            return true;
        }

        private CertificateModel PrepareEncryptionCertificate()
        {
            if (_certificateService.TryLoadCertificateFromPath(Environment.ExpandEnvironmentVariables(Properties.Settings.Default.DefaultEncryptionCertificatePath), EncryptionCertificateName, null, 
                out CertificateModel encryptionCertificate))
            {
                return encryptionCertificate;
            }

            return null;
        }

        /// <summary>
        /// Works out the signatory name and reason from the field's values and the settings. The
        /// dialog is shown whenever a value is still empty, the device mode is AskEachTime, or no
        /// preferred device was found. Otherwise no prompt appears.
        /// </summary>
        private SignatureCaptureInfoModel PrepareSignatoryInfo(IUnsignedFieldInfo unsignedFieldInfo)
        {
            bool isDefaultSignatoryInfoUsed = !Properties.Settings.Default.IsUsingCustomSignatorySettings;
            bool hasCustomSignatoryValues = unsignedFieldInfo != null && (unsignedFieldInfo.SignatoryName != null || unsignedFieldInfo.Reason != null);

            string signatoryName = null, reason = null;

            // With default signatory info in use, a field value that is null or empty falls back
            // to the settings.
            if (hasCustomSignatoryValues && isDefaultSignatoryInfoUsed)
            {
                signatoryName = string.IsNullOrEmpty(unsignedFieldInfo.SignatoryName) ? Properties.Settings.Default.SignatureInfoSettings.SignatoryName : unsignedFieldInfo.SignatoryName;
                reason = string.IsNullOrEmpty(unsignedFieldInfo.Reason) ? Properties.Settings.Default.SignatureInfoSettings.SignatoryReason : unsignedFieldInfo.Reason;
            }
            else if (hasCustomSignatoryValues && !isDefaultSignatoryInfoUsed)
            {
                signatoryName = unsignedFieldInfo.SignatoryName;
                reason = unsignedFieldInfo.Reason;
            }
            else if (!hasCustomSignatoryValues && isDefaultSignatoryInfoUsed)
            {
                signatoryName = Properties.Settings.Default.SignatureInfoSettings.SignatoryName;
                reason = Properties.Settings.Default.SignatureInfoSettings.SignatoryReason;
            }

            SignatureDeviceSelectionMode selectedSignatureDeviceSelectionMode = unsignedFieldInfo?.DeviceSelectionMode ?? Properties.Settings.Default.DeviceSelectionMode;
            string preferredDeviceName = (string.IsNullOrWhiteSpace(unsignedFieldInfo?.DefaultDevice) ? Properties.Settings.Default.DefaultDevice : unsignedFieldInfo?.DefaultDevice);
            var signatureDevices = _documentSigner.GetSignatureDeviceList(selectedSignatureDeviceSelectionMode, preferredDeviceName, out var preferredDevice);

            // No signature device at all is reported as a pad error before any dialog opens.
            if (signatureDevices.IsNullOrEmpty())
            {
                throw new Exception(Properties.Resources.SignatureCaptureResultPadErrorMessage);
            }

            if (string.IsNullOrEmpty(signatoryName) || string.IsNullOrEmpty(reason) || selectedSignatureDeviceSelectionMode == SignatureDeviceSelectionMode.AskEachTime || preferredDevice == null)
            {
                var captureParams = new SignatureCaptureParams
                {
                    SignatoryName = signatoryName,
                    SignatoryReason = reason,
                    SelectionMode = selectedSignatureDeviceSelectionMode,
                    PreferredDevice = preferredDevice,
                    DeviceList = signatureDevices,
                };

                return DisplayPopupHelper.DisplayForResult<SignatureCaptureInfoModel>("SignatureCaptureInfoView", captureParams);
            }

            return new SignatureCaptureInfoModel
            {
                SignatoryName = signatoryName,
                SignatoryReason = reason,
                Device = preferredDevice
            };
        }

        /// <summary>
        /// Returns null if there is no default certificate or the user cancels the password prompt.
        /// A file certificate first tries to load its key without a password, then keeps asking
        /// until a password works.
        /// </summary>
        private CertificateModel PrepareSigningCertificate()
        {
            CertificateModel certificate = _certificateService.GetDefaultCertificate();

            if (certificate == null)
            {
                var messageInfo = new MessageDialogInfo
                {
                    Title = Properties.Resources.DefaultCertificateMissingTitle,
                    Message = Properties.Resources.DefaultCertificateMissingMessage,
                    PrimaryButtonText = Properties.Resources.OK
                };

                DisplayPopupHelper.DisplayForValueResult<bool>(nameof(Views.Dialogs.MessageDialogView), messageInfo);

                return null;
            }

            if (!certificate.IsFromWindowsStore)
            {
                if (!_certificateService.TryLoadKeyFromFile(certificate))
                {
                    System.Security.SecureString password;
                    var passwordPromptInfo = new DialogInfo
                    {
                        Title = string.Empty,
                        Message = Properties.Resources.UseCertificatePasswordPromptTitle
                    };

                    do
                    {
                        password = DisplayPopupHelper.DisplayForResult<System.Security.SecureString>(nameof(Views.Dialogs.PasswordPromptView), passwordPromptInfo);
                        if (password == null)
                        {
                            return null;
                        }
                    } while (!_certificateService.TryLoadKeyFromFile(certificate, password));
                }
            }
            else
            {
                _certificateService.LoadKeyFromWindowsStore(certificate);
            }

            return certificate;
        }

        /// <summary>
        /// Reads the document's permissions again for the current model; this must run after every
        /// change of the document model.
        /// </summary>
        private void ResetPermissions()
        {
            _permissionService.Initialize(OpenedDocument.DocumentModel);

            HasSignPermission = _permissionService.HasSignPermission;
            HasFormFillPermission = _permissionService.HasFormFillPermission;
            HasAnnotatePermission = _permissionService.HasAnnotatePermission;
            SignatureCertificateLevel = _permissionService.DocMdpCertificationLevel;
        }
        #endregion Event Handling

        #region INavigationAware
        /// <summary>
        /// Only the first navigation with a document takes effect. Once a document is open, later
        /// navigations keep it.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (OpenedDocument != null)
            {
                return;
            }

            if (navigationContext.Parameters.TryGetValue(typeof(PdfDocumentViewModel).AssemblyQualifiedName,
                out PdfDocumentViewModel passedViewModel))
            {
                OpenedDocument = passedViewModel;
                LoadRendableItemsFromDocument();

                ResetPermissions();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters.TryGetValue(
                       typeof(PdfDocumentViewModel).AssemblyQualifiedName, out PdfDocumentViewModel passedViewModel) &&
                   passedViewModel == OpenedDocument;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // nothing to do here
        }
        #endregion INavigationAware

        private void LoadRendableItemsFromDocument()
        {
            if (OpenedDocument != null)
            {
                var textAnnotations = _noteAnnotationService.LoadAnnotations(OpenedDocument.Document)
                    .Select((note) => new TextCommentAnnotationViewModel(note));

                TextAnnotations = new ObservableCollection<TextCommentAnnotationViewModel>(textAnnotations);

                LoadSignatureFieldsFromDocument();
                var generalFormFields = _formFieldService.LoadFormFields(OpenedDocument.DocumentModel);
                FormFields = new ObservableCollection<IFormFieldInfo>(GetFormFieldViewModels(generalFormFields));
            }
        }

        /// <summary>
        /// Expand the set of <see cref="GeneralFormFieldModel"/> into set of <see cref="GeneralFormFieldViewModel"/>
        /// </summary>
        private IEnumerable<GeneralFormFieldViewModel> GetFormFieldViewModels(IEnumerable<GeneralFormFieldModel> generalFormFieldModels)
        {
            var fieldsModels = generalFormFieldModels.ToList();

            foreach (var model in fieldsModels)
            {
                // expand into as many fields as the RadioButton chice has elements
                if (model.Type == FormFieldType.RadioButton)
                {
                    if (model is RadioButtonFormFieldModel castModel)
                    {
                        for (int i = 0; i < castModel.RadioButtons.Count; i++)
                        {
                            yield return new GeneralFormFieldViewModel(model, _formFieldNameGenerator, _radioButtonGroupManager,
                                                                       _radioButtonChoiceValueManager, i);
                        }
                    }
                }
                else // use the name as is
                {
                    yield return new GeneralFormFieldViewModel(model, _formFieldNameGenerator, _radioButtonGroupManager,
                                                               _radioButtonChoiceValueManager, -1);
                }
            }
        }

        /// <summary>
        /// Rebuilds both signature lists from the current document model. Setting UnsignedFields
        /// also refreshes SaveReady. The signed fields are read through a fresh engine built from
        /// the model, together with the document password.
        /// </summary>
        private async void LoadSignatureFieldsFromDocument()
        {
            IEnumerable<UnsignedFieldViewModel> unsignedFields = _signatureReader.GetUnsignedFields(OpenedDocument.Document)
                .AsQueryable().ToList().Select((m) => new UnsignedFieldViewModel(m));
            UnsignedFields = new ObservableCollection<UnsignedFieldViewModel>(unsignedFields);

            var engine = Services.Helpers.PdfEngineHelper.Create(OpenedDocument.DocumentModel);
            IEnumerable<SignedFieldViewModel> signedFields = _signatureReader.GetSignedFields(engine, OpenedDocument.DocumentPassword).AsQueryable().ToList()
                .Select((m) => new SignedFieldViewModel(m));
            SignedFields = new ObservableCollection<SignedFieldViewModel>(signedFields);
        }

        private void GoToAbout()
        {
            DisplayPopupHelper.DisplayForResult<ApiAboutViewModel>(nameof(Views.Dialogs.ApiAboutView), null, false);
        }
    }
}
