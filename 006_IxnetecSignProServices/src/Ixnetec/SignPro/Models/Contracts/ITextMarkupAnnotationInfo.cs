using System.Collections.Generic;
using Ixnetec.SignPro.Models.Primitives;

namespace Ixnetec.SignPro.Models.Contracts
{
    /// <summary>A text-markup annotation: the quadrilaterals of the text it marks.</summary>
    public interface ITextMarkupAnnotationInfo : IPdfRenderableItemInfo
    {
        List<Quadrilateral> Quadrilaterals { get; }
    }
}
