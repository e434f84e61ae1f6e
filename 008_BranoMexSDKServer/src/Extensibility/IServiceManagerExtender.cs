namespace BranoMex.SDK.Server.Extensibility
{
    /// <summary>
	/// This interface describes the ServiceHandlerExtender extension points.
	///</summary>
    public interface IServiceManagerExtender
	{
        /// <summary>
        /// Lets an extension supply the class factory for a named service.
        /// </summary>
        IClassFactory GetClassFactory(string serviceName);
    }
}
