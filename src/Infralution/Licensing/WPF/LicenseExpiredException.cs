/*
 * Exception for an expired licence, carrying the message
 * LicenseManager.ControlList.LicenseExpiredExceptionMsg.
 */
namespace Infralution.Licensing.WPF
{
    using System;
    using Infralution.Licensing;
    using System.Runtime.Serialization;

    [Serializable()]
    public class LicenseExpiredException : ApplicationException
    {
        public LicenseExpiredException()
            : base(LicenseManager.ControlList.LicenseExpiredExceptionMsg)
        {
        }

        /// <summary>
        /// Lets the [Serializable] exception be deserialized with its stored message.
        /// </summary>
        public LicenseExpiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
