/*
 * Reads typed values from a registry key, either all at once or one with a fallback.
 */
namespace Addins
{
    using System.Collections.Generic;

    public interface IRegistryReader
    {
        IDictionary<string, T> ReadRegistryKeyValues<T>(string keyName);
        T ReadRegistryKeyValue<T>(string keyName, string defaultValueName, T defaultValue);
    }
}
