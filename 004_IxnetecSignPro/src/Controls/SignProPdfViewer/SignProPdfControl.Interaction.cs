/*
 * Turns mouse, touch, pen, keyboard and wheel input on the PDF viewer into drags, pans, zoom
 * steps, ink erasing and request events. It also redraws overlay controls on a Canvas above the
 * visible pages whenever the viewer renders. Drag handlers share _dragStartPage, _dragStartPoint,
 * _dragRect and _dragVisual. A press on a page starts a drag, moves grow it while the cursor stays
 * on that page, and the release converts it to page coordinates, may raise a request and resets
 * the state. Overlay items of each kind live in a per-page list dictionary and an info-to-control
 * dictionary whose controls are created on first render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.Wpf;
using Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Contracts;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Models.Primitives;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Helpers;
using TextMarkupAnnotationInfo = Ixnetec.SignPro.Models.TextMarkupAnnotationInfo;
using PdfDateTimeHelper = Ixnetec.SignPro.Helpers.PdfDateTimeHelper;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public partial class SignProPdfControl
    {
        /// <summary>
        /// Text comment annotations grouped by PageIndex. The grouping is rebuilt from the bound
        /// collection in OnRenderableItemsPropertyChanged and is null when that collection is null,
        /// which is why the render loops test it with ?.ContainsKey.
        /// </summary>
        private Dictionary<int, List<ITextAnnotationInfo>> _pageTextCommentAnnotations;

        /// <summary>
        /// Maps each text comment to its overlay button. A value stays null until RenderItems first
        /// draws the item, except that a newly added comment gets its button at once so the popup
        /// can be anchored to it.
        /// </summary>
        private Dictionary<ITextAnnotationInfo, TextCommentAnnotationButton> _textCommentAnnotationsViewMappings;

        /// <summary>
        /// Same page grouping for text markup annotations. Each overlay kind below uses the same
        /// pair: a page-to-list dictionary and an info-to-control dictionary.
        /// </summary>
        private Dictionary<int, List<ITextMarkupAnnotationInfo>> _pageTextMarkupAnnotations;

        private Dictionary<ITextMarkupAnnotationInfo, TextMarkupAnnotationButton> _textMarkupAnnotationsViewMappings;

        /// <summary>
        /// Unsigned signature fields per page; their buttons take clicks only in Sign mode.
        /// </summary>
        private Dictionary<int, List<IUnsignedFieldInfo>> _pageUnsignedFields;

        private Dictionary<IUnsignedFieldInfo, UnsignedFieldButton> _unsignedFieldsViewMappings;

        private Dictionary<int, List<ISignedFieldInfo>> _pageSignedFields;

        private Dictionary<ISignedFieldInfo, SignedFieldButton> _signedFieldsViewMappings;

        /// <summary>
        /// Form fields per page. They are the only overlay kind drawn in both document modes; the
        /// other kinds are drawn only in SignAndFill.
        /// </summary>
        private Dictionary<int, List<IFormFieldInfo>> _pageFormFields;

        private Dictionary<IFormFieldInfo, FormFieldControl> _formFieldsViewMappings;

        /// <summary>
        /// Factory passed to RenderItems. The info argument is not read, because the button gets
        /// its data through the DataContext that RenderItems sets. The handlers attached here are
        /// detached again by ClearTextMarkupAnnotationButton when the mapping drops the button.
        /// </summary>
        private TextMarkupAnnotationButton GetTextMarkupAnnotationButton(ITextMarkupAnnotationInfo info)
        {
            var button = new TextMarkupAnnotationButton();
            button.Click += OnTextMarkupControlClick;
            button.DeleteButtonClick += OnTextMarkupControlDeleteButtonClick;
            return button;
        }

        private void ClearTextMarkupAnnotationButton(TextMarkupAnnotationButton button)
        {
            button.Click -= OnTextMarkupControlClick;
            button.DeleteButtonClick -= OnTextMarkupControlDeleteButtonClick;
        }

        /// <summary>
        /// Comment buttons open the comment popup when clicked; ClearTextCommentAnnotationButton
        /// undoes the subscription.
        /// </summary>
        private TextCommentAnnotationButton GetTextCommentAnnotationButton(ITextAnnotationInfo info)
        {
            var button = new TextCommentAnnotationButton();
            button.Click += OnTextCommentAnnotationButtonClicked;
            return button;
        }

        private void ClearTextCommentAnnotationButton(TextCommentAnnotationButton button)
        {
            button.Click -= OnTextCommentAnnotationButtonClicked;
        }

        /// <summary>
        /// Maps quad corners 1 and 4 to client coordinates and returns their bounding box relative
        /// to offset, the top-left of the markup button the rect is drawn in. Rect(Point, Point)
        /// normalizes, so corner order does not matter. Example: offset (100, 200) and corners
        /// mapped to (150, 215) and (110, 205) give Rect(10, 5, 40, 10).
        /// </summary>
        private System.Windows.Rect ConvertQuadToClientCoordinateRect(Quadrilateral quad, int pageIndex, Point offset)
        {
            Point topLeft = _pdfViewer.PageToClient(pageIndex, new Point(quad.X1, quad.Y1));
            Point bottomRight = _pdfViewer.PageToClient(pageIndex, new Point(quad.X4, quad.Y4));
            Rect rect = new Rect(bottomRight, topLeft);
            rect.Offset(-offset.X, -offset.Y);
            return rect;
        }

        /// <summary>
        /// Field that arrow keys move in Authoring mode. It is set when a FormFieldControl reports
        /// a position change and cleared by a mouse press that hits no form field.
        /// </summary>
        private FormFieldControl _lastClickedField;

        /// <summary>
        /// In Sign mode, grows the in-place signing rectangle while a drag is active. In EraseInk
        /// mode, each move over the page where erasing started tests the segment from the last
        /// erase point to the current one, then advances that point, so consecutive segments cover
        /// the whole path. Moves over another page or off the page are skipped without advancing
        /// the point.
        /// </summary>
        private void HandleMouseMoveForSignAndFillMode(MouseEventArgs e)
        {
            Point currentCursorPosition = e.GetPosition(_pdfViewer);
            // _dragStartPage is -1 unless OnMouseDown started a drag on a page, which in Sign mode
            // also requires AllowManualSignatureApiMode.
            if (ManipulationMode == SignAndFillManipulationMode.Sign && _dragStartPage != -1)
            {
                UpdateDragRect(currentCursorPosition);
            }

            if (ManipulationMode == SignAndFillManipulationMode.EraseInk &&
                _erasePage != -1 &&
                _previousErasePoint != null &&
                _pdfViewer.PointInPage(currentCursorPosition) == _erasePage)
            {
                Point currentErasePoint = _pdfViewer.ClientToPage(_erasePage, currentCursorPosition);
                PerformEraseIntersection(_erasePage, _previousErasePoint.Value, currentErasePoint);
                _previousErasePoint = currentErasePoint;
            }
        }

        /// <summary>
        /// Authoring drags are tracked only while field creation is on; OnMouseDown starts the drag
        /// itself.
        /// </summary>
        private void HandleMouseMoveForAuthoringMode(MouseEventArgs e)
        {
            if (IsFormFieldCreationActive && _dragStartPage != -1)
            {
                Point currentCursorPosition = e.GetPosition(_pdfViewer);
                UpdateDragRect(currentCursorPosition);
            }
        }

        /// <summary>
        /// Completes an in-place signing drag, or finishes an erase gesture. With no drag
        /// rectangle, nothing happens except the erase cleanup.
        /// </summary>
        private void HandleMouseUpForSignAndFillMode(MouseEventArgs e)
        {
            // IsEmpty is true only for Rect.Empty, which the reset steps assign; a zero-sized Rect
            // does not count as empty. In EraseInk mode the method continues regardless, because
            // erasing keeps no drag rectangle.
            if (_dragRect.IsEmpty && ManipulationMode != SignAndFillManipulationMode.EraseInk)
            {
                return;
            }

            if (ManipulationMode == SignAndFillManipulationMode.Sign && _dragStartPage != -1)
            {
                // The release point is used only when the button comes up over the start page.
                // Otherwise the rectangle keeps the size UpdateDragRect last gave it while the
                // cursor was on that page.
                if (_pdfViewer.PointInPage(e.GetPosition(_pdfViewer)) == _dragStartPage)
                {
                    Point dragEndPoint = e.GetPosition(_pdfViewer);
                    _dragRect = new Rect(_dragStartPoint, dragEndPoint);
                }

                // The size check uses the drag as drawn, in client units, before the minimum
                // enlargement below. A drag of 15 units or less in either direction is therefore
                // dropped, even though the rectangle would have been enlarged.
                bool shouldSign = _dragRect.Width > InPlaceSigningMinDimension && _dragRect.Height > InPlaceSigningMinDimension;
                // Enlarges the rectangle to the minimum signature size, compared in page units by
                // dividing by Zoom. Example: Zoom 2, MinSignatureWidth 100 and a drag width of 120
                // give 120 / 2 = 60 < 100, so Width becomes 200 client units. Only Width and
                // Height change, so the rectangle grows right and down from its top-left.
                if (_dragRect.Width / Zoom < Properties.Settings.Default.MinSignatureWidth)
                {
                    _dragRect.Width = Properties.Settings.Default.MinSignatureWidth * Zoom;
                }

                if (_dragRect.Height / Zoom < Properties.Settings.Default.MinSignatureHeight)
                {
                    _dragRect.Height = Properties.Settings.Default.MinSignatureHeight * Zoom;
                }

                // Converts both corners to page coordinates on the start page. If the enlargement
                // pushed the rectangle past the right edge (X beyond pdfPage.Width) or below Y =
                // 0, the rectangle is shifted back inside. Example: page width 612 and
                // bottomRightPage (650, -20) give shiftX = -38, moving both X values 38 left, and
                // shiftY = -20, raising both Y values by 20. A corner inside the page gives shifts
                // of 0.
                Point topLeftPage = _pdfViewer.ClientToPage(_dragStartPage, _dragRect.TopLeft);
                Point bottomRightPage = _pdfViewer.ClientToPage(_dragStartPage, _dragRect.BottomRight);
                PdfPage pdfPage = PdfDocument.Pages[_dragStartPage];
                double shiftX = Math.Min(0, pdfPage.Width - bottomRightPage.X);
                double shiftY = Math.Min(0, bottomRightPage.Y);
                topLeftPage.X += shiftX;
                topLeftPage.Y -= shiftY;
                bottomRightPage.X += shiftX;
                bottomRightPage.Y -= shiftY;
                var inPlaceSigningRequestedEventArgs = new InPlaceSigningRequestedEventArgs(
                    _dragStartPage,
                    new Rect(topLeftPage, bottomRightPage),
                    pdfPage.Rotation);
                // Drag state and mouse capture are cleared whether or not a request is raised, so
                // a drag that is too small is simply discarded. The outline itself goes away
                // because OnPdfViewerRender clears the canvas on each render.
                _dragRect = Rect.Empty;
                _dragStartPage = -1;
                if (_pdfViewer.IsMouseCaptured)
                {
                    Mouse.Capture(_pdfViewer, CaptureMode.None);
                }

                if (shouldSign)
                {
                    OnInPlaceSigningRequested(inPlaceSigningRequestedEventArgs);
                }

                UpdateDocumentLayout();
            }

            // Finishes an erase gesture with a zero-length segment at the last point, so a click
            // without movement still erases strokes under it. The erase state is then reset for
            // the next press.
            if(ManipulationMode == SignAndFillManipulationMode.EraseInk && _previousErasePoint != null)
            {
                PerformEraseIntersection(_erasePage, _previousErasePoint.Value, _previousErasePoint.Value);
                _previousErasePoint = null;
                _erasePage = -1;
            }
        }

        /// <summary>
        /// Completes a form-field creation drag. The client rectangle is converted to page
        /// coordinates, and a creation request is raised only when it is larger than
        /// FormFieldMinWidth by FormFieldMinHeight. These limits are in page units, unlike the
        /// client-unit check in Sign mode.
        /// </summary>
        private void HandleMouseUpForAuthoringMode(MouseEventArgs e)
        {
            // A handled event cancels the drag without creating a field. OnMouseUp marks the event
            // handled while Space is held, so releasing the button during a Space pan discards the
            // rectangle.
            if (e.Handled)
            {
                _dragRect = Rect.Empty;
                _dragStartPage = -1;
                if (_pdfViewer.IsMouseCaptured)
                {
                    Mouse.Capture(_pdfViewer, CaptureMode.None);
                }

                return;
            }

            if (IsFormFieldCreationActive && _dragStartPage != -1)
            {
                Point dragEndPoint = e.GetPosition(_pdfViewer);
                if (_pdfViewer.PointInPage(dragEndPoint) == _dragStartPage)
                {
                    _dragRect = new Rect(_dragStartPoint, dragEndPoint);
                }

                Point topLeftPage = _pdfViewer.ClientToPage(_dragStartPage, _dragRect.TopLeft);
                Point bottomRightPage = _pdfViewer.ClientToPage(_dragStartPage, _dragRect.BottomRight);
                var pageRect = new Rect(topLeftPage, bottomRightPage);
                // Example: a drag of 2 by 40 page units is discarded, because both sides must be
                // larger than 3. The rotation passed on is the page's own.
                if (pageRect.Width > FormFieldMinWidth && pageRect.Height > FormFieldMinHeight)
                {
                    var rotation = PdfDocument.Pages[_dragStartPage].Rotation;
                    var annotationCreationRequestedEventArgs = new FormFieldCreationRequestedBaseEventArgs(_dragStartPage, pageRect, rotation);
                    OnFormFieldCreationRequested(annotationCreationRequestedEventArgs);
                }

                _dragRect = Rect.Empty;
                _dragStartPage = -1;
                if (_pdfViewer.IsMouseCaptured)
                {
                    Mouse.Capture(_pdfViewer, CaptureMode.None);
                }

                UpdateDocumentLayout();
            }
        }

        /// <summary>
        /// Rebuilds the rectangle from the start point to the cursor only while the cursor stays
        /// over the drag's start page, so leaving the page freezes the rectangle at its last
        /// in-page size. The drag outline is added to the canvas on first use and then resized and
        /// positioned to match.
        /// </summary>
        private void UpdateDragRect(Point currentCursorPosition)
        {
            if (_pdfViewer.PointInPage(currentCursorPosition) == _dragStartPage)
            {
                _dragRect = new Rect(_dragStartPoint, currentCursorPosition);
                if (_dragRect != Rect.Empty)
                {
                    if (!_canvas.Children.Contains(_dragVisual))
                    {
                        _canvas.Children.Add(_dragVisual);
                    }

                    _dragVisual.Width = _dragRect.Width;
                    _dragVisual.Height = _dragRect.Height;
                    Canvas.SetTop(_dragVisual, _dragRect.Y);
                    Canvas.SetLeft(_dragVisual, _dragRect.X);
                }
            }
        }

        /// <summary>
        /// Outline drawn during an in-place signing drag. It is not hit-testable, so it never takes
        /// mouse input from the viewer beneath it.
        /// </summary>
        private readonly Rectangle _dragVisualInPlaceSign = new Rectangle
        {
            Stroke = new SolidColorBrush(Color.FromArgb(255, 67, 178, 255)), IsHitTestVisible = false
        };

        /// <summary>
        /// Outline for Authoring form-field drags, drawn in a different stroke colour.
        /// </summary>
        private readonly Rectangle _dragVisualAuthoringMode = new Rectangle
        {
            Stroke = new SolidColorBrush(Color.FromArgb(255, 0, 199, 177)), IsHitTestVisible = false
        };

        /// <summary>
        /// Whichever of the two outlines HandleDragStarted picked for the current drag.
        /// </summary>
        private FrameworkElement _dragVisual;

        /// <summary>
        /// Current drag rectangle in viewer client coordinates; set back to Rect.Empty when a drag
        /// ends.
        /// </summary>
        private Rect _dragRect;

        private Point _dragStartPoint;

        /// <summary>
        /// Page index where the drag began, or -1 when no drag is active. Both mouse-up paths and
        /// the wheel handler test it.
        /// </summary>
        private int _dragStartPage = -1;

        /// <summary>
        /// Fetches the template parts named PdfViewer, Canvas, AnnotationPopup, PopupSaveButton,
        /// PopupDeleteButton, PopupCloseButton, InkCanvas and ScrollViewer. For most parts, the
        /// instance kept from an earlier template first has its listed handlers detached; the new
        /// instance is then stored and wired. A missing part stays null and gets no handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_pdfViewer != null)
            {
                _pdfViewer.Render -= OnPdfViewerRender;
                _pdfViewer.SizeChanged -= OnPdfViewerSizeChanged;
                _pdfViewer.SelectionChanged -= OnPdfViewerSelectionChanged;
                _pdfViewer.Loaded -= OnPdfViewerLoaded;
                _pdfViewer.MouseWheel -= OnPdfViewerMouseWheel;
                _pdfViewer.ZoomChanged -= OnPdfViewerZoomChanged;
                _pdfViewer.StylusMove -= PdfViewer_StylusMove;
                _pdfViewer.StylusDown -= PdfViewer_StylusDown;
                _pdfViewer.StylusUp -= PdfViewer_StylusUp;
            }

            _pdfViewer = (PdfViewerExtended)GetTemplateChild("PdfViewer");
            if (_pdfViewer != null)
            {
                // The viewer starts at zoom 1 in Vertical view mode, with SizeMode chosen from
                // FitWidthZoomApiMode; OnPdfViewerSizeChanged reapplies the same choice.
                if (FitWidthZoomApiMode)
                {
                    _pdfViewer.SizeMode = SizeModes.FitToWidth;
                }
                else
                {
                    _pdfViewer.SizeMode = SizeModes.Zoom;
                }

                _pdfViewer.CanHorizontallyScroll = true;
                _pdfViewer.ViewMode = ViewModes.Vertical;
                _pdfViewer.Zoom = 1;
                _pdfViewer.Background = Background;
                _pdfViewer.Render += OnPdfViewerRender;
                _pdfViewer.BeforeFillFormDraw += OnBeforeFillFormDraw;
                _pdfViewer.SizeChanged += OnPdfViewerSizeChanged;
                _pdfViewer.SelectionChanged += OnPdfViewerSelectionChanged;
                _pdfViewer.Loaded += OnPdfViewerLoaded;
                _pdfViewer.MouseWheel += OnPdfViewerMouseWheel;
                _pdfViewer.ZoomChanged += OnPdfViewerZoomChanged;
                _pdfViewer.StylusMove += PdfViewer_StylusMove;
                _pdfViewer.StylusDown += PdfViewer_StylusDown;
                _pdfViewer.StylusUp += PdfViewer_StylusUp;
            }

            if (_canvas != null)
            {
                _canvas.MouseWheel -= OnChildControlMouseWheel;
            }

            _canvas = (Canvas)GetTemplateChild("Canvas");
            if (_canvas != null)
            {
                _canvas.MouseWheel += OnChildControlMouseWheel;
            }

            if (_popup != null)
            {
                _popup.Opened -= OnTextCommentAnnotationOpened;
                _popup.Closed -= OnTextCommentAnnotationClosed;
            }

            _popup = (Popup)GetTemplateChild("AnnotationPopup");
            if (_popup != null)
            {
                _popup.Opened += OnTextCommentAnnotationOpened;
                _popup.Closed += OnTextCommentAnnotationClosed;
            }

            // Builds the calendar popup only the first time; later template applications reuse it.
            InitCalendarPopup();

            if (_popupSaveButton != null)
            {
                _popupSaveButton.Click -= OnPopupSaveButtonClick;
            }

            if (_popupDeleteButton != null)
            {
                _popupDeleteButton.Click -= OnPopupDeleteButtonClick;
            }

            if (_popupCloseButton != null)
            {
                _popupCloseButton.Click -= OnPopupCloseButtonClick;
            }

            _popupSaveButton = (Button)GetTemplateChild("PopupSaveButton");
            _popupDeleteButton = (Button)GetTemplateChild("PopupDeleteButton");
            _popupCloseButton = (Button)GetTemplateChild("PopupCloseButton");
            if (_popupSaveButton != null)
            {
                _popupSaveButton.Click += OnPopupSaveButtonClick;
            }

            if (_popupDeleteButton != null)
            {
                _popupDeleteButton.Click += OnPopupDeleteButtonClick;
            }

            if (_popupCloseButton != null)
            {
                _popupCloseButton.Click += OnPopupCloseButtonClick;
            }

            if (_inkCanvas != null)
            {
                _inkCanvas.StrokeCollected -= OnInkCanvasStrokeAdded;
                _inkCanvas.MouseWheel -= OnChildControlMouseWheel;
            }

            _inkCanvas = (InkCanvas)GetTemplateChild("InkCanvas");

            if (_inkCanvas != null)
            {
                _inkCanvas.StrokeCollected += OnInkCanvasStrokeAdded;
                _inkCanvas.MouseWheel += OnChildControlMouseWheel;
            }

            if (_scrollViewer != null)
            {
                _scrollViewer.SizeChanged -= OnScrollViewerSizeChanged;
                _scrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
                _scrollViewer.TouchDown -= ScrollViewer_TouchDown;
                _scrollViewer.TouchMove -= ScrollViewer_TouchMove;
                _scrollViewer.TouchUp -= ScrollViewer_TouchUp;
            }

            _scrollViewer = (ScrollViewer)GetTemplateChild("ScrollViewer");
            if (_scrollViewer != null)
            {
                _scrollViewer.SizeChanged += OnScrollViewerSizeChanged;
                _scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
                _scrollViewer.TouchDown += ScrollViewer_TouchDown;
                _scrollViewer.TouchMove += ScrollViewer_TouchMove;
                _scrollViewer.TouchUp += ScrollViewer_TouchUp;
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Last single-finger touch position, relative to this control. It is the reference for
        /// TouchScroll deltas and the anchor point during a pinch.
        /// </summary>
        private TouchPoint _lastTouchPoint;

        /// <summary>
        /// Rectangle spanned by the two fingers at the previous pinch event; its area is the
        /// baseline that ZoomInOut compares against.
        /// </summary>
        private Rect? _lastTouchRect = null;

        /// <summary>
        /// Zoom step for each pinch event that passes _areaThreshold: 5% in or out.
        /// </summary>
        private const float _touchZoomFactor = 1.05f;

        /// <summary>
        /// Zoom step for each Ctrl+wheel event: 25% in or out.
        /// </summary>
        private const float _mouseZoomFactor = 1.25f;

        private const double _touchDecelerationFactor = 0.005;

        /// <summary>
        /// Minimum change, in square device-independent units, in the area between two fingers from
        /// one pinch event to the next before a zoom step is taken.
        /// </summary>
        private const double _areaThreshold = 800;

        /// <summary>
        /// Ignored touches are left unhandled for default processing. With exactly two fingers
        /// down, their rectangle becomes the pinch baseline and the viewer is disabled, so it
        /// receives no input while the pinch lasts; TouchUp re-enables it.
        /// </summary>
        private void ScrollViewer_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (IgnoreTouchEvent(e))
            {
                e.Handled = false;
                return;
            }

            var touches = _scrollViewer.TouchesOver.ToArray();
            if (touches.Length == 2)
            {
                var firstPoint = touches[0].GetTouchPoint(_scrollViewer).Position;
                var secondPoint = touches[1].GetTouchPoint(_scrollViewer).Position;
                _lastTouchRect = new Rect(firstPoint, secondPoint);
                _pdfViewer.IsEnabled = false;
            }

            _lastTouchPoint = e.GetTouchPoint(this);
            e.Handled = true;
        }

        /// <summary>
        /// Once one finger or none remains, pinch and scroll state is cleared and the viewer is
        /// re-enabled 100 ms later. The await resumes through the UI dispatcher, so IsEnabled is
        /// set on the UI thread. Until then, OnMouseLeftButtonUp opens no handwriting or calendar
        /// input.
        /// </summary>
        private async void ScrollViewer_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (IgnoreTouchEvent(e))
            {
                e.Handled = false;
                return;
            }

            if (_scrollViewer.TouchesOver.Count() <= 1)
            {
                _lastTouchPoint = null;
                _lastTouchRect = null;
                await Task.Delay(100);
                _pdfViewer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Two fingers zoom around the last single-finger point; any other finger count scrolls and
        /// advances that point. The event is marked handled in both cases.
        /// </summary>
        private void ScrollViewer_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (IgnoreTouchEvent(e))
            {
                e.Handled = false;
                return;
            }

            var touches = _scrollViewer.TouchesOver.ToArray();
            var currentPoint = e.GetTouchPoint(this);
            if (touches.Length == 2)
            {
                var firstPoint = touches[0].GetTouchPoint(_scrollViewer).Position;
                var secondPoint = touches[1].GetTouchPoint(_scrollViewer).Position;
                ZoomInOut(firstPoint, secondPoint, _lastTouchPoint.Position);
            }
            else
            {
                TouchScroll(currentPoint);
                _lastTouchPoint = currentPoint;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Moves the content with the finger: the offsets change by the negative of the finger's
        /// movement, so dragging down 30 units lowers VerticalOffset by 30. Moves of 1 unit or less
        /// on both axes are ignored, as are touches at or right of the ScrollViewer's width.
        /// Scrolling disables the viewer until TouchUp re-enables it.
        /// </summary>
        private void TouchScroll(TouchPoint currentPoint)
        {
            if (_lastTouchPoint != null)
            {
                double deltaX = currentPoint.Position.X - _lastTouchPoint.Position.X;
                double deltaY = currentPoint.Position.Y - _lastTouchPoint.Position.Y;
                bool shouldScroll = Math.Abs(deltaX) > 1 || Math.Abs(deltaY) > 1;
                bool isOnPdfViewer = currentPoint.Position.X < _scrollViewer.ActualWidth;
                if (shouldScroll && isOnPdfViewer)
                {
                    _pdfViewer.IsEnabled = false;
                    _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - deltaY);
                    _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - deltaX);
                }
            }
        }

        /// <summary>
        /// A touch is ignored when it has no device, lands in a scroll-bar band, happens in
        /// Authoring mode, or the tool is neither Select nor Sign. In Sign mode it is ignored only
        /// while AllowManualSignatureApiMode is true. Touch panning and zooming therefore work in
        /// Select, and in Sign only when manual signature placement is off.
        /// </summary>
        private bool IgnoreTouchEvent(System.Windows.Input.TouchEventArgs e)
        {
            return e.TouchDevice == null ||
                   IsTouchInputOnScrollBar(e) ||
                   DocumentMode == PdfDocumentMode.Authoring ||
                   ManipulationMode switch
                   {
                       SignAndFillManipulationMode.Select => false,
                       SignAndFillManipulationMode.Sign => AllowManualSignatureApiMode,
                       _ => true
                   };
        }

        /// <summary>
        /// Treats a band twice the system scroll-bar size along the right and bottom edges as
        /// scroll bar. Example: ActualWidth 800 and a scroll-bar width of 17 make any touch with X
        /// above 766 count. A null touch point never counts.
        /// </summary>
        private bool IsTouchInputOnScrollBar(System.Windows.Input.TouchEventArgs e)
        {
            var touchPoint = e.GetTouchPoint(_scrollViewer);
            bool isOnVerticalScrollBar = touchPoint != null &&
                                         touchPoint.Position.X >
                                         _scrollViewer.ActualWidth - 2 *
                                         SystemParameters.VerticalScrollBarWidth;
            bool isOnHorizontalScrollBar = touchPoint != null &&
                                           touchPoint.Position.Y >
                                           _scrollViewer.ActualHeight - 2 *
                                           SystemParameters.HorizontalScrollBarHeight;
            return isOnHorizontalScrollBar || isOnVerticalScrollBar;
        }

        /// <summary>
        /// Compares the area between the two fingers with the previous event's area and takes at
        /// most one zoom step per event. Example: 100 by 100 (10000) growing to 100 by 110 (11000)
        /// is a change of 1000, above 800, so the view zooms in by 1.05 around the anchor. The
        /// baseline is replaced on every call, so a pinch that changes the area by 800 or less
        /// between events takes no step. Fingers on one horizontal or vertical line give an area of
        /// 0.
        /// </summary>
        private void ZoomInOut(Point firstPoint, Point secondPoint, Point currentPointPosition)
        {
            Rect newRect = new Rect(firstPoint, secondPoint);
            double newArea = newRect.Height * newRect.Width;
            if (_lastTouchRect != null)
            {
                double lastArea = (double)(_lastTouchRect?.Height * _lastTouchRect?.Width);
                if (newArea - lastArea > _areaThreshold)
                {
                    HandleZoom(ZoomDirection.ZoomIn, currentPointPosition, _touchZoomFactor);
                }

                if (lastArea - newArea > _areaThreshold)
                {
                    HandleZoom(ZoomDirection.ZoomOut, currentPointPosition, _touchZoomFactor);
                }
            }

            _lastTouchRect = newRect;
        }

        /// <summary>
        /// Pen position at the previous stylus event, relative to this control; null between pen
        /// gestures.
        /// </summary>
        private Point? _lastStylusPoint;

        private void PdfViewer_StylusUp(object sender, StylusEventArgs e)
        {
            _lastStylusPoint = null;
        }

        /// <summary>
        /// Records where the pen touched down. For a real pen, as opposed to touch reported through
        /// stylus events, the event is marked handled.
        /// </summary>
        private void PdfViewer_StylusDown(object sender, StylusDownEventArgs e)
        {
            _lastStylusPoint = e.GetPosition(this);
            if (e.StylusDevice.TabletDevice.Type == TabletDeviceType.Stylus)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pans with a pen the way TouchScroll does with a finger. This happens only in SignAndFill
        /// mode, and only when manual signature placement is off or the tool is Select; touch
        /// devices and other modes return at once. The last point advances on every qualifying
        /// move, even under the 1-unit threshold. The event is marked handled only when a scroll
        /// actually happened.
        /// </summary>
        private void PdfViewer_StylusMove(object sender, StylusEventArgs e)
        {
            bool shouldMoveByTouch =
                DocumentMode == PdfDocumentMode.SignAndFill &&
                (!AllowManualSignatureApiMode || ManipulationMode == SignAndFillManipulationMode.Select);
            if (e.StylusDevice.TabletDevice.Type != TabletDeviceType.Stylus || !shouldMoveByTouch)
            {
                return;
            }

            Point currentStylusPosition = e.GetPosition(this);
            if (_lastStylusPoint.HasValue)
            {
                double deltaX = currentStylusPosition.X - _lastStylusPoint.Value.X;
                double deltaY = currentStylusPosition.Y - _lastStylusPoint.Value.Y;
                if (Math.Abs(deltaX) > 1 || Math.Abs(deltaY) > 1)
                {
                    _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - deltaY);
                    _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - deltaX);
                    e.Handled = true;
                }
            }

            _lastStylusPoint = currentStylusPosition;
        }

        /// <summary>
        /// Moves keyboard focus into the popup's TextBox named CommentContent when the comment
        /// popup opens; nothing happens if no such box is found.
        /// </summary>
        private void OnTextCommentAnnotationOpened(object sender, EventArgs e)
        {
            FindChild<TextBox>(_popup.Child, "CommentContent")?.Focus();
        }

        /// <summary>
        /// Depth-first search of the visual tree under parent for an element of type T. With a
        /// name, it returns the first T whose FrameworkElement.Name matches; without one, the first
        /// T found. A T whose name does not match is not searched into. A null parent or no match
        /// gives null.
        /// </summary>
        private static T FindChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is not T dependencyObject)
                {
                    dependencyObject = FindChild<T>(child, name);
                    if (dependencyObject != null)
                    {
                        return dependencyObject;
                    }
                }
                else if (!string.IsNullOrEmpty(name))
                {
                    if (child is FrameworkElement frameworkElement && frameworkElement.Name == name)
                    {
                        return dependencyObject;
                    }
                }
                else
                {
                    return dependencyObject;
                }
            }

            return null;
        }

        /// <summary>
        /// In Authoring mode, arrow keys move the last clicked field by _defaultPixelDistanceOnMove
        /// if the move stays on a page. Otherwise Up, Down, Page Up, Page Down, Home and End scroll
        /// while no comment popup is open, so Up and Down move a field in preference to scrolling.
        /// Pressing Space switches to the pan cursor through AdjustCursor.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (CheckIfEligibleForMove(e.Key))
            {
                _lastClickedField.Move(e, _defaultPixelDistanceOnMove);
            }
            else if (CheckIfEligibleForScroll(e.Key))
            {
                Scroll(e);
            }

            if (e.Key == Key.Space)
            {
                AdjustCursor();
            }
        }

        /// <summary>
        /// Ctrl+C copies the viewer's selected text. Releasing Space restores the tool's cursor,
        /// because AdjustCursor reads the key state at that moment.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.C)
            {
                CopyToClipboard(_pdfViewer.SelectedText);
            }

            if (e.Key == Key.Space)
            {
                AdjustCursor();
            }
        }

        /// <summary>
        /// Takes keyboard focus on hover, so the key handlers receive Space, arrow and Ctrl+C
        /// presses without a prior click.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            Focus();
            AdjustCursor();
        }

        /// <summary>
        /// Registered in OnLoaded with handledEventsToo, so it runs even when the viewer has
        /// already handled the press. ShouldGetFocus is true only when the press lands on the
        /// viewer itself and, in SignAndFill mode, hits no form field outside TextComment mode.
        /// Drags start only for presses on the viewer itself, not on overlay controls.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point clickPoint = e.GetPosition(_pdfViewer);
            // GetClickedField reloads the document's form fields on every call and looks only at
            // the current page.
            var clickedField = GetClickedField(clickPoint);
            ShouldGetFocus = e.OriginalSource == _pdfViewer;

            if (clickedField == null)
            {
                _lastClickedField = null;
            }

            if (DocumentMode == PdfDocumentMode.Authoring && e.OriginalSource == _pdfViewer && IsFormFieldCreationActive)
            {
                HandleDragStarted(clickPoint, _dragVisualAuthoringMode);
            }

            if (DocumentMode == PdfDocumentMode.SignAndFill)
            {
                if ((clickedField != null) || (ManipulationMode == SignAndFillManipulationMode.TextComment))
                {
                    ShouldGetFocus = false;
                }

                if (ManipulationMode == SignAndFillManipulationMode.Sign && e.OriginalSource == _pdfViewer &&
                    AllowManualSignatureApiMode)
                {
                    HandleDragStarted(clickPoint, _dragVisualInPlaceSign);
                }

                // Erasing starts only on a page. A press off the page leaves _erasePage at -1, so
                // the following moves and the release erase nothing.
                if (ManipulationMode == SignAndFillManipulationMode.EraseInk)
                {
                    _erasePage = _pdfViewer.PointInPage(clickPoint);
                    if (_erasePage != -1)
                    {
                        _previousErasePoint = _pdfViewer.ClientToPage(_erasePage, clickPoint);
                    }
                }
            }

            if (Keyboard.IsKeyDown(Key.Space))
            {
                AdjustCursor();
            }

            // A FreeText field under the press becomes the focused text field, which
            // ImeStateChanged uses to offer IME input.
            if (clickedField != null && clickedField.Item1.Type == FormFieldType.FreeText)
            {
                _focusedTextField = clickedField.Item2;
            }
        }

        /// <summary>
        /// A move needs an arrow key, Authoring mode, a field clicked or moved earlier, and a
        /// target position still on a page.
        /// </summary>
        private bool CheckIfEligibleForMove(Key key)
        {
            if ((key == Key.Down || key == Key.Up || key == Key.Right || key == Key.Left) &&
                DocumentMode == PdfDocumentMode.Authoring &&
                _lastClickedField != null &&
                CheckIfWithinPageBounds(key))
            {
                return true;
            }

            return false;
        }

        // Movement is not applied if the field to be moved will fall out of the page bounds
        private bool CheckIfWithinPageBounds(Key key)
        {
            // Down and Right both test the bottom-right corner moved 2 units down and 2 right; Up
            // and Left both test the top-left corner moved 2 up and 2 left. Example: a field at
            // client (100, 100) sized 50 by 20 checks (152, 122) for Down. The point only has to
            // lie on some page, not necessarily the field's own.
            Rect currentRectPosition = _lastClickedField.Position;
            if (key == Key.Down || key == Key.Right)
            {
                Point newBottomRightPosition = new Point(currentRectPosition.BottomRight.X + _defaultPixelDistanceOnMove, currentRectPosition.BottomRight.Y + _defaultPixelDistanceOnMove);
                return _pdfViewer.PointInPage(newBottomRightPosition) != -1;
            }

            if (key == Key.Up || key == Key.Left)
            {
                Point newTopLeftPosition = new Point(currentRectPosition.X - _defaultPixelDistanceOnMove, currentRectPosition.Y - _defaultPixelDistanceOnMove);
                return _pdfViewer.PointInPage(newTopLeftPosition) != -1;
            }

            return false;
        }

        /// <summary>
        /// Scroll keys count only while the comment popup is absent or closed.
        /// </summary>
        private bool CheckIfEligibleForScroll(Key key)
        {
            bool isPopupClowsed = _popup == null || !_popup.IsOpen;
            bool keyIsScrollable = key == Key.Down || key == Key.Up || key == Key.Next || key == Key.Prior ||
                                   key == Key.Home || key == Key.End;
            if (isPopupClowsed && keyIsScrollable)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes the copy popup and every markup context menu before scrolling. The event is
        /// marked handled for the six scroll keys and left unhandled for any other key.
        /// </summary>
        private void Scroll(KeyEventArgs e)
        {
            bool handled = true;
            CloseAllContextMenus();
            switch (e.Key)
            {
                case Key.Down:
                    _scrollViewer.LineDown();
                    break;
                case Key.Up:
                    _scrollViewer.LineUp();
                    break;
                case Key.Prior:
                    _scrollViewer.PageUp();
                    break;
                case Key.Next:
                    _scrollViewer.PageDown();
                    break;
                case Key.Home:
                    _scrollViewer.ScrollToHome();
                    break;
                case Key.End:
                    _scrollViewer.ScrollToEnd();
                    break;
                default:
                    handled = false;
                    break;
            }

            e.Handled = handled;
        }

        /// <summary>
        /// A drag starts only when position lies on a page. Otherwise _dragStartPage becomes -1,
        /// and the previous start point and outline are left untouched.
        /// </summary>
        private void HandleDragStarted(Point position, FrameworkElement dragVisual)
        {
            _dragStartPage = _pdfViewer.PointInPage(position);
            if (_dragStartPage != -1)
            {
                _dragStartPoint = position;
                _dragVisual = dragVisual;
            }
        }

        /// <summary>
        /// Dispatches moves by document mode; a mode outside the two cases is ignored.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            switch (DocumentMode)
            {
                case PdfDocumentMode.SignAndFill:
                    HandleMouseMoveForSignAndFillMode(e);
                    break;
                case PdfDocumentMode.Authoring:
                    HandleMouseMoveForAuthoringMode(e);
                    break;
            }
        }

        /// <summary>
        /// Holding Space marks the release handled before dispatch, which
        /// HandleMouseUpForAuthoringMode treats as a cancelled drag; the sign-and-fill path does
        /// not read Handled.
        /// </summary>
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Space))
            {
                AdjustCursor();
                e.Handled = true;
            }

            switch (DocumentMode)
            {
                case PdfDocumentMode.SignAndFill:
                    HandleMouseUpForSignAndFillMode(e);
                    break;
                case PdfDocumentMode.Authoring:
                    HandleMouseUpForAuthoringMode(e);
                    break;
            }
        }

        /// <summary>
        /// On every viewer render, removes all overlay controls and re-adds those for visible pages
        /// at the current scroll and zoom, so overlays exist only while their page is in view.
        /// Controls are reused through the info-to-control dictionaries; only their canvas
        /// membership is rebuilt. A DocumentMode outside the two handled values throws.
        /// </summary>
        private void OnPdfViewerRender(object sender, DrawingContext e)
        {
            _canvas.Children.Clear();
            switch (DocumentMode)
            {
                case PdfDocumentMode.SignAndFill:
                    UpdateSignAndFillModeRenderableItemsPlacement();
                    UpdateInkCanvasPlacement();
                    break;
                case PdfDocumentMode.Authoring:
                    UpdateAuthoringModeRenderableItemsPlacement();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// In Authoring mode, only form fields are drawn, and only on pages whose client rectangle
        /// meets the viewport. Their scale factor is zoom times 4/3, so zoom 1.5 gives 2.
        /// IsFormAccessible is the inverse of IsFormFieldCreationActive.
        /// </summary>
        private void UpdateAuthoringModeRenderableItemsPlacement()
        {
            // The upper bound is exclusive. With the Vertical view mode set in OnApplyTemplate,
            // the range covers every page.
            for (int i = RenderPageStartIndex; i < RenderPageEndIndex; i++)
            {
                Rect currentPageRect = _pdfViewer.CalcActualRect(i);
                if (currentPageRect.IntersectsWith(PdfViewerClientRect))
                {
                    if (_pageFormFields?.ContainsKey(i) == true)
                    {
                        RenderItems(_pageFormFields[i], _formFieldsViewMappings, GetFormFieldControl, i, (info, control) =>
                        {
                            control.ScaleFactor = _pdfViewer.Zoom * WpfToPdfDipSizeRatio;
                            control.PageRect = currentPageRect;
                            control.IsFormAccessible = !IsFormFieldCreationActive;
                            control.IsEnabled = true;
                            control.IsInHighlightMode = false;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Draws five overlay kinds per visible page in this order: text markups, text comments,
        /// unsigned fields, signed fields and form fields. Canvas children added later are drawn
        /// above earlier ones, so form fields sit on top where they overlap. Hit-testing for each
        /// kind depends on the tool and permissions, so only the overlays that fit the current tool
        /// take clicks.
        /// </summary>
        private void UpdateSignAndFillModeRenderableItemsPlacement()
        {
            for (int i = RenderPageStartIndex; i < RenderPageEndIndex; i++)
            {
                Rect currentPageRect = _pdfViewer.CalcActualRect(i);
                if (currentPageRect.IntersectsWith(PdfViewerClientRect))
                {
                    if (_pageTextMarkupAnnotations?.ContainsKey(i) == true)
                    {
                        // The page index is copied because the Select below is lazy and is
                        // enumerated after this callback returns. By then the shared for-loop
                        // variable may hold a later page.
                        int index = i;
                        RenderItems(_pageTextMarkupAnnotations[i],
                                    _textMarkupAnnotationsViewMappings,
                                    GetTextMarkupAnnotationButton,
                                    i,
                                    (item, button) =>
                                    {
                                        // The markup button covers the annotation's bounding Rect,
                                        // and each quadrilateral becomes a rect relative to the
                                        // button's top-left. The button then grows by twice its
                                        // padding in both dimensions without moving. It takes
                                        // clicks only in Select mode with annotate permission.
                                        Point quadrilateralTopLeft = _pdfViewer.PageToClient(item.PageIndex, item.Rect.BottomLeft);
                                        Point quadrilateralBottomRight = _pdfViewer.PageToClient(item.PageIndex, item.Rect.TopRight);
                                        Rect quadrilateralRect = new Rect(quadrilateralTopLeft, quadrilateralBottomRight);
                                        button.AnnotationRects = item.Quadrilaterals.Select(q => ConvertQuadToClientCoordinateRect(q, index, quadrilateralRect.TopLeft));
                                        double doublePadding = button.AnnotationRectPadding * 2;
                                        button.Width += doublePadding;
                                        button.Height += doublePadding;
                                        button.IsHitTestVisible = HasAnnotatePermission && ManipulationMode == SignAndFillManipulationMode.Select;
                                    });
                    }

                    if (_pageTextCommentAnnotations?.ContainsKey(i) == true)
                    {
                        RenderItems(_pageTextCommentAnnotations[i],
                                    _textCommentAnnotationsViewMappings,
                                    GetTextCommentAnnotationButton, i,
                                    (info, button) =>
                                    {
                                        // Comment buttons are 4 units wider and taller than the
                                        // annotation rectangle and respond in Select and
                                        // TextComment modes.
                                        button.IsHitTestVisible = ManipulationMode == SignAndFillManipulationMode.Select || ManipulationMode == SignAndFillManipulationMode.TextComment;
                                    }, inflate: 4);
                    }

                    if (_pageUnsignedFields?.ContainsKey(i) == true)
                    {
                        RenderItems(_pageUnsignedFields[i], _unsignedFieldsViewMappings, GetUnsignedFieldButton, i, (item, button) =>
                        {
                            // Unsigned fields take clicks only in Sign mode with sign permission;
                            // HasSignPermission is also handed to the button itself.
                            button.ScaleFactor = _pdfViewer.Zoom * WpfToPdfDipSizeRatio;
                            button.HasSignPermission = HasSignPermission;
                            button.IsHitTestVisible = ManipulationMode == SignAndFillManipulationMode.Sign && HasSignPermission;
                            button.IsSignFormAccessible = ManipulationMode == SignAndFillManipulationMode.Sign;
                        });
                    }

                    if (_pageSignedFields?.ContainsKey(i) == true)
                    {
                        RenderItems(_pageSignedFields[i], _signedFieldsViewMappings, GetSignedFieldButton, i, (info, button) =>
                        {
                            // Signed fields respond only in Select mode, where a click asks for
                            // their details.
                            button.IsHitTestVisible = ManipulationMode == SignAndFillManipulationMode.Select;
                            button.Scale = _pdfViewer.Zoom * WpfToPdfDipSizeRatio;
                        });
                    }

                    if (_pageFormFields?.ContainsKey(i) == true)
                    {
                        RenderItems(_pageFormFields[i], _formFieldsViewMappings, GetFormFieldControl, i, (info, control) =>
                        {
                            // In SignAndFill mode, form fields are not focusable, are drawn in
                            // highlight mode, and accept input only in Select mode with fill
                            // permission.
                            control.ScaleFactor = _pdfViewer.Zoom * WpfToPdfDipSizeRatio;
                            control.PageRect = currentPageRect;
                            control.IsFormAccessible = ManipulationMode == SignAndFillManipulationMode.Select && HasFormFillPermission;
                            control.Focusable = false;
                            control.IsInHighlightMode = true;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns the markup type for the three text-markup tools and null for every other tool. A
        /// null result stops OnPdfViewerSelectionChanged from creating annotations.
        /// </summary>
        private AnnotationType? MapManipulationStateToAnnotationType()
        {
            AnnotationType? type = null;
            switch (ManipulationMode)
            {
                case SignAndFillManipulationMode.TextHighlight:
                    type = AnnotationType.Highlight;
                    break;
                case SignAndFillManipulationMode.TextStrikethrough:
                    type = AnnotationType.StrikeOut;
                    break;
                case SignAndFillManipulationMode.TextUnderline:
                    type = AnnotationType.Underline;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Shared handler for a newly bound collection. It moves the CollectionChanged subscription
        /// from the old value to the new one and regroups the items by PageIndex. It detaches
        /// handlers from every control made for the old items, then starts a fresh info-to-control
        /// map with null entries for RenderItems to fill. The map is passed by ref so the old
        /// controls can be cleared before it is replaced. A null or non-enumerable value leaves
        /// both dictionaries null. Duplicate items make ToDictionary throw ArgumentException.
        /// </summary>
        private void OnRenderableItemsPropertyChanged<TInfo, TControl>(
            NotifyCollectionChangedEventHandler collectionChangedEventHandler,
            out Dictionary<int, List<TInfo>> itemsToPageMapping,
            ref Dictionary<TInfo, TControl> itemToControlMapping,
            Action<TControl> clearAction,
            DependencyPropertyChangedEventArgs e)
            where TInfo : IPdfRenderableItemInfo
            where TControl : FrameworkElement
        {
            if (e.OldValue is INotifyCollectionChanged oldValue)
            {
                oldValue.CollectionChanged -= collectionChangedEventHandler;
            }

            if (e.NewValue is INotifyCollectionChanged newValue)
            {
                newValue.CollectionChanged += collectionChangedEventHandler;
            }

            var items = (e.NewValue as IEnumerable<TInfo>)?.ToList();
            itemsToPageMapping = items?.GroupBy(a => a.PageIndex).ToDictionary(a => a.Key, v => v.ToList());
            if (itemToControlMapping != null)
            {
                foreach (TControl control in itemToControlMapping.Values)
                {
                    if (control != null)
                    {
                        clearAction(control);
                    }
                }
            }

            itemToControlMapping = items?.ToDictionary(a => a, v => default(TControl));
            _pdfViewer?.InvalidateVisual();
        }

        /// <summary>
        /// Applies one collection change to the page grouping and the control map without
        /// rebuilding either. When shouldDisposeContainingPage is set, the PdfPage object of each
        /// affected page is disposed. Any action outside the five handled ones throws. Every call
        /// ends with a viewer layout update.
        /// </summary>
        private void OnRenderItemsCollectionChanged<TInfo, TControl>(
            Dictionary<int, List<TInfo>> renderItems,
            Dictionary<TInfo, TControl> renderItemToViewMappings,
            IEnumerable<TInfo> infoItems,
            Action<TInfo> addedAction,
            Action<TControl> clearAction,
            NotifyCollectionChangedEventArgs e,
            bool shouldDisposeContainingPage = false)
            where TInfo : IPdfRenderableItemInfo
            where TControl : FrameworkElement
        {
            switch (e.Action)
            {
                // Add: the item joins its page's list, which is created if absent, and addedAction
                // registers it in the control map.
                case NotifyCollectionChangedAction.Add:
                    foreach (TInfo newItem in e.NewItems)
                    {
                        if (renderItems.ContainsKey(newItem.PageIndex))
                        {
                            renderItems[newItem.PageIndex].Add(newItem);
                        }
                        else
                        {
                            renderItems[newItem.PageIndex] = new List<TInfo> { newItem };
                        }

                        addedAction(newItem);
                        if (shouldDisposeContainingPage)
                        {
                            PdfDocument.Pages[newItem.PageIndex].Dispose();
                        }
                    }

                    break;
                // Remove: the item leaves its page list, and an emptied page key is dropped so the
                // render loops skip that page. Its control, if one was made, is unhooked and
                // forgotten.
                case NotifyCollectionChangedAction.Remove:
                    foreach (TInfo oldItem in e.OldItems)
                    {
                        if (renderItems.ContainsKey(oldItem.PageIndex))
                        {
                            renderItems[oldItem.PageIndex].Remove(oldItem);
                            if (!renderItems[oldItem.PageIndex].Any())
                            {
                                renderItems.Remove(oldItem.PageIndex);
                            }
                        }

                        if (renderItemToViewMappings.ContainsKey(oldItem))
                        {
                            if (renderItemToViewMappings[oldItem] != null)
                            {
                                clearAction(renderItemToViewMappings[oldItem]);
                            }

                            renderItemToViewMappings.Remove(oldItem);
                        }

                        if (shouldDisposeContainingPage)
                        {
                            PdfDocument.Pages[oldItem.PageIndex].Dispose();
                        }
                    }

                    break;
                // Replace: the old item's position in its page list is remembered and the new item
                // is inserted there, so a replaced item keeps its place in draw order. If the old
                // page list was emptied and removed, the new item starts a fresh list. The new
                // item's control starts as null, so RenderItems builds a new one.
                case NotifyCollectionChangedAction.Replace:
                    int indexToInsert = -1;
                    foreach (TInfo oldItem in e.OldItems)
                    {
                        if (renderItems.ContainsKey(oldItem.PageIndex))
                        {
                            indexToInsert = renderItems[oldItem.PageIndex].IndexOf(oldItem);
                            renderItems[oldItem.PageIndex].RemoveAt(indexToInsert);
                            if (!renderItems[oldItem.PageIndex].Any())
                            {
                                renderItems.Remove(oldItem.PageIndex);
                            }
                        }

                        if (renderItemToViewMappings.ContainsKey(oldItem))
                        {
                            if (renderItemToViewMappings[oldItem] != null)
                            {
                                clearAction(renderItemToViewMappings[oldItem]);
                            }

                            renderItemToViewMappings.Remove(oldItem);
                        }

                        if (shouldDisposeContainingPage)
                        {
                            PdfDocument.Pages[oldItem.PageIndex].Dispose();
                        }
                    }

                    foreach (TInfo newItem in e.NewItems)
                    {
                        if (renderItems.ContainsKey(newItem.PageIndex) && indexToInsert > -1)
                        {
                            renderItems[newItem.PageIndex].Insert(indexToInsert, newItem);
                        }
                        else
                        {
                            renderItems[newItem.PageIndex] = new List<TInfo> { newItem };
                        }

                        renderItemToViewMappings[newItem] = default(TControl);
                        if (shouldDisposeContainingPage)
                        {
                            PdfDocument.Pages[newItem.PageIndex].Dispose();
                        }
                    }

                    break;
                // Move: the page's list is rebuilt in the order of the full source collection. A
                // page holding a single item needs no reordering and is left alone.
                case NotifyCollectionChangedAction.Move:
                    var infoItemsList = infoItems.ToList();
                    foreach (TInfo moveItem in e.NewItems)
                    {
                        if (renderItems.ContainsKey(moveItem.PageIndex) && renderItems[moveItem.PageIndex].Count > 1)
                        {
                            renderItems[moveItem.PageIndex].Clear();
                            renderItems[moveItem.PageIndex]
                                .AddRange(infoItemsList.Where(i => i.PageIndex == moveItem.PageIndex));
                        }

                        if (shouldDisposeContainingPage)
                        {
                            PdfDocument.Pages[moveItem.PageIndex].Dispose();
                        }
                    }

                    break;
                // Reset: each page that had items is disposed when requested; then both
                // dictionaries are emptied after their controls are unhooked.
                case NotifyCollectionChangedAction.Reset:
                    foreach (int pageIndex in renderItems.Keys)
                    {
                        if (shouldDisposeContainingPage)
                        {
                            PdfDocument.Pages[pageIndex].Dispose();
                        }
                    }

                    renderItems.Clear();
                    foreach (TControl control in renderItemToViewMappings.Values)
                    {
                        if (control != null)
                        {
                            clearAction(control);
                        }
                    }

                    renderItemToViewMappings.Clear();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            _pdfViewer.UpdateDocLayout();
        }

        /// <summary>
        /// Places one control per item on the canvas. item.Rect is in page coordinates; mapping its
        /// bottom-left and top-right corners gives two client points whose normalized Rect is the
        /// control's bounds. The control is made by controlFactory on first use and reused
        /// afterwards. Every item must already have a key in infoToControlMappings, or the lookup
        /// throws. inflate adds only to width and height, so the control grows right and down from
        /// the same top-left.
        /// </summary>
        private void RenderItems<TInfo, TControl>(
            List<TInfo> items,
            Dictionary<TInfo, TControl> infoToControlMappings,
            Func<TInfo, TControl> controlFactory,
            int pageIndex,
            Action<TInfo, TControl> setAdditionalControlProperties = null,
            double inflate = 0)
            where TInfo : IPdfRenderableItemInfo
            where TControl : FrameworkElement
        {
            foreach (TInfo item in items)
            {
                Point controlTopLeft = _pdfViewer.PageToClient(pageIndex, item.Rect.BottomLeft);
                Point controlBottomRight = _pdfViewer.PageToClient(pageIndex, item.Rect.TopRight);
                Rect controlRect = new Rect(controlTopLeft, controlBottomRight);
                if (infoToControlMappings[item] == null)
                {
                    infoToControlMappings[item] = controlFactory(item);
                }

                TControl control = infoToControlMappings[item];
                control.DataContext = item;
                control.Width = controlRect.Width + inflate;
                control.Height = controlRect.Height + inflate;

                if (setAdditionalControlProperties != null)
                {
                    // The callback runs after the size is set, so a callback that changes Width or
                    // Height, as the markup one does, overrides it.
                    setAdditionalControlProperties(item, control);
                }

                _canvas.Children.Add(control);
                Canvas.SetTop(control, controlRect.Y);
                Canvas.SetLeft(control, controlRect.X);
            }
        }

        /// <summary>
        /// Cancels the viewer's own form-field drawing in Authoring mode, where fields are shown
        /// through the overlay FormFieldControls.
        /// </summary>
        private void OnBeforeFillFormDraw(object sender, OnBeforeFillFormDrawEventArgs e)
        {
            if (DocumentMode == PdfDocumentMode.Authoring)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Stores every selection. When a text-markup tool is active and text is selected, it
        /// builds one annotation per page the selection spans. Each annotation's Rect is the union
        /// of that page's selected rects, with one quadrilateral per rect, and the set is sent
        /// through TextMarkupAnnotationsAddRequested. A StartIndex of -1 or lower means nothing is
        /// selected.
        /// </summary>
        private void OnPdfViewerSelectionChanged(object sender, EventArgs e)
        {
            SelectedInfo = _pdfViewer.SelectInfo;
            if (SelectedInfo.StartIndex <= -1)
            {
                return;
            }

            AnnotationType? annotationType = MapManipulationStateToAnnotationType();
            if (annotationType == null)
            {
                return;
            }

            List<TextMarkupAnnotationInfo> textMarkupAnnotationsToBeCreated = new List<TextMarkupAnnotationInfo>();
            foreach ((IEnumerable<FS_RECTF> selectedRects, int pageIndex) in GetSelectedRectsWithPageIndexes(annotationType.Value))
            {
                textMarkupAnnotationsToBeCreated.Add(new TextMarkupAnnotationInfo
                {
                    PageIndex = pageIndex,
                    Rect = selectedRects.ToUnionRect(),
                    Type = annotationType.Value,
                    Quadrilaterals =
                        selectedRects.Select(r => r.ToQuadrilateral())
                                     .ToList()
                });
            }

            // Collapses the selection to its end point, so the marked text no longer shows as
            // selected. The handler is detached meanwhile, so the collapse does not re-enter this
            // method.
            _pdfViewer.SelectionChanged -= OnPdfViewerSelectionChanged;
            _pdfViewer.SelectText(SelectedInfo.EndPage, SelectedInfo.EndIndex, SelectedInfo.EndPage, SelectedInfo.EndIndex);
            _pdfViewer.SelectionChanged += OnPdfViewerSelectionChanged;
            var annotationCreationRequestedEventArgs =
                new TextMarkupAnnotationsAddRequestedEventArgs(
                    textMarkupAnnotationsToBeCreated);
            OnTextMarkupAnnotationsAddRequested(annotationCreationRequestedEventArgs);
        }

        /// <summary>
        /// SetCurrentValue updates Zoom without replacing a binding on it. OnZoomPropertyChanged
        /// then calls ResetZoom, which sets the viewer's zoom with this handler detached, so the
        /// round trip ends there.
        /// </summary>
        private void OnPdfViewerZoomChanged(object sender, EventArgs e)
        {
            SetCurrentValue(ZoomProperty, (double)_pdfViewer.Zoom);
        }

        private void OnPdfViewerUnloaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs only once, because it unsubscribes itself. A reopened document gets its saved
        /// VerticalScrollingOffset and Zoom back. A newly opened one gets the default zoom from
        /// settings when that option is on and the value lies within [MinZoom, MaxZoom]; otherwise
        /// Zoom is left unchanged.
        /// </summary>
        private void OnPdfViewerLoaded(object sender, EventArgs e)
        {
            _pdfViewer.Loaded -= OnPdfViewerLoaded;
            _pdfViewer.ScrollOwner?.ScrollToTop();
            if (!IsNewlyOpened)
            {
                _scrollViewer.ScrollToVerticalOffset(VerticalScrollingOffset);
                ResetZoom(Zoom);
                return;
            }

            if (Properties.Settings.Default.IsDefaultZoomUsed &&
                Properties.Settings.Default.DefaultDocumentZoom >= MinZoom &&
                Properties.Settings.Default.DefaultDocumentZoom <= MaxZoom)
            {
                Zoom = Properties.Settings.Default.DefaultDocumentZoom;
            }
        }

        /// <summary>
        /// The ink canvas is placed on the next LayoutUpdated instead of here, so the viewport
        /// sizes it reads come from the finished layout. The handler detaches itself after one run.
        /// </summary>
        private void OnScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _scrollViewer.LayoutUpdated += OnScrollViewerLayoutUpdated;
        }

        /// <summary>
        /// Mirrors the scroll position into VerticalScrollingOffset, which OnPdfViewerLoaded
        /// restores for documents that are not newly opened.
        /// </summary>
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            VerticalScrollingOffset = _scrollViewer.VerticalOffset;
        }

        private void OnScrollViewerLayoutUpdated(object sender, EventArgs e)
        {
            _scrollViewer.LayoutUpdated -= OnScrollViewerLayoutUpdated;
            UpdateInkCanvasPlacement();
            AdjustCursor();
        }

        /// <summary>
        /// On a width change, computes a zoom from the first page's width in points: newWidth ×
        /// 0.6666667 / pageWidth × 72 / 96. Example: width 900 and a 612-point page give 600 / 612
        /// × 0.75 ≈ 0.735. The value is applied only while Zoom is still NaN, its unset default, so
        /// it provides the first zoom and never overrides one chosen later.
        /// </summary>
        private void OnPdfViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                Pdfium.FPDF_GetPageSizeByIndex(PdfDocument.Handle, 0, out double pageWidthInPoint, out _);
                float newScaleValue = (float)(e.NewSize.Width * 0.6666667f / pageWidthInPoint * 72 / 96);

                if (FitWidthZoomApiMode)
                {
                    _pdfViewer.SizeMode = SizeModes.FitToWidth;
                }
                else
                {
                    _pdfViewer.SizeMode = SizeModes.Zoom;
                }

                if (double.IsNaN(Zoom))
                {
                    Zoom = newScaleValue;
                }
            }
        }

        /// <summary>
        /// Converts a finished ink stroke to page coordinates on the current page. Each Bezier
        /// stylus point is mapped from the InkCanvas into viewer client space, then into page
        /// space, keeping its pressure. The reported width is the unzoomed InkWidth × 0.75, so 4
        /// becomes 3. The WPF stroke is then removed, so the InkCanvas holds no strokes between
        /// gestures.
        /// </summary>
        private void OnInkCanvasStrokeAdded(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            int currentPage = _pdfViewer.CurrentIndex;
            GeneralTransform transform = _inkCanvas.TransformToVisual(_pdfViewer);
            List<Models.PenPointModel> pdfPoints = new List<Models.PenPointModel>();
            pdfPoints.AddRange(e.Stroke.GetBezierStylusPoints().Select(p =>
            {
                Point point = _pdfViewer.ClientToPage(currentPage, transform.Transform(p.ToPoint()));
                Models.PenPointModel penPointModel = new Models.PenPointModel { X = (float)point.X, Y = (float)point.Y, P = p.PressureFactor };
                return penPointModel;
            }));

            Color color = e.Stroke.DrawingAttributes.Color;
            OnInkStrokeAdded(new InkStrokeEventArgs
            {
                Page = currentPage,
                Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B),
                Points = pdfPoints,
                Width = (float)InkWidth * 0.75f
            });

            _inkCanvas.Strokes.Remove(e.Stroke);
        }

        /// <summary>
        /// Closes the popup and raises a save request with its annotation, then clears DataContext.
        /// Setting IsOpen to false also leads to OnTextCommentAnnotationClosed, which raises a save
        /// request of its own if the popup's DataContext is still an annotation at that point.
        /// </summary>
        private void OnPopupSaveButtonClick(object sender, RoutedEventArgs e)
        {
            _popup.IsOpen = false;
            OnTextCommentAnnotationSaveRequested(new TextCommentAnnotationEventArgs(_popup.DataContext as ITextAnnotationInfo));
            _popup.DataContext = null;
        }

        /// <summary>
        /// Same sequence as saving, but the request raised is a delete.
        /// </summary>
        private void OnPopupDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            _popup.IsOpen = false;
            OnTextCommentAnnotationDeleteRequested(new TextCommentAnnotationEventArgs(_popup.DataContext as ITextAnnotationInfo));
            _popup.DataContext = null;
        }

        /// <summary>
        /// Same sequence as saving, but the request raised is a reset.
        /// </summary>
        private void OnPopupCloseButtonClick(object sender, RoutedEventArgs e)
        {
            _popup.IsOpen = false;
            OnTextCommentAnnotationResetRequested(new TextCommentAnnotationEventArgs(_popup.DataContext as ITextAnnotationInfo));
            _popup.DataContext = null;
        }

        private void OnCopyPopupButtonClick(object sender, RoutedEventArgs e)
        {
            _copyPopup.IsOpen = false;
            CopyToClipboard(_pdfViewer.SelectedText);
        }

        private void CopyToClipboard(string copiedText)
        {
            Client.TrackEvent("CopiyngText", "SignAndFillView", null);
            System.Windows.Clipboard.SetText(copiedText);
        }

        /// <summary>
        /// Opens the comment popup for one annotation, anchored to its overlay button; while the
        /// popup is open, further requests are ignored. The annotation must already have an entry
        /// in _textCommentAnnotationsViewMappings, or the lookup throws.
        /// </summary>
        private void OnAnnotationDisplayRequested(ITextAnnotationInfo annotationInfo)
        {
            if (_popup.IsOpen)
            {
                return;
            }

            _popup.DataContext = annotationInfo;
            _popup.PlacementTarget = _textCommentAnnotationsViewMappings[annotationInfo];
            _popup.IsOpen = true;
        }

        /// <summary>
        /// A newly added comment gets its button at once and opens the popup for editing. The
        /// PdfPage of each affected page is disposed.
        /// </summary>
        private void OnTextAnnotationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnRenderItemsCollectionChanged(
                _pageTextCommentAnnotations,
                _textCommentAnnotationsViewMappings,
                TextCommentAnnotations,
                item =>
                {
                    var newButton = GetTextCommentAnnotationButton(item);
                    _textCommentAnnotationsViewMappings[item] = newButton;
                    OnAnnotationDisplayRequested(item);
                },
                ClearTextCommentAnnotationButton,
                e,
                shouldDisposeContainingPage: true);
        }

        private void OnTextCommentAnnotationButtonClicked(object sender, RoutedEventArgs e)
        {
            OnAnnotationDisplayRequested((ITextAnnotationInfo)((FrameworkElement)sender).DataContext);
        }

        /// <summary>
        /// Any closing of the popup raises a save request while the popup still holds an
        /// annotation.
        /// </summary>
        private void OnTextCommentAnnotationClosed(object sender, EventArgs e)
        {
            object dataContext = ((FrameworkElement)sender).DataContext;
            if (dataContext is ITextAnnotationInfo)
            {
                var annotationCommentRequestedEventArgs =
                    new TextCommentAnnotationEventArgs((ITextAnnotationInfo)dataContext);
                OnTextCommentAnnotationSaveRequested(annotationCommentRequestedEventArgs);
            }
        }

        /// <summary>
        /// Markup buttons show their context menu on click only when annotate permission is
        /// granted.
        /// </summary>
        private void OnTextMarkupControlClick(object sender, RoutedEventArgs routedEventArgs)
        {
            if (sender is TextMarkupAnnotationButton textMarkupAnnotationButton)
            {
                if (HasAnnotatePermission)
                {
                    textMarkupAnnotationButton.ShowContextMenu();
                }
            }
        }

        private void OnUnsignedFieldButtonClicked(object sender, RoutedEventArgs e)
        {
            if (((sender as FrameworkElement)?.DataContext is IUnsignedFieldInfo unsignedField))
            {
                var signingInFieldRequestedEventArgs = new SigningInFieldRequestedEventArgs(unsignedField);
                OnSigningInFieldRequested(signingInFieldRequestedEventArgs);
            }
        }

        private void OnSignedFieldButtonClicked(object sender, RoutedEventArgs e)
        {
            if (((sender as FrameworkElement)?.DataContext is ISignedFieldInfo signedField))
            {
                var signedFieldArgs = new SignedFieldEventArgs(signedField);
                OnSignedFieldDetailsRequested(signedFieldArgs);
            }
        }

        private void OnTextMarkupControlDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            if (((sender as FrameworkElement)?.DataContext is ITextMarkupAnnotationInfo textMarkupAnnotation))
            {
                var textMarkupAnnotationDeleteRequested = new TextMarkupAnnotationDeleteRequestedEventArgs(textMarkupAnnotation);
                OnTextMarkupAnnotationDeleteRequested(textMarkupAnnotationDeleteRequested);
            }
        }

        /// <summary>
        /// Records the field as the one arrow keys move. It then converts the field's client
        /// Position to page coordinates on the field's own page and raises FormFieldPositionChanged
        /// with the new page rectangle.
        /// </summary>
        private void OnFormFieldPositionChanged(object sender, EventArgs e)
        {
            if (sender is FormFieldControl formFieldControl)
            {
                _lastClickedField = formFieldControl;
                if (formFieldControl.DataContext is IFormFieldInfo formFieldInfo)
                {
                    var clientRect = formFieldControl.Position;
                    Point topLeftPage = _pdfViewer.ClientToPage(formFieldInfo.PageIndex, clientRect.TopLeft);
                    Point bottomRightPage = _pdfViewer.ClientToPage(formFieldInfo.PageIndex, clientRect.BottomRight);
                    Rect pageRecrt = new Rect(topLeftPage, bottomRightPage);
                    var annotationCreationRequestedEventArgs = new FormFieldPositionChangedEventArgs(formFieldInfo, pageRecrt);
                    OnFormFieldPositionChanged(annotationCreationRequestedEventArgs);
                }
            }
        }

        /// <summary>
        /// Wheel events over the overlay or ink canvas are re-raised on the viewer, so scrolling
        /// and Ctrl+wheel zoom work over them too.
        /// </summary>
        private void OnChildControlMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _pdfViewer.RaiseEvent(e);
        }

        private void OnPdfViewerCurrentPageChanged(object sender, EventArgs e)
        {
            SelectedPageIndex = _pdfViewer.CurrentIndex;
        }

        /// <summary>
        /// In SignAndFill Select mode with fill permission, a click on a FreeText field may open
        /// IME input. A pen click on one opens handwriting recognition when allowed, and a click on
        /// a DateTime field opens the calendar. The last two need the viewer enabled, which it is
        /// not during a touch pan or for 100 ms afterwards.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (HasFormFillPermission && DocumentMode == PdfDocumentMode.SignAndFill && ManipulationMode == SignAndFillManipulationMode.Select)
            {
                Point clickPoint = e.GetPosition(_pdfViewer);
                var clickedField = GetClickedField(clickPoint);
                if (clickedField != null && clickedField.Item1.Type == FormFieldType.FreeText)
                {
                    HandleImeInputRequest(clickedField.Item2);
                }

                if (e.StylusDevice != null && CanUseHandWritingRecognition &&
                    clickedField != null && clickedField.Item1.Type == FormFieldType.FreeText &&
                    _pdfViewer.IsEnabled)
                {
                    HandleHandWritingRecognitionRequest(clickedField.Item2);
                }

                if (clickedField != null && clickedField.Item1.Type == FormFieldType.DateTime &&
                    _pdfViewer.IsEnabled)
                {
                    HandleShowCalendarRequest(clickedField.Item1 as DateTimeFormFieldModel, clickedField.Item2);
                }
            }

            // In TextComment mode, a click on a page requests a comment at that page point and
            // switches back to Select, so each activation of the tool places one comment. Clicks
            // off a page or while Space is held place none.
            if (ManipulationMode != SignAndFillManipulationMode.TextComment || Keyboard.IsKeyDown(Key.Space))
            {
                return;
            }

            var annotationCommentStartPoint = e.GetPosition(_pdfViewer);
            var pageIndex = _pdfViewer.PointInPage(annotationCommentStartPoint);
            if (pageIndex == -1)
            {
                return;
            }

            var clientPoint = _pdfViewer.ClientToPage(pageIndex, annotationCommentStartPoint);
            OnTextCommentAnnotationCreationRequested(new TextCommentAnnotationCreationRequestEventArgs(pageIndex, clientPoint));
            ManipulationMode = SignAndFillManipulationMode.Select;
        }

        /// <summary>
        /// Shows the copy popup only when the right click falls on the current selection. An
        /// EndIndex of 0 or a StartIndex of -1 counts as no selection. The click is converted to
        /// page coordinates and tested against every selected rect widened by 3 units on each side;
        /// both loops stop at the first hit.
        /// </summary>
        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (SelectedInfo.EndIndex == 0 || SelectedInfo.StartIndex == -1)
            {
                return;
            }

            Point mousePoint = e.GetPosition(_pdfViewer);
            int pageIndex = _pdfViewer.PointInPage(mousePoint);
            if (pageIndex == -1)
            {
                return;
            }

            Point clientPoint = _pdfViewer.ClientToPage(pageIndex, mousePoint);
            bool isMouseOverSelection = false;
            foreach ((IEnumerable<FS_RECTF> selectedRects, int selectedRectsPage) in GetSelectedRectsWithPageIndexes())
            {
                foreach (FS_RECTF rect in selectedRects)
                {
                    Rect actualRect = rect.ToRect();
                    actualRect.Inflate(3, 3);
                    if (actualRect.Contains(clientPoint))
                    {
                        isMouseOverSelection = true;
                        break;
                    }
                }

                if (isMouseOverSelection)
                {
                    break;
                }
            }

            if (isMouseOverSelection)
            {
                // The copy popup and its button are looked up again from the template on each use,
                // and the click handler moves from the previous button to the current one.
                _copyPopup = (Popup)GetTemplateChild("CopyPopup");
                if (_copyPopupButton != null)
                {
                    _copyPopupButton.Click -= OnCopyPopupButtonClick;
                }

                _copyPopup.IsOpen = true;
                _copyPopupButton = (Button)GetTemplateChild("CopyButton");
                if (_copyPopupButton != null)
                {
                    _copyPopupButton.Click += OnCopyPopupButtonClick;
                }
            }
        }

        /// <summary>
        /// Converts device pixels to device-independent units using the system DPI, read by
        /// reflection from the non-public static SystemParameters.Dpi property. Example: 144 DPI
        /// gives a factor of 1.5, so 30 pixels become 20 units. The result is truncated to an int.
        /// </summary>
        private static int PixelsToUnits(int pixels)
        {
            double dpiFactor = (int)typeof(SystemParameters).GetProperty(
                "Dpi", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null) / 96.0;
            return (int)(pixels / dpiFactor);
        }

        /// <summary>
        /// Returns one (rects, page) pair per page from SelectedInfo.StartPage through EndPage, in
        /// page order, so a selection over pages 2 to 4 yields three pairs. annotationType is
        /// passed on to GetPdfRect, where it decides how far each rect is widened.
        /// </summary>
        private IEnumerable<Tuple<IEnumerable<FS_RECTF>, int>> GetSelectedRectsWithPageIndexes(
            AnnotationType? annotationType = null)
        {
            var selectListWithPageIndex = new List<Tuple<IEnumerable<FS_RECTF>, int>>();
            List<Int32Rect> selectedRects = null;
            int startIndex = SelectedInfo.StartPage;
            if (SelectedInfo.StartPage == SelectedInfo.EndPage)
            {
                selectedRects = _pdfViewer.GetSelectedRects(startIndex);
                IEnumerable<FS_RECTF> data1 = GetPdfiumRects(selectedRects, startIndex, annotationType);
                selectListWithPageIndex.Add(new Tuple<IEnumerable<FS_RECTF>, int>(data1, startIndex));
                return selectListWithPageIndex;
            }

            selectedRects = _pdfViewer.GetSelectedRects(startIndex);
            IEnumerable<FS_RECTF> data = GetPdfiumRects(selectedRects, startIndex, annotationType);
            selectListWithPageIndex.Add(new Tuple<IEnumerable<FS_RECTF>, int>(data, startIndex));
            for (int pageCount = SelectedInfo.StartPage + 1; pageCount < SelectedInfo.EndPage; pageCount++)
            {
                selectedRects = _pdfViewer.GetSelectedRects(pageCount);
                data = GetPdfiumRects(selectedRects, pageCount, annotationType);
                selectListWithPageIndex.Add(new Tuple<IEnumerable<FS_RECTF>, int>(data, pageCount));
            }

            int endIndex = SelectedInfo.EndPage;
            selectedRects = _pdfViewer.GetSelectedRects(endIndex);
            data = GetPdfiumRects(selectedRects, endIndex, annotationType);
            selectListWithPageIndex.Add(new Tuple<IEnumerable<FS_RECTF>, int>(data, endIndex));
            return selectListWithPageIndex;
        }

        private IEnumerable<FS_RECTF> GetPdfiumRects(
            IEnumerable<Int32Rect> selectedRects,
            int pageIndex,
            AnnotationType? annotationType = null)
        {
            List<FS_RECTF> rects = new List<FS_RECTF>();
            foreach (Int32Rect r in selectedRects)
            {
                rects.Add(GetPdfRect(r, pageIndex, annotationType));
            }

            return rects;
        }

        /// <summary>
        /// Turns one selected rect in viewer pixels into page coordinates: pixels become
        /// device-independent units, and the corners are mapped to the page. With no type,
        /// Underline or Highlight, the rect widens by 1 unit left and right and grows by a third of
        /// its height above and below; StrikeOut keeps it as is. Example: top 700 and bottom 688
        /// give height 12, so the rect spans 684 to 704.
        /// </summary>
        private FS_RECTF GetPdfRect(Int32Rect rcINT, int pageIndex, AnnotationType? annotationType = null)
        {
            var dpiAdjustedRect = new Int32Rect(PixelsToUnits(rcINT.X), PixelsToUnits(rcINT.Y), PixelsToUnits(rcINT.Width),
                PixelsToUnits(rcINT.Height));
            var topLeft = _pdfViewer.ClientToPage(pageIndex, new Point(dpiAdjustedRect.X, dpiAdjustedRect.Y));
            var bottomRight = _pdfViewer.ClientToPage(pageIndex,
                new Point(dpiAdjustedRect.X + dpiAdjustedRect.Width, dpiAdjustedRect.Y + dpiAdjustedRect.Height));
            int hzRectAdjust = annotationType is null or AnnotationType.Underline or AnnotationType.Highlight ? 1 : 0;
            double annotationBarHeight = annotationType is null or AnnotationType.Underline or AnnotationType.Highlight ? (topLeft.Y - bottomRight.Y) / 3 : 0;
            return new FS_RECTF(topLeft.X - hzRectAdjust, topLeft.Y + annotationBarHeight, bottomRight.X + hzRectAdjust, bottomRight.Y - annotationBarHeight);
        }

        /// <summary>
        /// Closes the copy popup and hides the context menu of every markup button created so far;
        /// entries still null are skipped.
        /// </summary>
        private void CloseAllContextMenus()
        {
            if (_copyPopup != null)
            {
                _copyPopup.IsOpen = false;
            }

            foreach (TextMarkupAnnotationButton textMarkupAnnotationButton in _textMarkupAnnotationsViewMappings.Values)
            {
                textMarkupAnnotationButton?.HideContextMenu();
            }
        }

        private void HandleShowCalendarRequest(DateTimeFormFieldModel fieldModel, PdfField pdfField)
        {
            // A field that is not a DateTimeFormFieldModel arrives here as null and opens no
            // calendar.
            if (fieldModel == null)
            {
                return;
            }

            ShowCalendarPopup(fieldModel, pdfField);
        }

        /// <summary>
        /// Creates the calendar popup and its calendar only once. StaysOpen false closes the popup
        /// when the user clicks elsewhere. AbsolutePoint placement uses a screen-coordinate
        /// PlacementRectangle, which ShowCalendarPopup sets. The calendar is given
        /// SelectedDateAction as its callback.
        /// </summary>
        private void InitCalendarPopup()
        {
            if (_calendarPopup == null)
            {
                _calendarPopup = new Popup
                {
                    Placement = PlacementMode.AbsolutePoint,
                    AllowsTransparency = true,
                    StaysOpen = false,
                    IsOpen = false
                };

                _calendar = new SignProCalendar
                {
                    Popup = _calendarPopup,
                    SelectedDateAction = SelectedDateAction
                };

                _calendarPopup.Child = _calendar;
            }
        }

        /// <summary>
        /// Opens the calendar at the field's top corner: TopRight when
        /// SystemParameters.MenuDropAlignment is true, otherwise TopLeft. That corner is mapped
        /// through the current page to client and then screen coordinates. The field's value is
        /// parsed with the field's date format; an empty value, or one that throws
        /// ArgumentException, leaves the calendar without a date.
        /// </summary>
        private void ShowCalendarPopup(DateTimeFormFieldModel pdfFieldModel, PdfField pdfField)
        {
            PdfFieldHelper.ForceToKillFocus(PdfDocument);

            Point renderingPoint = SystemParameters.MenuDropAlignment
                ? pdfFieldModel.Rect.TopRight
                : pdfFieldModel.Rect.TopLeft;
            Point fieldClient = _pdfViewer.PageToClient(_pdfViewer.CurrentIndex, renderingPoint);
            Point fieldScreen = PointToScreen(fieldClient);
            _calendar.PdfField = pdfField;
            _calendar.DateFormat = pdfFieldModel.DateTimeFormat;
            DateTime? date = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(pdfField.Value) && !string.IsNullOrWhiteSpace(pdfField.Value))
                {
                    date = PdfDateTimeHelper.PdfDateToDateTime(pdfField.Value, pdfFieldModel.DateTimeFormat);
                }
            }
            catch (ArgumentException)
            {
                date = null;
            }

            _calendar.Date = date;
            _calendarPopup.PlacementRectangle = new Rect(fieldScreen.X, fieldScreen.Y, 0, 0);
            _calendarPopup.IsOpen = true;
        }

        private void SelectedDateAction()
        {
            PdfFieldHelper.ForceToKillFocus(PdfDocument);
            OnMarkDocumentModifiedRequest();
        }

        /// <summary>
        /// Returns the first form field on the current page whose page rectangle contains the
        /// click, paired with the PdfField of the same full name, or null when none contains it.
        /// The field list is loaded again on every call. The click is always mapped through the
        /// current page, even when it lies on another visible page.
        /// </summary>
        private Tuple<GeneralFormFieldModel, PdfField> GetClickedField(Point clickPoint)
        {
            Tuple<GeneralFormFieldModel, PdfField> field = null;
            var pdfiumFormFields = new PdfiumFormFieldService().LoadFormFields(PdfDocument);
            Point clickPointInPage = _pdfViewer.ClientToPage(_pdfViewer.CurrentIndex, clickPoint);
            foreach (GeneralFormFieldModel pdfiumFormField in
                     pdfiumFormFields.Where(f => f.Page == _pdfViewer.CurrentIndex))
            {
                if (pdfiumFormField.Rect.Contains(clickPointInPage))
                {
                    var headlessFormField =
                        PdfDocument.FormFill.InterForm.Fields.FirstOrDefault(f =>
                            f.FullName == pdfiumFormField.Name);
                    field = new Tuple<GeneralFormFieldModel, PdfField>(pdfiumFormField, headlessFormField);
                    break;
                }
            }

            return field;
        }

        /// <summary>
        /// Offers a modal text window for a FreeText field, but only when the input language is
        /// zh-TW, zh-CN, ja-JP or ko-KR and the IME is on in a non-alphanumeric mode. The window
        /// starts with the field's value; only a true dialog result writes the edited text back.
        /// </summary>
        private void HandleImeInputRequest(PdfField pdfField)
        {
            if (!(_imeCultures.Contains(InputLanguageManager.Current.CurrentInputLanguage.Name)))
            {
                return;
            }

            if (InputMethod.Current.ImeState != InputMethodState.On
                || InputMethod.Current.ImeConversionMode == ImeConversionModeValues.Alphanumeric
            )
            {
                return;
            }

            PdfFieldHelper.ForceToKillFocus(PdfDocument);
            var imeOpenForm = new SignProHwr.Windows.EditTextWindow()
            {
                Owner = Application.Current.MainWindow,
                Text = pdfField.Value
            };

            var hwrResult = imeOpenForm.ShowDialog();
            if (hwrResult != null && hwrResult.Value)
            {
                SetPdfFieldValue(pdfField, imeOpenForm.Text);
            }
        }

        /// <summary>
        /// Opens the handwriting window modally. On a true result, the recognized text is written
        /// directly. If the window asks for the keyboard, the text is first shown in an editing
        /// window, and that window's confirmed text is written instead.
        /// </summary>
        private void HandleHandWritingRecognitionRequest(PdfField pdfField)
        {
            Client.TrackEvent("HandwritingAttempted", "SignAndFillView", null);
            var handWritingRecognitionWindow = new SignProHwr.Windows.HandWritingRecognitionWindow()
            {
                Owner = Application.Current.MainWindow
            };

            var hwrResult = handWritingRecognitionWindow.ShowDialog();
            if (hwrResult != null && hwrResult.Value)
            {
                if (handWritingRecognitionWindow.ShouldShowKeyboard)
                {
                    var textEditorWindow = new SignProHwr.Windows.EditTextWindow()
                    {
                        Text = handWritingRecognitionWindow.RecognizedText,
                        Owner = Application.Current.MainWindow
                    };
                    var openDialogResult = textEditorWindow.ShowDialog();
                    if (openDialogResult != null && openDialogResult.Value)
                    {
                        SetPdfFieldValue(pdfField, textEditorWindow.Text);
                    }
                }
                else
                {
                    SetPdfFieldValue(pdfField, handWritingRecognitionWindow.RecognizedText);
                }
            }
        }

        /// <summary>
        /// Every value write first ends editing in the document's form, writes through
        /// PdfiumHelper, then raises MarkDocumentModifiedRequested.
        /// </summary>
        private void SetPdfFieldValue(PdfField pdfField, string value)
        {
            PdfFieldHelper.ForceToKillFocus(PdfDocument);
            Helpers.PdfiumHelper.SetPdfFieldValue(pdfField, value);
            OnMarkDocumentModifiedRequest();
        }

        private enum ZoomDirection
        {
            ZoomIn,
            ZoomOut
        }

        /// <summary>
        /// While a drag rectangle is active, the wheel is swallowed so the page cannot scroll away
        /// from the drag in progress. With Ctrl held, a Delta above 1 zooms in by 25% and any other
        /// Delta zooms out. Without Ctrl, the event is left to the viewer.
        /// </summary>
        private void OnPdfViewerMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_dragStartPage != -1 && _dragRect != Rect.Empty)
            {
                e.Handled = true;
                return;
            }

            bool isCtrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            if (isCtrlPressed)
            {
                e.Handled = true;
                var zoomDirection = e.Delta > 1 ? ZoomDirection.ZoomIn : ZoomDirection.ZoomOut;
                HandleZoom(zoomDirection, e.GetPosition(this), _mouseZoomFactor);
            }
        }

        /// <summary>
        /// Zooms while keeping the page point under mousePoint fixed on screen. It records the page
        /// points at client (0, 0) and under the mouse, then applies the new zoom. It measures how
        /// far the page point under the mouse moved and scrolls so the client origin shows the old
        /// origin point minus that shift. Zoom is capped at 10 going in and floored at 0.1 going
        /// out: 9 × 1.25 becomes 10 and 0.1 / 1.25 becomes 0.1. SizeMode switches to Zoom.
        /// </summary>
        private void HandleZoom(ZoomDirection zoomDirection, Point mousePoint, float factor)
        {
            int index = _pdfViewer.CurrentIndex;
            System.Windows.Point originPointBeforeZoom = _pdfViewer.ClientToPage(index, new System.Windows.Point(0, 0));
            System.Windows.Point pointOnPage = _pdfViewer.ClientToPage(index, mousePoint);
            var zoomToMultiply = _pdfViewer.Zoom * factor;
            var zoomToDivide = _pdfViewer.Zoom / factor;
            if (zoomToDivide < 0.1)
            {
                zoomToDivide = 0.1f;
            }

            if (zoomToMultiply > 10)
            {
                zoomToMultiply = 10;
            }

            _pdfViewer.Zoom = zoomDirection == ZoomDirection.ZoomIn ? zoomToMultiply : zoomToDivide;
            _pdfViewer.SizeMode = SizeModes.Zoom;
            System.Windows.Vector zoomDeviation = _pdfViewer.ClientToPage(index, mousePoint) - pointOnPage;
            System.Windows.Point newClientOriginPoint = originPointBeforeZoom - zoomDeviation;

            _pdfViewer.ScrollToPoint(index, newClientOriginPoint);
        }
    }
}
