/*
 * Exposes a table class T, marked with TableNameAttribute, as a queryable remote table that is
 * both the query root and its own query provider. The constructor maps T's public properties into
 * a schema and an empty Delta. Translate runs an expression through MakeProjection's rewrite
 * chain, builds the request and its parameters and a reader function, and Execute hands that
 * request to the LinqDataAdapter for fetching. Row edits go to the adapter. MergeChanges later
 * copies resolved server values back onto the original objects, matching each resolved change to
 * an OriginalChanges entry by its old key values.
 */
namespace BranoMex.DataAbstract.Linq
{
  #region Using Directives

  using System;
  using System.Reflection;
  using System.Collections.Generic;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Data;

  using BranoMex.DataAbstract.Client;
  using BranoMex.DataAbstract.Collections;
  using BranoMex.DataAbstract.Schema;
  using BranoMex.DataAbstract.Server;

  #endregion

  public class RemoteTable<T> : RemoteTableQuery<T>, IQueryProvider, IRemoteQueryProvider, IRemoteTable where T : class,  new()
  {
    #region Properties

    /// <summary>
    /// After DeriveSchema compacts this array, it holds only the mapped properties, in the same
    /// order their schema fields were added. MergeChanges relies on that order when it uses a
    /// field's schema index to pick a property.
    /// </summary>
    private PropertyInfo[] fProperties;

    internal PropertyInfo[] Properties
    {
      get { return fProperties; }
    }

    /// <summary>
    /// Each table gets its own sequence, so identity values are counted per table.
    /// </summary>
    private readonly IdentitySequence fIdentity;

    internal IdentitySequence Identity
    {
      get { return fIdentity; }
    }

    /// <summary>
    /// Returns the first OriginalChanges entry whose change's OldValues match every (field index,
    /// value) pair in the filter. Returns null when no entry matches or when the filter is null or
    /// empty. For example, the filter [(0, 42)] matches an entry whose OldValues[0] equals 42.
    /// Equals on boxed values also compares their types.
    /// </summary>
    internal DeltaOrigin<T> SelectField( List<KeyValuePair<Int32, Object>> fields )
    {            
        if ( ( fields?.Count ?? 0 ) == 0 ) return ( null );

        for ( var i = 0; i < fOriginalChanges.Count; i++ )
        {
            var origin = fOriginalChanges[i];
            var keyEqual = true;

            for ( var x = 0; x < fields.Count; x++ )
            {
                var oldValue = origin.Change.OldValues[fields[x].Key];
                var newValue = fields[x].Value;

                // Two nulls count as equal. A null against a non-null, or two values whose Equals
                // returns false, is a mismatch and stops checking this entry.
                if ( !( oldValue == null && newValue == null ) )
                    if ( !( oldValue != null && newValue != null ) || !oldValue.Equals( newValue ) )
                    {
                        keyEqual = false;
                        break;
                    }
            }

            if ( keyEqual )
                return origin;
        }

        return ( null );
    }
    #endregion
    #region Construction

    public RemoteTable( LinqDataAdapter dataAdapter )
    {
      // The table roots its own queries: its Expression is a constant holding this instance, and
      // the table is also the provider.
      Expression = Expression.Constant( this );
      fProvider = this as IRemoteQueryProvider;

      // The attribute lookup includes inherited attributes. Its Name becomes fTableName, the table
      // name sent with requests.
      var att = TypeHelpers.GetCustomAttribute<TableNameAttribute>( typeof( T ), true );
      if ( att == null )
        throw new LinqException( typeof( T ).ToString() + " doesn't have a TableNameAttribute attribute" );

      fOriginalChanges = new List<DeltaOrigin<T>>();
      fMerging = false;
      fIdentity = new IdentitySequence();

      fTableName = att.Name;
      fDataAdapter = dataAdapter;

      // This call must come after fTableName is set, because DeriveSchema names the schema with
      // it.
      DeriveSchema();
    }

    #endregion
    #region IRemoteTable

    private readonly string fTableName;

    private LinqDataAdapter fDataAdapter;

    private SchemaDataTable fSchema;
    private Delta fChanges;

    protected string TableName => fTableName;

    public LinqDataAdapter DataAdapter
    {
      get { return fDataAdapter; }
    }

    public SchemaDataTable Schema
    {
      get { return fSchema; }
      private set { fSchema = value; }
    }

    public Delta Changes
    {
      get { return fChanges; }
      private set { fChanges = value; }
    }

    /// <summary>
    /// Only the pending Delta is cleared; OriginalChanges entries stay in place.
    /// </summary>
    public void CancelChanges()
    {
      fChanges.Clear();
    }

