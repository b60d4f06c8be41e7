/*
 * Holds one ink annotation: its page, bounds, ink width and colour, and the pen points it was
 * drawn with.
 */
using System.Collections.Generic;
using System.Drawing;
using Ixnetec.SignPro.Models.Contracts;

namespace Ixnetec.SignPro.Models
{
    /// <summary>An ink annotation: its page, bounds, ink and pen points.</summary>
    public class InkAnnotationModel : IInkAnnotationInfo
    {
        public int PageIndex { get; set; }

        public System.Windows.Rect Rect { get; set; }

        public float InkWidth { get; set; }

        public Color InkColour { get; set; }

        public List<PenPointModel> PenData { get; set; }

        /// <summary>
        /// Interface readers get this same list, typed as a sequence they can only enumerate.
        /// </summary>
        IEnumerable<PenPointModel> IInkAnnotationInfo.PenData => PenData;
    }
}
