using System;

namespace Ixnetec.SignPro.Models.Enums
{
    /// <summary>
    /// How a document is saved; cast to the PDF engine's SaveFlags, so Incremental and NoIncremental
    /// carry its values. FPDFSAVE_NORMAL asks for neither, which writes the whole file.
    /// </summary>
    [Flags]
    public enum SaveFlags
    {
        FPDFSAVE_NORMAL = 0,
        Incremental = 1, FPDFSAVE_INCREMENTAL = 1,
        NoIncremental = 2,
        IncludeFontStreams = 4,
        PDFSAVE_DOC_OPENED = 8
    }
}