    /// <summary>
    /// Each entry pairs a DeltaChange with the T object it refers to (Change and Value).
    /// MergeChanges and RemoveChange take entries out of this list.
    /// </summary>
    private List<DeltaOrigin<T>> fOriginalChanges;

    internal List<DeltaOrigin<T>> OriginalChanges
    {
      get { return fOriginalChanges; }
    }

    /// <summary>
    /// True only while MergeChanges assigns server values to properties. It is reset in a finally
    /// block, even if a setter throws.
    /// </summary>
    private bool fMerging;

    internal bool Merging
    {
      get { return fMerging; }
      set { fMerging = value; }
    }

    /// <summary>
    /// Runs over the Delta in order. Changes that are not Resolved are skipped. For each resolved
    /// change, it builds a filter from the change's old key values, finds and removes the matching
    /// origin entry, and for updates and inserts copies the new values onto that entry's object.
    /// Deletes only remove the entry.
    /// </summary>
    public void MergeChanges()
    {
      // OriginalChanges Contains the Objects that were Updated, Deleted
      // this.OriginalChanges - A List of Original Changed from Server

      if ( fChanges.Count == 0 )
      {
        fOriginalChanges.Clear();
        return;
      }

      var primaryKeys = fSchema.Fields.GetPrimaryKeyFields();
      var fields = fSchema.Fields.GetDeltaFields();

      // Logged fields act as the match key when no primary key is defined. If there are neither,
      // the filter stays empty, SelectField returns null, and the first resolved change throws
      // below.
      if ( primaryKeys.Length == 0 )
        primaryKeys = fSchema.Fields.GetLoggedFields();

      var filter = new List<KeyValuePair<Int32, Object>>( primaryKeys.Count() );

      for ( var i = 0; i < fChanges.Count; i++ )
      {
        var change = fChanges[i];

        // Skipped changes keep their OriginalChanges entries.
        if ( change.Status != ChangeStatus.Resolved )
          continue;

        filter.Clear();
        if ( primaryKeys.Length > 0 )
        {
          for ( var x = 0; x < primaryKeys.Length; x++ )
          {
            var value = change.OldValues[primaryKeys[x].Name];
            // The value is read from OldValues by field name but stored under the field's schema
            // index, because SelectField reads OldValues by index.
            filter.Add( new KeyValuePair<Int32, Object>( fSchema.Fields.IndexOf( primaryKeys[x] ), value ) );
          }
        }

        var result = SelectField( filter );
        if ( result == null )
        {
            // The merge stops here. Changes earlier in the Delta have already been written back
            // and stay that way.
            throw new DAException( "Cannot locate original row for delta '{0}'", TableName );
        }

        // The entry is removed before any property is set, so it is gone even if a setter later
        // throws.
        fOriginalChanges.Remove( result );

        try
        {
          fMerging = true;

          if ( change.Type == ChangeType.Update || change.Type == ChangeType.Insert )
          {
            // NewValues is indexed by position among the delta fields, while the property comes
            // from the field's schema index. For example, if the delta fields are schema fields 0
            // and 2, NewValues[1] is written to fProperties[2].
            for ( var x = 0; x < fields.Length; x++ )
            {
              var offset = fSchema.Fields.IndexOf( fields[x] );

              fProperties[offset].SetValue( result.Value, change.NewValues[x], new object[] { } );
            }
          }
        }
        finally
        {
          fMerging = false;
        }
      }
    }

    #endregion
    #region IRemoteQueryProvider

