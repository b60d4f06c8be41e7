namespace Ixnetec.SignPro.Enums
{
    /// <summary>
    /// Whether a signature placed by keyword goes above or below the keyword.
    /// </summary>
    public enum OptionsSignaturesKeywordPosition
    {
        Above,
        Below
    }

    /// <summary>
    /// Whether a signature is placed with the mouse or at a keyword.
    /// </summary>
    public enum OptionsSignaturesPositionWith
    {
        Mouse,
        Cursor
    }
}
