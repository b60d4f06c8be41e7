using System.Collections.Generic;

namespace Ixnetec.SignPro.Models.Contracts
{
    /// <summary>An ink annotation: where it is and the pen points it was drawn with.</summary>
    public interface IInkAnnotationInfo
    {
        int PageIndex { get; }

        System.Windows.Rect Rect { get; }

        IEnumerable<PenPointModel> PenData { get; }
    }
}
