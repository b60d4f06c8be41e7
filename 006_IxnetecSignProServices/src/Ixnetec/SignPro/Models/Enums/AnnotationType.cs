namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>The text-markup annotations; each name is the annotation's PDF Subtype.</summary>
    public enum AnnotationType
    {
        Highlight,
        Underline,
        Squiggly,
        StrikeOut
    }
}
