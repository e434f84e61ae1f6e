/*
 * Builds a CodeDOM compile unit of server-side implementation skeletons for services described in
 * a RODL library. GenerateCompileUnit first adds the default server and used namespaces, then
 * emits one class either for the service given to the constructor or for each library service that
 * IsCodeGenerationRequired accepts. Each class gets a base class and the service interface,
 * service, factory and group attributes, two constructors, an empty InitializeComponent, a
 * components container with a Dispose override, and one throwing stub per operation of the default
 * interface. Classes go into the inherited _codeNamespace, and the inherited _codeUnit is
 * returned.
 */
namespace BranoMex.SDK.Rodl.CodeGen
{
    using System;
    using System.CodeDom;
    using System.ComponentModel;


    internal sealed class RodlImplCodeProvider : RodlCodeProvider
    {
        /// <summary>
        /// Null means every service in the library is generated; otherwise output is limited to
        /// this one service.
        /// </summary>
        private readonly RodlService _service;

        /// <summary>
        /// Chains with a null service, so GenerateCompileUnit covers the whole library.
        /// </summary>
        public RodlImplCodeProvider(RodlLibrary library, String targetNamespace, bool fullFeatureSetSupport)
            : this(library, null, targetNamespace, fullFeatureSetSupport)
        { }

        public RodlImplCodeProvider(RodlLibrary library, RodlService service, String targetNamespace, bool fullFeatureSetSupport)
            : base(library, targetNamespace, fullFeatureSetSupport)
        {
            this._service = service;
        }

        public override CodeCompileUnit GenerateCompileUnit()
        {
            // The generated constructors use unqualified names such as ISessionManager and
            // IEventSinkManager, so they compile only if matching imports end up in the unit.
            this.AddDefaultServerNamespaces();
            this.AddUsedNamespaces();

			if (this._service == null)
				this.GenerateServiceImplementations();
			else
				this.GenerateServiceImplementation(this._service);

			return this._codeUnit;
        }

        private void GenerateServiceImplementations()
        {
			var services = this._sourceLibrary.Services;
			// A null services collection yields no types rather than an error.
			if (services != null)
			{
				foreach (RodlService service in services)
				{
					if (!this.IsCodeGenerationRequired(service))
						continue;

					this.GenerateServiceImplementation(service);
				}
			}
        }

        private void GenerateServiceImplementation(RodlService service)
        {
            CodeTypeDeclaration type = new CodeTypeDeclaration(service.Name);
            type.IsClass = true;
            // The first base type is resolved by FindEntityAncestor; the second is the service
            // interface, so service Login implements ILogin.
            type.BaseTypes.Add(this.FindEntityAncestor(service, "BranoMex.SDK.Server.Service", "", ""));
            type.BaseTypes.Add("I" + service.Name);
            // Abstract services get the Abstract marker and no class factory, so only concrete
            // services carry StandardClassFactory.
            if (service.Abstract)
                type.CustomAttributes.Add(new CodeAttributeDeclaration("BranoMex.SDK.Server.Abstract"));
            else
            {
                var attr = new CodeAttributeDeclaration("BranoMex.SDK.Server.ClassFactories.StandardClassFactory");
                type.CustomAttributes.Add(attr);
            }

            {
                var attr = new CodeAttributeDeclaration("BranoMex.SDK.Server.Service");
                attr.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression(service.Name)));
                // For service Login the attribute points at Login_Invoker and Login_Activator,
                // which must exist in the compiled output.
                attr.Arguments.Add(new CodeAttributeArgument("InvokerClass", new CodeTypeOfExpression(service.Name + "_Invoker")));
                attr.Arguments.Add(new CodeAttributeArgument("ActivatorClass", new CodeTypeOfExpression(service.Name + "_Activator")));
                type.CustomAttributes.Add(attr);

				if (service.HasCustomAttributes)
				{
					// The comma-separated group list becomes one ServiceGroup attribute per piece,
					// so "A,B" gives groups "A" and "B"; pieces are used as split, so "A, B" gives
					// "A" and " B".
					var value = service.CustomAttributes["ROServiceGroups"];
					if (!String.IsNullOrEmpty(value))
					{
						var values = value.Split(',');
						if (values != null)
						{
							for (int i = 0; i < values.Length; i++)
							{
								var group = values[i];
								type.CustomAttributes.Add(new CodeAttributeDeclaration("BranoMex.SDK.Server.ServiceGroup",  new CodeAttributeArgument(new CodePrimitiveExpression(group))));
							}
						}
					}
				}
            }

