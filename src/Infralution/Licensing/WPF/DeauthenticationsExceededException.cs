/*
 * Exception for exceeding the allowed number of deauthentications, with its message from
 * LicenseManager.ControlList.
 */
namespace Infralution.Licensing.WPF
{
    using System;
    using Infralution.Licensing;
    using System.Runtime.Serialization;

    [Serializable()]
    public class DeauthenticationsExceededException : ApplicationException
    {
        public DeauthenticationsExceededException()
            : base(LicenseManager.ControlList.DeauthenticationsExceededMsg)
        {
        }

        /// <summary>
        /// This deserialization constructor lets the [Serializable] exception be rebuilt with its
        /// stored message.
        /// </summary>
        public DeauthenticationsExceededException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
