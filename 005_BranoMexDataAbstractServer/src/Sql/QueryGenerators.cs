/*
 * Turns a parsed query expression tree into SQL text for one database dialect. GenerateSql picks a
 * generator by the profile's name and walks the tree through the Visit methods. Each method
 * appends its fragment to one shared StringBuilder, whose contents GenerateSql returns.
 * Identifiers pass through a per-instance cache that quotes them by the profile's rules. The
 * subclasses change row limiting and the Add operator; those that emit LIMIT record TOP and SKIP
 * during the select and write them after the select or the enclosing ORDER BY.
 */
namespace BranoMex.DataAbstract.Server.Sql {
	#region using

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using BranoMex.Utils;
	using BranoMex.DataAbstract;
	using BranoMex.DataAbstract.Schema;

	#endregion

	/// <summary>
	/// Base generator holding the shared rendering logic; the constructor is protected, so
	/// instances come from GenerateSql or a subclass, and each instance accumulates into its own
	/// fOutput.
	/// </summary>
	public class QueryGenerator : QueryExpressionVisitor {

		#region Constructor

		/// <summary>
		/// fMacroProcessor starts null and is fetched from the profile only when a function call is
		/// first rendered.
		/// </summary>
		protected QueryGenerator(DatabaseProfile databaseProfile) {
			fOutput = new StringBuilder(500);
			fIdentifierCache = new Dictionary<string, string>(32);
			DatabaseProfile = databaseProfile;
			fMacroProcessor = null;
		}

		#endregion

		#region Internal

		/// <summary>
		/// Quotes each distinct string once and reuses the result afterwards; a null profile leaves
		/// the identifier as it is. The dictionary uses the default case-sensitive comparer, so
		/// "Name" and "name" get separate entries.
		/// </summary>
		protected string QuoteIdentitifer(string identifier) {
			string result;
			if(fIdentifierCache.TryGetValue(identifier, out result))
				return result;

			result = DatabaseProfile == null ? identifier : DatabaseProfile.QuoteIdentifier(identifier);
			fIdentifierCache.Add(identifier, result);
			return result;
		}

		/// <summary>
		/// Resolves the physical database table name; a join resolves through its joined table, and
		/// any other reference, such as a subquery, yields null.
		/// </summary>
		protected string GetTargetTableName(TableReference table) {
			if(table is TableNameReference)
				return (table as TableNameReference).Statement.DbTableName;
			if(table is TableJoinReference)
				return GetTargetTableName((table as TableJoinReference).Table);
			return null;
		}

		/// <summary>
		/// Same walk as GetTargetTableName, but returns the schema-level table name used in the
		/// query text.
		/// </summary>
		protected string GetSchemaTableName(TableReference table) {
			if(table is TableNameReference)
				return (table as TableNameReference).TableName;
			if(table is TableJoinReference)
				return GetSchemaTableName((table as TableJoinReference).Table);
			return null;
		}
		
		/// <summary>
		/// Writes "prefix." before a column. A prefix equal to the schema table name (ignoring
		/// case) is replaced: a select statement's table by its alias, any other statement's by its
		/// database table name. Other prefixes pass through unchanged. Example: prefix "orders" on
		/// a select table aliased "o" writes the quoted "o" and a dot. If the replacement is empty,
		/// nothing is written and the column stays unqualified.
		/// </summary>
		protected void TranslateTablePrefix(string prefix, TableReference table) {
			if(String.IsNullOrEmpty(prefix))
				return;
			string tablename = GetSchemaTableName(table);
			if(String.Equals(prefix, tablename, StringComparison.OrdinalIgnoreCase)) {
				if(table is TableNameReference && (table as TableNameReference).Statement.StatementType == System.Data.StatementType.Select)
					prefix = table.Alias;
				else prefix = GetTargetTableName(table);
			}
			if(!String.IsNullOrEmpty(prefix)) {
				// translate table and append to the sql
				fOutput.Append(QuoteIdentitifer(prefix));
				fOutput.Append('.');
			}
		}

		/// <summary>
		/// With no dot, or a null identifier, prefix is null and fieldName is the input; otherwise
		/// the first two dot-separated parts are used, e.g. "t.Name" gives prefix "t" and field
		/// "Name".
		/// </summary>
		protected void TrySplitFieldIdentifier(string identifier, out string prefix, out string fieldName) {
			fieldName = identifier;
			prefix = null;
			if(!(fieldName != null && fieldName.Contains(".")))
				return;
			string[] fieldNameParts = fieldName.Split('.');
			prefix = fieldNameParts[0];
			fieldName = fieldNameParts[1];
		}

