/*
 * Produces a Swagger 2.0 document from a RODL library by driving an IOpenApiSerializer through
 * nested begin/end calls, so every Begin must be matched by its End in the same order. Convert
 * writes the header, info and server data, then a paths section built from operations that carry
 * an HTTP path attribute, then a definitions section. While writing methods, every struct or enum
 * that is referenced by name is queued in _dataTypes, and the definitions pass drains that queue,
 * using _processedTypes to write each name once. ApiMethodInfo reads each operation's custom
 * attributes to choose the verb, path, response code and tags, and sorts its In parameters into
 * path, query, header and a built body struct.
 */
namespace BranoMex.SDK.Server.HttpApi {
  using System;
  using System.Collections.Generic;
  using BranoMex.SDK.Rodl;

  public class OpenApiRodlConverter {
    private const string DefaultResultDescription = "The method call completed successfully";

    private readonly IOpenApiSerializer _serializer;
    private readonly string _name;
    private readonly string _version;
    private readonly string _host;
    private readonly string _path;
    private readonly RodlLibrary _library;
    private readonly IApiSecurityDefinition _securityDefinition;
    /// <summary>
    /// Keyed by lower-case RODL type name, because TryWritePrimitiveType lowercases the name before
    /// lookup; each value holds the Swagger type and optional format.
    /// </summary>
    private readonly IDictionary<string, PrimitiveType> _primitiveTypes; 
    /// <summary>
    /// Structs and enums referenced while writing paths or other definitions wait here until
    /// WriteEnqueuedDataTypeDefinitions writes them.
    /// </summary>
    private readonly Queue<RodlComplexEntity> _dataTypes;
    /// <summary>
    /// Names of types already written under definitions, so a type queued many times, or one that
    /// refers to itself, is written once.
    /// </summary>
    private readonly HashSet<string> _processedTypes;

    public
    OpenApiRodlConverter(IOpenApiSerializer serializer, string name, string version, string host, string path, RodlLibrary library,
                         IApiSecurityDefinition securityDefinition) {
      _serializer = serializer;
      // An empty or null name falls back to the library name, and the version falls back to
      // "1.0.0".
      _name = !string.IsNullOrEmpty(name) ? name : library.Name;
      _version = !string.IsNullOrEmpty(version) ? version : "1.0.0";
      _host = host;
      // One trailing slash is trimmed for basePath, e.g. "/api/" becomes "/api"; "/api//" keeps
      // one slash.
      _path = !path.EndsWith("/") ? path : path.Substring(0, path.Length - 1);
      _library = library;
      _securityDefinition = securityDefinition;
      _primitiveTypes = new Dictionary<string, PrimitiveType>();
      _dataTypes = new Queue<RodlComplexEntity>();
      _processedTypes = new HashSet<string>();

      InitPrimitiveTypesDictionary();
    }

    public void 
    Convert() {
      // The order matters: definitions come last because writing the methods is what fills
      // _dataTypes.
      _serializer.Begin();
      WriteHeader();
      WriteServerMetaInfo();
      WriteApiMethods();
      WriteDataTypeDefinitions();
      _serializer.End();
    }
    
    private void
    InitPrimitiveTypesDictionary() {
      //see http://swagger.io/specification/#dataTypeType
      _primitiveTypes.Add("integer", new PrimitiveType("integer", "int32"));
      _primitiveTypes.Add("int64", new PrimitiveType("integer", "int64"));
      _primitiveTypes.Add("datetime", new PrimitiveType("string", "date-time"));
      _primitiveTypes.Add("xsdatetime", new PrimitiveType("string", "date-time"));
      _primitiveTypes.Add("currency",new PrimitiveType("number", "double"));
      _primitiveTypes.Add("decimal", new PrimitiveType("number", "double"));
      _primitiveTypes.Add("double", new PrimitiveType("number","double"));
      _primitiveTypes.Add("guid", new PrimitiveType("string", null)); //see http://swagger.io/specification/#fixedFields
      _primitiveTypes.Add("ansistring", new PrimitiveType("string", null));
      _primitiveTypes.Add("utf8string", new PrimitiveType("string", null));
      _primitiveTypes.Add("widestring", new PrimitiveType("string", null));
      _primitiveTypes.Add("xml", new PrimitiveType("string", null));
      _primitiveTypes.Add("binary", new PrimitiveType("string", "binary"));
      _primitiveTypes.Add("variant", new PrimitiveType("string", "binary"));
      _primitiveTypes.Add("boolean", new PrimitiveType("boolean", null));
    
    }

