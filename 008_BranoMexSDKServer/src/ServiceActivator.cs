/*
 * Abstract IServiceActivator; subclasses supply CreateInstance to build an IROService, and the
 * Obsolete attribute flags every use.
 */
namespace BranoMex.SDK.Server
{
    [System.Obsolete("The ServiceActivator class is obsolete. Please regenerate the service invoker file from RODL")]
    public abstract class ServiceActivator : IServiceActivator
    {
        #region IServiceActivator Members

        public abstract IROService CreateInstance();

        #endregion
    }
}
