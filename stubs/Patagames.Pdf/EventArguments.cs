// Stands in for the Pdfium.Net SDK's surface: the event arguments of page and form events.
using System;

namespace Patagames.Pdf.Net.EventArguments
{
    public class PdfPageEventArgs : EventArgs
    {
        public PdfPageEventArgs(PdfPage page)
        {
            Page = page;
        }

        public PdfPage Page { get; }
    }

    /// <summary>An area of a page (in page space) that has to be drawn again.</summary>
    public class InvalidatePageEventArgs : EventArgs
    {
        public InvalidatePageEventArgs(PdfPage page, FS_RECTF rect)
        {
            Page = page;
            Rect = rect;
        }

        public PdfPage Page { get; }

        public FS_RECTF Rect { get; }
    }

    public class FocusChangedEventArgs : EventArgs
    {
        public FocusChangedEventArgs(bool isFocused)
        {
            IsFocused = isFocused;
        }

        public bool IsFocused { get; }
    }
}