		/// <summary>
		/// True only when the identifier's table reference is a named table with a schema and the
		/// unprefixed field name is found there with the Boolean type; subqueries and unknown
		/// fields give false.
		/// </summary>
		protected bool FieldHasBooleanType(IdentifierExpression identifier) {
			if(identifier == null) return false;
			string fieldName, prefix;
			TrySplitFieldIdentifier(identifier.Identifier, out prefix, out fieldName);
			SchemaDataTable schemaTable = (identifier.TableReference as TableNameReference)?.SchemaTable;
			SchemaField schemaField;
			if(schemaTable != null && schemaTable.Fields.FindItem(fieldName, out schemaField))
				return schemaField.DataType == SchemaFieldDataType.Boolean;
			return false;
		}

		/// <summary>
		/// Same schema lookup as FieldHasBooleanType, but tests the field type with
		/// FieldUtils.IsNumericType.
		/// </summary>
		protected bool FieldHasNumericType(IdentifierExpression identifier) {
			if(identifier == null) return false;
			string fieldName, prefix;
			TrySplitFieldIdentifier(identifier.Identifier, out prefix, out fieldName);
			SchemaDataTable schemaTable = (identifier.TableReference as TableNameReference)?.SchemaTable;
			SchemaField schemaField;
			if(schemaTable != null && schemaTable.Fields.FindItem(fieldName, out schemaField))
				return FieldUtils.IsNumericType(schemaField.DataType);
			return false;
		}

		/// <summary>
		/// Decides whether a + means numeric addition. Number literals count as numeric and
		/// identifiers by their schema type. A binary expression counts if either side does,
		/// checked recursively. Strings, parameters and anything else count as non-numeric.
		/// Example: Qty + 'x' with a numeric Qty is numeric, while two parameters are not.
		/// </summary>
		protected bool ExpressionHasNumericType(Expression expression) {
			if(expression is NumberExpression)
				return true;
			IdentifierExpression identifierExpr = expression as IdentifierExpression;
			if(identifierExpr != null)
				return FieldHasNumericType(identifierExpr);
			BinaryExpression binaryExpr = expression as BinaryExpression;
			if(binaryExpr != null)
				return ExpressionHasNumericType(binaryExpr.Left) || ExpressionHasNumericType(binaryExpr.Right);
			return false;
		}

		#endregion

		#region Query Expressions Overrides

		protected override void VisitOrderBy(OrderByQuery aQuery) {
			// The inner query is rendered first, so ORDER BY lands after its WHERE and GROUP BY;
			// sort items follow in list order, separated by commas.
			Visit(aQuery.Query);

			fOutput.Append(" ORDER BY ");
			for(int i = 0; i < aQuery.Items.Count; i++) {
				if(i != 0)
					fOutput.Append(", ");
				VisitSortSpecification(aQuery.Items[i]);
			}
		}

		/// <summary>
		/// Group keys are rendered as expressions separated by commas; when Conditions is null the
		/// keyword is written with nothing after it.
		/// </summary>
		protected override void VisitGroupBy(GroupByClause aQuery) {
			fOutput.Append(" GROUP BY ");

			var conditions = aQuery.Conditions;
			if(conditions != null) {
				int i = 0;
				foreach(var condition in conditions) {
					if(i > 0) fOutput.Append(", ");
					VisitExpression(condition);
					i++;
				}
			}
		}

		/// <summary>
		/// A column key is written as an optionally prefixed, quoted name, preferring
		/// DatabaseFieldName over the split identifier. Without a column, the positional integer is
		/// written instead, e.g. "2 DESC". Orders other than Asc and Desc add no direction keyword.
		/// </summary>
		protected override void VisitSortSpecification(SortSpecification aSortSpec) {
			if(aSortSpec.KeyColumn != null) {
				string prefix, identifier;
				TrySplitFieldIdentifier(aSortSpec.KeyColumn.Name, out prefix, out identifier);
				TranslateTablePrefix(prefix, aSortSpec.TableReference);
				if(!String.IsNullOrEmpty(aSortSpec.DatabaseFieldName))
					identifier = aSortSpec.DatabaseFieldName;
				identifier = QuoteIdentitifer(identifier);
				fOutput.Append(identifier);
			}
			else fOutput.Append(aSortSpec.KeyInt.ToString());

			switch(aSortSpec.Order) {
				case OrderSpecification.Asc:
					fOutput.Append(" ASC");
					break;
				case OrderSpecification.Desc:
					fOutput.Append(" DESC");
					break;
			}
		}

