/*
 * Holds one constant, the extension ".daSchema" with its leading dot.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
    public static class SchemaConstants
    {
        public const String DaSchemaExt = ".daSchema";
    }
}
