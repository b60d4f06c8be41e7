/*
 * Works out which pages the overlay render loops visit and the viewport they test against. The
 * page range depends on the viewer's view mode, and PdfViewerClientRect is the visible area placed
 * at the client origin.
 */
using System.Windows;
using Patagames.Pdf;
using Patagames.Pdf.Net.Controls.Wpf;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public partial class SignProPdfControl
    {
        private int RenderPageStartIndex
        {
            get
            {
                if (_pdfViewer.Document == null)
                {
                    return 0;
                }

                switch (_pdfViewer.ViewMode)
                {
                    case ViewModes.SinglePage:
                        return _pdfViewer.Document.Pages.CurrentIndex;
                    case ViewModes.TilesLine:
                        // In TilesLine mode, the range starts at the first tile of the current
                        // row. With TilesCount 3 and current page 7, 7 % 3 = 1, so the range
                        // starts at 6.
                        return _pdfViewer.Document.Pages.CurrentIndex % _pdfViewer.TilesCount == 0
                            ? _pdfViewer.Document.Pages.CurrentIndex
                            : _pdfViewer.Document.Pages.CurrentIndex -
                              _pdfViewer.Document.Pages.CurrentIndex % _pdfViewer.TilesCount;
                    default:
                        return 0;
                }
            }
        }

        private int RenderPageEndIndex
        {
            get
            {
                // Returns -1 without a document, so a loop from 0 up to this bound runs no
                // iterations. The render loops use this bound exclusively; in the default view
                // modes it is the page count.
                if (_pdfViewer?.Document == null)
                {
                    return -1;
                }

                switch (_pdfViewer.ViewMode)
                {
                    case ViewModes.SinglePage:
                        return _pdfViewer.Document.Pages.CurrentIndex;
                    case ViewModes.TilesLine:
                        return RenderPageStartIndex + _pdfViewer.TilesCount - 1;
                    default:
                        return _pdfViewer.Document.Pages.Count;
                }
            }
        }

        private Rect PdfViewerClientRect => _pdfViewer == null
            ? Rect.Empty
            : new Rect(0, 0, _pdfViewer.ViewportWidth, _pdfViewer.ViewportHeight);
    }
}
