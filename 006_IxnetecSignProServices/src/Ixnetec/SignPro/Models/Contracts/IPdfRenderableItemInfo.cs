using System.Windows;

namespace Ixnetec.SignPro.Models.Contracts
{
    /// <summary>Something drawn over a page: its 0-based page index and its rectangle in PDF space.</summary>
    public interface IPdfRenderableItemInfo
    {
        int PageIndex { get; }

        Rect Rect { get; }
    }
}
