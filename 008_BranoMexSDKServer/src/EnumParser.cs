/*
 * Parses an enum name case-insensitively, returning defaultValue for null, empty or unknown names,
 * since ArgumentNullException also derives from ArgumentException.
 */
using System;

namespace BranoMex.SDK.Server
{
    internal static class EnumParser
    {
        public static T Parse<T>(string value, T defaultValue)
        {
            try {
                return (T)Enum.Parse(typeof(T), value, true);
            } catch (ArgumentException) {
                return defaultValue;
            }
        }
    }
}
