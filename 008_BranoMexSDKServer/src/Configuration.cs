/*
 * Builds a RODL library from CodeFirst service types once per application and registers its
 * contents with the server engine. Load fills in a default name and namespace, creates the single
 * instance and calls RegisterServices. That method builds the library, registers it as a RODL
 * provider and validates it. It then registers services with their activators and invokers, event
 * sinks with proxy classes, and complex types with activators. When the built library has no
 * services, nothing is registered and the instance stays unloaded, so Load may be called again;
 * after a successful load, any further call throws.
 */
using System;
using System.Collections.Generic;
using BranoMex.SDK.Rodl;
using BranoMex.SDK.Server.CodeFirst;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Linq;
using BranoMex.SDK.Exceptions;
using System.Linq.Expressions;

namespace BranoMex.SDK.Server
{
    [ServerConfiguration]
    public sealed class Configuration
    {
        private static Configuration fInstance;

        private bool fIsLoaded = false;

        public static bool Loaded { get { return fInstance != null && fInstance.fIsLoaded; } }

        /// <summary>
        /// Passes a null name and namespace to the two-string overload.
        /// </summary>
        public static void Load()
        {
            Load(null, null);
        }

        public static void Load(string rodlName, string rodlNamespace, params Type[] serviceTypes)
        {
            // Only empty values are filled from the first listed type: for a type in assembly
            // MyServices and namespace My.Api, Load(null, "", t) uses the name MyServices and the
            // namespace My.Api.
            if (serviceTypes.Length > 0)
            {
                if (string.IsNullOrEmpty(rodlName))
                    rodlName = serviceTypes[0].Assembly.GetName().Name;

                if (string.IsNullOrEmpty(rodlNamespace))
                    rodlNamespace = serviceTypes[0].Namespace;
            }

            Load(rodlName, rodlNamespace);
        }

        public static void Load(string rodlName, string rodlNamespace)
        {
            if (fInstance == null)
                fInstance = new Configuration();

            fInstance.RegisterServices(rodlName, rodlNamespace);
        }

        private Configuration()
        {
            fIsLoaded = false;
        }

        private void RegisterServices(string rodlName, string rodlNamespace)
        {
            if (fIsLoaded)
                throw new InvalidOperationException("Application-wide CodeFirst services configuration cannot be loaded twice");

            var builder = CreateRodlBuilder(rodlName, rodlNamespace);
            builder.BuildRodl();

            var library = builder.GetLibrary();
            var services = builder.GetServices();
            var eventSinks = builder.GetEventSinks();
            var complexTypes = builder.GetComplexTypes();

            // A library without services is not treated as CodeFirst, so the method returns before
            // registering anything or setting fIsLoaded.
            if (!IsCodeFirstRodl(library))
                return;

            // The provider is registered before validation, which reads
            // RodlResource.GetSystemRodl().
            RegisterRodl(library);
            ValidateRodl();
            RegisterServices(library.Name, services);
            RegisterEventSinks(library.Name, eventSinks);
            RegisterComplexTypes(complexTypes);

            fIsLoaded = true;
        }

        private void RegisterServices(string libraryName, IDictionary<Type, RodlTypeDefinition> services)
        {
            if (services != null)
            {
                foreach (var service in services)
                {
                    var serviceType = service.Key;
                    var serviceDefinition = service.Value;
                    // Abstract services, and those that name their own invoker class, are not
                    // registered here.
                    if (serviceDefinition.IsAbstract || serviceDefinition.InvokerClass != null)
                        continue;

                    // A definition's ActivatorClass, when set, is created through its
                    // parameterless constructor and must implement IServiceActivator, or the cast
                    // throws.
                    var activator = serviceDefinition.ActivatorClass == null
                        ? ServiceActivatorFactory.Create(serviceType)
                        : (IServiceActivator) Activator.CreateInstance(serviceDefinition.ActivatorClass);

                    var methodList = new List<RodlMethodInfo>(serviceDefinition.Methods);
                    var baseType = serviceType;
                    RodlTypeDefinition baseServiceDefinition;
                    // Walks up the class chain, adding the methods of each base type that is also
                    // a listed service without an invoker class. For C : B : A where only B has an
                    // InvokerClass, the list holds C's methods and the loop stops at B, leaving
                    // B's definition in baseServiceDefinition; a base that is not listed ends the
                    // walk with it null.
                    while (true)
                    {
                        baseType = baseType.BaseType;
                        baseServiceDefinition = null;
                        if (baseType == null)
                            break;

                        if (!services.TryGetValue(baseType, out baseServiceDefinition))
                            break;

                        if (baseServiceDefinition == null)
                            break;

                        if (baseServiceDefinition.InvokerClass != null)
                            break;

                        methodList.AddRange(baseServiceDefinition.Methods);
                    }

                    IServiceInvoker serviceInvoker =
                        new DynamicServiceInvoker(libraryName, serviceDefinition.Name, methodList);
                    // Methods not found by the dynamic invoker fall back to the static invoker of
                    // the base class that stopped the walk.
                    if (baseServiceDefinition != null && baseServiceDefinition.InvokerClass != null)
                        serviceInvoker = new CompositeServiceInvoker(serviceInvoker,
                            new StaticServiceInvoker(baseServiceDefinition.InvokerClass));

                    Engine.ServiceManager.RegisterService(serviceDefinition.Name, serviceType, activator, serviceInvoker);
                }
            }
        }

