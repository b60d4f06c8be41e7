/*
 * Immutable event data wrapping one text comment annotation; the constructor sets it and the
 * property exposes it read-only to handlers.
 */
using System;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class TextCommentAnnotationEventArgs : EventArgs
    {
        public TextCommentAnnotationEventArgs(ITextAnnotationInfo textCommentAnnotation)
        {
            TextCommentAnnotation = textCommentAnnotation;
        }

        public ITextAnnotationInfo TextCommentAnnotation { get; }
    }
}
