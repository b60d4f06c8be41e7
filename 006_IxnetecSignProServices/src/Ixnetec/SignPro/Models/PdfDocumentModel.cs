using System;
using System.Security;
using Patagames.Pdf.Net;

namespace Ixnetec.SignPro.Models
{
    /// <summary>An open document, the password it was opened with, and whether it holds a signature.</summary>
    public class PdfDocumentModel : IDisposable
    {
        public PdfDocumentModel(PdfDocument document, SecureString documentPassword, bool isSigned)
        {
            Document = document;
            DocumentPassword = documentPassword;
            IsSigned = isSigned;
        }

        public PdfDocument Document { get; }

        public SecureString DocumentPassword { get; }

        /// <summary>A signed document is saved incrementally, so that its signatures stay valid.</summary>
        public bool IsSigned { get; }

        public void Dispose()
        {
            Document?.Dispose();
        }
    }
}
