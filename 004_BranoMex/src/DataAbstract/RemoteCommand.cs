using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK;

namespace BranoMex.DataAbstract
{
    /// <summary>
    /// RemoteCommand is the DataObject used to make remote command execution.
    /// </summary>
    [ToolboxBitmap(typeof(RemoteCommand), "Glyphs.RemoteCommand.bmp")]
    [Designer("BranoMex.DataAbstract.Designtime.RemoteCommandDesigner, BranoMex.DataAbstract.DesignTime")]
    public class RemoteCommand : BaseCommand
    {
        private RemoteService fRemoteService;
        private RemoteCommandRequest fExecuteCall;

        private void InitializeInstance()
        {
            // default instances
            fExecuteCall = new RemoteCommandRequest(this);
        }

        /// <summary>
        /// Shared body for both public overloads; acceptOutput decides whether output parameters
        /// are read back and whether IncomingParametersParameter must be configured.
        /// </summary>
        private int InternalExecute(string commandName, DataParameter[] parameters, bool acceptOutput, out DataParameter[] output)
        {
            // An out parameter must be assigned on every path, so it starts as null and stays null
            // on the non-output path and whenever an exception escapes.
            output = null;

            // Validations
            if (ExecuteCall == null)
                throw new DACommunicationException("ExecuteCall is unassigned");

            // Check if the ExecuteCall's IncomingParametersParameter is valid when acceptOutput is true
            // In case where acceptOutput is false, the property won't get checked
            if (acceptOutput && String.IsNullOrEmpty(ExecuteCall.IncomingParametersParameter))
                throw new DACommunicationException("IncomingParametersParameter property not set properly");

            // Only set the outgoing parameter to the commandName when it is not null
            if (!String.IsNullOrEmpty(ExecuteCall.OutgoingCommandNameParameter))
                ExecuteCall.ParameterByName(ExecuteCall.OutgoingCommandNameParameter).Value = commandName;

            // Only set the parameters array when its property is not null or empty
            if (!String.IsNullOrEmpty(ExecuteCall.OutgoingParametersParameter))
                ExecuteCall.ParameterByName(ExecuteCall.OutgoingParametersParameter).Value = parameters;

            // Assigned only inside the try; the catch always rethrows, so the return below is
            // reached only after a successful run.
            int affected;
            try
            {
                // Trigger the remote event before executing
                TriggerBeforeExecuteCommand(new RemoteCommandEventArgs(this));

                // Execute this request
                ExecuteCall.MakeRequest(); // this will throw exception in case of failures

                // Get the number of affected rows only if the parameter is valid
                affected = 0;
                // An empty name means the request has no result slot for the row count, and the
                // method then reports 0 rather than failing.
                if (!String.IsNullOrEmpty(ExecuteCall.IncomingAffectedRowsParameter))
                    affected = Convert.ToInt32(ExecuteCall.ParameterByName(ExecuteCall.IncomingAffectedRowsParameter).Value);

                // Trigger the event for AfterExecuteCommand
                TriggerAfterExecuteCommand(new RemoteCommandAfteExecuteEventArgs(this, affected));

                // Get the output parameters when accepted, but only return when a valid IncomingParametersPramater is set
                if (acceptOutput)
                    output = ExecuteCall.ParameterByName(ExecuteCall.IncomingParametersParameter).Value as DataParameter[];
            }
            catch (Exception ex)
            {
                // Trigger the event for AfterExecuteCommand with failed flag
                TriggerAfterExecuteCommand(new RemoteCommandAfteExecuteEventArgs(this, ex));
                // The bare throw keeps the original stack trace; a handler of the failure event
                // cannot stop the exception from reaching the caller.
                throw;
            }

            return affected;
        }

        /// <summary>
        /// This method will perform a database manipulation, by calling the server's ExecuteCommand method.
        /// </summary>
        /// <param name="commandName">Command name.</param>
        /// <param name="parameters">Parameters array.</param>
        protected override int InternalExecute(string commandName, DataParameter[] parameters)
        {
            DataParameter[] output;
            // The output variable is only needed to satisfy the out signature; with acceptOutput
            // false it is always null and is discarded.
            return InternalExecute(commandName, parameters, false, out output);
        }
        
        /// <summary>
        /// This method will perform a database manipulation, by calling the server's ExecuteCommand method.
        /// </summary>
        /// <param name="commandName">Command name.</param>
        /// <param name="parameters">Parameters array.</param>
        /// <param name="output">Output parameters.</param>
        protected override int InternalExecute(string commandName, DataParameter[] parameters, out DataParameter[] output)
        {
            // This path requires IncomingParametersParameter to be set, which only
            // SetupExtendedRequest does; with the default setup it throws before any request is
            // made.
            return InternalExecute(commandName, parameters, true, out output);
        }

        /// <summary>
        /// This method raises the BeforeExecuteCommand event.
        /// </summary>
        protected virtual void TriggerBeforeExecuteCommand(RemoteCommandEventArgs e)
        {
            // Invoked before the request is sent but inside the try, so an exception from a
            // handler aborts the call and still raises AfterExecuteCommand with the failure.
            if (BeforeExecuteCommand != null)
                BeforeExecuteCommand(this, e);
        }

        /// <summary>
        /// This method raises the AfterExecuteCommand event, both after a successful and a failed call.
        /// </summary>
        protected virtual void TriggerAfterExecuteCommand(RemoteCommandAfteExecuteEventArgs e)
        {
            // Raised on both success and failure; an exception thrown by a handler on the success
            // path lands in the catch and raises this event a second time, now as a failure.
            if (AfterExecuteCommand != null)
                AfterExecuteCommand(this, e);
        }

        /// <summary>
        /// Creates a new instance of RemoteCommand.
        /// </summary>
        public RemoteCommand()
            : base()
        {
            InitializeInstance();
        }

        /// <summary>
        /// Creates a new instance of RemoteCommand.
        /// </summary>
        /// <param name="container">The conainer this component will be associated to.</param>
        public RemoteCommand(IContainer container)
            : base()
        {
            // The container argument is ignored; the instance is not registered with it.
            InitializeInstance();
        }

        /// <summary>
        /// Connection used to move the data between client and server.
        /// </summary>
        [Category("Communication")]
        public RemoteService RemoteService
        {
            get
            {
                return fRemoteService;
            }
            set
            {
                fRemoteService = value;
                // The request is created in the constructor, so this check only guards against a
                // null request; assigning here keeps the request's service in step with the
                // command's.
                if (fExecuteCall != null)
                    fExecuteCall.RemoteService = value;
            }
        }

        /// <summary>
        /// Custom request used to call the remote ExecuteCommand method.
        /// </summary>
        [Category("Dynamic Method Binding")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime")]
        public RemoteCommandRequest ExecuteCall
        {
            get
            {
                return fExecuteCall;
            }
        }

        /// <summary>
        /// This event will be triggered before the command is actually sent to the server.
        /// </summary>
        public event EventHandler<RemoteCommandEventArgs> BeforeExecuteCommand;

        /// <summary>
        /// This event will be triggered after the command is sent to the server, and returns from the execution.
        /// </summary>
        public event EventHandler<RemoteCommandAfteExecuteEventArgs> AfterExecuteCommand;
    }
}
