/*
 * Base for dialect translators that turn named macros such as DatePart, Trim or Session into SQL
 * text for one database. The constructor stores the dialect's date formats, quoting choice and
 * parameter prefix, installs a default custom macro handler, and then calls RegisterMacros to bind
 * each macro name to a method. Subclasses supply the abstract translations and may override the
 * virtual ones. ComposeMacroCall reaches the same translations directly by MacroKind.
 */
namespace BranoMex.DataAbstract.Server
{
    using System;

    public abstract class SqlMacroProcessor : MacroParser
    {
        public const string ClassSuffix = "MacroProcessor";
        private readonly string storedProcedurePrefix;
        private readonly string dateFormat;
        private readonly string storedProcParamPrefix;
        private readonly string dateTimeFormat;
        private readonly bool doubleQuoteStrings;

        /// <summary>
        /// Chooses a translation in ComposeMacroCall. DateTimeNow and DateTimeToday pass no
        /// arguments.
        /// </summary>
        public enum MacroKind
        {
            DatePart,
            DateTimeNow,
            DateTimeToday,
            Length,
            Substring,
            Trim,
            TrimLeft,
            TrimRight,
            LowerCase,
            UpperCase
        }

        /// <summary>
        /// Appends the requested name to value and reports success. With this handler,
        /// Session('City') yields the text SESSION_City instead of a stored value.
        /// </summary>
        private bool DefaultCustomMacroHandler(string name, string originalName, ref string value)
        {
            value += name;
            return true;
        }

        #region abstract methods

        /// <summary>
        /// In the subclasses shown here, each translation inserts its parameter strings into the
        /// SQL as given, so any quoting must already be present in them.
        /// </summary>
        protected abstract string DateTime(params string[] parameters);
        protected abstract string DatePart(params string[] parameters);
        protected abstract string AddTime(params string[] parameters);
        protected abstract string Length(params string[] parameters);
        protected abstract string LowerCase(params string[] parameters);
        protected abstract string UpperCase(params string[] parameters);
        protected abstract string Trim(params string[] parameters);
        protected abstract string TrimLeft(params string[] parameters);
        protected abstract string TrimRight(params string[] parameters);
        protected abstract string Copy(params string[] parameters);
        /// <summary>
        /// Returns a new processor of the same dialect, with the default handler and its own
        /// registrations.
        /// </summary>
        public abstract SqlMacroProcessor GetNewInstance();

        #endregion

        protected SqlMacroProcessor(string dateFormat, string datetimeFormat, bool doubleQuoteStrings, string parameterPrefix)
        {
            // No constructor argument sets this field, so StoredProcedurePrefix is always empty.
            storedProcedurePrefix = string.Empty;
            this.dateFormat = dateFormat;
            dateTimeFormat = datetimeFormat;
            this.doubleQuoteStrings = doubleQuoteStrings;
            storedProcParamPrefix = parameterPrefix;
            // The handler is set before RegisterMacros runs. Because RegisterMacros is virtual, a
            // subclass override runs here, before that subclass's constructor body.
            CustomMacroHandler = new CustomMacroCallback(DefaultCustomMacroHandler);
            RegisterMacros();
        }

        #region protected methods

        /// <summary>
        /// Returns true only when there are exactly two parameters and the second is not null. One
        /// parameter, or three, gives false.
        /// </summary>
        protected static bool IsTrimCharSet(string[] parameters)
        {
            if (parameters.Length != 2)
            {
                return false;
            }

            return parameters[1] != null;
        }

        protected static string GetTrimChar(string[] parameters)
        {
            if (IsTrimCharSet(parameters))
            {
                return parameters[1];
            }

            // Falls back to a SQL literal holding a single space.
            return "' '";
        }
        
        /// <summary>
        /// Each count matches the highest parameter index the method reads. Trim also reads an
        /// optional second parameter through GetTrimChar.
        /// </summary>
        protected virtual void RegisterMacros()
        {
            RegisterMacro("Date", this.Date, 0);
            RegisterMacro("Time", this.Time, 0);
            RegisterMacro("DateTime", this.DateTime, 0);
            RegisterMacro("DatePart", this.DatePart, 2);
            RegisterMacro("AddTime", this.AddTime, 3);
            RegisterMacro("FormatDateTime", this.FormatDateTime, 1);
            RegisterMacro("FormatDate", this.FormatDate, 1);
            RegisterMacro("Length", this.Length, 1);
            RegisterMacro("LowerCase", this.LowerCase, 1);
            RegisterMacro("UpperCase", this.UpperCase, 1);
            RegisterMacro("Trim", this.Trim, 1);
            RegisterMacro("TrimLeft", this.TrimLeft, 1);
            RegisterMacro("TrimRight", this.TrimRight, 1);
            RegisterMacro("Copy", this.Copy, 3);
            RegisterMacro("NoLockHint", this.NoLock, 0);
            RegisterMacro("Session", this.Session, 1);
        }

