// Stands in for the Pdfium.Net SDK's surface: the WPF viewer control, a plain stand-in (the renderer is not rebuilt).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Patagames.Pdf.Net.Controls.Wpf
{
    public enum ViewModes
    {
        Vertical,
        SinglePage,
        TilesLine
    }

    public enum SizeModes
    {
        Zoom,
        FitToWidth
    }

    public enum MouseModes
    {
        Default,
        None,
        PanTool,
        SelectTextTool
    }

    /// <summary>A text selection: from a character of one page to a character of another.</summary>
    public struct SelectInfo
    {
        public SelectInfo(int startPage, int startIndex, int endPage, int endIndex)
        {
            StartPage = startPage;
            StartIndex = startIndex;
            EndPage = endPage;
            EndIndex = endIndex;
        }

        public int StartPage { get; }
        public int StartIndex { get; }
        public int EndPage { get; }
        public int EndIndex { get; }
    }

    /// <summary>
    /// Lays the pages out (one above the other, one alone, or in rows of TilesCount), scrolls them as
    /// an IScrollInfo, maps points between the control and page space, and keeps a text selection.
    /// Pages are drawn as blank sheets: page content is not rendered.
    /// </summary>
    public class PdfViewer : Control, IScrollInfo
    {
        private const double PageSpacing = 10;
        private const double DipsPerPoint = 96.0 / 72.0;

        private PdfDocument _document;
        private float _zoom = 1;
        private SizeModes _sizeMode = SizeModes.Zoom;
        private ViewModes _viewMode = ViewModes.Vertical;
        private readonly List<Rect> _layout = new List<Rect>();
        private Size _extent;
        private Size _viewport;
        private Vector _offset;

        public PdfViewer()
        {
            SelectInfo = new SelectInfo(-1, -1, -1, -1);
        }

        public event EventHandler ZoomChanged;
        public event EventHandler SelectionChanged;
        public event EventHandler CurrentPageChanged;

        public PdfDocument Document
        {
            get => _document;
            set
            {
                _document = value;
                _offset = new Vector();
                SelectInfo = new SelectInfo(-1, -1, -1, -1);
                UpdateDocLayout();
            }
        }

        public ViewModes ViewMode
        {
            get => _viewMode;
            set
            {
                _viewMode = value;
                UpdateDocLayout();
            }
        }

        public SizeModes SizeMode
        {
            get => _sizeMode;
            set
            {
                _sizeMode = value;
                UpdateDocLayout();
            }
        }

        /// <summary>
        /// Nothing in this stub reads this value, so no mode adds panning or mouse text selection.
        /// In the Pdfium.Net viewer, PanTool and SelectTextTool change what dragging the mouse
        /// does.
        /// </summary>
        public MouseModes MouseMode { get; set; }

        public int TilesCount { get; set; } = 2;

        /// <summary>The scale of the pages (1 shows a point as 96/72 device-independent pixels); in FitToWidth it follows the width.</summary>
        public float Zoom
        {
            get => _sizeMode == SizeModes.FitToWidth ? FitWidthZoom() : _zoom;
            set
            {
                if (_zoom == value)
                    return;
                _zoom = value;
                UpdateDocLayout();
                ZoomChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int CurrentIndex
        {
            get => _document?.Pages.CurrentIndex ?? -1;
            set
            {
                if (_document == null || value < 0 || value >= _document.Pages.Count || value == _document.Pages.CurrentIndex)
                    return;
                _document.Pages.CurrentIndex = value;
                if (_viewMode != ViewModes.Vertical)
                    UpdateDocLayout();
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public SelectInfo SelectInfo { get; private set; }

        public string SelectedText
        {
            get
            {
                if (_document == null || SelectInfo.StartPage < 0)
                    return "";
                var text = new StringBuilder();
                foreach (var (page, start, count) in SelectedRanges())
                    text.Append(_document.Pages[page].Text.GetText(start, count));
                return text.ToString();
            }
        }

        public void SelectText(int startPage, int startIndex, int endPage, int endIndex)
        {
            SelectInfo = new SelectInfo(startPage, startIndex, endPage, endIndex);
            InvalidateVisual();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The selected text's rectangles on a page, in device pixels of this control.</summary>
        public List<Int32Rect> GetSelectedRects(int pageIndex)
        {
            var rects = new List<Int32Rect>();
            if (_document == null || SelectInfo.StartPage < 0)
                return rects;
            double dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
            foreach (var (page, start, count) in SelectedRanges().Where(r => r.Page == pageIndex))
            {
                foreach (FS_RECTF r in _document.Pages[page].Text.Rects(start, count))
                {
                    Point a = PageToClient(page, new Point(r.left, r.top));
                    Point b = PageToClient(page, new Point(r.right, r.bottom));
                    var client = new Rect(a, b);
                    rects.Add(new Int32Rect((int)(client.X * dpi), (int)(client.Y * dpi), (int)Math.Ceiling(client.Width * dpi), (int)Math.Ceiling(client.Height * dpi)));
                }
            }
            return rects;
        }

        /// <summary>Where the page lies in this control, in device-independent pixels.</summary>
        public Rect CalcActualRect(int index)
        {
            if (index < 0 || index >= _layout.Count)
                return Rect.Empty;
            Rect rect = _layout[index];
            rect.Offset(-_offset.X, -_offset.Y);
            return rect;
        }

        /// <summary>The index of the page under the point, or -1.</summary>
        public int PointInPage(Point point)
        {
            for (int i = 0; i < _layout.Count; i++)
            {
                if (CalcActualRect(i).Contains(point))
                    return i;
            }
            return -1;
        }

        /// <summary>A point of page space (points, y up, unrotated page) in this control.</summary>
        public Point PageToClient(int index, Point point)
        {
            Rect rect = CalcActualRect(index);
            if (rect.IsEmpty)
                return new Point();
            PdfPage.GetFrame(_document.Pages.GetPageDictionary(index), out FS_RECTF box, out int quarterTurns);
            double x = point.X - box.left, y = point.Y - box.bottom, w = box.Width, h = box.Height;
            double dx, dy;
            switch (quarterTurns)
            {
                case 1: dx = y; dy = x; break;
                case 2: dx = w - x; dy = y; break;
                case 3: dx = h - y; dy = w - x; break;
                default: dx = x; dy = h - y; break;
            }
            double scale = rect.Width / (quarterTurns % 2 == 1 ? h : w);
            return new Point(rect.X + dx * scale, rect.Y + dy * scale);
        }

        /// <summary>A point of this control in page space (points, y up, unrotated page).</summary>
        public Point ClientToPage(int index, Point point)
        {
            Rect rect = CalcActualRect(index);
            if (rect.IsEmpty)
                return new Point();
            PdfPage.GetFrame(_document.Pages.GetPageDictionary(index), out FS_RECTF box, out int quarterTurns);
            double w = box.Width, h = box.Height;
            double scale = rect.Width / (quarterTurns % 2 == 1 ? h : w);
            double dx = (point.X - rect.X) / scale, dy = (point.Y - rect.Y) / scale;
            double x, y;
            switch (quarterTurns)
            {
                case 1: x = dy; y = dx; break;
                case 2: x = w - dx; y = dy; break;
                case 3: x = w - dy; y = h - dx; break;
                default: x = dx; y = h - dy; break;
            }
            return new Point(x + box.left, y + box.bottom);
        }

        public void ScrollToPage(int index)
        {
            if (index < 0 || index >= _layout.Count)
                return;
            CurrentIndex = index;
            SetVerticalOffset(_layout[index].Top - PageSpacing);
        }

        /// <summary>Scrolls so that the page point comes to the control's top left corner.</summary>
        public void ScrollToPoint(int index, Point pagePoint)
        {
            Point client = PageToClient(index, pagePoint);
            SetHorizontalOffset(_offset.X + client.X);
            SetVerticalOffset(_offset.Y + client.Y);
        }

        /// <summary>Lays the pages out again for the current zoom, size mode and view mode.</summary>
        public void UpdateDocLayout()
        {
            _layout.Clear();
            double width = 0, height = PageSpacing;
            if (_document != null)
            {
                double zoom = Zoom;
                int count = _document.Pages.Count;
                int columns = _viewMode == ViewModes.TilesLine ? Math.Max(1, TilesCount) : 1;
                double rowHeight = 0, x = PageSpacing;
                for (int i = 0; i < count; i++)
                {
                    if (_viewMode == ViewModes.SinglePage && i != CurrentIndex)
                    {
                        _layout.Add(Rect.Empty);
                        continue;
                    }
                    PdfPage.GetSize(_document.Pages.GetPageDictionary(i), out float w, out float h);
                    var rect = new Rect(x, height, w * zoom * DipsPerPoint, h * zoom * DipsPerPoint);
                    _layout.Add(rect);
                    rowHeight = Math.Max(rowHeight, rect.Height);
                    x = rect.Right + PageSpacing;
                    width = Math.Max(width, x);
                    bool rowEnds = _viewMode != ViewModes.TilesLine || (i + 1) % columns == 0 || i == count - 1;
                    if (rowEnds)
                    {
                        height += rowHeight + PageSpacing;
                        rowHeight = 0;
                        x = PageSpacing;
                    }
                }
            }
            _extent = new Size(width, height);
            CenterColumns();
            ScrollOwner?.InvalidateScrollInfo();
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>Hook for drawing form fields over a rendered page; nothing calls it without a renderer.</summary>
        protected virtual void DrawFillForms(PdfBitmap bitmap, PdfPage page, Rect actualRect)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background ?? Brushes.LightGray, null, new Rect(RenderSize));
            for (int i = 0; i < _layout.Count; i++)
            {
                Rect rect = CalcActualRect(i);
                if (!rect.IsEmpty && rect.IntersectsWith(new Rect(RenderSize)))
                    drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.DarkGray, 1), rect);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            double w = double.IsInfinity(constraint.Width) ? _extent.Width : constraint.Width;
            double h = double.IsInfinity(constraint.Height) ? _extent.Height : constraint.Height;
            return new Size(w, h);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (_viewport != arrangeBounds)
            {
                _viewport = arrangeBounds;
                if (_sizeMode == SizeModes.FitToWidth)
                    UpdateDocLayout();
                else
                    CenterColumns();
                ScrollOwner?.InvalidateScrollInfo();
            }
            return arrangeBounds;
        }

        private IEnumerable<(int Page, int Start, int Count)> SelectedRanges()
        {
            SelectInfo s = SelectInfo;
            for (int page = s.StartPage; page <= s.EndPage && page < _document.Pages.Count; page++)
            {
                if (page < 0)
                    continue;
                int start = page == s.StartPage ? s.StartIndex : 0;
                int end = page == s.EndPage ? s.EndIndex : _document.Pages[page].Text.CountChars;
                if (end > start)
                    yield return (page, start, end - start);
            }
        }

        private float FitWidthZoom()
        {
            if (_document == null || _document.Pages.Count == 0 || _viewport.Width <= 0)
                return _zoom;
            float widest = 0;
            for (int i = 0; i < _document.Pages.Count; i++)
            {
                PdfPage.GetSize(_document.Pages.GetPageDictionary(i), out float w, out _);
                widest = Math.Max(widest, w);
            }
            return widest <= 0 ? _zoom : (float)((_viewport.Width - 2 * PageSpacing) / (widest * DipsPerPoint));
        }

        /// <summary>Centres narrower pages in a wider viewport.</summary>
        private void CenterColumns()
        {
            if (_viewMode == ViewModes.TilesLine)
                return;
            double available = Math.Max(_extent.Width, _viewport.Width);
            for (int i = 0; i < _layout.Count; i++)
            {
                if (_layout[i].IsEmpty)
                    continue;
                Rect rect = _layout[i];
                rect.X = Math.Max(PageSpacing, (available - rect.Width) / 2);
                _layout[i] = rect;
            }
        }

        #region IScrollInfo

        public bool CanVerticallyScroll { get; set; } = true;
        public bool CanHorizontallyScroll { get; set; } = true;
        public double ExtentWidth => _extent.Width;
        public double ExtentHeight => _extent.Height;
        public double ViewportWidth => _viewport.Width;
        public double ViewportHeight => _viewport.Height;
        public double HorizontalOffset => _offset.X;
        public double VerticalOffset => _offset.Y;
        public ScrollViewer ScrollOwner { get; set; }

        public void LineUp() => SetVerticalOffset(_offset.Y - 16);
        public void LineDown() => SetVerticalOffset(_offset.Y + 16);
        public void LineLeft() => SetHorizontalOffset(_offset.X - 16);
        public void LineRight() => SetHorizontalOffset(_offset.X + 16);
        public void PageUp() => SetVerticalOffset(_offset.Y - _viewport.Height);
        public void PageDown() => SetVerticalOffset(_offset.Y + _viewport.Height);
        public void PageLeft() => SetHorizontalOffset(_offset.X - _viewport.Width);
        public void PageRight() => SetHorizontalOffset(_offset.X + _viewport.Width);
        public void MouseWheelUp() => SetVerticalOffset(_offset.Y - 48);
        public void MouseWheelDown() => SetVerticalOffset(_offset.Y + 48);
        public void MouseWheelLeft() => SetHorizontalOffset(_offset.X - 48);
        public void MouseWheelRight() => SetHorizontalOffset(_offset.X + 48);

        public void SetHorizontalOffset(double offset)
        {
            _offset.X = Math.Max(0, Math.Min(offset, Math.Max(0, _extent.Width - _viewport.Width)));
            ScrollOwner?.InvalidateScrollInfo();
            InvalidateVisual();
        }

        public void SetVerticalOffset(double offset)
        {
            _offset.Y = Math.Max(0, Math.Min(offset, Math.Max(0, _extent.Height - _viewport.Height)));
            ScrollOwner?.InvalidateScrollInfo();
            InvalidateVisual();
            UpdateCurrentIndexFromOffset();
        }

        public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;

        private void UpdateCurrentIndexFromOffset()
        {
            if (_viewMode != ViewModes.Vertical)
                return;
            double middle = _offset.Y + _viewport.Height / 2;
            for (int i = 0; i < _layout.Count; i++)
            {
                if (_layout[i].Top <= middle && _layout[i].Bottom + PageSpacing >= middle)
                {
                    CurrentIndex = i;
                    break;
                }
            }
        }

        #endregion
    }
}
