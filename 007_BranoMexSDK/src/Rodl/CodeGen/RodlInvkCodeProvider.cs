/*
 * Builds a CodeDom compile unit holding server-side glue for a RODL library. For each service that
 * needs generating, it emits an invoker class with one static Invoke_ method per operation, plus
 * an activator. For each event sink that needs generating, it emits a proxy class that turns
 * interface calls into dispatched event messages. In an invoke method the message is unpacked into
 * locals, the service interface is called, and the result and out values are written back into the
 * same message. An event proxy method only writes and dispatches. Namespace imports are added
 * before any type is generated, and every finished type is added to the shared _codeNamespace.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;

namespace BranoMex.SDK.Rodl.CodeGen
{
    #region InvkProvider
    internal sealed class RodlInvkCodeProvider : RodlCodeProvider
    {
        public RodlInvkCodeProvider(RodlLibrary library, string targetNamespace, bool fullFeatureSetSupport)
            : base(library, targetNamespace, fullFeatureSetSupport)
        {
        }

		/// <summary>
		/// The using namespaces are registered first, then the generated types are appended. The
		/// returned unit is the base class's _codeUnit, which the emitted types reach through
		/// _codeNamespace.
		/// </summary>
		public override CodeCompileUnit GenerateCompileUnit()
		{
            AddDefaultServerNamespaces();
            AddUsedNamespaces();
            GenerateServiceInvokers();
            GenerateEventSinkProxies();
            return _codeUnit;
		}

		#region GenerateServiceInvokers

		/// <summary>
		/// These names are used for the invoke method's own parameters. The generated method also
		/// declares locals named after RODL parameters in the same scope, so these names must
		/// differ from every RODL parameter name.
		/// </summary>
		private const string INSTANCE = "___Instance";
		private const string MESSAGE = "___Message";
		private const string CHANNEL_INFO = "___ServerChannelInfo";
		private const string OPTIONS = "___oResponseOptions";

		/// <summary>
		/// Services are skipped when IsCodeGenerationRequired says so. For each remaining service,
		/// the invoker is emitted before its activator. A null service collection produces no
		/// invokers.
		/// </summary>
		private void GenerateServiceInvokers()
		{
			EntityCollection services = _sourceLibrary.Services;
			if (services != null) {
                foreach (RodlService rodlService in services)
				{
                    if (!IsCodeGenerationRequired(rodlService)) {
                        continue;
                    }

					GenerateServiceInvoker(rodlService);

                    GenerateEntityActivator(rodlService);
				}
			}
		}

		/// <summary>
		/// Emits a class &lt;Service&gt;_Invoker. When FindEntityAncestor returns a name built with
		/// the _Invoker suffix, that class becomes the base type. Otherwise no base type is added.
		/// </summary>
		private void GenerateServiceInvoker(RodlService service)
		{
			CodeTypeDeclaration codeType = new CodeTypeDeclaration(service.Name + "_Invoker");
			codeType.IsClass = true;

			string baseClassName = FindEntityAncestor(service, String.Empty, String.Empty, "_Invoker");
			if (!String.IsNullOrEmpty(baseClassName)) {
				codeType.BaseTypes.Add(baseClassName);
			}

			string interfaceName = "I" + service.Name;

			CodeConstructor constr = new CodeConstructor();
			// The empty snippet makes the generated constructor call its base constructor
			// explicitly with an empty argument list.
			constr.BaseConstructorArgs.Add(new CodeSnippetExpression(""));
			constr.Attributes = MemberAttributes.Public;
			codeType.Members.Add(constr);

			AddObfuscationExcludeAttribute(codeType, true);

			RodlInterface rodlInterface = service.DefaultInterface;
			if (rodlInterface != null)
			{
				// The enumerator is driven by hand instead of by foreach, so the finally block
				// below releases it the way foreach would.
				System.Collections.IEnumerator operations = rodlInterface.GetEnumerator();
				if (operations != null)
				{
					try
					{
					while (operations.MoveNext())
					{
						RodlOperation rodlOperation = (RodlOperation) operations.Current;

						CodeMemberMethod codeMethod = new CodeMemberMethod();
						// Each generated method has the shape static Invoke_<Op>(IROService,
						// IMessage, IServerChannelInfo, out ResponseOptions). The out parameter is
						// assigned as the last generated statement.
						codeMethod.Name = "Invoke_" + rodlOperation.Name;
						codeMethod.Attributes = MemberAttributes.Static | MemberAttributes.Public;
						codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IROService), INSTANCE));
						codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IMessage), MESSAGE));
						codeMethod.Parameters.Add(new CodeParameterDeclarationExpression("BranoMex.SDK.Server.IServerChannelInfo", CHANNEL_INFO));
						CodeParameterDeclarationExpression responseParameter = new CodeParameterDeclarationExpression("BranoMex.SDK.Server.ResponseOptions", OPTIONS);
						responseParameter.Direction = FieldDirection.Out;
						codeMethod.Parameters.Add(responseParameter);

						// operation and service role validation
						if (((rodlOperation.Roles != null && rodlOperation.Roles.Count > 0) || (service.Roles != null && service.Roles.Count > 0))) {
							// Operation roles fill the array first, and service roles follow. A
							// role with Not set gets a "!" prefix. Example: operation role Admin
							// plus service role Guest with Not gives { "Admin", "!Guest" }. The
							// call is emitted only when at least one of the two role lists is
							// non-empty.
							int operationRoleCount = rodlOperation.Roles != null ? rodlOperation.Roles.Count : 0;
							int serviceRoleCount = service.Roles != null ? service.Roles.Count : 0;
							CodeExpression[] rolesArray = new CodeExpression[operationRoleCount + serviceRoleCount];
							int i = 0;
							for (; i < operationRoleCount; i++) {
								rolesArray[i] = new CodePrimitiveExpression((rodlOperation.Roles[i].Not ? "!" : "") + rodlOperation.Roles[i].Role);
							}
							for (i = 0; i < serviceRoleCount; i++) {
								rolesArray[i + operationRoleCount] = new CodePrimitiveExpression((service.Roles[i].Not ? "!" : "") + service.Roles[i].Role);
							}
							codeMethod.Statements.Add(new CodeMethodInvokeExpression( new CodeCastExpression("BranoMex.SDK.Server.IRolesAwareService", new CodeVariableReferenceExpression(INSTANCE)),
							                                                          "ServiceValidateRoles", new CodeArrayCreateExpression(typeof(System.String), rolesArray) )); // do not use "this." here for performance of generalized invoker call
						}

						// prepare parameters to be read from message
						CodeConditionStatement conditionStmt = new CodeConditionStatement();
						// When the message reports CanRemapParameters, the generated code passes
						// it the names of the In and InOut parameters in declaration order.
						conditionStmt.Condition = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(MESSAGE), "CanRemapParameters" );

						List<CodeExpression> paramVars = new List<CodeExpression>();
						if (rodlOperation.Items != null)
						{
						    foreach (RodlParameter param in rodlOperation.Items)
						    {
						        if (!(param.ParamFlag == ParamFlags.In || param.ParamFlag == ParamFlags.InOut))
						            continue;
						        paramVars.Add(new CodePrimitiveExpression(param.Name));
						    }
						}

						conditionStmt.TrueStatements.Add(new CodeMethodInvokeExpression( new CodeVariableReferenceExpression(MESSAGE), "RemapParameters", new CodeArrayCreateExpression(typeof(System.String), paramVars.ToArray())));// do not use "this." here for performance of generalized invoker call

						// The remap statement is added only when there is at least one incoming
						// parameter name to pass.
						if (paramVars.Count > 0) {
							codeMethod.Statements.Add(conditionStmt);
						}

                        // enumerate parameters to see if auto-disposing object types are used
                        int disposerParamCount = 0;
                        if (rodlOperation.Items != null) {
                            foreach (RodlParameter parameter in rodlOperation.Items) {
                                // The count has to match the disposer registrations made by the
                                // two AddParameterDisposer passes below. An InOut parameter passes
                                // through both, once after it is read and once after the call, so
                                // it counts twice. Example: one In and one InOut parameter that
                                // both need disposers give a capacity of 3.
                                if (IsParameterDisposerNeeded(parameter)) {
                                    disposerParamCount++;

                                    if (parameter.ParamFlag == ParamFlags.InOut) {
                                        disposerParamCount++;
                                    }
                                }
                            }
                        }

                        CodeStatementCollection methodStatements;
                        // create disposers and wrap variable declaration + operation call in a try-finally statement
                        if (disposerParamCount > 0) {
                            // The ObjectDisposer is created with the computed count, before the
                            // try block, so the finally block can always reach it.
                            codeMethod.Statements.Add(new CodeVariableDeclarationStatement("BranoMex.SDK.ObjectDisposer", OBJECT_DISPOSER_NAME, new CodeObjectCreateExpression(typeof(ObjectDisposer), new CodePrimitiveExpression(disposerParamCount))));

                            CodeTryCatchFinallyStatement tryStmt = new CodeTryCatchFinallyStatement();                            
                            tryStmt.FinallyStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(OBJECT_DISPOSER_NAME), "Dispose"));

                            codeMethod.Statements.Add(tryStmt);

                            // All further statements, from reading parameters through setting the
                            // response options, go inside the try block. The disposer therefore
                            // runs even if the service call or message writing throws.
                            methodStatements = tryStmt.TryStatements;
                        } else {
                            // With no parameter needing disposal, the statements go straight into
                            // the method body and no try/finally is generated.
                            methodStatements = codeMethod.Statements;
                        }
						
						// read parameters
						if (rodlOperation.Items != null)
						{
						    foreach (RodlParameter param in rodlOperation.Items)
						    {
						        if (!(param.ParamFlag == ParamFlags.In || param.ParamFlag == ParamFlags.InOut))
						            continue;
						        // Each In or InOut parameter becomes a local declared with its
						        // resolved type and initialised from the message reader for its
						        // data type, in declaration order.
						        methodStatements.Add(new CodeVariableDeclarationStatement(ResolveDataTypeToTypeReference(param), param.Name, GetMessageReaderMethod(param, new CodeVariableReferenceExpression(MESSAGE))));
						    }
						}
						if (rodlOperation.Items != null) {
						    foreach (RodlParameter param in rodlOperation.Items) {
						        if (!(param.ParamFlag == ParamFlags.In || param.ParamFlag == ParamFlags.InOut))
						            continue;
						        // Incoming values are registered for disposal right after they are
						        // read, before the service is called.
						        AddParameterDisposer(methodStatements, param);
						    }
						}
						// declare 'out' parameters as needed
						if (rodlOperation.Items != null)
						{
						    foreach (RodlParameter param in rodlOperation.Items)
						    {
						        if (!(param.ParamFlag == ParamFlags.Out || param.ParamFlag == ParamFlags.Result))
						            continue;
						        // Out and Result parameters are declared without an initializer.
						        // They get their values from the call's out arguments or from its
						        // return value.
						        methodStatements.Add(new CodeVariableDeclarationStatement(ResolveDataTypeToTypeReference(param), param.Name));
						    }
						}

						// do the actual function call
						CodeMethodInvokeExpression methodInvokeExpr = new CodeMethodInvokeExpression( new CodeCastExpression(interfaceName, new CodeVariableReferenceExpression(INSTANCE)), rodlOperation.Name );

						if (rodlOperation.Items != null)
						{
						    foreach (RodlParameter param in rodlOperation.Items)
						    {   
						        CodeVariableReferenceExpression referenceVariable = new CodeVariableReferenceExpression(param.Name);
						        switch (param.ParamFlag)
						        {
						            case ParamFlags.In:
						                // FieldDirection.In adds no modifier, so In values are
						                // passed by value. InOut values are passed as ref and Out
						                // values as out.
						                methodInvokeExpr.Parameters.Add(new CodeDirectionExpression(FieldDirection.In, referenceVariable));
						               break;
						            case ParamFlags.InOut:
						                methodInvokeExpr.Parameters.Add(new CodeDirectionExpression(FieldDirection.Ref, referenceVariable));
						                break;
						            case ParamFlags.Out:
						                methodInvokeExpr.Parameters.Add(new CodeDirectionExpression(FieldDirection.Out, referenceVariable));
						                break;
						            case ParamFlags.Result:
						                // The Result parameter is not passed as an argument,
						                // because it receives the call's return value.
						                break;
						        }
						    }
						}

						if (rodlOperation.Result != null) {
							// The return value is assigned to a local named after Result.Name.
							// That local is declared above only if a parameter with the Result
							// flag exists in Items under the same name.
							methodStatements.Add(new CodeAssignStatement( new CodeVariableReferenceExpression(rodlOperation.Result.Name), methodInvokeExpr ));
						} else {
							methodStatements.Add(methodInvokeExpr);
						}

						if (rodlOperation.Items != null)
						{
						    foreach (RodlParameter param in rodlOperation.Items)
						    {
						        if (!(param.ParamFlag == ParamFlags.Out || param.ParamFlag == ParamFlags.InOut || param.ParamFlag == ParamFlags.Result))
						            continue;
						        // After the call, Out, InOut and Result values are registered with
						        // the disposer. This is the second registration for InOut
						        // parameters.
						        AddParameterDisposer(methodStatements, param);
						    }
						}

						// initialize response
						methodStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(MESSAGE), "InitializeResponseMessage", new CodeVariableReferenceExpression(CHANNEL_INFO), new CodePrimitiveExpression(rodlOperation.OwnerLibrary.Name), new CodePrimitiveExpression(service.Name), new CodePrimitiveExpression(rodlOperation.Name + "Response")));

						bool hasOutParameters = false;
						if (rodlOperation.Result != null) {
							// The result is written before any Out or InOut values. After it, the
							// remaining values follow in declaration order.
							methodStatements.Add(GetMessageWriterMethod(rodlOperation.Result, new CodeVariableReferenceExpression(MESSAGE)));
							hasOutParameters = true;
						}
						
						if (rodlOperation.Items != null)
						{
						    foreach (RodlParameter param in rodlOperation.Items)
						    {
						        if(!(param.ParamFlag == ParamFlags.Out || param.ParamFlag == ParamFlags.InOut))
						            continue;
						        methodStatements.Add(GetMessageWriterMethod(param, new CodeVariableReferenceExpression(MESSAGE)));
						        hasOutParameters = true;
						    }
						}

						methodStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(MESSAGE), "FinalizeMessage"));

						// If the operation returns nothing and has no Out or InOut parameters, the
						// caller is told roNoResponse. Example: a void operation with only In
						// parameters gets roNoResponse, even though the message was initialised
						// and finalised.
						if (hasOutParameters) {
							methodStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(OPTIONS), new CodeFieldReferenceExpression(new CodeTypeReferenceExpression("BranoMex.SDK.Server.ResponseOptions"), "roDefault")));
						} else {
							methodStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(OPTIONS), new CodeFieldReferenceExpression(new CodeTypeReferenceExpression("BranoMex.SDK.Server.ResponseOptions"), "roNoResponse")));
						}
                        
						// The method is added to the class only after its body is complete.
						codeType.Members.Add(codeMethod);
					}
					}
					finally
					{
						// The non-generic IEnumerator may or may not implement IDisposable, so it
						// is disposed only when the cast succeeds.
						IDisposable disposableOperations = operations as IDisposable;
						if (disposableOperations != null)
							disposableOperations.Dispose();
					}
				}
			}

			// The invoker class is added to the namespace even when the service has no default
			// interface and the class has no invoke methods.
			_codeNamespace.Types.Add(codeType);
		}

		#endregion

		#region GenerateEventSinkProxies

		/// <summary>
		/// These are the names of protected members that the proxy base class must expose. The
		/// overrides and property references generated below bind to them by name alone.
		/// </summary>
		private const string GET_INTERFACE_NAME = "___GetInterfaceName";
		private const string GET_EVENT_SINK_TYPE = "___GetEventSinkType";
		private const string SERVER_EVENT_CHANNEL = "___ServerEventChannel";
		private const string EVENT_TARGETS = "___EventTargets";

		/// <summary>
		/// A null event sink collection generates nothing. Sinks that IsCodeGenerationRequired
		/// rejects are skipped.
		/// </summary>
		private void GenerateEventSinkProxies()
		{
			EntityCollection eventSinks = _sourceLibrary.EventSinks;
			if (eventSinks != null) {
                foreach (RodlEventSink rodlEventSink in eventSinks)
				{
                    if (!IsCodeGenerationRequired(rodlEventSink))
                        continue;
					GenerateEventSinkProxy(rodlEventSink);
				}
			}
		}

		/// <summary>
		/// Emits &lt;Sink&gt;_EventSinkProxy, which implements I&lt;Sink&gt;. Calling an interface
		/// method on it builds an event message and hands it to the server event channel.
		/// </summary>
		private void GenerateEventSinkProxy(RodlEventSink eventSink)
		{
			string interfaceName = "I" + eventSink.Name;

			CodeTypeDeclaration codeType = new CodeTypeDeclaration(eventSink.Name + "_EventSinkProxy");
			codeType.IsClass = true;
			// The proxy falls back to BranoMex.SDK.Server.EventSinkProxy when the event sink has no
			// ancestor. Service invokers get no base type in that case.
			codeType.BaseTypes.Add(FindEntityAncestor(eventSink, "BranoMex.SDK.Server.EventSinkProxy", String.Empty, "_EventSinkProxy"));
			codeType.BaseTypes.Add(interfaceName);

			// The attribute records the sink's name and the typeof of its interface on the
			// generated proxy class.
			CodeAttributeDeclaration sinkAttribute = new CodeAttributeDeclaration( "BranoMex.SDK.Server.EventSinkProxy" );
			sinkAttribute.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression(eventSink.Name)));
			sinkAttribute.Arguments.Add(new CodeAttributeArgument("EventSink", new CodeTypeOfExpression(interfaceName)));
			codeType.CustomAttributes.Add(sinkAttribute);

			// The constructor only forwards message, channel and event targets to the base
			// constructor. The generated class keeps no state of its own.
			CodeConstructor constr = new CodeConstructor();
			constr.Attributes = MemberAttributes.Public;
			constr.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IMessage), "message"));
			constr.Parameters.Add(new CodeParameterDeclarationExpression("BranoMex.SDK.Server.IServerEventChannel", "channel"));
			constr.Parameters.Add(new CodeParameterDeclarationExpression("BranoMex.SDK.Server.IEventTargets", "eventTargets"));
			constr.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("message"));
			constr.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("channel"));
			constr.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("eventTargets"));
			codeType.Members.Add(constr);

			// add GetInterfaceName() method
			CodeMemberMethod codeInterfaceName = new CodeMemberMethod();
			codeInterfaceName.Name = GET_INTERFACE_NAME;
			codeInterfaceName.ReturnType = new CodeTypeReference(typeof(System.String));
			// The method is protected and override, so the generated code compiles only if the
			// base type declares a matching virtual or abstract member.
			codeInterfaceName.Attributes = MemberAttributes.Family | MemberAttributes.Override;
			codeInterfaceName.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(eventSink.Name)));
			codeType.Members.Add(codeInterfaceName);

            // add GetEventSinkType() method
			CodeMemberMethod codeEventSinkType = new CodeMemberMethod();
			codeEventSinkType.Name = GET_EVENT_SINK_TYPE;
			codeEventSinkType.ReturnType = new CodeTypeReference(typeof(System.Type));
			codeEventSinkType.Attributes = MemberAttributes.Family | MemberAttributes.Override;
			codeEventSinkType.Statements.Add(new CodeMethodReturnStatement(new CodeTypeOfExpression(interfaceName)));
			codeType.Members.Add(codeEventSinkType);

			// implement events in interface method
			RodlInterface rodlInterface = eventSink.DefaultInterface;
			if (rodlInterface != null)
			{
				System.Collections.IEnumerator operations = rodlInterface.GetEnumerator();
				if (operations != null)
				{
					try
					{
					while (operations.MoveNext())
					{
						RodlOperation rodlOperation = (RodlOperation) operations.Current;

						CodeMemberMethod codeMethod = new CodeMemberMethod();
						codeMethod.Name = rodlOperation.Name;
						codeMethod.Attributes = MemberAttributes.Public;
						// Binding the method to I<Sink> through ImplementationTypes makes it the
						// proxy's implementation of that interface member.
						codeMethod.ImplementationTypes.Add(new CodeTypeReference(interfaceName));
						codeType.Members.Add(codeMethod);

						if (rodlOperation.Items != null)
						{
						    foreach (RodlParameter parameter in rodlOperation.Items)
						    {
						        CodeTypeReference typeRef = ResolveDataTypeToTypeReference(parameter);
						        CodeParameterDeclarationExpression paramDecl = new CodeParameterDeclarationExpression(typeRef, parameter.Name);
						        switch (parameter.ParamFlag)
						        {
						            // Only In parameters are accepted. Any other direction throws,
						            // which aborts generation of the whole compile unit and leaves
						            // the partly built type unused.
						            case ParamFlags.In:
						                paramDecl.Direction = FieldDirection.In;
						                codeMethod.Parameters.Add(paramDecl);
						                break;
						            default:
						                throw new Exception(String.Format("Parameter type '{0}' is not supported for event sinks.", parameter.ParamFlag));
						        }
						    }
						}

						// The event message is initialised with the channel, the interface name
						// returned by ___GetInterfaceName, and the operation name. Message,
						// channel and targets are all reached through GetPropertyReference.
						codeMethod.Statements.Add(new CodeMethodInvokeExpression( GetPropertyReference(MESSAGE), "InitializeEventMessage",
																				  GetPropertyReference(SERVER_EVENT_CHANNEL),
						                                                          new CodeMethodInvokeExpression( null, GET_INTERFACE_NAME ),
						                                                          new CodePrimitiveExpression(rodlOperation.Name)));

						if (rodlOperation.Items != null)
						{
						    foreach (RodlParameter parameter in rodlOperation.Items)
						    {
						        // Every parameter is written in declaration order. Event sink
						        // proxies register nothing with a disposer and produce no response
						        // options.
						        codeMethod.Statements.Add(GetMessageWriterMethod(parameter, GetPropertyReference(MESSAGE)));
						    }
						}

						codeMethod.Statements.Add(new CodeMethodInvokeExpression( GetPropertyReference(MESSAGE), "FinalizeMessage"));

						// The finalised message is dispatched together with the sink interface
						// type from ___GetEventSinkType and the proxy's event targets.
						codeMethod.Statements.Add(new CodeMethodInvokeExpression( GetPropertyReference(SERVER_EVENT_CHANNEL), "DispatchEvent", 
							                                                      GetPropertyReference(MESSAGE),
							                                                      new CodeMethodInvokeExpression( null, GET_EVENT_SINK_TYPE ),
																				  GetPropertyReference(EVENT_TARGETS) ));
					}
					}
					finally
					{
						IDisposable disposableOperations = operations as IDisposable;
						if (disposableOperations != null)
							disposableOperations.Dispose();
					}
				}
			}

			// add to code namespace
			_codeNamespace.Types.Add(codeType);
		}

		#endregion
	}
	#endregion
}