		/// <summary>
		/// Clauses are appended in SQL order: SELECT, the TOP and SKIP hooks, the qualifier, the
		/// select list (an empty list gives "*"), FROM, WHERE and GROUP BY.
		/// </summary>
		protected override void VisitSelect(Select aQuery) {
			fOutput.Append("SELECT");
			if(aQuery.Top != null)
				VisitTop(aQuery.Top);
			if(aQuery.Skip != null)
				VisitSkip(aQuery.Skip);
			switch(aQuery.Qualifier) {
				case SelectQualifier.All:
					fOutput.Append(" ALL");
					break;
				case SelectQualifier.Distinct:
					fOutput.Append(" DISTINCT");
					break;
			}

			fOutput.Append(' ');
			if(aQuery.Items.Count == 0)
				fOutput.Append('*');
			for(int i = 0; i < aQuery.Items.Count; i++) {
				if(i != 0)
					fOutput.Append(", ");
				VisitSelectItem(aQuery.Items[i]);
			}

			fOutput.Append(" FROM ");
			// simple from items first
			bool first = true;
			// Plain tables are comma-joined first and joins are appended after them, because each
			// join writes its own leading space and keyword. Example: From [A, join B, C] gives
			// "FROM A, C INNER JOIN B ON ...".
			for(int i = 0; i < aQuery.From.Count; i++) {
				if(aQuery.From[i] is TableJoinReference)
					continue;
				if(!first)
					fOutput.Append(", ");
				VisitTableReference(aQuery.From[i]);
				first = false;
			}
			// now join items
			for(int i = 0; i < aQuery.From.Count; i++) {
				if(aQuery.From[i] is TableJoinReference)
					VisitTableReference(aQuery.From[i]);
			}

			// ORDER BY is not written here; it comes from the OrderByQuery that wraps this select.
			VisitWhere(aQuery.WhereClause);
			if(aQuery.GroupByClause != null)
				VisitGroupBy(aQuery.GroupByClause);
		}

		protected override void VisitTableNameReference(TableNameReference table) {
			// The statement builds its own data source text and receives QuoteIdentitifer, so
			// names in it share the same quoting and cache.
			fOutput.Append(table.Statement.GetDataSource(QuoteIdentitifer));
			if(!string.IsNullOrEmpty(table.Alias)) {
				fOutput.Append(' ');
				fOutput.Append(QuoteIdentitifer(table.Alias));
			}
		}

		/// <summary>
		/// Writes " [NATURAL] [type] JOIN table [ON condition]"; a join type outside the listed
		/// cases writes only " JOIN".
		/// </summary>
		protected override void VisitTableJoinReference(TableJoinReference aTable) {
			if(aTable.Natural)
				fOutput.Append(" NATURAL");

			switch(aTable.Type) {
				case TableJoinType.Inner:
					fOutput.Append(" INNER");
					break;
				case TableJoinType.Left:
					fOutput.Append(" LEFT");
					break;
				case TableJoinType.LeftOuter:
					fOutput.Append(" LEFT OUTER");
					break;
				case TableJoinType.Right:
					fOutput.Append(" RIGHT");
					break;
				case TableJoinType.RightOuter:
					fOutput.Append(" RIGHT OUTER");
					break;
				case TableJoinType.Full:
					fOutput.Append(" FULL");
					break;
				case TableJoinType.FullOuter:
					fOutput.Append(" FULL OUTER");
					break;
			}
			fOutput.Append(" JOIN ");
			VisitTableReference(aTable.Table);
			if(aTable.Condition != null) {
				fOutput.Append(" ON ");
				VisitExpression(aTable.Condition);
			}
		}

		/// <summary>
		/// The subquery is rendered into the same output by a recursive Visit, wrapped in
		/// parentheses and followed by its quoted alias when one is set.
		/// </summary>
		protected override void VisitTableSubqueryReference(TableSubqueryReference aTable) {
			fOutput.Append('(');
			Visit(aTable.Query);
			fOutput.Append(')');
			string alias = aTable.Alias;
			if((alias != null ? alias.Length : 0) > 0) {
				fOutput.Append(' ');
				fOutput.Append(QuoteIdentitifer(aTable.Alias));
			}
		}

		/// <summary>
		/// Set functions are rendered directly; any other item becomes a qualified column name. The
		/// prefix falls back from the item's own prefix to the table alias, then to the schema
		/// table name. The name falls back from the database field name to the schema field name,
		/// then to the identifier text. DAException is thrown when no name is found.
		/// </summary>
		protected override void VisitExpressionSelectItem(ExpressionSelectItem expression) {
			if(expression.Value is SetFunctionExpression)
				VisitSetFunctionExpression(expression.Value as SetFunctionExpression);
			else {
				// use query types to identify database column prefix
				string prefix = expression.Prefix;
				if(prefix == null) prefix = expression.TableReference?.Alias;
				if(prefix == null) prefix = GetSchemaTableName(expression.TableReference);
				TranslateTablePrefix(prefix, expression.TableReference);
				// append the field name
				string fname = expression.DatabaseFieldName;
				if(String.IsNullOrEmpty(fname))
					fname = expression.SchemaField?.Name ??
						((expression.Value as IdentifierExpression).Identifier);
				if(String.IsNullOrEmpty(fname))
					throw new DAException("Query contains unknown field");
				fname = QuoteIdentitifer(fname);
				fOutput.Append(fname);
			}

			string alias = expression.Alias;
			if((alias != null ? alias.Length : 0) > 0) {
				fOutput.Append(" AS ");
				fOutput.Append(QuoteIdentitifer(expression.Alias));
			}
		}

