/*
 * Describes one service: its name, type, class factory and abstract flag, all fixed by the
 * constructor since the setters are private. Method lookup is not stored here but delegated to the
 * IServiceInvoker given at construction.
 */
using System;

namespace BranoMex.SDK.Server
{
    public sealed class ServiceInfo
    {
        #region Fields

        // ReSharper disable InconsistentNaming
        private string fServiceName;
        private Type fServiceType;
        private IClassFactory fClassFactory;
        private bool fIsAbstract;
        // ReSharper restore InconsistentNaming

        private readonly IServiceInvoker _serviceInvoker;

        #endregion

        #region Construction

        /// <summary>
        /// No argument is checked, so a null invoker only shows up when GetMethodInvoker is called.
        /// </summary>
        public ServiceInfo(string serviceName, Type serviceType, IServiceInvoker serviceInvoker, IClassFactory classFactory, bool isAbstract)
        {
            fServiceName = serviceName;
            fServiceType = serviceType;
            fClassFactory = classFactory;
            fIsAbstract = isAbstract;
            _serviceInvoker = serviceInvoker;
        }
        #endregion

        #region Properties

        public Type ServiceType
        {
            get { return fServiceType; }
            private set { fServiceType = value; }
        }


        public string ServiceName
        {
            get { return fServiceName; }
            private set { fServiceName = value; }
        }

        public IClassFactory ClassFactory
        {
            get { return fClassFactory; }
            private set { fClassFactory = value; }
        }

        public bool IsAbstract
        {
            get { return fIsAbstract; }
            private set { fIsAbstract = value; }
        }
        #endregion

        #region Methods

        public ServiceMethodInvoker GetMethodInvoker(string methodName)
        {
            // The result, and what happens for an unknown method name, depend entirely on the
            // invoker.
            return _serviceInvoker.GetMethodInvoker(methodName);
        }

        #endregion
    }
}
