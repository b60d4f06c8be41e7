using Patagames.Pdf.Net;

namespace Ixnetec.SignPro.Helpers
{
    public static class PdfiumHelper
    {
        /// <summary>
        /// Writes the text as the field's value.
        /// </summary>
        public static void SetPdfFieldValue(PdfField field, string value)
        {
            field.Value = value;
        }
    }
}
