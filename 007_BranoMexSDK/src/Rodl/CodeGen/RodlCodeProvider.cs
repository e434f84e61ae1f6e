/*
 * Builds CodeDOM trees for code generated from a loaded RODL library; concrete subclasses
 * implement GenerateCompileUnit and fill the shared namespace and compile unit made in the
 * constructor. Four lookup tables filled at construction map lower-cased RODL type names to .NET
 * type references, typed serializer method suffixes, streaming format names and the types that
 * need no disposer. The reader and writer helpers use these tables first and otherwise emit a
 * generic Read or Write call that carries typeof and a StreamingFormat member. Other helpers add
 * imports, decide whether an entity needs code, qualify ancestor names with the namespace of a
 * used RODL, and emit activator classes.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;


namespace BranoMex.SDK.Rodl.CodeGen
{
  internal abstract class RodlCodeProvider
  {
    /// <summary>
    /// Name of a local variable the generated method body must declare; AddParameterDisposer emits
    /// calls on it by this name and does not declare it.
    /// </summary>
    protected const string OBJECT_DISPOSER_NAME = "___objectDisposer";
    /// <summary>
    /// Maps RODL type names, lower-cased, to .NET type references. It holds exactly 23 entries: 15
    /// plain types and 8 nullable variants. Dictionary.Add throws on a duplicate key, so a repeated
    /// name in LoadTypeDictionaries makes the constructor fail.
    /// </summary>
    private readonly IDictionary<string, CodeTypeReference> fFrameworkTypes = new Dictionary<string, CodeTypeReference>(23);
    /// <summary>
    /// Suffix appended to "Read" or "Write" for types that have a dedicated serializer method.
    /// Binary and xsdatetime are absent, so they fall through to the generic call that passes
    /// typeof and a format.
    /// </summary>
    private readonly IDictionary<string, string> fSerializerMethodNames = new Dictionary<string, string>(16);
    /// <summary>
    /// Used only for the generic Read/Write path; types missing here, and not arrays of listed
    /// types, get StreamingFormat.Default.
    /// </summary>
    private readonly IDictionary<string, string> fStreamingFormats = new Dictionary<string, string>(8);
    /// <summary>
    /// Only the keys matter and the values are null. Unlike the other tables this one compares
    /// names case-insensitively, so callers pass DataType without lower-casing it.
    /// </summary>
    private readonly IDictionary<string, object> fDontNeedDisposers = new Dictionary<string, object>(16, StringComparer.OrdinalIgnoreCase);
    private readonly string _targetNamespace;

    protected readonly RodlLibrary _sourceLibrary;
    protected readonly bool _issFullFeatureSetSupported;
    protected readonly CodeNamespace _codeNamespace;
    protected readonly CodeCompileUnit _codeUnit;

    /// <summary>
    /// targetNamespace, when null or empty, falls back to the library's own namespace. The resolved
    /// name is used both for the single CodeNamespace and as the fallback in GetAncestorNamespace.
    /// </summary>
    protected RodlCodeProvider(RodlLibrary library, string targetNamespace, bool fullFeatureSetSupport)
    {
      // Runs before the fields are assigned because it reads only the flag, which picks the xml
      // mapping.
      this.LoadTypeDictionaries(fullFeatureSetSupport);

      this._sourceLibrary = library;
      this._targetNamespace = (!string.IsNullOrEmpty(targetNamespace) ? targetNamespace : library.Namespace);
      this._issFullFeatureSetSupported = fullFeatureSetSupport;

      this._codeNamespace = new CodeNamespace(this._targetNamespace);
      this._codeUnit = new CodeCompileUnit();
      // Every type and import added by the helpers goes into this one namespace, which is the only
      // namespace in the unit.
      this._codeUnit.Namespaces.Add(this._codeNamespace);
    }

    public abstract CodeCompileUnit GenerateCompileUnit();

    private void LoadTypeDictionaries(bool fullFeatureSetSupport)
    {
      fFrameworkTypes.Add("integer", new CodeTypeReference("System.Int32"));
      fFrameworkTypes.Add("datetime", new CodeTypeReference("System.DateTime"));
      fFrameworkTypes.Add("double", new CodeTypeReference("System.Double"));
      fFrameworkTypes.Add("currency", new CodeTypeReference("System.Decimal"));
      fFrameworkTypes.Add("decimal", new CodeTypeReference("System.Decimal"));
      fFrameworkTypes.Add("guid", new CodeTypeReference("System.Guid"));
      fFrameworkTypes.Add("widestring", new CodeTypeReference("System.String"));
      fFrameworkTypes.Add("ansistring", new CodeTypeReference("System.String"));
      fFrameworkTypes.Add("utf8string", new CodeTypeReference("System.String"));
      fFrameworkTypes.Add("int64", new CodeTypeReference("System.Int64"));
      fFrameworkTypes.Add("boolean", new CodeTypeReference("System.Boolean"));
      fFrameworkTypes.Add("variant", new CodeTypeReference("System.Object"));
      fFrameworkTypes.Add("binary", new CodeTypeReference("BranoMex.SDK.Types.Binary"));
      // With the full feature set xml maps to XmlNode; otherwise it maps to the LINQ XNode type.
      fFrameworkTypes.Add("xml", new CodeTypeReference(fullFeatureSetSupport ? "System.Xml.XmlNode" : "System.Xml.Linq.XNode"));
      fFrameworkTypes.Add("xsdatetime", new CodeTypeReference("BranoMex.SDK.Types.XsDateTime"));
      fFrameworkTypes.Add("nullableinteger", MakeNullable("System.Int32"));
      fFrameworkTypes.Add("nullabledatetime", MakeNullable("System.DateTime"));
      fFrameworkTypes.Add("nullabledouble", MakeNullable("System.Double"));
      fFrameworkTypes.Add("nullablecurrency", MakeNullable("System.Decimal"));
      fFrameworkTypes.Add("nullabledecimal", MakeNullable("System.Decimal"));
      fFrameworkTypes.Add("nullableguid", MakeNullable("System.Guid"));
      fFrameworkTypes.Add("nullableint64", MakeNullable("System.Int64"));
      fFrameworkTypes.Add("nullableboolean", MakeNullable("System.Boolean"));

      fSerializerMethodNames.Add("integer", "Int32");
      fSerializerMethodNames.Add("datetime", "DateTime");
      fSerializerMethodNames.Add("double", "Double");
      fSerializerMethodNames.Add("widestring", "WideString");
      fSerializerMethodNames.Add("ansistring", "AnsiString");
      fSerializerMethodNames.Add("utf8string", "Utf8String");
      fSerializerMethodNames.Add("guid", "Guid");
      fSerializerMethodNames.Add("decimal", "Decimal");
      fSerializerMethodNames.Add("currency", "Currency");
      fSerializerMethodNames.Add("int64", "Int64");
      fSerializerMethodNames.Add("boolean", "Boolean");
      fSerializerMethodNames.Add("variant", "Variant");
      fSerializerMethodNames.Add("xml", "Xml");
      fSerializerMethodNames.Add("nullableinteger", "NullableInt32");
      fSerializerMethodNames.Add("nullabledatetime", "NullableDateTime");
      fSerializerMethodNames.Add("nullabledouble", "NullableDouble");
      fSerializerMethodNames.Add("nullableguid", "NullableGuid");
      fSerializerMethodNames.Add("nullabledecimal", "NullableDecimal");
      fSerializerMethodNames.Add("nullablecurrency", "NullableCurrency");
      fSerializerMethodNames.Add("nullableint64", "NullableInt64");
      fSerializerMethodNames.Add("nullableboolean", "NullableBoolean");

      fStreamingFormats.Add("decimal", "Decimal");
      fStreamingFormats.Add("currency", "Currency");
      fStreamingFormats.Add("widestring", "WideString");
      fStreamingFormats.Add("ansistring", "AnsiString");
      fStreamingFormats.Add("utf8string", "Utf8String");
      fStreamingFormats.Add("variant", "Variant");

      fDontNeedDisposers.Add("integer", null);
      fDontNeedDisposers.Add("datetime", null);
      fDontNeedDisposers.Add("double", null);
      fDontNeedDisposers.Add("xsdatetime", null);
      fDontNeedDisposers.Add("widestring", null);
      fDontNeedDisposers.Add("ansistring", null);
      fDontNeedDisposers.Add("utf8string", null);
      fDontNeedDisposers.Add("currency", null);
      fDontNeedDisposers.Add("decimal", null);
      fDontNeedDisposers.Add("guid", null);
      fDontNeedDisposers.Add("int64", null);
      fDontNeedDisposers.Add("boolean", null);
    }

    /// <summary>
    /// Builds System.Nullable&lt;T&gt; with the named type as its single argument; for example
    /// "System.Int32" yields Nullable&lt;Int32&gt;.
    /// </summary>
    private static CodeTypeReference MakeNullable(string name)
    {
      var lTypeRef = new CodeTypeReference(typeof(Nullable<>));
      lTypeRef.TypeArguments.Add(new CodeTypeReference(name));
      return lTypeRef;
    }

    /// <summary>
    /// Lookup order is built-in table, then a library entity, then the raw name. "Integer" is
    /// lower-cased and hits System.Int32. An array entity with no custom attributes and element
    /// type "Integer" becomes a rank-1 array, Int32[]. An array with custom attributes, any other
    /// entity, or an unknown name becomes a reference to the name as written.
    /// </summary>
    protected CodeTypeReference ResolveDataTypeToTypeReference(string dataType)
    {
      CodeTypeReference lTypeRef;
      if (fFrameworkTypes.TryGetValue(dataType.ToLowerInvariant(), out lTypeRef))
      {
        return lTypeRef;
      }

      var lRodlEntity = _sourceLibrary.FindEntity(dataType);
      if (lRodlEntity == null)
      {
        return new CodeTypeReference(dataType);
      }

      var lRodlArray = lRodlEntity as RodlArray;
      if (lRodlArray != null)
      {
        // Element types are resolved recursively, so an array whose element type is itself such an
        // array yields a nested array reference.
        return lRodlArray.CustomAttributes.Count == 0 ?
          new CodeTypeReference(ResolveDataTypeToTypeReference(lRodlArray.ElementType), 1) :
          new CodeTypeReference(dataType);
      }

      return new CodeTypeReference(dataType);
    }

    protected CodeTypeReference ResolveDataTypeToTypeReference(RodlTypedEntity entity)
    {
      return this.ResolveDataTypeToTypeReference(entity.DataType);
    }

    /// <summary>
    /// Arrays take the format of their element type through recursion: an array of WideString
    /// returns "WideString". Null means no special format. The array lookup uses the name as
    /// passed, not the lower-cased copy.
    /// </summary>
    protected string GetStreamingFormat(string dataType)
    {
      var lDataType = dataType.ToLowerInvariant();
      if (fStreamingFormats.ContainsKey(lDataType))
      {
        return fStreamingFormats[lDataType];
      }

      // The cast assumes the Arrays collection yields array entities; a null result ends the
      // recursion with null.
      var lArray = (RodlArray)_sourceLibrary.Arrays.FindEntity(dataType);
      return lArray != null ? GetStreamingFormat(lArray.ElementType) : null;
    }

    private CodeExpression GetStreamingFormatExpression(string dataType)
    {
      // Null from GetStreamingFormat becomes the Default member of StreamingFormat.
      var lMethodName = this.GetStreamingFormat(dataType) ?? "Default";
      return new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(StreamingFormat)), lMethodName);
    }

    /// <summary>
    /// A parameter "Count" of type "Integer" yields message.ReadInt32("Count"). A struct type
    /// "Customer" yields (Customer)message.Read("Customer", typeof(Customer),
    /// StreamingFormat.Default). The cast is needed because the generic Read call is given the
    /// target type only as a typeof argument.
    /// </summary>
    protected CodeExpression GetMessageReaderMethod(RodlParameter entity, CodeExpression message)
    {
      var lDataTypeName = entity.DataType.ToLowerInvariant();
      if (fSerializerMethodNames.ContainsKey(lDataTypeName))
      {
        return new CodeMethodInvokeExpression(message, "Read" + fSerializerMethodNames[lDataTypeName],
          new CodePrimitiveExpression(entity.Name));
      }

      var lTypeRef = this.ResolveDataTypeToTypeReference(entity);
      return new CodeCastExpression(lTypeRef,
        new CodeMethodInvokeExpression(message, "Read", new CodePrimitiveExpression(entity.Name),
            new CodeTypeOfExpression(lTypeRef), GetStreamingFormatExpression(entity.DataType)));
    }

    /// <summary>
    /// The value written is a method argument named exactly like the entity, so the generated
    /// method must have a parameter with that name. The typed path passes only the name and the
    /// value; the generic path also passes typeof and the streaming format.
    /// </summary>
    protected CodeMethodInvokeExpression GetMessageWriterMethod(RodlTypedEntity entity, CodeExpression message)
    {
      var lDataTypeName = entity.DataType.ToLowerInvariant();
      return fSerializerMethodNames.ContainsKey(lDataTypeName) ?
        new CodeMethodInvokeExpression(message, ("Write" + fSerializerMethodNames[lDataTypeName]),
          new CodePrimitiveExpression(entity.Name),
          new CodeArgumentReferenceExpression(entity.Name)) :
        new CodeMethodInvokeExpression(message, "Write", new CodePrimitiveExpression(entity.Name),
          new CodeArgumentReferenceExpression(entity.Name),
          new CodeTypeOfExpression(this.ResolveDataTypeToTypeReference(entity)),
          this.GetStreamingFormatExpression(entity.DataType));
    }

    /// <summary>
    /// Nullable types, xml, binary, variant and any user-defined type are not in the table, so they
    /// all get a disposer entry.
    /// </summary>
    protected bool IsParameterDisposerNeeded(RodlParameter parameter)
    {
      return !fDontNeedDisposers.ContainsKey(parameter.DataType);
    }

    /// <summary>
    /// Checks run in a fixed order and the first match decides. The entity's own flag wins, then
    /// entities defined in this library are always generated. Next comes the flag of the used RODL
    /// object already attached to the entity, then an empty id, which means yes. Finally the flag
    /// of the Uses entry whose id matches.
    /// </summary>
    protected bool IsCodeGenerationRequired(RodlEntity entity)
    {
      if (entity.DontApplyCodeGen)
      {
        return false;
      }
      if (!entity.IsFromUsedRodl)
      {
        return true;
      }
      if (entity.FromUsedRodl != null)
      {
        return !entity.FromUsedRodl.DontApplyCodeGen;
      }
      if (entity.FromUsedRodlId == Guid.Empty)
      {
        return true;
      }
      var _Uses = _sourceLibrary.Uses;
      if (_Uses != null)
      {
        foreach (RodlUse lUse in _Uses)
        {
          if (lUse.UsedRodlId == entity.FromUsedRodlId)
          {
            return !lUse.DontApplyCodeGen;
          }
        }
      }
      // Fallback: usually it is safe to generate code when unsure.
      return true;
    }

    /// <summary>
    /// With ancestor "Base", prefix "I" and empty suffix the name is "IBase". It is qualified, as
    /// in "Ns.IBase", only when the ancestor comes from a used RODL and GetAncestorNamespace
    /// returns a non-empty name. With no resolved ancestor entity, the raw AncestorName gets the
    /// same prefix and suffix without any namespace, or defaultAncestor is returned when that name
    /// is empty.
    /// </summary>
    protected string FindEntityAncestor(RodlEntityWithAncestor entity, string defaultAncestor, string prefix, string suffix)
    {
      var lAncestorEntity = entity.AncestorEntity;
      if (lAncestorEntity != null)
      {
        var lAncestorName = prefix + lAncestorEntity.Name + suffix;
        if (!lAncestorEntity.IsFromUsedRodl)
        {
          return lAncestorName;
        }

        string ns = this.GetAncestorNamespace(lAncestorEntity);
        return string.IsNullOrEmpty(ns) ? lAncestorName : ns + "." + lAncestorName;
      }

      return string.IsNullOrEmpty(entity.AncestorName) ? defaultAncestor :
        prefix + entity.AncestorName + suffix;
    }

    /// <summary>
    /// Prefers the namespace of the attached used RODL, then the NetModule of the matching Uses
    /// entry's Includes, and falls back to this unit's target namespace. A matching entry with null
    /// Includes also gives the target namespace.
    /// </summary>
    private string GetAncestorNamespace(RodlEntity ancestor)
    {
      if (ancestor.FromUsedRodl != null && !string.IsNullOrEmpty(ancestor.FromUsedRodl.Namespace))
      {
        return ancestor.FromUsedRodl.Namespace;
      }
      if (ancestor.FromUsedRodlId != Guid.Empty)
      {
        var uses = _sourceLibrary.Uses;
        if (uses != null)
        {
          foreach (RodlUse lUse in uses)
          {
            if (lUse.UsedRodlId != ancestor.FromUsedRodlId) { continue; }
            // Only the first Uses entry with the ancestor's id is consulted.
            return lUse.Includes == null ? _targetNamespace : lUse.Includes.NetModule;
          }
        }
      }
      return _targetNamespace;
    }

    /// <summary>
    /// Same shape as GetMessageReaderMethod, but the receiver is a variable named "serializer" that
    /// the generated method must have in scope, and the value is named after the field.
    /// </summary>
    protected CodeExpression GetSerializerReaderMethod(RodlField field)
    {
      var lDataTypeName = field.DataType.ToLowerInvariant();
      if (fSerializerMethodNames.ContainsKey(lDataTypeName))
      {
        return new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("serializer"),
          "Read" + fSerializerMethodNames[lDataTypeName],
          new CodePrimitiveExpression(field.Name));
      }

      var lTypeRef = this.ResolveDataTypeToTypeReference(field.DataType);
      return new CodeCastExpression(lTypeRef,
        new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("serializer"), "Read",
          new CodePrimitiveExpression(field.Name), new CodeTypeOfExpression(lTypeRef),
            GetStreamingFormatExpression(field.DataType)));
    }

    /// <summary>
    /// The value written is this.&lt;field name&gt;, so the generated class must expose a property
    /// named like the field.
    /// </summary>
    protected CodeMethodInvokeExpression GetSerializerWriterMethod(RodlField field)
    {
      var lDataTypeName = field.DataType.ToLowerInvariant();
      return fSerializerMethodNames.ContainsKey(lDataTypeName) ?
        new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("serializer"),
          ("Write" + fSerializerMethodNames[lDataTypeName]), new CodePrimitiveExpression(field.Name),
          this.GetPropertyReference(field.Name)) :
        new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("serializer"), "Write",
          new CodePrimitiveExpression(field.Name),
          this.GetPropertyReference(field.Name),
          new CodeTypeOfExpression(this.ResolveDataTypeToTypeReference(field.DataType)),
            GetStreamingFormatExpression(field.DataType));
    }

    protected void AddDefaultClientNamespaces()
    {
      this._codeNamespace.Imports.Add(new CodeNamespaceImport("System"));
      this._codeNamespace.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
      this._codeNamespace.Imports.Add(new CodeNamespaceImport("BranoMex.SDK"));
      this._codeNamespace.Imports.Add(new CodeNamespaceImport("BranoMex.SDK.Types"));
    }

    /// <summary>
    /// AddDefaultClientNamespaces adds its imports without checking, so calling both methods on the
    /// same provider imports those namespaces twice.
    /// </summary>
    protected void AddDefaultServerNamespaces()
    {
      // Server imports build on the client set, so every server unit also gets System,
      // System.Collections.Generic, BranoMex.SDK and BranoMex.SDK.Types.
      this.AddDefaultClientNamespaces();

      this._codeNamespace.Imports.Add(new CodeNamespaceImport("BranoMex.SDK.Server"));
      this._codeNamespace.Imports.Add(new CodeNamespaceImport("BranoMex.SDK.Server.ClassFactories"));
    }

    /// <summary>
    /// For each Uses entry an explicit namespace becomes an import. Otherwise a name with the
    /// prefix tested below imports a fixed server namespace. Any other entry only produces comments
    /// telling the reader that the RODL must share this namespace.
    /// </summary>
    protected void AddUsedNamespaces()
    {
      var _Uses = _sourceLibrary.Uses;
      if (_Uses != null)
      {
        foreach (RodlUse lUse in _Uses)
        {
          if (!string.IsNullOrEmpty(lUse.Namespace))
          {
            this._codeNamespace.Imports.Add(new CodeNamespaceImport(lUse.Namespace));
          }
          else if (lUse.Name.StartsWith("DataAbstract"))
          {
            this._codeNamespace.Imports.Add(new CodeNamespaceImport("BranoMex.DataAbstract.Server"));
          }
          else
          {
            this._codeNamespace.Comments.Add(
              new CodeCommentStatement(string.Format("Requires RODL file {0} ({1}) in the same namespace.", lUse.Name, lUse.FileName)));

            // An extra warning comment marks a used RODL that was not loaded. Generation still
            // continues.
            if (!lUse.Loaded)
            {
              this._codeNamespace.Comments.Add(
                new CodeCommentStatement(string.Format("WARNING! RODL file {0} ({1}) was not found by the code generator.", lUse.Name, lUse.FileName)));
            }

            // An empty comment line separates the notes written for consecutive used RODL files.
            this._codeNamespace.Comments.Add(new CodeCommentStatement(""));
          }
        }
      }
    }

    /// <summary>
    /// Emits ___objectDisposer.Add(paramName) only for types that need disposal; plain value types
    /// and strings are skipped.
    /// </summary>
    protected void AddParameterDisposer(CodeStatementCollection statements, RodlParameter parameter)
    {
      if (!this.IsParameterDisposerNeeded(parameter))
      {
        return;
      }

      statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(OBJECT_DISPOSER_NAME),
        "Add", new CodeVariableReferenceExpression(parameter.Name)));
    }

    /// <summary>
    /// Does nothing unless the full feature set is on. The attribute gets Exclude = true.
    /// ApplyToMembers = false is set only when applyToMembers is false; otherwise it is left out
    /// and the attribute's own default applies.
    /// </summary>
    protected void AddObfuscationExcludeAttribute(CodeTypeMember entity, bool applyToMembers)
    {
      if (this._issFullFeatureSetSupported)
      {
        var lObfuscationRef = new CodeTypeReference(typeof(System.Reflection.ObfuscationAttribute));
        var lAttribute = new CodeAttributeDeclaration(lObfuscationRef);
        lAttribute.Arguments.Add(new CodeAttributeArgument("Exclude", new CodePrimitiveExpression(true)));
        if (!applyToMembers)
          lAttribute.Arguments.Add(new CodeAttributeArgument("ApplyToMembers", new CodePrimitiveExpression(false)));
        entity.CustomAttributes.Add(lAttribute);
      }
    }

    /// <summary>
    /// Emits a class &lt;entity&gt;_Activator deriving from object and implementing baseInterface.
    /// It has a public parameterless constructor and a CreateInstance method tied to that interface
    /// through ImplementationTypes. The generator delegate builds the returned expression from the
    /// entity name. Abstract entities get a body that throws ServerSetupException instead.
    /// </summary>
    private void GenerateEntityActivator(string entityName, bool isAbstract, string baseInterface, Type resultType, Func<string, CodeExpression> activatorExpressionGenerator)
    {
      var lEntityActivator = new CodeTypeDeclaration(entityName + "_Activator");
      lEntityActivator.IsClass = true;
      lEntityActivator.BaseTypes.Add(typeof(object));
      lEntityActivator.BaseTypes.Add(baseInterface);
      this.AddObfuscationExcludeAttribute(lEntityActivator, false);

      var lEntityActivatorConstructor = new CodeConstructor();
      lEntityActivatorConstructor.Attributes = MemberAttributes.Public;
      lEntityActivator.Members.Add(lEntityActivatorConstructor);

      var lCreateInstanceMethod = new CodeMemberMethod();
      lCreateInstanceMethod.Name = "CreateInstance";
      lCreateInstanceMethod.Attributes = MemberAttributes.Final | MemberAttributes.Public;
      lCreateInstanceMethod.ImplementationTypes.Add(new CodeTypeReference(baseInterface));
      lCreateInstanceMethod.ReturnType = new CodeTypeReference(resultType);

      var lCreateInstanceMethodBody = !isAbstract
        ? new CodeMethodReturnStatement(activatorExpressionGenerator(entityName))
        : (CodeStatement)new CodeThrowExceptionStatement(new CodeObjectCreateExpression(
          new CodeTypeReference(typeof(BranoMex.SDK.Exceptions.ServerSetupException)),
          new CodePrimitiveExpression("Cannot activate abstract entity " + entityName)));
      lCreateInstanceMethod.Statements.Add(lCreateInstanceMethodBody);
      lEntityActivator.Members.Add(lCreateInstanceMethod);

      this._codeNamespace.Types.Add(lEntityActivator);
    }

    /// <summary>
    /// Plain entities implement ITypeActivator and CreateInstance returns new &lt;entityName&gt;()
    /// typed as object.
    /// </summary>
    private void GenerateEntityActivator(string entityName, bool isAbstract)
    {
      this.GenerateEntityActivator(entityName, isAbstract, "BranoMex.SDK.ITypeActivator",
        typeof(object), name => new CodeObjectCreateExpression(name));
    }

    /// <summary>
    /// Services get a service activator; every other complex entity gets the plain type activator.
    /// </summary>
    protected void GenerateEntityActivator(RodlComplexEntity entity)
    {
      if (entity is RodlService)
      {
        this.GenerateServiceActivator(entity.Name, entity.Abstract);
      }
      else
      {
        this.GenerateEntityActivator(entity.Name, entity.Abstract);
      }
    }

    /// <summary>
    /// CreateInstance returns ObjectActivator.GetInstance(typeof(service)) on the server Engine,
    /// cast to IROService, so services are not created through a direct constructor call.
    /// </summary>
    private void GenerateServiceActivator(string serviceName, bool isAbstract)
    {
      this.GenerateEntityActivator(serviceName, isAbstract, "BranoMex.SDK.Server.IServiceActivator",
        typeof(IROService), name => new CodeCastExpression(new CodeTypeReference(typeof(IROService)),
            new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("BranoMex.SDK.Server.Engine"),
               "ObjectActivator"),
              "GetInstance", new CodeTypeOfExpression(serviceName))));
    }

    /// <summary>
    /// Yields this.&lt;propertyName&gt;; the name is not checked against any declared member.
    /// </summary>
    protected CodePropertyReferenceExpression GetPropertyReference(string propertyName)
    {
      return new CodePropertyReferenceExpression()
      {
        TargetObject = new CodeThisReferenceExpression(),
        PropertyName = propertyName
      };
    }
  }
}
