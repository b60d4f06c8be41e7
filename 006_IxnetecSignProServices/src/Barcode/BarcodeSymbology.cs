/*
 * Lists the barcode symbologies a caller can request; None is zero.
 */
namespace Ixnetec.SignPro.Services.Barcode
{
    public enum BarcodeSymbology
    {
        None = 0,
        ITF = 256,
        Code128 = 16,
        EAN = 128
    }
}