    private IDictionary<string, ApiMethodInfo>
    GetApiMethods() {
      // Keys are "path||verb", e.g. "/orders||get", sorted ordinally so the verbs of one path sit
      // next to each other; a second operation with the same path and verb replaces the first.
      IDictionary<string, ApiMethodInfo> result = new SortedDictionary<string, ApiMethodInfo>(StringComparer.Ordinal);
      var services = _library.Services;
      if (services != null) {
        foreach (RodlService service in services) {
          var items = service.DefaultInterface.Items;
          if (items != null)
            foreach (RodlOperation operation in items) {
              // Operations without a path attribute are left out of the document.
              if (!ApiMethodInfo.IsApiMethod(operation)) continue;
              var method = new ApiMethodInfo(service.Name, operation);
              result[method.RequestPath + "||" + method.RequestMethod] = method;
            }
        }
      }
      return result;
    }

    #region Writing schema
    private void
    WriteHeader() {
      _serializer.WriteString("swagger", "2.0");
    }

    private void
    WriteServerMetaInfo() {
      // The info section carries the version, title and library documentation; host, basePath and
      // the JSON-only consumes/produces lists follow at the top level.
      _serializer.BeginSection("info");
      _serializer.WriteString("version", _version);
      _serializer.WriteString("title", _name);
      _serializer.WriteString("description", _library.Documentation);
      _serializer.EndSection();

      _serializer.WriteString("host", _host);
      _serializer.WriteString("basePath", _path);

      _serializer.BeginList("consumes");
      _serializer.WriteListItem("application/json");
      _serializer.EndList();

      _serializer.BeginList("produces");
      _serializer.WriteListItem("application/json");
      _serializer.EndList();

      // Server-level security is written by the supplied definition object, directly after the
      // produces list.
      _securityDefinition.DescribeServerSecurity(_serializer);
    }

    private void
    WriteApiMethods() {
      var methods = GetApiMethods();
      _serializer.BeginSection("paths");
      // Holds the path whose section is still open, so that verbs of one path share a single path
      // section.
      string currentPath = null;
      if (methods != null) {
        using (var enumerator = methods.GetEnumerator()) {
          if (enumerator != null)
            while (enumerator.MoveNext()) {
              currentPath = WriteApiMethod(enumerator.Current.Value, currentPath);
            }
        }
      }

      // The last open path section is closed only if at least one method was written, then the
      // paths section itself is closed.
      if (currentPath != null) {
        _serializer.EndSection();
      }
      _serializer.EndSection();
    }

    private string 
    WriteApiMethod(ApiMethodInfo methodInfo, string currentPath) {
      // The path section is opened or reused first, and the verb section is then written inside
      // it.
      currentPath = WriteApiMethodPath(methodInfo.RequestPath, currentPath);
      WriteApiMethodBody(methodInfo);
      return currentPath;
    }

    private string
    WriteApiMethodPath(string path, string currentPath) {
      // The same path as the previous method keeps its section open; otherwise the previous one is
      // closed and a new one opened.
      if (currentPath == path)
        return currentPath;

      if (!string.IsNullOrEmpty(currentPath))
        _serializer.EndSection();
      _serializer.BeginSection(path);
      return path;
    }

    private void
    WriteApiMethodBody(ApiMethodInfo methodInfo) {
      _serializer.BeginSection(methodInfo.RequestMethod);

      WriteApiMethodHeader(methodInfo);
      WriteApiMethodSecurity(methodInfo);
      WriteApiMethodParameters(methodInfo);
      WriteApiMethodResult(methodInfo);

      _serializer.EndSection();
    }

