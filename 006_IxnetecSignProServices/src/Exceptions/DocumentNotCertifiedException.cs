using System;
using System.Runtime.Serialization;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// The document carries no certification (DocMDP) where one was read.
    /// </summary>
    [Serializable]
    public class DocumentNotCertifiedException : Exception
    {
        public DocumentNotCertifiedException(string message) : base(message)
        {
        }

        protected DocumentNotCertifiedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
