/*
 * Shows a PDF document's pages as thumbnails. The items are the 1-based page numbers, and each
 * generated container gets a bitmap of its page sized to fit ItemWidth by ItemHeight. Setting
 * Document rebuilds the items and subscribes to the document's PageLoaded event, whose handler
 * refreshes the realized container for that page. A container keeps its bitmap while the size
 * still matches and only redraws the pixels; otherwise a new thumbnail is rendered. Mouse presses
 * on any container are reported through ItemClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ixnetec.SignPro.Services.Annotations;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Ixnetec.SignPro.Helpers;
using Rect = System.Windows.Rect;

namespace Ixnetec.SignPro.Controls.PdfNavigation
{
    public class PdfNavigationListView : ListView
    {
        private int updateCount;
        
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(PdfDocument), typeof(PdfNavigationListView), new PropertyMetadata(null, OnDocumentPropertyChanged));

        /// <summary>
        /// Created once in the constructor, so the same delegate is attached to every container.
        /// </summary>
        private readonly MouseButtonEventHandler _onMouseLeftButtonDownHandler;

        public event EventHandler ItemClicked;

        private static void OnDocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PdfNavigationListView)d;

            if (e.OldValue is PdfDocument oldDocument)
            {
                // Detaching from the old document first stops its page loads from touching this
                // list.
                oldDocument.Pages.PageLoaded -= control.OnDocumentPageLoaded;
            }

            if (e.NewValue is PdfDocument newDocument)
            {
                newDocument.Pages.PageLoaded += control.OnDocumentPageLoaded;
                control.OnDocumentChanged();
            }
        }

        private void OnDocumentPageLoaded(object sender, Patagames.Pdf.Net.EventArguments.PdfPageEventArgs e)
        {
            // ContainerFromIndex returns null for pages whose containers are not generated, such
            // as rows scrolled out of a virtualized list. Those pages are rendered later, when
            // PrepareContainerForItemOverride runs for them.
            var item = ItemContainerGenerator.ContainerFromIndex(e.Page.PageIndex) as PdfNavigationPageListViewItem;
            if (item != null)
                UpdateViewItem(item, e.Page);
        }

        private void OnDocumentChanged()
        {
            // Items are page numbers 1..N rather than page objects: a 3-page document gives [1, 2,
            // 3], and an empty document gives an empty list.
            int[] itemSource = new int[Document.Pages.Count];
            for (int i = 0, l = itemSource.Length; i < l; i++)
            {
                itemSource[i] = i + 1;
            }

            // A new array makes the list regenerate its containers, so every thumbnail goes
            // through PrepareContainerForItemOverride again.
            ItemsSource = itemSource;
        }

        public PdfDocument Document
        {
            get { return (PdfDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        public static readonly DependencyProperty AreFormsVisibleProperty =
            DependencyProperty.Register("AreFormsVisible", typeof(bool), typeof(PdfNavigationListView),
                new PropertyMetadata(true, AreFormsVisiblePropertyChanged));

        private static void AreFormsVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PdfNavigationListView)d;
            // Toggling the flag rebuilds all items; with no document there is nothing to rebuild.
            if (control.Document != null)
                control.OnDocumentChanged();
        }
        
        public bool AreFormsVisible
        {
            get { return (bool)GetValue(AreFormsVisibleProperty); }
            set { SetValue(AreFormsVisibleProperty, value); }
        }

        /// <summary>
        /// Box size for portrait pages; UpdateViewItem swaps the two values for other pages. Both
        /// default to 0, which gives a fitted size of 0 by 0.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(int), typeof(PdfNavigationListView),
                new PropertyMetadata(default(int)));

        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(int), typeof(PdfNavigationListView),
                new PropertyMetadata(default(int)));

        public int ItemWidth
        {
            get { return (int)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        public int ItemHeight
        {
            get { return (int)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        public PdfNavigationListView()
        {
            _onMouseLeftButtonDownHandler = OnItemMouseLeftButtonDown;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            var item = new PdfNavigationPageListViewItem();
            // handledEventsToo is true, so the press is reported even when the item marks
            // MouseLeftButtonDown as handled while selecting.
            item.AddHandler(MouseLeftButtonDownEvent, _onMouseLeftButtonDownHandler, true);
            return item;
        }

        private void OnItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ItemClicked?.Invoke(sender, EventArgs.Empty);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (Document == null)
            {
                // Without a document the container is left unprepared.
                return;
            }

            var viewItem = (PdfNavigationPageListViewItem)element ?? throw new ArgumentException();
            // Items are 1-based page numbers, so item 1 maps to Pages[0].
            UpdateViewItem(viewItem,
                Document.Pages[(int)(item ?? throw new ArgumentNullException()) - 1]);
        }

        private void UpdateViewItem(PdfNavigationPageListViewItem item, PdfPage page)
        {
            // A page narrower than it is tall uses ItemWidth by ItemHeight; any other page, square
            // ones included, gets the box turned to ItemHeight by ItemWidth.
            int itemWidth = page.Width < page.Height ? ItemWidth : ItemHeight;
            int itemHeight = page.Width < page.Height ? ItemHeight : ItemWidth;

            float scaleX = itemWidth / (float)page.Width;
            float scaleY = itemHeight / (float)page.Height;

            // The smaller scale fits the whole page inside the box. Example: a 100 by 140 box and
            // a 600 by 800 page give scaleX 0.1667 and scaleY 0.175, so the fit is 100 by 133. An
            // 800 by 600 page gets a 140 by 100 box and fits to 133 by 100.
            float scaleMin = Math.Min(scaleX, scaleY);

            int fitWidth = (int)Math.Round(page.Width * scaleMin);
            int fitHeight = (int)Math.Round(page.Height * scaleMin);

            // A container with no bitmap, or one whose size no longer matches, gets a new
            // thumbnail; otherwise the existing bitmap is reused and only its pixels are redrawn.
            if (item.PageRender == null || CheckIfSizeChanged(item, fitWidth, fitHeight))
            {
                item.PageRender = PdfThumbnailHelper.RenderThumbnailForPage(page, fitWidth, fitHeight);
            }
            else
            {
                UpdateThumbnailForPage(item.PageRender, page);
            }

            item.PageNumber = page.PageIndex + 1;
            // RenderItemSize is the whole box, not the fitted size, so items of the same
            // orientation report the same size.
            item.RenderItemSize = new Size(itemWidth, itemHeight);
        }

        private bool CheckIfSizeChanged(PdfNavigationPageListViewItem item, int fitWidth, int fitHeight)
        {
            // The existing bitmap is compared against 1.5 times the fitted size. Example: a fit of
            // 100 by 133 gives 150 by 200 (199.5 rounds to 200). A 151 by 199 bitmap counts as
            // unchanged, because a difference of one pixel is tolerated; a width of 152 counts as
            // changed.
            int maxWidth = (int)Math.Round(fitWidth * 1.5);
            int maxHeight = (int)Math.Round(fitHeight * 1.5);

            var widthMoreThatOnePixel = Math.Abs(item.PageRender.PixelWidth - maxWidth) > 1;
            var heightMoreThatOnePixel = Math.Abs(item.PageRender.PixelHeight - maxHeight) > 1;

            return widthMoreThatOnePixel || heightMoreThatOnePixel;
        }

        private void UpdateThumbnailForPage(WriteableBitmap render, PdfPage page)
        {
            // Rendering at the existing bitmap's own pixel size lets WritePixels copy the buffer
            // over it without any resizing.
            int width = render.PixelWidth;
            int height = render.PixelHeight;

            using (var bitmap = new PdfBitmap(width, height, true, false))
            {
                // On every redraw, an ink annotation service is created and loaded from this
                // list's Document before the page is rendered.
                IInkAnnotationService inkAnnotationService = new PdfiumInkAnnotationService();
                inkAnnotationService.LoadAnnotations(Document);

                // The page is drawn over a white background, unrotated, with annotations included
                // through FPDF_ANNOT.
                bitmap.FillRect(0, 0, width, height, FS_COLOR.White);
                page.Render(bitmap, 0, 0, width, height, PageRotate.Normal, RenderFlags.FPDF_ANNOT);

                // Copies the whole buffer using the bitmap's stride; the buffer length passed is
                // stride times height.
                render.WritePixels(new Int32Rect(0, 0, bitmap.Width, bitmap.Height), bitmap.Buffer,
                    bitmap.Stride * bitmap.Height, bitmap.Stride, 0, 0);
            }
        }
    }
}
