using Patagames.Pdf.Net;
using System;

namespace Ixnetec.SignPro.Services.Search
{
    /// <summary>
    /// Searches for text in a given <see cref="PdfDocument"/>, and raises events on success or failure.
    /// </summary>
    public interface IPdfSearchService<in T>
    {
        /// <summary>
        /// Fires when searching reaches a point where there are no more results.
        /// </summary>
        event EventHandler NothingFound;

        /// <summary>
        /// Fires when a given keyword or phrase has been found withing a document. Check the event's argument to determine the page and coordinates of the found text (to be used)
        /// </summary>
        event EventHandler<PdfSearchService.SearchResult> TextFound;

        /// <summary>
        /// Fires when a search reaches the end of the document.
        /// </summary>
        event EventHandler DocumentEndReached;

        /// <summary>
        /// Search for <paramref name="searchPhrase"/> up or down.
        /// </summary>
        /// <param name="searchPhrase">The string keyword or phrase to search for within the current document.</param>
        /// <param name="shouldSearchUp">True for searching left, false for searching right.</param>
        void FindNext(string searchPhrase, bool shouldSearchUp, bool matchCase = false, bool matchWholeWord = false);

        /// <param name="doc">The PDF handling object the service has to interact with.</param>
        void Initialize(T doc);
    }
}
