/*
 * Reflects over a set of assemblies and builds a RODL library that describes the code-first
 * services, event sinks, structs, enums, arrays and exceptions found in them. BuildRodl fixes the
 * order of work: it creates the library, runs extraction passes that fill the builder's
 * dictionaries and lists, then copies those into the library and finally settles the namespace.
 * Extraction is recursive. Ancestors are pulled in through BaseType or base interfaces, and every
 * parameter, result or property type goes through ParseType, which registers the structs, enums
 * and arrays it meets as a side effect. The dictionaries act as caches keyed by CLR type or RODL
 * name, so each type yields one entity however often it is reached. The public getters refuse to
 * run until BuildRodl has created the library.
 */
namespace BranoMex.SDK.Server.CodeFirst {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Xml;
	using BranoMex.SDK.Exceptions;
	using BranoMex.SDK.Helpers;
	using BranoMex.SDK.Rodl;
	using BranoMex.SDK.Types;

	/// <summary>
	/// The fields carry state from one pass to the next. Extraction fills them, and the Add methods
	/// later read the same collections back into _rodlLibrary.
	/// </summary>
	public sealed class DynamicRodlBuilder {
		#region Fields

		private const string DEFAULT_RODL_NAME = "RemoteServer";
		private const string DEFAULT_RODL_NAMESPACE = "DynamicRODL";
		/// <summary>
		/// The placeholder receives the entity kind from GetDefaultObsoleteMessage, giving for
		/// example "This method is marked as obsolete".
		/// </summary>
		private const string TEMPLATE_OBSOLETE_MESSAGE = "This {0} is marked as obsolete";
		/// <summary>
		/// Stays null until CreateLibrary runs, and the getters use that null as their "not built
		/// yet" test.
		/// </summary>
		private RodlLibrary _rodlLibrary;
		private readonly string _rodlName;
		private readonly string _rodlNamespace;
		/// <summary>
		/// Maps a CLR type to a RODL type name. ParseType handles string and decimal before it
		/// consults this map.
		/// </summary>
		private readonly IDictionary<Type, string> _primitiveTypes;
		/// <summary>
		/// Lets the StreamAs attribute pick a RODL string type for a string value.
		/// </summary>
		private readonly IDictionary<StreamingFormat, string> _stringTypes;
		/// <summary>
		/// Keyed by the RODL element type name, not by CLR type, so every int[] anywhere shares one
		/// "IntegerArray" entity.
		/// </summary>
		private readonly IDictionary<string, RodlArray> _arrayTypes;
		private readonly IDictionary<Type, RodlEnum> _enumTypes;
		private readonly IDictionary<Type, RodlStruct> _complexTypes;
		/// <summary>
		/// Holds types that declare their own WriteComplex or ReadComplex. These are referenced by
		/// name only and never emitted as structs. The keys also seed ExtractInheritedComplexTypes.
		/// </summary>
		private readonly IDictionary<Type, string> _baseComplexTypes;		// Names of base complex types for user-defined ones
		private readonly IList<RodlService> _rodlServices;
		/// <summary>
		/// Holds every service type reached, including ancestors that are not code-first and so get
		/// no RodlService. IsMethodDefinedInBaseTypes searches this map to find published base
		/// classes.
		/// </summary>
		private readonly IDictionary<Type, RodlTypeDefinition> _services;	
		private readonly IList<RodlEventSink> _rodlEventSinks;
		/// <summary>
		/// Holds every sink interface reached. _rodlEventSinks holds only those that produced a
		/// RodlEventSink entity.
		/// </summary>
		private readonly IDictionary<Type, RodlTypeDefinition> _eventSinks;
		private readonly IDictionary<Type, RodlException> _exceptions;
		/// <summary>
		/// Seeded with ServerException by ExtractExceptions. Types marked Remotable are added here
		/// as they are found.
		/// </summary>
		private readonly IDictionary<Type, string> _baseExceptions;			// Names of base exceptions for user-defined ones
		private readonly GuidGenerator _guidGenerator;

		#endregion

		#region Constructor

		/// <summary>
		/// The namespace is run through ClearIdentifier here. When it ends up empty, CreateLibrary
		/// uses the default and AdjustRodlNamespace may replace it later. The type maps are loaded
		/// now so ParseType works during every later pass.
		/// </summary>
		public DynamicRodlBuilder(string rodlName, string rodlNamespace) {
			_guidGenerator = new GuidGenerator();
			_rodlName = rodlName;
			_rodlNamespace = StringHelpers.ClearIdentifier(rodlNamespace, true);
			_primitiveTypes = new Dictionary<Type, string>(16);
			_stringTypes = new Dictionary<StreamingFormat, string>(4);
			_arrayTypes = new Dictionary<string, RodlArray>();
			_enumTypes = new Dictionary<Type, RodlEnum>();
			_complexTypes = new Dictionary<Type, RodlStruct>();
			_baseComplexTypes = new Dictionary<Type, string>();
			_rodlServices = new List<RodlService>();
			_services = new Dictionary<Type, RodlTypeDefinition>();
			_rodlEventSinks = new List<RodlEventSink>();
			_eventSinks = new Dictionary<Type, RodlTypeDefinition>();
			_exceptions = new Dictionary<Type, RodlException>();
			_baseExceptions = new Dictionary<Type, string>();
			LoadPrimitiveTypes();
			LoadStringTypes();
		}

		#endregion

		#region Types

		/// <summary>
		/// A private marker type that no value ever has. It exists only as a key in
		/// _primitiveTypes, so ParseType can return "Currency" for a decimal whose streaming format
		/// is Currency.
		/// </summary>
		private sealed class Currency {}

		#endregion

		#region Supportive methods