    private void
    WriteApiMethodHeader(ApiMethodInfo methodInfo) {
      _serializer.WriteString("operationId", methodInfo.OperationId);
      _serializer.WriteString("description", methodInfo.Documentation);

      // The tags list is written only when the tag attribute produced at least one entry.
      if (methodInfo.MethodTags.Length > 0) {
        _serializer.BeginList("tags");
        foreach (var tag in methodInfo.MethodTags) {
          _serializer.WriteListItem(tag);
        }
        _serializer.EndList();
      }
    }

    private void
    WriteApiMethodSecurity(ApiMethodInfo methodInfo) {
      _securityDefinition.DescribeMethodSecurity(_serializer, methodInfo.ServiceName, methodInfo.MethodName);
    }

    private void
    WriteApiMethodParameters(ApiMethodInfo methodInfo) {
      if (!methodInfo.HasParameters)
        return;

      _serializer.BeginList("parameters");
      // Path parameters are always required and have enums written inline; query and header
      // parameters are optional and refer to enums by $ref.
      WriteApiMethodParameters(methodInfo.PathParameters, "", "path", true, false);
      WriteApiMethodParameters(methodInfo.QueryParameters, "", "query", false);
      // Header parameter names get the "X-" prefix, e.g. a parameter Token is published as
      // "X-Token".
      WriteApiMethodParameters(methodInfo.HeaderParameters, "X-", "header", false);
      WriteApiMethodBodyParameter(methodInfo.BodyParameter);
      _serializer.EndList();
    }

    private void
    WriteApiMethodParameters(RodlParameter[] parameters, string prefix, string location, bool required, bool allowEnumReferences = true) {
      // Each parameter becomes one list item whose type and format come from WriteDataType with no
      // schema wrapper.
      if (parameters != null) foreach (var parameter in parameters) {
        _serializer.BeginListItem();
        _serializer.WriteString("name", prefix + parameter.Name);
        _serializer.WriteString("description", parameter.Documentation);
        _serializer.WriteString("in", location);
        _serializer.WriteBoolean("required", required);

        WriteDataType(parameter.DataType, false, allowEnumReferences);

        _serializer.EndListItem();
      }
    }

    private void
    WriteApiMethodBodyParameter(RodlStruct parameter) {
      if (parameter == null) 
        return;

      // The container is built here rather than taken from the library, so queueing it here is
      // what puts its definition under definitions; WriteDataType then wraps a $ref to it in a
      // schema section.
      _dataTypes.Enqueue(parameter);

      _serializer.BeginListItem();
      _serializer.WriteString("name", parameter.Name);
      _serializer.WriteString("in", "body");
      _serializer.WriteBoolean("required", false);

      WriteDataType(parameter.Name, true);

      _serializer.EndListItem();
    }

    private void
    WriteApiMethodResult(ApiMethodInfo methodInfo) {
      _serializer.BeginSection("responses");
      // The response code is used as the section name, e.g. "200" by default or "201" when the
      // attribute holds 201.
      _serializer.BeginSection(methodInfo.ResultCode.ToString());

      var result = methodInfo.Result;
      if (result != null) {
        // Empty result documentation is replaced by the default description; operations with no
        // result get only that description and no schema.
        _serializer.WriteString("description", !string.IsNullOrEmpty(result.Documentation) ? result.Documentation : DefaultResultDescription);
        _serializer.BeginSection("schema");
        WriteDataType(result.DataType, false);
        _serializer.EndSection();
      }
      else {
        _serializer.WriteString("description", DefaultResultDescription);
      }

      _serializer.EndSection();
      _serializer.EndSection();
    }

    private void
    WriteDataTypeDefinitions() {
      // Nothing queued means no definitions section at all.
      if (_dataTypes.Count == 0)
        return;

      _serializer.BeginSection("definitions");
      WriteEnqueuedDataTypeDefinitions();
      _serializer.EndSection();
    }

