/*
 * Turns a parsed RODL library into a CodeDOM tree of client-side C# declarations: enums, array and
 * struct classes with serialization methods, exception classes, event sink interfaces with static
 * invokers, and sync and async service interfaces with proxy and co-classes. GenerateCompileUnit
 * drives the work, calling one Generate* pass per entity kind over the inherited _sourceLibrary.
 * Each pass appends the types it builds to the _codeNamespace shared through RodlCodeProvider. Two
 * constructor flags steer the passes: definitions-only mode drops attributes, activators,
 * read/write methods and runtime classes, and the async/await flag adds Task-returning wrappers to
 * async service interfaces. Generated locals and parameters use fixed triple-underscore names that
 * the emitted statements refer to by string.
 */
using System;
using System.Collections;
using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Types;
using RawCode = System.CodeDom.CodeSnippetExpression;
using TypeOf = System.CodeDom.CodeTypeOfExpression;
using TypeReference = System.CodeDom.CodeTypeReference;
using PropInfo = System.CodeDom.CodeMemberProperty;
using ExprStmt = System.CodeDom.CodeExpressionStatement;
using Comment = System.CodeDom.CodeCommentStatement;
using RO = BranoMex.SDK;

namespace BranoMex.SDK.Rodl.CodeGen
{
  /// <summary>
  /// Sealed specialization of RodlCodeProvider that adds only the client interface generation. It
  /// relies on inherited members it doesn't declare: _sourceLibrary, _codeNamespace, _codeUnit,
  /// ResolveDataTypeToTypeReference, FindEntityAncestor and the message and serializer expression
  /// helpers.
  /// </summary>
  internal sealed class RodlIntfCodeProvider : RodlCodeProvider
  {
    #region Public definitions and functions

    /// <summary>
    /// The library, target namespace and full-feature flag go to the base; the other two flags are
    /// kept for the passes. With definitionsOnly true, arrays, enums, structs, exceptions and
    /// interfaces are still emitted, but Remotable attributes, activators,
    /// ReadComplex/WriteComplex, event sink invokers, proxies and co-classes are left out.
    /// </summary>
    public RodlIntfCodeProvider(RodlLibrary library, string targetNamespace, bool fullFeatureSetSupport, bool asyncAwaitSupport, bool definitionsOnly) : base(library, targetNamespace, fullFeatureSetSupport)
    {
      _implementAsyncAwaitSupport = asyncAwaitSupport;
      _generateDefinitionsOnly = definitionsOnly;
    }

    /// <summary>
    /// Namespace imports are added before any type pass. The passes then append types in a fixed
    /// order, so the generated file lists arrays first and service types last. The returned object
    /// is the inherited _codeUnit, while every type produced here goes into _codeNamespace.
    /// </summary>
    public override CodeCompileUnit GenerateCompileUnit()
    {
      AddDefaultClientNamespaces();
      AddUsedNamespaces();

      GenerateArrays();
      GenerateEnums();
      GenerateStructs();
      GenerateExceptions();

      GenerateEventSinks();

      GenerateServiceInterfaces();

      return _codeUnit;

    }
    #endregion

    #region Private Const
    /// <summary>
    /// Prefix for the private backing fields of struct and exception properties: a RODL field Id
    /// becomes the field ___Id behind the public property Id.
    /// </summary>
    private const string FIELD_PREFIX = "___";
    /// <summary>
    /// The names below are fixed identifiers emitted into generated code for parameters and locals.
    /// RODL parameter names are emitted as written, so the shared triple-underscore prefix keeps
    /// them apart unless a RODL name starts the same way.
    /// </summary>
    private const string EVENT_HANDLERS_PARAMETER = "___handlers";
    private const string MESSAGE_PARAMETER = "___message";
    private const string INDEX = "___i";
    private const string LOCAL_MESSAGE = "___localMessage";
    /// <summary>
    /// Both name methods invoked on this inside generated proxy methods: each call gets its message
    /// from ___GetMessage and hands it back through ___ClearMessage, from a finally block or, in
    /// Begin methods, a catch block.
    /// </summary>
    private const string GET_MESSAGE = "___GetMessage";
    private const string CLEAR_MESSAGE = "___ClearMessage";
    private const string ASYNC_RESULT = "___asyncResult";
    private const string CALLBACK = "___callback";
    private const string USER_DATA = "___userData";
    #endregion

    #region Private

    /// <summary>
    /// Read only in GenerateServiceAsyncInterface, where it is the starting value for whether an
    /// operation gets a Task-returning &lt;Op&gt;Async wrapper.
    /// </summary>
    private readonly bool _implementAsyncAwaitSupport;
    /// <summary>
    /// Checked by each pass before it adds Remotable attributes, activators, serialization
    /// overrides, invokers, proxies or co-classes.
    /// </summary>
    private readonly bool _generateDefinitionsOnly;

    private void GenerateArrays()
    {
      EntityCollection c = _sourceLibrary.Arrays;
      if (c != null)
      {
        foreach (RodlArray lEntity in c)
        {
          // An array without custom attributes gets no declaration from this pass, even when
          // IsCodeGenerationRequired returns true for it.
          if ((!IsCodeGenerationRequired(lEntity)) || (lEntity.CustomAttributes.Count == 0))
          {
            continue;
          }
          GenerateArray(lEntity);
        }
      }
    }

    /// <summary>
    /// Declares a partial class named after the array that derives from the generic ArrayType,
    /// closed over the element type. For example, an array IntList of Integer becomes IntList :
    /// ArrayType&lt;T&gt;, where T is whatever ResolveDataTypeToTypeReference returns for Integer.
    /// </summary>
    private void GenerateArray(RodlArray entity)
    {
			
      CodeTypeDeclaration lTypeDeclaration = new CodeTypeDeclaration(entity.Name);
      TypeReference lElemTypeRef = ResolveDataTypeToTypeReference(entity.ElementType);
      lTypeDeclaration.BaseTypes.Add(new TypeReference("BranoMex.SDK.Types.ArrayType", lElemTypeRef));
      lTypeDeclaration.IsPartial = true;

      // Passing false gives the Remotable attribute no ActivatorClass argument, unlike structs. In
      // definitions-only mode no attribute is added at all. Custom attribute handlers are added in
      // both modes.
      AddTypeSerializationAttributes(lTypeDeclaration, false);
      GenerateCustomAttributeHandlers(lTypeDeclaration, entity.CustomAttributes);

      _codeNamespace.Types.Add(lTypeDeclaration);
    }

    private void GenerateEnums()
    {
      EntityCollection c = _sourceLibrary.Enums;
      if (c != null)
      {
        foreach (RodlEnum lEntity in c)
        {
          if (!IsCodeGenerationRequired(lEntity))
          {
            continue;
          }
          GenerateEnum(lEntity);
        }
      }
    }

    private void GenerateEnum(RodlEnum entity)
    {
      
      
      CodeTypeDeclaration lTypeDeclaration = new CodeTypeDeclaration(entity.Name);
      
      lTypeDeclaration.IsEnum = true;
      // The Int32 base makes the emitted enum's underlying type explicit.
      lTypeDeclaration.BaseTypes.Add(typeof(Int32));
      if (!_generateDefinitionsOnly)
        lTypeDeclaration.CustomAttributes.Add(new CodeAttributeDeclaration("BranoMex.SDK.Remotable"));
      AddObfuscationExcludeAttribute(lTypeDeclaration, true);


      // Values are numbered by position, not taken from the RODL. An enum with Red, Green and Blue
      // produces Red = 0, Green = 1 and Blue = 2, so reordering values in the RODL changes their
      // numbers.
      for (var i = 0; i < entity.Count; i++)
      {
        CodeMemberField lField = new CodeMemberField();

        RodlEnumValue lEnumValue = entity[i];
        lField.Name = lEnumValue.Name;
        lField.InitExpression = new CodePrimitiveExpression(i);
        // CodeDOM marks enum members with MemberAttributes.Const; the InitExpression above gives
        // the member its value.
        lField.Attributes = MemberAttributes.Const;

        // SOAPName is looked up per value. String.IsNullOrEmpty covers both a null and an empty
        // result, and in either case no attribute is added. Otherwise the name becomes the single
        // argument of RODLOriginalSOAPNameAttribute on that constant.
        string lSOAPName = lEnumValue.CustomAttributes["SOAPName"];
        if (!String.IsNullOrEmpty(lSOAPName))
        {
          lField.CustomAttributes.Add(new CodeAttributeDeclaration("BranoMex.SDK.RODLOriginalSOAPNameAttribute", new CodeAttributeArgument(new CodePrimitiveExpression(lSOAPName))));
        }

        lTypeDeclaration.Members.Add(lField);
      }

      _codeNamespace.Types.Add(lTypeDeclaration);
    }

    private void GenerateStructs()
    {
      EntityCollection c = _sourceLibrary.Structs;
      if (c != null)
      {
        foreach (RodlStruct lEntity in c)
        {
          if (!IsCodeGenerationRequired(lEntity))
          {
            continue;
          }
          // Outside definitions-only mode, GenerateEntityActivator runs for the struct as well.
          // The struct's Remotable attribute names a type <StructName>_Activator through its
          // ActivatorClass argument.
          GenerateStruct(lEntity);

          // Struct activator
          if (!_generateDefinitionsOnly)
            GenerateEntityActivator(lEntity);
        }
      }


    }

