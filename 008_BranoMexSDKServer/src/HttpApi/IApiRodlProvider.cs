/*
 * Declares a source that returns the RodlLibrary describing the API.
 */
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK.Server.HttpApi
{
    public interface IApiRodlProvider
    {
        RodlLibrary GetRodl();
    }
}
