namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    /// <summary>
    /// The validity icon a signed field shows.
    /// </summary>
    public enum IconType
    {
        Valid,
        Warning,
        Corrupt
    }
}
