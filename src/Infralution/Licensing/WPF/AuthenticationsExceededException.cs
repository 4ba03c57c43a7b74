/*
 * Exception for a floating licence whose authentication limit has been exceeded, with its message
 * taken from LicenseManager.ControlList.
 */
namespace Infralution.Licensing.WPF
{
    using System;
    using Infralution.Licensing;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception thrown when the maximum number of authentications has been exceeded for a floating license
    /// </summary>
    [Serializable()]
    public class AuthenticationsExceededException : ApplicationException
    {
        public AuthenticationsExceededException()
            : base(LicenseManager.ControlList.AuthenticationsExceededMsg)
        {
        }

        /// <summary>
        /// This deserialization constructor lets the [Serializable] exception be rebuilt from
        /// SerializationInfo, restoring its stored message.
        /// </summary>
        public AuthenticationsExceededException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
