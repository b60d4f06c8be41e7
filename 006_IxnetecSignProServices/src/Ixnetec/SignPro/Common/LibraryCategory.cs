namespace Ixnetec.SignPro.Common
{
    /// <summary>The library's sections: recent documents, templates and signed documents.</summary>
    public enum LibraryCategory
    {
        Recent,
        Templates,
        SignedDocuments
    }
}
