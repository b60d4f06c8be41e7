using System;
using System.Runtime.Serialization;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// A member was read before the object's Initialize had run.
    /// </summary>
    [Serializable]
    public class ObjectNotInitializedException : Exception
    {
        public ObjectNotInitializedException() : base("The object has not been initialised.")
        {
        }

        protected ObjectNotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