    /// <summary>
    /// Builds the schema from T's public properties. Each usable property becomes a field named by
    /// FieldNameAttribute or by the property name. Its type comes from DataTypeAttribute or is
    /// mapped from the property type, and its key, auto-refresh and log-change flags come from
    /// marker attributes.
    /// </summary>
    protected void DeriveSchema()
    {
      fSchema = new SchemaDataTable( fTableName, (INameChangeNotification)null );

      fProperties = typeof( T ).GetProperties();

      var count = 0;
      for ( int i = 0; i < fProperties.Length; i++ )
      {
        var property = fProperties[i];

        // skip if this is not a property we can get/set, if it has indexers, or if it is marked with [IgnoreProperty]
        var name = property.Name;

        if ( !property.CanRead
          || !property.CanWrite
          || property.GetIndexParameters().Length > 0
          || property.IsDefined( typeof( IgnorePropertyAttribute ), false ) )
        {
          // The property is nulled rather than removed, so the loop index stays valid; the array
          // is compacted after the loop.
          fProperties[i] = null;
          continue;
        }
        else
        {       
          var colAttr = MemberInfoHelpers.GetCustomAttribute<FieldNameAttribute>( property, false );

          if ( colAttr != null )
            name = colAttr.Name;

            var field = fSchema.Fields.Add( name );

          var dtAttr = MemberInfoHelpers.GetCustomAttribute<DataTypeAttribute>( property, false );

          if ( dtAttr != null )
            field.DataType = dtAttr.DataType;
          else
            field.DataType = FieldUtils.TypeToDataType( property.PropertyType, /*stripNull*/ false );

          field.InPrimaryKey = property.IsDefined( typeof( PrimaryKeyAttribute ), false );
          field.ServerAutoRefresh = property.IsDefined( typeof( ServerAutoRefreshAttribute ), false );
          field.LogChanges = property.IsDefined( typeof( LogChangesAttribute ), false );

          count++;
        }
      }

      // remove null entries in properties:
      if ( count != fProperties.Length )
      {
        // For example, five properties with the second one ignored give count 4, and the four kept
        // properties are copied into the new array in their original order.
        var newProperties = new PropertyInfo[count];

        count = 0;
        for ( int i = 0; i < fProperties.Length; i++ )
        {
          if ( fProperties[i] != null )
          {
            newProperties[count] = fProperties[i];
            count++;
          }
        }
        fProperties = newProperties;
      }

      // The Delta is created only after the schema's fields are complete.
      fChanges = new Delta( fSchema );
    }

    #endregion

    #region SaveChanges

    /// <summary>
    /// Tells Evaluator.Eval which subtrees may be computed on the client. A constant holding a
    /// queryable of this provider, calls to Enumerable or Queryable methods, parameters and lambdas
    /// return false. A conversion to object returns true, and so does every other node. The checks
    /// run in order, so the first one that matches decides the result.
    /// </summary>
    private bool CanBeEvaluatedLocally( System.Linq.Expressions.Expression expression )
    {
      var csx = expression as ConstantExpression;
      if ( csx != null && csx.Value is IQueryable && ( (IQueryable)csx.Value ).Provider == ( this as IQueryProvider ) )
        return false;

      var mcs = expression as MethodCallExpression;

      if ( mcs != null && ( mcs.Method.DeclaringType == typeof( System.Linq.Enumerable ) ||
                                                        mcs.Method.DeclaringType == typeof( System.Linq.Queryable ) ) )
        return false;

      if ( expression.NodeType == ExpressionType.Convert && expression.Type == typeof( object ) )
        return true;

      if ( expression.NodeType == ExpressionType.Parameter || expression.NodeType == ExpressionType.Lambda )
        return false;

      return true;
    }

    /// <summary>
    /// Produces a RequestData with the SQL text, the request info to send, the merged parameters
    /// and the reader function that turns fetched rows into results. The request info is a
    /// dynamic-where request if the adapter's UseDynamicWhere is set, otherwise a SQL request.
    /// </summary>
    internal RequestData Translate( Expression expression )
    {
      var pex = MakeProjection( expression );

      var allParams = new Server.DataParameter[0];
      // Format also returns parameters created by the formatter; they are merged with the named
      // values further down.
      var sql = new QueryFormatter().Format( pex.Select, out allParams );

      var result = new RequestData
      {
        Sql = sql, RemoteTable = this as IRemoteQueryProvider
      };

      result.TableName = fTableName;

      var le = expression as LambdaExpression;

      if ( le != null )
        expression = le.Body;

      // Each gathered parameter's Value is cast to ConstantExpression below. A value of any other
      // node type throws InvalidCastException, and a null value becomes a null parameter value.
      var queryParams = NamedValueGatherer.Gather( pex.Select );

      if ( fDataAdapter.UseDynamicWhere )
      {
        TableRequestInfoV5 tableInfo = new TableRequestInfoV5();

        DynamicRequestFormatter requestFormatter = new DynamicRequestFormatter();

        // In dynamic-where mode the formatter fills tableInfo and returns the table name to
        // request, which replaces fTableName. result.Sql is still set.
        result.TableName = requestFormatter.Format( pex.Select, tableInfo );

        result.RequestInfo = tableInfo;
        result.RequestInfo.IncludeSchema = true;
      }
      else
      {
        // In SQL mode the formatted SQL text is sent itself, in a V6 request.
        var requestInfo = new Server.TableRequestInfoV6();
        requestInfo.Sql = result.Sql;
        result.RequestInfo = requestInfo;
      }

      // The reader reaches its provider at run time through the Provider property of the first
      // IQueryable node that RootQueryableFinder reports, cast to IRemoteQueryProvider.
      var meth2 = RootQueryableFinder.Find( expression );
      var convx2 = Expression.Convert( Expression.Property( meth2, typeof( IQueryable ).GetProperty( "Provider" ) ),
        typeof( IRemoteQueryProvider ) );
      var reader = ProjectionBuilder.Build( this, pex, convx2 );

      var readerFunction = ProjectionBuilder.GetReader( reader, pex.Aggregator, true );

      var names = new String[queryParams.Count];
      var values = new Object[queryParams.Count];
      for ( var i = 0; i < queryParams.Count; i++ )
      {
        names[i] = queryParams[i].Name;
        values[i] = ( (ConstantExpression)queryParams[i].Value )?.Value;
      }

      // Named-value parameters are filled in first. If the formatter also produced parameters,
      // they are placed in front of these.
      result.RequestInfo.Parameters = new Server.DataParameter[names?.Length ?? 0];
      for ( var i = 0; i < ( names?.Length ?? 0 ); i++ )
        result.RequestInfo.Parameters[i] = new Server.DataParameter( names[i], values[i] );

      if ( allParams?.Length > 0 )
      {
        if ( result.RequestInfo.Parameters.Length == 0 )
          result.RequestInfo.Parameters = allParams;
        else
        {
          // For example, two formatter parameters and one named value give a three-element array:
          // the two formatter parameters first, then the named value.
          var p = new Server.DataParameter[allParams.Length + result.RequestInfo.Parameters.Length];
          Array.Copy( allParams, p, allParams.Length );
          Array.Copy( result.RequestInfo.Parameters, 0, p, allParams.Length, result.RequestInfo.Parameters.Length );

          result.RequestInfo.Parameters = p;
        }
      }

      result.Reader = readerFunction;

      return result;
    }

