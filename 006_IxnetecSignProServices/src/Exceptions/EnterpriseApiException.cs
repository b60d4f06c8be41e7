using System;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// An enterprise API session failed; the message says why, the inner exception what caused it.
    /// </summary>
    public class EnterpriseApiException : Exception
    {
        public EnterpriseApiException(string message) : base(message)
        {
        }

        public EnterpriseApiException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
