namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>
    /// The DocMDP level of a certifying signature; the number is its P value. Each level has the
    /// names the callers use; ToString() gives None, NoChanges, FormFieldFilling and Full (the names
    /// within a value are declared in the order that makes the runtime's name lookup land on those).
    /// </summary>
    public enum CertificationLevel
    {
        NoCertification = 0, None = 0,
        NoChanges = 1, One = 1,
        FormFieldFilling = 2, Two = 2, AllowFormFillAndSigning = 2,
        Full = 3, Advanced = 3, AllowFormFillSigningAndAnnotating = 3
    }
}
