/*
 * Reads values under HKEY_LOCAL_MACHINE and turns every failure into a fallback result instead of
 * an exception.
 */
namespace Addins
{
    using Microsoft.Win32;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Security.Cryptography;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Diagnostics.CodeAnalysis;

    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    internal sealed class RegistryReader : IRegistryReader
    {
        public RegistryReader() 
        {
        }

        public IDictionary<string, T> ReadRegistryKeyValues<T>(string keyName)
        {
            try
            {
                // OpenSubKey returns null for a missing key, so the next line throws and the catch
                // returns null.
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
                var values = new Dictionary<string, T>(key.ValueCount);

                var names = key.GetValueNames();
                foreach (var name in names)
                {
                    // Each value is cast to T; one value of another type throws
                    // InvalidCastException and the whole read returns null.
                    values.Add(name, (T)key.GetValue(name));
                }

                return values;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public T ReadRegistryKeyValue<T>(string keyName, string defaultValueName, T defaultValue)
        {
            try
            {
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
                // GetValue gives null for a missing value; for a value type T unboxing null throws
                // and defaultValue is returned, while for a reference type null comes back.
                return (T)key.GetValue(defaultValueName);
            }
            catch (Exception e)
            {
                return defaultValue;
            }
        }
    }
}
