using System;

namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Each AcquireService must be matched by ReleaseService with the same session ID.
    /// </summary>
    public interface ILocalServiceActivator
    {
        /// <summary>
        /// Returns a "local" service service instance. Service accessed through this API will be released via <see cref="ReleaseService"/>
        /// </summary>
        /// <param name="serviceName">Service name, as defined in dcr files.</param>
        /// <param name="sessionId">Current session ID (usually <see cref="IDataAbstractService.SessionInfo.GUID"/></param>
        /// <returns>a service instance object.</returns>
        Object AcquireService(String serviceName, Guid sessionId);

        /// <summary>
        /// Releases service returned by <see cref="AcquireService(string, Guid)"/>.
        /// </summary>
        /// <param name="serviceInstance">Service instance</param>
        /// <param name="sessionId">Current session ID (usually <see cref="IDataAbstractService.SessionInfo.GUID"/></param>
        void ReleaseService(Object serviceInstance, Guid sessionId);
    }
}
