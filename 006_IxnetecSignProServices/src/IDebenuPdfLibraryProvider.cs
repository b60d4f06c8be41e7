/*
 * Supplies a Debenu PDFLibrary instance to code that needs one.
 */
using DebenuPDFLibraryDLL1614;

namespace Ixnetec.SignPro.Services
{
    public interface IDebenuPdfLibraryProvider
    {
        PDFLibrary GetPdfLibrary();
    }
}
