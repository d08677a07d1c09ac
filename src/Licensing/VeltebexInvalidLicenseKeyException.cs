/*
 * Signals that a license key was rejected, for example for its version or expiry; the Serializable
 * attribute and the protected SerializationInfo constructor let the exception be rebuilt when
 * deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace RTLS.Api.Licensing
{
    [Serializable]
    public class VeltebexInvalidLicenseKeyException : Exception
    {
        public VeltebexInvalidLicenseKeyException()
            : base()
        {
        }

        public VeltebexInvalidLicenseKeyException(string message)
            : base(message)
        {
        }

        public VeltebexInvalidLicenseKeyException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected VeltebexInvalidLicenseKeyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
