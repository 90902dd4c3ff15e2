/*
 * Exception type for integration failures, with the standard constructors plus the protected
 * serialization constructor that deserializing a [Serializable] exception uses.
 */
using System;

namespace Selbedex.AdvInstVSIntegration
{
    [Serializable]
    public class IntegrationException : Exception
    {
        public IntegrationException()
        {
        }

        public IntegrationException(string aMessage)
            : base(aMessage)
        {
        }

        public IntegrationException(string aMessage, Exception aInnerException)
            : base(aMessage, aInnerException)
        {
        }

        protected IntegrationException(System.Runtime.Serialization.SerializationInfo aInfo, System.Runtime.Serialization.StreamingContext aContext)
            : base(aInfo, aContext)
        {
        }
    }
}
