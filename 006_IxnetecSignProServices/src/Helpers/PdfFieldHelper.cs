/*
 * Looks up form fields by name in a PdfDocument's AcroForm, and asks the document's form-fill
 * handler to drop focus from the active field.
 */
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;

namespace Ixnetec.SignPro.Services.Helpers
{
    public static class PdfFieldHelper
    {
        /// <summary>
        /// Scans only the top-level entries of AcroForm/Fields and returns the first whose T value
        /// equals fieldName exactly. Returns null for a null document, a document without an
        /// AcroForm, or no match.
        /// </summary>
        internal static PdfTypeDictionary GetFieldDictionary(PdfDocument document, string fieldName)
        {
            PdfTypeDictionary field = null;

            if (document != null && document.Root.ContainsKey("AcroForm"))
            {
                var fields = document.Root["AcroForm"].As<PdfTypeDictionary>()["Fields"].As<PdfTypeArray>();
                foreach (var item in fields)
                {
                    PdfTypeDictionary f = item.As<PdfTypeDictionary>();
                    if (f.ContainsKey("T") && f.GetUnicodeBy("T") == fieldName)
                    {
                        field = f;
                        break;
                    }
                }
            }

            return field;
        }

        public static void EnsureAllFieldsAreSaved(PdfDocument document)
        {
            ForceToKillFocus(document);
        }

        /// <summary>
        /// Does nothing when the document has no FormFill attached.
        /// </summary>
        public static void ForceToKillFocus(PdfDocument document)
        {
            document.FormFill?.ForceToKillFocus();
        }
    }
}
