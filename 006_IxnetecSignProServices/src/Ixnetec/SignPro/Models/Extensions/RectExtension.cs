using System.Windows;
using Patagames.Pdf;

namespace Ixnetec.SignPro.Models.Extensions
{
    public static class RectExtension
    {
        /// <summary>
        /// Convert to a Pdfium FS_RECTF
        /// </summary>
        /// <returns>A Pdfium FS_RECTF instance. </returns>
		public static FS_RECTF ToPdfiumRect(this Rect self)
		{
			// FS_RECTF takes left, bottom, right, top in that order, unlike Rect's left, top,
			// width and height.
			return new FS_RECTF((float) self.Left, (float) self.Bottom, (float) self.Right, (float) self.Top);
		}
	}
}
