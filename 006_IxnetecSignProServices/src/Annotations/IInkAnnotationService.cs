/*
 * Declares ink annotation operations on a PDFium document: creating one on a page from pen points
 * with a title, ink width and colour, deleting one by index, and loading all as models.
 */
using System.Collections.Generic;
using System.Drawing;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Ixnetec.SignPro.Models;

namespace Ixnetec.SignPro.Services.Annotations
{
    public interface IInkAnnotationService
    {
        InkAnnotationModel Create(PdfDocument document, int page, string title, float inkWidth,
            Color inkColour, List<PenPointModel> penPoints);

        void DeleteInkAnnotationByIndex(PdfDocument document, InkAnnotationModel model, int annotIndex);

        IEnumerable<InkAnnotationModel> LoadAnnotations(PdfDocument document);

    }
}
