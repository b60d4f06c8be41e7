/*
 * ListViewItem that carries a rendered page bitmap, a page number and a render size as dependency
 * properties, together with a public scale constant of 1.5. Its default style is looked up by this
 * type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Ixnetec.SignPro.Controls.PdfNavigation
{
	public class PdfNavigationPageListViewItem : ListViewItem
	{
		public const double ThumbnailScaleModifier = 1.5;
		/// <summary>
		/// The defaults are an empty 0×0 render size, no bitmap and page number 0 until values are
		/// set.
		/// </summary>
		public static readonly DependencyProperty RenderItemSizeProperty = DependencyProperty.Register("RenderItemSize", typeof(Size), typeof(PdfNavigationPageListViewItem), new PropertyMetadata(new Size()));
		public static readonly DependencyProperty PageRenderProperty = DependencyProperty.Register("PageRender", typeof(WriteableBitmap), typeof(PdfNavigationPageListViewItem), new PropertyMetadata(null));
		public static readonly DependencyProperty PageNumberProperty = DependencyProperty.Register("PageNumber", typeof(int), typeof(PdfNavigationPageListViewItem), new PropertyMetadata(0));
		public Size RenderItemSize { get => (Size)GetValue(RenderItemSizeProperty); set => SetValue(RenderItemSizeProperty, value); }
		public WriteableBitmap PageRender { get => (WriteableBitmap)GetValue(PageRenderProperty); set => SetValue(PageRenderProperty, value); }
		public int PageNumber { get => (int)GetValue(PageNumberProperty); set => SetValue(PageNumberProperty, value); }
		public PdfNavigationPageListViewItem() => DefaultStyleKey = typeof(PdfNavigationPageListViewItem);
	}
}
