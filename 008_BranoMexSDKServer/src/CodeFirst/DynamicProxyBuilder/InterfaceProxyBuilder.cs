/*
 * Builds, at run time, a class that derives from a given InterfaceProxy subclass and implements a
 * given interface. Each generated interface method packs its arguments into an object array and
 * calls the base class's TryInvoke with the method's declaring interface type and the method name.
 * The generated constructors copy the base class's constructors and forward to them. The interface
 * and all its inherited interfaces are walked recursively, except IDisposable, and every method
 * must be void, non-generic and have a name unique across that whole tree.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace BranoMex.SDK.Server.CodeFirst.DynamicProxyBuilder
{
    internal class InterfaceProxyBuilder : IInterfaceProxyBuilder
    {
        /// <summary>
        /// All proxy types created by one builder instance go into this single module; the Guid
        /// makes each builder's assembly name distinct.
        /// </summary>
        private readonly ModuleBuilder _moduleBuilder;

        public InterfaceProxyBuilder()
        {
            var assemblyName = "InterfaceProxy_" + Guid.NewGuid();
            var assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(assemblyName),
                AssemblyBuilderAccess.RunAndSave);
            this._moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName, assemblyName + ".dll");
        }

        /// <summary>
        /// Returns a new type that derives from implementationType and implements interfaceType.
        /// The parent and interface are set before constructors and methods are emitted, and
        /// CreateType finalizes the type so it can no longer be changed.
        /// </summary>
        public virtual Type CreateProxy(Type interfaceType, Type implementationType)
        {
            if (interfaceType == null) throw new ArgumentNullException("interfaceType");
            if (implementationType == null) throw new ArgumentNullException("implementationType");

            // The generated method bodies call TryInvoke, which is looked up on InterfaceProxy, so
            // the parent class has to derive from it.
            if (!typeof (InterfaceProxy).IsAssignableFrom(implementationType))
                throw new ArgumentException(
                    "implementationType should be inherited from BranoMex.SDK.Server.CodeFirst.InterfaceProxy");

            var typeBuilder = this._moduleBuilder.DefineType(interfaceType.FullName + "+Proxy", TypeAttributes.Public);

            typeBuilder.SetParent(implementationType);

            typeBuilder.AddInterfaceImplementation(interfaceType);

            ImplementConstructors(implementationType, typeBuilder);

            // The root interface starts out as visited, and one shared name list across the whole
            // interface tree is what lets duplicate method names be detected.
            ImplementInterfaceMethods(interfaceType, typeBuilder, new List<Type>() {interfaceType}, new List<string>());

            return typeBuilder.CreateType();
        }

        /// <summary>
        /// For each instance constructor of the base class, public or not, a public constructor
        /// with the same parameter types is emitted that only passes its arguments on. For example,
        /// a base constructor (string, int) gets a proxy constructor that loads this, argument 1
        /// and argument 2, then calls the base constructor.
        /// </summary>
        private void ImplementConstructors(Type baseClass, TypeBuilder typeBuilder)
        {
            foreach (var constructorInfo in baseClass.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var parameters = constructorInfo.GetParameters();
                var types = new Type[parameters.Length];
                for(int i = 0; i < parameters.Length; i++)
                    types[i] = parameters[i].ParameterType;

                var builder = typeBuilder.DefineConstructor(MethodAttributes.Public, constructorInfo.CallingConvention, types);

                for (int i = 0; i < parameters.Length; i++)
                    builder.DefineParameter(i + 1, parameters[i].Attributes, parameters[i].Name);

                var generator = builder.GetILGenerator();
                generator.Emit(OpCodes.Nop);
                generator.Emit(OpCodes.Ldarg_0);
                // Argument 0 is this, so the real parameters are arguments 1 to n.
                for(int i = 1; i <= parameters.Length; i++)
                    generator.Emit(OpCodes.Ldarg, (short)i);

                generator.Emit(OpCodes.Call, constructorInfo);
                generator.Emit(OpCodes.Ret);
            }
        }

        private void ImplementInterfaceMethods(Type interfaceType, TypeBuilder builder, List<Type> implementedInterfaces, List<string> implementedMethods)
        {
            // IDisposable interface is skipped
            if (interfaceType == typeof(IDisposable))
                return;

            // The interface's own methods are emitted first, then those of the interfaces it
            // inherits; an interface already in the list is not visited again.
            ImplementInterfaceMethods(interfaceType, builder, implementedMethods);

            foreach (Type subInterface in interfaceType.GetInterfaces())
            {
                if (!implementedInterfaces.Contains(subInterface))
                {
                    ImplementInterfaceMethods(subInterface, builder, implementedInterfaces, implementedMethods);
                    implementedInterfaces.Add(subInterface);
                }
            }
        }
        /// <summary>
        /// Because names are compared without their signatures, overloads are also rejected. A name
        /// is recorded before the generic and return-type checks run, so any failure aborts the
        /// whole CreateProxy call.
        /// </summary>
        private void ImplementInterfaceMethods(Type interfaceType, TypeBuilder builder, List<string> implementedMethods)
        {
            var methods = interfaceType.GetMethods();

            foreach (var method in methods)
            {
                string methodName = method.Name;

                if (implementedMethods.Contains(methodName))
                    throw new NotSupportedException("Method " + methodName + " is defined in more than one interface");

                implementedMethods.Add(methodName);

                // interface method cannot be generic
                if (method.IsGenericMethod)
                    throw new NotSupportedException("Method " + methodName + " is generic");

                // interface should not have any return type
                if (method.ReturnType != typeof (void))
                    throw new NotSupportedException("Method " + methodName + " has result type set while EventSink methods cannot return anything");

                // get types of method arguments
                var parameters = method.GetParameters();
                var types = new Type[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    types[i] = parameters[i].ParameterType;

                // generate new method *overriding* interface method
                var methodBuilder = builder.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Virtual, method.ReturnType, types);

                // generate method content
                ImplementInterfaceMethod(methodBuilder, method);

                // association between both methods(overriding and overriden) to be able to call it via the interface
                builder.DefineMethodOverride(methodBuilder, method);
            }
        }

        /// <summary>
        /// For void M(int x, string s) declared on IFoo, the emitted body is
        /// this.TryInvoke(typeof(IFoo), "M", new object[] { x, s }), with x boxed first.
        /// </summary>
        private void ImplementInterfaceMethod(MethodBuilder methodBuilder, MethodInfo methodInfo)
        {
            var generator = methodBuilder.GetILGenerator();

            // declare local variables:
            generator.DeclareLocal(typeof (Type), true);                //local:0
            generator.DeclareLocal(typeof (List<object>), true);        //local:1
            generator.DeclareLocal(typeof (object), true);              //local:2
            generator.DeclareLocal(typeof (bool), true);                //local:3

            // get type of interface upon which this method is defined.
            generator.Emit(OpCodes.Ldtoken, methodInfo.DeclaringType);
            // The type used is the method's declaring type, so a method inherited from a base
            // interface reports that base interface rather than the root interface.
            generator.EmitCall(OpCodes.Call, typeof (Type).GetMethod("GetTypeFromHandle"), null);
            generator.Emit(OpCodes.Stloc_0);

            // container to hold method parameters
            generator.Emit(OpCodes.Newobj, typeof(List<object>).GetConstructor(new Type[0]));
            generator.Emit(OpCodes.Stloc_1);

            // fill container with method parameters
            var parameters = methodInfo.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                // add parameters in the container. Boxing value types
                generator.Emit(OpCodes.Ldloc_1);
                generator.Emit(OpCodes.Ldarg, (short)(i + 1));
                // List<object>.Add takes object, so value types must be boxed, while references
                // are pushed as they are.
                if (parameters[i].ParameterType.IsValueType)
                    generator.Emit(OpCodes.Box, parameters[i].ParameterType);
                
                generator.EmitCall(OpCodes.Callvirt, typeof (List<object>).GetMethod("Add"), null);
            }

            // we push on this stack all parameters of InvokeMethod
            // that is we push: "this", InterfaceType:Type, methodName:string, parameters:List<object>.ToArray()
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldloc_0);
            // The name passed is the interface method's own name, since the builder was defined
            // with that name.
            generator.Emit(OpCodes.Ldstr, methodBuilder.Name);
            generator.Emit(OpCodes.Ldloc_1);
            // ToArray turns the list into the object array that becomes TryInvoke's last argument.
            generator.EmitCall(OpCodes.Callvirt, typeof (List<object>).GetMethod("ToArray"), null);

            // invoke the method "this"."TryInvoke"(InterfaceType, methodName, params);
            // the return value is stored and not used.
            generator.EmitCall(OpCodes.Callvirt, typeof (InterfaceProxy).GetMethod("TryInvoke", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null);
            // TryInvoke's result is stored in local 3 and then ignored, which leaves the stack
            // empty before the void return.
            generator.Emit(OpCodes.Stloc_3);

            // close method.
            generator.Emit(OpCodes.Ret);
        }
    }
}
