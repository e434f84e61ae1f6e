/*
 * Declares an internal factory for commands that returns command builders untyped, as Object.
 */
using System;
using System.Data;

namespace BranoMex.DataAbstract.Server
{
    interface IDatabaseObjectFactory
    {
        IDbCommand CreateCommand();
        
        Object CreateCommandBuilder();
    }
}
