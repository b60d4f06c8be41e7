namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>
    /// The format of a captured signature. WISPTab (FSS in the admin configuration) is FreeStyle,
    /// ISO is ISOdefault and Cades is CAdES. ToString() gives FreeStyle, ISOdefault and CAdES (the
    /// names within a value are declared in the order that makes the runtime's lookup land on them).
    /// </summary>
    public enum SignatureFormat
    {
        WISPTab = 0, FreeStyle = 0,
        ISOdefault = 1, ISO = 1,
        ISOevolved2014 = 2,
        ISOevolved2021 = 3,
        P7M = 4,
        CAdES = 5, Cades = 5,
        IxnetecLegacy = 6
    }
}
