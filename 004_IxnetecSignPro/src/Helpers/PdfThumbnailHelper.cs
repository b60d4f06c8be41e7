using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Controls.PdfNavigation;

namespace Ixnetec.SignPro.Helpers
{
    public static class PdfThumbnailHelper
    {
        /// <summary>
        /// Width in pixels of a library item's thumbnail.
        /// </summary>
        private const int LibraryThumbnailWidth = 150;

        /// <summary>
        /// Writes the first page as the library's PNG thumbnail of the document at documentPath
        /// and returns the thumbnail's path: one file a document path, written over each time.
        /// </summary>
        public static string SaveThumbnail(PdfDocument document, string documentPath)
        {
            string name;
            using (var md5 = MD5.Create())
            {
                name = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(documentPath.ToLowerInvariant()))).Replace("-", "");
            }

            string thumbnailPath = Path.Combine(Directory.CreateDirectory(Constants.ThumbnailsFolder).FullName, name + ".png");
            PdfPage page = document.Pages[0];
            int width = LibraryThumbnailWidth;
            int height = Math.Max(1, (int)Math.Round(width * page.Height / page.Width));
            using (var bitmap = new PdfBitmap(width, height, true, false))
            {
                bitmap.FillRect(0, 0, width, height, FS_COLOR.White);
                page.Render(bitmap, 0, 0, width, height, PageRotate.Normal, RenderFlags.FPDF_ANNOT);
                using (var image = new System.Drawing.Bitmap(width, height, bitmap.Stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, bitmap.Buffer))
                {
                    image.Save(thumbnailPath, System.Drawing.Imaging.ImageFormat.Png);
                }
            }

            return thumbnailPath;
        }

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
