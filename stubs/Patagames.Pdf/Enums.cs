// Stands in for the Pdfium.Net SDK's surface: the enumerations its callers use, with every spelling they use.
using System;

namespace Patagames.Pdf.Enums
{
    /// <summary>Page rotation in quarter turns clockwise; both spellings name the same values.</summary>
    public enum PageRotate
    {
        Normal = 0,
        Rotate90 = 1,
        Rotate180 = 2,
        Rotate270 = 3,
        Rotated90CW = 1,
        Rotated180CW = 2,
        Rotated270CW = 3
    }

    /// <summary>How a document is written: appended to its original bytes, or rewritten whole.</summary>
    [Flags]
    public enum SaveFlags
    {
        Incremental = 1,
        NoIncremental = 2
    }

    [Flags]
    public enum FindFlags
    {
        None = 0,
        MatchCase = 1,
        MatchWholeWord = 2
    }

    /// <summary>Windows character sets (LOGFONT lfCharSet values).</summary>
    public enum FontCharSet
    {
        ANSI = 0,
        SHIFTJIS = 128,
        HANGUL = 129,
        GB2312 = 134,
        CHINESEBIG5 = 136,
        GREEK = 161,
        TURKISH = 162,
        RUSSIAN = 204,
        OEM_CHARSET = 255
    }

    public enum FontWeight
    {
        FW_DONTCARE = 0
    }

    /// <summary>Form field types; rbtn is the short name of the radio button type.</summary>
    public enum FormFieldTypesEx
    {
        FPDF_FORMFIELD_UNKNOWN = 0,
        FPDF_FORMFIELD_PUSHBUTTON = 1,
        FPDF_FORMFIELD_CHECKBOX = 2,
        FPDF_FORMFIELD_RADIOBUTTON = 3,
        FPDF_FORMFIELD_COMBOBOX = 4,
        FPDF_FORMFIELD_LISTBOX = 5,
        FPDF_FORMFIELD_TEXTFIELD = 6,
        FPDF_FORMFIELD_SIGNATURE = 7,
        rbtn = 3
    }

    /// <summary>Field flags (the Ff entry); Required is bit 2.</summary>
    [Flags]
    public enum FieldFlags
    {
        Required = 2
    }

    /// <summary>Annotation flags (the F entry).</summary>
    [Flags]
    public enum AnnotationFlags
    {
        Print = 4,
        NoZoom = 8,
        NoRotate = 16
    }

    /// <summary>User access permissions with the bit values of the P entry; both naming sets are kept.</summary>
    [Flags]
    public enum PdfUserAccessPermission
    {
        PermitPrint = 1 << 2,
        PermitModifyDocument = 1 << 3,
        PermitExtractContent = 1 << 4,
        PermitAnnotations = 1 << 5,
        PermitAnnotForm = 1 << 5,
        PermitFillForms = 1 << 8,
        PermitFillForm = 1 << 8,
        PermitExtractAccess = 1 << 9,
        PermitAssembleDocument = 1 << 10,
        PermitHighQualityPrint = 1 << 11,
        PermitPrintHighQuality = 1 << 11
    }

    /// <summary>The corner of the page a watermark is anchored to.</summary>
    public enum PdfContentAlignment
    {
        TopLeft,
        BottomLeft
    }

    [Flags]
    public enum RenderFlags
    {
        FPDF_ANNOT = 1
    }
}
