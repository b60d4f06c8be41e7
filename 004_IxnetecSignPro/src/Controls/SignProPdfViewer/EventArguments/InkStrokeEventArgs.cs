/*
 * Mutable event data for one ink stroke: its points, color, page and width. The color is the
 * System.Drawing type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Ixnetec.SignPro.Models;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer.EventArguments
{
    public class InkStrokeEventArgs : EventArgs
    {
        public List<PenPointModel> Points { get; set; }
        public Color Color { get; set; }
        public int Page { get; set; }
        public float Width { get; set; }
    }
}