    RequestData IRemoteTable.Translate( Expression expression )
    {
      return Translate( expression );
    }

    #endregion
    #region IRemoteQueryProvider 

    /// <summary>
    /// Applies the rewrites in a fixed order: local evaluation, binding against this table,
    /// aggregate rewriting, subquery removal, unused-column removal, cross-apply and order-by
    /// rewriting, a second subquery removal, then parameterization. Returns null if the final tree
    /// is not a ProjectionExpression.
    /// </summary>
    internal ProjectionExpression MakeProjection( Expression expression )
    {
      expression = Evaluator.Eval( expression, CanBeEvaluatedLocally );
      expression = QueryBinder.Bind( this, expression );
      expression = AggregateRewriter.Rewrite( expression );
      expression = RedundantSubqueryRemover.Remove( expression );

      var pUsed = new UnusedColumnRemover();
      expression = pUsed.Remove( expression );

      expression = CrossApplyRewriter.Rewrite( expression );
      expression = OrderByRewriter.Rewrite( expression );
      expression = RedundantSubqueryRemover.Remove( expression );

      expression = Parameterizer.Parameterize( expression );

      return expression as ProjectionExpression;
    }

    /// <summary>
    /// Sends raw SQL as a single V6 request. paramValues needs at least as many entries as
    /// paramNames, and null names mean no parameters. Returns what the reader builds from the
    /// fetched rows.
    /// </summary>
    internal object Execute( string sql, string[] paramNames, object[] paramValues,
      Func<QueryResult, object> reader )
    {
      object lResultData = null;

      var info = new Server.TableRequestInfoV6();
      info.Sql = sql;
      info.Parameters = new Server.DataParameter[paramNames?.Length ?? 0];
      for ( int i = 0; i < info.Parameters.Length; i++ )
        info.Parameters[i] = new Server.DataParameter { Name = paramNames[i], Value = paramValues[i] };

      // Copies each row into an object array, putting reader column i at slot offsets[i]. For
      // example, offsets [2, 0, 1] puts the first column in slot 2. The reader's result is
      // captured here, so Execute returns null if FetchData never calls this callback.
      var fetcher = new Action<Int32, Int32[], IDataReader>( ( index, offsets, aReader ) =>
      {
        var lFullRows = new List<Object[]>();

        while ( aReader.Read() )
        {
          // Rows are as long as offsets; null offsets give empty rows.
          var row = new Object[offsets?.Length ?? 0];

          for ( int i = 0; i < ( offsets?.Length ?? 0 ); i++ )
            row[offsets[i]] = aReader.GetValue( i );

          lFullRows.Add( row );
        }

        var data = new CloningQueryResult( lFullRows );

        lResultData = reader( data );
      } );

      fDataAdapter.FetchData( new[] { info }, new[] { "request" }, fetcher );


      return lResultData;
    }

    object IRemoteQueryProvider.Execute( string sql, string[] paramNames, object[] paramValues,
      Func<QueryResult, object> reader )
    {
      return Execute( sql, paramNames, paramValues, reader );
    }

