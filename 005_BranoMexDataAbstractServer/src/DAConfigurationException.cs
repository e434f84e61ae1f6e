/*
 * A DAException subtype whose constructors each pass their arguments unchanged to the matching
 * base constructor, so callers can catch it separately while it otherwise behaves like its base.
 */
using System;

namespace BranoMex.DataAbstract.Server {
    [BranoMex.SDK.RemotableAttribute]
    public class DAConfigurationException : DAException {
        public DAConfigurationException(String message, Object[] parameters) : base(message, parameters) { }
        public DAConfigurationException(String message, Exception innerException) : base(message, innerException) { }
        public DAConfigurationException(String message, bool fromServer) : base(message, fromServer) { }
        public DAConfigurationException(String message) : base(message) { }
        /// <summary>
        /// Standard .NET serialization constructor, which rebuilds the exception from serialized
        /// data.
        /// </summary>
        public DAConfigurationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

    }
}
