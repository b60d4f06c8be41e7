/*
 * Extends the PDF viewer with two hooks: a Render event raised after the base control has drawn,
 * and a cancellable BeforeFillFormDraw event raised before each call to the base fill-form
 * drawing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.Wpf;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public class OnBeforeFillFormDrawEventArgs : CancelEventArgs
    {
        public PdfBitmap Bitmap { get; set; }
        public PdfPage Page { get; set; }
        public Rect ActualRect { get; set; }
    }

    public class PdfViewerExtended : PdfViewer
    {
        /// <summary>
        /// Declared with new, so it hides any base member of that name; handlers get the
        /// DrawingContext after base rendering and can draw on top of it.
        /// </summary>
        public new event EventHandler<DrawingContext> Render;

        public event EventHandler<OnBeforeFillFormDrawEventArgs> BeforeFillFormDraw;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Render?.Invoke(this, drawingContext);
        }

        protected override void DrawFillForms(PdfBitmap bitmap, PdfPage page, Rect actualRect)
        {
            OnBeforeFillFormDrawEventArgs e = new OnBeforeFillFormDrawEventArgs()
            {
                Bitmap = bitmap,
                Page = page,
                ActualRect = actualRect
            };
            
            BeforeFillFormDraw?.Invoke(this, e);

            // If any handler sets Cancel, the base fill-form drawing is skipped for this page.
            if (e.Cancel == false)
            {
                base.DrawFillForms(bitmap, page, actualRect);
            }
        }
    }
}