    private void GenerateStruct(RodlStruct entity)
    {
      
      CodeTypeDeclaration lTypeDeclaration = new CodeTypeDeclaration(entity.Name);
      lTypeDeclaration.IsClass = true;
      lTypeDeclaration.IsPartial = true;
      lTypeDeclaration.TypeAttributes = TypeAttributes.Public;
      
      // FindEntityAncestor picks the base class, with ComplexType handed to it as the default for
      // structs that have no ancestor.
      lTypeDeclaration.BaseTypes.Add(FindEntityAncestor(entity, "BranoMex.SDK.Types.ComplexType", "", ""));
      // Passing true adds ActivatorClass = typeof(<StructName>_Activator) to the Remotable
      // attribute, unless definitions-only mode suppresses all serialization attributes.
      AddTypeSerializationAttributes(lTypeDeclaration, !_generateDefinitionsOnly);
      AddObfuscationExcludeAttribute(lTypeDeclaration, true);

      // An abstract struct gets the abstract modifier plus a protected parameterless constructor,
      // so generated or handwritten subclasses can still chain to it.
      if (entity.Abstract)
      {
        lTypeDeclaration.TypeAttributes |= TypeAttributes.Abstract;
        lTypeDeclaration.Members.Add(new CodeConstructor { Attributes = MemberAttributes.Family});      
      }

      if (entity != null)
      {
        IEnumerator lFieldsEnumerator = (entity).GetEnumerator();
        if (lFieldsEnumerator != null)
        {
          try
          {
            while (lFieldsEnumerator.MoveNext())
            {
              RodlField lField = (RodlField) lFieldsEnumerator.Current;

              // Each RODL field becomes two members: a private field ___<Name> and a public
              // property <Name> over it. The field gets an initializer only when a usable Default
              // attribute exists.
              CodeMemberField lStructField = new CodeMemberField();
              lStructField.Name = FIELD_PREFIX + lField.Name;
              lStructField.Type = ResolveDataTypeToTypeReference(lField.DataType);
              lStructField.Attributes = MemberAttributes.Private;
              lTypeDeclaration.Members.Add(lStructField);
              
              // The data type name is upper-cased first, so Integer and INTEGER match alike.
              // Integer types are parsed with Convert.ToInt32, the string types take the text as
              // written, and Boolean goes through Convert.ToBoolean. Any other type leaves value
              // null and the field gets no initializer. For example, Default "5" on an Integer
              // field emits ___Count = 5. Convert throws FormatException on text it can't parse,
              // which stops generation.
              if (lField.CustomAttributes.ContainsKey("Default"))
              {
                object value;
                var dataType = lField.DataType.ToUpperInvariant();
                if (String.Equals(dataType, "INTEGER") || String.Equals(dataType,"INT64"))
                  value = Convert.ToInt32(lField.CustomAttributes["Default"]);
                else if (String.Equals(dataType, "STRING") || String.Equals(dataType, "WIDESTRING")|| String.Equals(dataType, "UTF8STRING"))
                  value = lField.CustomAttributes["Default"];
                else if (String.Equals(dataType, "BOOLEAN"))
                  value = Convert.ToBoolean(lField.CustomAttributes["Default"]);
                else
                  value = null;


                if (value != null)
                  lStructField.InitExpression = new CodePrimitiveExpression(value);
              }

              PropInfo lProperty = new PropInfo();
              lProperty.Name = lField.Name;
              lProperty.Attributes = System.CodeDom.MemberAttributes.Public;
              lProperty.Type = ResolveDataTypeToTypeReference(lField.DataType);
              lProperty.HasGet = true;
              lProperty.HasSet = true;

              // StreamAs is added only when GetStreamingFormat returns a name for this data type.
              // That name is emitted as a member reference on StreamingFormat, so it has to be an
              // existing member of that type for the output to compile.
              var lStreamFormat = GetStreamingFormat(lField.DataType);
              if (lStreamFormat != null)
              {
                var lCDA = new CodeAttributeDeclaration("BranoMex.SDK.StreamAs");
                lCDA.Arguments.Add(new CodeAttributeArgument(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(StreamingFormat)), lStreamFormat)));
                lProperty.CustomAttributes.Add(lCDA);
              }
              
              // The getter and setter reach the backing field by its bare name. The setter then
              // calls TriggerPropertyChanged with the property name on every assignment, including
              // one that stores the same value again.
              lProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(lStructField.Name)));
              lProperty.SetStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(lStructField.Name),new CodePropertySetValueReferenceExpression()));
              lProperty.SetStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "TriggerPropertyChanged", new CodePrimitiveExpression(lField.Name)));
              lTypeDeclaration.Members.Add(lProperty);
            }
          }
          finally
          {
            // This mirrors what foreach does: the enumerator is disposed only if it implements
            // IDisposable.
            if (lFieldsEnumerator is IDisposable)
            {
              (lFieldsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }

      // The ReadComplex/WriteComplex overrides exist only outside definitions-only mode. The
      // custom attribute handlers after them are added in both modes.
      if (!_generateDefinitionsOnly)
      {
        lTypeDeclaration.Members.Add(GenerateStructReadMethod(entity));
        lTypeDeclaration.Members.Add(GenerateStructWriteMethod(entity));
      }
      GenerateCustomAttributeHandlers(lTypeDeclaration, entity.CustomAttributes);

      _codeNamespace.Types.Add(lTypeDeclaration);
    }

    /// <summary>
    /// Emits WriteComplex(serializer) as a single if/else on serializer.RecordStrictOrder. The
    /// strict branch calls base.WriteComplex when there is an ancestor, then writes only the fields
    /// this struct adds, in declaration order. The other branch writes every field of the hierarchy
    /// by itself, sorted by name ignoring case. Example: ancestor fields Id and Name plus own
    /// fields Zip and Age; strict writes base then Zip, Age, otherwise the order is Age, Id, Name,
    /// Zip.
    /// </summary>
    private CodeMemberMethod GenerateStructWriteMethod(RodlStruct entity)
    {

      CodeMemberMethod lWriteMethod = new CodeMemberMethod();
      lWriteMethod.Name = "WriteComplex";
      lWriteMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
      lWriteMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.Serializer), "serializer"));

      var lConditionStatement = new CodeConditionStatement();
      lConditionStatement.Condition = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("serializer"), "RecordStrictOrder");

      if (entity.AncestorEntity != null)
        lConditionStatement.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "WriteComplex", new CodeVariableReferenceExpression("serializer")));

      // Keys are compared case-insensitively, so Name and NAME count as one field. Because
      // SortedList keeps its keys in order, this list also fixes the order of the non-strict
      // branch.
      var lProcessedFields = new SortedList(StringComparer.OrdinalIgnoreCase);
      // Walks every ancestor level, nearest first. The walk stops at a null AncestorEntity or at
      // one that isn't a RodlStruct. SortedList.Add throws ArgumentException when two levels
      // declare the same name.
      for (RodlStruct lCurrent = entity.AncestorEntity as RodlStruct; lCurrent != null; lCurrent = lCurrent.AncestorEntity as RodlStruct)
      {
        if (lCurrent != null)
        {
          IEnumerator lAncestorFieldsEnumerator = lCurrent.GetEnumerator();
          if (lAncestorFieldsEnumerator != null)
          {
            try
            {
              while (lAncestorFieldsEnumerator.MoveNext())
              {
                RodlField lField = (RodlField) lAncestorFieldsEnumerator.Current;
                lProcessedFields.Add(lField.Name, lField);
              }
            }
            finally
            {
              if (lAncestorFieldsEnumerator is IDisposable)
              {
                (lAncestorFieldsEnumerator as IDisposable).Dispose();
              }
            }
          }
        }
      }

      if (entity != null)
      {
        IEnumerator lFieldsEnumerator = (entity).GetEnumerator();
        if (lFieldsEnumerator != null)
        {
          try
          {
            while (lFieldsEnumerator.MoveNext())
            {
              RodlField lField = (RodlField) lFieldsEnumerator.Current;
              // An own field whose name an ancestor already declares is skipped. In strict mode it
              // is written by the base call; otherwise it is written once, from the ancestor's
              // RodlField.
              if (lProcessedFields.ContainsKey(lField.Name))
              {
                continue;
              }
              lProcessedFields.Add(lField.Name, lField);
              lConditionStatement.TrueStatements.Add(GetSerializerWriterMethod(lField));
            }
          }
          finally
          {
            if (lFieldsEnumerator is IDisposable)
            {
              (lFieldsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }

      // Keys enumerate in sorted order. Each key's RodlField produces one write in the else
      // branch, covering ancestor and own fields together.
      var lOthers = lProcessedFields.Keys;
      if (lOthers != null)
      {
        IEnumerator lFieldsEnumerator = (lOthers).GetEnumerator();
        if (lFieldsEnumerator != null)
        {
          try
          {
            while (lFieldsEnumerator.MoveNext())
            {
              object lKey = lFieldsEnumerator.Current;
              RodlField lField = (RodlField) lProcessedFields[lKey];
              lConditionStatement.FalseStatements.Add(GetSerializerWriterMethod(lField));
            }
          }
          finally
          {
            if (lFieldsEnumerator is IDisposable)
            {
              (lFieldsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }

      lWriteMethod.Statements.Add(lConditionStatement);
      return lWriteMethod;
    }

    /// <summary>
    /// Mirror of GenerateStructWriteMethod: it has the same RecordStrictOrder split, the same base
    /// call, the same field set and the same order, and each step assigns a member from a
    /// serializer read. Keeping both methods in this order lets a record written by one branch be
    /// read back field by field by the same branch.
    /// </summary>
    private CodeMemberMethod GenerateStructReadMethod(RodlStruct entity)
    {

      CodeMemberMethod lReadMethod = new CodeMemberMethod();
      lReadMethod.Name = "ReadComplex";
      lReadMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
      lReadMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.Serializer), "serializer"));

      var lConditionStatement = new CodeConditionStatement();
      lConditionStatement.Condition = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("serializer"), "RecordStrictOrder");

      if (entity.AncestorEntity != null)
        lConditionStatement.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "ReadComplex", new CodeVariableReferenceExpression("serializer")));

      var lProcessedFields = new SortedList(StringComparer.OrdinalIgnoreCase);
      for (RodlStruct lCurrent = entity.AncestorEntity as RodlStruct; lCurrent != null; lCurrent = lCurrent.AncestorEntity as RodlStruct)
      {
        if (lCurrent != null)
        {
          IEnumerator lAncestorFieldsEnumerator = (lCurrent).GetEnumerator();
          if (lAncestorFieldsEnumerator != null)
          {
            try
            {
              while (lAncestorFieldsEnumerator.MoveNext())
              {
                RodlField lField = (RodlField) lAncestorFieldsEnumerator.Current;
                lProcessedFields.Add(lField.Name, lField);
              }
            }
            finally
            {
              if (lAncestorFieldsEnumerator is IDisposable)
              {
                (lAncestorFieldsEnumerator as IDisposable).Dispose();
              }
            }
          }
        }
      }

      if (entity != null)
      {
        IEnumerator lFieldsEnumerator = (entity).GetEnumerator();
        if (lFieldsEnumerator != null)
        {
          try
          {
            while (lFieldsEnumerator.MoveNext())
            {
              RodlField lField = (RodlField) lFieldsEnumerator.Current;
              // Same skip rule as the writer: a field shadowed by an ancestor name is read only
              // once, either by base.ReadComplex or in the sorted branch.
              if (lProcessedFields.ContainsKey(lField.Name))
              {
                continue;
              }
              lProcessedFields.Add(lField.Name, lField);
              lConditionStatement.TrueStatements.Add(new CodeAssignStatement(GetPropertyReference(lField.Name), GetSerializerReaderMethod(lField)));
            }
          }
          finally
          {
            if (lFieldsEnumerator is IDisposable)
            {
              (lFieldsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }

      var lOthers = lProcessedFields.Keys;
      if (lOthers != null)
      {
        IEnumerator lFieldsEnumerator = (lOthers).GetEnumerator();
        if (lFieldsEnumerator != null)
        {
          try
          {
            while (lFieldsEnumerator.MoveNext())
            {
              object lKey = lFieldsEnumerator.Current;
              RodlField lField = (RodlField) lProcessedFields[lKey];
              lConditionStatement.FalseStatements.Add(new CodeAssignStatement(GetPropertyReference(lField.Name), GetSerializerReaderMethod(lField)));
            }
          }
          finally
          {
            if (lFieldsEnumerator is IDisposable)
            {
              (lFieldsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }

      lReadMethod.Statements.Add(lConditionStatement);

      return lReadMethod;
    }

    private void GenerateExceptions()
    {
      EntityCollection c = _sourceLibrary.Exceptions;
      if (c != null)
      {
        foreach (RodlException lEntity in c)
        {
          if (!IsCodeGenerationRequired(lEntity))
          {
            continue;
          }
          GenerateException(lEntity);
        }
      }

    }

    private void GenerateException(RodlException entity)
    {

      // Builds a partial exception class over the ancestor exception or ServerException. It always
      // gets two constructors, (Message) and (Message, FromServer), and both forward their
      // arguments to the base.
      CodeTypeDeclaration lTypeDeclaration = new CodeTypeDeclaration(entity.Name);
      lTypeDeclaration.IsClass = true;
      lTypeDeclaration.IsPartial = true;
      lTypeDeclaration.BaseTypes.Add(FindEntityAncestor(entity, "BranoMex.SDK.Types.ServerException", "", ""));
      if (!_generateDefinitionsOnly)
        lTypeDeclaration.CustomAttributes.Add(new CodeAttributeDeclaration("BranoMex.SDK.Remotable"));

      AddObfuscationExcludeAttribute(lTypeDeclaration, true);

      CodeConstructor lBaseConstruct = new CodeConstructor();
      lBaseConstruct.Attributes = MemberAttributes.Public;
      lBaseConstruct.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "Message"));
      lBaseConstruct.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("Message"));
      lTypeDeclaration.Members.Add(lBaseConstruct);

      lBaseConstruct = new CodeConstructor();
      lBaseConstruct.Attributes = MemberAttributes.Public;
      lBaseConstruct.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "Message"));
      lBaseConstruct.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "FromServer"));
      lBaseConstruct.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("Message"));
      lBaseConstruct.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("FromServer"));
      lTypeDeclaration.Members.Add(lBaseConstruct);

      

      // For exceptions with fields, a third constructor takes Message followed by every field in
      // declaration order and assigns each one to its property. It is skipped for a single Boolean
      // field because its signature would be (string, bool), the same as the Message/FromServer
      // constructor above. An exception without fields ends up with only the two base
      // constructors.
      if (entity.Count > 0)
      {
        // Prepare non-string constructor, which we're not going to add it this is Boolean-based exception.
        if (entity.Count == 1 && entity[0].DataType.ToLower() == "boolean")
          lBaseConstruct = null;
        else
        {
          lBaseConstruct = new CodeConstructor();
          lBaseConstruct.Attributes = MemberAttributes.Public;
          lBaseConstruct.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "Message"));
          lBaseConstruct.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("Message"));
          lTypeDeclaration.Members.Add(lBaseConstruct);
        }

        IEnumerator lFieldsEnumerator = (entity).GetEnumerator();
        if (lFieldsEnumerator != null)
        {
          try
          {
            while (lFieldsEnumerator.MoveNext())
            {
              RodlField lParameter = (RodlField) lFieldsEnumerator.Current;

              // Unlike struct fields, exception backing fields get no explicit access attribute
              // and no Default initializer, and their property setters raise no change
              // notification.
              CodeMemberField lExceptionField = new CodeMemberField();
              lExceptionField.Name = FIELD_PREFIX + lParameter.Name;
              lExceptionField.Type = ResolveDataTypeToTypeReference(lParameter.DataType);
              lTypeDeclaration.Members.Add(lExceptionField);

              PropInfo lProperty = new PropInfo();
              lProperty .Name = lParameter.Name;
              lProperty .Attributes = MemberAttributes.Public;
              lProperty .Type = ResolveDataTypeToTypeReference(lParameter.DataType);
              lProperty .HasGet = true;
              lProperty .HasSet = true;

              var lStreamFormat = GetStreamingFormat(lParameter.DataType);
              if (lStreamFormat != null)
              {
                var lCDA = new CodeAttributeDeclaration("BranoMex.SDK.StreamAs");
                lCDA.Arguments.Add(new CodeAttributeArgument(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(StreamingFormat)), lStreamFormat)));
                lProperty.CustomAttributes.Add(lCDA);
              }

              lProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(lExceptionField.Name)));
              lProperty.SetStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(lExceptionField.Name),new CodePropertySetValueReferenceExpression()));
              // When the field constructor exists, each field appends a parameter with the
              // property's type and the field's name. The body then assigns this.<Name> = <Name>,
              // which sets the property and so stores into ___<Name>. For example, fields Code and
              // Detail give (string Message, <Code type> Code, <Detail type> Detail).
              if (lBaseConstruct != null)
              {
                lBaseConstruct.Parameters.Add(new CodeParameterDeclarationExpression(lProperty.Type, lParameter.Name));
                lBaseConstruct.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), lParameter.Name), new CodeVariableReferenceExpression(lParameter.Name)));
              }

              lTypeDeclaration.Members.Add(lProperty);
            }
          }
          finally
          {
            if (lFieldsEnumerator is IDisposable)
            {
              (lFieldsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }
      GenerateCustomAttributeHandlers(lTypeDeclaration, entity.CustomAttributes);
      _codeNamespace.Types.Add(lTypeDeclaration);

    }

    private void GenerateEventSinks()
    {
      EntityCollection c = _sourceLibrary.EventSinks;
      if (c != null)
      {
        foreach (RodlEventSink lEntity in c)
        {
          if (!IsCodeGenerationRequired(lEntity))
          {
            continue;
          }
          GenerateEventSink(lEntity);
        }
      }
    }


    /// <summary>
    /// For each event sink, builds an interface I&lt;Name&gt; with one method per operation, plus
    /// an invoker class &lt;Name&gt;_EventSinkInvoker with a static Invoke_&lt;Op&gt;(___handlers,
    /// ___message) per operation. The invoker is always built but is added to the namespace only
    /// outside definitions-only mode.
    /// </summary>
    void GenerateEventSink(RodlEventSink entity)
    {

      CodeTypeDeclaration lInterfaceTypeDeclaration = new CodeTypeDeclaration("I" + entity.Name);
      lInterfaceTypeDeclaration.IsInterface = true;
      // The sink interface derives from whatever FindEntityAncestor returns, with IROEventSink as
      // the default.
      lInterfaceTypeDeclaration.BaseTypes.Add(FindEntityAncestor(entity, "BranoMex.SDK.IROEventSink", "I", ""));

      AddObfuscationExcludeAttribute(lInterfaceTypeDeclaration, true);

      // The EventSink attribute always carries the sink name. InvokerClass refers to the invoker
      // by typeof, and it is dropped in definitions-only mode together with the invoker class
      // itself.
      CodeAttributeDeclaration lEventSinkAttribute = new CodeAttributeDeclaration("BranoMex.SDK.EventSink");
      lEventSinkAttribute.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression(entity.Name)));
      if (!_generateDefinitionsOnly)
        lEventSinkAttribute.Arguments.Add(new CodeAttributeArgument("InvokerClass", new CodeTypeOfExpression(entity.Name + "_EventSinkInvoker")));
      lInterfaceTypeDeclaration.CustomAttributes.Add(lEventSinkAttribute);

      CodeTypeDeclaration lHandlersTypeDeclaration = new CodeTypeDeclaration(entity.Name + "_EventSinkInvoker");
      lHandlersTypeDeclaration.IsClass = true;
      lHandlersTypeDeclaration.BaseTypes.Add(FindEntityAncestor(entity, "BranoMex.SDK.EventSinkInvoker", "", "_EventSinkInvoker"));

      AddObfuscationExcludeAttribute(lHandlersTypeDeclaration, true);

      // A sink without a default interface yields an empty interface and an invoker with no
      // methods.
      RodlInterface lInterface = entity.DefaultInterface;
      if (lInterface != null)
      {
        IEnumerator lOperationsEnumerator = (lInterface).GetEnumerator();
        if (lOperationsEnumerator != null)
        {
          try
          {
            while (lOperationsEnumerator.MoveNext())
            {
              RodlOperation lOperation = (RodlOperation) lOperationsEnumerator.Current;

              CodeMemberMethod lMethodDeclaration = new CodeMemberMethod();
              lMethodDeclaration.Name = lOperation.Name;
              lInterfaceTypeDeclaration.Members.Add(lMethodDeclaration);

              {
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    TypeReference lParameterTypeRef = ResolveDataTypeToTypeReference(lParameter.DataType);
                    CodeParameterDeclarationExpression lParam;
                    lParam = new CodeParameterDeclarationExpression(lParameterTypeRef, lParameter.Name);
                    // Only In parameters are accepted for sink operations. Any other flag,
                    // including a return value item, throws ServerSetupException naming the flag
                    // and Operation.Parameter, which aborts the whole generation.
                    switch (lParameter.ParamFlag)
                    {
                      case ParamFlags.In:
                        lParam.Direction = System.CodeDom.FieldDirection.In;
                        lMethodDeclaration.Parameters.Add(lParam);
                        break;
                      default:
                        throw new ServerSetupException(String.Format("Parameter type '{0}' is not supported for event sinks. Parameter name: {1}.{2}", lParameter.ParamFlag, lOperation.Name, lParameter.Name));
                    }
                  }
                }
              }



              lMethodDeclaration = new CodeMemberMethod();
              lMethodDeclaration.Name = "Invoke_" + lOperation.Name;
              lHandlersTypeDeclaration.Members.Add(lMethodDeclaration);
              // Invoker methods are public and static and receive the handler list and the
              // incoming message under the fixed ___handlers and ___message names.
              lMethodDeclaration.Attributes = MemberAttributes.Public| MemberAttributes.Static;
              lMethodDeclaration.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IROEventSinkHandlers), EVENT_HANDLERS_PARAMETER));
              lMethodDeclaration.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IMessage), MESSAGE_PARAMETER));
              AddObfuscationExcludeAttribute(lMethodDeclaration, true);

              // Counts the parameters that IsParameterDisposerNeeded flags. With two such
              // parameters, for example, the body opens with an ObjectDisposer local, named by
              // OBJECT_DISPOSER_NAME and created with 2, and puts everything else in a try whose
              // finally calls its Dispose. With zero, the statements go straight into the method
              // body.
              Int32 disposersNeeded = 0;
              {
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    if (IsParameterDisposerNeeded(lParameter))
                      disposersNeeded++;
                  }
                }
              }


              CodeStatementCollection lMethodStatements;
              if (disposersNeeded > 0)
              {
                lMethodDeclaration.Statements.Add(new CodeVariableDeclarationStatement("BranoMex.SDK.ObjectDisposer", OBJECT_DISPOSER_NAME,
                  new CodeObjectCreateExpression(typeof(RO.ObjectDisposer), new CodePrimitiveExpression(disposersNeeded))));
                CodeTryCatchFinallyStatement lTryStatement = new CodeTryCatchFinallyStatement();
                lTryStatement.FinallyStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(OBJECT_DISPOSER_NAME), "Dispose"));
                lMethodDeclaration.Statements.Add(lTryStatement);
                lMethodStatements = lTryStatement.TryStatements;
              }
              else
                lMethodStatements = lMethodDeclaration.Statements;
              
              {
                // Every parameter is read from ___message into a local named after it, in
                // declaration order, before any handler runs. All handlers therefore receive the
                // same values, and the reads happen only once.
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {   
                    TypeReference lParameterTypeRef = ResolveDataTypeToTypeReference(lParameter.DataType);
                    lMethodStatements.Add(new CodeVariableDeclarationStatement(lParameterTypeRef, lParameter.Name, GetMessageReaderMethod(lParameter, new CodeVariableReferenceExpression(MESSAGE_PARAMETER))));
                  }
                }
              }

              {
                // Disposer registration runs only after every read has been emitted.
                // AddParameterDisposer is called once per parameter and decides for itself what to
                // add.
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    AddParameterDisposer(lMethodStatements, lParameter);
                  }
                }
              }

              // Emits for (int ___i = 0; ___i < ___handlers.Count; ___i = ___i + 1)
              // ((I<Name>)___handlers[___i]).<Op>(args). Each handler is cast to the sink
              // interface, so a handler of another type throws InvalidCastException at runtime and
              // the handlers after it aren't called.
              CodeIterationStatement invokeCycle = new CodeIterationStatement();
              invokeCycle.InitStatement = new CodeVariableDeclarationStatement(typeof (Int32), INDEX, new CodePrimitiveExpression(0));
              invokeCycle.IncrementStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(INDEX), new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(INDEX), CodeBinaryOperatorType.Add, new CodePrimitiveExpression(1)));
              invokeCycle.TestExpression = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(INDEX), CodeBinaryOperatorType.LessThan, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(EVENT_HANDLERS_PARAMETER), "Count"));

              var invokeMethod = new CodeMethodInvokeExpression(
                new CodeCastExpression("I"+entity.Name, new CodeIndexerExpression(new CodeVariableReferenceExpression(EVENT_HANDLERS_PARAMETER), new CodeVariableReferenceExpression(INDEX))),
                lOperation.Name);
              
              {
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    CodeExpression lArg = new CodeVariableReferenceExpression(lParameter.Name);
                    invokeMethod.Parameters.Add(new CodeDirectionExpression(System.CodeDom.FieldDirection.In, lArg));
                  }
                }
              }
              
              invokeCycle.Statements.Add(invokeMethod);
              lMethodStatements.Add(invokeCycle);
            }
          }
          finally
          {
            if (lOperationsEnumerator is IDisposable)
            {
              (lOperationsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }
      _codeNamespace.Types.Add(lInterfaceTypeDeclaration);
      if (!_generateDefinitionsOnly) _codeNamespace.Types.Add(lHandlersTypeDeclaration);
    }

    /// <summary>
    /// Library-level custom attributes are collected once and shared by every service. Each service
    /// then gets a sync interface and proxy pair followed by an async pair.
    /// </summary>
    private void GenerateServiceInterfaces()
    {
      IDictionary<string, string> lLibraryAttributes = GetCustomLibraryAttributes();
      EntityCollection c = _sourceLibrary.Services;
      if (c != null)
      {

        foreach (RodlService lEntity in c)
        {
          if (!IsCodeGenerationRequired(lEntity))
          {
            continue;
          }
          GenerateServiceSyncInterface(lEntity, lLibraryAttributes);
          GenerateServiceAsyncInterface(lEntity, lLibraryAttributes);
        }
      }
    }

    /// <summary>
    /// Produces an interface I&lt;Name&gt; and a partial proxy class &lt;Name&gt;_Proxy that
    /// derives from the ancestor proxy or Proxy and implements the interface. Outside
    /// definitions-only mode it also produces a co-class Co&lt;Name&gt;. Each operation becomes an
    /// interface method and a matching public proxy method whose body marshals the call through
    /// ClientChannel.
    /// </summary>
    void GenerateServiceSyncInterface(RodlService entity, IDictionary<string, string> libraryAttributes)
    {
      

      CodeTypeDeclaration lInterfaceTypeDeclaration = new CodeTypeDeclaration("I" + entity.Name);
      lInterfaceTypeDeclaration.IsInterface = true;
      lInterfaceTypeDeclaration.BaseTypes.Add(FindEntityAncestor(entity, "BranoMex.SDK.IROService", "I", ""));
      CodeTypeDeclaration lProxyTypeDeclaration = new CodeTypeDeclaration(entity.Name + "_Proxy");
      lProxyTypeDeclaration.IsClass = true;
      lProxyTypeDeclaration.IsPartial = true;
      lProxyTypeDeclaration.BaseTypes.Add(FindEntityAncestor(entity, "BranoMex.SDK.Proxy", "", "_Proxy"));
      // Listing the interface name as a second base type makes the proxy implement it. The public
      // methods added below carry the same signatures as the interface methods.
      lProxyTypeDeclaration.BaseTypes.Add(lInterfaceTypeDeclaration.Name);

      GenerateInterfaceNameProperty(entity, lProxyTypeDeclaration);
      GenerateServiceProxyConstructors(lProxyTypeDeclaration);

      IDictionary<string, string> lServiceAttributes = GetServiceCustomAttributes(entity);

      RodlInterface lInterface = entity.DefaultInterface;
      if (lInterface != null)
      {
        IEnumerator lOperationsEnumerator = (lInterface).GetEnumerator();
        if (lOperationsEnumerator != null)
        {
          try
          {
            while (lOperationsEnumerator.MoveNext())
            {
              RodlOperation lOperation = (RodlOperation) lOperationsEnumerator.Current;

              CodeMemberMethod lInterfaceMethodDeclaration = new CodeMemberMethod();
              lInterfaceMethodDeclaration.Name = lOperation.Name;
              lInterfaceTypeDeclaration.Members.Add(lInterfaceMethodDeclaration);

              CodeMemberMethod lProxyMethodDeclaration = new CodeMemberMethod();
              lProxyMethodDeclaration.Name = lOperation.Name;
              lProxyMethodDeclaration.Attributes = MemberAttributes.Public;
              lProxyMethodDeclaration.ImplementationTypes.Add(new TypeReference(lInterfaceTypeDeclaration.Name));
              lProxyTypeDeclaration.Members.Add(lProxyMethodDeclaration);

              IDictionary<string, string> lOperationAttributes = GetOperationCustomAttributes(lOperation);

              // Parameters
              {
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    TypeReference lParameterTypeRef = ResolveDataTypeToTypeReference(lParameter.DataType);
                    
                    
                    
                    CodeParameterDeclarationExpression lParam;
                    lParam = new CodeParameterDeclarationExpression(lParameterTypeRef, lParameter.Name);
                    // In maps to a plain parameter, InOut to ref and Out to out. The ReturnValue
                    // item sets the return type instead of adding a parameter. The same
                    // declaration object goes into both methods, so interface and proxy signatures
                    // cannot drift apart.
                    switch (lParameter.ParamFlag)
                    {
                      case ParamFlags.In:
                        lParam.Direction = System.CodeDom.FieldDirection.In;
                        lInterfaceMethodDeclaration.Parameters.Add(lParam);
                        lProxyMethodDeclaration.Parameters.Add(lParam);
                        break;
                      case ParamFlags.InOut:
                        lParam.Direction = System.CodeDom.FieldDirection.Ref;
                        lInterfaceMethodDeclaration.Parameters.Add(lParam);
                        lProxyMethodDeclaration.Parameters.Add(lParam);
                        break;
                      case ParamFlags.Out:
                        lParam.Direction = System.CodeDom.FieldDirection.Out;
                        lInterfaceMethodDeclaration.Parameters.Add(lParam);
                        lProxyMethodDeclaration.Parameters.Add(lParam);
                        break;
                      case ParamFlags.ReturnValue:
                        lInterfaceMethodDeclaration.ReturnType = lParameterTypeRef;
                        lProxyMethodDeclaration.ReturnType = lParameterTypeRef;
                        break;
                    }
                  }
                }
              }

              // Proxy body shape: ___localMessage = this.___GetMessage(); then a try containing
              // SetAttributes when any attributes exist, InitializeRequestMessage, writes of the
              // In/InOut values, FinalizeMessage, ClientChannel.Dispatch, the result read, the
              // Out/InOut reads and the return. The finally runs ClearAttributes when any
              // attributes exist, then ___ClearMessage.
              lProxyMethodDeclaration.Statements.Add(new CodeVariableDeclarationStatement(typeof(RO.IMessage), LOCAL_MESSAGE, new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), GET_MESSAGE))));


              var lTryCatchStatemnt = new CodeTryCatchFinallyStatement();
              lProxyMethodDeclaration.Statements.Add(lTryCatchStatemnt);
              var lTryStatements = lTryCatchStatemnt.TryStatements;
              var lFinallyStatements = lTryCatchStatemnt.FinallyStatements;


              SetOperationAttributes(lTryStatements, libraryAttributes, lServiceAttributes, lOperationAttributes);
              // The library name is fixed as a literal taken from the operation's owner library,
              // while the interface name is read at runtime from ActiveInterfaceName.
              lTryStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(LOCAL_MESSAGE), "InitializeRequestMessage", GetPropertyReference("ClientChannel"), new CodePrimitiveExpression(lOperation.OwnerLibrary.Name), GetPropertyReference("ActiveInterfaceName"), new CodePrimitiveExpression(lOperation.Name)));

              {
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    // Only In and InOut values go into the request, in declaration order; Out
                    // values and the return value come only from the response.
                    if (lParameter.ParamFlag == ParamFlags.In || lParameter.ParamFlag == ParamFlags.InOut)
                      lTryStatements.Add(GetMessageWriterMethod(lParameter, new CodeVariableReferenceExpression(LOCAL_MESSAGE)));
                  }
                }
              }


              lTryStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(LOCAL_MESSAGE), "FinalizeMessage"));
              lTryStatements.Add(new CodeMethodInvokeExpression(GetPropertyReference("ClientChannel"), "Dispatch", new CodeVariableReferenceExpression(LOCAL_MESSAGE)));

              // Return value
              String lResultName = null;
              if (lOperation.Result != null)
              {
                // The result is read before any Out or InOut value, which are then assigned back
                // to the ref/out parameters in declaration order. For example, a parameter named
                // Result and a result named Result give the local _Result; if _Result is also a
                // parameter, the local becomes __Result.
                lResultName = lOperation.Result.Name;
                // This is to avoid conflicts with parameters that have the same name.
                while (lOperation.Items.FindEntity(lResultName) != null)
                  lResultName = "_" + lResultName;
                TypeReference lParameterTypeRef = ResolveDataTypeToTypeReference(lOperation.Result.DataType);
                lTryStatements.Add(new CodeVariableDeclarationStatement(lParameterTypeRef, lResultName, GetMessageReaderMethod(lOperation.Result, new CodeVariableReferenceExpression(LOCAL_MESSAGE))));
              }

              // Parameters
              {
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    if (lParameter.ParamFlag == ParamFlags.Out || lParameter.ParamFlag == ParamFlags.InOut)
                      lTryStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(lParameter.Name), GetMessageReaderMethod(lParameter, new CodeVariableReferenceExpression(LOCAL_MESSAGE))));
                  }
                }
              }

              if (!String.IsNullOrEmpty(lResultName))
                lTryStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(lResultName)));

              // The finally block runs on success and on failure alike. Attributes are therefore
              // cleared and the message handed back even when Dispatch or a read throws.
              ClearOperationAttributes(lFinallyStatements, libraryAttributes, lServiceAttributes, lOperationAttributes);
              lFinallyStatements.Add(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), CLEAR_MESSAGE), new CodeVariableReferenceExpression(LOCAL_MESSAGE)));


            }
          }
          finally
          {
            if (lOperationsEnumerator is IDisposable)
            {
              (lOperationsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }

      // The interface is added in both modes; the proxy and co-class only outside definitions-only
      // mode.
      _codeNamespace.Types.Add(lInterfaceTypeDeclaration);
      if (!_generateDefinitionsOnly)
      {
        _codeNamespace.Types.Add(lProxyTypeDeclaration);
        GenerateServiceCoClass("Co" + entity.Name, lProxyTypeDeclaration.Name, lInterfaceTypeDeclaration.Name);
      }
    }

    /// <summary>
    /// Produces I&lt;Name&gt;_Async with Begin&lt;Op&gt; and End&lt;Op&gt; per operation, plus
    /// &lt;Name&gt;_AsyncProxy implementing it. Outside definitions-only mode it also produces a
    /// co-class Co&lt;Name&gt;Async, and an &lt;Op&gt;Async Task wrapper is added when that feature
    /// is on and the operation qualifies. Begin sends the request and returns the channel's
    /// IAsyncResult. End takes that result back, reads the response from its message and releases
    /// the message.
    /// </summary>
    void GenerateServiceAsyncInterface(RodlService entity, IDictionary<string, string> libraryAttributes)
    {

      CodeTypeDeclaration lInterfaceTypeDeclaration = new CodeTypeDeclaration("I" + entity.Name + "_Async");
      lInterfaceTypeDeclaration.IsInterface = true;
      // The name FindEntityAncestor returns gets _Async appended, whereas the proxy base below
      // receives its _AsyncProxy affix as an argument.
      lInterfaceTypeDeclaration.BaseTypes.Add(FindEntityAncestor(entity, "BranoMex.SDK.IROService", "I", "") + "_Async");
      CodeTypeDeclaration lProxyTypeDeclaration = new CodeTypeDeclaration(entity.Name + "_AsyncProxy");
      lProxyTypeDeclaration.IsClass = true;
      lProxyTypeDeclaration.IsPartial = true;
      lProxyTypeDeclaration.BaseTypes.Add(FindEntityAncestor(entity, "BranoMex.SDK.AsyncProxy", "", "_AsyncProxy"));
      lProxyTypeDeclaration.BaseTypes.Add(lInterfaceTypeDeclaration.Name);

      GenerateInterfaceNameProperty(entity, lProxyTypeDeclaration);
      GenerateServiceProxyConstructors(lProxyTypeDeclaration);

      IDictionary<string, string>  lServiceAttributes = GetServiceCustomAttributes(entity);

      RodlInterface lInterface = entity.DefaultInterface;
      if (lInterface != null)
      {
        IEnumerator lOperationsEnumerator = (lInterface).GetEnumerator();
        if (lOperationsEnumerator != null)
        {
          try
          {
            while (lOperationsEnumerator.MoveNext())
            {
              RodlOperation lOperation = (RodlOperation) lOperationsEnumerator.Current;
              IDictionary<string, string> lOperationAttributes = GetOperationCustomAttributes(lOperation);

              CodeMemberMethod lBeginMethodDeclaration = new CodeMemberMethod();
              lBeginMethodDeclaration.Name = "Begin" + lOperation.Name;
              lInterfaceTypeDeclaration.Members.Add(lBeginMethodDeclaration);
              CodeMemberMethod lEndMethodDeclaration = new CodeMemberMethod();
              lEndMethodDeclaration.Name = "End" + lOperation.Name;
              lInterfaceTypeDeclaration.Members.Add(lEndMethodDeclaration);

              CodeMemberMethod lBeginProxyMethodDeclaration = new CodeMemberMethod();
              lBeginProxyMethodDeclaration.Name = lBeginMethodDeclaration.Name;
              lBeginProxyMethodDeclaration.Attributes = MemberAttributes.Public;
              lBeginProxyMethodDeclaration.ImplementationTypes.Add(new TypeReference(lInterfaceTypeDeclaration.Name));
              lProxyTypeDeclaration.Members.Add(lBeginProxyMethodDeclaration);
              CodeMemberMethod lEndProxyMethodDeclaration = new CodeMemberMethod();
              lEndProxyMethodDeclaration.Name = lEndMethodDeclaration.Name;
              lEndProxyMethodDeclaration.Attributes = MemberAttributes.Public;
              lEndProxyMethodDeclaration.ImplementationTypes.Add(new TypeReference(lInterfaceTypeDeclaration.Name));
              lProxyTypeDeclaration.Members.Add(lEndProxyMethodDeclaration);

              // Two declarations are built for every operation: the body-less
              // lExtraProxyDeclaration for the interface and lExtraRealDeclaration, which later
              // gets the body, for the proxy. Both are added only if lGenerateTaskBasedAsyncMethod
              // is still true once all parameters are seen.
              CodeMemberMethod lExtraProxyDeclaration = new CodeMemberMethod();
              lExtraProxyDeclaration.Name = lOperation.Name + "Async";
              CodeMemberMethod lExtraRealDeclaration = new CodeMemberMethod();
              lExtraRealDeclaration.Name = lExtraProxyDeclaration.Name;
              lExtraRealDeclaration.Attributes = MemberAttributes.Public;
              lExtraRealDeclaration.ImplementationTypes.Add(new TypeReference(lInterfaceTypeDeclaration.Name));
              Boolean lGenerateTaskBasedAsyncMethod = _implementAsyncAwaitSupport;
              
              TypeReference lReturnType = null;
              // Arguments for the Begin call inside the Task wrapper: the In parameters in order,
              // followed later by a null callback and null user data.
              List<CodeExpression> lInvocationArgs = new List<CodeExpression>(8);
              
              // Parameters
              CodeParameterDeclarationExpression lParam;
              // End always starts with the IAsyncResult parameter; any ref or out parameters
              // follow it.
              lParam = new CodeParameterDeclarationExpression(typeof(System.IAsyncResult), ASYNC_RESULT);
              lParam.Direction = System.CodeDom.FieldDirection.In;
              lEndMethodDeclaration.Parameters.Add(lParam);
              lEndProxyMethodDeclaration.Parameters.Add(lParam);
              {
                EntityCollection c = lOperation.Items;
                if(c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    TypeReference lParameterTypeRef = ResolveDataTypeToTypeReference(lParameter.DataType);
                    lParam = new CodeParameterDeclarationExpression(lParameterTypeRef, lParameter.Name);
                    // In parameters go to Begin, to both Task declarations and to the argument
                    // list. InOut parameters go to both Begin and End as ref, and Out parameters
                    // only to End. ReturnValue becomes End's return type. Any InOut or Out turns
                    // the Task wrapper off. For example, Sum(In a, In b, ReturnValue) gives
                    // Begin(a, b, callback, userData), End(asyncResult) and SumAsync(a, b).
                    switch (lParameter.ParamFlag)
                    {
                      case ParamFlags.In:
                        lParam.Direction = System.CodeDom.FieldDirection.In;
                        lBeginMethodDeclaration.Parameters.Add(lParam);
                        lBeginProxyMethodDeclaration.Parameters.Add(lParam);
                        lExtraProxyDeclaration.Parameters.Add(lParam);
                        lExtraRealDeclaration.Parameters.Add(lParam);
                        lInvocationArgs.Add(new CodeVariableReferenceExpression(lParam.Name));
                        break;
                      case ParamFlags.InOut:
                        lParam.Direction = System.CodeDom.FieldDirection.Ref;
                        lBeginMethodDeclaration.Parameters.Add(lParam);
                        lBeginProxyMethodDeclaration.Parameters.Add(lParam);
                        lEndMethodDeclaration.Parameters.Add(lParam);
                        lEndProxyMethodDeclaration.Parameters.Add(lParam);
                        lGenerateTaskBasedAsyncMethod = false;
                        break;
                      case ParamFlags.Out:
                        lParam.Direction = System.CodeDom.FieldDirection.Out;
                        lEndMethodDeclaration.Parameters.Add(lParam);
                        lEndProxyMethodDeclaration.Parameters.Add(lParam);
                        lGenerateTaskBasedAsyncMethod = false;
                        break;
                      case ParamFlags.ReturnValue:
                        lReturnType = lParameterTypeRef;
                        break;
                    }
                  }
                }
              }

              lBeginMethodDeclaration.ReturnType = new TypeReference(typeof(System.IAsyncResult));
              lBeginProxyMethodDeclaration.ReturnType = new TypeReference(typeof(System.IAsyncResult));
              // With no ReturnValue item, lReturnType stays null, and CodeMemberMethod treats a
              // null return type as void.
              lEndMethodDeclaration.ReturnType = lReturnType;
              lEndProxyMethodDeclaration.ReturnType = lReturnType;

              // The callback and user data are appended to Begin last, after the In and InOut
              // parameters.
              lParam = new CodeParameterDeclarationExpression(typeof(System.AsyncCallback), CALLBACK);
              lParam.Direction = System.CodeDom.FieldDirection.In;
              lBeginMethodDeclaration.Parameters.Add(lParam);
              lBeginProxyMethodDeclaration.Parameters.Add(lParam);
              lParam = new CodeParameterDeclarationExpression(typeof(object), USER_DATA);
              lParam.Direction = System.CodeDom.FieldDirection.In;
              lBeginMethodDeclaration.Parameters.Add(lParam);
              lBeginProxyMethodDeclaration.Parameters.Add(lParam);

              lBeginProxyMethodDeclaration.Statements.Add(new CodeVariableDeclarationStatement(typeof(RO.IMessage), LOCAL_MESSAGE, new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), GET_MESSAGE))));

              // Begin uses a catch instead of a finally. On success the message has to outlive
              // Begin so End can read the response from it. It is cleared here only if building or
              // dispatching the request throws, after which the caught exception is thrown again.
              CodeTryCatchFinallyStatement lTryCatchStatemnt = new CodeTryCatchFinallyStatement();
              var lCatchClause = new CodeCatchClause("ex", new TypeReference(typeof(Exception)));
              lTryCatchStatemnt.CatchClauses.Add(lCatchClause);
              lBeginProxyMethodDeclaration.Statements.Add(lTryCatchStatemnt);

              var lTryStatements = lTryCatchStatemnt.TryStatements;
              var lCatchStatements = lCatchClause.Statements;

              SetOperationAttributes(lTryStatements, libraryAttributes, lServiceAttributes, lOperationAttributes);
              lTryStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(LOCAL_MESSAGE), "InitializeRequestMessage", GetPropertyReference("ClientChannel"), new CodePrimitiveExpression(lOperation.OwnerLibrary.Name), GetPropertyReference("ActiveInterfaceName"), new CodePrimitiveExpression(lOperation.Name)));

              {
                EntityCollection c = lOperation.Items;
                if (c != null)
                {
                  foreach (RodlParameter lParameter in c)
                  {
                    if (lParameter.ParamFlag == ParamFlags .In || lParameter.ParamFlag == ParamFlags.InOut)
                      lTryStatements.Add(GetMessageWriterMethod(lParameter, new CodeVariableReferenceExpression(LOCAL_MESSAGE)));
                  }
                }
              }
              
              lTryStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(LOCAL_MESSAGE), "FinalizeMessage"));
              // Begin returns whatever ClientChannel.AsyncDispatch returns for the message,
              // callback and user data. End casts that value to IClientAsyncResult to get the
              // message back.
              lTryStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(GetPropertyReference("ClientChannel"), "AsyncDispatch", new CodeVariableReferenceExpression(LOCAL_MESSAGE), new CodeArgumentReferenceExpression(CALLBACK), new CodeArgumentReferenceExpression(USER_DATA))));

              ClearOperationAttributes(lCatchStatements, libraryAttributes, lServiceAttributes, lOperationAttributes);
              lCatchStatements.Add(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), CLEAR_MESSAGE), new CodeVariableReferenceExpression(LOCAL_MESSAGE)));
              lCatchStatements.Add(new CodeThrowExceptionStatement(new CodeVariableReferenceExpression("ex")));

              // End recovers the request's message by casting ___asyncResult to IClientAsyncResult
              // and reading its Message. An IAsyncResult of any other type throws
              // InvalidCastException there.
              lEndProxyMethodDeclaration.Statements.Add(new CodeVariableDeclarationStatement(typeof(RO.IMessage), LOCAL_MESSAGE, new CodePropertyReferenceExpression(new CodeCastExpression(typeof(RO.IClientAsyncResult), new CodeArgumentReferenceExpression(ASYNC_RESULT)), "Message")));
              CodeStatementCollection lFinallyStatements = null;
              {
                lTryCatchStatemnt = new CodeTryCatchFinallyStatement();
                lEndProxyMethodDeclaration.Statements.Add(lTryCatchStatemnt);
                lTryStatements = lTryCatchStatemnt.TryStatements;
                lFinallyStatements = lTryCatchStatemnt.FinallyStatements;

                String lResultName = null;
                if (lOperation.Result != null)
                {
                  lResultName = lOperation.Result.Name;
                  // Like the sync proxy, the result local gets leading underscores while its name
                  // matches a parameter name.
                  while (lOperation.Items.FindEntity(lResultName) != null)
                    lResultName = "_" + lResultName;
                  TypeReference lParameterTypeRef = ResolveDataTypeToTypeReference(lOperation.Result.DataType);
                  lTryStatements.Add(new CodeVariableDeclarationStatement(lParameterTypeRef, lResultName, GetMessageReaderMethod(lOperation.Result, new CodeVariableReferenceExpression(LOCAL_MESSAGE))));
                }
                {
                  EntityCollection c = lOperation.Items;
                  if (c != null)
                  {
                    foreach (RodlParameter lParameter in c)
                    {
                      if (lParameter.ParamFlag == ParamFlags.Out || lParameter.ParamFlag == ParamFlags.InOut)
                        lTryStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(lParameter.Name), GetMessageReaderMethod(lParameter, new CodeVariableReferenceExpression(LOCAL_MESSAGE))));
                    }
                  }
                }
                // Return and cleanup follow the sync proxy: a return only when there is a result,
                // and a finally that clears attributes and passes the message to ___ClearMessage
                // even when a read throws.
                if (lOperation.Result != null)
                  lTryStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(lResultName)));

                ClearOperationAttributes(lFinallyStatements, libraryAttributes, lServiceAttributes, lOperationAttributes);
                lFinallyStatements.Add(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), CLEAR_MESSAGE), new CodeVariableReferenceExpression(LOCAL_MESSAGE)));
              }

              // Emits return Task<R>.Factory.FromAsync(this.Begin<Op>(inArgs, null, null), new
              // Func<IAsyncResult, R>(this.End<Op>)). When there is no result, it uses the
              // non-generic Task and an Action<IAsyncResult>. Begin is evaluated as an argument,
              // so the request goes out as soon as <Op>Async is called.
              if (lGenerateTaskBasedAsyncMethod)
              {
                lInterfaceTypeDeclaration.Members.Add(lExtraProxyDeclaration);
                lProxyTypeDeclaration.Members.Add(lExtraRealDeclaration);
                var lExtraProxyStatements = lExtraRealDeclaration.Statements;
                
                var lTaskType = lReturnType != null ? new TypeReference("System.Threading.Tasks.Task", lReturnType) : new TypeReference("System.Threading.Tasks.Task");
                var lTaskFactoryProperty = new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(lTaskType), "Factory");
                var lTaskFromAsyncMethod = new CodeMethodReferenceExpression(lTaskFactoryProperty, "FromAsync");
                
                // The two nulls fill Begin's callback and userData slots. FromAsync watches the
                // returned IAsyncResult and calls the End delegate when it completes.
                lInvocationArgs.Add(new CodePrimitiveExpression(null));
                lInvocationArgs.Add(new CodePrimitiveExpression(null));
                var lTaskFromAsyncMethodInvokeBeginAsync = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), lBeginMethodDeclaration.Name, lInvocationArgs.ToArray());
                
                TypeReference lEndMethodDelegateType = lReturnType != null 
                    ? new TypeReference("System.Func", new TypeReference(typeof(System.IAsyncResult)), lReturnType) 
                    : new TypeReference("System.Action", new TypeReference(typeof(System.IAsyncResult)));
                var lEndMethodDelegate = new CodeDelegateCreateExpression(lEndMethodDelegateType, new CodeThisReferenceExpression(), lEndProxyMethodDeclaration.Name);
                
                var lTaskFromAsyncMethodInvokeResult = new CodeMethodInvokeExpression(lTaskFromAsyncMethod, lTaskFromAsyncMethodInvokeBeginAsync, lEndMethodDelegate);
                lExtraProxyStatements.Add(new CodeMethodReturnStatement(lTaskFromAsyncMethodInvokeResult));

                lExtraProxyDeclaration.ReturnType = lTaskType;
                lExtraRealDeclaration.ReturnType = lTaskType;
              }
            }
          }
          finally
          {
            if (lOperationsEnumerator is IDisposable)
            {
              (lOperationsEnumerator as IDisposable).Dispose();
            }
          }
        }
      }

      // The async interface is added in both modes; its proxy and co-class only outside
      // definitions-only mode.
      _codeNamespace.Types.Add(lInterfaceTypeDeclaration);
      if (!_generateDefinitionsOnly)
      {
        _codeNamespace.Types.Add(lProxyTypeDeclaration);

        GenerateServiceCoClass("Co" + entity.Name + "Async", lProxyTypeDeclaration.Name, lInterfaceTypeDeclaration.Name);
      }
    }

    /// <summary>
    /// Emits a static factory class with four Create overloads, each returning the interface type
    /// and creating the proxy with the same arguments: (message, clientChannel), (remoteService),
    /// (Uri uri) and (string url). The proxy constructors that also take interfaceName have no
    /// Create counterpart.
    /// </summary>
    void GenerateServiceCoClass(string className, string implementationClass, string implementationInterface)
    {
      CodeTypeDeclaration lCoTypeDeclaration = new CodeTypeDeclaration(className);
      lCoTypeDeclaration.IsClass = true;

      var lProxyFactoryMethodDeclaration = new CodeMemberMethod();
      lProxyFactoryMethodDeclaration.Name = "Create";
      lProxyFactoryMethodDeclaration.Attributes = MemberAttributes.Public | MemberAttributes.Static;
      lProxyFactoryMethodDeclaration.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IMessage), "message"));
      lProxyFactoryMethodDeclaration.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IClientChannel), "clientChannel"));
      lProxyFactoryMethodDeclaration.ReturnType = new TypeReference(implementationInterface);
      lProxyFactoryMethodDeclaration.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression(implementationClass, new CodeVariableReferenceExpression("message"), new CodeVariableReferenceExpression("clientChannel"))));
      lCoTypeDeclaration.Members.Add(lProxyFactoryMethodDeclaration);

      lProxyFactoryMethodDeclaration = new CodeMemberMethod();
      lProxyFactoryMethodDeclaration.Name = "Create";
      lProxyFactoryMethodDeclaration.Attributes = MemberAttributes.Public| MemberAttributes.Static;
      lProxyFactoryMethodDeclaration.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IRemoteService), "remoteService"));
      lProxyFactoryMethodDeclaration.ReturnType = new TypeReference(implementationInterface);
      lProxyFactoryMethodDeclaration.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression(implementationClass, new CodeVariableReferenceExpression("remoteService"))));
      lCoTypeDeclaration.Members.Add(lProxyFactoryMethodDeclaration);

      lProxyFactoryMethodDeclaration = new CodeMemberMethod();
      lProxyFactoryMethodDeclaration.Name = "Create";
      lProxyFactoryMethodDeclaration.Attributes = MemberAttributes.Public | MemberAttributes.Static;
      lProxyFactoryMethodDeclaration.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Uri), "uri"));
      lProxyFactoryMethodDeclaration.ReturnType = new TypeReference(implementationInterface);
      lProxyFactoryMethodDeclaration.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression(implementationClass, new CodeVariableReferenceExpression("uri"))));
      lCoTypeDeclaration.Members.Add(lProxyFactoryMethodDeclaration);

      lProxyFactoryMethodDeclaration = new CodeMemberMethod();
      lProxyFactoryMethodDeclaration.Name = "Create";
      lProxyFactoryMethodDeclaration.Attributes = MemberAttributes.Public | MemberAttributes.Static;
      lProxyFactoryMethodDeclaration.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "url"));
      lProxyFactoryMethodDeclaration.ReturnType = new TypeReference(implementationInterface);
      lProxyFactoryMethodDeclaration.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression(implementationClass, new CodeVariableReferenceExpression("url"))));
      lCoTypeDeclaration.Members.Add(lProxyFactoryMethodDeclaration);

      _codeNamespace.Types.Add(lCoTypeDeclaration);
    }

    /// <summary>
    /// The override of InterfaceName returns the RODL service name as a literal, so the sync and
    /// async proxies of one service report the same name.
    /// </summary>
    private static void GenerateInterfaceNameProperty(RodlService service, CodeTypeDeclaration serviceProxy)
    {
      var lInterfaceNameProperty = new CodeMemberProperty();
      lInterfaceNameProperty.Name = "InterfaceName";
      lInterfaceNameProperty.Attributes = MemberAttributes.Public | MemberAttributes.Override;
      lInterfaceNameProperty.Type = new TypeReference(typeof(string));
      lInterfaceNameProperty.HasGet = true;
      lInterfaceNameProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(service.Name)));
      serviceProxy.Members.Add(lInterfaceNameProperty);
    }

    /// <summary>
    /// Adds six public constructors, each passing its arguments unchanged to the base proxy:
    /// message+clientChannel, message+clientChannel+interfaceName, remoteService,
    /// remoteService+interfaceName, uri and url. The base class has to offer matching constructors
    /// for the output to compile.
    /// </summary>
    private static void GenerateServiceProxyConstructors(CodeTypeDeclaration serviceProxy)
    {
      CodeConstructor lProxyConstructor;

      lProxyConstructor = new CodeConstructor();
      lProxyConstructor.Attributes = MemberAttributes.Public;
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IMessage), "message"));
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IClientChannel), "clientChannel"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("message"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("clientChannel"));
      serviceProxy.Members.Add(lProxyConstructor);

      lProxyConstructor = new CodeConstructor();
      lProxyConstructor.Attributes = MemberAttributes.Public;
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IMessage), "message"));
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IClientChannel), "clientChannel"));
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "interfaceName"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("message"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("clientChannel"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("interfaceName"));
      serviceProxy.Members.Add(lProxyConstructor);

      lProxyConstructor = new CodeConstructor();
      lProxyConstructor.Attributes = MemberAttributes.Public;
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IRemoteService), "remoteService"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("remoteService"));
      serviceProxy.Members.Add(lProxyConstructor);

      lProxyConstructor = new CodeConstructor();
      lProxyConstructor.Attributes = MemberAttributes.Public;
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(RO.IRemoteService), "remoteService"));
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "interfaceName"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("remoteService"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("interfaceName"));
      serviceProxy.Members.Add(lProxyConstructor);

      lProxyConstructor = new CodeConstructor();
      lProxyConstructor.Attributes = MemberAttributes.Public;
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Uri), "uri"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("uri"));
      serviceProxy.Members.Add(lProxyConstructor);

      lProxyConstructor = new CodeConstructor();
      lProxyConstructor.Attributes = MemberAttributes.Public;
      lProxyConstructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "url"));
      lProxyConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("url"));
      serviceProxy.Members.Add(lProxyConstructor);
    }

    /// <summary>
    /// Copies the operation's custom attributes into a new Dictionary in key enumeration order,
    /// which becomes their order inside SetAttributes. An operation without attributes yields an
    /// empty dictionary, adding nothing to the count.
    /// </summary>
    private static IDictionary<string, string> GetOperationCustomAttributes(RodlOperation operation)
    {
      var lAttributes = new Dictionary<string, string>();
      var c = operation.CustomAttributes.Keys;
      if (c != null)
      {
        IEnumerator lKeysEnumerator = (c).GetEnumerator();
        if (lKeysEnumerator != null)
        {
          try
          {
            while (lKeysEnumerator.MoveNext())
            {
              var lName = (string) lKeysEnumerator.Current;
              lAttributes.Add(lName, operation.CustomAttributes[lName]);
            }
          }
          finally
          {
            if (lKeysEnumerator is IDisposable)
            {
              (lKeysEnumerator as IDisposable).Dispose();
            }
          }
        }
      }
      return lAttributes;
    }

    /// <summary>
    /// Same copy for the service level. It is called once per interface build, so the sync and
    /// async interfaces each get their own dictionary.
    /// </summary>
    private IDictionary<string, string> GetServiceCustomAttributes(RodlService service)
    {
      var lAttributes = new Dictionary<string, string>();
      var c = service.CustomAttributes.Keys;
      if (c != null)
      {
        IEnumerator lKeysEnumerator = (c).GetEnumerator();
        if (lKeysEnumerator != null)
        {
          try
          {
            while (lKeysEnumerator.MoveNext())
            {
              var lName = (string) lKeysEnumerator.Current;
              lAttributes.Add(lName, service.CustomAttributes[lName]);
            }
          }
          finally
          {
            if (lKeysEnumerator is IDisposable)
            {
              (lKeysEnumerator as IDisposable).Dispose();
            }
          }
        }
      }
      return lAttributes;
    }

    /// <summary>
    /// Emits one ___localMessage.SetAttributes(ClientChannel, names, values) call, with the
    /// attributes passed as parallel string arrays: library entries first, then service, then
    /// operation. For example, one library attribute and two operation attributes give lCount 3 and
    /// arrays of three, with the library entry at index 0. A key present at several levels appears
    /// once per level. With no attributes at all, no call is emitted.
    /// </summary>
    private void SetOperationAttributes(CodeStatementCollection initializationStatements, IDictionary<string, string> libraryAttributes, IDictionary<string, string> serviceAttributes, IDictionary<string, string> operationAttributes)
    {
      Int32 lCount = libraryAttributes.Count + serviceAttributes.Count + operationAttributes.Count;
      if (lCount <= 0) { return; }

      CodeExpression[] names = new CodeExpression[lCount];
      CodeExpression[] values = new CodeExpression[lCount];
      Int32 i = 0;

      if (libraryAttributes != null)
        foreach (string item in libraryAttributes.Keys)
        {
          names[i] = new CodePrimitiveExpression(item);
          values[i] = new CodePrimitiveExpression(libraryAttributes[item]);
          ++i;
        }

      if (serviceAttributes != null)
        foreach (string item in serviceAttributes.Keys)
        {
          names[i] = new CodePrimitiveExpression(item);
          values[i] = new CodePrimitiveExpression(serviceAttributes[item]);
          ++i;
        }

      if (operationAttributes != null)
        foreach (string item in operationAttributes.Keys)
        {
          names[i] = new CodePrimitiveExpression(item);
          values[i] = new CodePrimitiveExpression(operationAttributes[item]);
          ++i;
        }

      var invoke = new CodeMethodInvokeExpression(
        new CodeVariableReferenceExpression(LOCAL_MESSAGE),
        "SetAttributes",
        GetPropertyReference("ClientChannel"),
	new CodeArrayCreateExpression(typeof(System.String), names),
	new CodeArrayCreateExpression(typeof(System.String), values));
      
      initializationStatements.Add(invoke);
    }

    /// <summary>
    /// Emits ClearAttributes(ClientChannel) under the same zero-count rule as
    /// SetOperationAttributes, so a Clear is generated exactly when a Set is.
    /// </summary>
    private void ClearOperationAttributes(CodeStatementCollection finalizationStatements, IDictionary<string, string> libraryAttributes, IDictionary<string, string> serviceAttributes, IDictionary<string, string> operationAttributes)
    {
      Int32 lCount = libraryAttributes.Count + serviceAttributes.Count + operationAttributes.Count;
      if (lCount <= 0) { return; }

      finalizationStatements.Add(new CodeMethodInvokeExpression(
        new CodeVariableReferenceExpression(LOCAL_MESSAGE),
        "ClearAttributes",
        GetPropertyReference("ClientChannel")));
    }

    /// <summary>
    /// Library-level attributes, copied into a new dictionary that GenerateServiceInterfaces shares
    /// across all services.
    /// </summary>
    private IDictionary<string, string> GetCustomLibraryAttributes()
    {
      var lAttributes = new Dictionary<string, string>();
      var c = _sourceLibrary.CustomAttributes.Keys;
      if (c != null)
      {
        IEnumerator lKeysEnumerator = (c).GetEnumerator();
        if (lKeysEnumerator != null)
        {
          try
          {
            while (lKeysEnumerator.MoveNext())
            {
              var lName = (string) lKeysEnumerator.Current;
              lAttributes.Add(lName, _sourceLibrary.CustomAttributes[lName]);
            }
          }
          finally
          {
            if (lKeysEnumerator is IDisposable)
            {
              (lKeysEnumerator as IDisposable).Dispose();
            }
          }
        }
      }
      return lAttributes;
    }

    /// <summary>
    /// Adds overrides GetAttributeCount, GetAttributeName(aIndex) and GetAttributeValue(aIndex)
    /// that serve the custom attributes as literals. Names and values come from a chain of if
    /// (aIndex == i) return tests ending in return null, so any index outside 0..count-1 yields
    /// null. For example, A=1 and B=2 give a count of 2, GetAttributeName(1) = "B",
    /// GetAttributeValue(0) = "1" and GetAttributeName(5) = null. With no attributes nothing is
    /// added.
    /// </summary>
    private void GenerateCustomAttributeHandlers(CodeTypeDeclaration typeDeclaration, AttributeCollection attributes)
    {
      if (attributes.Count == 0)
      {
        return;
      }
      CodeMemberMethod lGetAttributeNameMethod = new CodeMemberMethod();
      lGetAttributeNameMethod.Name = "GetAttributeName";
      lGetAttributeNameMethod.ReturnType = new TypeReference(typeof(string));
      lGetAttributeNameMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
      
      lGetAttributeNameMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "aIndex"));

      CodeMemberMethod lGetAttributeValueMethod = new CodeMemberMethod();
      lGetAttributeValueMethod.Name = "GetAttributeValue";
      lGetAttributeValueMethod.ReturnType = new TypeReference(typeof(string));
      lGetAttributeValueMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
      lGetAttributeValueMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "aIndex"));

      // Each attribute's index is its position in attributes.Keys at generation time. Both methods
      // read the same array, so index i names and values the same attribute.
      string[] lNames = new string[attributes.Keys.Count];
      attributes.Keys.CopyTo(lNames, 0);

      CodeMemberMethod lGetAttributeCountMethod = new CodeMemberMethod();
      lGetAttributeCountMethod.Name = "GetAttributeCount";
      lGetAttributeCountMethod.ReturnType = new TypeReference(typeof (int));
      lGetAttributeCountMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
      lGetAttributeCountMethod.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(lNames.Length)));


      for (int i = 0; i < lNames.Length; i++)
      {
        lGetAttributeNameMethod.Statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("aIndex"), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(i)),
           new CodeMethodReturnStatement(new CodePrimitiveExpression(lNames[i])) ));
        lGetAttributeValueMethod.Statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("aIndex"), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(i)),
           new CodeMethodReturnStatement(new CodePrimitiveExpression(attributes[lNames[i]])) ));
      }
      lGetAttributeNameMethod.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
      lGetAttributeValueMethod.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));

      typeDeclaration.Members.AddRange(new CodeTypeMember[] { lGetAttributeNameMethod, lGetAttributeValueMethod, lGetAttributeCountMethod });
    }

    /// <summary>
    /// Adds System.Serializable when the full feature set is supported, and a Remotable attribute
    /// in every case. With defineActivator set, Remotable gets ActivatorClass =
    /// typeof(&lt;TypeName&gt;_Activator). The method does nothing in definitions-only mode.
    /// </summary>
    private void AddTypeSerializationAttributes(CodeTypeDeclaration entity, bool defineActivator)
    {
      if (_generateDefinitionsOnly) return;
      
      if (_issFullFeatureSetSupported)
        entity.CustomAttributes.Add(new CodeAttributeDeclaration("System.Serializable"));
      var gremotable = new CodeAttributeDeclaration("BranoMex.SDK.Remotable");
      if (defineActivator)
        gremotable.Arguments.Add(new CodeAttributeArgument("ActivatorClass", new CodeTypeOfExpression(entity.Name + "_Activator")));
      entity.CustomAttributes.Add(gremotable);
      
    }
    #endregion
  }
}
