/*
 * Declares the contract for capturing a handwritten signature from a signature device, with the
 * output format and optional capture extents held as settable properties, plus the result codes
 * and signature formats it uses.
 */
using System.Collections.Generic;
using System.Drawing;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;
using IxnetecSignatureCaptureLibrary;

namespace Ixnetec.SignPro.Services.Signatures
{
    public interface ISignatureCaptureService
    {
        SignatureFormat Format { get; set; }
        int? CaptureExtentX { get; set; }
        int? CaptureExtentY { get; set; }
        /// <summary>
        /// Takes the ink, signer name and reason, and the document's SHA-512 hash text and byte
        /// size, returns an outcome code and passes the captured signature out through sigText.
        /// </summary>
        SignatureCaptureResult CaptureSignature(ILicenseService licenseService,
            ISignatureDevice signatureDevice,
            Color inkColour,
            float inkWidth,
            string signingName,
            string signingReason,
            string sha512DocumentHash,
            long documentSize,
            out string sigText);
        IList<SignatureDevice> GetDeviceList(ILicenseService licenseService, Models.Enums.SignatureDeviceSelectionMode selectionMode, string defaultDevice, out SignatureDevice preferredDevice);
    }

    public enum SignatureCaptureResult
    {
        Invalid = 0,
        Cancelled = 2,
        Success = 3,
        Next = 4,
        Prev = 5,
        PadDisconnect = 6,
        PadError = 7,
        LicenseError = 8,
        OtherError = 9,
    }

    /// <summary>
    /// Each member has an explicit number, so stored or passed integer values keep their meaning
    /// even if members are reordered.
    /// </summary>
    public enum SignatureFormat
    {
        FssB64 = 0,
        IsoXml = 1,
        Iso2014 = 2,
        Iso2021 = 3,
    }
}
