/*
 * Converts a Pdfium rectangle to a WPF Rect spanning its left-top and right-bottom corners.
 */
using System.Windows;
using Patagames.Pdf;

namespace Ixnetec.SignPro.Models.Extensions
{
    public static class PdfiumRectExtension
    {
		public static Rect ToRect(this FS_RECTF self)
		{
			return new Rect(new Point(self.left,self.top), new Point(self.right,self.bottom));
		}
	}
}
