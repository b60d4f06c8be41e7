using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments;
using Ixnetec.SignPro.Framework;
using Ixnetec.SignPro.Framework.PubSubEvents;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Helpers.FormFieldNameGeneration;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Contracts;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Annotations;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Permissions;
using Ixnetec.SignPro.Services.Screens;
using Ixnetec.SignPro.Services.Search;
using Ixnetec.SignPro.Services.Signatures;
using Ixnetec.SignPro.Services.UndoRedoService;
using Ixnetec.SignPro.ViewModels.Dialogs;
using Ixnetec.SignPro.Views.Dialogs;
using PdfDocument = Patagames.Pdf.Net.PdfDocument;

namespace Ixnetec.SignPro.ViewModels.PageComponents.MainPage
{
    /// <summary>
    /// One open document in the main page: besides the jobs shared with the API screen, its save,
    /// its undo and redo history, the document mode with the authoring of form fields, text search
    /// and the pen display. One instance lives for each open document; only the one navigated to
    /// last answers undo and redo.
    /// </summary>
    public class DocumentSignAndFillViewModel : SignAndFillViewModelBase
    {
        private readonly IUndoRedoService _undoRedoService;
        private readonly ILicenseService _licenseService;
        private readonly IScreenManager<System.Windows.Forms.Screen> _screenManager;
        private readonly IPdfSearchService<PdfDocument> _searchService;
        private DelegateCommand _switchDocumentModeCommand;
        private DelegateCommand<FormFieldCreationRequestedBaseEventArgs> _createFormFieldCommand;
        private DelegateCommand<FormFieldPositionChangedEventArgs> _formFieldPositionChangedCommand;
        private DelegateCommand _markDocumentModifiedCommand;
        private DelegateCommand _searchCommand;
        private DelegateCommand _castToTabletCommand;
        private FormFieldType? _selectedFormFieldType;
        private string _searchText;
        private int _selectedPageIndex;
        private bool _isActive;

        public DocumentSignAndFillViewModel(INoteAnnotationService<PdfDocument> noteAnnotationService,
                    ITextMarkupAnnotationService<TextMarkupAnnotationInfo> textMarkupAnnotationService,
                    IInkAnnotationService inkAnnotationService,
                    ISignatureReader<PdfDocument> signatureReader,
                    IDocumentSigner<PdfDocumentModel> documentSigner,
                    ICertificateService certificateService,
                    IPdfDocumentService documentService,
                    IEventAggregator eventAggregator,
                    ISignatureSettingsService signatureSettingsService,
                    IFormFieldService<PdfDocumentModel> formFieldService,
                    IFieldUniqueNameGenerator<FormFieldType, INameConflictAware> formFieldNameGenerator,
                    IPdfPermissionService<PdfDocumentModel> permissionService,
                    IUndoRedoService undoRedoService,
                    ILicenseService licenseService,
                    IScreenManager<System.Windows.Forms.Screen> screenManager,
                    IPdfSearchService<PdfDocument> searchService)
            : base(noteAnnotationService, textMarkupAnnotationService, inkAnnotationService, signatureReader, documentSigner,
                   certificateService, documentService, eventAggregator, signatureSettingsService, formFieldService,
                   formFieldNameGenerator, permissionService)
        {
            _undoRedoService = undoRedoService;
            _licenseService = licenseService;
            _screenManager = screenManager;
            _searchService = searchService;
            // Outside the API a signature may be placed anywhere the user drags a rectangle.
            AllowManualSignature = true;
            _searchService.TextFound += (sender, result) => SelectedPageIndex = result.PageIndex;
            _eventAggregator.GetEvent<UndoRequestedEvent>().Subscribe(Undo);
            _eventAggregator.GetEvent<RedoRequestedEvent>().Subscribe(Redo);
            _eventAggregator.GetEvent<ClearUndoRedoServiceEvent>().Subscribe(_undoRedoService.ClearAll);
        }

        public DelegateCommand SwitchDocumentModeCommand =>
            _switchDocumentModeCommand ?? (_switchDocumentModeCommand = new DelegateCommand(SwitchDocumentMode));

        public DelegateCommand<FormFieldCreationRequestedBaseEventArgs> CreateFormFieldCommand =>
            _createFormFieldCommand ?? (_createFormFieldCommand = new DelegateCommand<FormFieldCreationRequestedBaseEventArgs>(CreateFormField));

        public DelegateCommand<FormFieldPositionChangedEventArgs> FormFieldPositionChangedCommand =>
            _formFieldPositionChangedCommand ?? (_formFieldPositionChangedCommand = new DelegateCommand<FormFieldPositionChangedEventArgs>(OnFormFieldPositionChanged));

        public DelegateCommand MarkDocumentModifiedCommand =>
            _markDocumentModifiedCommand ?? (_markDocumentModifiedCommand = new DelegateCommand(() => OpenedDocument.HasChanges = true));