        #region Steps

        private DynamicRodlBuilder CreateRodlBuilder(string rodlName, string rodlNamespace)
        {
            return new DynamicRodlBuilder(rodlName, rodlNamespace);
        }

        private bool IsCodeFirstRodl(RodlLibrary library)
        {
            return library.Services.Count > 0;
        }

        /// <summary>
        /// Validates the RODL returned by RodlResource.GetSystemRodl() and throws
        /// RodlValidationException listing every error, except duplicate type declarations and
        /// uninitialized struct members of abstract service parameters reported on structs.
        /// </summary>
        private void ValidateRodl()
        {
            // Load system entities into temporary RODL to prevent exceptions if RODL contains custom exceptions
            var systemRodl = new RodlLibrary(RodlResource.GetSystemRodl());
            var validationErrors = new List<ValidationError>();
            systemRodl.Validate(validationErrors, true);
            if (validationErrors.Count == 0)
                return;

            var errors = new List<string>(validationErrors.Count);
            foreach (var error in validationErrors)
            {
                // Duplicate type declaration is error, and we don't want to change API to present possible solution, so we ignore it
                if (error.ErrorType == ValidationErrorType.DuplicateTypeDeclaration)
                    continue;
                if (error.ErrorType == ValidationErrorType.UninitializedStructMemberOfAbstractServiceParameter &&
                    error.RodlEntity is RodlStruct)
                    continue;

                errors.Add(error.ToString());
            }

            if (errors.Count == 0)
                return;

            // Under a debugger, the failing RODL is saved as ServerRodl.rodl next to the entry
            // assembly; any error while saving is swallowed, so the validation exception below is
            // still thrown.
            if (Debugger.IsAttached)
            {
                try
                {
                    var directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        directory = Path.Combine(directory, "ServerRodl.rodl");
                        systemRodl.SaveToFile(directory, false);
                    }
                }
            
                catch (Exception)
                {
                }
            }

            
            throw new RodlValidationException(
                "Generated RODL doesn't pass validation. Check Details property for detailed errors list", errors);
        }

        private void RegisterRodl(RodlLibrary library)
        {
            RodlResource.RegisterRodlProvider(new SimpleRodlProvider(library));
        }


        private void RegisterEventSinks(string libraryName, IDictionary<Type, RodlTypeDefinition> eventSinks)
        {
            var proxyBuilder = new InterfaceProxyBuilder();

            if (eventSinks != null)
            {
                foreach (var eventSink in eventSinks)
                {
                    var eventSinkInterface = eventSink.Key;
                    var eventSinkDefinition = eventSink.Value;

                    // The definition is placed in the static table, where the proxy's TryInvoke
                    // finds it by interface type.
                    DynamicEventSinkProxy.Register(eventSinkInterface, eventSinkDefinition);

                    // One proxy class derived from DynamicEventSinkProxy is built for each sink
                    // interface and registered with EventSinkManager.
                    var proxyType = proxyBuilder.CreateProxy(eventSinkInterface, typeof (DynamicEventSinkProxy));
                    EventSinkManager.RegisterEventSinkProxyClass(eventSinkInterface, proxyType);
                }
            }
        }

        private void RegisterComplexTypes(IDictionary<Type, RodlStruct> complexTypes)
        {
            if (complexTypes != null)
            {
                foreach (var complexType in complexTypes)
                {
                    var type = complexType.Key;
                    var complexTypeDefinition = complexType.Value;

                    // Each type is added with an activator that ComplexTypeActivatorFactory makes
                    // from the type and its struct's Abstract flag.
                    TypeManager.AddType(type, ComplexTypeActivatorFactory.Create(type, complexTypeDefinition.Abstract));
                }

            }
        }

        #endregion
    }
}
