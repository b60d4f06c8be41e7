using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;

using System.Collections.Generic;

namespace Ixnetec.SignPro.Services.Rotation
{
    /// <summary>
    /// A page rotation service making use of the PdfiumPage.
    /// </summary>
    public class PdfiumPageRotationService : IPageRotationService<PdfDocument>
    {
        /// <summary>
        /// Rotate the page clockwise
        /// </summary>
        /// <param name="document">The PdfDocument with the page</param>
        /// <param name="pageIndex">The page to rotate</param>
        /// <param name="rotation">The new page Rotation</param>
        public void RotatePageClockwise(PdfDocument document, int pageIndex, Rotate rotation)
        {
            // Out-of-range indices are ignored rather than thrown, so a stale page index after
            // deletion just does nothing.
            if(pageIndex >= 0 && pageIndex < document.Pages.Count)
                RotatePage(document.Pages[pageIndex], rotation);
        }

        /// <summary>
        /// Rotate the defined pages clockwise
        /// </summary>
        /// <param name="document">The PdfDocument with the pages</param>
        /// <param name="pageIndices">The pages to rotate</param>
        /// <param name="rotation">The new page Rotation</param>
        public void RotatePageRangeClockwise(PdfDocument document, List<int> pageIndices, Rotate rotation)
        {
            PdfPageCollection pages = document.Pages;
            foreach(int index in pageIndices)
            {
                // Invalid indices in the list are skipped one by one, so the rest still rotate; a
                // duplicate index rotates that page twice.
                if(index >= 0 && index < pages.Count)
                    RotatePage(pages[index], rotation);
            }
        }

        /// <summary>
        /// Rotate all pages clockwise
        /// </summary>
        /// <param name="document">The PdfDocument with the pages to rotate</param>
        /// <param name="rotation">The new page Rotation</param>
        public void RotateAllPagesClockwise(PdfDocument document, Rotate rotation)
        {
            foreach(PdfPage page in document.Pages)
                RotatePage(page, rotation);
        }

        /// <summary>
        /// Adds the requested turn to the page's current rotation and wraps it modulo 360. Example:
        /// a page at 270 turned by 180 ends at 90. Any Rotate value other than 90 or 180 is treated
        /// as 270.
        /// </summary>
        private void RotatePage(PdfPage page, Rotate rotation)
        {
            // A zero turn leaves the page untouched and does not mark it modified.
            if(rotation != Rotate.Rotate0)
            {
                // Stays Normal if the page reports a rotation that none of the cases cover.
                PageRotate newRotation = PageRotate.Normal;
                switch(page.Rotation)
                {
                    case PageRotate.Normal: // 0
                        newRotation = rotation == Rotate.Rotate180 ? PageRotate.Rotate180 : rotation == Rotate.Rotate90 ? PageRotate.Rotate90 : PageRotate.Rotate270;
                        break;
                    case PageRotate.Rotate270: // 3
                        newRotation = rotation == Rotate.Rotate180 ? PageRotate.Rotate90 : rotation == Rotate.Rotate90 ? PageRotate.Normal : PageRotate.Rotate180;
                        break;
                    case PageRotate.Rotate180: // 2
                        newRotation = rotation == Rotate.Rotate180 ? PageRotate.Normal : rotation == Rotate.Rotate90 ? PageRotate.Rotate270 : PageRotate.Rotate90;
                        break;
                    case PageRotate.Rotate90: // 1
                        newRotation = rotation == Rotate.Rotate180 ? PageRotate.Rotate270 : rotation == Rotate.Rotate90 ? PageRotate.Rotate180 : PageRotate.Normal;
                        break;
                }

                page.Rotation = newRotation;
                // Marks the page dictionary as modified, presumably so the new rotation is written
                // when the document is saved.
                Pdfium.FPDFOBJ_SetIsModified(page.Dictionary.Handle, true);
            }
        }
    }
}
