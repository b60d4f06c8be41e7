/*
 * Describes one text-markup annotation: its kind, its page, its bounds, and the quadrilaterals
 * covering the marked text.
 */
using System.Collections.Generic;
using System.Windows;
using Ixnetec.SignPro.Models.Contracts;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Primitives;

namespace Ixnetec.SignPro.Models
{
    /// <summary>A highlight, underline, squiggly or strike-out over text.</summary>
    public class TextMarkupAnnotationInfo : ITextMarkupAnnotationInfo
    {
        public AnnotationType Type { get; set; }

        public int PageIndex { get; set; }

        public Rect Rect { get; set; }

        /// <summary>
        /// Readers of ITextMarkupAnnotationInfo get this list itself, and it stays null until it is
        /// set.
        /// </summary>
        public List<Quadrilateral> Quadrilaterals { get; set; }
    }
}
