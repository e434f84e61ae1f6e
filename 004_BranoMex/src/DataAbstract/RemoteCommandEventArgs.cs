using System;
using System.Diagnostics.CodeAnalysis;

namespace BranoMex.DataAbstract
{
    /// <summary>
    /// Event arguments for remote command events.
    /// </summary>
    public class RemoteCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every handler of one event sees the
        /// same command instance.
        /// </summary>
        private readonly RemoteCommand remoteCommand;

        /// <summary>
        /// Creates a new instance of RemoteCommandEventArgs.
        /// </summary>
        public RemoteCommandEventArgs(RemoteCommand remoteCommand)
        {
            this.remoteCommand = remoteCommand;
        }

        /// <summary>
        /// Returns the remote command, related to the event.
        /// </summary>
        public RemoteCommand RemoteCommand
        {
            get
            {
                return remoteCommand;
            }
        }
    }

    /// <summary>
    /// Event arguments for a remote command's AfterExecuteCommand event.
    /// </summary>
    public class RemoteCommandAfteExecuteEventArgs : RemoteCommandEventArgs
    {
        private bool failed;
        private readonly int affectedRecords;
        private readonly Exception exception;

        /// <summary>
        /// Creates a new instance of RemoteCommandAfteExecuteEventArgs,
        /// reporting a successful execution.
        /// </summary>
        public RemoteCommandAfteExecuteEventArgs(RemoteCommand remoteCommand, int affectedRecords)
            : base(remoteCommand)
        {
            // The success constructor never sets the exception, so Exception stays null whenever
            // Failed is false.
            failed = false;
            this.affectedRecords = affectedRecords;
        }

        /// <summary>
        /// Creates a new instance of RemoteCommandAfteExecuteEventArgs,
        /// reporting a failed execution.
        /// </summary>
        public RemoteCommandAfteExecuteEventArgs(RemoteCommand remoteCommand, Exception ex)
            : base(remoteCommand)
        {
            // The failure constructor never sets affectedRecords, so AffectedRecords reads 0
            // whenever Failed is true; check Failed before trusting the count.
            failed = true;
            exception = ex;
        }

        /// <summary>
        /// Returns if the execution of the command completed with an error.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "We are not doing the same...")]
        public bool Failed
        {
            get
            {
                return failed;
            }
            // Nothing in the shown code calls this private setter; the flag is fixed by whichever
            // constructor was used.
            private set
            {
                failed = value;
            }
        }

        /// <summary>
        /// Returns the number of affected records.
        /// </summary>
        public int AffectedRecords
        {
            get
            {
                return affectedRecords;
            }
        }

        /// <summary>
        /// Returns the exception that may have been thrown when executing the command.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return exception;
            }
        }
    }
}