		/// <summary>
		/// string is mapped here too, but ParseType returns before this lookup for strings. object
		/// maps to "Variant".
		/// </summary>
		private void LoadPrimitiveTypes() {
			_primitiveTypes.Add(typeof(Binary), "Binary");
			_primitiveTypes.Add(typeof(bool), "Boolean");
			_primitiveTypes.Add(typeof(Currency), "Currency");
			_primitiveTypes.Add(typeof(DateTime), "DateTime");
			_primitiveTypes.Add(typeof(decimal), "Decimal");
			_primitiveTypes.Add(typeof(double), "Double");
			_primitiveTypes.Add(typeof(Guid), "Guid");
			_primitiveTypes.Add(typeof(long), "Int64");
			_primitiveTypes.Add(typeof(int), "Integer");
			_primitiveTypes.Add(typeof(string), "Utf8String");
			_primitiveTypes.Add(typeof(XmlNode), "Xml");
			_primitiveTypes.Add(typeof(XsDateTime), "XsDateTime");
			_primitiveTypes.Add(typeof(Object), "Variant");
		}

		/// <summary>
		/// Default and Utf8 both give "Utf8String". ParseType falls back to the Default entry for
		/// any format not listed.
		/// </summary>
		private void LoadStringTypes() {
			_stringTypes.Add(StreamingFormat.Ansi, "AnsiString");
			_stringTypes.Add(StreamingFormat.Utf8, "Utf8String");
			_stringTypes.Add(StreamingFormat.Unicode, "WideString");
			_stringTypes.Add(StreamingFormat.Default, "Utf8String");
		}

		#endregion

		#region GetterSetter methods or functions

		/// <summary>
		/// Scans the assemblies returned by ReflectionHelpers.GetUserAssemblies(true).
		/// </summary>
		public void BuildRodl() {
			BuildRodl(ReflectionHelpers.GetUserAssemblies(true));
		}

		/// <summary>
		/// Services and event sinks are extracted first so their signatures fill the struct caches.
		/// ExtractInheritedComplexTypes then uses those known structs to find subclasses that no
		/// signature names. The Add steps come only after every extraction, because ParseType can
		/// register arrays, enums or structs at any point. A null collection still yields an empty,
		/// named library.
		/// </summary>
		public void BuildRodl(ICollection<Assembly> assembliesToScan) {
			CreateLibrary();
			ExtractServices(assembliesToScan);
			ExtractEventSinks(assembliesToScan);
			ExtractInheritedComplexTypes(assembliesToScan);
			ExtractExceptions(assembliesToScan);
			AddRodlArrayTypes();
			AddRodlEnumTypes();
			AddRodlComplexTypes();
			AddRodlServices();
			AddRodlEventSinks();
			AddRodlExceptions();
			AdjustRodlNamespace();
		}

		public RodlLibrary GetLibrary() {
			if (_rodlLibrary == null) {
				throw new InvalidOperationException("RODL Library should be built before it can be accessed");
			}
			return _rodlLibrary;
		}

		/// <summary>
		/// Returns the live map, which also holds non-code-first services and ancestors, each with
		/// the methods recorded for it.
		/// </summary>
		public IDictionary<Type, RodlTypeDefinition> GetServices() {
			if (_rodlLibrary == null) {
				throw new InvalidOperationException("RODL Library should be built before its Services can be accessed");
			}
			return _services;
		}

		public IDictionary<Type, RodlTypeDefinition> GetEventSinks() {
			if (_rodlLibrary == null) {
				throw new InvalidOperationException("RODL Library should be built before its Event Sinks can be accessed");
			}
			return _eventSinks;
		}

		public IDictionary<Type, RodlStruct> GetComplexTypes() {
			if (_rodlLibrary == null) {
				throw new InvalidOperationException("RODL Library should be built before its Event Sinks can be accessed");
			}
			return _complexTypes;
		}

		private void ExtractServices(ICollection<Assembly> assemblies) {
			if (assemblies != null) {
				foreach (Assembly assembly in assemblies) {
					ExtractServices(assembly);
				}
			}
		}

		/// <summary>
		/// Only types that pass IsCodeFirstService start an extraction. Their ancestors are reached
		/// through the recursion in ExtractService.
		/// </summary>
		private void ExtractServices(Assembly assembly) {
			IEnumerable<Type> exportedTypes = ReflectionHelpers.GetExportedTypes(assembly);
			if (exportedTypes != null) {
				foreach (var type in exportedTypes) {
					if (!IsCodeFirstService(type)) {
						continue;
					}
					ExtractService(type);
				}
			}
		}

		/// <summary>
		/// Returns the RODL name, which the derived service uses as its AncestorName. Reaching the
		/// root Service class returns "", which ends the chain. The cache check means a type
		/// reached both by the scan and as an ancestor is processed only once.
		/// </summary>
		private string ExtractService(Type serviceType) {
			if (serviceType == typeof(Service)) {
				return "";
			}

			if (_services.ContainsKey(serviceType)) {
				return _services[serviceType].Name;
			}

			// Scanned types always carry the attribute, because IsCodeFirstService requires it. So
			// this throw fires for an ancestor class reached through BaseType that lacks the
			// attribute.
			ServiceAttribute serviceAttribute = TypeHelpers.GetCustomAttribute<ServiceAttribute>(serviceType, false);
			if (serviceAttribute == null) {
				throw new ServerSetupException("Service attribute is not set for the class " + serviceType.FullName);
			}

			// Only a null Name falls back to the CLR name. An empty Name is kept as it is.
			string serviceName = serviceAttribute.Name ?? serviceType.Name;
			Guid serviceId = _guidGenerator.Generate(serviceName);
			// An explicit ServiceId is parsed as a Guid, and a malformed string makes the Guid
			// constructor throw. Otherwise the ID is generated from the name plus "!Interface", so
			// "Orders" uses "Orders!Interface".
			Guid defaultInterfaceId = String.IsNullOrEmpty(serviceAttribute.ServiceId) ? _guidGenerator.Generate(serviceName + "!Interface") : new Guid(serviceAttribute.ServiceId);
			bool isAbstract = IsAbstractEntity(serviceType);

			var serviceDefinition = new RodlTypeDefinition(serviceName);
			serviceDefinition.ActivatorClass = serviceAttribute.ActivatorClass;
			serviceDefinition.InvokerClass = serviceAttribute.InvokerClass;
			serviceDefinition.IsAbstract = isAbstract;
			// The definition is registered before the IsCodeFirstService check. So a
			// non-code-first ancestor still appears in _services and supplies its name as
			// AncestorName, but it gets no RODL entity.
			_services.Add(serviceType, serviceDefinition);

			if (!serviceAttribute.IsCodeFirstService) {
				return serviceName;
			}

			var service = new RodlService();
			service.EntityID = serviceId;
			service.Name = serviceName;
			service.Abstract = isAbstract;
			// The ancestor is extracted before this type's methods. That way the base is already
			// in _services when IsMethodDefinedInBaseTypes walks up from an override.
			service.AncestorName = ExtractService(serviceType.BaseType);
			SetDocumentation(service, serviceType);

			// Each service gets exactly one interface, named "Default". ExtractServiceEntityMethod
			// adds every operation to it through DefaultInterface.
			var defaultInterface = new RodlInterface();
			defaultInterface.Name = "Default";
			defaultInterface.EntityID = defaultInterfaceId;
			service.Items.AddEntity(defaultInterface);

			ExtractServiceMethods(serviceType, service, serviceDefinition);

			_rodlServices.Add(service);
			return service.Name;
		}

