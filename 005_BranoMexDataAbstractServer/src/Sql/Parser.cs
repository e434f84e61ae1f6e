using System;
using System.Collections.Generic;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql {
  /// <summary>
  /// Represents a SUBSTRING(x FROM y FOR z) function
  /// </summary>
  public sealed class SubstringFunctionExpression : FunctionExpression {

    /// <summary>
    /// Represents a SUBSTRING(x FROM y FOR z) function
    /// </summary>
    /// <param name="parser"></param>
    public SubstringFunctionExpression(Tokenizer parser)
      : base(parser) { }

    /// <summary>
    /// Provides access to Value
    /// </summary>
    public Expression Value {
      get { return fValue; }
      set { fValue = value; }
    }
    private Expression fValue;

    /// <summary>
    /// Provides access to StartPos
    /// </summary>
    public Expression StartPos {
      get { return fStartPos; }
      set { fStartPos = value; }
    }
    private Expression fStartPos;

    /// <summary>
    /// Provides access to Length
    /// </summary>
    public Expression Length {
      get { return fLength; }
      set { fLength = value; }
    }
    private Expression fLength;

    /// <summary>
    /// Value and StartPos are required. The FOR part is written only when Length is set, giving
    /// "SUBSTRING(x FROM y)" or "SUBSTRING(x FROM y FOR z)".
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      output.Append("SUBSTRING(");
      fValue.Reconstruct(output);
      output.Append(" FROM ");

      fStartPos.Reconstruct(output);
      if (fLength != null) {
        output.Append(" FOR ");
        fLength.Reconstruct(output);
      }
      output.Append(")");
    }
  }

  /// <summary>
  /// Represents simple functions(expr) without parameters
  /// </summary>
  public sealed class SimpleFunctionExpression : FunctionExpression {

    /// <summary>
    /// Represents simple functions(expr) without parameters
    /// </summary>
    public SimpleFunctionExpression(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Kind
    /// </summary>
    public SimpleFunctionKind Kind {
      get { return fKind; }
      set { fKind = value; }
    }
    private SimpleFunctionKind fKind;

    /// <summary>
    /// Provides access to Value
    /// </summary>
    public Expression Value {
      get { return fValue; }
      set { fValue = value; }
    }
    private Expression fValue;

    /// <summary>
    /// CurrentDate, CurrentTime and CurrentTimeStamp take no argument, so Value is ignored for them
    /// and may be null. Every other kind needs Value. A kind not listed writes nothing.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      switch (fKind) {
        case SimpleFunctionKind.Lower:
          output.Append("LOWER(");
          fValue.Reconstruct(output);
          output.Append(")");
          break;

        case SimpleFunctionKind.Upper:
          output.Append("UPPER(");
          fValue.Reconstruct(output);
          output.Append(")");
          break;

        case SimpleFunctionKind.CharLength:
          output.Append("CHAR_LENGTH(");
          fValue.Reconstruct(output);
          output.Append(")");
          break;

        case SimpleFunctionKind.BitLength:
          output.Append("BIT_LENGTH(");
          fValue.Reconstruct(output);
          output.Append(")");
          break;

        case SimpleFunctionKind.OctetLength:
          output.Append("OCTET_LENGTH(");
          fValue.Reconstruct(output);
          output.Append(")");
          break;

        case SimpleFunctionKind.CurrentDate:
          output.Append("CURRENT_DATE");
          break;

        case SimpleFunctionKind.CurrentTime:
          output.Append("CURRENT_TIME");
          break;

        case SimpleFunctionKind.CurrentTimeStamp:
          output.Append("CURRENT_TIMESTAMP");
          break;
      }
    }
  }

  /// <summary>
  /// Represent set otions like AVG(x) and so on
  /// </summary>
  public sealed class SetFunctionExpression : FunctionExpression {

    /// <summary>
    /// Represent set otions like AVG(x) and so on
    /// </summary>
    public SetFunctionExpression(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Kind
    /// </summary>
    public SetFunctionKind Kind {
      get { return fKind; }
      set { fKind = value; }
    }
    private SetFunctionKind fKind;

    /// <summary>
    /// Provides access to AsteriskValue
    /// </summary>
    public bool AsteriskValue {
      get { return fAsteriskValue; }
      set { fAsteriskValue = value; }
    }
    private bool fAsteriskValue;

    /// <summary>
    /// Provides access to Value
    /// </summary>
    public Expression Value {
      get { return fValue; }
      set { fValue = value; }
    }
    private Expression fValue;

    /// <summary>
    /// Provides access to HasOverClause
    /// </summary>
    public bool HasOverClause {
      // This flag is kept on the node but is not written out by Reconstruct.
      get { return fHasOver; }
      set { fHasOver = value; }
    }
    private bool fHasOver;

    /// <summary>
    /// Each kind writes its opening text, including any DISTINCT or ALL qualifier. The argument and
    /// the closing parenthesis follow the switch. A kind not listed writes no opening, leaving only
    /// the argument and ")". When AsteriskValue is set, Value is never read and may be null.
    /// Example: CountDistinct with Value x gives "COUNT(DISTINCT x)".
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      switch (fKind) {
        case SetFunctionKind.Count:
          output.Append("COUNT(");
          break;

        case SetFunctionKind.Avg:
          output.Append("AVG(");
          break;

        case SetFunctionKind.Max:
          output.Append("MAX(");
          break;

        case SetFunctionKind.Min:
          output.Append("MIN(");
          break;

        case SetFunctionKind.Sum:
          output.Append("SUM(");
          break;

        case SetFunctionKind.CountDistinct:
          output.Append("COUNT(DISTINCT ");
          break;

        case SetFunctionKind.AvgDistinct:
          output.Append("AVG(DISTINCT ");
          break;

        case SetFunctionKind.MaxDistinct:
          output.Append("MAX(DISTINCT ");
          break;

        case SetFunctionKind.MinDistinct:
          output.Append("MIN(DISTINCT ");
          break;

        case SetFunctionKind.SumDistinct:
          output.Append("SUM(DISTINCT ");
          break;

        case SetFunctionKind.CountAll:
          output.Append("COUNT(ALL ");
          break;

        case SetFunctionKind.AvgAll:
          output.Append("AVG(ALL ");
          break;

        case SetFunctionKind.MaxAll:
          output.Append("MAX(ALL ");
          break;

        case SetFunctionKind.MinAll:
          output.Append("MIN(ALL ");
          break;

        case SetFunctionKind.SumAll:
          output.Append("SUM(ALL ");
          break;
      }

      if (fAsteriskValue)
        output.Append("*");
      else
        fValue.Reconstruct(output);

      output.Append(")");
    }
  }


  /// <summary>
  /// Represents TRIM([type] FROM x) function
  /// </summary>
  public sealed class TrimFunctionExpression : FunctionExpression {

    /// <summary>
    /// Represents TRIM([type] FROM x) function
    /// </summary>
    public TrimFunctionExpression(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Value
    /// </summary>
    public Expression Value {
      get { return fValue; }
      set { fValue = value; }
    }
    private Expression fValue;

    /// <summary>
    /// Provides access to Char
    /// </summary>
    public Expression Char {
      get { return fChar; }
      set { fChar = value; }
    }
    private Expression fChar;

    /// <summary>
    /// Provides access to Kind
    /// </summary>
    public TrimKind Kind {
      get { return fKind; }
      set { fKind = value; }
    }
    private TrimKind fKind;

    /// <summary>
    /// A kind not listed writes no keyword. "c FROM" appears only when Char is set. Example:
    /// Leading with Char c and Value x gives "TRIM(LEADING c FROM x)". With no Char it gives
    /// "TRIM(LEADING x)".
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      output.Append("TRIM(");
      switch (fKind) {
        case TrimKind.Leading:
          output.Append("LEADING ");
          break;

        case TrimKind.Trailing:
          output.Append("TRAILING ");
          break;

        case TrimKind.Both:
          output.Append("BOTH ");
          break;
      }
      if (fChar != null) {
        fChar.Reconstruct(output);
        output.Append(" FROM ");
      }
      fValue.Reconstruct(output);
      output.Append(")");
    }
  }


  /// <summary>
  /// Represents a BETWEEN expression
  /// </summary>
  public sealed class BetweenExpression : Expression {

    /// <summary>
    /// Represents a BETWEEN expression
    /// </summary>
    public BetweenExpression()
      : base() {
    }

    /// <summary>
    /// Represents a BETWEEN expression
    /// </summary>
    public BetweenExpression(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// Represents a BETWEEN expression
    /// </summary>
    public BetweenExpression(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Not property
    /// </summary>
    public bool Not {
      get { return fNot; }
      set { fNot = value; }
    }
    private bool fNot;

    /// <summary>
    /// Provides access to Value
    /// </summary>
    public Expression Value {
      get { return fValue; }
      set { fValue = value; }
    }
    private Expression fValue;

    /// <summary>
    /// Provides access to Left
    /// </summary>
    public Expression Left {
      get { return fLeft; }
      set { fLeft = value; }
    }
    private Expression fLeft;

    /// <summary>
    /// Provides access to Right
    /// </summary>
    public Expression Right {
      get { return fRight; }
      set { fRight = value; }
    }
    private Expression fRight;

    /// <summary>
    /// When Not is set, "NOT " is placed before the parenthesised BETWEEN part. Left and Right must
    /// both be set.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      if (fNot)
        output.Append("NOT ");

      output.Append("(");
      fValue.Reconstruct(output);
      output.Append(" BETWEEN ");
      fLeft.Reconstruct(output);
      output.Append(" AND ");
      fRight.Reconstruct(output);
      output.Append(")");
    }
  }


  /// <summary>
  /// Represents a data type name
  /// </summary>
  public class TypeName : NameElement {

    /// <summary>
    /// Represents a data type name
    /// </summary>
    public TypeName()
      : base() {
    }

    /// <summary>
    /// Represents a data type name
    /// </summary>
    public TypeName(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// Represents a data type name
    /// </summary>
    public TypeName(Tokenizer parser)
      : base(parser) {
    }
  }


  /// <summary>
  /// Represents a table name definition
  /// </summary>
  public class TableName : NameElement {

    /// <summary>
    /// Represents a table name definition
    /// </summary>
    public TableName()
      : base() {
    }

    /// <summary>
    /// Represents a table name definition
    /// </summary>
    public TableName(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// Represents a table name definition
    /// </summary>
    public TableName(Tokenizer parser)
      : base(parser) {
    }
  }


  /// <summary>
  /// Represents a column name definition
  /// </summary>
  public class ColumnName : NameElement {

    /// <summary>
    /// Represents a column name definition
    /// </summary>
    public ColumnName()
      : base() {
    }

    /// <summary>
    /// Represents a column name definition
    /// </summary>
    public ColumnName(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// Represents a column name definition
    /// </summary>
    public ColumnName(Tokenizer parser)
      : base(parser) {
    }
  }

  /// <summary>
  /// The abstract base class for SELECT, INSERT, UPDATE, and DELETE statemnts
  /// </summary>
  public abstract class Query : ParsedElement {

    /// <summary>
    /// The abstract base class for SELECT, INSERT, UPDATE, and DELETE statemnts
    /// </summary>
    protected Query()
      : base() {
    }

    /// <summary>
    /// The abstract base class for SELECT, INSERT, UPDATE, and DELETE statemnts
    /// </summary>
    protected Query(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// The abstract base class for SELECT, INSERT, UPDATE, and DELETE statemnts
    /// </summary>
    protected Query(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Type property
    /// </summary>
    public abstract QueryType Type {
      // Each concrete statement returns its fixed kind, for example QueryType.Select for
      // SelectQuery.
      get;
    }
  }


  /// <summary>
  /// Represents a List of select expressions
  /// </summary>
  public abstract class SelectItem : ParsedElement {

    /// <summary>
    /// Represents a List of select expressions
    /// </summary>
    protected SelectItem()
      : base() {
    }

    /// <summary>
    /// Represents a List of select expressions
    /// </summary>
    protected SelectItem(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// Represents a List of select expressions
    /// </summary>
    protected SelectItem(Tokenizer parser)
      : base(parser) {
    }
  }

  /// <summary>
  /// Represents an '*' select item
  /// </summary>
  public sealed class AsteriskSelectItem : SelectItem {

    /// <summary>
    /// Represents an '*' select item
    /// </summary>
    public AsteriskSelectItem()
      : base() {
    }

    /// <summary>
    /// Represents an '*' select item
    /// </summary>
    public AsteriskSelectItem(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// Represents an '*' select item
    /// </summary>
    public AsteriskSelectItem(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Value
    /// </summary>
    public string Value {
      get { return fValue; }
      set { fValue = value; }
    }
    private string fValue;

    /// <summary>
    /// The stored text is written unchanged, so it must already hold the full item, such as "*" or
    /// a qualified "t.*".
    /// </summary>
    public override void Reconstruct(OutputOptions options) {
      options.Append(fValue);
    }
  }


  /// <summary>
  /// Represents an expression in the Select clause
  /// </summary>
  public sealed class ExpressionSelectItem : SelectItem {

    /// <summary>
    /// Represents an expression in the Select clause
    /// </summary>
    public ExpressionSelectItem()
      : base() {
    }

    /// <summary>
    /// Represents an expression in the Select clause
    /// </summary>
    public ExpressionSelectItem(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// Represents an expression in the Select clause
    /// </summary>
    public ExpressionSelectItem(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to value
    /// </summary>
    public Expression Value {
      get { return fColumn; }
      set { fColumn = value; }
    }
    private Expression fColumn;

    /// <summary>
    /// Provides access to Prefix
    /// </summary>
    public string Prefix {
      get { return fPrefix; }
      set { fPrefix = value; }
    }
    private string fPrefix;

    /// <summary>
    /// Provides access to Alias
    /// </summary>
    public string Alias {
      get { return fAlias; }
      set { fAlias = value; }
    }
    private string fAlias;

    /// <summary>
    /// Provides access to the underlying database field name
    /// </summary>
    public string DatabaseFieldName {
      get { return fDatabaseFieldName; }
      set { fDatabaseFieldName = value; }
    }
    private string fDatabaseFieldName;

    /// <summary>
    /// Provides access to SchemaField
    /// </summary>
    public SchemaField SchemaField {
      get { return fSchemaField; }
      set { fSchemaField = value; }
    }
    private SchemaField fSchemaField;

    /// <summary>
    /// Provides access to TableReference
    /// </summary>
    public TableReference TableReference {
      get { return fTableReference; }
      set { fTableReference = value; }
    }
    private TableReference fTableReference;

    /// <summary>
    /// Prefix and Alias are each written only when non-empty. Example: prefix t, column a, alias b
    /// gives "t.a AS b". Value must be set.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      if ((fPrefix != null) && (fPrefix.Length > 0))
        output.AppendFormat("{0}.", fPrefix);
      fColumn.Reconstruct(output);
      if ((fAlias != null) && (fAlias.Length > 0)) {
        output.Append(" AS ");
        output.Append(fAlias);
      }
    }
  }

  /// <summary>
  /// The abstract class that serves as a base for all kind of joins and subqueries in the FROM list
  /// </summary>
  public abstract class TableReference : ParsedElement {

    /// <summary>
    /// The abstract class that serves as a base for all kind of joins and subqueries in the FROM list
    /// </summary>
    protected TableReference()
      : base() {
    }

    /// <summary>
    /// The abstract class that serves as a base for all kind of joins and subqueries in the FROM list
    /// </summary>
    protected TableReference(SourcePosition position)
      : base(position) {
    }

    /// <summary>
    /// The abstract class that serves as a base for all kind of joins and subqueries in the FROM list
    /// </summary>
    protected TableReference(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Alias property
    /// </summary>
    public abstract string Alias {
      get;
      set;
    }
  }


  /// <summary>
  /// Represents JOIN operations in the FROM list
  /// </summary>
  public sealed class TableJoinReference : TableReference {
    public TableJoinReference()
      : base() {
    }
    public TableJoinReference(SourcePosition position)
      : base(position) {
    }
    public TableJoinReference(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Natural property
    /// </summary>
    public bool Natural {
      get { return fNatural; }
      set { fNatural = value; }
    }
    private bool fNatural;

    /// <summary>
    /// Provides access to Type property
    /// </summary>
    public JoinType Type {
      get { return fType; }
      set { fType = value; }
    }
    private JoinType fType;

    /// <summary>
    /// Provides access to Table property
    /// </summary>
    public TableReference Table {
      get { return fTable; }
      set { fTable = value; }
    }
    private TableReference fTable;

    /// <summary>
    /// Provides access to Condition property
    /// </summary>
    public Expression Condition {
      get { return fCondition; }
      set { fCondition = value; }
    }
    private Expression fCondition;

    /// <summary>
    /// Provides access to Alias property
    /// </summary>
    public override string Alias {
      // A join has no alias of its own. Reading or setting it goes to the joined table, so Table
      // must be set first.
      get { return fTable.Alias; }
      set { fTable.Alias = value; }
    }

    /// <summary>
    /// Produces text such as " NATURAL LEFT OUTER JOIN t ON cond". It starts with a space so it can
    /// be appended right after the preceding table. A JoinType not listed adds no keyword, giving a
    /// plain " JOIN ". The ON part is left out when Condition is null, as a NATURAL join needs.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      if (fNatural)
        output.Append(" NATURAL");
      switch (fType) {
        case JoinType.Inner:
          output.Append(" INNER");
          break;

        case JoinType.Left:
          output.Append(" LEFT");
          break;

        case JoinType.LeftOuter:
          output.Append(" LEFT OUTER");
          break;

        case JoinType.Right:
          output.Append(" RIGHT");
          break;

        case JoinType.RightOuter:
          output.Append(" RIGHT OUTER");
          break;

        case JoinType.Full:
          output.Append(" FULL");
          break;

        case JoinType.FullOuter:
          output.Append(" FULL OUTER");
          break;
      }
      output.Append(" JOIN ");
      fTable.Reconstruct(output);
      if (fCondition != null) {
        output.Append(" ON ");
        fCondition.Reconstruct(output);
      }
    }
  }

  /// <summary>
  /// Represents a subquery in the FROM list
  /// </summary>
  public sealed class TableSubqueryReference : TableReference {
    public TableSubqueryReference()
      : base() {
    }
    public TableSubqueryReference(SourcePosition position)
      : base(position) {
    }
    public TableSubqueryReference(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Query property
    /// </summary>
    public QueryExpression Query {
      get { return fQuery; }
      set { fQuery = value; }
    }
    private QueryExpression fQuery;

    /// <summary>
    /// Provides access to Alias property
    /// </summary>
    public override string Alias {
      get { return fAlias; }
      set { fAlias = value; }
    }
    private string fAlias;


    /// <summary>
    /// The alias follows the subquery after one space, for example "(... UNION ...) x". It is left
    /// out when null or empty.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      fQuery.Reconstruct(output);
      if ((Alias != null) && (Alias.Length > 0)) {
        output.Append(" ");
        output.Append(Alias);
      }
    }
  }

  /// <summary>
  /// Represents a SELECT statement
  /// </summary>
  public sealed class SelectQuery : Query {
    public SelectQuery()
      : base() {
    }
    public SelectQuery(SourcePosition position)
      : base(position) {
    }
    public SelectQuery(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Select statement
    /// </summary>
    public QueryExpression Select {
      get { return fSelect; }
      set { fSelect = value; }
    }
    private QueryExpression fSelect;

    /// <summary>
    /// Returns the type of the SELECT statement
    /// </summary>
    public override QueryType Type {
      get { return QueryType.Select; }
    }

    /// <summary>
    /// Writes only the inner query expression. Select must be set.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      fSelect.Reconstruct(output);
    }
  }

  public abstract class QueryExpression : Expression {
    protected QueryExpression()
      : base() {
    }

    protected QueryExpression(SourcePosition position)
      : base(position) {
    }

    protected QueryExpression(Tokenizer parser)
      : base(parser) {
    }
  }

  public sealed class UnionSelect : QueryExpression {
    public UnionSelect()
      : base() {
    }

    public UnionSelect(SourcePosition position)
      : base(position) {
    }

    public UnionSelect(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Left property
    /// </summary>
    public QueryExpression Left {
      get { return fLeft; }
      set { fLeft = value; }
    }
    private QueryExpression fLeft;

    /// <summary>
    /// Provides access to Right property
    /// </summary>
    public QueryExpression Right {
      get { return fRight; }
      set { fRight = value; }
    }
    private QueryExpression fRight;

    /// <summary>
    /// Provides access to All property
    /// </summary>
    public bool All {
      get { return fAll; }
      set { fAll = value; }
    }
    private bool fAll;

    /// <summary>
    /// Provides access to Corresponding property
    /// </summary>
    public CurrespondingSpec Corresponding {
      get { return fCorr; }
      set { fCorr = value; }
    }
    private CurrespondingSpec fCorr;

    /// <summary>
    /// The whole union is wrapped in parentheses so that nested unions keep their grouping when
    /// rebuilt, for example "((a UNION b) UNION ALL c)". Any CORRESPONDING clause is written
    /// directly after UNION or ALL.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      output.Append("(");
      fLeft.Reconstruct(output);
      output.Append(" UNION");
      if (fAll)
        output.Append(" ALL");
      if (fCorr != null) {
        output.Append(" ");
        fCorr.Reconstruct(output);
      }
      output.Append(" ");
      fRight.Reconstruct(output);
      output.Append(")");
    }
  }

  public sealed class ExceptSelect : QueryExpression {
    public ExceptSelect()
      : base() {
    }

    public ExceptSelect(SourcePosition position)
      : base(position) {
    }

    public ExceptSelect(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Left property
    /// </summary>
    public QueryExpression Left {
      get { return fLeft; }
      set { fLeft = value; }
    }
    private QueryExpression fLeft;

    /// <summary>
    /// Provides access to Right property
    /// </summary>
    public QueryExpression Right {
      get { return fRight; }
      set { fRight = value; }
    }
    private QueryExpression fRight;

    /// <summary>
    /// Provides access to All property
    /// </summary>
    public bool All {
      get { return fAll; }
      set { fAll = value; }
    }
    private bool fAll;

    /// <summary>
    /// Provides access to Corresponding property
    /// </summary>
    public CurrespondingSpec Corresponding {
      get { return fCorr; }
      set { fCorr = value; }
    }
    private CurrespondingSpec fCorr;

    /// <summary>
    /// Same layout as UnionSelect, with EXCEPT as the operator. Both operands must be set, or
    /// rebuilding fails on a null reference.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      output.Append("(");
      fLeft.Reconstruct(output);
      output.Append(" EXCEPT");
      if (fAll)
        output.Append(" ALL");
      if (fCorr != null) {
        output.Append(" ");
        fCorr.Reconstruct(output);
      }
      output.Append(" ");
      fRight.Reconstruct(output);
      output.Append(")");
    }
  }

  /// <summary>
  /// Represents a CORRESPONDING clause in UNION query
  /// </summary>
  public sealed class CurrespondingSpec : ParsedElement {
    public CurrespondingSpec()
      : base() {
    }
    public CurrespondingSpec(SourcePosition position)
      : base(position) {
    }
    public CurrespondingSpec(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Corresponding property
    /// </summary>
    public List<ColumnName> Corresponding {
      // Read-only reference to a list created with the object. Callers add columns to it directly,
      // and it is never null.
      get { return fCorresponding; }
    }
    private List<ColumnName> fCorresponding = new List<ColumnName>();

    /// <summary>
    /// Column names are joined with ", ". An empty list still produces "CORRESPONDING BY()".
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      output.Append("CORRESPONDING BY(");
      for (int i = 0; i <= this.Corresponding.Count - 1; i++) {
        if (i > 0)
          output.Append(", ");
        this.Corresponding[i].Reconstruct(output);
      }
      output.Append(")");
    }
  }

  public sealed class SimpleQueryTerm : QueryExpression {
    public SimpleQueryTerm()
      : base() {
    }

    public SimpleQueryTerm(SourcePosition position)
      : base(position) {
    }

    public SimpleQueryTerm(Tokenizer parser)
      : base(parser) {
    }

    /// <summary>
    /// Provides access to Table property
    /// </summary>
    public SimpleTable Table {
      get { return fTable; }
      set { fTable = value; }
    }
    private SimpleTable fTable;

    /// <summary>
    /// Writes only the table. Table must be set.
    /// </summary>
    public override void Reconstruct(OutputOptions output) {
      fTable.Reconstruct(output);
    }
  }
}
