/*
 * Immutable event data holding a sequence of text markup annotations to add. The sequence is
 * stored as given, so a lazy query runs each time a handler enumerates it.
 */
using System;
using System.Collections.Generic;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class TextMarkupAnnotationsAddRequestedEventArgs : EventArgs
    {
        public TextMarkupAnnotationsAddRequestedEventArgs(IEnumerable<ITextMarkupAnnotationInfo> annotations)
        {
            Annotations = annotations;
        }

        public IEnumerable<ITextMarkupAnnotationInfo> Annotations { get; }
    }
}