		/// <summary>
		/// The attribute lookup passes inherit=false, so a ServiceAttribute on a base class does
		/// not make a derived class code-first.
		/// </summary>
		private static bool IsCodeFirstService(Type type) {
			if (!typeof(Service).IsAssignableFrom(type)) {
				return false;
			}
			ServiceAttribute attribute = TypeHelpers.GetCustomAttribute<ServiceAttribute>(type, false);
			return attribute != null && attribute.IsCodeFirstService;
		}

		private void ExtractEventSinks(ICollection<Assembly> assembliesToScan) {
			if (assembliesToScan != null) {
				foreach (Assembly assembly in assembliesToScan) {
					ExtractEventSinks(assembly);
				}
			}
		}

		private void ExtractEventSinks(Assembly assembly) {
			IEnumerable<Type> exportedTypes = ReflectionHelpers.GetExportedTypes(assembly);
			if (exportedTypes != null) {
				foreach (var type in exportedTypes) {
					if (!IsCodeFirstEventSink(type)) {
						continue;
					}
					ExtractEventSink(type);
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as ExtractService, with IROEventSink as the root that returns
		/// "". Without a name from the attribute, one leading "I" is removed, so "IChatEvents"
		/// becomes "ChatEvents".
		/// </summary>
		private string ExtractEventSink(Type eventSinkType) {
			if (eventSinkType == typeof(IROEventSink)) {
				return "";
			}

			if (_eventSinks.ContainsKey(eventSinkType)) {
				return _eventSinks[eventSinkType].Name;
			}

			EventSinkAttribute eventSinkAttribute = eventSinkType.GetCustomAttribute<EventSinkAttribute>();
			string eventSinkName = eventSinkAttribute.Name;

			if (String.IsNullOrEmpty(eventSinkName)) {
				eventSinkName = eventSinkType.Name;
				if (eventSinkName.StartsWith("I", StringComparison.Ordinal)) {
					eventSinkName = eventSinkName.Substring(1);
				}
			}

			// Sinks never get an activator and are never abstract.
			var eventSinkDefinition = new RodlTypeDefinition(eventSinkName);
			eventSinkDefinition.ActivatorClass = null;
			eventSinkDefinition.InvokerClass = eventSinkAttribute.InvokerClass;
			eventSinkDefinition.IsAbstract = false;
			_eventSinks.Add(eventSinkType, eventSinkDefinition);

			// Scanned sinks always have a null InvokerClass, because IsCodeFirstEventSink requires
			// it. So this early return applies only to base interfaces reached by the recursion,
			// which get a definition but no entity.
			if (eventSinkAttribute.InvokerClass != null) {
				return eventSinkName;
			}

			var rodlEventSink = new RodlEventSink();
			rodlEventSink.Name = eventSinkName;
			SetDocumentation(rodlEventSink, eventSinkType);

			var defaultInterface = new RodlInterface();
			defaultInterface.Name = "Default";
			rodlEventSink.Items.AddEntity(defaultInterface);

			// GetInterfaces returns the whole inherited set, IROEventSink included. A sink
			// extending IROEventSink directly has 1 entry, and one extra base interface makes 2.
			// Anything above 2 is rejected. With exactly 2, the code tests which entry is
			// IROEventSink instead of relying on their order.
			Type[] interfaces = eventSinkType.GetInterfaces();
			if (interfaces.Length > 2) {
				throw new NotSupportedException("EventSink interface definition cannot extend more than 1 base interface: " + eventSinkType.FullName);
			}
			Type baseInterface = interfaces.Length >= 2 ? (interfaces[0] != typeof(IROEventSink) ? interfaces[0] : interfaces[1]) : typeof(IROEventSink);
			rodlEventSink.AncestorName = ExtractEventSink(baseInterface);

			ExtractEventSinkMethods(eventSinkType, rodlEventSink, eventSinkDefinition);
			_rodlEventSinks.Add(rodlEventSink);
			return rodlEventSink.Name;
		}

		/// <summary>
		/// Requires an interface assignable to IROEventSink that carries EventSinkAttribute
		/// directly, with no InvokerClass.
		/// </summary>
		private static bool IsCodeFirstEventSink(Type type) {
			bool isInterface = typeof(IROEventSink).IsAssignableFrom(type) && type.IsInterface;
			if (!isInterface) {
				return false;
			}
			EventSinkAttribute attribute = TypeHelpers.GetCustomAttribute<EventSinkAttribute>(type, false);
			return attribute != null && attribute.InvokerClass == null;
		}

		/// <summary>
		/// ServerException is registered as a base first, so a scan that meets ServerException
		/// itself returns its name without creating an entity. The scan lets every exported
		/// subclass through.
		/// </summary>
		private void ExtractExceptions(ICollection<Assembly> assembliesToScan) {
			_baseExceptions[typeof(ServerException)] = typeof(ServerException).Name;
			if (assembliesToScan != null) {
				foreach (Assembly assembly in assembliesToScan) {
					IEnumerable<Type> exportedTypes = ReflectionHelpers.GetExportedTypes(assembly);
					if (exportedTypes != null) {
						foreach (var type in exportedTypes) {
							if (!typeof(ServerException).IsAssignableFrom(type)) {
								continue;
							}
							ExtractException(type);
						}
					}
				}
			}
		}

		/// <summary>
		/// A Remotable exception, like ServerException, is referenced by name only. The new entity
		/// is cached before recursing into its base, so two subclasses sharing a base create that
		/// base once. The AncestorName is left unset when the direct base is ServerException.
		/// </summary>
		private string ExtractException(Type exceptionType) {
			if (IsRodlDefinedException(exceptionType)) {
				return exceptionType.Name;
			}

			RodlException rodlException;
			if (_exceptions.TryGetValue(exceptionType, out rodlException)) {
				return rodlException.Name;
			}

			rodlException = new RodlException();
			rodlException.Name = exceptionType.Name;

			_exceptions.Add(exceptionType, rodlException);

			Type baseType = exceptionType.BaseType;
			if (baseType != typeof(ServerException)) {
				rodlException.AncestorName = ExtractException(baseType);
			}

			ParseComplexTypeProperties(exceptionType, rodlException);

			return rodlException.Name;
		}

		/// <summary>
		/// GetMethods on an interface returns only its own methods, not those of its base
		/// interfaces, so inherited sink methods stay on the ancestor sink. The same MethodInfo
		/// serves as both the contract and the implementation.
		/// </summary>
		private void ExtractEventSinkMethods(Type eventSinkType, RodlServiceEntity eventSink, RodlTypeDefinition eventSinkDefinition) {
			MethodInfo[] methods = eventSinkType.GetMethods(BindingFlags.Public | BindingFlags.Instance);
			if (methods != null) {
				foreach (MethodInfo method in methods) {
					ExtractServiceEntityMethod(eventSink, eventSinkDefinition, method.Name, method, method);
				}
			}
		}

		/// <summary>
		/// A method that implements an IROService interface is published under the name taken from
		/// its interface method, and the attribute there is optional. Any other public method is
		/// published only if it carries ServiceMethodAttribute. When no mapping is found,
		/// interfaceMethod is null and the implementation method doubles as the contract.
		/// </summary>
		private void ExtractServiceMethods(Type serviceType, RodlServiceEntity service, RodlTypeDefinition serviceDefinition) {
			IDictionary<MethodInfo, MethodInfo> interfaceMethods = GetServiceInterfaceMethods(serviceType);
			MethodInfo[] methods = serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance);

			if (methods != null) {
				foreach (MethodInfo method in methods) {
					MethodInfo interfaceMethod;
					string methodName = interfaceMethods.TryGetValue(method, out interfaceMethod)
						? GetServiceMethodName(interfaceMethod, false)
						: GetServiceMethodName(method, requireAttribute: true);

					if (String.IsNullOrEmpty(methodName)) {
						continue;
					}

					ExtractServiceEntityMethod(service, serviceDefinition, methodName, interfaceMethod ?? method, method);
				}
			}
		}

		/// <summary>
		/// Builds a map from each implementing class method to its interface method, using
		/// GetInterfaceMap for every interface assignable to IROService. If two interfaces map to
		/// the same target, the later one overwrites the earlier.
		/// </summary>
		private IDictionary<MethodInfo, MethodInfo> GetServiceInterfaceMethods(Type serviceType) {
			var methods = new Dictionary<MethodInfo, MethodInfo>();

			Type[] serviceTypeInterfaces = serviceType.GetInterfaces();
			if (serviceTypeInterfaces != null) {
				foreach (Type interfaceType in serviceTypeInterfaces) {
					if (!typeof(IROService).IsAssignableFrom(interfaceType)) {
						continue;
					}

					InterfaceMapping interfaceMapping = serviceType.GetInterfaceMap(interfaceType);

					for (int i = 0; i < interfaceMapping.TargetMethods.Length; i++) {
						methods[interfaceMapping.TargetMethods[i]] = interfaceMapping.InterfaceMethods[i];
					}
				}
			}

			return methods;
		}

		/// <summary>
		/// A non-empty attribute Name wins, then the CLR name. With requireAttribute and no
		/// attribute, it returns null and the caller skips the method.
		/// </summary>
		private string GetServiceMethodName(MethodInfo methodInfo, bool requireAttribute) {
			ServiceMethodAttribute attribute = TypeHelpers.GetCustomAttribute<ServiceMethodAttribute>(methodInfo, false);
			if (attribute != null) {
				return !String.IsNullOrEmpty(attribute.Name) ? attribute.Name : methodInfo.Name;
			}
			return requireAttribute ? null : methodInfo.Name;
		}

		/// <summary>
		/// interfaceMethod supplies the contract: parameter names and types, the return type, and
		/// StreamAs first. implementationMethod supplies documentation, HTTP attributes, parameter
		/// source options, the StreamAs fallback, and the MethodInfo stored in the definition.
		/// </summary>
		private void ExtractServiceEntityMethod(RodlServiceEntity serviceEntity, RodlTypeDefinition serviceDefinition, string methodName, MethodInfo interfaceMethod, MethodInfo implementationMethod) {
			var isMethodHidden = IsMethodDefinedInBaseTypes(implementationMethod);
			if (isMethodHidden) {
				return;
			}

			if (interfaceMethod.IsGenericMethod) {
				throw new NotSupportedException(String.Format("Cannot publish method {0}.{1}", implementationMethod.DeclaringType == null ? "<< unknown type >>" : implementationMethod.DeclaringType.Name, implementationMethod.Name));
			}

			var rodlMethod = new RodlOperation();
			rodlMethod.Name = methodName;
			SetDocumentation(rodlMethod, implementationMethod);
			SetHttpApiAttributes(rodlMethod, implementationMethod);

			var isMethodHiddenByNew = false;

			RodlParameterInfo returnParameter;
			RodlParameterInfo[] parameters;

			// Any failure while reading the signature, including unsupported types thrown by
			// ParseType, is rethrown as NotSupportedException. The message names the method, and
			// the original exception is kept as the inner one.
			try {
				ParameterInfo[] interfaceParameters = interfaceMethod.GetParameters();
				ParameterInfo[] implementationParameters = implementationMethod.GetParameters();
				parameters = new RodlParameterInfo[implementationParameters.Length];
				for (int i = 0; i < interfaceParameters.Length; i++) {
					ParameterInfo parameter = interfaceParameters[i];
					Type parameterType = NormalizeType(parameter.ParameterType);
					StreamAsAttribute streamAsAttribute = parameter.GetCustomAttribute<StreamAsAttribute>() ?? implementationParameters[i].GetCustomAttribute<StreamAsAttribute>();
					StreamingFormat streamingFormat = GetStreamingFormat(streamAsAttribute, parameterType);
					ParamFlags parameterDirection = ConvertToRodlParameterDirection(parameter);

					var rodlParameter = new RodlParameter();
					rodlParameter.Name = parameter.Name;
					// The raw type is passed here and ParseType strips the ref itself. This call
					// also registers any struct, enum or array type the parameter uses.
					rodlParameter.DataType = ParseType(parameter.ParameterType, streamingFormat);
					rodlParameter.ParamFlag = parameterDirection;
					SetApiMethodParameterOptions(rodlParameter, implementationParameters[i]);
					SetDocumentation(rodlParameter, parameter);
					rodlMethod.Items.AddEntity(rodlParameter);

					// The runtime descriptor stores the normalized type, so a ref int is recorded
					// as int with the InOut direction.
					parameters[i] = new RodlParameterInfo(parameter.Name, parameterType, streamingFormat, ConvertToParameterDirection(parameterDirection));
				}

				Type returnType = interfaceMethod.ReturnType;
				bool hasReturnValue = returnType != typeof(void);
				if (hasReturnValue) {
					StreamAsAttribute streamAsAttribute = interfaceMethod.GetCustomAttribute<StreamAsAttribute>() ?? implementationMethod.GetCustomAttribute<StreamAsAttribute>();
					StreamingFormat streamingFormat = GetStreamingFormat(streamAsAttribute, returnType);

					var rodlResult = new RodlParameter();
					rodlResult.Name = "Result";
					rodlResult.DataType = ParseType(returnType, streamingFormat);
					rodlResult.ParamFlag = ParamFlags.Result;
					rodlMethod.Items.AddEntity(rodlResult);

					returnParameter = new RodlParameterInfo("Result", returnType, streamingFormat, ParameterDirection.Result);
				}
				else {
					returnParameter = null;
				}
			} catch (Exception ex) {
				throw new NotSupportedException(String.Format("Cannot publish method {0}.{1}\r\n{2}", interfaceMethod.DeclaringType.Name, interfaceMethod.Name, ex.Message), ex);
			}

			// The operation is attached only after the whole signature parsed. A method that
			// throws leaves nothing in the interface, although types parsed before the failure
			// stay cached.
			serviceEntity.DefaultInterface.Items.AddEntity(rodlMethod);

			serviceDefinition?.Methods.Add(new RodlMethodInfo(implementationMethod, methodName, isMethodHiddenByNew, returnParameter, parameters));
		}

		/// <summary>
		/// Returns true when this class should not publish the method. First, an inherited method
		/// is hidden because its DeclaringType differs from the ReflectedType. Next, the loop stops
		/// at the nearest ancestor in _services and hides any method whose name matches a public
		/// instance method there. For example, Orders overriding GetOrder from a registered
		/// OrdersBase is hidden, so the operation stays on the ancestor. With no registered
		/// ancestor, it looks at the immediate base for a same-named method marked
		/// ServiceMethodAttribute.
		/// </summary>
		private bool IsMethodDefinedInBaseTypes(MethodInfo methodInfo) {
			if (methodInfo.DeclaringType != methodInfo.ReflectedType) {
				return true;
			}

			if (methodInfo.DeclaringType == null) {
				return false;
			}

			Type baseType = methodInfo.DeclaringType.BaseType;
			if (baseType == null) {
				return false;
			}

			while (baseType != null) {
				if (_services.ContainsKey(baseType)) {
					return baseType.GetMethod(methodInfo.Name, BindingFlags.Public | BindingFlags.Instance) != null;
				}
				baseType = baseType.BaseType;
			}

			baseType = methodInfo.DeclaringType.BaseType;
			if (baseType == null) {
				return false;
			}
			MethodInfo baseMethod = baseType.GetMethod(methodInfo.Name, BindingFlags.Public | BindingFlags.Instance);

			return baseMethod != null && Attribute.IsDefined(baseMethod, typeof(ServiceMethodAttribute));
		}

		/// <summary>
		/// Both attributes are read from the implementation parameter. Each adds a flag value of
		/// "1", and using both at once is rejected.
		/// </summary>
		private void SetApiMethodParameterOptions(RodlParameter parameter, ParameterInfo source) {
			ApiQueryParameterAttribute queryParameterAttribute = TypeHelpers.GetCustomAttribute<ApiQueryParameterAttribute>(source, false);
			ApiHeaderParameterAttribute headerParameterAttribute = TypeHelpers.GetCustomAttribute<ApiHeaderParameterAttribute>(source, false);

			if ((queryParameterAttribute != null) && (headerParameterAttribute != null)) {
				throw new ServerSetupException("Parameter source cannot be set to both QueryString and Http Headers at the same time: " + parameter.Name);
			}

			if (queryParameterAttribute != null) {
				parameter.CustomAttributes.Add("HttpApiQueryParameter", "1");
			}
			if (headerParameterAttribute != null) {
				parameter.CustomAttributes.Add("HttpApiHeaderParameter", "1");
			}
		}

		/// <summary>
		/// By-ref parameters are InOut unless marked out. Result never comes from here, because
		/// ExtractServiceEntityMethod sets it for return values.
		/// </summary>
		private static ParamFlags ConvertToRodlParameterDirection(ParameterInfo parameter) {
			if (!parameter.ParameterType.IsByRef) {
				return ParamFlags.In;
			}
			return !parameter.IsOut ? ParamFlags.InOut : ParamFlags.Out;
		}

		private static ParameterDirection ConvertToParameterDirection(ParamFlags rodlParameterDirection) {
			switch (rodlParameterDirection) {
				case ParamFlags.Out:
					return ParameterDirection.Out;
				case ParamFlags.InOut:
					return ParameterDirection.InOut;
				case ParamFlags.Result:
					return ParameterDirection.Result;
				default:
					return ParameterDirection.In;
			}
		}

		/// <summary>
		/// DeclaredOnly keeps inherited properties on the ancestor entity. DontStream is checked
		/// before the indexer and read-write checks, so it also exempts properties that would
		/// otherwise throw. A property whose name also exists on the base type is skipped as well.
		/// </summary>
		private void ParseComplexTypeProperties(Type entityType, RodlComplexEntity rodlEntity) {
			PropertyInfo[] properties = entityType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
			if (properties != null) {
				foreach (PropertyInfo property in properties) {
					if (Attribute.IsDefined(property, typeof(DontStreamAttribute), false)) {
						continue;
					}
					if (property.GetIndexParameters().Length > 0) {
						throw new NotSupportedException(String.Format("Indexed properties are not supported: {0}.{1}", (property.DeclaringType == null ? "<< unknown type >>" : property.DeclaringType.Name), property.Name));
					}
					if (!(property.CanRead && property.CanWrite)) {
						throw new NotSupportedException(String.Format("Property should provide read-write access: {0}.{1}", property.DeclaringType.Name, property.Name));
					}
					Type baseType = entityType.BaseType;
					if (baseType != null && (baseType.GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance) != null)) {
						continue;
					}
					var rodlProperty = new RodlField();
					rodlProperty.Name = property.Name;
					rodlProperty.DataType = ParseType(property.PropertyType, GetStreamingFormat(property.GetCustomAttribute<StreamAsAttribute>(), property.PropertyType));
					SetDocumentation(rodlProperty, property);
					rodlEntity.Items.AddEntity(rodlProperty);
				}
			}
		}

		/// <summary>
		/// Unwraps a by-ref type (T&amp;) to T and returns every other type unchanged.
		/// </summary>
		private static Type NormalizeType(Type type) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			if (!type.IsByRef) {
				return type;
			}
			Type realValueType = type.GetElementType();
			if (realValueType == null) {
				throw new NotSupportedException("Argument type not supported. Can not determine underlying type: " + type.FullName);
			}
			return realValueType;
		}

