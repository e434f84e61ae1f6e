/*
 * Event targets that accept every client but one: IsValidRecipient returns false only for the
 * excluded ID, so a dispatch reaches all of a sink's subscribers except that client.
 */
using System;

namespace BranoMex.SDK.Server.EventSinks
{
    public sealed class SelectiveEventTargets : ISelectiveEventTargets
    {
        private readonly Guid fExcludedRecipient;

        public SelectiveEventTargets(Guid excludedRecipient)
        {
            fExcludedRecipient = excludedRecipient;
        }

        #region ISelectiveEventTargets Members

        public bool IsValidRecipient(Guid clientId)
        {
            return (fExcludedRecipient != clientId);
        }

        #endregion
    }
}
