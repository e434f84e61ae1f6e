/*
 * Declares parser callback signatures; the unknown identifier form takes its value by reference,
 * so a handler can assign it, and returns a bool.
 */
using System.Linq.Expressions;

using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Expressions;

#pragma warning disable 618

namespace BranoMex.DataAbstract.Server.Sql
{
    internal delegate void ParserErrorEvent(object Parser, ParserErrorKind Kind);
    public delegate bool UnknownIdentifierEventHandler(object Sender, string Name, string OrgName, ref string Value);
    public delegate string ExternalProcEventHandler(object Sender, string[] Parameters);
}
