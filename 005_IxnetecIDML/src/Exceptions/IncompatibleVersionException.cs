/*
 * Exception thrown by Utility.checkVersion when a document's format version is above the supported
 * one.
 */
using System;

namespace Ixnetec.IDML.Exceptions
{
    public class IncompatibleVersionException : Exception
    {
        public IncompatibleVersionException(String message) : base(message)
        {
        }
    }
}
