/*
 * Returns a new RodlLibrary built from the system RODL resource on every call.
 */
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK.Server.HttpApi
{
    internal sealed class ApiRodlProvider : IApiRodlProvider
    {
        public RodlLibrary GetRodl()
        {
            return new RodlLibrary(RodlResource.GetSystemRodl());
        }
    }
}
