using Patagames.Pdf.Net;
using System.Collections.Generic;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Services.Annotations
{
    /// <summary>
    /// Adds operations to function on the text markup elements of the given document.
    /// </summary>
    public interface ITextMarkupAnnotationService<T> where T : ITextMarkupAnnotationInfo
    {
        /// <summary>
        /// Loads the text markup annotation properties.
        /// </summary>
        /// <param name="pdfDocument">A service which contains a reference to the PDF being handled.</param>
        /// <returns> Returns a list of <see cref="T"/> returned by a pdf-like service.</returns>
        IEnumerable<T> LoadMarkups(PdfDocument pdfDocument);

        /// <summary>
        /// Adds a text markup annotation to the given annotations list.
        /// </summary>
        /// <param name="textMarkup">The text markup element to add to the page.</param>
        /// <param name="pdfDocument">A service which contains a reference to the PDF being handled.</param>
        void AddMarkup(T textMarkup, PdfDocument pdfDocument);

        /// <summary>
        /// Removes the given text markup annotation from the given annotations list.
        /// </summary>
        /// <param name="textMarkup">The text markup element to remove from the page.</param>
        /// <param name="pdfDocument">A service which contains a reference to the PDF being handled.</param>
        /// <param name="index">The index within the specific markup type</param>
        void RemoveMarkup(T textMarkup, PdfDocument pdfDocument, int index);
    }
}
