/*
 * Event data holding a single writable Policy string, which stays null until a handler sets it.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class ClientAccessPolicyEventArgs : EventArgs
    {
        private string fPolicy;

        public string Policy
        {
            get { return fPolicy; }
            set { fPolicy = value; }
        }
    }
}
