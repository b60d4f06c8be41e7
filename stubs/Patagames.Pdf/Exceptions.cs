// Stands in for the Pdfium.Net SDK's surface: the exceptions its callers catch.
using System;

namespace Patagames.Pdf.Net.Exceptions
{
    /// <summary>The data could not be read as a PDF document (damaged, not a PDF, or a wrong password).</summary>
    public class BadFormatException : Exception
    {
        public BadFormatException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>The document is encrypted and the password given (or none) does not open it.</summary>
    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message)
        {
        }
    }

    public class FontNotFoundException : Exception
    {
        public FontNotFoundException(string message) : base(message)
        {
        }
    }
}
