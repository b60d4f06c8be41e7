using System.Collections.Generic;
using Ixnetec.SignPro.Interop;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Encryption;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;
using Patagames.Pdf.Net;
using Patagames.Pdf;
using Org.BouncyCastle.Security;
using IxnetecSignatureCaptureLibrary;

namespace Ixnetec.SignPro.Services.Signatures
{
    /// <summary>
    /// Signs a document of type T by capturing a signature, either into an existing unsigned field
    /// or into a free rectangle on a page.
    /// </summary>
    public interface IDocumentSigner<T> where T: class
    {
        /// <summary>
        /// Using the unsigned field, opens a signature capture window and captures
        /// a signature.
        /// </summary>
        /// <param name="captureExtentX">A manually-set horizontal extent of the sigCapture control.</param>
        /// <param name="captureExtentY">A manually-set vertical extent of the sigCapture control.</param>
        SignatureCaptureResult SignDocumentWithUnsignedField(
            T document,
            UnsignedFieldModel field,
            SignatureAppearanceSettings signatureAppearanceSettings,
            SignatureInfoSettings signatureInfoSettings,
            CertificateModel documentSigningCertificate,
            int certificationLevel,
            EncryptionSettings encryptionSettings,
            Signatures.SignatureFormat signatureFormat,
            ISignatureDevice signatureDevice,
            out T signedDocument,
            int? captureExtentX = null, int? captureExtentY = null);

        /// <summary>
        /// Using the given page and rectangle, opens a signature capture window and captures
        /// a signature.
        /// </summary>
        /// <param name="captureExtentX">A manually-set horizontal extent of the sigCapture control.</param>
        /// <param name="captureExtentY">A manually-set vertical extent of the sigCapture control.</param>
        SignatureCaptureResult SignDocumentWithManualSignature(
           T document,
           int page,
           FS_RECTF rectangle,
           SignatureAppearanceSettings signatureAppearanceSettings,
           SignatureInfoSettings signatureInfoSettings,
           CertificateModel documentSigningCertificate,
           int certificationLevel,
           EncryptionSettings encryptionSettings,
           Signatures.SignatureFormat signatureFormat,
           ISignatureDevice signatureDevice,
           out T signedDocument,
           int? captureExtentX = null, int? captureExtentY = null);

        /// <summary>
        /// Retrieves a list of available signature devices, then tries to retrieve a preferred default device.
        /// </summary>
        /// <param name="selectionMode">The signature device selection mode.</param>
        /// <param name="defaultDevice">The ID (or name) of the default device.</param>
        /// <param name="preferredDevice">The preferred signature device. Null if the returned list has a count of 0.</param>
        /// <returns>All available signature devices.</returns>
        IList<SignatureDevice> GetSignatureDeviceList(Models.Enums.SignatureDeviceSelectionMode selectionMode, string defaultDevice, out SignatureDevice preferredDevice);
    }
}
