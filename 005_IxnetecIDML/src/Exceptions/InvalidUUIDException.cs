/*
 * Plain exception carrying a message, named for invalid UUID values.
 */
using System;

namespace Ixnetec.IDML.Exceptions
{
    public class InvalidUUIDException : Exception
    {
        public InvalidUUIDException(String message) : base(message)
        {
        }
    }
}
