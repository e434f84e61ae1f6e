/*
 * Lets a service answer calls from two invokers: each method name is looked up in the main invoker
 * first, and the base invoker is asked only when that lookup returns null.
 */
namespace BranoMex.SDK.Server.CodeFirst
{
    public sealed class CompositeServiceInvoker : IServiceInvoker
    {
        private readonly IServiceInvoker _mainServiceInvoker;
        private readonly IServiceInvoker _baseServiceInvoker;

        public CompositeServiceInvoker(IServiceInvoker serviceInvoker, IServiceInvoker baseServiceInvoker)
        {
            _mainServiceInvoker = serviceInvoker;
            _baseServiceInvoker = baseServiceInvoker;
        }

        public ServiceMethodInvoker GetMethodInvoker(string methodName)
        {
            return _mainServiceInvoker.GetMethodInvoker(methodName) ?? _baseServiceInvoker.GetMethodInvoker(methodName);
        }
    }
}
