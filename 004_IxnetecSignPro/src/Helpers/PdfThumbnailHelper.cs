using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Ixnetec.SignPro.Controls.PdfNavigation;

namespace Ixnetec.SignPro.Helpers
{
    public static class PdfThumbnailHelper
    {
        /// <summary>
        /// Renders the page with its annotations on white, at ThumbnailScaleModifier times the
        /// given size so the thumbnail stays sharp when shown at that size.
        /// </summary>
        public static WriteableBitmap RenderThumbnailForPage(PdfPage page, int width, int height)
        {
            int renderWidth = (int)Math.Round(width * PdfNavigationPageListViewItem.ThumbnailScaleModifier);
            int renderHeight = (int)Math.Round(height * PdfNavigationPageListViewItem.ThumbnailScaleModifier);
            var render = new WriteableBitmap(renderWidth, renderHeight, 96, 96, PixelFormats.Bgra32, null);

            using (var bitmap = new PdfBitmap(renderWidth, renderHeight, true, false))
            {
                bitmap.FillRect(0, 0, renderWidth, renderHeight, FS_COLOR.White);
                page.Render(bitmap, 0, 0, renderWidth, renderHeight, PageRotate.Normal, RenderFlags.FPDF_ANNOT);
                render.WritePixels(new Int32Rect(0, 0, bitmap.Width, bitmap.Height), bitmap.Buffer,
                    bitmap.Stride * bitmap.Height, bitmap.Stride, 0, 0);
            }

            return render;
        }
    }
}