    private void
    WriteEnqueuedDataTypeDefinitions() {
      // Writing one struct can queue more types through its field types, so the loop runs until
      // the queue is empty rather than over a fixed snapshot.
      while (_dataTypes.Count > 0) {
        var dataType = _dataTypes.Dequeue();
        if (_processedTypes.Contains(dataType.Name))
          continue;
        _processedTypes.Add(dataType.Name);
        // Only structs and enums are handled; any other queued entity is marked as processed and
        // writes nothing.
        var @struct = dataType as RodlStruct;
        if (@struct != null) {
          WriteComplexType(@struct);
          continue;
        }
        var @enum = dataType as RodlEnum;
        if (@enum != null) {
          WriteEnumType(@enum, false);
          continue;
        }
      }
    }

    private void
    WriteEnumType(RodlEnum type, bool anonymousType) {
      // Anonymous enums are written inline into the current section, so no named section wraps
      // them.
      if (!anonymousType)
        _serializer.BeginSection(type.Name);
      _serializer.WriteString("type", "string");
      _serializer.WriteString("description", type.Documentation);
      _serializer.BeginList("enum");
      var items = type.Items;
      if (items != null) using (var enumerator = items.GetEnumerator()) {
        while (enumerator.MoveNext())
        {
          var item = enumerator.Current;
          // Only item names are listed, so enum values appear in Swagger as strings.
          _serializer.WriteListItem(item.Name);
        }
      }
      _serializer.EndList();
      if (!anonymousType)
        _serializer.EndSection();
    }

    private void
    WriteComplexType(RodlStruct type) {
      _serializer.BeginSection(type.Name);
      _serializer.WriteString("type", "object");
      _serializer.WriteString("description", type.Documentation);
      _serializer.BeginSection("properties");

      // Fields of each ancestor are written into the same properties section, walking up
      // AncestorName until the lookup yields null.
      while (type != null) {
        var items = type.Items;
        if (items != null) using (var enumerator = items.GetEnumerator()) {
          while (enumerator.MoveNext()) {
            var field = (RodlField)enumerator.Current;
            _serializer.BeginSection(field.Name);
            _serializer.WriteString("description", field.Documentation);
            WriteDataType(field.DataType, false);
            _serializer.EndSection();
          }
        }
        type = (RodlStruct)_library.FindEntity(type.AncestorName);
      }

      _serializer.EndSection();
      _serializer.EndSection();
    }

    /// <summary>
    /// Checks run in order: primitive, array, enum, then struct reference; a name that matches none
    /// of them still gets a $ref.
    /// </summary>
    private void
    WriteDataType(string dataType, bool addSchemaSection, bool allowEnumReferences = true) {
      if (TryWritePrimitiveType(dataType))
        return;

      // A primitive returns before this point, so it is written with no schema section even when
      // one was requested.
      if (addSchemaSection) _serializer.BeginSection("schema");
      try {
        if (TryWriteArrayDefinition(dataType))
          return;

        if (TryWriteEnumType(dataType, allowEnumReferences))
          return;

        WriteComplexTypeReference(dataType);
      }
      finally {
        // The finally block closes the schema section on every early return from the array or enum
        // branch.
        if (addSchemaSection) _serializer.EndSection();
      }
    }

    private bool
    TryWritePrimitiveType(string dataType) {
      PrimitiveType primitiveType;
      // The lookup ignores case, e.g. "DateTime" becomes "datetime" and is written as type string,
      // format date-time.
      if (!_primitiveTypes.TryGetValue(dataType.ToLowerInvariant(), out primitiveType))
        return false;

      _serializer.WriteString("type", primitiveType.Type);
      _serializer.WriteString("format", primitiveType.Format);

      return true;
    }

    private bool
    TryWriteArrayDefinition(string dataType) {
      var array = (RodlArray)_library.Arrays.FindEntity(dataType);
      if (array == null)
        return false;

      // The element type is written recursively into items, e.g. an array of Integer gives items
      // with type integer, format int32; nested arrays recurse further.
      _serializer.WriteString("type", "array");
      _serializer.BeginSection("items");
      WriteDataType(array.ElementType, false);
      _serializer.EndSection();
      return true;
    }

    private bool
    TryWriteEnumType(string dataType, bool storeReference) {
      var type = (RodlEnum)_library.Enums.FindEntity(dataType);
      if (type == null)
        return false;

      // With a reference, the enum is queued for definitions and a $ref is written; without one,
      // its values are written inline.
      if (storeReference) {
        _dataTypes.Enqueue(type);
        _serializer.WriteString("$ref", "#/definitions/" + dataType);
      }
      else {
        WriteEnumType(type, true);
      }
      return true;
    }

