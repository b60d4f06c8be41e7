using System;
using System.Runtime.Serialization;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// Building an ink annotation failed.
    /// </summary>
    [Serializable]
    public class InkAnnotationException : Exception
    {
        public InkAnnotationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InkAnnotationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
