/*
 * Names the supported barcode symbologies by fixed numeric codes, with None as zero.
 */
namespace Ixnetec.IDML {
    public enum BarcodeSymbology {
        None = 0,
        ITF = 256,
        Code128 = 16,
        EAN = 128
    }
}
