/*
 * Event data naming the ink annotation to erase, held in a settable property.
 */
using System;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class EraseInkEventArgs : EventArgs
    {
        public IInkAnnotationInfo Annotation { get; set; }
    }
}
