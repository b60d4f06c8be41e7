/*
 * Runs a signing session started through the API: an APIStartedEvent delivers parameters and a
 * document, and StartAPI applies the configured layout and zoom, opens the document and decides
 * whether saving starts by itself. StartSave publishes the saving-started and saving-ended events,
 * which the constructor's subscriptions turn into IsFinishingAPI, and runs ApiSave on a worker
 * thread. It then ends the process on success or brings back the top bar on failure.
 * OnSigningFinished calls StartSave once SaveReady and AutoSave are both true. Loaded and ApiSave
 * read ApiParams, so they rely on StartAPI having run first.
 */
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
    public class APIViewModel : SignAndFillViewModelBase
    {
        #region Members

        private readonly IScreenManager<System.Windows.Forms.Screen> _screenManager;
        private readonly IEnterpriseAPI<PdfDocumentModel> _enterpriseApi;
        private readonly ILogger _logger;
        private DelegateCommand _loadedCommand;
        private DelegateCommand _goToAboutCommand;
        private DelegateCommand _apiSaveCommand;
        private System.Windows.Media.Color _selectedDrawingColor;
        private GridLength _showDocumentPane;
        private bool _showAnnotation;
        /// <summary>
        /// NaN means there is no earlier default zoom to put back; StartAPI stores one only when a
        /// default zoom was already in use, and StartSave restores and saves the settings only when
        /// this is not NaN.
        /// </summary>
        private double _originalZoom = double.NaN;
        private int _topBarHeight;
        private int _bottomBarHeight;
        private bool _fitWidth;
        /// <summary>
        /// Backing field for IsFinishingAPI, set by the saving-started and saving-ended event
        /// subscriptions.
        /// </summary>
        private bool _isFinishingAPI;

        #endregion Members

        #region Commands

        public DelegateCommand GoToAboutCommand
        {
            get
            {
                // Created on first access and reused afterwards; the Loaded and ApiSave commands
                // follow the same pattern.
                return _goToAboutCommand ?? (_goToAboutCommand = new DelegateCommand(GoToAbout));
            }
        }

        /// <summary>
        /// When TabletDisplay is configured, places the main window over the chosen screen and
        /// turns pixel bounds into device-independent units by dividing by dpiX/96. For example, at
        /// 144 dpi the divisor is 1.5, so a 1920-pixel-wide screen gives a width of 1280. The
        /// horizontal DPI is used for both axes.
        /// </summary>
        void Loaded()
        {
            if (ApiParams.Configuration.TabletDisplay)
            {
                // An empty or null TabletSelection falls back to the screen manager's tablet
                // screen; otherwise the screen is picked by that string. If neither yields a
                // screen, the window is left as it is.
                var selectedScreen = string.IsNullOrEmpty(ApiParams.Configuration.TabletSelection) ? _screenManager.TabletScreen : FormsScreenManager.SelectScreen(ApiParams.Configuration.TabletSelection);

                if (selectedScreen != null)
                {
                    selectedScreen.GetDpi(W32ScreenImports.DpiType.Effective, out uint dpiX, out uint dpiY);
                    double dipsPerInch = dpiX / 96.0;

                    Application.Current.MainWindow.Top = selectedScreen.Bounds.Top / dipsPerInch;
                    Application.Current.MainWindow.Left = selectedScreen.Bounds.Left / dipsPerInch;
                    Application.Current.MainWindow.Height = selectedScreen.Bounds.Height / dipsPerInch;
                    Application.Current.MainWindow.Width = selectedScreen.Bounds.Width / dipsPerInch;
                    // Fixes the window size and removes the window chrome, so the window covers
                    // exactly the screen bounds.
                    Application.Current.MainWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
                    ((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow).UseNoneWindowStyle = true;
                    // Only on a portrait screen are the capture extents changed, to 95% of the
                    // width and 30% of the height. For example, 1080x1920 gives 1026 and 576.
                    if (selectedScreen.Bounds.Height > selectedScreen.Bounds.Width)
                    {
                        _captureExtentX = (int)(selectedScreen.Bounds.Width * 0.95);
                        _captureExtentY = (int)(selectedScreen.Bounds.Height * 0.3);
                    }
                }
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

        #endregion Commands

        #region Properties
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

        /// <summary>
        /// The constructor selects index 4, so this list must hold at least five colors.
        /// </summary>
        public List<System.Windows.Media.Color> DrawingColors { get; } = ApplicationColors.Colors;

        public ApiParameterModel ApiParams { get; private set; }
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

        public bool ShowAnnotation
        {
            get => _showAnnotation;
            set
            {
                _showAnnotation = value;
                RaisePropertyChanged(nameof(ShowAnnotation));
            }
        }
        /// <summary>
        /// Set only by StartAPI and cleared when a save fails; OnSigningFinished reads it to decide
        /// whether to save without user action.
        /// </summary>
        public bool AutoSave { get; private set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Besides passing the services to the base class, subscribes to the API start and saving
        /// events. Because IsFinishingAPI follows those events, any publisher of them, not only
        /// StartSave, toggles it.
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
            : base(noteAnnotationService, textMarkupAnnotationService, inkAnnotationService, signatureReader, documentSigner,
                   certificateService, documentService, eventAggregator, signatureSettingsService, formFieldService,
                   formFieldNameGenerator, permissionService)
        {
            _logger = logger;
            _enterpriseApi = enterpriseApi;
            _screenManager = screenManager;
            SelectedDrawingColor = DrawingColors[4];
            _eventAggregator.GetEvent<APIStartedEvent>().Subscribe(StartAPI);
            _eventAggregator.GetEvent<DocumentSavingStartedEvent>().Subscribe(()=> IsFinishingAPI = true);
            _eventAggregator.GetEvent<DocumentSavingEndedEvent>().Subscribe(()=> IsFinishingAPI = false);
            ManipulationMode = SignAndFillManipulationMode.Sign;
        }

        #endregion Constructor

        #region Event Handling

        /// <summary>
        /// Handler for APIStartedEvent; Item1 holds the parameters and Item2 the document to open.
        /// </summary>
        private void StartAPI(Tuple<ApiParameterModel, PdfDocumentModel> apiTuple)
        {
            ApiParams = apiTuple.Item1;
            ShowAnnotation = ApiParams.Configuration.ShowAnnotate;
            // Hidden bars get a height of zero rather than being removed; the fixed heights are 70
            // for the top bar and 35 for the bottom bar.
            TopBarHeight = ApiParams.Configuration.ShowTopBar ? 70 : 0;
            BottomBarHeight = ApiParams.Configuration.ShowBottomBar ? 35 : 0;
            ShowDocumentPane = ApiParams.Configuration.ShowDocumentPane ? GridLength.Auto : new GridLength(0);
            FitWidth = ApiParams.Configuration.FitWidth;
            if (!FitWidth)
            {
                // The zoom is a percentage from 10 to 1000 and is stored as a fraction, so 150
                // becomes 1.5. A value out of range or null leaves the settings untouched, and so
                // does FitWidth.
                if (ApiParams.Configuration.ZoomFactor != null && ApiParams.Configuration.ZoomFactor >= 10 && ApiParams.Configuration.ZoomFactor <= 1000)
                {
                    // Keeps the user's existing default so StartSave can restore it. If no default
                    // was in use, _originalZoom stays NaN and nothing is restored.
                    if (Properties.Settings.Default.IsDefaultZoomUsed)
                    {
                        _originalZoom = Properties.Settings.Default.DefaultDocumentZoom;
                    }
                    Properties.Settings.Default.IsDefaultZoomUsed = true;
                    Properties.Settings.Default.DefaultDocumentZoom = (double)ApiParams.Configuration.ZoomFactor.Value / 100;
                }
            }
            AllowManualSignature = ApiParams.Configuration.ShowManualSignature;
            // Wraps the API-supplied document model under the name "API" and gives it the event
            // aggregator before it becomes the opened document.
            var openedDocument = new PdfDocumentViewModel(apiTuple.Item2, "API", _documentService)
            {
                EventAggregator = _eventAggregator
            };

            OpenedDocument = openedDocument;

            // Runs before the AutoSave check below, which inspects _unsignedFields.
            LoadRendableItemsFromDocument();
            AutoSave = false;
            // Saving starts by itself only if AutoSave is configured or the top bar is hidden, and
            // only if at least one unsigned field is required. With no required fields, AutoSave
            // stays false in both cases.
            if (ApiParams.Configuration.AutoSave ||
                (!ApiParams.Configuration.ShowTopBar))
            {
                if (_unsignedFields.Any(x => x.IsRequired))
                    AutoSave = true;
            }

            ResetPermissions();
        }

        /// <summary>
        /// Runs ApiSave on a worker thread and catches only EnterpriseApiException, which it logs
        /// and shows in a message dialog. The saving-ended event and the zoom restore happen after
        /// that handling, whether the save failed or not.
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

            _eventAggregator.GetEvent<DocumentSavingEndedEvent>().Publish();
            // Writes the remembered default zoom back and persists it, so the API's zoom does not
            // replace the user's saved setting.
            if (!double.IsNaN(_originalZoom))
            {
                Properties.Settings.Default.DefaultDocumentZoom = _originalZoom;
                Properties.Settings.Default.Save();
            }
            if (ok)
            {
                // On success the whole process ends with exit code 0.
                Environment.Exit(0);
            }
            else
            {
                // After a failure, AutoSave is turned off so OnSigningFinished will not start
                // another save on its own, and the top bar is shown again at its 70 height.
                AutoSave = false;
                TopBarHeight = 70;
            }
        }
        /// <summary>
        /// Called from a worker thread, so the form-fill focus change is sent synchronously to the
        /// UI dispatcher before the document is handed to the enterprise API.
        /// </summary>
        public async Task ApiSave()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                OpenedDocument.Document.FormFill?.ForceToKillFocus();
            }));
            // A document that already carries a signature is saved incrementally, together with
            // the opened-document flag, so that its signatures stay valid; any other is written anew.
            var saveFlag = OpenedDocument.DocumentModel.IsSigned ? SaveFlags.FPDFSAVE_INCREMENTAL | SaveFlags.PDFSAVE_DOC_OPENED :
                           SaveFlags.FPDFSAVE_NORMAL;
            // Opens the logger's file read-only with FileShare.Write, so the logger can go on
            // writing, and passes it to FinishAPIAsync together with the document, the parameters
            // and the save flags.
            var fileStream = new System.IO.FileStream(_logger.LogFileAbsolutePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Write);
            await _enterpriseApi.FinishAPIAsync(OpenedDocument.DocumentModel, ApiParams, fileStream, saveFlag);
        }

        /// <summary>
        /// Hook from the base class after a signature is applied; it saves only when the base
        /// reports SaveReady and StartAPI or a failed save left AutoSave set.
        /// </summary>
        protected override void OnSigningFinished()
        {
            if (SaveReady && AutoSave)
            {
                StartSave();
            }
        }

        #endregion Event Handling

        private void GoToAbout()
        {
            // Shows the API about dialog with no parameter and false as the last argument.
            DisplayPopupHelper.DisplayForResult<ApiAboutViewModel>(nameof(Views.Dialogs.ApiAboutView), null, false);
        }
    }
}
