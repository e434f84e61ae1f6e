using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Rodl
{
    /// <summary>
    /// This object encapsulates structures for transfer over a communication
    /// channel
    /// </summary>
    public class RodlException : RodlStructEntity
    {
        /// <summary>
        /// Check object for correct values
        /// </summary>
        public override void Validate(IList<ValidationError> errors, bool skipWarnings)
        {
            base.Validate(errors, skipWarnings);
            // With no ancestor there is nothing to check, so only the base validation applies.
            if (String.IsNullOrEmpty(AncestorName))
                return;

            RodlEntity ancestor = AncestorEntity;
            // A missing or unresolved ancestor also fails this test, so an unknown ancestor name
            // is reported as an invalid ancestor type.
            if (ancestor is RodlException == false)
            {
                errors.Add(new ValidationError(ValidationErrorType.AncestorTypeNotValid, this));
            }
        }
    }
}
