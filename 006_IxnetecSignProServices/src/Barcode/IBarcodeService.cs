/*
 * Declares how to add a barcode of a chosen symbology to one page of a document model.
 */
namespace Ixnetec.SignPro.Services.Barcode
{
    public interface IBarcodeService<T>
    {
        void AddBarcode(ref T pdfDocumentModel, int pageNumber, BarcodeSymbology barcodeSymbology, string barcodeString);
    }
}
