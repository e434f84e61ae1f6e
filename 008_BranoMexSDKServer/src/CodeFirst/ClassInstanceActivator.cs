/*
 * Turns a type's public parameterless constructor into a compiled delegate, so objects can be
 * created repeatedly without reflection on each call. ClassInstanceActivator looks up the
 * constructor once when it is built, emits a small dynamic method that runs newobj on it, and
 * keeps the resulting delegate for CreateInstance. GenericComplexTypeActivator is the concrete
 * form of that base, and GenericServiceActivator wraps one to hand out instances typed as
 * IROService.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace BranoMex.SDK.Server.CodeFirst
{
    internal abstract class ClassInstanceActivator : ITypeActivator
    {
        private delegate object CreateInstanceInvoker();

        private readonly CreateInstanceInvoker fComplexTypeActivator;

        protected ClassInstanceActivator(Type type) {
            // Finds only a public instance constructor with no parameters; a non-public one is not
            // found and leads to the exception below.
            ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor == null) {
                throw new InvalidOperationException("Provided type doesn't have a parameterless constructor: " + type.FullName);
            }

            // Compiled once here; CreateInstance then only invokes the stored delegate.
            fComplexTypeActivator = CreateConstructorDelegate(constructor, typeof(CreateInstanceInvoker)) as CreateInstanceInvoker;
        }

        public object CreateInstance()
        {
            return fComplexTypeActivator();
        }

        /// <summary>
        /// Checks that the delegate's Invoke parameters match the constructor's in count, type and
        /// order, with none declared out, then emits a method that loads each argument and calls
        /// newobj. With CreateInstanceInvoker and a parameterless constructor both lists are empty,
        /// so no check or argument load runs.
        /// </summary>
        private static Delegate CreateConstructorDelegate(ConstructorInfo constructor, Type delegateType)
        {
            if (constructor == null) {
                throw new ArgumentNullException("constructor");
            }
            if (delegateType == null) {
                throw new ArgumentNullException("delegateType");
            }

            MethodInfo delegateInfo = delegateType.GetMethod("Invoke");

            ParameterInfo[] delegateParams = delegateInfo.GetParameters();
            ParameterInfo[] constructorParams = constructor.GetParameters();

            if (delegateParams.Length != constructorParams.Length)
            {
                throw new InvalidOperationException("The delegate signature does not match that of the constructor");
            }

            for (var i = 0; i < delegateParams.Length; i++)
            {
                if (delegateParams[i].ParameterType != constructorParams[i].ParameterType || delegateParams[i].IsOut)
                {
                    throw new InvalidOperationException("The delegate signature does not match that of the constructor");
                }
            }

            // The name is the type name plus a dash-free Guid, so each emitted method gets a
            // distinct name; the return type is the constructed type, and true asks the JIT to
            // skip visibility checks.
            DynamicMethod dm = new DynamicMethod(
                string.Format("{0}__{1}", constructor.DeclaringType.Name, Guid.NewGuid().ToString().Replace("-", "")),
                constructor.DeclaringType,
                Array.ConvertAll(constructorParams, p => p.ParameterType),
                true);
            ILGenerator ilgen = dm.GetILGenerator();

            //push the contructor's arguments onto the stack to be consumed by the constructor call opcode later
            for (int i = 0; i < constructorParams.Length; i++)
            {
                if (i < 4)
                {   //optimised loads using single-byte opcodes
                    switch (i)
                    {
                        case 0: ilgen.Emit(OpCodes.Ldarg_0); break;
                        case 1: ilgen.Emit(OpCodes.Ldarg_1); break;
                        case 2: ilgen.Emit(OpCodes.Ldarg_2); break;
                        case 3: ilgen.Emit(OpCodes.Ldarg_3); break;
                    }
                }
                else
                {
                    ilgen.Emit(OpCodes.Ldarg_S, i);
                }
            }
            //call the raw constructor
            ilgen.Emit(OpCodes.Newobj, constructor);
            //return
            ilgen.Emit(OpCodes.Ret);

            return dm.CreateDelegate(delegateType);
        }
    }

    internal sealed class GenericServiceActivator : IServiceActivator
    {
        private readonly GenericComplexTypeActivator fActivator;

        public GenericServiceActivator(Type type)
        {
            fActivator = new GenericComplexTypeActivator(type);
        }

        public IROService CreateInstance()
        {
            // The as cast gives null, not an exception, when the created object does not implement
            // IROService.
            return fActivator.CreateInstance() as IROService;
        }
    }

    internal sealed class GenericComplexTypeActivator : ClassInstanceActivator
    {
        public GenericComplexTypeActivator(Type type)
            : base(type)
        {
        }
    }
}
