/*
 * Walks parsed query trees. QueryExpressionVisitor dispatches on the query kind through Visit and
 * on the expression kind through VisitExpression. It descends into nested selects wherever they
 * appear (FROM subqueries, joins, expressions) and keeps the selects being visited on a stack.
 * Subclasses override single hooks to collect or check what they need. ParameterExtractor is the
 * simplest of them: it records each parameter node the walk reaches.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
  using System;
  using System.Collections.Generic;
  using BranoMex.DataAbstract.Expressions;
  using BranoMex.DataAbstract.Schema;

  internal sealed class ParameterExtractor : QueryExpressionVisitor {
    /// <summary>
    /// Filled in walk order, so a parameter used twice is recorded twice.
    /// </summary>
    readonly List<ParameterExpression> fParameters;

    /// <summary>
    /// Private, so callers go through ExtractParams and get a fresh list for each query.
    /// </summary>
    ParameterExtractor() {
      fParameters = new List<ParameterExpression>();
    }

    protected override void VisitParameterExpression(ParameterExpression expression) {
      fParameters.Add(expression);
    }

    /// <summary>
    /// Only nodes the base walk reaches are found. The cast, custom function and set function hooks
    /// do nothing, so parameters inside them, and in ORDER BY items, are not collected.
    /// </summary>
    public static List<ParameterExpression> ExtractParams(QueryExpression query) {
      var extractor = new ParameterExtractor();
      extractor.Visit(query);
      return extractor.fParameters;
    }
  }

  /// <summary>
  /// Base walker over a parsed query. Subclasses override the hooks they need; the select item,
  /// CASE, binary, unary, between, function and list hooks descend into their children, and most
  /// other expression hooks do nothing.
  /// </summary>
  public class QueryExpressionVisitor {
    #region declarations

    /// <summary>
    /// Holds the enclosing selects, innermost on top, while their parts are visited. Only
    /// VisitSelect pushes and pops, so order by and union add no entry. A subquery in FROM or in an
    /// expression pushes above its outer select.
    /// </summary>
    protected readonly Stack<QueryExpression> _queryStack = new Stack<QueryExpression>();

    #endregion

    #region select visitors

    /// <summary>
    /// Visit order is FROM, select items, WHERE, GROUP BY, HAVING. The select stays on the stack
    /// until all its parts are visited.
    /// </summary>
    protected virtual void VisitSelect(SelectExpression query) {
      // Pushed before FROM so the table hooks already see this select on top of the stack.
      _queryStack.Push(query);
      if (query.From != null)
        foreach (var table in query.From)
          VisitTableReference(table);

      if (query.Items != null)
        foreach (var item in query.Items)
          VisitSelectItem(item);

      if (query.WhereClause != null)
        VisitExpression(query.WhereClause.Condition);

      if (query.GroupByClause != null)
        VisitGroupBy(query.GroupByClause);

      if (query.HavingClause != null)
        VisitExpression(query.HavingClause.Condition);

      _queryStack.Pop();
    }

    /// <summary>
    /// The inner query is visited before the sort items, whose hook does nothing here.
    /// </summary>
    protected virtual void VisitOrderBy(OrderByQueryExpression query) {
      Visit(query.Query);
      if (query.Items != null)
        foreach (var item in query.Items)
          VisitSortSpecification(item);
    }

    protected virtual void VisitGroupBy(GroupByClauseElement query) {
      if (query.Conditions != null)
        foreach (var item in query.Conditions)
          VisitExpression(item);
    }

    protected virtual void VisitUnion(UnionSelectExpression query) {
      Visit(query.Left);
      Visit(query.Right);
    }

    #endregion

    #region tables visitors

    /// <summary>
    /// An unknown reference kind throws NotSupportedException, naming its runtime type.
    /// </summary>
    protected virtual void VisitTableReference(TableReferenceElement table) {
      if (table is TableNameReferenceElement tableName)
        VisitTableNameReference(tableName);
      else if (table is TableJoinReferenceElement tableJoin)
        VisitTableJoinReference(tableJoin);
      else
        if (table is TableSubqueryReferenceElement subqTable)
        VisitTableSubqueryReference(subqTable);
      else if (table is EmptyTableReferenceElement emptyTable)
        VisitEmptyTableReference(emptyTable);
      else
        throw new NotSupportedException("Element type not supported as a table reference: " + table.GetType());
    }

    protected virtual void VisitEmptyTableReference(EmptyTableReferenceElement table) {

    }

    protected virtual void VisitTableNameReference(TableNameReferenceElement table) {

    }

    /// <summary>
    /// The join's Table is visited before its Condition, so the table is seen before the names used
    /// in the condition.
    /// </summary>
    protected virtual void VisitTableJoinReference(TableJoinReferenceElement table) {
      VisitTableReference(table.Table);
      VisitExpression(table.Condition);
    }

    protected virtual void VisitTableSubqueryReference(TableSubqueryReferenceElement table) {
      Visit(table.Query);
    }

    #endregion

    #region select item visitors

    /// <summary>
    /// An item that is neither an expression nor an asterisk throws NotSupportedException.
    /// </summary>
    protected virtual void VisitSelectItem(SelectItemElement item) {
      if (item is ExpressionSelectItemElement selectItem)
        VisitExpressionSelectItem(selectItem);

      else
        if (item is AsteriskSelectItemElement asteriskItem)
        VisitAsteriskSelectItem(asteriskItem);

      else
        throw new NotSupportedException();
    }

    protected virtual void VisitExpressionSelectItem(ExpressionSelectItemElement item) {
      VisitExpression(item.Value);
    }

    protected virtual void VisitAsteriskSelectItem(AsteriskSelectItemElement item) {

    }

    #endregion

    #region expression visitors

    /// <summary>
    /// Null is skipped, so optional parts such as a missing CASE default can be passed without
    /// checks. QueryExpression is tested first, so a subquery used as a value goes through Visit
    /// and pushes its select on the stack. Any unlisted expression type throws
    /// NotSupportedException.
    /// </summary>
    protected virtual void VisitExpression(Expression expression) {
      if (expression == null)
        return;

      if (expression is QueryExpression query)
        Visit(query);

      else if (expression is CaseConditionalExpression caseCond)
        VisitCaseConditionalExpression(caseCond);

      else if (expression is BinaryExpression binary)
        VisitBinaryExpression(binary);

      else if (expression is BetweenExpression between)
        VisitBetweenExpression(between);

      else if (expression is UnaryExpression unary)
        VisitUnaryExpression(unary);

      else if (expression is ValueExpression valueExpr)
        VisitValueExpression(valueExpr);

      else if (expression is NumberExpression number)
        VisitNumberExpression(number);

      else if (expression is StringExpression str)
        VisitStringExpression(str);

      else if (expression is IdentifierExpression identifier)
        VisitIdentifierExpression(identifier);

      else if (expression is ParameterExpression parameter)
        VisitParameterExpression(parameter);

      else if (expression is CastExpression cast)
        VisitCastExpression(cast);

      else if (expression is FunctionExpression function)
        VisitFunctionExpression(function);

      else if (expression is CustomFunctionExpression customFunction)
        VisitCustomFunctionExpression(customFunction);

      else if (expression is SetFunctionExpression setFunction)
        VisitSetFunctionExpression(setFunction);

      else if (expression is ValueListExpression list)
        VisitValueListExpression(list);

      else
        throw new NotSupportedException();
    }

    /// <summary>
    /// Each WHEN is visited condition first, then its result, and the default comes last.
    /// </summary>
    protected virtual void VisitCaseConditionalExpression(CaseConditionalExpression expression) {
      if (expression.Conditions != null)
        foreach (var condition in expression.Conditions) {
          VisitExpression(condition.Condition);
          VisitExpression(condition.Value);
        }

      VisitExpression(expression.DefaultValue);
    }

    /// <summary>
    /// Both operands are visited, as are the children of the unary, between, function and list
    /// hooks.
    /// </summary>
    protected virtual void VisitBinaryExpression(BinaryExpression expression) {
      VisitExpression(expression.Left);
      VisitExpression(expression.Right);
    }

    protected virtual void VisitUnaryExpression(UnaryExpression expression) {
      VisitExpression(expression.Value);
    }

    protected virtual void VisitValueExpression(ValueExpression expression) {

    }

    protected virtual void VisitNumberExpression(NumberExpression expression) {

    }

    protected virtual void VisitStringExpression(StringExpression expression) {

    }

    protected virtual void VisitIdentifierExpression(IdentifierExpression expression) {

    }

    protected virtual void VisitParameterExpression(ParameterExpression expression) {

    }

    protected virtual void VisitCastExpression(CastExpression expression) {

    }

    /// <summary>
    /// The main argument is visited first. A substring adds its start position and length, and a
    /// coalesce adds its replacement value.
    /// </summary>
    protected virtual void VisitFunctionExpression(FunctionExpression expression) {
      VisitExpression(expression.Value);

      if (expression is SubstringFunctionExpression substring) {
        VisitExpression(substring.StartPos);
        VisitExpression(substring.Length);
      }

      if (expression is CoalesceFunctionExpression coalesce)
        VisitExpression(coalesce.ReplacementValue);
    }

    protected virtual void VisitCoalesceExpression(CoalesceFunctionExpression expression) {

    }

    protected virtual void VisitCustomFunctionExpression(CustomFunctionExpression expression) {

    }

    protected virtual void VisitSetFunctionExpression(SetFunctionExpression expression) {

    }

    protected virtual void VisitBetweenExpression(BetweenExpression expression) {
      VisitExpression(expression.Value);
      VisitExpression(expression.Lower);
      VisitExpression(expression.Upper);
    }

    /// <summary>
    /// A null Items collection is treated as empty.
    /// </summary>
    protected virtual void VisitValueListExpression(ValueListExpression expression) {
      if (expression.Items != null)
        foreach (var item in expression.Items)
          VisitExpression(item);
    }

    #endregion

    #region elements visitors

    protected virtual void VisitNameElement(NameElement expression) {

    }

    protected virtual void VisitSortSpecification(SortSpecificationElement expression) {

    }

    #endregion

    /// <summary>
    /// The entry point for any query. SelectExpression, OrderByQueryExpression and
    /// UnionSelectExpression are accepted, and anything else throws NotSupportedException.
    /// </summary>
    public virtual void Visit(QueryExpression query) {
      if (query is SelectExpression select)
        VisitSelect(select);

      else
        if (query is OrderByQueryExpression orderby)
        VisitOrderBy(orderby);

      else
        if (query is UnionSelectExpression union)
        VisitUnion(union);

      else
        throw new NotSupportedException();
    }
  }
}
