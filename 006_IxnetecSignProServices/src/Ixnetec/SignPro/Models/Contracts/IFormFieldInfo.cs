namespace Ixnetec.SignPro.Models.Contracts
{
    /// <summary>A form field shown over a page.</summary>
    public interface IFormFieldInfo : IPdfRenderableItemInfo
    {
    }
}
