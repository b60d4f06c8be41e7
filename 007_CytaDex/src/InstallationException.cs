/*
 * Exception type for installation failures, carrying a message and an optional inner exception.
 */
using System;

namespace CytaDex
{
    class InstallationException : Exception
    {
        public InstallationException(string msg, Exception innerEx = null)
            : base(msg, innerEx)
        { }
    }
}