		/// <summary>
		/// The order of checks matters. string is tested before the primitive map so StreamAs can
		/// choose the encoding, giving "WideString" for Unicode. decimal gives "Currency" only for
		/// the Currency format and "Decimal" otherwise. Arrays are tested before enums, and enums
		/// before ComplexType descendants. Anything else, such as a generic collection, throws.
		/// </summary>
		private string ParseType(Type type, StreamingFormat streamingFormat) {
			type = NormalizeType(type);

			if (type == typeof(ApiResult)) {
				throw new NotSupportedException("Argument type not supported: " + type.FullName);
			}

			if (type == typeof(string)) {
				string result;
				if (_stringTypes.TryGetValue(streamingFormat, out result)) {
					return result;
				}
				return _stringTypes[StreamingFormat.Default];
			}

			if (type == typeof(decimal)) {
				return streamingFormat != StreamingFormat.Currency ? _primitiveTypes[typeof(decimal)] : _primitiveTypes[typeof(Currency)];
			}

			if (_primitiveTypes.ContainsKey(type)) {
				return _primitiveTypes[type];
			}

			if (type.IsArray) {
				return ParseArrayType(type, streamingFormat);
			}

			if (type.IsEnum) {
				return ParseEnumType(type);
			}

			if (typeof(ComplexType).IsAssignableFrom(type)) {
				return ParseComplexType(type);				// also checks for user-defined base types
			}

			throw new NotSupportedException("Argument type not supported: " + type.FullName);
		}