    private void
    WriteComplexTypeReference(string dataType) {
      // A $ref is written whether or not the struct is found; only a struct found in the library
      // is queued.
      var type = (RodlStruct)_library.Structs.FindEntity(dataType);
      if (type != null)
        _dataTypes.Enqueue(type);
      _serializer.WriteString("$ref", "#/definitions/" + dataType);
    }
    #endregion

    #region PrimitiveType
    /// <summary>
    /// Pairs a Swagger base type with an optional format; null means no specific format.
    /// </summary>
    private sealed class PrimitiveType {
      public PrimitiveType(string type, string format) {
        Type = type;
        Format = format;
      }

      public 
      string Type { get; private set; }

      public 
      string Format { get; private set; }
    }
    #endregion

    #region ApiMethodInfo
    /// <summary>
    /// Holds one operation's HTTP mapping, read from its custom attributes when the object is
    /// built.
    /// </summary>
    private sealed class ApiMethodInfo {
      private const string AttributeApiOperationId = "HttpApiOperationId";
      private const string AttributeApiMethod = "HttpApiMethod";
      private const string AttributeApiPath = "HttpApiPath";
      private const string AttributeApiResultCode = "HttpApiResult";
      private const string AttributeApiTags = "HttpApiTags";
      private const string AttributeApiRequestName = "HttpApiRequestName";
      private const string AttributeApiQueryParameter = "HttpApiQueryParameter";
      private const string AttributeApiHeaderParameter = "HttpApiHeaderParameter";
      private const string DefaultHttpMethod = "post";
      private const int DefaultResponseCode = 200;

      /// <summary>
      /// General properties must be set first, because parameter splitting reads RequestPath and
      /// the body container takes its name from RequestName.
      /// </summary>
      public ApiMethodInfo(string serviceName, RodlOperation operation) {
        SetGeneralProperties(serviceName, operation);
        ParseParameters(operation);
      }

      private void 
      SetGeneralProperties(string serviceName, RodlOperation operation) {
        ServiceName = serviceName;
        MethodName = operation.Name;
        OperationId = GetOperationId(operation);
        RequestMethod = GetRequestMethod(operation);
        RequestPath = GetRequestPath(operation);
        RequestName = GetRequestName(serviceName, operation);
        ResultCode = GetResponseCode(operation);
        Documentation = operation.Documentation;
        MethodTags = GetMethodTags(operation);
      }

      private void
      ParseParameters(RodlOperation operation) {
        Result = operation.Result;
        var pathParameters = new List<RodlParameter>();
        var queryParameters = new List<RodlParameter>();
        var headerParameters = new List<RodlParameter>();
        var bodyParameters = new List<RodlParameter>();
        SplitInputParameters(operation.Items, pathParameters, queryParameters, headerParameters, bodyParameters);
      
        PathParameters = pathParameters.ToArray();
        QueryParameters = queryParameters.ToArray();
        HeaderParameters = headerParameters.ToArray();
        BodyParameter = CreateParametersContainer(bodyParameters);      
      }

      private string
      GetRequestMethod(RodlOperation operation) {
        var method = operation.CustomAttributes[AttributeApiMethod];
        // The verb is lowercased for use as a Swagger key, e.g. "GET" becomes "get"; with no
        // attribute it is "post".
        return !string.IsNullOrEmpty(method) ? method.ToLowerInvariant() : DefaultHttpMethod;
      }

      private string
      GetRequestPath(RodlOperation operation) {
        var path = operation.CustomAttributes[AttributeApiPath];
        // A missing leading slash is added, e.g. "orders/{id}" becomes "/orders/{id}".
        if (!string.IsNullOrEmpty(path) && !path.StartsWith("/", StringComparison.Ordinal)) {
          path = "/" + path;
        }
        return path;
      }

