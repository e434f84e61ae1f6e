/*
 * Builds a CodeDOM compile unit with one proxy class for each event sink in a RODL library that
 * needs code generation. Each proxy derives from a base type chosen by FindAncestor and implements
 * the sink's interface, whose name is the sink name with an "I" prefix. The constructor hands
 * message, channel and targets to the base. Each generated method loads its arguments into
 * __Message, finalizes it and dispatches it through __ServerEventChannel to __EventTargets, names
 * the generated code refers to but never declares.
 */
using System;
using System.CodeDom;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Rodl.CodeGen
{
    public class CodeGen_Events : CodeGen
    {
        public override CodeCompileUnit GenerateCompileUnit(RodlLibrary library, string targetNamespace, bool fullFramework, bool awaitSupport)
        {
            CodeCompileUnit unit = new CodeCompileUnit();
            // A null or empty target namespace falls back to the library's own namespace.
            if (String.IsNullOrEmpty(targetNamespace))
                targetNamespace = library.Namespace;

            CodeNamespace sdkNamespace = new CodeNamespace(targetNamespace);
            unit.Namespaces.Add(sdkNamespace);
            sdkNamespace.Imports.Add(new CodeNamespaceImport("System"));
            sdkNamespace.Imports.Add(new CodeNamespaceImport("BranoMex.SDK"));
            sdkNamespace.Imports.Add(new CodeNamespaceImport("BranoMex.SDK.Types"));
            sdkNamespace.Imports.Add(new CodeNamespaceImport("BranoMex.SDK.Server"));
            // The fixed imports come first, then whatever namespaces the library itself uses.
            AddUsedNamespaces(sdkNamespace, library);

            // Sinks rejected by EntityNeedsCodegen emit nothing, so a library without qualifying
            // sinks yields a unit holding only the namespace and its imports.
            foreach (RodlEventSink iface in library.EventSinks)
                if (EntityNeedsCodegen(iface))
                {
                    // A sink named "Chat" yields class Chat_EventSinkProxy implementing IChat.
                    var sinkProxyClass = new CodeTypeDeclaration(iface.Name + "_EventSinkProxy");
                    sinkProxyClass.IsClass = true;
                    sinkProxyClass.BaseTypes.Add(FindAncestor(targetNamespace, iface, "BranoMex.SDK.Server.EventSinkProxy", "", "_EventSinkProxy"));
                    sinkProxyClass.BaseTypes.Add("I" + iface.Name);

                    // The attribute records the sink's name and the typeof of its interface on the
                    // generated class.
                    var attribute = new CodeAttributeDeclaration("BranoMex.SDK.Server.EventSinkProxy");
                    attribute.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression(iface.Name)));
                    attribute.Arguments.Add(new CodeAttributeArgument("EventSink", new CodeTypeOfExpression("I" + iface.Name)));
                    sinkProxyClass.CustomAttributes.Add(attribute);

                    // The generated constructor only forwards its three arguments to the base
                    // constructor in the same order.
                    var sinkProxyClassConstructor = new CodeConstructor();
                    sinkProxyClassConstructor.Attributes = MemberAttributes.Public;
                    sinkProxyClassConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IMessage), "message"));
                    sinkProxyClassConstructor.Parameters.Add(new CodeParameterDeclarationExpression("BranoMex.SDK.Server.IServerEventChannel", "channel"));
                    sinkProxyClassConstructor.Parameters.Add(new CodeParameterDeclarationExpression("BranoMex.SDK.Server.IEventTargets", "eventTargets"));
                    sinkProxyClassConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("message"));
                    sinkProxyClassConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("channel"));
                    sinkProxyClassConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("eventTargets"));
                    sinkProxyClass.Members.Add(sinkProxyClassConstructor);

                    // The override returns the sink name as a literal, and generated methods call
                    // it when they initialize each event message.
                    var sinkProxyMethodName = new CodeMemberMethod();
                    sinkProxyMethodName.Name = "__GetInterfaceName";
                    sinkProxyMethodName.ReturnType = new CodeTypeReference(typeof(string));
                    sinkProxyMethodName.Attributes = MemberAttributes.Family | MemberAttributes.Override;
                    sinkProxyMethodName.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(iface.Name)));
                    sinkProxyClass.Members.Add(sinkProxyMethodName);

                    // This override returns the interface type, which each generated method passes
                    // to DispatchEvent.
                    var sinkProxyMethodType = new CodeMemberMethod();
                    sinkProxyMethodType.Name = "__GetEventSinkType";
                    sinkProxyMethodType.ReturnType = new CodeTypeReference(typeof(Type));
                    sinkProxyMethodType.Attributes = MemberAttributes.Family | MemberAttributes.Override;
                    sinkProxyMethodType.Statements.Add(new CodeMethodReturnStatement(new CodeTypeOfExpression("I" + iface.Name)));
                    sinkProxyClass.Members.Add(sinkProxyMethodType);

                    // One public method per operation. Its return type is left unset, so it is
                    // void, and ImplementationTypes ties it to the interface member.
                    foreach (RodlOperation op in iface.DefaultInterface)
                    {
                        var sinkProxyMethod = new CodeMemberMethod();
                        sinkProxyMethod.Name = op.Name;
                        sinkProxyMethod.Attributes = MemberAttributes.Public;
                        sinkProxyMethod.ImplementationTypes.Add(new CodeTypeReference("I" + iface.Name));
                        sinkProxyClass.Members.Add(sinkProxyMethod);

                        foreach (RodlParameter param in op.Items)
                        {
                            CodeTypeReference paramType = ResolveDataTypeToTypeRef(library, param.DataType, fullFramework);
                            var methodParam = new CodeParameterDeclarationExpression(paramType, param.Name);
                            // Only In parameters are allowed. Any other flag throws and aborts
                            // generation of the whole unit, not just this sink.
                            switch (param.ParamFlag)
                            {
                                case (ParamFlags.In):
                                    methodParam.Direction = FieldDirection.In;
                                    sinkProxyMethod.Parameters.Add(methodParam);
                                    break;
                                default:
                                    throw new Exception(String.Format("Parameter type '{0}' is not supported for event sinks.", param.ParamFlag));
                            }
                        }

                        // The generated body keeps a strict order. It initializes the message with
                        // channel, interface name and operation name, writes each parameter,
                        // finalizes, then dispatches. Writes before initialization or dispatch
                        // before finalization would send an incomplete message.
                        sinkProxyMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("__Message"), "InitializeEventMessage",
                                                                                      new CodeVariableReferenceExpression("__ServerEventChannel"),
                                                                                      new CodeMethodInvokeExpression(null, "__GetInterfaceName"),
                                                                                      new CodePrimitiveExpression(op.Name)));
                        // The parameters are walked a second time, so values are written in the
                        // same order as the method signature.
                        foreach (RodlParameter param in op.Items)
                            sinkProxyMethod.Statements.Add(GetWriterFunction(library, param, fullFramework));
                        sinkProxyMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("__Message"), "FinalizeMessage"));
                        // Dispatch hands over the finished message, the sink interface type and
                        // the event targets given to the constructor.
                        sinkProxyMethod.Statements.Add(
                            new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("__ServerEventChannel"), "DispatchEvent",
                                                           new CodeVariableReferenceExpression("__Message"),
                                                           new CodeMethodInvokeExpression(null, "__GetEventSinkType"),
                                                           new CodeVariableReferenceExpression("__EventTargets")));
                    }

                    // The class is added only after all its methods are built, so a parameter-flag
                    // exception leaves no partial class in the namespace.
                    sdkNamespace.Types.Add(sinkProxyClass);
                }

            return unit;
        }
    }
}
