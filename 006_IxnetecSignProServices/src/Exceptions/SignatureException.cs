using System;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// Creating a signature area or signing failed.
    /// </summary>
    public class SignatureException : Exception
    {
        public SignatureException(string message) : base(message)
        {
        }

        public SignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
