using System;

namespace Selbedex.AdvInstVSIntegration.VsIntegration
{
    /// <summary>
    /// Raised when a pasted or dropped file can't become the project's installer file.
    /// </summary>
    [Serializable]
    public class AdvInstAipAddException : IntegrationException
    {
        public AdvInstAipAddException(string aMessage)
            : base(aMessage)
        {
        }

        protected AdvInstAipAddException(System.Runtime.Serialization.SerializationInfo aInfo, System.Runtime.Serialization.StreamingContext aContext)
            : base(aInfo, aContext)
        {
        }
    }
}
