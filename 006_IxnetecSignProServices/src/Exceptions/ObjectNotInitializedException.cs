using System;

namespace Ixnetec.SignPro.Services.Exceptions
{
    /// <summary>
    /// A member was read before the object's Initialize had run.
    /// </summary>
    public class ObjectNotInitializedException : Exception
    {
        public ObjectNotInitializedException() : base("The object has not been initialised.")
        {
        }
    }
}