    /// <summary>
    /// If the adapter's CheckAsyncResult returns a non-null result for this expression, that result
    /// is returned and nothing is fetched. Otherwise the expression is translated, the caller's
    /// parameters are added, and the adapter's FillMethod builds the result from the fetched rows.
    /// </summary>
    public object Execute( Expression expression, DataParameter[] parameters )
    {
      var lResult = fDataAdapter.CheckAsyncResult( expression );
      if ( lResult != null )
        return lResult;

      object lResultData = null;

      var lRequest = Translate( expression );

      if ( parameters != null )
      {
        // Union keeps the translated parameters first and drops caller parameters that compare
        // equal to one already present. If there are no translated parameters, the caller's array
        // is used as is.
        lRequest.RequestInfo.Parameters = lRequest.RequestInfo?.Parameters != null
          ? lRequest.RequestInfo.Parameters.Union( parameters ).ToArray()
          : parameters;
      }

      var fetcher = new Action<int, int[], IDataReader>( ( index, offsets, reader ) =>
      {
        lResultData = fDataAdapter.FillMethod( offsets, reader, lRequest, expression );
      } );

      fDataAdapter.FetchData( new[] { lRequest.RequestInfo }, new[] { lRequest.TableName }, fetcher );

      return lResultData;
    }

    public object Execute( Expression expression )
    {
      return Execute( expression, null );
    }

    #endregion

    /// <summary>
    /// Formats the SQL for an expression without sending any request. RemoteTableQuery.ToString
    /// returns this text.
    /// </summary>
    public string GetQueryText( Expression expression )
    {
      var pex = MakeProjection( expression );
      QueryFormatter qf = new QueryFormatter();

      return qf.Format( pex.Select );
    }

    /// <summary>
    /// Creates a RemoteTableQuery of the expression's element type through reflection, with this
    /// table as provider. A constructor exception is rethrown as its inner exception, so callers
    /// get, for example, ArgumentNullException rather than TargetInvocationException.
    /// </summary>
    public IQueryable CreateQuery( Expression expression )
    {
      var elementType = Utilities.GetElementType( expression.Type );
      try
      {
        return (IQueryable)Activator.CreateInstance( typeof( RemoteTableQuery<> ).MakeGenericType( elementType ),
          this, expression );
      }
      catch ( TargetInvocationException tie )
      {
        throw tie.InnerException;
      }
    }

    public IQueryable<S> CreateQuery<S>( Expression expression )
    {
      return new RemoteTableQuery<S>( this as IRemoteQueryProvider, expression ) as IQueryable<S>;
    }

    #region Data

    /// <summary>
    /// InsertRow, DeleteRow, UpdateRow and CloneTable pass straight to the LinqDataAdapter, which
    /// returns the resulting DeltaChange.
    /// </summary>
    public DeltaChange InsertRow( T data )
    {
      return fDataAdapter.InsertRow<T>( data );
    }

    public DeltaChange DeleteRow( T data )
    {
      return fDataAdapter.DeleteRow<T>( data );
    }

    public DeltaChange UpdateRow( T originalData, T newData )
    {
      return fDataAdapter.UpdateRow( originalData, newData );
    }

    public DeltaChange UpdateRow( T data )
    {
      return fDataAdapter.UpdateRow( data );
    }

    /// <summary>
    /// Removes the change from the Delta, and also removes the first OriginalChanges entry whose
    /// Change matches it by ==, if there is one.
    /// </summary>
    public void RemoveChange( DeltaChange change )
    {
      var index = -1;
      for ( int i = 0; i < fOriginalChanges.Count; i++ )
      {
        if ( fOriginalChanges[i].Change == change )
        {
          index = i;
          break;
        }
      }
      if ( index >= 0 )
        fOriginalChanges.RemoveAt( index );

      fChanges.Remove( change );
    }

    public T CloneTable( T data )
    {
      return fDataAdapter.CloneTable( data );
    }

    #endregion
    #region Utils

    /// <summary>
    /// Only mapped properties are checked, because fProperties no longer holds ignored properties,
    /// indexers or properties that are not read-write.
    /// </summary>
    public PropertyInfo[] GetPropertiesWithRelation()
    {
      var lResult = new List<PropertyInfo>();
      foreach ( var lProperty in fProperties )
      {
        if ( lProperty.IsDefined( typeof( RelationAttribute ), false ) )
          lResult.Add( lProperty );
      }
      return lResult.ToArray();
    }

    public override string ToString()
    {
      return typeof( T ).ToString();
    }

    #endregion
  }
}
