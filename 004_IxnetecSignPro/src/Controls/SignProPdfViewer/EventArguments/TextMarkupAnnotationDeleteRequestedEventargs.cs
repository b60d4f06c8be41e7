/*
 * Immutable event data naming the text markup annotation whose deletion was requested; the
 * constructor sets it and it stays read-only.
 */
using System;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class TextMarkupAnnotationDeleteRequestedEventArgs : EventArgs
    {
        public TextMarkupAnnotationDeleteRequestedEventArgs(ITextMarkupAnnotationInfo annotation)
        {
            Annotation = annotation;
        }

        public ITextMarkupAnnotationInfo Annotation { get; }
    }
}
