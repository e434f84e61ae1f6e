/*
 * Extension methods that read a string dictionary with a fallback and write to it whether or not
 * the key already exists.
 */
namespace Addins
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static class DictionaryExtensions
    {
        public static String GetValueOrDefault(this IDictionary<String, String> aDict, String aKey, String aDefaultValue)
        {
            // A missing key returns the fallback instead of throwing KeyNotFoundException; a key
            // present with a null value still returns null.
            if (!aDict.ContainsKey(aKey)) return aDefaultValue;
            return aDict[aKey];
        }

        public static String GetValueOrDefault(this IDictionary<String, String> aDict, String aKey)
        {
            return GetValueOrDefault(aDict, aKey, String.Empty);
        }

        public static void SetValue(this IDictionary<String, String> aDict, String aKey, String aValue)
        {
            if (aDict.ContainsKey(aKey))
                aDict[aKey] = aValue;
            else
                aDict.Add(aKey, aValue);
        }
    }
}
