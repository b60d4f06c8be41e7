/*
 * Declares the control's bindable state as dependency properties: document, document mode and
 * tool, permissions, zoom, ink settings, and the annotation and field collections. It also
 * declares the request events that the input code raises. Several property callbacks push changes
 * into the template parts and return early while those parts are still null. Collection properties
 * feed the per-page and info-to-control dictionaries that overlay rendering reads. OnLoaded wires
 * mouse, page, form-fill and IME handlers and OnUnloaded removes them; the form-fill handlers
 * track the focused FreeText field for IME input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.Wpf;
using Patagames.Pdf.Net.EventArguments;
using Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Contracts;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Helpers;
using TextMarkupAnnotationInfo = Ixnetec.SignPro.Models.TextMarkupAnnotationInfo;
using UserControl = System.Windows.Controls.UserControl;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public partial class SignProPdfControl : Control
    {
        /// <summary>
        /// Viewer from the template part PdfViewer. It is null until OnApplyTemplate, which is why
        /// the property callbacks check it.
        /// </summary>
        private PdfViewerExtended _pdfViewer;

        /// <summary>
        /// Overlay canvas above the viewer that holds drag outlines and per-page controls; it is
        /// cleared on every render.
        /// </summary>
        private Canvas _canvas;

        /// <summary>
        /// Ink input surface, shown over the current page only while annotating with ink.
        /// </summary>
        private InkCanvas _inkCanvas;

        /// <summary>
        /// Comment popup; its DataContext is the annotation being edited.
        /// </summary>
        private Popup _popup;

        private Popup _copyPopup;

        private Popup _calendarPopup;

        private SignProCalendar _calendar;

        private Button _popupSaveButton;

        private Button _popupDeleteButton;

        private Button _popupCloseButton;

        private Button _copyPopupButton;

        private ScrollViewer _scrollViewer;

        /// <summary>
        /// Eraser shape for the hit test in PerformEraseIntersection, sized from InkWidth.
        /// </summary>
        private StylusShape _eraseStylusShape;

        private Cursor _commentCursor;

        private Cursor _panCursor;

        private Cursor _panDraggingCursor;

        /// <summary>
        /// Equals 4/3 and is multiplied with the viewer zoom to give overlay scale factors, so zoom
        /// 1.5 gives 2.
        /// </summary>
        private const double WpfToPdfDipSizeRatio = 100.0 / 75.0;

        /// <summary>
        /// Minimum width and height, in client units, of an in-place signing drag before a signing
        /// request is raised.
        /// </summary>
        private const double InPlaceSigningMinDimension = 15;

        /// <summary>
        /// Minimum form-field size in page units for a creation request; width and height must both
        /// be larger than 3.
        /// </summary>
        private const double FormFieldMinWidth = 3;

        private const double FormFieldMinHeight = 3;

        /// <summary>
        /// Step for arrow-key moves of a form field, used both for the move itself and for the
        /// page-bounds check.
        /// </summary>
        private const int _defaultPixelDistanceOnMove = 2;

        /// <summary>
        /// Input languages for which a FreeText field can open the IME editing window.
        /// </summary>
        private readonly HashSet<string> _imeCultures = new HashSet<string> { "zh-TW", "zh-CN", "ja-JP", "ko-KR" };

        public static readonly DependencyProperty PdfDocumentProperty =
            DependencyProperty.Register(
                "PdfDocument",
                typeof(PdfDocument),
                typeof(SignProPdfControl),
                new PropertyMetadata(
                    null,
                    PdfDocumentPropertyChanged));

        public PdfDocument PdfDocument
        {
            get
            {
                return (PdfDocument)GetValue(PdfDocumentProperty);
            }

            set
            {
                SetValue(PdfDocumentProperty, value);
            }
        }

        /// <summary>
        /// Swapping documents keeps the vertical scroll offset when the viewer has a scroll owner.
        /// Before the template is applied, the change is only stored, and OnLoaded hands the
        /// document to the viewer later.
        /// </summary>
        private static void PdfDocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SignProPdfControl)d;
            if (viewer._pdfViewer == null)
            {
                return;
            }

            var currentVerticalOffset = viewer._pdfViewer.ScrollOwner?.VerticalOffset;
            viewer._pdfViewer.Document = e.NewValue as PdfDocument;
            if (currentVerticalOffset != null)
            {
                viewer._pdfViewer.ScrollOwner.ScrollToVerticalOffset(currentVerticalOffset.Value);
            }
        }

        public static readonly DependencyProperty DocumentModeProperty =
            DependencyProperty.Register(
                "DocumentMode",
                typeof(PdfDocumentMode),
                typeof(SignProPdfControl),
                new PropertyMetadata(PdfDocumentMode.SignAndFill, OnDocumentModePropertyChanged));

        public PdfDocumentMode DocumentMode
        {
            get
            {
                return (PdfDocumentMode)GetValue(DocumentModeProperty);
            }

            set
            {
                SetValue(DocumentModeProperty, value);
            }
        }

        /// <summary>
        /// The change takes effect only once both the ink canvas and viewer parts exist; before
        /// that, only the stored value changes.
        /// </summary>
        private static void OnDocumentModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SignProPdfControl)d;
            if (viewer._inkCanvas == null || viewer._pdfViewer == null)
            {
                return;
            }

            viewer.UpdateDocumentLayout();
            viewer.UpdateInkCanvasPlacement();
            viewer.AdjustCursor();
        }

        public static readonly DependencyProperty ManipulationModeProperty =
            DependencyProperty.Register(
                "ManipulationMode",
                typeof(SignAndFillManipulationMode),
                typeof(SignProPdfControl),
                new PropertyMetadata(SignAndFillManipulationMode.Select, OnManipulationModePropertyChanged));

        public SignAndFillManipulationMode ManipulationMode
        {
            get
            {
                return (SignAndFillManipulationMode)GetValue(ManipulationModeProperty);
            }

            set
            {
                SetValue(ManipulationModeProperty, value);
            }
        }

        private static void OnManipulationModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SignProPdfControl)d;
            if (viewer._inkCanvas == null || viewer._pdfViewer == null)
            {
                return;
            }

            viewer.UpdateInkCanvasPlacement();
            viewer.AdjustCursor();
            viewer.UpdateDocumentLayout();
        }

        /// <summary>
        /// When true, a drag on a page in Sign mode starts an in-place signing rectangle, and touch
        /// and pen panning are turned off in Sign mode.
        /// </summary>
        public static readonly DependencyProperty AllowManualSignatureApiModeProperty =
            DependencyProperty.Register(
                "AllowManualSignatureApiMode",
                typeof(bool),
                typeof(SignProPdfControl),
                new PropertyMetadata(true));

        public bool AllowManualSignatureApiMode
        {
            get
            {
                return (bool)GetValue(AllowManualSignatureApiModeProperty);
            }

            set
            {
                SetValue(AllowManualSignatureApiModeProperty, value);
            }
        }

        /// <summary>
        /// Chooses FitToWidth instead of Zoom as the viewer's size mode when the template is
        /// applied and when the viewer's width changes. Ctrl+wheel and pinch zooming switch to
        /// Zoom.
        /// </summary>
        public static readonly DependencyProperty FitWidthZoomApiModeProperty =
            DependencyProperty.Register(
                "FitWidthZoomApiMode",
                typeof(bool),
                typeof(SignProPdfControl),
                new PropertyMetadata(false));

        public bool FitWidthZoomApiMode
        {
            get
            {
                return (bool)GetValue(FitWidthZoomApiModeProperty);
            }

            set
            {
                SetValue(FitWidthZoomApiModeProperty, value);
            }
        }

        public static readonly DependencyProperty HasSignPermissionProperty = DependencyProperty.Register(
            nameof(HasSignPermission),
            typeof(bool),
            typeof(SignProPdfControl),
            new PropertyMetadata(true));

        private static void OnHasSignPermissionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
        }

        public bool HasSignPermission
        {
            get { return (bool)GetValue(HasSignPermissionProperty); }
            set
            {
                SetValue(HasSignPermissionProperty, value);
            }
        }

        public static readonly DependencyProperty HasAnnotatePermissionProperty = DependencyProperty.Register(
            nameof(HasAnnotatePermission),
            typeof(bool),
            typeof(SignProPdfControl),
            new PropertyMetadata(
                true,
                OnHasAnnotatePermissionPropertyChanged));

        private static void OnHasAnnotatePermissionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
        }

        public bool HasAnnotatePermission
        {
            get { return (bool)GetValue(HasAnnotatePermissionProperty); }
            set
            {
                SetValue(HasAnnotatePermissionProperty, value);
            }
        }

        public static readonly DependencyProperty HasFormFillPermissionProperty = DependencyProperty.Register(
            nameof(HasFormFillPermission),
            typeof(bool),
            typeof(SignProPdfControl),
            new PropertyMetadata(
                true,
                OnHasFormFillPermissionPropertyChanged));

        private static void OnHasFormFillPermissionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
        }

        public bool HasFormFillPermission
        {
            get { return (bool)GetValue(HasFormFillPermissionProperty); }
            set
            {
                SetValue(HasFormFillPermissionProperty, value);
            }
        }

        public static readonly DependencyProperty SignatureCertificateLevelProperty = DependencyProperty.Register(
            nameof(SignatureCertificateLevel),
            typeof(CertificationLevel),
            typeof(SignProPdfControl),
            new PropertyMetadata(CertificationLevel.None, OnSignatureCertificateLevelPropertyChanged));

        /// <summary>
        /// Each change recomputes the warning text through UpdateCertificationLevelWarning.
        /// </summary>
        private static void OnSignatureCertificateLevelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
            control.UpdateCertificationLevelWarning();
        }

        public CertificationLevel SignatureCertificateLevel
        {
            get { return (CertificationLevel)GetValue(SignatureCertificateLevelProperty); }
            set
            {
                SetValue(SignatureCertificateLevelProperty, value);
            }
        }

        public static readonly DependencyProperty IsShowingCertificationLevelWarningProperty = DependencyProperty.Register(
            nameof(IsShowingCertificationLevelWarning),
            typeof(bool),
            typeof(SignProPdfControl),
            new PropertyMetadata(false));

        public bool IsShowingCertificationLevelWarning
        {
            get { return (bool)GetValue(IsShowingCertificationLevelWarningProperty); }
            set
            {
                SetValue(IsShowingCertificationLevelWarningProperty, value);
            }
        }

        public static readonly DependencyProperty CertificationLevelWarningProperty = DependencyProperty.Register(
            nameof(CertificationLevelWarning),
            typeof(string),
            typeof(SignProPdfControl),
            new PropertyMetadata(null));

        public string CertificationLevelWarning
        {
            get { return (string)GetValue(CertificationLevelWarningProperty); }
            set
            {
                SetValue(CertificationLevelWarningProperty, value);
            }
        }

        public static readonly DependencyProperty IsFormFieldCreationActiveProperty = DependencyProperty.Register(
            nameof(IsFormFieldCreationActive),
            typeof(bool),
            typeof(SignProPdfControl),
            new PropertyMetadata(true, OnIsFormFieldCreationActivePropertyChanged));

        /// <summary>
        /// Switching field creation updates the cursor and layout. On the next render, form fields
        /// take input only while creation is off.
        /// </summary>
        private static void OnIsFormFieldCreationActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SignProPdfControl)d;
            if (viewer._inkCanvas == null || viewer._pdfViewer == null)
            {
                return;
            }

            viewer.AdjustCursor();
            viewer.UpdateDocumentLayout();
        }

        public bool IsFormFieldCreationActive
        {
            get { return (bool)GetValue(IsFormFieldCreationActiveProperty); }
            set
            {
                SetValue(IsFormFieldCreationActiveProperty, value);
            }
        }

        public static readonly DependencyProperty InkColorProperty = DependencyProperty.Register(
            nameof(InkColor),
            typeof(Color),
            typeof(SignProPdfControl),
            new PropertyMetadata(default(Color), OnInkColorPropertyChanged));

        /// <summary>
        /// Applies the colour to new strokes. Before the template exists, the value waits for
        /// OnLoaded.
        /// </summary>
        private static void OnInkColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SignProPdfControl)d;
            if (viewer._inkCanvas == null)
            {
                return;
            }

            viewer._inkCanvas.DefaultDrawingAttributes.Color = (Color)e.NewValue;
        }

        public Color InkColor
        {
            get { return (Color)GetValue(InkColorProperty); }
            set
            {
                SetValue(InkColorProperty, value);
            }
        }

        public static readonly DependencyProperty InkWidthProperty = DependencyProperty.Register(
            nameof(InkWidth),
            typeof(double),
            typeof(SignProPdfControl),
            new PropertyMetadata(0d, OnInkWidthPropertyChanged));

        /// <summary>
        /// New strokes are drawn InkWidth × Zoom wide on screen, so width 2 at zoom 1.5 draws 3
        /// units wide; the eraser shape gets the same size.
        /// </summary>
        private static void OnInkWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SignProPdfControl)d;
            if (viewer._inkCanvas == null)
            {
                return;
            }

            double width = (double)e.NewValue * viewer.Zoom;
            viewer._inkCanvas.DefaultDrawingAttributes.Width = width;
            viewer._inkCanvas.DefaultDrawingAttributes.Height = width;
            viewer._eraseStylusShape = new EllipseStylusShape(width, width);
        }

        public double InkWidth
        {
            get { return (double)GetValue(InkWidthProperty); }
            set
            {
                SetValue(InkWidthProperty, value);
            }
        }

        public static readonly DependencyProperty TextCommentAnnotationsProperty = DependencyProperty.Register(
            nameof(TextCommentAnnotations),
            typeof(IEnumerable<ITextAnnotationInfo>),
            typeof(SignProPdfControl),
            new PropertyMetadata(null, OnTextCommentAnnotationsPropertyChanged));

        /// <summary>
        /// Each collection property reuses OnRenderableItemsPropertyChanged with its own handler,
        /// dictionaries and clear action. The out and ref arguments are this control's own fields,
        /// which are replaced in place.
        /// </summary>
        private static void OnTextCommentAnnotationsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
            control.OnRenderableItemsPropertyChanged(
                control.OnTextAnnotationsCollectionChanged,
                out control._pageTextCommentAnnotations,
                ref control._textCommentAnnotationsViewMappings,
                control.ClearTextCommentAnnotationButton,
                e);
        }

        public IEnumerable<ITextAnnotationInfo> TextCommentAnnotations
        {
            get { return (IEnumerable<ITextAnnotationInfo>)GetValue(TextCommentAnnotationsProperty); }
            set
            {
                SetValue(TextCommentAnnotationsProperty, value);
            }
        }

        public static readonly DependencyProperty TextMarkupAnnotationsProperty = DependencyProperty.Register(
            nameof(TextMarkupAnnotations),
            typeof(IEnumerable<ITextMarkupAnnotationInfo>),
            typeof(SignProPdfControl),
            new PropertyMetadata(null, OnTextMarkupAnnotationsPropertyChanged));

        private static void OnTextMarkupAnnotationsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
            control.OnRenderableItemsPropertyChanged(
                control.OnTextMarkupAnnotationsCollectionChanged,
                out control._pageTextMarkupAnnotations,
                ref control._textMarkupAnnotationsViewMappings,
                control.ClearTextMarkupAnnotationButton,
                e);
        }

        /// <summary>
        /// Markup annotations get their buttons lazily on the next render, and the PdfPage of each
        /// affected page is disposed.
        /// </summary>
        private void OnTextMarkupAnnotationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnRenderItemsCollectionChanged(
                _pageTextMarkupAnnotations,
                _textMarkupAnnotationsViewMappings,
                TextMarkupAnnotations,
                item => _textMarkupAnnotationsViewMappings[item] = null,
                ClearTextMarkupAnnotationButton,
                e,
                shouldDisposeContainingPage: true);
        }

        public IEnumerable<ITextMarkupAnnotationInfo> TextMarkupAnnotations
        {
            get { return (IEnumerable<ITextMarkupAnnotationInfo>)GetValue(TextMarkupAnnotationsProperty); }
            set
            {
                SetValue(TextMarkupAnnotationsProperty, value);
            }
        }

        public static readonly DependencyProperty UnsignedFieldsProperty = DependencyProperty.Register(
            nameof(UnsignedFields),
            typeof(IEnumerable<IUnsignedFieldInfo>),
            typeof(SignProPdfControl),
            new PropertyMetadata(null, OnUnsignedFieldsPropertyChanged));

        private static void OnUnsignedFieldsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
            control.OnRenderableItemsPropertyChanged(
                control.OnUnsignedFieldsCollectionChanged,
                out control._pageUnsignedFields,
                ref control._unsignedFieldsViewMappings,
                control.ClearUnsignedFieldButton,
                e);
        }

        /// <summary>
        /// Unsigned fields, and likewise signed and form fields below, follow the same pattern but
        /// leave pages undisposed.
        /// </summary>
        private void OnUnsignedFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnRenderItemsCollectionChanged(
                _pageUnsignedFields,
                _unsignedFieldsViewMappings,
                UnsignedFields,
                item => _unsignedFieldsViewMappings[item] = null,
                ClearUnsignedFieldButton,
                e,
                shouldDisposeContainingPage: false);
        }

        public IEnumerable<IUnsignedFieldInfo> UnsignedFields
        {
            get { return (IEnumerable<IUnsignedFieldInfo>)GetValue(UnsignedFieldsProperty); }
            set
            {
                SetValue(UnsignedFieldsProperty, value);
            }
        }

        public static readonly DependencyProperty SignedFieldsProperty = DependencyProperty.Register(
            nameof(SignedFields),
            typeof(IEnumerable<ISignedFieldInfo>),
            typeof(SignProPdfControl),
            new PropertyMetadata(null, OnSignedFieldsPropertyChanged));

        private static void OnSignedFieldsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SignProPdfControl control = (SignProPdfControl)sender;
            control.OnRenderableItemsPropertyChanged(
                control.OnSignedFieldsCollectionChanged,
                out control._pageSignedFields,
                ref control._signedFieldsViewMappings,
                control.ClearSignedFieldButton,
                e);
        }

        private void OnSignedFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnRenderItemsCollectionChanged(
                _pageSignedFields,
                _signedFieldsViewMappings,
                SignedFields,
                item => _signedFieldsViewMappings[item] = null,
                ClearSignedFieldButton,
                e,
                shouldDisposeContainingPage: false);
        }

        public IEnumerable<ISignedFieldInfo> SignedFields
        {
            get { return (IEnumerable<ISignedFieldInfo>)GetValue(SignedFieldsProperty); }
            set
            {
                SetValue(SignedFieldsProperty, value);
            }
        }

        public static readonly DependencyProperty InkAnnotationsProperty = DependencyProperty.Register(
            nameof(InkAnnotations),
            typeof(ObservableCollection<IInkAnnotationInfo>),
            typeof(SignProPdfControl),
            new PropertyMetadata(null, OnInkAnnotationsPropertyChanged));

        /// <summary>
        /// Ink annotations have no overlay dictionaries; this only moves the CollectionChanged
        /// subscription to the new collection.
        /// </summary>
        private static void OnInkAnnotationsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SignProPdfControl)d;
            if (e.OldValue is ObservableCollection<IInkAnnotationInfo> oldValue)
            {
                oldValue.CollectionChanged -= viewer.OnInkAnnotationsCollectionChanged;
            }

            if (e.NewValue is ObservableCollection<IInkAnnotationInfo> newValue)
            {
                newValue.CollectionChanged += viewer.OnInkAnnotationsCollectionChanged;
            }
        }

        /// <summary>
        /// Page where the current erase gesture started, or -1 when none is in progress.
        /// </summary>
        private int _erasePage = -1;

        /// <summary>
        /// Last erase point in page coordinates; null outside an erase gesture.
        /// </summary>
        private Point? _previousErasePoint;

        /// <summary>
        /// Hit-test strokes built from each ink annotation's pen data on its first erase test and
        /// reused afterwards; an entry is dropped when its annotation is removed.
        /// </summary>
        private readonly Dictionary<IInkAnnotationInfo, Stroke> _cachedInkIntersectionStrokes = new Dictionary<IInkAnnotationInfo, Stroke>();

        /// <summary>
        /// Add and Remove dispose the PdfPage object of each affected page and invalidate the
        /// viewer. Remove also drops the cached hit-test stroke.
        /// </summary>
        private void OnInkAnnotationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (IInkAnnotationInfo removedItem in e.OldItems)
                {
                    PdfDocument.Pages[removedItem.PageIndex].Dispose();
                    _cachedInkIntersectionStrokes[removedItem] = null;
                    _cachedInkIntersectionStrokes.Remove(removedItem);
                }

                _pdfViewer.InvalidateVisual();
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (IInkAnnotationInfo addedItem in e.NewItems)
                {
                    PdfDocument.Pages[addedItem.PageIndex].Dispose();
                }

                _pdfViewer.InvalidateVisual();
            }
        }

        public ObservableCollection<IInkAnnotationInfo> InkAnnotations
        {
            get { return (ObservableCollection<IInkAnnotationInfo>)GetValue(InkAnnotationsProperty); }
            set
            {
                SetValue(InkAnnotationsProperty, value);
            }
        }

        public static readonly DependencyProperty FormFieldsProperty = DependencyProperty.Register(
            nameof(FormFields),
            typeof(ObservableCollection<IFormFieldInfo>),
            typeof(SignProPdfControl),
            new PropertyMetadata(null, OnFormFieldsPropertyChanged));

        private static void OnFormFieldsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
            control.OnRenderableItemsPropertyChanged(
                control.OnFormFieldsCollectionChanged,
                out control._pageFormFields,
                ref control._formFieldsViewMappings,
                control.ClearFormFieldControl,
                e);
        }

        private void OnFormFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnRenderItemsCollectionChanged(
                _pageFormFields,
                _formFieldsViewMappings,
                FormFields,
                item => _formFieldsViewMappings[item] = null,
                ClearFormFieldControl,
                e,
                shouldDisposeContainingPage: false);
        }

        public ObservableCollection<IFormFieldInfo> FormFields
        {
            get { return (ObservableCollection<IFormFieldInfo>)GetValue(FormFieldsProperty); }
            set
            {
                SetValue(FormFieldsProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedPageIndexProperty = DependencyProperty.Register(
            nameof(SelectedPageIndex),
            typeof(int),
            typeof(SignProPdfControl),
            new PropertyMetadata(0, OnSelectedPageIndexPropertyChanged));

        /// <summary>
        /// Scrolls to the newly selected page only when no part of it is in the viewport, so
        /// selecting a visible page does not move the view.
        /// </summary>
        private static void OnSelectedPageIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (SignProPdfControl)d;
            if (viewer._pdfViewer == null)
            {
                return;
            }

            if (!viewer._pdfViewer.CalcActualRect((int)e.NewValue).IntersectsWith(viewer.PdfViewerClientRect))
            {
                viewer.ScrollToCurrentPage();
            }
        }

        public int SelectedPageIndex
        {
            get { return (int)GetValue(SelectedPageIndexProperty); }

            set
            {
                SetValue(SelectedPageIndexProperty, value);
            }
        }

        /// <summary>
        /// Latest text selection from the viewer, replaced on each SelectionChanged.
        /// </summary>
        public SelectInfo SelectedInfo { get; set; }

        /// <summary>
        /// When false, OnPdfViewerLoaded restores VerticalScrollingOffset and Zoom instead of
        /// applying the default zoom from settings.
        /// </summary>
        public static readonly DependencyProperty IsNewlyOpenedProperty = DependencyProperty.Register(
            "IsNewlyOpened",
            typeof(bool),
            typeof(SignProPdfControl),
            new PropertyMetadata(true));

        public bool IsNewlyOpened
        {
            get { return (bool)GetValue(IsNewlyOpenedProperty); }
            set
            {
                SetValue(IsNewlyOpenedProperty, value);
            }
        }

        /// <summary>
        /// NaN means no zoom has been chosen yet. OnPdfViewerSizeChanged replaces NaN with a
        /// width-based value, and ResetZoom leaves the viewer's zoom alone while Zoom is NaN.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            nameof(Zoom),
            typeof(double),
            typeof(SignProPdfControl),
            new PropertyMetadata(double.NaN, OnZoomPropertyChanged));

        private static void OnZoomPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SignProPdfControl)sender;
            double newValue = (double)e.NewValue;
            control.ResetZoom(newValue);
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set
            {
                SetValue(ZoomProperty, value);
            }
        }

        /// <summary>
        /// MinZoom and MaxZoom only bound the default zoom taken from settings in
        /// OnPdfViewerLoaded. Both default to 1.0, and the constructor sets them from settings.
        /// </summary>
        public static readonly DependencyProperty MinZoomProperty = DependencyProperty.Register(
            nameof(MinZoom),
            typeof(double),
            typeof(SignProPdfControl),
            new PropertyMetadata(1.0));

        public double MinZoom
        {
            get { return (double)GetValue(MinZoomProperty); }
            set
            {
                SetValue(MinZoomProperty, value);
            }
        }

        public static readonly DependencyProperty MaxZoomProperty = DependencyProperty.Register(
            nameof(MaxZoom),
            typeof(double),
            typeof(SignProPdfControl),
            new PropertyMetadata(1.0));

        public double MaxZoom
        {
            get { return (double)GetValue(MaxZoomProperty); }
            set
            {
                SetValue(MaxZoomProperty, value);
            }
        }

        public static readonly DependencyProperty CanUseHandWritingRecognitionProperty = DependencyProperty.Register(
            "CanUseHandWritingRecognition",
            typeof(bool),
            typeof(SignProPdfControl),
            new PropertyMetadata(false));

        public bool CanUseHandWritingRecognition
        {
            get { return (bool)GetValue(CanUseHandWritingRecognitionProperty); }
            set
            {
                SetValue(CanUseHandWritingRecognitionProperty, value);
            }
        }

        public static readonly DependencyProperty VerticalScrollingOffsetProperty = DependencyProperty.Register(
            nameof(VerticalScrollingOffset),
            typeof(double),
            typeof(SignProPdfControl),
            new PropertyMetadata(0.0));

        public double VerticalScrollingOffset
        {
            get { return (double)GetValue(VerticalScrollingOffsetProperty); }
            set
            {
                SetValue(VerticalScrollingOffsetProperty, value);
            }
        }

        /// <summary>
        /// Forces the Zoom size mode, then sets the viewer zoom with ZoomChanged detached, so
        /// OnPdfViewerZoomChanged does not write the value back. Finally it rescales the ink pen to
        /// InkWidth × zoomFactor.
        /// </summary>
        private void ResetZoom(double zoomFactor)
        {
            if (_pdfViewer != null)
            {
                _pdfViewer.SizeMode = SizeModes.Zoom;
            }

            if (_pdfViewer != null && !double.IsNaN(zoomFactor))
            {
                _pdfViewer.ZoomChanged -= OnPdfViewerZoomChanged;
                _pdfViewer.Zoom = (float)zoomFactor;
                _pdfViewer.ZoomChanged += OnPdfViewerZoomChanged;
            }

            if (_inkCanvas != null)
            {
                _inkCanvas.DefaultDrawingAttributes.Width = InkWidth * zoomFactor;
                _inkCanvas.DefaultDrawingAttributes.Height = InkWidth * zoomFactor;
            }
        }

        /// <summary>
        /// Cursors are loaded from application resources on first use and cached. A missing
        /// resource leaves the property null, which gives the viewer its default cursor.
        /// </summary>
        private Cursor CommentCursor
        {
            get
            {
                if (_commentCursor == null)
                {
                    var resource = Application.GetResourceStream(new Uri("Assets/comment.cur", UriKind.Relative));
                    if (resource != null)
                    {
                        _commentCursor = new Cursor(resource.Stream);
                    }
                }

                return _commentCursor;
            }
        }

        private Cursor PanCursor
        {
            get
            {
                if (_panCursor == null)
                {
                    var resource = Application.GetResourceStream(new Uri("Assets/hand.cur", UriKind.Relative));
                    if (resource != null)
                    {
                        _panCursor = new Cursor(resource.Stream);
                    }
                }

                return _panCursor;
            }
        }

        private Cursor PanDraggingCursor
        {
            get
            {
                if (_panDraggingCursor == null)
                {
                    var resource = Application.GetResourceStream(new Uri("Assets/handGrip.cur", UriKind.Relative));
                    if (resource != null)
                    {
                        _panDraggingCursor = new Cursor(resource.Stream);
                    }
                }

                return _panDraggingCursor;
            }
        }

        /// <summary>
        /// Handler delegates are kept in fields, so the instances given to AddHandler in OnLoaded
        /// are the same ones RemoveHandler receives in OnUnloaded. Zoom limits come from settings.
        /// </summary>
        public SignProPdfControl()
        {
            DefaultStyleKey = typeof(SignProPdfControl);
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            _onMouseDownHandler = OnMouseDown;
            _onMouseMoveHandler = OnMouseMove;
            _onMouseUpHandler = OnMouseUp;

            FocusVisualStyle = null;
            MinZoom = Ixnetec.SignPro.Properties.Settings.Default.DefaultMinZoom;
            MaxZoom = Ixnetec.SignPro.Properties.Settings.Default.DefaultMaxZoom;
        }

        private readonly MouseButtonEventHandler _onMouseDownHandler;

        private readonly MouseButtonEventHandler _onMouseUpHandler;

        private readonly MouseEventHandler _onMouseMoveHandler;

        /// <summary>
        /// Mouse handlers are added with handledEventsToo true, so they run even when the viewer
        /// handles the event. The viewer, ink canvas and PdfDocument must exist by now, since they
        /// are used without null checks. Ink settings here use the unzoomed InkWidth.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseRightButtonUp += OnMouseRightButtonUp;
            AddHandler(MouseDownEvent, _onMouseDownHandler, true);
            AddHandler(MouseMoveEvent, _onMouseMoveHandler, true);
            AddHandler(MouseUpEvent, _onMouseUpHandler, true);
            _pdfViewer.CurrentPageChanged += OnPdfViewerCurrentPageChanged;
            _pdfViewer.Document = PdfDocument;
            _inkCanvas.DefaultDrawingAttributes.Color = InkColor;
            _inkCanvas.DefaultDrawingAttributes.Width = InkWidth;
            _inkCanvas.DefaultDrawingAttributes.Height = InkWidth;
            _eraseStylusShape = new EllipseStylusShape(InkWidth, InkWidth);
            PdfDocument.FormFill.FocusChanged += FormFill_FocusChanged;
            PdfDocument.FormFill.Invalidate += FormFill_Invalidate;
            InputMethod.Current.StateChanged += ImeStateChanged;
        }

        /// <summary>
        /// When the IME changes state while a FreeText field is focused, the IME editing window is
        /// offered for that field.
        /// </summary>
        private void ImeStateChanged(object sender, InputMethodStateChangedEventArgs e)
        {
            if (_focusedTextField != null)
            {
                HandleImeInputRequest(_focusedTextField);
            }
        }

        /// <summary>
        /// Set when form-fill focus is gained and consumed by the next invalidation, which
        /// identifies the newly focused field.
        /// </summary>
        private bool _isFocusTextFieldChanged;

        /// <summary>
        /// FreeText field last focused or clicked; cleared when form-fill focus is lost.
        /// </summary>
        private PdfField _focusedTextField;

        /// <summary>
        /// Form-fill reports focus and redraw separately. The first invalidation after focus is
        /// gained is used to find which field took focus: the field under the invalidated area
        /// becomes the focused text field if it is a FreeText field. The flag is reset after every
        /// invalidation.
        /// </summary>
        private void FormFill_Invalidate(object sender, InvalidatePageEventArgs e)
        {
            if (_isFocusTextFieldChanged)
            {
                PdfField focusedField = FindFieldByIntersection(e.Rect);
                if (focusedField != null)
                {
                    var generalFormFieldModel =
                        new PdfiumFormFieldService().LoadFormFields(PdfDocument)
                            .FirstOrDefault(field => field.Name == focusedField.FullName);
                    if (generalFormFieldModel?.Type == FormFieldType.FreeText)
                    {
                        _focusedTextField = focusedField;
                    }
                }
            }

            _isFocusTextFieldChanged = false;
        }

        /// <summary>
        /// Returns the field of the first form control whose rectangle overlaps the invalidated
        /// one, or null if none does. Both rectangles have their edge pairs ordered with Min and
        /// Max, since either pair may be stored swapped. They are then built as RectangleF values
        /// with the top as Y and top minus bottom as height.
        /// </summary>
        private PdfField FindFieldByIntersection(FS_RECTF invalidationRect)
        {
            PdfField focusedField = null;
            foreach (PdfControl pdfFormField in PdfDocument.FormFill.InterForm.Controls)
            {
                float fieldLeft = Math.Min(pdfFormField.Rect.left, pdfFormField.Rect.right);
                float fieldRight = Math.Max(pdfFormField.Rect.left, pdfFormField.Rect.right);
                float fieldTop = Math.Max(pdfFormField.Rect.top, pdfFormField.Rect.bottom);
                float fieldBottom = Math.Min(pdfFormField.Rect.top, pdfFormField.Rect.bottom);

                float invalidationLeft = Math.Min(invalidationRect.left, invalidationRect.right);
                float invalidationRight = Math.Max(invalidationRect.left, invalidationRect.right);
                float invalidationTop = Math.Max(invalidationRect.top, invalidationRect.bottom);
                float invalidationBottom = Math.Min(invalidationRect.top, invalidationRect.bottom);

                System.Drawing.RectangleF pdfFormFieldRect = new System.Drawing.RectangleF(fieldLeft, fieldTop, fieldRight - fieldLeft, fieldTop - fieldBottom);
                System.Drawing.RectangleF invalidationAreaRect = new System.Drawing.RectangleF(invalidationLeft, invalidationTop, invalidationRight - invalidationLeft, invalidationTop - invalidationBottom);

                if (pdfFormFieldRect.IntersectsWith(invalidationAreaRect))
                {
                    focusedField = pdfFormField.Field;
                    break;
                }
            }

            return focusedField;
        }

        private void FormFill_FocusChanged(object sender, FocusChangedEventArgs e)
        {
            _isFocusTextFieldChanged = e.IsFocused;
            if (!_isFocusTextFieldChanged)
            {
                _focusedTextField = null;
            }
        }

        /// <summary>
        /// Mirrors OnLoaded for the mouse, page, FormFill and IME handlers.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            MouseLeftButtonUp -= OnMouseLeftButtonUp;
            MouseRightButtonUp -= OnMouseRightButtonUp;
            _pdfViewer.CurrentPageChanged -= OnPdfViewerCurrentPageChanged;
            RemoveHandler(MouseDownEvent, _onMouseDownHandler);
            RemoveHandler(MouseMoveEvent, _onMouseMoveHandler);
            RemoveHandler(MouseUpEvent, _onMouseUpHandler);
            if (PdfDocument != null)
            {
                PdfDocument.FormFill.FocusChanged -= FormFill_FocusChanged;
                PdfDocument.FormFill.Invalidate -= FormFill_Invalidate;
            }

            InputMethod.Current.StateChanged -= ImeStateChanged;
        }

        public void ScrollToCurrentPage()
        {
            _pdfViewer.ScrollToPage(SelectedPageIndex);
        }

        /// <summary>
        /// True when the last mouse press landed on the viewer itself without hitting a form field
        /// and outside TextComment mode; OnMouseDown sets it.
        /// </summary>
        public bool ShouldGetFocus { get; private set; }

        #region Event Implementation

        /// <summary>
        /// Each event below is raised through a protected virtual On method that does nothing when
        /// there are no subscribers.
        /// </summary>
        public event EventHandler<TextMarkupAnnotationDeleteRequestedEventArgs> TextMarkupAnnotationDeleteRequested;

        protected virtual void OnTextMarkupAnnotationDeleteRequested(TextMarkupAnnotationDeleteRequestedEventArgs e)
        {
            TextMarkupAnnotationDeleteRequested?.Invoke(this, e);
        }

        public event EventHandler<TextMarkupAnnotationsAddRequestedEventArgs> TextMarkupAnnotationsAddRequested;

        protected virtual void OnTextMarkupAnnotationsAddRequested(TextMarkupAnnotationsAddRequestedEventArgs e)
        {
            TextMarkupAnnotationsAddRequested?.Invoke(this, e);
        }

        public event EventHandler<TextCommentAnnotationCreationRequestEventArgs> TextCommentAnnotationCreationRequested;

        protected virtual void OnTextCommentAnnotationCreationRequested(TextCommentAnnotationCreationRequestEventArgs e)
        {
            TextCommentAnnotationCreationRequested?.Invoke(this, e);
        }

        public event EventHandler<TextCommentAnnotationEventArgs> TextCommentAnnotationSaveRequested;

        protected virtual void OnTextCommentAnnotationSaveRequested(TextCommentAnnotationEventArgs e)
        {
            TextCommentAnnotationSaveRequested?.Invoke(this, e);
        }

        public event EventHandler<TextCommentAnnotationEventArgs> TextCommentAnnotationDeleteRequested;

        protected virtual void OnTextCommentAnnotationDeleteRequested(TextCommentAnnotationEventArgs e)
        {
            TextCommentAnnotationDeleteRequested?.Invoke(this, e);
        }

        public event EventHandler<TextCommentAnnotationEventArgs> TextCommentAnnotationResetRequested;

        protected virtual void OnTextCommentAnnotationResetRequested(TextCommentAnnotationEventArgs e)
        {
            TextCommentAnnotationResetRequested?.Invoke(this, e);
        }

        public event EventHandler<InkStrokeEventArgs> InkStrokeAdded;

        protected virtual void OnInkStrokeAdded(InkStrokeEventArgs e)
        {
            InkStrokeAdded?.Invoke(this, e);
        }

        public event EventHandler<EraseInkEventArgs> InkStrokeErased;

        protected virtual void OnInkStrokeErased(EraseInkEventArgs e)
        {
            InkStrokeErased?.Invoke(this, e);
        }

        public event EventHandler<InPlaceSigningRequestedEventArgs> InPlaceSigningRequested;

        protected virtual void OnInPlaceSigningRequested(InPlaceSigningRequestedEventArgs e)
        {
            InPlaceSigningRequested?.Invoke(this, e);
        }

        public event EventHandler<SigningInFieldRequestedEventArgs> SigningInFieldRequested;

        protected virtual void OnSigningInFieldRequested(SigningInFieldRequestedEventArgs e)
        {
            SigningInFieldRequested?.Invoke(this, e);
        }

        public event EventHandler<SignedFieldEventArgs> SignedFieldDetailsRequested;

        protected virtual void OnSignedFieldDetailsRequested(SignedFieldEventArgs e)
        {
            SignedFieldDetailsRequested?.Invoke(this, e);
        }

        public event EventHandler<FormFieldCreationRequestedBaseEventArgs> FormFieldCreationRequested;

        protected virtual void OnFormFieldCreationRequested(FormFieldCreationRequestedBaseEventArgs e)
        {
            FormFieldCreationRequested?.Invoke(this, e);
        }

        public event EventHandler<FormFieldPositionChangedEventArgs> FormFieldPositionChanged;

        protected virtual void OnFormFieldPositionChanged(FormFieldPositionChangedEventArgs e)
        {
            FormFieldPositionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised with null event args.
        /// </summary>
        public event EventHandler MarkDocumentModifiedRequested;

        protected virtual void OnMarkDocumentModifiedRequest()
        {
            MarkDocumentModifiedRequested?.Invoke(this, null);
        }

        #endregion

        public void UpdateDocumentLayout()
        {
            _pdfViewer?.UpdateDocLayout();
        }

        /// <summary>
        /// Shows the ink canvas only in SignAndFill mode with the AnnotateWithInk tool. While it is
        /// shown, the overlay canvas stops hit-testing, so strokes reach the ink canvas.
        /// </summary>
        private void UpdateInkCanvasPlacement()
        {
            if (DocumentMode == PdfDocumentMode.Authoring ||
                ManipulationMode != SignAndFillManipulationMode.AnnotateWithInk ||
                _pdfViewer == null)
            {
                _inkCanvas.Visibility = Visibility.Collapsed;
                _canvas.IsHitTestVisible = true;
                return;
            }

            // Update visibility before setting margins so it is accounted in _pdfViewer.ActualWidth.
            _inkCanvas.Visibility = Visibility.Visible;

            _inkCanvas.UseCustomCursor = true;

            _inkCanvas.Cursor = Cursors.Pen;
            _canvas.IsHitTestVisible = false;

            // The ink canvas covers only the current page: it is sized to the page's client
            // rectangle, and its margin places it at the page while reserving the scroll-bar
            // strips on the right and bottom. Example: ActualWidth 1000 and ViewportWidth 983
            // leave a right margin of 17.
            Rect pageRect = _pdfViewer.CalcActualRect(_pdfViewer.CurrentIndex);

            _inkCanvas.Width = pageRect.Width;
            _inkCanvas.Height = pageRect.Height;
            double rightMargin = _scrollViewer.ActualWidth - _scrollViewer.ViewportWidth;
            double bottomMargin = _scrollViewer.ActualHeight - _scrollViewer.ViewportHeight;
            _inkCanvas.Margin = new Thickness(pageRect.X, pageRect.Y, rightMargin, bottomMargin);
        }

        /// <summary>
        /// Returns true when there is no viewer to focus; otherwise returns whether the viewer took
        /// focus.
        /// </summary>
        public bool FocusViewer()
        {
            return _pdfViewer == null || _pdfViewer.Focus();
        }

        /// <summary>
        /// Holding Space turns on the pan tool in every mode, shows the grip cursor while the left
        /// button is down, and hides the ink canvas. Otherwise Authoring uses a crosshair with no
        /// viewer mouse handling while field creation is on, and text selection while it is off.
        /// SignAndFill sets the mouse mode and cursor per tool, and an unknown tool throws.
        /// </summary>
        private void AdjustCursor()
        {
            if (Keyboard.IsKeyDown(Key.Space))
            {
                if (ManipulationMode == SignAndFillManipulationMode.AnnotateWithInk)
                {
                    _inkCanvas.Visibility = Visibility.Collapsed;
                }

                _pdfViewer.MouseMode = MouseModes.PanTool;
                _pdfViewer.Cursor = Mouse.LeftButton == MouseButtonState.Pressed ? PanDraggingCursor : PanCursor;
                return;
            }

            if (DocumentMode == PdfDocumentMode.Authoring)
            {
                if (IsFormFieldCreationActive)
                {
                    _pdfViewer.MouseMode = MouseModes.None;
                    _pdfViewer.Cursor = Cursors.Cross;
                }
                else
                {
                    _pdfViewer.MouseMode = MouseModes.SelectTextTool;
                    _pdfViewer.Cursor = null;
                }
            }
            else
            {
                switch (ManipulationMode)
                {
                    case SignAndFillManipulationMode.Select:
                        _pdfViewer.MouseMode = MouseModes.Default;
                        _pdfViewer.Cursor = null;
                        break;
                    case SignAndFillManipulationMode.AnnotateWithInk:
                        _inkCanvas.Visibility = Visibility.Visible;
                        _pdfViewer.Cursor = null;
                        _pdfViewer.MouseMode = MouseModes.None;
                        break;
                    case SignAndFillManipulationMode.EraseInk:
                        _pdfViewer.MouseMode = MouseModes.None;
                        _pdfViewer.Cursor = Cursors.Cross;
                        break;
                    case SignAndFillManipulationMode.TextHighlight:
                    case SignAndFillManipulationMode.TextUnderline:
                    case SignAndFillManipulationMode.TextStrikethrough:
                        _pdfViewer.MouseMode = MouseModes.SelectTextTool;
                        _pdfViewer.Cursor = null;
                        break;

                    case SignAndFillManipulationMode.TextComment:
                        _pdfViewer.MouseMode = MouseModes.None;
                        _pdfViewer.Cursor = CommentCursor;
                        break;

                    case SignAndFillManipulationMode.Sign:
                        _pdfViewer.MouseMode = MouseModes.None;
                        _pdfViewer.Cursor = null;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Only ever turns the warning flag on; nothing here sets it back to false, even when the
        /// level changes to one without a warning.
        /// </summary>
        private void UpdateCertificationLevelWarning()
        {
            CertificationLevelWarning = GetCertificationLevelWarning();
            if (CertificationLevelWarning != null && !IsShowingCertificationLevelWarning)
            {
                IsShowingCertificationLevelWarning = true;
            }
        }

        /// <summary>
        /// None and Advanced give no warning. One and Two fill the level's name into the shared
        /// warning template, and any other value gives null.
        /// </summary>
        private string GetCertificationLevelWarning()
        {
            switch (SignatureCertificateLevel)
            {
                case CertificationLevel.None:
                case CertificationLevel.Advanced:
                    return null;
                case CertificationLevel.Two:
                    return string.Format(Properties.Resources.CertificationLevelWarningBase, Properties.Resources.CertificationLevelTwo);
                case CertificationLevel.One:
                    return string.Format(Properties.Resources.CertificationLevelWarningBase, Properties.Resources.CertificationLevelOne);
            }

            return null;
        }

        /// <summary>
        /// Erases ink annotations on erasePage that the segment from previousErasePoint to
        /// currentErasePoint touches. A bounding rectangle of the segment, widened by the ink
        /// width, picks the candidates. Candidates with pen data are then tested precisely by
        /// hit-testing their cached stroke against the segment with the eraser shape.
        /// </summary>
        private void PerformEraseIntersection(int erasePage, Point previousErasePoint, Point currentErasePoint)
        {
            var items = new List<IInkAnnotationInfo>();
            double intersectionRectX = Math.Min(previousErasePoint.X, currentErasePoint.X);
            double intersectionRectY = Math.Max(previousErasePoint.Y, currentErasePoint.Y);
            double intersectionRectWidth = Math.Max(previousErasePoint.X, currentErasePoint.X) - Math.Min(previousErasePoint.X, currentErasePoint.X);
            double intersectionRectHeight = Math.Max(previousErasePoint.Y, currentErasePoint.Y) - Math.Min(previousErasePoint.Y, currentErasePoint.Y);
            double halfWidth = InkWidth / 2;
            // X starts at the smaller X minus half the ink width, Y at the larger Y plus half, and
            // both extents grow by the full ink width. Example: points (10, 20) and (30, 50) with
            // InkWidth 4 give Rect(8, 52, 24, 34).
            var intersectionRect = new Rect(intersectionRectX - halfWidth, intersectionRectY + halfWidth, intersectionRectWidth + halfWidth * 2, intersectionRectHeight + halfWidth * 2);
            var stylusPoints = new[] { previousErasePoint, currentErasePoint };
            var intersectingInkAnnotations =
                InkAnnotations
                    .Where(a => a.PageIndex == erasePage &&
                                (a.Rect.Contains(previousErasePoint) || a.Rect.Contains(currentErasePoint) || a.Rect.IntersectsWith(intersectionRect)));
            foreach (IInkAnnotationInfo ias in intersectingInkAnnotations)
            {
                if (ias.PenData?.Any() == true)
                {
                    if (!_cachedInkIntersectionStrokes.ContainsKey(ias))
                    {
                        _cachedInkIntersectionStrokes.Add(ias, new Stroke(new StylusPointCollection(ias.PenData.Select(p => new Point(p.X, p.Y)))));
                    }

                    if (_cachedInkIntersectionStrokes[ias].HitTest(stylusPoints, _eraseStylusShape))
                    {
                        items.Add(ias);
                    }
                }
                else
                {
                    // An annotation without pen data cannot be hit-tested, so overlapping the
                    // candidate area alone erases it.
                    items.Add(ias);
                }
            }

            // Events are raised only after the loop. A handler that removes the annotation from
            // InkAnnotations would otherwise change the collection while the lazy query over it is
            // still being enumerated.
            foreach (IInkAnnotationInfo item in items)
            {
                OnInkStrokeErased(new EraseInkEventArgs
                {
                    Annotation = item
                });
            }
        }

        /// <summary>
        /// Each factory below attaches one click or change handler, and its Clear partner detaches
        /// it when the control map drops the control.
        /// </summary>
        private UnsignedFieldButton GetUnsignedFieldButton(IUnsignedFieldInfo info)
        {
            var button = new UnsignedFieldButton();
            button.Click += OnUnsignedFieldButtonClicked;
            return button;
        }

        private void ClearUnsignedFieldButton(UnsignedFieldButton button)
        {
            button.Click -= OnUnsignedFieldButtonClicked;
        }

        private FormFieldControl GetFormFieldControl(IFormFieldInfo info)
        {
            var button = new FormFieldControl();
            button.FieldChanged += OnFormFieldPositionChanged;
            return button;
        }

        private void ClearFormFieldControl(FormFieldControl button)
        {
            button.FieldChanged -= OnFormFieldPositionChanged;
        }

        private SignedFieldButton GetSignedFieldButton(ISignedFieldInfo info)
        {
            var button = new SignedFieldButton();
            button.Click += OnSignedFieldButtonClicked;
            return button;
        }

        private void ClearSignedFieldButton(SignedFieldButton button)
        {
            button.Click -= OnSignedFieldButtonClicked;
        }
    }
}
