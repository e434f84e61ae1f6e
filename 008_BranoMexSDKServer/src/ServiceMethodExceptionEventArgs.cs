/*
 * Event data naming the service and method in which an exception occurred, while the
 * ExceptionEventArgs base keeps the exception itself.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class ServiceMethodExceptionEventArgs : ExceptionEventArgs
    {
        private string fServiceName;
        private string fMethodName;

        /// <summary>
        /// The names are stored as given without checks, and the private setters leave them fixed
        /// after construction.
        /// </summary>
        public ServiceMethodExceptionEventArgs(string serviceName, string methodName, Exception exception) : base(exception)
        {
            fServiceName = serviceName;
            fMethodName = methodName;
        }

        public string ServiceName
        {
            get { return fServiceName; }
            private set { fServiceName = value; }
        }

        public string MethodName
        {
            get { return fMethodName; }
            private set { fMethodName = value; }
        }
    }
}
