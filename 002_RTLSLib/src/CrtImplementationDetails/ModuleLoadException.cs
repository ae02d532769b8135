/*
 * A serializable Exception subtype that adds nothing of its own beyond a constant message text for
 * a nested failure. Its three constructors pass straight through to Exception, including the
 * deserialization one.
 */
using System;
using System.Runtime.Serialization;
namespace CrtImplementationDetails
{
    [Serializable]
    class ModuleLoadException : Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public ModuleLoadException(string message) : base(message)
        {
        }
    }

}