        /// <summary>
        /// Searches the document as it is now, as signing and undoing a signature replace it.
        /// </summary>
        public DelegateCommand SearchCommand =>
            _searchCommand ?? (_searchCommand = new DelegateCommand(() =>
            {
                _searchService.Initialize(OpenedDocument.Document);
                _searchService.FindNext(SearchText, false);
            }));

        public DelegateCommand CastToTabletCommand =>
            _castToTabletCommand ?? (_castToTabletCommand = new DelegateCommand(CastToTablet));

        /// <summary>
        /// The kind of form field that dragging a rectangle creates in authoring mode; none while
        /// null.
        /// </summary>
        public FormFieldType? SelectedFormFieldType
        {
            get => _selectedFormFieldType;
            set
            {
                SetProperty(ref _selectedFormFieldType, value);
                RaisePropertyChanged(nameof(IsFormFieldCreationActive));
            }
        }

        public bool IsFormFieldCreationActive => SelectedFormFieldType.HasValue;

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public int SelectedPageIndex
        {
            get => _selectedPageIndex;
            set => SetProperty(ref _selectedPageIndex, value);
        }

        /// <summary>
        /// The first navigation with a document loads what is drawn over its pages, between the
        /// loading events that keep the main page from saving meanwhile; the document then opens in
        /// the default mode and is recorded in the library.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            _isActive = true;
            if (OpenedDocument != null)
            {
                return;
            }

            _eventAggregator.GetEvent<LoadDocumentRendableItemsStartedEvent>().Publish();
            try
            {
                base.OnNavigatedTo(navigationContext);
                if (OpenedDocument == null)
                {
                    return;
                }

                // A document reloaded after saving keeps the mode it was saved in; a signed one is
                // not authored.
                OpenedDocument.DocumentMode = OpenedDocument.DocumentMode ??
                    (_signatureSettingsService.DefaultPdfDocumentMode == PdfDocumentMode.Authoring && CanUseAuthoring && !OpenedDocument.IsSigned
                        ? PdfDocumentMode.Authoring
                        : PdfDocumentMode.SignAndFill);
                ManipulationMode = OpenedDocument.ManipulationMode;
                OpenedDocument.BeginSaving += OnBeginSaving;
                OpenedDocument.Saving += OnSaving;
                PublishLibraryItem();
            }
            finally
            {
                _eventAggregator.GetEvent<LoadDocumentRendableItemsEndedEvent>().Publish();
            }
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _isActive = false;
        }

        private void Undo()
        {
            if (_isActive)
            {
                _undoRedoService.Undo();
            }
        }

        private void Redo()
        {
            if (_isActive)
            {
                _undoRedoService.Redo();
            }
        }

        /// <summary>
        /// The same licences that open the licence-aware settings open authoring.
        /// </summary>
        private bool CanUseAuthoring =>
            _licenseService.LicenceStatus != LicenceStatus.Unlicensed &&
            _licenseService.LicenceStatus != LicenceStatus.Lite &&
            _licenseService.LicenceStatus != LicenceStatus.Standard;

        /// <summary>
        /// Files the document in the library: a signed document under the signed ones, a document
        /// with form fields under the templates, any other under the recent ones only.
        /// </summary>
        private void PublishLibraryItem()
        {
            LibraryCategory category = OpenedDocument.IsSigned ? LibraryCategory.SignedDocuments :
                FormFields.Any() ? LibraryCategory.Templates : LibraryCategory.Recent;
            var item = new LibraryItemModel
            {
                Path = OpenedDocument.OriginalFilePath,
                ThumbnailPath = PdfThumbnailHelper.SaveThumbnail(OpenedDocument.Document, OpenedDocument.OriginalFilePath),
                LastModified = DateTime.Now,
                Category = category
            };
            _eventAggregator.GetEvent<LibraryItemUpdatedEvent>().Publish(new LibraryItemUpdatedEventArgs { Item = item, Category = category });
        }

        /// <summary>
        /// Fields with errors keep the document from being saved.
        /// </summary>
        private void OnBeginSaving(object sender, CancelEventArgs e)
        {
            if (FormFields.OfType<GeneralFormFieldViewModel>().Any(field => !field.IsDeleted && field.HasErrors))
            {
                e.Cancel = true;
                DisplayPopupHelper.Display(ViewNames.MessageDialogView, new MessageDialogInfo
                {
                    Title = Resources.SavingForbiddenDueToErrorsTitle,
                    Message = Resources.SavingForbiddenDueToErrorsMessage,
                    PrimaryButtonText = Resources.OK
                }, true);
            }
        }

