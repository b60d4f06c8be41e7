using System;
using System.Runtime.Serialization;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// Creating a signature area or signing failed.
    /// </summary>
    [Serializable]
    public class SignatureException : Exception
    {
        public SignatureException(string message) : base(message)
        {
        }

        public SignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected SignatureException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