        /// <summary>
        /// By default today's date is the same as the current date and time. Both subclasses shown
        /// here override this.
        /// </summary>
        protected virtual string Date(params string[] parameters)
        {
            return DateTime(parameters);
        }

        protected virtual string Time(params string[] parameters)
        {
            // Returns the bare word TIME.
            return "TIME";
        }

        /// <summary>
        /// Removes every single quote and parses the rest with the current culture, then writes the
        /// result in dateTimeFormat with the dialect's quotes. Text that is not a date, such as a
        /// column name, is returned unchanged.
        /// </summary>
        protected virtual string FormatDateTime(params string[] parameters)
        {
            string value = parameters[0].Replace("'", string.Empty);
            System.DateTime dateValue;
            if (!System.DateTime.TryParse(value, out dateValue))
            {
                return parameters[0];
            }
            var template = doubleQuoteStrings ? "\"{0}\"" : "'{0}'";
            return string.Format(template, dateValue.ToString(dateTimeFormat));
        }

        protected virtual string FormatDate(params string[] parameters)
        {
            // Unlike FormatDateTime, this uses Parse, so text that is not a date throws a
            // FormatException instead of passing through.
            var dateValue = System.DateTime.Parse(parameters[0].Replace("'", string.Empty));
            if (doubleQuoteStrings)
            {
                return string.Format("\"{0}\"", dateValue.ToString(dateFormat));
            }
            return string.Format("'{0}'", dateValue.ToString(dateFormat));
        }

        protected virtual string NoLock(params string[] parameters)
        {
            // By default no lock hint is emitted.
            return string.Empty;
        }

        /// <summary>
        /// Reads the stored value under the key SESSION_ plus the name, through CustomMacroHandler.
        /// Throws when the name is empty, when no handler is set, or when the handler reports
        /// failure.
        /// </summary>
        protected virtual string Session(params string[] parameters)
        {
            string name = parameters[0];
            if (string.IsNullOrEmpty(name))
            {
                throw new DataAbstract.DAException("Session Value name not supplied");
            }

            if (CustomMacroHandler == null)
            {
                throw new DataAbstract.DAException("CustomMacroHandler is not set. Session values cannot be resolved");
            }

            int len = name.Length;
            // Strips matching outer double or single quotes, so 'City' becomes City. A name must
            // be longer than two characters for this, so '' is left as it is.
            if (len > 2 && (((name[0] == '"') && (name[len - 1] == '"')) || ((name[0] == '\'') && (name[len - 1] == '\''))))
            {
                name = name.Substring(1, len - 2);
            }

            var key = "SESSION_" + name;
            string sessionValue = null;
            // The key is passed as both the name and the original name. The handler must fill
            // sessionValue and return true.
            var result = CustomMacroHandler(key, key, ref sessionValue);
            if (!result)
            {
                throw new DataAbstract.DAException(string.Format("Session does not contain value ''{0}''", name));
            }

            return sessionValue;

        }
        #endregion

        #region public members
        public string StoredProcedurePrefix
        {
            get
            {
                return storedProcedurePrefix;
            }
        }

        public string DateFormat
        {
            get
            {
                return dateFormat;
            }
        }

        public string StoredProcParamPrefix
        {
            get
            {
                return storedProcParamPrefix;
            }
        }

        public string DateTimeFormat
        {
            get
            {
                return dateTimeFormat;
            }
        }

        public bool DoubleQuoteStrings
        {
            get
            {
                return doubleQuoteStrings;
            }
        }

        /// <summary>
        /// Sends each kind to its translation and passes args through unchanged. A kind not listed
        /// returns null.
        /// </summary>
        public string ComposeMacroCall(MacroKind macroKind, params string[] args)
        {
            switch (macroKind)
            {
                case MacroKind.DatePart:
                    return DatePart(args);
                case MacroKind.DateTimeNow:
                    // Passing null here gives the method a null parameter array, so these
                    // translations must not read parameters.
                    return DateTime(null);
                case MacroKind.DateTimeToday:
                    return this.Date(null);
                case MacroKind.Length:
                    return this.Length(args);
                case MacroKind.Substring:
                    return this.Copy(args);
                case MacroKind.Trim:
                    return Trim(args);
                case MacroKind.TrimLeft:
                    return TrimLeft(args);
                case MacroKind.TrimRight:
                    return TrimRight(args);
                case MacroKind.LowerCase:
                    return LowerCase(args);
                case MacroKind.UpperCase:
                    return UpperCase(args);
                default:
                    return null;
            }
        }
        #endregion
    }
}
