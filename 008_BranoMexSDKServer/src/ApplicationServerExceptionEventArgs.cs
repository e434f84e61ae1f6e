/*
 * Carries an exception raised in the application server, with an IsHandled flag that starts false
 * for a handler to set.
 */
using System;

namespace BranoMex.SDK.Server
{
    public class ApplicationServerExceptionEventArgs : ExceptionEventArgs
    {
        private bool fIsHandled;

        public ApplicationServerExceptionEventArgs(Exception exception) : base(exception)
        {
            fIsHandled = false;
        }

        public bool IsHandled
        {
            get { return fIsHandled; }
            set { fIsHandled = value; }
        }
    }
}