		/// <summary>
		/// Every operator except BETWEEN and NOT BETWEEN wraps the whole expression in parentheses,
		/// and IN and NOT IN also wrap the right side. Example: a = 1 gives "(a = 1)", and a IN a
		/// list of 1 and 2 gives "(a IN (1, 2))". An operator without a case writes the two
		/// operands with nothing between them.
		/// </summary>
		protected override void VisitBinaryExpression(BinaryExpression anExpression) {
			bool complexExpr = anExpression.Operator == BinaryOperator.Between ||
				anExpression.Operator == BinaryOperator.NotBetween;
			if(!complexExpr)
				fOutput.Append('(');
			VisitExpression(anExpression.Left);
			switch(anExpression.Operator) {
				case BinaryOperator.Mul:
					fOutput.Append(" * ");
					break;
				case BinaryOperator.Div:
					fOutput.Append(" / ");
					break;
				case BinaryOperator.Add:
					fOutput.Append(" + ");
					break;
				case BinaryOperator.Subtract:
					fOutput.Append(" - ");
					break;
				case BinaryOperator.Concat:
					fOutput.Append(" || ");
					break;
				case BinaryOperator.Equals:
					fOutput.Append(" = ");
					break;
				case BinaryOperator.NotEquals:
					fOutput.Append(" <> ");
					break;
				case BinaryOperator.Less:
					fOutput.Append(" < ");
					break;
				case BinaryOperator.Greater:
					fOutput.Append(" > ");
					break;
				case BinaryOperator.EqualsLess:
					fOutput.Append(" <= ");
					break;
				case BinaryOperator.EqualsGreater:
					fOutput.Append(" >= ");
					break;
				case BinaryOperator.Like:
					fOutput.Append(" LIKE ");
					break;
				case BinaryOperator.Between:
					fOutput.Append(" BETWEEN ");
					break;
				case BinaryOperator.NotBetween:
					fOutput.Append(" NOT BETWEEN ");
					break;
				case BinaryOperator.NotIn:
					fOutput.Append(" NOT IN ");
					break;
				case BinaryOperator.In:
					fOutput.Append(" IN ");
					break;
				case BinaryOperator.And:
					fOutput.Append(" AND ");
					break;
				case BinaryOperator.Or:
					fOutput.Append(" OR ");
					break;
				case BinaryOperator.Mod:
					fOutput.Append(" % ");
					break;
			}
			bool braceRight = anExpression.Operator == BinaryOperator.In ||
				anExpression.Operator == BinaryOperator.NotIn;
			if(braceRight)
				fOutput.Append('(');
			VisitExpression(anExpression.Right);
			if(braceRight)
				fOutput.Append(')');
			if(!complexExpr)
				fOutput.Append(')');
		}

		protected override void VisitNameElement(NameElement anExpression) =>
			fOutput.Append(anExpression.Name);

		/// <summary>
		/// Prefix operators are written before the operand and IS NULL / IS NOT NULL after it, with
		/// no added parentheses; e.g. IsNull on a gives "a IS NULL".
		/// </summary>
		protected override void VisitUnaryExpression(UnaryExpression anExpression) {
			switch(anExpression.Operator) {
				case UnaryOperator.Plus:
					fOutput.Append("+ ");
					break;
				case UnaryOperator.Minus:
					fOutput.Append("- ");
					break;
				case UnaryOperator.Exists:
					fOutput.Append("EXISTS ");
					break;
				case UnaryOperator.IsUnique:
					fOutput.Append("UNIQUE ");
					break;
				case UnaryOperator.Not:
					fOutput.Append("NOT ");
					break;
			}

			VisitExpression(anExpression.Value);

			switch(anExpression.Operator) {
				case UnaryOperator.IsNotNull:
					fOutput.Append(" IS NOT NULL");
					break;
				case UnaryOperator.IsNull:
					fOutput.Append(" IS NULL");
					break;
			}
		}

		/// <summary>
		/// Value types outside the listed cases write nothing.
		/// </summary>
		protected override void VisitValueExpression(ValueExpression anExpression) {
			switch(anExpression.Type) {
				case ValueType.Null:
					fOutput.Append("NULL");
					break;
				case ValueType.Default:
					fOutput.Append("DEFAULT");
					break;
				case ValueType.True:
					fOutput.Append("TRUE");
					break;
				case ValueType.False:
					fOutput.Append("FALSE");
					break;
				case ValueType.Unknown:
					fOutput.Append("UNKNOWN");
					break;
			}
		}

		/// <summary>
		/// Invariant formatting keeps a period as the decimal separator, so 1.5 renders as "1.5"
		/// whatever the current culture.
		/// </summary>
		protected override void VisitNumberExpression(NumberExpression anExpression) =>
			fOutput.Append(anExpression.Value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));

		/// <summary>
		/// Single quotes inside the literal are doubled, so it's becomes 'it''s'.
		/// </summary>
		protected override void VisitStringExpression(StringExpression anExpression) {
			fOutput.Append('\'');
			fOutput.Append(anExpression.Value.Replace("'", "''"));
			fOutput.Append('\'');
		}

