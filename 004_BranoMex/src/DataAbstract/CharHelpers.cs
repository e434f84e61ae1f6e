/*
 * Upper-cases one character with invariant-culture rules, so the result does not depend on the
 * current thread's culture.
 */
namespace BranoMex.DataAbstract {
    using System;
    using System.Globalization;

    static class CharHelpers {
        public static Char ToUpperInvariant(Char value) {
            return Char.ToUpper(value, CultureInfo.InvariantCulture);
        }
    }
}