            {
                var ctor = new CodeConstructor();
                // The parameterless constructor chains to this(null, null), the two-argument
                // constructor below, so it also ends up calling InitializeComponent.
                ctor.ChainedConstructorArgs.Add(new CodePrimitiveExpression(null));
                ctor.ChainedConstructorArgs.Add(new CodePrimitiveExpression(null));
                // Abstract services get protected constructors so they can only be created through
                // a subclass.
                ctor.Attributes = (service.Abstract) ? MemberAttributes.Family : MemberAttributes.Public;
                type.Members.Add(ctor);

                ctor = new CodeConstructor();
                ctor.Parameters.Add(new CodeParameterDeclarationExpression("ISessionManager", "sessionManager"));
                ctor.Parameters.Add(new CodeParameterDeclarationExpression("IEventSinkManager", "eventManager"));
                ctor.BaseConstructorArgs.Add(new CodeArgumentReferenceExpression("sessionManager"));
                ctor.BaseConstructorArgs.Add(new CodeArgumentReferenceExpression("eventManager"));
                ctor.Attributes = (service.Abstract) ? MemberAttributes.Family : MemberAttributes.Public;
                // The two-argument constructor passes both managers to the base class before
                // running InitializeComponent.
                ctor.Statements.Add(
                    new CodeMethodInvokeExpression(
                        new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "InitializeComponent")));

                type.Members.Add(ctor);

                // Emitted empty and private; it gives the constructor call above a target that
                // compiles.
                var method = new CodeMemberMethod();
                method.Name = "InitializeComponent";
                method.Attributes = MemberAttributes.Private;
                type.Members.Add(method);
            }

            {
                // Starts as null; the generated Dispose checks for null before disposing it.
                var field = new CodeMemberField(typeof(Container), "components");
                field.Attributes = MemberAttributes.Private;
                field.InitExpression = new CodePrimitiveExpression(null);
                type.Members.Add(field);
            }

            {
                CodeMemberMethod method = new CodeMemberMethod();
                method.Name = "Dispose";
                // Emits protected override void Dispose(bool disposing), which disposes components
                // only when disposing is true and components is not null, then always calls
                // base.Dispose(disposing).
                method.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded | MemberAttributes.Override;
                method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "disposing"));

                CodeConditionStatement outerIf = new CodeConditionStatement();
                outerIf.Condition = new CodeVariableReferenceExpression("disposing");

                CodeConditionStatement innerIf = new CodeConditionStatement();
                innerIf.Condition = new CodeBinaryOperatorExpression(
                    new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),
                        "components"),
                    CodeBinaryOperatorType.IdentityInequality,
                    new CodePrimitiveExpression(null));

                innerIf.TrueStatements.Add(new CodeMethodInvokeExpression(
                    new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),
                        "components"),
                    "Dispose"));
                outerIf.TrueStatements.Add(innerIf);

                method.Statements.Add(outerIf);
                method.Statements.Add(new CodeMethodInvokeExpression(
                    new CodeBaseReferenceExpression(), 
                    "Dispose", new CodeVariableReferenceExpression("disposing")));

                type.Members.Add(method);
            }

            RodlInterface rodlInterface = service.DefaultInterface;
            if (rodlInterface != null)
            {
                // The operations are walked by hand, and the enumerator is disposed in the finally
                // block when it implements IDisposable, as a foreach loop would do.
                System.Collections.IEnumerator enumerator = rodlInterface.GetEnumerator();
                if (enumerator != null)
                {
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            RodlOperation item = ((RodlOperation)(enumerator.Current));
                            CodeMemberMethod method = new CodeMemberMethod();
                            method.Name = item.Name;
                            method.Attributes = MemberAttributes.Public;
                            // Listing the interface in ImplementationTypes ties the stub to the
                            // matching member of the I-prefixed service interface.
                            method.ImplementationTypes.Add(
                                new CodeTypeReference("I" + service.Name));

                            type.Members.Add(method);
                            // The skeleton throws until it is filled in, which also lets it compile
                            // with a return value and out parameters.
                            method.Statements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(NotImplementedException))));

							// Parameters map by flag: In becomes a plain parameter, InOut becomes
							// ref, Out becomes out, and Result sets the return type instead of
							// adding a parameter. If there is no Result item, the method keeps the
							// CodeDOM default return type of void. Flags other than these four add
							// nothing.
							if (item.Items != null)
							{
								foreach (RodlParameter parameter in item.Items)
								{
									// Each RODL data type is resolved to a CodeDOM type reference,
									// and the same reference serves as either parameter type or
									// return type.
									var parameterType = this.ResolveDataTypeToTypeReference(parameter.DataType);
									var parameterDeclaration = new CodeParameterDeclarationExpression(parameterType, parameter.Name);
									switch (parameter.ParamFlag)
									{
										case ParamFlags.In:
											parameterDeclaration.Direction = FieldDirection.In;
											method.Parameters.Add(parameterDeclaration);
											break;
										case ParamFlags.InOut:
											parameterDeclaration.Direction = FieldDirection.Ref;
											method.Parameters.Add(parameterDeclaration);
											break;
										case ParamFlags.Out:
											parameterDeclaration.Direction = FieldDirection.Out;
											method.Parameters.Add(parameterDeclaration);
											break;
										case ParamFlags.Result:
											method.ReturnType = parameterType;
											break;
									}
								}
							}
                        }
                    }
                    finally
                    {
                        if (enumerator is IDisposable)
                        {
                            (enumerator as IDisposable).Dispose();
                        }
                    }
                }
            }

			// The class is added to the namespace only after all of its members and attributes are
			// built.
			this._codeNamespace.Types.Add(type);
		}
    }
}
