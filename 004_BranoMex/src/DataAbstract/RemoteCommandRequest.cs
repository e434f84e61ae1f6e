using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using BranoMex.SDK;

namespace BranoMex.DataAbstract
{
    /// <summary>
    /// This class represents a DynamicRequest that is used to communicate to the BranoMex DataAbstract server.
    /// By assigning this request to a RemoteCommand, you can have full access and customization to the
    /// ExecuteCommand method, in order to create your own parameters, call ExecuteCommandEx, with your own
    /// resource parameters or also implement support for additional return values.
    /// </summary>
    [DesignerSerializer("BranoMex.DataAbstract.Designtime.RemoteCommandRequestSerializer, BranoMex.DataAbstract.DesignTime", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [ToolboxItem(false)]
    public class RemoteCommandRequest : DynamicRequest
    {
        private RemoteCommand fOwner;
        private string fOutgoingCommandNameParameter;
        private string fOutgoingParametersParameter;
        private string fIncomingAffectedRowsParameter;
        private string fIncomingParametersParameter;

        /// <summary>
        /// Internal so that only a RemoteCommand builds its own request; the default parameter set
        /// is applied straight away, so a fresh request is usable without further setup.
        /// </summary>
        internal RemoteCommandRequest(RemoteCommand aOwner)
            : base()
        {
            fOwner = aOwner;
            SetupDefaultRequest();
        }

        /// <summary>
        /// This property specifies the DynamicRequestParameter to be used to pass in the command name from the RemoteCommand.
        /// When using the SetupExtendedRequest method, this value will get overwritten.
        /// </summary>
        [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestParameterNameSelectionTypeConverter, BranoMex.DataAbstract.DesignTime")]
        public string OutgoingCommandNameParameter
        {
            get
            {
                return fOutgoingCommandNameParameter;
            }
            set
            {
                fOutgoingCommandNameParameter = value;
            }
        }

        /// <summary>
        /// This property specifies the DynamicRequestParameter to be used to pass in the command parameters.
        /// When using the SetupExtendedRequest method, this value will get overwritten.
        /// </summary>
        [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestParameterNameSelectionTypeConverter, BranoMex.DataAbstract.DesignTime")]
        public string OutgoingParametersParameter
        {
            get
            {
                return fOutgoingParametersParameter;
            }
            set
            {
                fOutgoingParametersParameter = value;
            }
        }

        /// <summary>
        /// This property specifies the DynamicRequestParameter to be used to returned the count of affected rows.
        /// When using the SetupExtendedRequest method, this value will get overwritten.
        /// </summary>
        [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestParameterNameSelectionTypeConverter, BranoMex.DataAbstract.DesignTime")]
        public string IncomingAffectedRowsParameter
        {
            get
            {
                return fIncomingAffectedRowsParameter;
            }
            set
            {
                fIncomingAffectedRowsParameter = value;
            }
        }

        /// <summary>
        /// This property specifies the DynamicRequestParameter to be used to returned any parameters returned from the remote call.
        /// When using the SetupExtendedRequest method, this value will get overwritten.
        /// </summary>
        [TypeConverter("BranoMex.SDK.Designtime.DynamicRequestParameterNameSelectionTypeConverter, BranoMex.DataAbstract.DesignTime")]
        public string IncomingParametersParameter
        {
            get
            {
                return fIncomingParametersParameter;
            }
            set
            {
                fIncomingParametersParameter = value;
            }
        }

        /// <summary>
        /// This property represents the RemoteCommand containing this RemoteCommandRequest instance.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RemoteCommand Owner
        {
            get
            {
                return fOwner;
            }
            internal set
            {
                fOwner = value;
            }
        }

        /// <summary>
        /// This method is used to make sure the ExecuteCall has been properly setup.
        /// </summary>
        protected override void Validate()
        {
            // perform default validations
            base.Validate();

            // Validate extra parameters
            if (String.IsNullOrEmpty(fOutgoingCommandNameParameter))
                throw new DAException("ExecuteCall.{0} must be assigned.", "OutgoingCommandNameParameter");

            // Validate extra parameters
            if (String.IsNullOrEmpty(fOutgoingParametersParameter))
                throw new DAException("ExecuteCall.{0} must be assigned.", "OutgoingParametersParameter");

            // Validate extra parameters
            if (String.IsNullOrEmpty(fIncomingAffectedRowsParameter))
                throw new DAException("ExecuteCall.{0} must be assigned.", "IncomingAffectedRowsParameter");
        }

        /// <summary>
        /// This method will setup the execute call with the standard ExecuteCommand.
        /// </summary>
        public new void SetupDefaultRequest()
        {
            // Create standard set of parameters
            Parameters.Clear();
            // The stored names come from the added parameters, so the names the command looks up
            // always match parameters that exist after setup.
            fOutgoingCommandNameParameter = Parameters.Add("aCommandName", "String", ParameterDirection.Input).Name;
            fOutgoingParametersParameter = Parameters.Add("aParameterArray", "DataParameterArray", ParameterDirection.Input).Name;
            fIncomingAffectedRowsParameter = Parameters.Add("Result", "Integer", ParameterDirection.Result).Name;
            // The standard ExecuteCommand call has no output parameters; leaving this null makes
            // the output-returning execute overload refuse to run until SetupExtendedRequest is
            // used.
            fIncomingParametersParameter = null;

            // Add operation
            MethodName = "ExecuteCommand";
        }

        /// <summary>
        /// This method will setup the execute call to use the extended ExecuteCommandEx.
        /// </summary>
        public void SetupExtendedRequest()
        {
            // Create standard set of parameters
            Parameters.Clear();
            fOutgoingCommandNameParameter = Parameters.Add("aCommandName", "String", ParameterDirection.Input).Name;
            fOutgoingParametersParameter = Parameters.Add("aInputParameters", "DataParameterArray", ParameterDirection.Input).Name;
            fIncomingAffectedRowsParameter = Parameters.Add("Result", "Integer", ParameterDirection.Result).Name;
            // InputOutput rather than Output, matching how the parameter is declared for
            // ExecuteCommandEx; after the call, its value is read back and cast to
            // DataParameter[], yielding null if it holds anything else.
            fIncomingParametersParameter = Parameters.Add("aOutputParameters", "DataParameterArray", ParameterDirection.InputOutput).Name;

            // Set operation name
            MethodName = "ExecuteCommandEx";
        }
    }
}