		/// <summary>
		/// The prefix is taken from the identifier text, overridden by the expression's own Prefix
		/// when set, then falls back to the table alias and the schema table name. A non-empty
		/// DatabaseFieldName replaces the identifier part before quoting.
		/// </summary>
		protected override void VisitIdentifierExpression(IdentifierExpression expression) {
			// split the expression identifier => in general format prefix.identifier
			string identifier, prefix = expression.Prefix;
			TrySplitFieldIdentifier(expression.Identifier, out prefix, out identifier);
			if(!string.IsNullOrEmpty(expression.Prefix))
				prefix = expression.Prefix;
			if(string.IsNullOrEmpty(prefix))
				prefix = expression.TableReference?.Alias;
			if(string.IsNullOrEmpty(prefix))
				prefix = GetSchemaTableName(expression.TableReference);
			TranslateTablePrefix(prefix, expression.TableReference);

			// append the field name
			string fname = expression.DatabaseFieldName;
			if(String.IsNullOrEmpty(fname))
				fname = identifier;
			fname = QuoteIdentitifer(fname);
			fOutput.Append(fname);
		}

		/// <summary>
		/// Parameters are written as a colon followed by the unquoted identifier, e.g. ":ID".
		/// </summary>
		protected override void VisitParameterExpression(ParameterExpression anExpression) {
			fOutput.Append(':');
			fOutput.Append(anExpression.Identifier);
		}

		/// <summary>
		/// Items are separated by commas; the parentheses around an IN list come from
		/// VisitBinaryExpression.
		/// </summary>
		protected override void VisitValueListExpression(ValueList anExpression) {
			for(int i = 0; i < anExpression.Items.Count; i++) {
				if(i != 0)
					fOutput.Append(", ");
				VisitExpression(anExpression.Items[i]);
			}
		}

		/// <summary>
		/// Only the Lower, Upper and CharLength simple functions are handled. The argument is
		/// rendered by a nested GenerateSql call, so it gets its own generator and cache. The
		/// profile's macro processor then wraps that text in the dialect's function call. Any other
		/// function throws DAException.
		/// </summary>
		protected override void VisitFunctionExpression(FunctionExpression expression) {
			if(expression is SimpleFunctionExpression) {
				if(fMacroProcessor == null)
					fMacroProcessor = DatabaseProfile.MacroProcessor;
				string expr = GenerateSql((expression as SimpleFunctionExpression).Value, DatabaseProfile);
				bool callHandled = true;
				switch((expression as SimpleFunctionExpression).Kind) {
					case SimpleFunctionKind.Lower:
						fOutput.Append(fMacroProcessor.ComposeToLowerCall(expr));
						break;
					case SimpleFunctionKind.Upper:
						fOutput.Append(fMacroProcessor.ComposeToUpperCall(expr));
						break;
					case SimpleFunctionKind.CharLength:
						fOutput.Append(fMacroProcessor.ComposeLengthCall(expr));
						break;
					default:
						callHandled = false;
						break;
				}
				if(callHandled)
					return;
			}
			throw new DAException("Unsupported function call in DA SQL expression: " + expression.ToString());
		}

		/// <summary>
		/// Routes each set-function family to its overridable Visit method; kinds outside these
		/// cases write nothing.
		/// </summary>
		protected override void VisitSetFunctionExpression(SetFunctionExpression anExpression) {
			switch(anExpression.Kind) {
				case SetFunctionKind.Avg:
				case SetFunctionKind.AvgDistinct:
				case SetFunctionKind.AvgOver:
					VisitAvgFunctionExpression(anExpression);
					break;
				case SetFunctionKind.Count:
				case SetFunctionKind.CountDistinct:
				case SetFunctionKind.CountOver:
					VisitCountFunctionExpression(anExpression);
					break;
				case SetFunctionKind.Max:
				case SetFunctionKind.MaxDistinct:
				case SetFunctionKind.MaxOver:
					VisitMaxFunctionExpression(anExpression);
					break;
				case SetFunctionKind.Min:
				case SetFunctionKind.MinDistinct:
				case SetFunctionKind.MinOver:
					VisitMinFunctionExpression(anExpression);
					break;
				case SetFunctionKind.Sum:
				case SetFunctionKind.SumDistinct:
				case SetFunctionKind.SumOver:
					VisitSumFunctionExpression(anExpression);
					break;
			}
		}

		/// <summary>
		/// The base generator has no TOP syntax, so a select with Top set throws here unless a
		/// subclass overrides this.
		/// </summary>
		protected virtual void VisitTop(Expression anExpression) =>
			throw new System.NotSupportedException("We are sorry, but TOP clause is not supported by default QueryGenerator.");
	
		protected virtual void VisitSkip(Expression anExpression) =>
			throw new System.NotSupportedException("We are sorry, but SKIP clause is not supported by default QueryGenerator.");

