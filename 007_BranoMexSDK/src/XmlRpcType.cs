/*
 * Names four XML-RPC exchange kinds: request, response, fault response and service info query.
 */
namespace BranoMex.SDK
{
    public enum XmlRpcType
    {
        Request,
        Response,
        FaultResponse,
        QueryServiceInfo
    }
}
