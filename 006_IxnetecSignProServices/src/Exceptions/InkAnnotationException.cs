using System;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// Building an ink annotation failed.
    /// </summary>
    public class InkAnnotationException : Exception
    {
        public InkAnnotationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