		/// <summary>
		/// The element's format is passed down, so an Ansi string[] becomes "AnsiStringArray". A
		/// jagged int[][] first resolves its element to "IntegerArray" and so becomes
		/// "IntegerArrayArray".
		/// </summary>
		private string ParseArrayType(Type arrayType, StreamingFormat streamingFormat) {
			RodlArray rodlArray;
			Type elementType = arrayType.GetElementType();
			string rodlTypeName = ParseType(elementType, streamingFormat);

			if (_arrayTypes.TryGetValue(rodlTypeName, out rodlArray)) {
				return rodlArray.Name;
			}

			rodlArray = new RodlArray();
			rodlArray.Name = rodlTypeName + "Array";
			rodlArray.ElementType = rodlTypeName;

			_arrayTypes.Add(rodlTypeName, rodlArray);

			return rodlArray.Name;
		}

		/// <summary>
		/// Only plain sequential enums are accepted. Enum.GetValues returns values in ascending
		/// order, and the value at index i must equal i. So enum { A, B = 5 } fails at index 1,
		/// where it finds 5. Each value's ToString gives the member name, which is also used to
		/// find its field for documentation.
		/// </summary>
		private string ParseEnumType(Type enumType) {
			RodlEnum rodlEnum;
			if (_enumTypes.TryGetValue(enumType, out rodlEnum)) {
				return rodlEnum.Name;
			}

			if (enumType.IsDefined(typeof(FlagsAttribute), true)) {
				throw new NotSupportedException("Flags enums are not supported: " + enumType.FullName);
			}

			Array values = Enum.GetValues(enumType);
			for (int i = 0; i < values.Length; i++) {
				if (Convert.ToInt32(values.GetValue(i)) != i) {
					throw new NotSupportedException("Enums with custom-set values are not supported: " + enumType.FullName);
				}
			}

			rodlEnum = new RodlEnum();
			rodlEnum.Name = enumType.Name;
			SetDocumentation(rodlEnum, enumType);

			_enumTypes.Add(enumType, rodlEnum);

			for (int i = 0; i < values.Length; i++) {
				var rodlEnumValue = new RodlEnumValue();
				rodlEnumValue.Name = values.GetValue(i).ToString();
				SetDocumentation(rodlEnumValue, enumType.GetField(rodlEnumValue.Name));
				rodlEnum.Items.AddEntity(rodlEnumValue);
			}

			return rodlEnum.Name;
		}

