namespace Ixnetec.SignPro.Models.Contracts
{
    /// <summary>A note (text comment) annotation shown over a page.</summary>
    public interface ITextAnnotationInfo : IPdfRenderableItemInfo
    {
    }
}