		/// <summary>
		/// A null clause writes nothing.
		/// </summary>
		protected virtual void VisitWhere(WhereClause anExpression) {
			if(anExpression != null) {
				fOutput.Append(" WHERE ");
				VisitExpression(anExpression.Condition);
			}
		}

		protected virtual void VisitAvgFunctionExpression(SetFunctionExpression anExpression) {
			fOutput.Append("AVG(");
			if(anExpression.Kind == SetFunctionKind.AvgDistinct)
				fOutput.Append("DISTINCT ");
			VisitExpression(anExpression.Value);
			fOutput.Append(')');
		}

		protected virtual void VisitMaxFunctionExpression(SetFunctionExpression anExpression) {
			fOutput.Append("MAX(");
			if(anExpression.Kind == SetFunctionKind.MaxDistinct)
				fOutput.Append("DISTINCT ");
			VisitExpression(anExpression.Value);
			fOutput.Append(')');
		}

		protected virtual void VisitMinFunctionExpression(SetFunctionExpression anExpression) {
			fOutput.Append("MIN(");
			if(anExpression.Kind == SetFunctionKind.MinDistinct)
				fOutput.Append("DISTINCT ");
			VisitExpression(anExpression.Value);
			fOutput.Append(')');
		}

		protected virtual void VisitSumFunctionExpression(SetFunctionExpression anExpression) {
			fOutput.Append("SUM(");
			if(anExpression.Kind == SetFunctionKind.SumDistinct)
				fOutput.Append("DISTINCT ");
			VisitExpression(anExpression.Value);
			fOutput.Append(')');
		}

		/// <summary>
		/// COUNT(*) is written when AsteriskValue is set, and " OVER()" follows when HasOverClause
		/// is true.
		/// </summary>
		protected virtual void VisitCountFunctionExpression(SetFunctionExpression anExpression) {
			fOutput.Append("COUNT(");
			if(anExpression.Kind == SetFunctionKind.CountDistinct)
				fOutput.Append("DISTINCT ");
			if(anExpression.AsteriskValue)
				fOutput.Append('*');
			else VisitExpression(anExpression.Value);
			fOutput.Append(')');
			if(anExpression.HasOverClause)
				fOutput.Append(" OVER()");
		}

		#endregion

		/// <summary>
		/// A fresh generator is built for each call, so output, identifier cache and limit state
		/// stay per call. A null profile or an unknown name falls back to the base generator; a
		/// null profile also leaves identifiers unquoted.
		/// </summary>
		public static string GenerateSql(Expression expression, DatabaseProfile databaseProfile) {
			QueryGenerator queryGenerator;
			switch(databaseProfile?.Name) {
				case "MSSQL":
				case "MSSQL2005":
					queryGenerator = new MSSQLQueryGenerator(databaseProfile);
					break;
				case "MySql":
				case "MySql4":
					queryGenerator = new MySqlQueryGenerator(databaseProfile);
					break;
				case "Firebird":
				case "Interbase":
					queryGenerator = new FirebirdQueryGenerator(databaseProfile);
					break;
				case "Oracle":
					queryGenerator = new OracleQueryGenerator(databaseProfile);
					break;
				case "PostgreSQL":
					queryGenerator = new PostgreSqlQueryGenerator(databaseProfile);
					break;
				case "SQLite":
					queryGenerator = new SQLiteQueryGenerator(databaseProfile);
					break;
				default:
					queryGenerator = new QueryGenerator(databaseProfile);
					break;
			}
			queryGenerator.VisitExpression(expression);
			return queryGenerator.fOutput.ToString();
		}