		/// <summary>
		/// The struct is cached before its ancestor and properties are parsed. A property that
		/// refers back to the same type, such as Node.Next of type Node, then hits the cache
		/// instead of recursing without end.
		/// </summary>
		private string ParseComplexType(Type complexType) {
			if (IsRodlDefinedComplexType(complexType)) {
				return complexType.Name;
			}

			RodlStruct rodlStruct;
			if (_complexTypes.TryGetValue(complexType, out rodlStruct)) {
				return rodlStruct.Name;
			}

			rodlStruct = new RodlStruct();
			rodlStruct.Name = TypeHelpers.GetTypeName(complexType);
			rodlStruct.Abstract = IsAbstractEntity(complexType);
			SetDocumentation(rodlStruct, complexType);

			_complexTypes.Add(complexType, rodlStruct);

			Type baseType = complexType.BaseType;
			if (baseType != typeof(ComplexType)) {
				// The ancestor goes through ParseType, so a base that is built in is referenced by
				// name only, and any other base is registered as a struct.
				rodlStruct.AncestorName = ParseType(baseType, StreamingFormat.Default);
			}

			ParseComplexTypeProperties(complexType, rodlStruct);

			return rodlStruct.Name;
		}

		/// <summary>
		/// An explicit attribute always wins, and on an array property it carries down to the
		/// element. Without one, an array takes its element's default, so string[] streams as Utf8
		/// and becomes "Utf8StringArray".
		/// </summary>
		private StreamingFormat GetStreamingFormat(StreamAsAttribute attribute, Type type) {
			if (attribute != null) {
				return attribute.StreamingFormat;
			}
			return !type.IsArray ? (type == typeof(string) ? StreamingFormat.Utf8 : StreamingFormat.Default) : GetStreamingFormat(null, type.GetElementType());
		}

