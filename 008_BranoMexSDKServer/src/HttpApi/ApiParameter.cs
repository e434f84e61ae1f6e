/*
 * Pairs a parameter name with Mapping, the index of the path segment that ApiRequestParser reads
 * for it.
 */
namespace BranoMex.SDK.Server.HttpApi
{
    public struct ApiParameter
    {
        public ApiParameter(string name, int mapping)
            : this()
        {
            Name = name;
            Mapping = mapping;
        }

        public string Name { get; private set; }

        public int Mapping { get; private set; }
    }
}
