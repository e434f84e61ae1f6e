/*
 * Parses a name case-insensitively into enum T, returning defaultValue whenever Enum.Parse throws
 * ArgumentException.
 */
using System;

namespace BranoMex.SDK.Server.Configuration {
  internal static class EnumParser {
    public static T Parse<T>(string value, T defaultValue) {
      try {
        // Null input raises ArgumentNullException, a subclass of ArgumentException, so it also
        // yields defaultValue.
        return (T) Enum.Parse(typeof(T), value, true);
      } catch(ArgumentException) {
        return defaultValue;
      }
    }
  }
}
