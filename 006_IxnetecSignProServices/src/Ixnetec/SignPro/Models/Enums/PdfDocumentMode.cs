namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>How a document is opened: to sign and fill it, to author its fields, or to sign continuously.</summary>
    public enum PdfDocumentMode
    {
        SignAndFill,
        Authoring,
        ContinuouseSigning
    }
}