		protected DatabaseProfile DatabaseProfile { get; private set; }
		/// <summary>
		/// Loaded from DatabaseProfile the first time VisitFunctionExpression needs it.
		/// </summary>
		protected SqlMacroProcessor fMacroProcessor;
		/// <summary>
		/// Maps raw identifiers to their quoted form for the lifetime of this generator.
		/// </summary>
		protected readonly IDictionary<String, String> fIdentifierCache;
		/// <summary>
		/// Accumulates the SQL text; GenerateSql returns its contents.
		/// </summary>
		protected readonly StringBuilder fOutput;
	}

	/// <summary>
	/// PostgreSQL dialect: TOP and SKIP become a trailing LIMIT/OFFSET, + becomes || for
	/// non-numeric operands, and boolean fields compared with numbers are compared with TRUE or
	/// FALSE instead.
	/// </summary>
	class PostgreSqlQueryGenerator : QueryGenerator {

		/// <summary>
		/// Recorded by VisitTop and VisitSkip during the select and written later by
		/// AddLimitClause.
		/// </summary>
		private Expression fTop;
		private Expression fSkip;

		#region PostgreSql Specific Handling

		/// <returns>Returns true if expression has been handled</returns>
		private bool ReplaceComparisonBooleanFields(BinaryExpression anExpression) {
			// Only = and <> qualify. The left side is tested first as a boolean field with a
			// number on the right, otherwise the right side with a number on the left. A number
			// above zero becomes TRUE and zero or below becomes FALSE. Example: Active = 1 gives
			// "(Active = TRUE)" and 0 <> Active gives "(Active <> FALSE)".
			if(anExpression.Operator != BinaryOperator.Equals && anExpression.Operator != BinaryOperator.NotEquals)
				return false;

			IdentifierExpression identifier;
			NumberExpression number = null;

			identifier = anExpression.Left as IdentifierExpression;
			if(identifier != null && FieldHasBooleanType(identifier))
				number = anExpression.Right as NumberExpression;
			else {
				identifier = anExpression.Right as IdentifierExpression;
				if(identifier != null && FieldHasBooleanType(identifier))
					number = anExpression.Left as NumberExpression;
			}

			if(number == null || identifier == null)
				return false;

			fOutput.Append('(');
			VisitExpression(identifier);
			switch(anExpression.Operator) {
				case BinaryOperator.Equals:
					fOutput.Append(" = ");
					break;
				case BinaryOperator.NotEquals:
					fOutput.Append(" <> ");
					break;
			}

			if(number.Value > 0m)
				fOutput.Append("TRUE");
			else fOutput.Append("FALSE");
			fOutput.Append(')');
			return true;
		}

		/// <summary>
		/// Top 10 and skip 20 give " LIMIT 10 OFFSET 20 "; skip alone gives just the OFFSET part,
		/// and a trailing space is always written.
		/// </summary>
		private void AddLimitClause() {
			if(fTop != null) {
				fOutput.Append(" LIMIT ");
				VisitExpression(fTop);
			}
			if(fSkip != null) {
				fOutput.Append(" OFFSET ");
				VisitExpression(fSkip);
			}
			fOutput.Append(' ');
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Setting the flag before the inner select is visited stops that select from writing the
		/// limit, so LIMIT follows ORDER BY.
		/// </summary>
		protected override void VisitOrderBy(OrderByQuery aQuery) {
			fIsOrderByExpression = true;
			base.VisitOrderBy(aQuery);
			AddLimitClause();
		}

		protected override void VisitSelect(Select aQuery) {
			base.VisitSelect(aQuery);
			if(!fIsOrderByExpression)
				AddLimitClause();
		}

		protected override void VisitTop(Expression anExpression) => fTop = anExpression;
	
		protected override void VisitSkip(Expression anExpression) => fSkip = anExpression;

		/// <summary>
		/// Add becomes + when ExpressionHasNumericType finds either side numeric, otherwise ||.
		/// Other operators try the boolean rewrite before the base rendering.
		/// </summary>
		protected override void VisitBinaryExpression(BinaryExpression expression) {
			if(expression.Operator == BinaryOperator.Add) {
				fOutput.Append('(');
				VisitExpression(expression.Left);
				if(ExpressionHasNumericType(expression))
					fOutput.Append(" + ");
				else
					fOutput.Append(" || ");
				VisitExpression(expression.Right);
				fOutput.Append(')');
				return;
			}

			if(!ReplaceComparisonBooleanFields(expression))
				base.VisitBinaryExpression(expression);
		}

		#endregion

		/// <summary>
		/// Set once an ORDER BY is visited; while it is true, VisitSelect leaves the limit to
		/// VisitOrderBy.
		/// </summary>
		private bool fIsOrderByExpression = false;

		public PostgreSqlQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile) {
		}
	}

	/// <summary>
	/// Firebird dialect: TOP and SKIP are written inline right after SELECT, e.g. "SELECT FIRST 10
	/// SKIP 20 ...". This needs no stored limit state or ORDER BY flag.
	/// </summary>
	class FirebirdQueryGenerator : QueryGenerator {

		#region Overrides

		protected override void VisitTop(Expression expression) {
			fOutput.Append(" FIRST ");
			VisitExpression(expression);
		}

		protected override void VisitSkip(Expression expression) {
			fOutput.Append(" SKIP ");
			VisitExpression(expression);
		}

		/// <summary>
		/// + stays numeric addition only when either side is numeric; otherwise it is written as
		/// ||.
		/// </summary>
		protected override void VisitBinaryExpression(BinaryExpression expression) {
			if(expression.Operator == BinaryOperator.Add) {
				fOutput.Append('(');
				VisitExpression(expression.Left);
				if(ExpressionHasNumericType(expression))
					fOutput.Append(" + ");
				else
					fOutput.Append(" || ");
				VisitExpression(expression.Right);
				fOutput.Append(')');
				return;
			}
			base.VisitBinaryExpression(expression);
		}

		#endregion

		public FirebirdQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile) {
		}
	}

	/// <summary>
	/// SQLite dialect: TOP and SKIP become a trailing LIMIT/OFFSET, and + always becomes string
	/// concatenation.
	/// </summary>
	class SQLiteQueryGenerator : QueryGenerator {

		private Expression fTop;
		private Expression fSkip;

		#region SQLite Specific Handling

		private void AddLimitClause() {
			// With neither value, nothing is written. OFFSET is written only after a LIMIT, so
			// skip alone still emits a LIMIT first. Example: top 10 with skip 20 gives " LIMIT 10
			// OFFSET 20 ".
			if(fSkip == null && fTop == null)
				return;
			fOutput.Append(" LIMIT ");
			if(fTop != null)
				VisitExpression(fTop);
			else // if we have skip and no top we need to append a maximum limit
				fOutput.Append("999999999999999");
			if(fSkip != null) {
				fOutput.Append(" OFFSET ");
				VisitExpression(fSkip);
			}
			fOutput.Append(' ');
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Add always renders as "(left || right)" whatever the operand types.
		/// </summary>
		protected override void VisitBinaryExpression(BinaryExpression expression) {
			if(expression.Operator != BinaryOperator.Add) {
				base.VisitBinaryExpression(expression);
				return;
			}
			fOutput.Append('(');
			VisitExpression(expression.Left);
			fOutput.Append(" || ");
			VisitExpression(expression.Right);
			fOutput.Append(')');
		}

		protected override void VisitOrderBy(OrderByQuery query) {
			// Same ordering as in the PostgreSQL generator: the flag keeps the inner select from
			// writing the limit, so it follows ORDER BY.
			fIsOrderByExpression = true;
			base.VisitOrderBy(query);
			AddLimitClause();
		}

		protected override void VisitSelect(Select query) {
			base.VisitSelect(query);
			if(!fIsOrderByExpression)
				AddLimitClause();
		}

		protected override void VisitTop(Expression expression) => fTop = expression;

		protected override void VisitSkip(Expression expression) => fSkip = expression;

		#endregion

		/// <summary>
		/// Set once an ORDER BY is visited; while true, VisitSelect skips AddLimitClause.
		/// </summary>
		private bool fIsOrderByExpression = false;

		public SQLiteQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile) {
		}
	}

	/// <summary>
	/// MySQL dialect: TOP and SKIP become a trailing "LIMIT offset, count", and + becomes numeric
	/// addition or CONCAT depending on the operand types.
	/// </summary>
	class MySqlQueryGenerator : QueryGenerator {

		private Expression fTop;
		private Expression fSkip;

		#region MySQL Specific Handling

		private void AddLimitClause() {
			// The two-argument form puts the offset first: skip 20 with top 10 gives " LIMIT 20,
			// 10 ", and top 10 alone gives " LIMIT 10 ". With neither value, nothing is written.
			if(fSkip != null || fTop != null) {
				fOutput.Append(" LIMIT ");
				if(fSkip != null) {
					VisitExpression(fSkip);
					fOutput.Append(", ");
					if(fTop != null)
						VisitExpression(fTop);
					else fOutput.Append("999999999999999"); // if we have skip and no top we need to append a maximum limit
				}
				else VisitExpression(fTop);
				fOutput.Append(' ');
			}
		}

		#endregion

		#region Overrides

		protected override void VisitOrderBy(OrderByQuery aQuery) {
			// The flag makes the inner select skip its own limit, so LIMIT is written after ORDER
			// BY.
			fIsOrderByExpression = true;
			base.VisitOrderBy(aQuery);
			AddLimitClause();
		}

		protected override void VisitSelect(Select aQuery) {
			base.VisitSelect(aQuery);
			if(!fIsOrderByExpression)
				AddLimitClause();
		}

		protected override void VisitTop(Expression anExpression) => fTop = anExpression;
	
		protected override void VisitSkip(Expression anExpression) => fSkip = anExpression;
	
		protected override void VisitBinaryExpression(BinaryExpression expression) {
			/*
			From MySql Docs:
			In ANSI SQL, || performs a logical OR operation like the OR function (when PIPES_AS_CONCAT turned off). 
			In MySQL, || is a synonym for OR ... unless the PIPES_AS_CONCAT SQL mode is enabled, in which case || is
			string concatenation
			*/
			if(expression.Operator != BinaryOperator.Add) {
				base.VisitBinaryExpression(expression);
				return;
			}
			// Numeric when either side is numeric; otherwise the operands are joined with CONCAT,
			// e.g. Name + 'x' gives "CONCAT(Name, 'x')".
			if(ExpressionHasNumericType(expression)) {
				fOutput.Append('(');
				VisitExpression(expression.Left);
				fOutput.Append(" + ");
				VisitExpression(expression.Right);
				fOutput.Append(')');
			}
			else {
				fOutput.Append("CONCAT(");
				VisitExpression(expression.Left);
				fOutput.Append(", ");
				VisitExpression(expression.Right);
				fOutput.Append(')');
			}
		}

		#endregion

		/// <summary>
		/// Set once an ORDER BY is visited; while true, VisitSelect leaves the limit to
		/// VisitOrderBy.
		/// </summary>
		private bool fIsOrderByExpression = false;

		public MySqlQueryGenerator(DatabaseProfile databaseProfile) : base(databaseProfile) {
		}
	}
}
