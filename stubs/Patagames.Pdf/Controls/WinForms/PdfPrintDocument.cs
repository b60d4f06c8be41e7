// Stands in for the Pdfium.Net SDK's surface: the WinForms print document, a plain stand-in (pages are not rendered).
using System;
using System.Drawing.Printing;

namespace Patagames.Pdf.Net.Controls.WinForms
{
    public enum PrintSizeMode
    {
        Fit,
        ActualSize
    }

    /// <summary>
    /// Prints one sheet for each page of the document in the printer settings' range. The renderer
    /// is not rebuilt, so the sheets stay blank.
    /// </summary>
    public class PdfPrintDocument : PrintDocument
    {
        private readonly PdfDocument _document;
        private int _next;
        private int _last;

        /// <summary>A print document for the pages of document; mode is accepted and has no effect.</summary>
        public PdfPrintDocument(PdfDocument document, int mode)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public PrintSizeMode PrintSizeMode { get; set; }

        public bool AutoCenter { get; set; }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            int count = _document.Pages.Count;
            bool someSheets = PrinterSettings.PrintRange == PrintRange.SomePages;
            bool current = PrinterSettings.PrintRange == PrintRange.CurrentPage;
            _next = current ? _document.Pages.CurrentIndex : someSheets ? Math.Max(0, PrinterSettings.FromPage - 1) : 0;
            _last = current ? _next : someSheets ? Math.Min(count - 1, PrinterSettings.ToPage - 1) : count - 1;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            _next++;
            e.HasMorePages = _next <= _last;
        }
    }
}
