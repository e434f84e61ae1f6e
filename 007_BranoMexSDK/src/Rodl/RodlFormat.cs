/*
 * Lists the two formats, Xml and Json, that Rodl data can take.
 */
namespace BranoMex.SDK.Rodl
{
    using System.Xml;

    public enum RodlFormat
    {
        Xml,
        Json
    }
}
