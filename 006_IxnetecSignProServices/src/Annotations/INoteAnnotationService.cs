/*
 * Declares note annotation operations over a document type T, which is contravariant because T is
 * only taken as input: creating an empty note at a page point, updating or deleting one by index,
 * and loading all.
 */
using System.Collections.Generic;
using Patagames.Pdf.Net;
using System.Windows;

using Ixnetec.SignPro.Models;

namespace Ixnetec.SignPro.Services.Annotations
{
    public interface INoteAnnotationService<in T>
    {
        NoteAnnotationModel CreateEmpty(int page, Point point, T pdfDocument);

        void UpdateNoteAnnotationByIndex(NoteAnnotationModel model, int annotationIndex, T document);

        void DeleteNoteAnnotationByIndex(NoteAnnotationModel model, int annotationIndex, T document);

        IEnumerable<NoteAnnotationModel> LoadAnnotations(T pdfDocument);
    }
}
