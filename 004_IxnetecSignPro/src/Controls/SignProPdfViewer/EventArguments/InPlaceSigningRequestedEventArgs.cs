/*
 * Immutable event data for an in-place signing request: the page, the chosen rectangle and the
 * page rotation, all fixed at construction.
 */
using System;
using Patagames.Pdf.Enums;
using System.Windows;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class InPlaceSigningRequestedEventArgs : EventArgs
    {
        public int Page { get; }
        public Rect Rect { get; }
        public PageRotate PageRotation { get; }

        public InPlaceSigningRequestedEventArgs(int page, Rect rect, PageRotate pageRotation)
        {
            Page = page;
            Rect = rect;
            PageRotation = pageRotation;
        }
    }
}
