/*
 * Defines an internal serializable exception type whose four constructors only forward their
 * arguments to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Ixnetec.SignPro.Services.FormFields
{
    [Serializable]
    internal class FormFieldNameConflictException : Exception
    {
        public FormFieldNameConflictException()
        {
        }

        public FormFieldNameConflictException(string message) : base(message)
        {
        }

        public FormFieldNameConflictException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by the runtime to rebuild the exception from serialized data, which the
        /// Serializable attribute relies on.
        /// </summary>
        protected FormFieldNameConflictException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
