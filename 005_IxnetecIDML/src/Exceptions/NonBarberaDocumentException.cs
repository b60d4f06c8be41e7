/*
 * Exception thrown by the reader when a stream holds no document-level metadata packet.
 */
using System;

namespace Ixnetec.IDML.Exceptions
{
    public class NonBarberaDocumentException : Exception
    {
        public NonBarberaDocumentException(String message) : base(message)
        {
        }
    }
}
