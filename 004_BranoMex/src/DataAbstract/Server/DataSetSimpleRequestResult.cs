using System;
using BranoMex.DataAbstract.Schema;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
#if COMPACTFRAMEWORK
    [System.Reflection.Obfuscation(Exclude=false)]
#else
    [System.Reflection.Obfuscation(Exclude = true)]
    [Remotable]
#endif
    public enum ScriptExceptionType
    {
        ParserError = 0, RuntimeError = 1, Fail = 2, UnexpectedException = 3, Abort = 4
    }

    [Remotable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum SimpleDataMode
    {
        Insert, Delete, Update
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    [Remotable]
    public enum SimpleDataType
    {
        String, Integer, Double, DateTime, Int64, Currency, Guid, Binary, Boolean,
        // Other spellings the server uses for the same wire values.
        Float = Double, LargeInt = Int64, Decimal = Currency, Blob = Binary, ByteArray = Binary
    }
}
