/*
 * Holds one PDF document's comments, text markups, ink strokes, form fields and signature fields
 * as observable collections that are rebuilt from the document when a navigation first brings one
 * in. The commands write each change to the document through a service first and then mirror it in
 * the matching collection; several services find an item by its position among the same page's
 * items, so each collection has to keep the document's order. Field signing and rectangle signing
 * share one path: gather the certificate, appearance, signatory, device and encryption settings,
 * call the signer, and on success swap in the signed model, reload the signature fields, re-read
 * permissions and publish the signed event. Derived classes react through the virtual add methods
 * and the edited, signed and finished hooks.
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
    /// <summary>
    /// The document jobs that the sign-and-fill screen and the enterprise API screen share: the
    /// document's comments, text markups, ink, form fields and signature fields, signing a field or
    /// a rectangle, and the document's permissions, all through the same services.
    /// </summary>
    public abstract class SignAndFillViewModelBase : BindableBase, INavigationAware
    {
        #region Members

        /// <summary>
        /// Certificate name passed, with the expanded default encryption certificate path and a
        /// null password, when the encryption certificate is loaded.
        /// </summary>
        private const string EncryptionCertificateName = "SignProEncryptionCertificate";
        private readonly ISignatureReader<Patagames.Pdf.Net.PdfDocument> _signatureReader;
        private readonly IDocumentSigner<PdfDocumentModel> _documentSigner;
        private readonly ICertificateService _certificateService;
        protected readonly IPdfDocumentService _documentService;
        private readonly IPdfPermissionService<PdfDocumentModel> _permissionService;
        private readonly INoteAnnotationService<Patagames.Pdf.Net.PdfDocument> _noteAnnotationService;
        private readonly ITextMarkupAnnotationService<TextMarkupAnnotationInfo> _textMarkupAnnotationService;
        private readonly IInkAnnotationService _inkAnnotationService;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly ISignatureSettingsService _signatureSettingsService;
        protected readonly IFormFieldService<PdfDocumentModel> _formFieldService;
        protected readonly IFieldUniqueNameGenerator<FormFieldType, INameConflictAware> _formFieldNameGenerator;
        /// <summary>
        /// Built in the constructor on the same name generator and handed to every form field view
        /// model this class creates, so radio button group names are handled in one place for the
        /// whole document.
        /// </summary>
        protected readonly RadioButtonGroupNameManager _radioButtonGroupManager;
        protected readonly RadioButtonChoiceValueManager _radioButtonChoiceValueManager;
        /// <summary>
        /// Each annotation collection lists its items in the order the document holds them; the
        /// delete and update calls below turn an item into an index by filtering these collections
        /// by page.
        /// </summary>
        private ObservableCollection<TextCommentAnnotationViewModel> _textAnnotations = new ObservableCollection<TextCommentAnnotationViewModel>();
        private ObservableCollection<TextMarkupAnnotationInfo> _markupAnnotations = new ObservableCollection<TextMarkupAnnotationInfo>();
        /// <summary>
        /// Assigning a new collection through UnsignedFields also recomputes SaveReady.
        /// </summary>
        protected ObservableCollection<UnsignedFieldViewModel> _unsignedFields = new ObservableCollection<UnsignedFieldViewModel>();
        private ObservableCollection<SignedFieldViewModel> _signedFields = new ObservableCollection<SignedFieldViewModel>();
        private ObservableCollection<IInkAnnotationInfo> _inkAnnotations = new ObservableCollection<IInkAnnotationInfo>();

        private SignAndFillManipulationMode _manipulationMode;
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
        private bool _hasSignPermission;
        private bool _hasAnnotatePermission;
        private bool _hasFormFillPermission;
        /// <summary>
        /// Set while a field signing runs; a second field signing request meanwhile returns at
        /// once.
        /// </summary>
        private bool _isSigningInProgress;
        private bool _allowManualSignatures;
        /// <summary>
        /// False while any unsigned signature field is marked required.
        /// </summary>
        private bool _saveReady;
        /// <summary>
        /// Has no initial collection, so FormFields is null until a document has been loaded.
        /// </summary>
        private ObservableCollection<IFormFieldInfo> _formFields;
        private CertificationLevel _signatureCertificateLevel;
        /// <summary>
        /// Capture extents handed to both signer calls; they stay null unless a derived class sets
        /// them.
        /// </summary>
        protected int? _captureExtentX;
        protected int? _captureExtentY;

        #endregion Members

        #region Commands

        /// <summary>
        /// Like every command here, created on first read and then reused, so bindings always get
        /// the same instance.
        /// </summary>
        public DelegateCommand<InPlaceSigningRequestedEventArgs> InPlaceSignCommand
        {
            get
            {
                return _inPlaceSignCommand ?? (_inPlaceSignCommand = new DelegateCommand<InPlaceSigningRequestedEventArgs>(InPlaceSign));
            }
        }
        public ObservableCollection<IInkAnnotationInfo> InkAnnotations
        {
            // The setter raises the change itself instead of using SetProperty, so assigning even
            // the same collection notifies bindings.
            get => _inkAnnotations;
            set
            {
                _inkAnnotations = value;
                RaisePropertyChanged(nameof(InkAnnotations));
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

        public ObservableCollection<UnsignedFieldViewModel> UnsignedFields
        {
            get => _unsignedFields;
            set
            {
                SetProperty(ref _unsignedFields, value);
                // Worked out only when the whole collection is replaced; adding, removing or
                // changing single fields later does not update SaveReady.
                if (_unsignedFields.Any(x => x.IsRequired)) SaveReady = false;
                else SaveReady = true;
            }
        }

        public ObservableCollection<SignedFieldViewModel> SignedFields
        {
            get => _signedFields;
            set => SetProperty(ref _signedFields, value);
        }

        public bool SaveReady
        {
            get => _saveReady;
            set
            {
                _saveReady = value;
                RaisePropertyChanged(nameof(SaveReady));
            }
        }
        /// <summary>
        /// InPlaceSign does nothing while this is false; it starts false and a derived class may
        /// turn it on.
        /// </summary>
        public bool AllowManualSignature
        {
            get { return _allowManualSignatures; }
            set
            {
                _allowManualSignatures = value;
                RaisePropertyChanged(nameof(AllowManualSignature));
            }
        }

        public SignAndFillManipulationMode ManipulationMode
        {
            get { return _manipulationMode; }
            set
            {
                // Assigning the current mode raises no change notification.
                if (value == _manipulationMode) return;
                SetProperty(ref _manipulationMode, value);
            }
        }
        public CertificationLevel SignatureCertificateLevel
        {
            get => _signatureCertificateLevel;
            set => SetProperty(ref _signatureCertificateLevel, value);
        }

        /// <summary>
        /// Fixed at true and never changed in this class.
        /// </summary>
        public bool CanUseHandWritingTextRecognition { get; } = true;

        #endregion Properties

        #region Constructor

        protected SignAndFillViewModelBase(INoteAnnotationService<Patagames.Pdf.Net.PdfDocument> noteAnnotationService,
                    ITextMarkupAnnotationService<TextMarkupAnnotationInfo> textMarkupAnnotationService,
                    IInkAnnotationService inkAnnotationService,
                    ISignatureReader<Patagames.Pdf.Net.PdfDocument> signatureReader,
                    IDocumentSigner<PdfDocumentModel> documentSigner,
                    ICertificateService certificateService,
                    IPdfDocumentService documentService,
                    IEventAggregator eventAggregator,
                    ISignatureSettingsService signatureSettingsService,
                    IFormFieldService<PdfDocumentModel> formFieldService,
                    IFieldUniqueNameGenerator<FormFieldType, INameConflictAware> formFieldNameGenerator,
                    IPdfPermissionService<PdfDocumentModel> permissionService)
        {
            _noteAnnotationService = noteAnnotationService;
            _textMarkupAnnotationService = textMarkupAnnotationService;
            _inkAnnotationService = inkAnnotationService;
            _signatureReader = signatureReader;
            _documentSigner = documentSigner;
            _certificateService = certificateService;
            _signatureSettingsService = signatureSettingsService;
            _documentService = documentService;
            _permissionService = permissionService;
            _eventAggregator = eventAggregator;
            _formFieldService = formFieldService;
            _formFieldNameGenerator = formFieldNameGenerator;
            // The group manager needs the name generator so that group names are checked against
            // the names the generator knows.
            _radioButtonGroupManager = new RadioButtonGroupNameManager(_formFieldNameGenerator);
            _radioButtonChoiceValueManager = new RadioButtonChoiceValueManager();
        }

        #endregion Constructor

        #region Event Handling

        /// <summary>
        /// The service addresses a markup by its position among the same page's markups of its type
        /// in this collection. The index is therefore taken before the item is removed.
        /// </summary>
        protected void RemoveTextMarkupAnnotation(TextMarkupAnnotationInfo info)
        {
            // Example: page 2 holds, in order, a highlight, an underline and a highlight; removing
            // the second highlight filters to the two highlights and gets index 1. The index must
            // be taken while the item is still in the collection, otherwise IndexOf returns -1.
            int elementIndex = _markupAnnotations.Where(a => a.PageIndex == info.PageIndex && a.Type == info.Type).ToList().IndexOf(info);
            _textMarkupAnnotationService.RemoveMarkup(info, _openedDocument.Document, elementIndex);
            MarkupAnnotations.Remove(info);
            OnDocumentEdited();
        }

        protected virtual void AddTextMarkupAnnotations(IEnumerable<TextMarkupAnnotationInfo> a)
        {
            // The input is copied to a list once, so a lazy sequence is not enumerated twice and
            // the same items go to the document and to the collection.
            List<TextMarkupAnnotationInfo> addedAnnotations = a.ToList();
            foreach (var annotation in addedAnnotations)
            {
                _textMarkupAnnotationService.AddMarkup(annotation, _openedDocument.Document);
            }
            // Appended after they were written to the document, in the same order, so positions in
            // MarkupAnnotations match the document.
            MarkupAnnotations.AddRange(addedAnnotations);
            OnDocumentEdited();
        }

        private void CreateCommentAnnotation(TextCommentAnnotationCreationRequestEventArgs e)
        {
            // The service creates an empty note at the clicked page and point in the document
            // itself; the view model only wraps it.
            TextCommentAnnotationViewModel annotation =
                new TextCommentAnnotationViewModel(_noteAnnotationService.CreateEmpty(e.Page,
                    e.Point,
                    OpenedDocument.Document));
            TextAnnotations.Add(annotation);
            OnDocumentEdited();
        }

        private void SaveComment(TextCommentAnnotationViewModel viewModel)
        {
            // The model is refreshed from the edited view model first, so the service writes the
            // new text rather than the old.
            viewModel.UpdateModel();
            // Comments are addressed by their position among the same page's comments; example:
            // the third comment on page 0 is index 2.
            int elementIndex = _textAnnotations.Where(a => a.PageIndex == viewModel.PageIndex).ToList().IndexOf(viewModel);
            _noteAnnotationService.UpdateNoteAnnotationByIndex(viewModel.Model, elementIndex, OpenedDocument.Document);
            OnDocumentEdited();
        }

        private void DeleteComment(TextCommentAnnotationViewModel viewModel)
        {
            // Index taken before the view model is removed from TextAnnotations, since afterwards
            // it could no longer be found.
            int elementIndex = _textAnnotations.Where(a => a.PageIndex == viewModel.PageIndex).ToList().IndexOf(viewModel);
            _noteAnnotationService.DeleteNoteAnnotationByIndex(viewModel.Model, elementIndex, OpenedDocument.Document);
            TextAnnotations.Remove(viewModel);
            OnDocumentEdited();
        }

        private void ResetComment(TextCommentAnnotationViewModel annotation)
        {
            // Only the view model is reset; the document is not written and OnDocumentEdited is
            // not raised.
            annotation.Reset();
        }

        protected virtual void AddInkStroke(InkStrokeEventArgs e)
        {
            // The stroke is written to the document first; the created annotation is then
            // appended, so the newest stroke is always the last item, which derived classes read
            // back with Last().
            var ink = _inkAnnotationService.Create(_openedDocument.Document, 
                e.Page, string.Empty, e.Width, e.Color, e.Points);
            InkAnnotations.Add(ink);
            OnDocumentEdited();
        }

        protected void EraseInkStroke(IInkAnnotationInfo annotation)
        {
            int elementIndex = _inkAnnotations.Where(a => a.PageIndex == annotation.PageIndex).ToList().IndexOf(annotation);
            // A stroke that is no longer in the collection, for example one erased already, leaves
            // the document untouched and raises no edit.
            if (elementIndex == -1) return;
            _inkAnnotationService.DeleteInkAnnotationByIndex(_openedDocument.Document, annotation as InkAnnotationModel, elementIndex);
            _inkAnnotations.Remove(annotation);
            OnDocumentEdited();
        }

        private async void InitiateSigningInSignatureArea(IUnsignedFieldInfo unsignedFieldInfo)
        {
            // Keeps repeated clicks from starting a second field signing while the first one is
            // still running.
            if (_isSigningInProgress)
            {
                return;
            }

            try
            {
                _isSigningInProgress = true;

                if (!(unsignedFieldInfo is UnsignedFieldViewModel unsignedField))
                {
                    // Only the view model type carries the field model that the signer needs; this
                    // throw happens outside the inner catch, so it shows no dialog, though the
                    // finally below still clears the in-progress flag.
                    throw new ArgumentNullException(nameof(unsignedField));
                }

                try
                {
                    // False means the user backed out of the certificate, password or signatory
                    // dialog; the method returns without a message, skipping the permission
                    // refresh and the finished hook.
                    if (!PrepareSigningParameters(unsignedFieldInfo, unsignedFieldInfo.PageIndex, out CertificateModel certificate,
                        out var signatureAppearanceSettings, out SignatureCaptureInfoModel captureParams,
                        out EncryptionSettings encryptionSettings, out SignatureFormat signatureServiceFormat))
                    {
                        return;
                    }

                    // The model before signing is kept so that it can be handed to
                    // OnDocumentSigned and disposed once the signed model has replaced it.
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

                    // Throws for every result except success, so a failed or cancelled capture
                    // ends up in the catch below and is shown as a dialog.
                    HandleSigningOperationResult(signingResult);

                    if (signingResult == SignatureCaptureResult.Success)
                    {
                        // Order matters: the signed model goes in first, then the hook runs while
                        // the unsigned model is still open so it can copy it (undo of signing
                        // depends on this), and only then is the old model disposed.
                        OpenedDocument.DocumentModel = outputModel;
                        OnDocumentSigned(eligibleDocumentModel);
                        eligibleDocumentModel.Dispose();
                        // Signing turns an unsigned field into a signed one, so both signature
                        // field lists are read again from the new document.
                        LoadSignatureFieldsFromDocument();
                    }
                }
                catch (Exception ex)
                {
                    // The exception text becomes the dialog message; the return skips the
                    // permission refresh, the signed event and the finished hook.
                    var messageInfo = new MessageDialogInfo
                    {
                        Title = Properties.Resources.SigningFailedDialogTitle,
                        Message = ex.Message,
                        PrimaryButtonText = Properties.Resources.OK
                    };

                    DisplayPopupHelper.Display(nameof(Views.Dialogs.MessageDialogView), messageInfo, true);
                    return;
                }

                // Permissions are read again from the signed model, and if sign permission is gone
                // the viewer leaves its signing mode for Select.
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
            // Reached only after a successful signing, since every other outcome returns earlier
            // or throws.
            OnSigningFinished();
        }

        private async void InPlaceSign(InPlaceSigningRequestedEventArgs args)
        {
            // Guard for the screens that allow signing only into existing fields.
            if (!AllowManualSignature) return;
            try
            {

                // A null field info means no field-specific signatory, device or format values, so
                // the settings decide all of them.
                if (!PrepareSigningParameters(null, args.Page, out CertificateModel certificate,
                    out var signatureAppearanceSettings, out SignatureCaptureInfoModel captureParams,
                    out EncryptionSettings encryptionSettings, out SignatureFormat signatureServiceFormat))
                {
                    return;
                }
                var eligibleDocumentModel = OpenedDocument.DocumentModel;
                // The rotation reported by the viewer replaces the one PrepareSigningParameters
                // read from the page.
                signatureAppearanceSettings.PageRotation = args.PageRotation;

                // The dragged rectangle is converted to Pdfium's coordinate form before it reaches
                // the signer.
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
                    OnDocumentSigned(eligibleDocumentModel);
                    // Same order as field signing: replace the model, run the hook while the old
                    // model is open, then dispose it.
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
            // Unlike field signing, the signature fields are reloaded here after the try; every
            // failure returns before this line.
            LoadSignatureFieldsFromDocument();
            ResetPermissions();
            if (!_hasSignPermission)
            {
                ManipulationMode = SignAndFillManipulationMode.Select;
            }
            _eventAggregator.GetEvent<DocumentSignedEvent>().Publish(OpenedDocument);
            OnSigningFinished();
        }

        /// <summary>
        /// Turns a capture result into an exception; success and any value not listed return
        /// quietly. PadError and LicenseError have their own messages, while OtherError and
        /// Cancelled share one, so a cancel at the pad also reaches the caller's failure dialog.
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
        /// Gathers everything the signer needs, in an order where each dialog comes only after the
        /// step before it succeeded: certificate (may ask for a password), appearance, signatory
        /// and device (may open the capture dialog), encryption, then format. False means the user
        /// backed out; exceptions such as a missing pad go to the caller.
        /// </summary>
        private bool PrepareSigningParameters(IUnsignedFieldInfo unsignedFieldInfo, int pageIndex,
            out CertificateModel certificate, out SignatureAppearanceSettings signatureAppearanceSettings, out SignatureCaptureInfoModel captureParams,
            out EncryptionSettings encryptionSettings, out SignatureFormat signatureServiceFormat)
        {
            // Every out value gets a default first, so the early returns below leave them all
            // assigned.
            signatureAppearanceSettings = null;
            captureParams = null;
            encryptionSettings = null;
            signatureServiceFormat = SignatureFormat.FssB64;

            // The certificate comes first, so a missing certificate stops the flow before any
            // signatory or device dialog opens.
            certificate = PrepareSigningCertificate();
            if (certificate == null)
            {
                return false;
            }

            // Ink is dark blue at width 1 on a transparent background; whether signer details are
            // printed in the appearance follows the user setting.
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

            // Signature encryption follows the settings service; the document itself is never
            // encrypted here.
            bool encryptSignature = _signatureSettingsService.IsEncryptionEnabled;
            // Loaded whether or not encryption is on; null when the certificate can't be loaded
            // from the configured path.
            CertificateModel encryptionCertificate = PrepareEncryptionCertificate();

            encryptionSettings = new EncryptionSettings
            {
                EncryptDocument = false,
                EncryptSignature = encryptSignature,
                SignatureEncryptionCertificate = encryptionCertificate
            };

            // A field's own format overrides the global setting. The capture service knows no
            // container formats: FreeStyle and any other value leave FssB64.
            switch (unsignedFieldInfo?.SignatureFormat ?? _signatureSettingsService.SignatureFormat)
            {
                case Ixnetec.SignPro.Models.Enums.SignatureFormat.ISOdefault:
                    signatureServiceFormat = SignatureFormat.IsoXml;
                    break;
                case Ixnetec.SignPro.Models.Enums.SignatureFormat.ISOevolved2014:
                    signatureServiceFormat = SignatureFormat.Iso2014;
                    break;
                case Ixnetec.SignPro.Models.Enums.SignatureFormat.ISOevolved2021:
                    signatureServiceFormat = SignatureFormat.Iso2021;
                    break;
            }

            return true;
        }

        private CertificateModel PrepareEncryptionCertificate()
        {
            // Environment variables in the configured path are expanded before the file is opened.
            if (_certificateService.TryLoadCertificateFromPath(Environment.ExpandEnvironmentVariables(Properties.Settings.Default.DefaultEncryptionCertificatePath), EncryptionCertificateName, null, 
                out CertificateModel encryptionCertificate))
            {
                return encryptionCertificate;
            }

            return null;
        }

        /// <summary>
        /// Decides signatory name, reason and device from the field's values and the settings.
        /// Default signatory mode fills the field's blank values from the settings; custom mode
        /// takes the field's values as they are; with no field values and custom mode, both stay
        /// null, which always leads to the capture dialog.
        /// </summary>
        private SignatureCaptureInfoModel PrepareSignatoryInfo(IUnsignedFieldInfo unsignedFieldInfo)
        {
            bool isDefaultSignatoryInfoUsed = !Properties.Settings.Default.IsUsingCustomSignatorySettings;
            // A field counts as having its own values once either value is not null, even if it is
            // an empty string.
            bool hasCustomSignatoryValues = unsignedFieldInfo != null && (unsignedFieldInfo.SignatoryName != null || unsignedFieldInfo.Reason != null);

            string signatoryName = null, reason = null;

            if (hasCustomSignatoryValues && isDefaultSignatoryInfoUsed)
            {
                // Example: default mode, a field with reason "Approval" and an empty name gives
                // the settings' name and the reason "Approval".
                signatoryName = string.IsNullOrEmpty(unsignedFieldInfo.SignatoryName) ? Properties.Settings.Default.SignatureInfoSettings.SignatoryName : unsignedFieldInfo.SignatoryName;
                reason = string.IsNullOrEmpty(unsignedFieldInfo.Reason) ? Properties.Settings.Default.SignatureInfoSettings.SignatoryReason : unsignedFieldInfo.Reason;
            }
            else if (hasCustomSignatoryValues && !isDefaultSignatoryInfoUsed)
            {
                // Values may stay null here, for example a field with only a name, which opens the
                // capture dialog below.
                signatoryName = unsignedFieldInfo.SignatoryName;
                reason = unsignedFieldInfo.Reason;
            }
            else if (!hasCustomSignatoryValues && isDefaultSignatoryInfoUsed)
            {
                signatoryName = Properties.Settings.Default.SignatureInfoSettings.SignatoryName;
                reason = Properties.Settings.Default.SignatureInfoSettings.SignatoryReason;
            }

            // A field's own device mode overrides the setting; a blank field device name falls
            // back to the settings' default device.
            SignatureDeviceSelectionMode selectedSignatureDeviceSelectionMode = unsignedFieldInfo?.DeviceSelectionMode ?? Properties.Settings.Default.DeviceSelectionMode;
            string preferredDeviceName = (string.IsNullOrWhiteSpace(unsignedFieldInfo?.DefaultDevice) ? Properties.Settings.Default.DefaultDevice : unsignedFieldInfo?.DefaultDevice);
            // The signer returns the devices available in that mode and, separately, the preferred
            // device when it could be found.
            var signatureDevices = _documentSigner.GetSignatureDeviceList(selectedSignatureDeviceSelectionMode, preferredDeviceName, out var preferredDevice);

            if (signatureDevices.IsNullOrEmpty())
            {
                // With no device at all there is nothing to capture with, so the pad error message
                // is thrown and shown by the caller.
                throw new Exception(Properties.Resources.SignatureCaptureResultPadErrorMessage);
            }

            // The dialog opens when name or reason is missing, when the mode asks every time, or
            // when the preferred device wasn't found; it is prefilled with whatever is known, and
            // a null result makes PrepareSigningParameters stop.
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

            // Everything is known, so signing goes ahead without a dialog.
            return new SignatureCaptureInfoModel
            {
                SignatoryName = signatoryName,
                SignatoryReason = reason,
                Device = preferredDevice
            };
        }

        private CertificateModel PrepareSigningCertificate()
        {
            // Without a default certificate signing cannot go on; the user is told and null stops
            // the flow.
            CertificateModel certificate = _certificateService.GetDefaultCertificate();

            if (certificate == null)
            {
                var messageInfo = new MessageDialogInfo
                {
                    Title = Properties.Resources.DefaultCertificateMissingTitle,
                    Message = Properties.Resources.DefaultCertificateMissingMessage,
                    PrimaryButtonText = Properties.Resources.OK
                };

                // The dialog's result is not used; null is returned either way.
                DisplayPopupHelper.DisplayForValueResult<bool>(nameof(Views.Dialogs.MessageDialogView), messageInfo);

                return null;
            }

            if (!certificate.IsFromWindowsStore)
            {
                // A file certificate is first tried without a password; only when that fails is
                // the user asked.
                if (!_certificateService.TryLoadKeyFromFile(certificate))
                {
                    System.Security.SecureString password;
                    var passwordPromptInfo = new DialogInfo
                    {
                        Title = string.Empty,
                        Message = Properties.Resources.UseCertificatePasswordPromptTitle
                    };

                    // Asks again after each wrong password, with no limit on tries, until the key
                    // loads or the dialog is cancelled.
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
                // A certificate from the Windows store needs no password prompt here; its key is
                // loaded from the store.
                _certificateService.LoadKeyFromWindowsStore(certificate);
            }

            return certificate;
        }

        /// <summary>
        /// The permission service is set up with one model, so this must run again after every
        /// model replacement: after loading, after each signing and after a restore.
        /// </summary>
        protected void ResetPermissions()
        {
            _permissionService.Initialize(OpenedDocument.DocumentModel);

            HasSignPermission = _permissionService.HasSignPermission;
            HasFormFillPermission = _permissionService.HasFormFillPermission;
            HasAnnotatePermission = _permissionService.HasAnnotatePermission;
            SignatureCertificateLevel = _permissionService.DocMdpCertificationLevel;
        }
        #endregion Event Handling

        #region INavigationAware
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // One instance holds one document for its whole life; later navigations keep it and
            // reload nothing.
            if (OpenedDocument != null)
            {
                return;
            }

            // The document is passed under the assembly-qualified name of its view model type;
            // without that parameter OpenedDocument stays null.
            if (navigationContext.Parameters.TryGetValue(typeof(PdfDocumentViewModel).AssemblyQualifiedName,
                out PdfDocumentViewModel passedViewModel))
            {
                OpenedDocument = passedViewModel;
                LoadRendableItemsFromDocument();

                // Permissions are read after the items are loaded, from the same document model.
                ResetPermissions();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance only for the same document view model, so each open
            // document gets its own view model.
            return navigationContext.Parameters.TryGetValue(
                       typeof(PdfDocumentViewModel).AssemblyQualifiedName, out PdfDocumentViewModel passedViewModel) &&
                   passedViewModel == OpenedDocument;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // nothing to do here
        }
        #endregion INavigationAware

        /// <summary>
        /// Replaces every collection with a new one built from the document, so bindings see new
        /// collections and any view model state not yet written to the document is dropped.
        /// </summary>
        protected void LoadRendableItemsFromDocument()
        {
            if (OpenedDocument != null)
            {
                var textAnnotations = _noteAnnotationService.LoadAnnotations(OpenedDocument.Document)
                    .Select((note) => new TextCommentAnnotationViewModel(note));

                TextAnnotations = new ObservableCollection<TextCommentAnnotationViewModel>(textAnnotations);
                MarkupAnnotations = new ObservableCollection<TextMarkupAnnotationInfo>(_textMarkupAnnotationService.LoadMarkups(OpenedDocument.Document));
                InkAnnotations = new ObservableCollection<IInkAnnotationInfo>(_inkAnnotationService.LoadAnnotations(OpenedDocument.Document));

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
            // The models are copied to a list once, so the lazy caller enumerates the source only
            // once.
            var fieldsModels = generalFormFieldModels.ToList();

            foreach (var model in fieldsModels)
            {
                // expand into as many fields as the RadioButton chice has elements
                if (model.Type == FormFieldType.RadioButton)
                {
                    if (model is RadioButtonFormFieldModel castModel)
                    {
                        // Example: a radio group with three buttons yields three view models on
                        // the same model, with button indices 0, 1 and 2. A radio-typed model that
                        // isn't a radio button model yields none.
                        for (int i = 0; i < castModel.RadioButtons.Count; i++)
                        {
                            yield return new GeneralFormFieldViewModel(model, _formFieldNameGenerator, _radioButtonGroupManager,
                                                                       _radioButtonChoiceValueManager, i);
                        }
                    }
                }
                else // use the name as is
                {
                    // Other field types map one to one; -1 marks that no radio button index
                    // applies.
                    yield return new GeneralFormFieldViewModel(model, _formFieldNameGenerator, _radioButtonGroupManager,
                                                               _radioButtonChoiceValueManager, -1);
                }
            }
        }

        private async void LoadSignatureFieldsFromDocument()
        {
            // Unsigned fields are read from the open document; assigning them through
            // UnsignedFields also updates SaveReady.
            IEnumerable<UnsignedFieldViewModel> unsignedFields = _signatureReader.GetUnsignedFields(OpenedDocument.Document)
                .AsQueryable().ToList().Select((m) => new UnsignedFieldViewModel(m));
            UnsignedFields = new ObservableCollection<UnsignedFieldViewModel>(unsignedFields);

            // Signed fields are read through an engine built from the document model, using the
            // document's password, rather than from the open document object.
            var engine = Services.Helpers.PdfEngineHelper.Create(OpenedDocument.DocumentModel);
            IEnumerable<SignedFieldViewModel> signedFields = _signatureReader.GetSignedFields(engine, OpenedDocument.DocumentPassword).AsQueryable().ToList()
                .Select((m) => new SignedFieldViewModel(m));
            SignedFields = new ObservableCollection<SignedFieldViewModel>(signedFields);
        }

        /// <summary>
        /// Runs after a signature has replaced the document model, while the unsigned model it
        /// replaced is still open; it is disposed right after.
        /// </summary>
        protected virtual void OnDocumentSigned(PdfDocumentModel unsignedDocumentModel)
        {
        }

        /// <summary>
        /// Runs after each change that a comment, markup or ink command made to the document.
        /// </summary>
        protected virtual void OnDocumentEdited()
        {
        }

        /// <summary>
        /// Runs last after a successful signing.
        /// </summary>
        protected virtual void OnSigningFinished()
        {
        }
    }
}