        /// <summary>
        /// Lets the bindings that still hold an edit hand it to the form fields first (data binding
        /// runs at a higher priority), then writes the open field edit and the authored form fields
        /// into the document and lets the save go on.
        /// </summary>
        private void OnSaving(object sender, CancelEventArgs e)
        {
            var document = (PdfDocumentViewModel)sender;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    document.Document.FormFill?.ForceToKillFocus();
                    document.ManipulationMode = ManipulationMode;
                    SaveFormFields(document);
                    document.DocumentSavingCompleted.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    document.DocumentSavingCompleted.TrySetResult(false);
                    DisplayPopupHelper.Display(ViewNames.MessageDialogView, new MessageDialogInfo
                    {
                        Title = Resources.SaveFileFailedTitle,
                        Message = ex.Message,
                        PrimaryButtonText = Resources.OK
                    }, true);
                }
            }));
        }

        /// <summary>
        /// Writes authoring mode's changes: the fields of the document that were deleted or
        /// retyped, and its radio buttons that were changed, are removed; its other changed fields
        /// are changed in place. Then the fields drawn that have a type and a name (a group for a
        /// radio button), the retyped ones and the changed radio buttons are added; a radio button
        /// joins the group of its name.
        /// </summary>
        private void SaveFormFields(PdfDocumentViewModel document)
        {
            PdfDocumentModel model = document.DocumentModel;
            List<GeneralFormFieldViewModel> fields = FormFields.OfType<GeneralFormFieldViewModel>().ToList();
            bool IsReplaced(GeneralFormFieldViewModel f) => f.HasChanges && (f.IsTypeChanged || f.Type == FormFieldType.RadioButton);
            foreach (var field in fields.Where(f => f.Model.ObjectNumber > 0 && (f.IsDeleted || IsReplaced(f))))
            {
                _formFieldService.RemoveFormField(field.Model is RadioButtonFormFieldModel
                    ? new RadioButtonFormFieldModel(field.Model.ObjectNumber) { RadioButtons = { new RadioButtonFormFieldModel.RadioButton(field.RadioButtonFieldObjectNumber) } }
                    : field.Model, ref model);
            }

            _formFieldService.SetFormFields(fields.Where(f => f.Model.ObjectNumber > 0 && f.HasChanges && !f.IsDeleted && !IsReplaced(f))
                .Select(f => f.GetModelForSaving()).ToList(), ref model);
            foreach (var field in fields.Where(f => (f.Model.ObjectNumber < 0 || IsReplaced(f)) && f.IsActivated && !f.IsDeleted))
            {
                GeneralFormFieldModel formField = field.GetModelForSaving();
                if (formField is RadioButtonFormFieldModel radioButtons)
                {
                    radioButtons.Name = field.RadioButtonGroup;
                    radioButtons.Value = field.IsTypeChanged ? null : field.Model.Value;
                    radioButtons.RadioButtons.Add(new RadioButtonFormFieldModel.RadioButton(-1)
                    {
                        PageIndex = field.PageIndex,
                        ButtonRect = field.Rect,
                        ChoiceValue = field.RadioButtonChoiceValue
                    });
                }

                _formFieldService.AddFormField(formField, ref model);
            }

            if (model != document.DocumentModel)
            {
                document.DocumentModel = model;
            }
        }

        /// <summary>
        /// Authoring needs its licence and an unsigned document. Unsaved changes are saved first,
        /// under the new mode, so the reopened document shows it; a save that doesn't happen
        /// leaves the mode as it was.
        /// </summary>
        private async void SwitchDocumentMode()
        {
            PdfDocumentMode previousMode = OpenedDocument.DocumentMode ?? PdfDocumentMode.SignAndFill;
            PdfDocumentMode newMode = previousMode == PdfDocumentMode.Authoring ? PdfDocumentMode.SignAndFill : PdfDocumentMode.Authoring;
            if (newMode == PdfDocumentMode.Authoring && !CanUseAuthoring)
            {
                DisplayPopupHelper.Display(ViewNames.MessageDialogView, new MessageDialogInfo
                {
                    Title = Resources.NotLicensedGenericTitle,
                    Message = Resources.NotLicensedForAuthoringMessage,
                    PrimaryButtonText = Resources.OK
                }, true);
                return;
            }

            if (newMode == PdfDocumentMode.Authoring && OpenedDocument.IsSigned)
            {
                OpenedDocument.WarnSignedDocumentOnModeChange();
                return;
            }

            OpenedDocument.DocumentMode = newMode;
            if (OpenedDocument.HasChanges && !await OpenedDocument.TrySaveDocument(Resources.ModeSwitchingMandatorySaveMessage, false))
            {
                OpenedDocument.DocumentMode = previousMode;
                return;
            }

            SelectedFormFieldType = null;
            ManipulationMode = SignAndFillManipulationMode.Select;
            _eventAggregator.GetEvent<DocumentModeChangedEvent>().Publish(newMode);
        }

        /// <summary>
        /// A new field starts without a type, so that giving it the chosen one names it by the
        /// form field view model's own rules.
        /// </summary>
        private void CreateFormField(FormFieldCreationRequestedBaseEventArgs e)
        {
            var field = new GeneralFormFieldViewModel(new GeneralFormFieldModel { Page = e.Page, Rect = e.Rect },
                _formFieldNameGenerator, _radioButtonGroupManager, _radioButtonChoiceValueManager)
            {
                Type = null
            };
            field.Type = SelectedFormFieldType;
            FormFields.Add(field);
            OpenedDocument.HasChanges = true;
        }

        private void OnFormFieldPositionChanged(FormFieldPositionChangedEventArgs e)
        {
            if (e.FormField is GeneralFormFieldViewModel field && !field.IsDeleted)
            {
                field.Rect = e.NewPosition;
            }

            OpenedDocument.HasChanges = true;
        }

        protected override void OnDocumentEdited()
        {
            OpenedDocument.HasChanges = true;
        }

        /// <summary>
        /// Undo erases the stroke; redo draws it again.
        /// </summary>
        protected override void AddInkStroke(InkStrokeEventArgs e)
        {
            base.AddInkStroke(e);
            IInkAnnotationInfo ink = InkAnnotations.Last();
            _undoRedoService.AddAction(new UndoRedoAction(
                () => EraseInkStroke(ink),
                () =>
                {
                    base.AddInkStroke(e);
                    ink = InkAnnotations.Last();
                }));
        }

        /// <summary>
        /// Undo removes the markups, the last first; redo adds them again.
        /// </summary>
        protected override void AddTextMarkupAnnotations(IEnumerable<TextMarkupAnnotationInfo> a)
        {
            List<TextMarkupAnnotationInfo> added = a.ToList();
            base.AddTextMarkupAnnotations(added);
            _undoRedoService.AddAction(new UndoRedoAction(
                () => added.AsEnumerable().Reverse().ToList().ForEach(RemoveTextMarkupAnnotation),
                () => base.AddTextMarkupAnnotations(added)));
        }

        /// <summary>
        /// Undo brings back the document as it was before this signature, from a copy of it saved
        /// now.
        /// </summary>
        protected override void OnDocumentSigned(PdfDocumentModel unsignedDocumentModel)
        {
            _undoRedoService.AddAction(new UndoSigningAction(_documentService, unsignedDocumentModel, RestoreDocument));
        }

        private void RestoreDocument(PdfDocumentModel document)
        {
            PdfDocumentModel replaced = OpenedDocument.DocumentModel;
            OpenedDocument.DocumentModel = document;
            replaced.Dispose();
            LoadRendableItemsFromDocument();
            ResetPermissions();
        }

        /// <summary>
        /// Moves the main window onto the pen display, scaled as the API screen does, and shows on
        /// the first screen the popup that brings it back to where it was.
        /// </summary>
        private void CastToTablet()
        {
            System.Windows.Forms.Screen tabletScreen = _screenManager.TabletScreen;
            if (tabletScreen == null)
            {
                return;
            }

            Window window = Application.Current.MainWindow;
            var originalScreen = new Dictionary<string, double>
            {
                { nameof(Window.Top), window.Top },
                { nameof(Window.Left), window.Left },
                { nameof(Window.Width), window.Width },
                { nameof(Window.Height), window.Height }
            };
            var popup = new Window
            {
                Title = Resources.CastToTabletDialogTitle,
                Content = new ScreenControlPopupView(originalScreen, window.WindowState),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            tabletScreen.GetDpi(W32ScreenImports.DpiType.Effective, out uint dpiX, out uint dpiY);
            double dipsPerInch = dpiX / 96.0;
            window.WindowState = WindowState.Normal;
            window.Top = tabletScreen.Bounds.Top / dipsPerInch;
            window.Left = tabletScreen.Bounds.Left / dipsPerInch;
            window.Height = tabletScreen.Bounds.Height / dipsPerInch;
            window.Width = tabletScreen.Bounds.Width / dipsPerInch;

            _eventAggregator.GetEvent<RetrieveDocumentFromDtuEvent>().Subscribe(RetrieveDocumentFromDtu);
            popup.Show();
        }

        private void RetrieveDocumentFromDtu(Tuple<Dictionary<string, double>, WindowState> originalScreen)
        {
            _eventAggregator.GetEvent<RetrieveDocumentFromDtuEvent>().Unsubscribe(RetrieveDocumentFromDtu);
            Window window = Application.Current.MainWindow;
            window.Top = originalScreen.Item1[nameof(Window.Top)];
            window.Left = originalScreen.Item1[nameof(Window.Left)];
            window.Width = originalScreen.Item1[nameof(Window.Width)];
            window.Height = originalScreen.Item1[nameof(Window.Height)];
            window.WindowState = originalScreen.Item2;
        }
    }
}
