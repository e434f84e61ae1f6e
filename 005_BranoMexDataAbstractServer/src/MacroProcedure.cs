/*
 * Holds one registered macro. Its name is uppercased so that MacroParser's uppercase lookups match
 * any letter case. It also holds the callback that turns evaluated argument strings into SQL text,
 * and ParamCount, the minimum argument count that MacroParser checks.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
    public class MacroProcedure
    {
        private readonly string _name;

        private readonly Func<string[], string> _callback;

        private readonly int _paramCount;

        public MacroProcedure(string name, Func<string[], string> callback, int paramCount)
        {
            this._name = name.ToUpperInvariant();
            this._callback = callback;
            this._paramCount = paramCount;
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public Func<string[], string> Callback
        {
            get
            {
                return this._callback;
            }
        }

        public int ParamCount
        {
            get
            {
                return this._paramCount;
            }
        }
    }
}
