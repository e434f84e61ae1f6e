/*
 * Event targets naming an explicit list of recipient client IDs; the array is kept as given, may
 * be null, and is exposed read-only through Recipients.
 */
using System;

namespace BranoMex.SDK.Server.EventSinks
{
    public sealed class RecipientListEventTargets : IRecipientListEventTargets
    {
        private readonly Guid[]? fRecipients;

        public RecipientListEventTargets(Guid[]? recipients)
        {
            fRecipients = recipients;
        }

        public Guid[]? Recipients
        {
            get { return fRecipients; }
        }
    }
}
