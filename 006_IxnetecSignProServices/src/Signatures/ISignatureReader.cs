using System.Collections.Generic;
using System.Security;
using IxnetecPDFSDK;

namespace Ixnetec.SignPro.Services.Signatures
{
    /// <summary>
    /// The contract for a service which can retrieve all signatures and form fields in a given document.
    /// </summary>
    public interface ISignatureReader<in T>
    {
        /// <summary>
        /// Retrieves all signed fields in a given <see cref="IxnetecPDFSDK.PDFEngine"/> object.
        /// </summary>
        /// <param name="pdfEngine">The reference <see cref="IxnetecPDFSDK.PDFEngine"/> object.</param>
        /// <param name="documentPassword">The unlocked <see cref="T:SecureString"/> password (if any).</param>
        /// <returns>A collection of <see cref="Models.SignedFieldModel"/> objects.</returns>
        List<Models.SignedFieldModel> GetSignedFields(PDFEngine pdfEngine, SecureString documentPassword);

        /// <summary>
        /// Returns the signature fields of the document that have not been signed yet.
        /// </summary>
        List<Models.UnsignedFieldModel> GetUnsignedFields(T document);
    }
}
