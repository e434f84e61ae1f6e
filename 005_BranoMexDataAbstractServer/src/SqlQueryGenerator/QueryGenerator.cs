/*
 * Turns a DA SQL expression tree into SQL text by visiting each node and appending to one current
 * StringBuilder, exposed as SQL. GenerateSql is the entry point: it visits the root and returns
 * the buffer's whole text. Some sub-expressions must be produced as a separate string, such as
 * scalar subqueries and function arguments passed to the profile's macro processor. For these the
 * generator saves the buffer and the Top, Skip and order-by state on parallel stacks, generates
 * into a fresh buffer, then restores; every stash must be paired with one restore. Identifiers are
 * quoted through the database profile and cached, schema-level table prefixes are mapped to
 * database names or aliases, and TOP and SKIP throw here unless a subclass overrides them.
 */
namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using BranoMex.DataAbstract.Server.DASQL;
    using TableJoinType = BranoMex.DataAbstract.Server.DASQL.JoinType;
    using ValueExpressionType = BranoMex.DataAbstract.Server.DASQL.ValueType;
    using Schema;
    using Common;

    /// <summary>
    /// Subclasses pass a DatabaseProfile to the protected constructor and override the virtual
    /// strategy methods; in this base class a query with Top or Skip raises NotSupportedException.
    /// </summary>
    public abstract class QueryGenerator : QueryExpressionVisitor
    {
        /// <summary>
        /// The buffer every Visit method appends to. StashOutput replaces it with a fresh builder
        /// and RestoreStashedOutput puts it back, so SQL always points at the innermost generation
        /// in progress.
        /// </summary>
        StringBuilder _outputCurrent;
        /// <summary>
        /// Outer buffers saved while a nested expression is generated; they are popped last-in,
        /// first-out, so nested stashes unwind in the right order.
        /// </summary>
        readonly Stack<StringBuilder> _outputStash;
        /// <summary>
        /// This stack and the two below move in step with _outputStash: each stash pushes one entry
        /// onto all four and each restore pops one from all four, so their counts must stay equal.
        /// </summary>
        readonly Stack<Expression> _topExpressionStash;
        readonly Stack<Expression> _skipExpressionStash;
        readonly Stack<bool> _orderFlagStash;
        /// <summary>
        /// Filled from the database profile the first time MacroProcessor is read.
        /// </summary>
        SqlMacroProcessor _macroProcessor;
        /// <summary>
        /// Maps a raw identifier to its quoted form for the life of this generator, so the profile
        /// quotes each repeated column or alias only once.
        /// </summary>
        readonly IDictionary<string, string> _identifierCache;
        /// <summary>
        /// Paging and ordering state for the query being written; nested generation saves it,
        /// resets it to null or false, and restores it afterwards, so a subquery never sees its
        /// parent's values.
        /// </summary>
        Expression _topExpression;
        Expression _skipExpression;
        bool _isOrderByExpressionPresent;
        DatabaseProfile _databaseProfile;

        /// <summary>
        /// Read from the profile once and reused afterwards; every macro-based function call in
        /// this class is composed through it.
        /// </summary>
        protected SqlMacroProcessor MacroProcessor
        {
            get
            {
                if (_macroProcessor == null)
                {
                    _macroProcessor = _databaseProfile.MacroProcessor;
                }

                return _macroProcessor;
            }
        }

        /// <summary>
        /// Writes the expression part of one select item. Computed values (set functions, other
        /// functions, literal values, subqueries, CASE) are dispatched by type. Anything else is
        /// treated as a column reference that needs a table prefix and a database field name.
        /// </summary>
        void GenerateSelectItemBody(ExpressionSelectItemElement expression)
        {
            QueryGenerator qg = this;

            // deal with function calls and subqueries
            if (expression.Value is SetFunctionExpression setFunctionExpression)
            {
                VisitSetFunctionExpression(setFunctionExpression);
                return;
            }

            if (expression.Value is FunctionExpression functionExpression)
            {
                VisitFunctionExpression(functionExpression);
                return;
            }

            if (expression.Value is ValueExpression valueExpression)
            {
                VisitValueExpression(valueExpression);
                return;
            }

            // A scalar subquery is generated into its own buffer, so GenerateSql returns only the
            // subquery's text, which is then wrapped in parentheses. Without the stash, the
            // returned string would also contain the outer SELECT written so far.
            if (expression.Value is SelectExpression selectExpression)
            {
                StashOutput();
                string subqueryOutput = qg.GenerateSql(selectExpression);
                RestoreStashedOutput();
                qg.SQL.Append('(');
                qg.SQL.Append(subqueryOutput);
                qg.SQL.Append(')');
                return;
            }
            if (expression.Value is CaseConditionalExpression caseExpression)
            {
                VisitCaseConditionalExpression(caseExpression);
                return;
            }

            // otherwise it's identifier

            // attempt to find prefix

            // could be explicitly set
            string prefix = expression.Prefix;
            // could be in dynamic visitor element
            if (prefix == null)
            {
                prefix = expression.TableReference?.Alias;
            }

            // could be in table reference
            if (prefix == null)
            {
                prefix = GetSchemaTableName(expression.TableReference);
            }

            // Writes the resolved prefix and a dot, or nothing when no prefix is left after the
            // mapping.
            TranslateTablePrefix(prefix, expression.TableReference);

            // The field name falls back from the database name to the schema field's name and then
            // to the raw identifier text. An item with none of these cannot be written and raises
            // DAException.
            var databaseFieldName = expression.DatabaseFieldName;
            if (string.IsNullOrEmpty(databaseFieldName))
            {
                databaseFieldName = expression.SchemaField?.Name ?? (expression.Value as IdentifierExpression)?.Identifier;
            }
            if (string.IsNullOrEmpty(databaseFieldName))
            {
                throw new DAException("Query contains unknown field");
            }

            // write identitier
            databaseFieldName = qg.QuoteIdentitifer(databaseFieldName);
            qg.SQL.Append(databaseFieldName);
        }

        /// <summary>
        /// Appends " AS " and the quoted alias only when the item has a non-empty alias.
        /// </summary>
        void GenerateSelectItemAlias(ExpressionSelectItemElement expression)
        {
            QueryGenerator qg = this;

            if (string.IsNullOrEmpty(expression.Alias))
            {
                return;
            }

            qg.SQL.Append(" AS ");
            qg.SQL.Append(qg.QuoteIdentitifer(expression.Alias));
        }

        /// <summary>
        /// The profile may be null, in which case QuoteIdentitifer leaves identifiers unchanged.
        /// The capacity of 500 is only the builder's starting size.
        /// </summary>
        protected QueryGenerator(DatabaseProfile databaseProfile)
        {
            _outputCurrent = new StringBuilder(500);
            _outputStash = new Stack<StringBuilder>();
            _topExpressionStash = new Stack<Expression>();
            _skipExpressionStash = new Stack<Expression>();
            _orderFlagStash = new Stack<bool>();
            _identifierCache = new Dictionary<string, string>(32);
            _topExpression = null;
            _skipExpression = null;
            _isOrderByExpressionPresent = false;
            _databaseProfile = databaseProfile;
            _macroProcessor = null;
        }

        /// <summary>
        /// Set by subclasses; the base class only saves, clears and restores it around nested
        /// generation, as it does for SkipExpression and IsOrderByExpressionPresent.
        /// </summary>
        protected Expression TopExpression
        {
            get => _topExpression;
            set => _topExpression = value;
        }

        protected Expression SkipExpression
        {
            get => _skipExpression;
            set => _skipExpression = value;
        }

        protected bool IsOrderByExpressionPresent
        {
            get => _isOrderByExpressionPresent;
            set => _isOrderByExpressionPresent = value;
        }

        /// <summary>
        /// Always the innermost buffer, so text appended here goes to whichever generation is
        /// currently active.
        /// </summary>
        protected StringBuilder SQL => _outputCurrent;

        protected DatabaseProfile DatabaseProfile
        {
            get { return _databaseProfile; }
            private set { _databaseProfile = value; }
        }

        /// <summary>
        /// Returns the cached quoted form when present. Otherwise the profile quotes the
        /// identifier, or it is kept as is when there is no profile, and the result is cached.
        /// Because the cache is checked first, Add never meets a duplicate key. A null identifier
        /// makes the dictionary lookup throw ArgumentNullException.
        /// </summary>
        protected string QuoteIdentitifer(string identifier)
        {
            if (_identifierCache.TryGetValue(identifier, out var q))
            {
                return q;
            }

            q = _databaseProfile == null ? identifier : _databaseProfile.QuoteIdentifier(identifier);
            _identifierCache.Add(identifier, q);

            return q;
        }

        /// <summary>
        /// Saves the current buffer and the paging and order state, then starts a fresh buffer with
        /// cleared state. Each call must be matched by exactly one RestoreStashedOutput, normally
        /// right after a GenerateSql call; otherwise later text lands in the wrong buffer.
        /// </summary>
        protected virtual void StashOutput()
        {
            _outputStash.Push(_outputCurrent);
            _topExpressionStash.Push(_topExpression);
            _skipExpressionStash.Push(_skipExpression);
            _orderFlagStash.Push(_isOrderByExpressionPresent);

            _outputCurrent = new StringBuilder(500);
            _topExpression = null;
            _skipExpression = null;
            _isOrderByExpressionPresent = false;
        }

        /// <summary>
        /// Pops the four stacks in step, putting back the outer buffer and its state. Calling it
        /// without an earlier StashOutput throws InvalidOperationException from the empty stack.
        /// </summary>
        protected virtual void RestoreStashedOutput()
        {
            _outputCurrent = _outputStash.Pop();
            _topExpression = _topExpressionStash.Pop();
            _skipExpression = _skipExpressionStash.Pop();
            _isOrderByExpressionPresent = _orderFlagStash.Pop();
        }

        /// <summary>
        /// Empties the current buffer without replacing it. It is used between GenerateSql calls
        /// inside one stash, because GenerateSql returns the whole buffer and would otherwise
        /// include the previous argument's text.
        /// </summary>
        protected void ClearOutput()
        {
            QueryGenerator qg = this;

            qg.SQL.Length = 0;
        }

        /// <summary>
        /// Reads an expression's text as an integer, for example a row count. Text "10" gives 10,
        /// while null or text that is not a whole number gives 0.
        /// </summary>
        protected int GetExpressionValue(Expression expression)
        {
            if (expression == null)
            {
                return 0;
            }

            if (int.TryParse(expression.ToString(), out var result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Returns the database table name behind a reference, following a join down to its joined
        /// table; subqueries and other reference kinds give null.
        /// </summary>
        protected string GetTargetTableName(TableReferenceElement table)
        {
            QueryGenerator qg = this;

            if (table is TableNameReferenceElement namedTable)
            {
                return namedTable.Statement.DbTableName;
            }

            if (table is TableJoinReferenceElement joinTable)
            {
                return qg.GetTargetTableName(joinTable.Table);
            }

            return null;
        }

        /// <summary>
        /// Same walk as GetTargetTableName, but returns the schema-level table name instead of the
        /// database one.
        /// </summary>
        protected string GetSchemaTableName(TableReferenceElement table)
        {
            QueryGenerator qg = this;

            if (table is TableNameReferenceElement namedTable)
            {
                return namedTable.TableName;
            }

            if (table is TableJoinReferenceElement joinTable)
            {
                return qg.GetSchemaTableName(joinTable.Table);
            }

            return null;
        }

        /// <summary>
        /// Writes a quoted prefix and a dot in front of a column. A prefix equal to the table's
        /// schema name, compared without case, is replaced by what the FROM clause exposes; any
        /// other prefix, such as an explicit alias, is written unchanged. Example: schema name
        /// Customers, database table tbl_cust, AutoSQL statement and no alias; prefix "customers"
        /// becomes tbl_cust, quoted by the profile and followed by ".".
        /// </summary>
        protected void TranslateTablePrefix(string prefix, TableReferenceElement table)
        {
            QueryGenerator qg = this;

            if (string.IsNullOrEmpty(prefix))
            {
                return;
            }

            var schemaTableName = qg.GetSchemaTableName(table);
            if (string.Equals(prefix, schemaTableName, StringComparison.OrdinalIgnoreCase))
            {
                // ok, here we have a table that was originally referenced by its schema name
                if (table is TableNameReferenceElement tne && tne.Statement.StatementType == StatementType.AutoSQL)
                {
                    // For a plain table statement the FROM clause carries the alias, so the alias
                    // is used. If that alias is empty, the database table name is used instead.
                    prefix = string.IsNullOrEmpty(table.Alias) ? qg.GetTargetTableName(table) : table.Alias;
                }
                else
                {
                    // Otherwise the alias written after the data source is used, for example when
                    // the statement maps to something other than a plain table.
                    prefix = table.Alias;
                }
            }

            // The mapped prefix can still be empty when a statement that is not AutoSQL has no
            // alias; the column is then written unqualified.
            if (!string.IsNullOrEmpty(prefix))
            {
                qg.SQL.Append(qg.QuoteIdentitifer(prefix));
                qg.SQL.Append('.');
            }
        }

        /// <summary>
        /// Splits "prefix.field" at the dots and uses the first two parts, so "c.Name" gives prefix
        /// "c" and field "Name". Null or dot-free input comes back as the field, with a null
        /// prefix.
        /// </summary>
        protected void TrySplitFieldIdentifier(string identifier, out string prefix, out string fieldName)
        {
            fieldName = identifier;
            prefix = null;

            if (!(fieldName?.Contains('.')).GetValueOrDefault())
            {
                return;
            }

            var parts = fieldName.Split('.');
            prefix = parts[0];
            fieldName = parts[1];
        }

        /// <summary>
        /// True only when the identifier points at a named table whose schema has a Boolean field
        /// of that name. The prefix part is dropped before the lookup, and references to joins or
        /// subqueries cannot be checked, so they give false.
        /// </summary>
        protected bool FieldHasBooleanType(IdentifierExpression identifier)
        {
            QueryGenerator qg = this;

            if (identifier == null)
            {
                return false;
            }

            qg.TrySplitFieldIdentifier(identifier.Identifier, out var prefix, out var fieldName);

            var table = (identifier.TableReference as TableNameReferenceElement)?.SchemaTable;

            return table != null &&
                   table.Fields.FindItem(fieldName, out var field) &&
                   field.DataType == DataType.Boolean;
        }

        /// <summary>
        /// Same lookup as FieldHasBooleanType, with FieldUtils deciding which data types count as
        /// numeric.
        /// </summary>
        protected bool FieldHasNumericType(IdentifierExpression identifier)
        {
            QueryGenerator qg = this;

            if (identifier == null)
            {
                return false;
            }

            qg.TrySplitFieldIdentifier(identifier.Identifier, out var prefix, out var fieldName);

            var table = (identifier.TableReference as TableNameReferenceElement)?.SchemaTable;

            return table != null &&
                   table.Fields.FindItem(fieldName, out var field) &&
                   FieldUtils.IsNumericType(field.DataType);
        }

        /// <summary>
        /// Number literals and numeric schema fields count as numeric, and a binary expression
        /// counts when either side does, so a numeric column added to a string is treated as
        /// numeric. Every other kind, including parameters and function calls, gives false.
        /// </summary>
        protected bool ExpressionHasNumericType(Expression expression)
        {
            QueryGenerator qg = this;

            if (expression is NumberExpression)
            {
                return true;
            }

            if (expression is IdentifierExpression columnExpr)
            {
                return qg.FieldHasNumericType(columnExpr);
            }

            if (expression is BinaryExpression colBinExpr)
            {
                return qg.ExpressionHasNumericType(colBinExpr.Left) || qg.ExpressionHasNumericType(colBinExpr.Right);
            }

            return false;
        }

        #region QueryExpressionVisitor members

        /// <summary>
        /// Writes SELECT through WHERE, GROUP BY and HAVING. ORDER BY is written by VisitOrderBy,
        /// which wraps this query.
        /// </summary>
        protected override void VisitSelect(SelectExpression expression)
        {
            // Top and Skip are written right after SELECT and before ALL or DISTINCT. The base
            // VisitTop and VisitSkip throw, so any query using them needs a subclass.
            QueryGenerator qg = this;

            qg.SQL.Append("SELECT");

            if (expression.Top != null)
            {
                VisitTop(expression.Top);
            }

            if (expression.Skip != null)
            {
                VisitSkip(expression.Skip);
            }

            switch (expression.Qualifier)
            {
                case SelectQualifier.All:
                    qg.SQL.Append(" ALL");
                    break;

                case SelectQualifier.Distinct:
                    qg.SQL.Append(" DISTINCT");
                    break;
            }

            qg.SQL.Append(" ");

            // visit select items
            if (expression.Items.Count == 0)
            {
                // An empty item list selects every column.
                qg.SQL.Append("*");
            }
            else
            {
                for (int i = 0; i < expression.Items.Count; i++)
                {
                    if (i != 0)
                    {
                        qg.SQL.Append(", ");
                    }

                    VisitSelectItem(expression.Items[i]);
                }
            }

            qg.SQL.Append(" FROM ");

            // visit table reference, ignoring joins
            var isFirstTable = true;
            // The first pass writes plain sources separated by commas and skips join elements. The
            // second pass writes the joins after all plain sources, whatever their position in
            // From. For From = [A, join B, C], the output is FROM A, C followed by B's join.
            for (int i = 0; i < expression.From.Count; i++)
            {
                if (expression.From[i] is TableJoinReferenceElement)
                    continue;

                if (!isFirstTable)
                {
                    qg.SQL.Append(", ");
                }

                VisitTableReference(expression.From[i]);
                isFirstTable = false;
            }

            // visit join expression
            for (int i = 0; i < expression.From.Count; i++)
            {
                // Each join writer emits its own leading space and keywords, so nothing is
                // appended between successive joins.
                if (expression.From[i] is TableJoinReferenceElement joinEl)
                {
                    VisitTableReference(expression.From[i]);
                }
            }

            // visit WHERE
            VisitWhere(expression.WhereClause);

            // visit GROUP BY
            if (expression.GroupByClause != null)
            {
                VisitGroupBy(expression.GroupByClause);
            }

            // visit HAVING
            if (expression.HavingClause != null)
            {
                // HAVING is written only when a HavingClause is present, and its condition is
                // visited like any other expression.
                qg.SQL.Append(" HAVING ");
                VisitExpression(expression.HavingClause.Condition);
            }
        }

        protected override void VisitOrderBy(OrderByQueryExpression expression)
        {
            // visit statememnt
            QueryGenerator qg = this;

            // The wrapped query is written first, so ORDER BY ends up after WHERE, GROUP BY,
            // HAVING, or the last UNION branch.
            Visit(expression.Query);

            // visit order expression
            qg.SQL.Append(" ORDER BY ");
            for (int i = 0; i < expression.Items.Count; i++)
            {
                if (i != 0)
                {
                    qg.SQL.Append(", ");
                }

                VisitSortSpecification(expression.Items[i]);
            }
        }

        protected override void VisitGroupBy(GroupByClauseElement expression)
        {
            QueryGenerator qg = this;

            qg.SQL.Append(" GROUP BY ");
            if (expression.Conditions != null)
            {
                int index = 0;
                // Grouping expressions are separated by commas; index tracks whether a separator
                // is needed.
                foreach (var item in expression.Conditions)
                {
                    if (index > 0)
                    {
                        qg.SQL.Append(", ");
                    }

                    VisitExpression(item);
                    index++;
                }
            }
        }

        /// <summary>
        /// Writes the two branches on separate lines around the keyword: the left SELECT, a
        /// newline, UNION ALL or UNION, a newline, then the right SELECT. AppendLine uses
        /// Environment.NewLine.
        /// </summary>
        protected override void VisitUnion(UnionSelectExpression expression)
        {
            QueryGenerator qg = this;

            // visit left statement
            Visit(expression.Left);
            qg.SQL.AppendLine();

            // visit union descriptor
            qg.SQL.AppendLine(expression.All ? "UNION ALL" : "UNION");

            // visit right statement
            Visit(expression.Right);
        }

        protected override void VisitSortSpecification(SortSpecificationElement sortSpecification)
        {
            QueryGenerator qg = this;

            // A named key column gets a prefix and a quoted field name. Otherwise the key is a
            // column position written as a number, for example ORDER BY 2 DESC.
            if (sortSpecification.KeyColumn != null)
            {
                string fieldName;
                qg.TrySplitFieldIdentifier(sortSpecification.KeyColumn.Name, out string prefix, out fieldName);

                qg.TranslateTablePrefix(prefix, sortSpecification.TableReference);

                // When the database field name is known it replaces the field part of the key,
                // while the prefix still comes from the key's own text.
                if (!string.IsNullOrEmpty(sortSpecification.DatabaseFieldName))
                {
                    fieldName = sortSpecification.DatabaseFieldName;
                }

                fieldName = qg.QuoteIdentitifer(fieldName);
                qg.SQL.Append(fieldName);
            }
            else
            {
                qg.SQL.Append(sortSpecification.KeyInt.ToString());
            }

            // An order other than Asc or Desc writes no direction, leaving the database's default
            // ordering.
            switch (sortSpecification.Order)
            {
                case OrderSpecification.Asc:
                    qg.SQL.Append(" ASC");
                    break;

                case OrderSpecification.Desc:
                    qg.SQL.Append(" DESC");
                    break;
            }
        }

        protected override void VisitEmptyTableReference(EmptyTableReferenceElement table)
        {
            QueryGenerator qg = this;

            // Used for a query with no real source. VisitSelect has just written " FROM ", and
            // this removes those six characters, so "SELECT 1 FROM " becomes "SELECT 1". If the
            // buffer ends with anything else, such as ", " after another table or " JOIN ", the
            // reference cannot be dropped and DAException is raised.
            var expectedSuffix = " FROM ";
            var suffixWidth = expectedSuffix.Length;
            var sqlSize = qg.SQL.Length;
            // A buffer shorter than the suffix is compared against an empty string, so the check
            // fails and the exception is thrown.
            var actualSuffix = qg.SQL.Length >= suffixWidth ? qg.SQL.ToString(sqlSize - suffixWidth, suffixWidth) : "";

            if (string.Equals(actualSuffix, expectedSuffix, StringComparison.OrdinalIgnoreCase))
            {
                qg.SQL.Length = sqlSize - suffixWidth; // remove FROM, so empty table now looks like "SELECT <stuff>"
            }
            else
            {
                throw new DAException("Empty table reference cannot be processed");
            }
        }

        protected override void VisitTableNameReference(TableNameReferenceElement table)
        {
            QueryGenerator qg = this;

            // The statement composes its own data source text using this generator's quoting; the
            // alias, if any, follows after a space.
            qg.SQL.Append(table.Statement.GetDataSource(QuoteIdentitifer));
            if (!string.IsNullOrEmpty(table.Alias))
            {
                qg.SQL.Append(' ');
                qg.SQL.Append(qg.QuoteIdentitifer(table.Alias));
            }
        }

        protected override void VisitTableJoinReference(TableJoinReferenceElement table)
        {
            QueryGenerator qg = this;

            // Output starts with a space, for example " NATURAL LEFT OUTER JOIN <table> ON
            // <condition>"; a join type not listed writes just " JOIN " before the table.
            if (table.Natural)
            {
                qg.SQL.Append(" NATURAL");
            }

            switch (table.Type)
            {
                case TableJoinType.Inner:
                    qg.SQL.Append(" INNER");
                    break;

                case TableJoinType.Left:
                    qg.SQL.Append(" LEFT");
                    break;

                case TableJoinType.LeftOuter:
                    qg.SQL.Append(" LEFT OUTER");
                    break;

                case TableJoinType.Right:
                    qg.SQL.Append(" RIGHT");
                    break;

                case TableJoinType.RightOuter:
                    qg.SQL.Append(" RIGHT OUTER");
                    break;

                case TableJoinType.Full:
                    qg.SQL.Append(" FULL");
                    break;

                case TableJoinType.FullOuter:
                    qg.SQL.Append(" FULL OUTER");
                    break;
            }

            qg.SQL.Append(" JOIN ");
            VisitTableReference(table.Table);

            // No ON clause is written when Condition is null.
            if (table.Condition != null)
            {
                qg.SQL.Append(" ON ");
                VisitExpression(table.Condition);
            }
        }

        protected override void VisitTableSubqueryReference(TableSubqueryReferenceElement table)
        {
            QueryGenerator qg = this;

            // The derived table is generated inline in the current buffer, without a stash, and
            // wrapped in parentheses; a null or empty alias leaves it unnamed.
            qg.SQL.Append('(');
            Visit(table.Query);
            qg.SQL.Append(')');

            if (table.Alias?.Length > 0)
            {
                qg.SQL.Append(' ');
                qg.SQL.Append(qg.QuoteIdentitifer(table.Alias));
            }
        }

        protected override void VisitExpressionSelectItem(ExpressionSelectItemElement expression)
        {
            QueryGenerator qg = this;

            // Writes the body first and then the optional alias, giving for example <column> AS
            // <alias>.
            qg.GenerateSelectItemBody(expression);
            qg.GenerateSelectItemAlias(expression);
        }

        protected override void VisitCaseConditionalExpression(CaseConditionalExpression expression)
        {
            QueryGenerator qg = this;

            // Each WHEN condition is wrapped in parentheses; with no conditions and no default the
            // output is just "CASE END".
            qg.SQL.Append("CASE");
            if (expression.Conditions != null)
            {
                foreach (var condition in expression.Conditions)
                {
                    qg.SQL.Append(" WHEN (");
                    VisitExpression(condition.Condition);
                    qg.SQL.Append(") THEN ");
                    VisitExpression(condition.Value);
                }
            }

            if (expression.DefaultValue != null)
            {
                qg.SQL.Append(" ELSE ");
                VisitExpression(expression.DefaultValue);
            }

            qg.SQL.Append(" END");
        }

        protected override void VisitBinaryExpression(BinaryExpression expression)
        {
            QueryGenerator qg = this;

            // Every binary expression is fully parenthesized, so the target database's operator
            // precedence cannot change the tree's grouping: (a + b) * c is written as ((a + b) *
            // c).
            qg.SQL.Append("(");
            VisitExpression(expression.Left);
            // An operator not listed writes nothing between the operands.
            switch (expression.Operator)
            {
                case BinaryOperator.Multiply:
                    qg.SQL.Append(" * ");
                    break;

                case BinaryOperator.Divide:
                    qg.SQL.Append(" / ");
                    break;

                case BinaryOperator.Add:
                    qg.SQL.Append(" + ");
                    break;

                case BinaryOperator.Substract:
                    qg.SQL.Append(" - ");
                    break;

                case BinaryOperator.Concat:
                    qg.SQL.Append(" || ");
                    break;

                case BinaryOperator.Equal:
                    qg.SQL.Append(" = ");
                    break;

                case BinaryOperator.NotEqual:
                    qg.SQL.Append(" <> ");
                    break;

                case BinaryOperator.Less:
                    qg.SQL.Append(" < ");
                    break;

                case BinaryOperator.Greater:
                    qg.SQL.Append(" > ");
                    break;

                case BinaryOperator.LessOrEqual:
                    qg.SQL.Append(" <= ");
                    break;

                case BinaryOperator.GreaterOrEqual:
                    qg.SQL.Append(" >= ");
                    break;

                case BinaryOperator.Like:
                    qg.SQL.Append(" LIKE ");
                    break;

                case BinaryOperator.NotIn:
                    qg.SQL.Append(" NOT IN ");
                    break;

                case BinaryOperator.In:
                    qg.SQL.Append(" IN ");
                    break;

                case BinaryOperator.And:
                    qg.SQL.Append(" AND ");
                    break;

                case BinaryOperator.Or:
                    qg.SQL.Append(" OR ");
                    break;

                case BinaryOperator.Mod:
                    qg.SQL.Append(" % ");
                    break;
            }

            // IN and NOT IN get an extra pair of parentheses around the right side, so a value
            // list renders as (x IN (1, 2, 3)).
            var parentheses = expression.Operator == BinaryOperator.In || expression.Operator == BinaryOperator.NotIn;
            if (parentheses)
            {
                qg.SQL.Append("(");
            }

            VisitExpression(expression.Right);

            if (parentheses)
            {
                qg.SQL.Append(")");
            }

            qg.SQL.Append(")");
        }

        protected override void VisitNameElement(NameElement expression)
        {
            QueryGenerator qg = this;

            qg.SQL.Append(expression.Name);
        }

        protected override void VisitUnaryExpression(UnaryExpression expression)
        {
            QueryGenerator qg = this;

            // EXISTS is handled first and returns early, wrapping its operand in parentheses.
            if (expression.Operator == UnaryOperator.Exists)
            {
                qg.SQL.Append("EXISTS ");
                qg.SQL.Append('(');
                VisitExpression(expression.Value);
                qg.SQL.Append(')');
                return;
            }

            // Prefix operators are written before the operand and the null tests after it, so
            // IsNull gives "x IS NULL". An operator in neither switch writes only the operand.
            switch (expression.Operator)
            {
                case UnaryOperator.Plus:
                    qg.SQL.Append("+ ");
                    break;

                case UnaryOperator.Minus:
                    qg.SQL.Append("- ");
                    break;

                case UnaryOperator.Unique:
                    qg.SQL.Append("UNIQUE ");
                    break;

                case UnaryOperator.Not:
                    qg.SQL.Append("NOT ");
                    break;
            }

            VisitExpression(expression.Value);

            switch (expression.Operator)
            {
                case UnaryOperator.IsNull:
                    qg.SQL.Append(" IS NULL");
                    break;

                case UnaryOperator.IsNotNull:
                    qg.SQL.Append(" IS NOT NULL");
                    break;
            }
        }

        protected override void VisitValueExpression(ValueExpression expression)
        {
            QueryGenerator qg = this;

            // Only the listed literal kinds produce text; any other kind appends nothing.
            switch (expression.Type)
            {
                case ValueExpressionType.Null:
                    qg.SQL.Append("NULL");
                    break;

                case ValueExpressionType.Default:
                    qg.SQL.Append("DEFAULT");
                    break;

                case ValueExpressionType.True:
                    qg.SQL.Append("TRUE");
                    break;

                case ValueExpressionType.False:
                    qg.SQL.Append("FALSE");
                    break;

                case ValueExpressionType.Unknown:
                    qg.SQL.Append("UNKNOWN");
                    break;
            }
        }

        protected override void VisitNumberExpression(NumberExpression expression)
        {
            QueryGenerator qg = this;

            // Invariant formatting keeps a dot as the decimal separator whatever the server
            // culture, so 1.5 stays 1.5 rather than 1,5.
            qg.SQL.Append(expression.Value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
        }

        protected override void VisitStringExpression(StringExpression expression)
        {
            QueryGenerator qg = this;

            // Single quotes inside the value are doubled, so it's is written as 'it''s'.
            qg.SQL.Append('\'');
            qg.SQL.Append(expression.Value.Replace("'", "''"));
            qg.SQL.Append('\'');
        }

        protected override void VisitIdentifierExpression(IdentifierExpression expression)
        {
            // Resolves the column prefix in four steps. It starts with the part before a dot in
            // the identifier, then an explicit Prefix overrides it, then the table alias is tried,
            // and finally the schema table name, which TranslateTablePrefix maps. For "c.Name"
            // with no explicit Prefix, "c" is written as given unless it equals the schema table
            // name.
            QueryGenerator qg = this;

            // attempt to get identifier from name
            qg.TrySplitFieldIdentifier(expression.Identifier, out string prefix, out string fieldName);

            // attempt to get identifier from expression
            if (!string.IsNullOrEmpty(expression.Prefix))
            {
                prefix = expression.Prefix;
            }

            // or from TableReference
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = expression.TableReference?.Alias;
            }

            // or by field mapping
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = qg.GetSchemaTableName(expression.TableReference);
            }

            qg.TranslateTablePrefix(prefix, expression.TableReference);

            // The database field name replaces the field part of the identifier when known;
            // otherwise the part after the dot, or the whole identifier, is quoted.
            var databaseFieldName = expression.DatabaseFieldName;
            if (string.IsNullOrEmpty(databaseFieldName))
            {
                databaseFieldName = fieldName;
            }

            // write identifier
            databaseFieldName = qg.QuoteIdentitifer(databaseFieldName);
            qg.SQL.Append(databaseFieldName);
        }

        protected override void VisitParameterExpression(ParameterExpression expression)
        {
            QueryGenerator qg = this;

            // Parameters are written as a colon followed by the unquoted identifier, for example
            // :CustomerId.
            qg.SQL.Append(':');
            qg.SQL.Append(expression.Identifier);
        }

        protected override void VisitValueListExpression(ValueListExpression expression)
        {
            QueryGenerator qg = this;

            // Items are separated by commas with no surrounding parentheses; VisitBinaryExpression
            // adds those for IN lists.
            for (var i = 0; i < expression.Items.Count; i++)
            {
                if (i > 0)
                    qg.SQL.Append(", ");

                VisitExpression(expression.Items[i]);
            }
        }

        protected override void VisitFunctionExpression(FunctionExpression expression)
        {
            QueryGenerator qg = this;

            // Type patterns are tested in order, and a function matching none of them raises
            // DAException with the expression's text.
            switch (expression)
            {
                case SubstringFunctionExpression substringExpression:
                    qg.VisitSubstringFunctionExpression(substringExpression);
                    break;
                case SimpleFunctionExpression simpleFunctionExpression:
                    qg.VisitSimpleFunctionExpression(simpleFunctionExpression);
                    break;
                case DatePartFunctionExpression datePartFunctionExpression:
                    VisitDatePartFunctionExpression(datePartFunctionExpression);
                    break;
                case TrimFunctionExpression trimFunctionExpression:
                    qg.VisitTrimFunctionExpression(trimFunctionExpression);
                    break;
                case CoalesceFunctionExpression coalesceFunctionExpression:
                    qg.VisitCoalesceFunctionExpression(coalesceFunctionExpression);
                    break;
                case SetFunctionExpression setFunctionExpression:
                    VisitSetFunctionExpression(setFunctionExpression);
                    break;
                default:
                    throw new DAException("Unsupported function call in DA SQL expression: " + expression);
            }
        }

        protected override void VisitSetFunctionExpression(SetFunctionExpression expression)
        {
            // The Db variants share a writer with the plain and DISTINCT forms, and the writers
            // add DISTINCT only for the Distinct kinds. A kind not listed writes nothing.
            switch (expression.Kind)
            {
                case SetFunctionKind.Avg:
                case SetFunctionKind.AvgDistinct:
                case SetFunctionKind.DbAvg:
                    VisitAvgFunctionExpression(expression);
                    break;

                case SetFunctionKind.Count:
                case SetFunctionKind.CountDistinct:
                case SetFunctionKind.DbCount:
                    VisitCountFunctionExpression(expression);
                    break;

                case SetFunctionKind.Max:
                case SetFunctionKind.MaxDistinct:
                case SetFunctionKind.DbMax:
                    VisitMaxFunctionExpression(expression);
                    break;

                case SetFunctionKind.Min:
                case SetFunctionKind.MinDistinct:
                case SetFunctionKind.DbMin:
                    VisitMinFunctionExpression(expression);
                    break;

                case SetFunctionKind.Sum:
                case SetFunctionKind.SumDistinct:
                case SetFunctionKind.DbSum:
                    VisitSumFunctionExpression(expression);
                    break;
            }
        }

        protected override void VisitBetweenExpression(BetweenExpression expression)
        {
            QueryGenerator qg = this;

            // With Not set the output is "( NOT (x BETWEEN 1 AND 5))", with the inner parenthesis
            // closing before the outer one.
            qg.SQL.Append("(");

            if (expression.Not)
            {
                qg.SQL.Append(" NOT (");
            }

            VisitExpression(expression.Value);
            qg.SQL.Append(" BETWEEN ");
            VisitExpression(expression.Lower);
            qg.SQL.Append(" AND ");
            VisitExpression(expression.Upper);

            if (expression.Not)
            {
                qg.SQL.Append(")");
            }

            qg.SQL.Append(")");
        }

        protected void VisitSubstringFunctionExpression(SubstringFunctionExpression expression)
        {
            QueryGenerator qg = this;

            // One stash covers all three argument generations, and ClearOutput between them makes
            // each GenerateSql call return only its own argument. A missing length becomes 2048,
            // so a substring of name starting at 3 reaches the macro as the target text, "3" and
            // "2048".
            StashOutput();
            var targetExpression = qg.GenerateSql(expression.Value);
            qg.ClearOutput();
            var startExpression = qg.GenerateSql(expression.StartPos);
            qg.ClearOutput();
            var lengthExpression = expression.Length == null ? "2048" : qg.GenerateSql(expression.Length);
            RestoreStashedOutput();

            var macroProcessor = qg.MacroProcessor;
            // The database-specific call syntax comes entirely from the profile's macro processor.
            qg.SQL.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.Substring, targetExpression, startExpression, lengthExpression));
        }

        protected virtual void VisitDatePartFunctionExpression(DatePartFunctionExpression expression)
        {
            // Virtual, so a subclass can replace this macro-based output; the date part is passed
            // to the macro as its text form, next to the generated target text.
            QueryGenerator qg = this;

            var macroProcessor = qg.MacroProcessor;
            var datePartValue = expression.DatePart.ToString();

            StashOutput();
            var targetExpression = qg.GenerateSql(expression.Value);
            RestoreStashedOutput();

            qg.SQL.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.DatePart, targetExpression, datePartValue));
        }

        protected void VisitSimpleFunctionExpression(SimpleFunctionExpression expression)
        {
            QueryGenerator qg = this;

            var macroProcessor = qg.MacroProcessor;

            // The operand text is built in its own buffer and handed to the matching case or
            // length macro; kinds other than Lower, Upper and CharLength raise DAException.
            StashOutput();
            var targetExpression = qg.GenerateSql(expression.Value);
            RestoreStashedOutput();

            switch (expression.Kind)
            {
                case SimpleFunctionKind.Lower:
                    qg.SQL.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.LowerCase, targetExpression));
                    break;
                case SimpleFunctionKind.Upper:
                    qg.SQL.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.UpperCase, targetExpression));
                    break;
                case SimpleFunctionKind.CharLength:
                    qg.SQL.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.Length, targetExpression));
                    break;
                default:
                    throw new DAException("Unsupported function call in DA SQL expression: " + expression);
            }
        }

        protected void VisitTrimFunctionExpression(TrimFunctionExpression expression)
        {
            QueryGenerator qg = this;

            var macroProcessor = qg.MacroProcessor;

            string trimChars;
            // Without an explicit character, the trim character is the SQL literal ' ', a quoted
            // single space. An explicit one is generated like any expression, so a string literal
            // arrives already quoted.
            if (expression.Char != null)
            {
                StashOutput();
                trimChars = qg.GenerateSql(expression.Char);
                RestoreStashedOutput();
            }
            else
            {
                trimChars = "' '";
            }

            StashOutput();
            var targetExpression = qg.GenerateSql(expression.Value);
            RestoreStashedOutput();

            // Both, Leading and Trailing map to the Trim, TrimLeft and TrimRight macros; any other
            // kind writes nothing.
            switch (expression.Kind)
            {
                case TrimKind.Both:
                    qg.SQL.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.Trim, targetExpression, trimChars));
                    break;
                case TrimKind.Leading:
                    qg.SQL.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.TrimLeft, targetExpression, trimChars));
                    break;
                case TrimKind.Trailing:
                    qg.SQL.Append(macroProcessor.ComposeMacroCall(SqlMacroProcessor.MacroKind.TrimRight, targetExpression, trimChars));
                    break;
            }
        }

        protected void VisitCoalesceFunctionExpression(CoalesceFunctionExpression expression)
        {
            QueryGenerator qg = this;

            // Both arguments are generated under one stash, with a clear between them, and then
            // written as a plain COALESCE call rather than through the macro processor.
            StashOutput();
            var targetExpression = qg.GenerateSql(expression.Value);
            qg.ClearOutput();
            var replacementExpression = qg.GenerateSql(expression.ReplacementValue);
            RestoreStashedOutput();

            qg.SQL.Append("COALESCE(");
            qg.SQL.Append(targetExpression);
            qg.SQL.Append(", ");
            qg.SQL.Append(replacementExpression);
            qg.SQL.Append(")");
        }

        #endregion

        #region Strategy methods
        // Strategy methods require per provider implementation

        protected virtual void VisitTop(Expression expression)
        {
            // VisitSelect calls this whenever a query has a Top expression, so a subclass must
            // override it to support row limits.
            throw new NotSupportedException("TOP clause is not supported by default query generator");
        }

        protected virtual void VisitSkip(Expression expression)
        {
            // Reached from VisitSelect whenever a query has a Skip expression; a subclass must
            // override it to support row offsets.
            throw new NotSupportedException("SKIP clause is not supported by default query generator");
        }

        protected virtual void VisitWhere(WhereClauseElement expression)
        {
            QueryGenerator qg = this;

            // A null WHERE element writes nothing; otherwise the condition follows " WHERE ".
            if (expression != null)
            {
                qg.SQL.Append(" WHERE ");
                VisitExpression(expression.Condition);
            }
        }

        protected virtual void VisitAvgFunctionExpression(SetFunctionExpression expression)
        {
            QueryGenerator qg = this;

            // The aggregate writers share one shape: the function name and "(", an optional
            // DISTINCT for the Distinct kind, the operand, then ")". For example, SumDistinct over
            // Price gives SUM(DISTINCT <Price>).
            qg.SQL.Append("AVG(");

            if (expression.Kind == SetFunctionKind.AvgDistinct)
            {
                qg.SQL.Append("DISTINCT ");
            }

            VisitExpression(expression.Value);
            qg.SQL.Append(')');
        }

        protected virtual void VisitMaxFunctionExpression(SetFunctionExpression expression)
        {
            // Same shape as the AVG writer, with DISTINCT only for MaxDistinct.
            QueryGenerator qg = this;

            qg.SQL.Append("MAX(");

            if (expression.Kind == SetFunctionKind.MaxDistinct)
            {
                qg.SQL.Append("DISTINCT ");
            }

            VisitExpression(expression.Value);
            qg.SQL.Append(')');
        }

        protected virtual void VisitMinFunctionExpression(SetFunctionExpression expression)
        {
            QueryGenerator qg = this;

            qg.SQL.Append("MIN(");

            if (expression.Kind == SetFunctionKind.MinDistinct)
            {
                qg.SQL.Append("DISTINCT ");
            }

            VisitExpression(expression.Value);
            qg.SQL.Append(')');
        }

        protected virtual void VisitSumFunctionExpression(SetFunctionExpression expression)
        {
            QueryGenerator qg = this;

            qg.SQL.Append("SUM(");

            if (expression.Kind == SetFunctionKind.SumDistinct)
            {
                qg.SQL.Append("DISTINCT ");
            }

            VisitExpression(expression.Value);
            qg.SQL.Append(')');
        }

        protected virtual void VisitCountFunctionExpression(SetFunctionExpression expression)
        {
            QueryGenerator qg = this;

            qg.SQL.Append("COUNT(");

            if (expression.Kind == SetFunctionKind.CountDistinct)
            {
                qg.SQL.Append("DISTINCT ");
            }

            // AsteriskValue writes COUNT(*) in place of an operand, and HasOverClause adds an
            // empty OVER() window after the closing parenthesis.
            if (expression.AsteriskValue)
            {
                qg.SQL.Append('*');
            }
            else
            {
                VisitExpression(expression.Value);
            }

            qg.SQL.Append(')');

            if (expression.HasOverClause)
            {
                qg.SQL.Append(" OVER()");
            }
        }
        #endregion

        /// <summary>
        /// Generates SQL statement for provided query expression object model
        /// </summary>
        public string GenerateSql(Expression expression)
        {
            // Visits the tree into the current buffer and returns the buffer's whole text, not
            // just what this call added. Nested callers therefore stash or clear first, so that
            // the result holds only their own expression.
            QueryGenerator qg = this;

            VisitExpression(expression);
            return qg.SQL.ToString();
        }
    }
}
