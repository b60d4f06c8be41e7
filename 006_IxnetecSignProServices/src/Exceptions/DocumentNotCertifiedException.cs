using System;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// The document carries no certification (DocMDP) where one was read.
    /// </summary>
    public class DocumentNotCertifiedException : Exception
    {
        public DocumentNotCertifiedException(string message) : base(message)
        {
        }
    }
}
