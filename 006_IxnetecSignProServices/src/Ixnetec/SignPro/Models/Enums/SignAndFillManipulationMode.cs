namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>What a pointer does in a document: select, sign, comment, mark text up, draw or erase ink.</summary>
    public enum SignAndFillManipulationMode
    {
        Select,
        Sign,
        TextComment,
        TextHighlight,
        TextUnderline,
        TextStrikethrough,
        AnnotateWithInk,
        EraseInk
    }
}
