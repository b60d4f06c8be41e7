/*
 * Contract for writing XMP text into a PDF file on disk at document, page or form-field level.
 */
namespace Ixnetec.IDML {
    interface IPdfMetadata {
        void insertDocumentLevelMetadata(string documentFilePath, string xmp);
        void insertPageLevelMetadata(string documentFilePath, string xmp, int pageIndex);
        void insertFieldLevelMetadata(string documentFilePath, string xmp, int pageIndex, string pdfID);
    }
}