      private string
      GetRequestName(string serviceName, RodlOperation operation) {
        var name = operation.CustomAttributes[AttributeApiRequestName];
        // Without the attribute the body struct is named service + operation + "Request", e.g.
        // "ShopOrderRequest".
        return string.IsNullOrEmpty(name) ? serviceName + operation.Name + "Request" : name;
      }

      private int
      GetResponseCode(RodlOperation operation) {
        int responseCode;
        // A missing or non-numeric attribute gives 200.
        if (!int.TryParse(operation.CustomAttributes[AttributeApiResultCode], out responseCode))
          responseCode = DefaultResponseCode;
        return responseCode;
      }

      private string[]
      GetMethodTags(RodlOperation operation) {
        var tags = operation.CustomAttributes[AttributeApiTags];
        // Empty entries are dropped but spaces are kept, e.g. "a,,b" gives "a" and "b", and "a, b"
        // gives "a" and " b".
        return string.IsNullOrEmpty(tags) ? new string[0] : tags.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      }

      private string
      GetOperationId(RodlOperation operation) {
        return operation.CustomAttributes[AttributeApiOperationId];
      }

      private void
      SplitInputParameters(EntityCollection parameters, ICollection<RodlParameter> pathParameters, ICollection<RodlParameter> queryParameters,
                           ICollection<RodlParameter> headerParameters, ICollection<RodlParameter> bodyParameters) {
        if (parameters != null) foreach (RodlParameter parameter in parameters) {
          // Only parameters whose flag equals In are published; any other flag value is skipped.
          if (parameter.ParamFlag != ParamFlags.In) 
            continue;

          // A name used as a placeholder in the path wins over the query or header attributes, and
          // query wins over header; e.g. id in "/orders/{id}" is a path parameter.
          if (RequestPath.Contains("{" + parameter.Name + "}")) {
            pathParameters.Add(parameter);
          }
          else if (parameter.CustomAttributes[AttributeApiQueryParameter] == "1") {
            queryParameters.Add(parameter);
          }
          else if (parameter.CustomAttributes[AttributeApiHeaderParameter] == "1") {
            headerParameters.Add(parameter);
          }
          else {
            bodyParameters.Add(parameter);
          }
        }
      }

      private RodlStruct
      CreateParametersContainer(IList<RodlParameter> parameters) {
        // No body parameters means no body item, and the method may then have no parameters list
        // at all.
        if (parameters.Count == 0)
          return null;

        var container = new RodlStruct {Name = RequestName};
        if (parameters != null) using (var enumerator = parameters.GetEnumerator()) {
          if (enumerator != null)
            while (enumerator.MoveNext()) {
              var parameter = enumerator.Current;
              // Each body parameter becomes a field with the same name, type and documentation, so
              // the body is described as one object.
              container.Items.AddEntity(new RodlField {
                Name = parameter.Name,
                DataType = parameter.DataType,
                Documentation = parameter.Documentation
              });
            }
        }
        return container;
      }

      public static bool
      IsApiMethod(RodlOperation operation) {
        // The path attribute alone decides whether an operation is published.
        return !string.IsNullOrEmpty(operation.CustomAttributes[AttributeApiPath]);
      }

      public 
      string ServiceName { get; private set; }

      public 
      string MethodName { get; private set; }

      public 
      string OperationId { get; private set; }

      public 
      string RequestMethod { get; private set; }

      public 
      string RequestPath { get; private set; }

      public
      string RequestName { get; private set; }

      public 
      int ResultCode { get; private set; }

      public 
      string Documentation { get; private set; }

      public 
      string[] MethodTags { get; private set; }

      public 
      RodlParameter[] PathParameters { get; private set; }

      public 
      RodlParameter[] QueryParameters { get; private set; }

      public 
      RodlParameter[] HeaderParameters { get; private set; }

      public 
      RodlStruct BodyParameter { get; private set; }

      public 
      RodlParameter Result { get; private set; }

      public 
      bool HasParameters {
        get {
          // WriteApiMethodParameters uses this to skip the parameters list when all four groups
          // are empty.
          return BodyParameter != null || PathParameters.Length > 0 || QueryParameters.Length > 0 || HeaderParameters.Length > 0;
        }
      }
    }
    #endregion
  }
}
