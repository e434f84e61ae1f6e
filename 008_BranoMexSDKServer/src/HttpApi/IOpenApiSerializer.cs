/*
 * Declares a streaming writer for OpenAPI output, with named string and Boolean values nested
 * inside paired Begin/End sections and lists.
 */
namespace BranoMex.SDK.Server.HttpApi
{
    public interface IOpenApiSerializer
    {
        string ContentType { get; }

        void Begin();
        void End();

        void BeginSection(string name);
        void EndSection();

        void WriteString(string name, string value);
        void WriteBoolean(string name, bool value);

        void BeginList(string name);
        void EndList();

        void WriteListItem(string value);
        void BeginListItem();
        void EndListItem();
    }
}
