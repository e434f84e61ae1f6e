/*
 * Emits, at run time, a class that derives from a given InterfaceProxy subclass and implements a
 * given interface. CreateProxy validates both types and defines the class in this builder's
 * dynamic module. It then copies every base constructor and walks the interface and its inherited
 * interfaces. For each method it emits a body that boxes the arguments into an object array and
 * calls TryInvoke with the declaring interface and the method name. Proxied methods must be
 * non-generic and return void, and their names must be unique across all the walked interfaces.
 * IDisposable is skipped because the base class already implements it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace BranoMex.SDK.Server.CodeFirst
{
	sealed class InterfaceProxyBuilder : IInterfaceProxyBuilder
	{
		readonly ModuleBuilder _moduleBuilder;

		public InterfaceProxyBuilder()
		{
			// A fresh Guid in the name gives each builder its own assembly; Run access means it
			// lives only in memory and cannot be saved.
			var assemblyName = "InterfaceProxy_" + Guid.NewGuid();
			var assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(assemblyName), AssemblyBuilderAccess.Run);

			_moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName);
		}

		public Type CreateProxy(Type interfaceType, Type implementationType)
		{
			if (interfaceType == null)
				throw new ArgumentNullException("interfaceType");

			if (implementationType == null)
				throw new ArgumentNullException("implementationType");

			if (!typeof(InterfaceProxy).IsAssignableFrom(implementationType))
				throw new ArgumentException("implementationType should be inherited from BranoMex.SDK.Server.CodeFirst.InterfaceProxy");

			// The type is named after the interface, so a second CreateProxy for the same
			// interface on one builder asks the module for a name it already holds, which
			// ModuleBuilder rejects.
			var typeBuilder = _moduleBuilder.DefineType(interfaceType.FullName + "+Proxy", TypeAttributes.Public);

			typeBuilder.SetParent(implementationType);
			typeBuilder.AddInterfaceImplementation(interfaceType);

			ImplementConstructors(implementationType, typeBuilder);

			ImplementInterfaceMethods(interfaceType, typeBuilder, new List<Type> { interfaceType }, new List<string>());

			return typeBuilder.CreateType();
		}

		private void ImplementConstructors(Type baseClass, TypeBuilder typeBuilder)
		{
			// Non-public constructors are included and each one is republished as public, so the
			// proxy can be created with any argument list the base accepts.
			var constructors = baseClass.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			if (constructors != null)
				foreach (var c in constructors)
				{
					var parameters = c.GetParameters();
					var types = new Type[parameters.Length];
					for (var i = 0; i < parameters.Length; i++)
						types[i] = parameters[i].ParameterType;

					var cb = typeBuilder.DefineConstructor(MethodAttributes.Public, c.CallingConvention, types);

					for (var i = 0; i < parameters.Length; i++)
						cb.DefineParameter(i + 1, parameters[i].Attributes, parameters[i].Name);
					
					var ilgen = cb.GetILGenerator();

					ilgen.Emit(OpCodes.Nop);
					// The body loads this, then arguments 1 to n, and calls the matching base
					// constructor, forwarding the arguments unchanged.
					ilgen.Emit(OpCodes.Ldarg_0);
					for (var i = 1; i <= parameters.Length; i++)
					{
						ilgen.Emit(OpCodes.Ldarg, (short)i);
					}
					ilgen.Emit(OpCodes.Call, c);
					ilgen.Emit(OpCodes.Ret);
				}
		}

		private void ImplementInterfaceMethods(Type interfaceType, TypeBuilder builder, List<Type> implementedInterfaces, List<string> implementedMethods)
		{
			if (interfaceType == typeof(IDisposable))
				return;

			// The interface's own methods come first, then each inherited interface is walked
			// recursively. The shared list stops a base reached by two paths from being
			// implemented twice, which would otherwise trip the duplicate-name check.
			ImplementInterfaceMethods(interfaceType, builder, implementedMethods);

			var interfaceInterfaces = interfaceType.GetInterfaces();
			if (interfaceInterfaces != null)
				foreach (var interfaceInterface in interfaceInterfaces)
				{
					if (implementedInterfaces.Contains(interfaceInterface))
						continue;

					ImplementInterfaceMethods(interfaceInterface, builder, implementedInterfaces, implementedMethods);

					implementedInterfaces.Add(interfaceInterface);
				}
		}
		
		private void ImplementInterfaceMethods(Type interfaceType, TypeBuilder builder, List<string> implementedMethods)
		{
			var methods = interfaceType.GetMethods();

			if (methods != null)
				foreach (var method in methods)
				{
					var name = method.Name;

					// The check runs on names alone, so two overloads in one interface also fail
					// here, as well as a name repeated in another interface.
					if (implementedMethods.Contains(name))
						throw new NotSupportedException("Method " + name + " is defined in more than one interface");

					implementedMethods.Add(name);

					if (method.IsGenericMethod)
						throw new NotSupportedException("Method " + name + " is generic");

					if (method.ReturnType != typeof(void))
						throw new NotSupportedException("Method " + name + " has result type set while EventSink methods cannot return anything");

					var parameters = method.GetParameters();

					var types = new Type[parameters.Length];

					for (var i = 0; i < parameters.Length; i++)
						types[i] = parameters[i].ParameterType;

					var methodBuilder = builder.DefineMethod(
						method.Name,
						MethodAttributes.Virtual | MethodAttributes.Family | MethodAttributes.FamORAssem,
						method.ReturnType,
						types
					);

					ImplementInterfaceMethod(methodBuilder, method);
					
					// The override binds the emitted method to the interface slot explicitly, so
					// the method itself does not need public accessibility.
					builder.DefineMethodOverride(methodBuilder, method);
				}
		}

		private void ImplementInterfaceMethod(MethodBuilder methodBuilder, MethodInfo methodInfo)
		{
			var ilgen = methodBuilder.GetILGenerator();

			// Local 0 holds the declaring type, local 1 the argument list and local 3 the
			// TryInvoke result.
			ilgen.DeclareLocal(typeof(Type), true);
			ilgen.DeclareLocal(typeof(List<object>), true);
			ilgen.DeclareLocal(typeof(object), true);
			ilgen.DeclareLocal(typeof(bool), true);

			// ldtoken plus GetTypeFromHandle loads the interface that declares this method. For a
			// method inherited from a base interface, that is the base, not the outer interface.
			ilgen.Emit(OpCodes.Ldtoken, methodInfo.DeclaringType);
			ilgen.EmitCall(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"), null);
			ilgen.Emit(OpCodes.Stloc_0);

			ilgen.Emit(OpCodes.Newobj, typeof(List<object>).GetConstructor(new Type[] {}));
			ilgen.Emit(OpCodes.Stloc_1);

			var parameters = methodInfo.GetParameters();

			// Each argument is appended to the list, boxed when it is a value type; for (int a,
			// string b) the list becomes [boxed a, b] before ToArray.
			for (var i = 0; i < parameters.Length; i++)
			{
				ilgen.Emit(OpCodes.Ldloc_1);
				ilgen.Emit(OpCodes.Ldarg, (short)(i + 1));
				if (parameters[i].ParameterType.IsValueType)
					ilgen.Emit(OpCodes.Box, parameters[i].ParameterType);
				ilgen.EmitCall(OpCodes.Callvirt, typeof(List<object>).GetMethod("Add"), null);
			}

			ilgen.Emit(OpCodes.Ldarg_0);
			ilgen.Emit(OpCodes.Ldloc_0);
			ilgen.Emit(OpCodes.Ldstr, methodBuilder.Name);
			ilgen.Emit(OpCodes.Ldloc_1);
			ilgen.EmitCall(OpCodes.Callvirt, typeof(List<object>).GetMethod("ToArray"), null);
			// This is a virtual call, so the subclass's TryInvoke override runs. Its bool is
			// parked in local 3 and dropped, since every proxied method returns void.
			ilgen.EmitCall(OpCodes.Callvirt, typeof(InterfaceProxy).GetMethod("TryInvoke", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance), null);
			ilgen.Emit(OpCodes.Stloc_3);

			ilgen.Emit(OpCodes.Ret);
		}
	}
}
