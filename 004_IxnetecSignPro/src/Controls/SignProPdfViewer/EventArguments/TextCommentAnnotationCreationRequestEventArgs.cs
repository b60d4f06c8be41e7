/*
 * Immutable event data for a request to create a text comment, holding the target page and the
 * point on it, both set by the constructor.
 */
using System;
using System.Windows;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class TextCommentAnnotationCreationRequestEventArgs : EventArgs
    {
        public TextCommentAnnotationCreationRequestEventArgs(int page, Point point)
        {
            Point = point;
            Page = page;
        }

        public Point Point { get; }
        public int Page { get; }
    }
}