		/// <summary>
		/// Event sinks, enums, fields and parameters all fall through to the generic "server
		/// interface element" wording.
		/// </summary>
		private static string GetDefaultObsoleteMessage(RodlEntity entity) {
			string entityName;
			if (entity is RodlService) {
				entityName = "service";
			}
			else if (entity is RodlOperation) {
				entityName = "method";
			}
			else if (entity is RodlStruct) {
				entityName = "structure";
			}
			else if (entity is RodlException) {
				entityName = "exception";
			}
			else {
				entityName = "server interface element";
			}
			return String.Format(TEMPLATE_OBSOLETE_MESSAGE, entityName);
		}

		/// <summary>
		/// The text comes from DocumentationAttribute, or else from DescriptionAttribute. An
		/// Obsolete message, or the default one, is appended on a new line, so "Returns orders" on
		/// an obsolete method gains "This method is marked as obsolete" below it. If both are
		/// empty, the entity's existing Documentation is left untouched.
		/// </summary>
		private void SetDocumentation(RodlEntity entity, MemberInfo source) {
			string documentation = GetDocumentationText(TypeHelpers.GetCustomAttribute<DocumentationAttribute>(source, false), TypeHelpers.GetCustomAttribute<DescriptionAttribute>(source, false));
			string obsoleteMessage = null;
			ObsoleteAttribute obsoleteAttribute = TypeHelpers.GetCustomAttribute<ObsoleteAttribute>(source, false);
			if (obsoleteAttribute != null) {
				obsoleteMessage = !String.IsNullOrEmpty(obsoleteAttribute.Message) ? obsoleteAttribute.Message : GetDefaultObsoleteMessage(entity);
			}
			if (!String.IsNullOrEmpty(obsoleteMessage)) {
				documentation = !String.IsNullOrEmpty(documentation) ? documentation + Environment.NewLine + obsoleteMessage : obsoleteMessage;
			}
			if (!String.IsNullOrEmpty(documentation)) {
				entity.Documentation = documentation;
			}
		}

		/// <summary>
		/// Parameters take only the documentation text. ObsoleteAttribute is not consulted here.
		/// </summary>
		private void SetDocumentation(RodlEntity entity, ParameterInfo source) {
			string documentation = GetDocumentationText(TypeHelpers.GetCustomAttribute<DocumentationAttribute>(source, false), TypeHelpers.GetCustomAttribute<DescriptionAttribute>(source, false));
			if (!String.IsNullOrEmpty(documentation)) {
				entity.Documentation = documentation;
			}
		}

		/// <summary>
		/// An empty Documentation text falls through to Description, and null means neither
		/// supplied any text.
		/// </summary>
		private string GetDocumentationText(DocumentationAttribute documentationAttribute, DescriptionAttribute descriptionAttribute) {
			if ((documentationAttribute != null) && !String.IsNullOrEmpty(documentationAttribute.Text)) {
				return documentationAttribute.Text;
			}
			if ((descriptionAttribute != null) && !String.IsNullOrEmpty(descriptionAttribute.Description)) {
				return descriptionAttribute.Description;
			}
			return null;
		}

		/// <summary>
		/// This is the only attribute lookup in the builder that passes inherit=true. The HTTP verb
		/// is upper-cased, the result code is written as an invariant-culture integer, and tags are
		/// joined with commas.
		/// </summary>
		private void SetHttpApiAttributes(RodlOperation operation, MemberInfo method) {
			var apiMethodAttribute = TypeHelpers.GetCustomAttribute<ApiMethodAttribute>(method, true);
			if (apiMethodAttribute == null) {
				return;
			}
			operation.CustomAttributes.Add("HttpApiMethod", apiMethodAttribute.HttpApiMethod.ToString().ToUpperInvariant());
			operation.CustomAttributes.Add("HttpApiPath", apiMethodAttribute.HttpApiPath);
			operation.CustomAttributes.Add("HttpApiResult", ((int)apiMethodAttribute.HttpApiResult).ToString(CultureInfo.InvariantCulture));
			if (!String.IsNullOrEmpty(apiMethodAttribute.HttpApiOperationId)) {
				operation.CustomAttributes.Add("HttpApiOperationId", apiMethodAttribute.HttpApiOperationId);
			}
			if (!String.IsNullOrEmpty(apiMethodAttribute.HttpApiRequestName)) {
				operation.CustomAttributes.Add("HttpApiRequestName", apiMethodAttribute.HttpApiRequestName);
			}
			if (apiMethodAttribute.HttpApiTags != null) {
				operation.CustomAttributes.Add("HttpApiTags", String.Join(",", apiMethodAttribute.HttpApiTags));
			}
		}

