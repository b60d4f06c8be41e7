/*
 * Immutable event data for a request to create a form field: the page, the rectangle on it and the
 * page's rotation, all fixed by the constructor.
 */
using System;
using Patagames.Pdf.Enums;
using System.Windows;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class FormFieldCreationRequestedBaseEventArgs : EventArgs
    {
        public int Page { get; }
        public Rect Rect { get; }
        public PageRotate PageRotation { get; }

        public FormFieldCreationRequestedBaseEventArgs(int page, Rect rect, PageRotate pageRotation)
        {
            Page = page;
            Rect = rect;
            PageRotation = pageRotation;
        }
    }
}
