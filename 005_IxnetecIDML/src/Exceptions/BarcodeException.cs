/*
 * Exception for invalid barcode data; it carries only a message.
 */
using System;

namespace Ixnetec.IDML.Exceptions
{
    public class BarcodeException : Exception
    {
        public BarcodeException(String message) : base(message)
        {
        }
    }
}