		/// <summary>
		/// Either a C# abstract class or one marked with AbstractAttribute counts as abstract.
		/// </summary>
		private static bool IsAbstractEntity(Type entityType) {
			return entityType.IsAbstract || TypeHelpers.IsAttributeDefined(entityType, typeof(AbstractAttribute), false);
		}

		/// <summary>
		/// Detection uses DeclaredOnly, so a subclass counts as built in only if it declares
		/// WriteComplex or ReadComplex itself. A positive result is cached in _baseComplexTypes.
		/// </summary>
		private bool IsRodlDefinedComplexType(Type complexType) {
			if (_baseComplexTypes.ContainsKey(complexType)) {
				return true;
			}
			if ((complexType.GetMethod("WriteComplex", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) != null) || (complexType.GetMethod("ReadComplex", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) != null)) {
				_baseComplexTypes.Add(complexType, complexType.Name);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The Remotable check passes inherit=false, so only the type's own attribute counts.
		/// </summary>
		private bool IsRodlDefinedException(Type exceptionType) {
			if (_baseExceptions.ContainsKey(exceptionType)) {
				return true;
			}
			if (Attribute.IsDefined(exceptionType, typeof(RemotableAttribute), false)) {
				_baseExceptions.Add(exceptionType, exceptionType.Name);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The known set is a snapshot taken after service and sink extraction. A ComplexType
		/// subclass that no signature named is parsed if it is assignable to any struct or built-in
		/// type in that snapshot. Types parsed during this loop are not added to the snapshot, but
		/// ParseType's caches still stop duplicates.
		/// </summary>
		private void ExtractInheritedComplexTypes(ICollection<Assembly> assembliesToScan) {
			var knownTypes = new List<Type>(_baseComplexTypes.Keys);
			knownTypes.AddRange(_complexTypes.Keys);

			if (assembliesToScan != null) {
				foreach (Assembly assembly in assembliesToScan) {
					IEnumerable<Type> exportedTypes = ReflectionHelpers.GetExportedTypes(assembly);
					if (exportedTypes != null) {
						foreach (var type in exportedTypes) {
							if (!typeof(ComplexType).IsAssignableFrom(type)) {
								continue;
							}
							if (knownTypes.Contains(type)) {
								continue;
							}
							if (knownTypes != null) {
								foreach (Type knownType in knownTypes) {
									if (!knownType.IsAssignableFrom(type)) {
										continue;
									}
									ParseType(type, StreamingFormat.Default);
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// With no name, the library gets the default name and a random Guid. With a name, the ID
		/// is generated from that name.
		/// </summary>
		private void CreateLibrary() {
			_rodlLibrary = new RodlLibrary();
			if (String.IsNullOrEmpty(_rodlName)) {
				_rodlLibrary.Name = DEFAULT_RODL_NAME;
				_rodlLibrary.EntityID = Guid.NewGuid();
			}
			else {
				_rodlLibrary.Name = _rodlName;
				_rodlLibrary.EntityID = _guidGenerator.Generate(_rodlLibrary.Name);
			}
			_rodlLibrary.Namespace = !String.IsNullOrEmpty(_rodlNamespace) ? _rodlNamespace : DEFAULT_RODL_NAMESPACE;
		}

		/// <summary>
		/// Runs only when no namespace was given and at least one code-first service exists. It
		/// takes the CLR namespace of the first entry enumerated from _services.
		/// </summary>
		private void AdjustRodlNamespace() {
			if (String.IsNullOrEmpty(_rodlNamespace) && (_rodlServices.Count != 0)) {
				if (_services != null) {
					foreach (var item in _services) {
						Type type = item.Key;
						_rodlLibrary.Namespace = type.Namespace;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each Add step copies its cached entities into the matching library section. Structs,
		/// enums and arrays follow dictionary enumeration order, not dependency order.
		/// </summary>
		private void AddRodlArrayTypes() {
			if (_arrayTypes != null) {
				foreach (RodlArray arrayType in _arrayTypes.Values) {
					_rodlLibrary.Arrays.AddEntity(arrayType);
				}
			}
		}

		private void AddRodlEnumTypes() {
			if (_enumTypes != null) {
				foreach (RodlEnum rodlEnum in _enumTypes.Values) {
					_rodlLibrary.Enums.AddEntity(rodlEnum);
				}
			}
		}

		private void AddRodlComplexTypes() {
			if (_complexTypes != null) {
				foreach (RodlStruct rodlStruct in _complexTypes.Values) {
					_rodlLibrary.Structs.AddEntity(rodlStruct);
				}
			}
		}

		/// <summary>
		/// Services are added in extraction order, which puts an ancestor before the type that
		/// pulled it in, because the derived type is added only after its base returns.
		/// </summary>
		private void AddRodlServices() {
			if (_rodlServices != null) {
				foreach (RodlService rodlService in _rodlServices) {
					_rodlLibrary.Services.AddEntity(rodlService);
				}
			}
		}
		
		private void AddRodlEventSinks() {
			if (_rodlEventSinks != null) {
				foreach (RodlEventSink rodlEventSink in _rodlEventSinks) {
					_rodlLibrary.EventSinks.AddEntity(rodlEventSink);
				}
			}
		}

		private void AddRodlExceptions() {
			if (_exceptions != null) {
				foreach (RodlException rodlException in _exceptions.Values) {
					_rodlLibrary.Exceptions.AddEntity(rodlException);
				}
			}
		}

		#endregion
	}
}
