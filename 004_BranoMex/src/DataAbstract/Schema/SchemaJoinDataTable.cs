/*
 * Describes a table built by joining others, as a schema element. It holds a master table name and
 * an ordered list of source tables, each with a join type and a list of field-equality conditions.
 * Clone creates an empty instance and calls CloneFrom, which copies the base data and then appends
 * a clone of each source table, and each of those clones its conditions in the same way.
 * GetJoinCondition turns one source table's type and conditions into a SQL join fragment.
 */
using System;
using BranoMex.Common.Collections;
using BranoMex.Common.Xml;
using System.Collections.Generic;

using System.Text;
using System.Xml;
using BranoMex.DataAbstract.Collections;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Xml;

using BranoMex.DataAbstract.BaseClasses;
namespace BranoMex.DataAbstract.Schema
{ 
  public class SchemaJoinDataTable : SchemaDataTable
  {
    /// <summary>
    /// SchemaJoinDataTable constructor.
    /// </summary>
    public SchemaJoinDataTable()
    {
    }

    /// <summary>
    /// SchemaJoinDataTable constructor.
    /// </summary>
    /// <param name="name">See <see cref="SchemaElement.Name"/></param>
    /// <param name="notification">See <see cref="SchemaElement.Collection"/></param>
    public SchemaJoinDataTable(string name, INameChangeNotification notification = null)
      : base(name, notification)
    {
    }
    
    /// <summary>
    /// Casts aSource to SchemaJoinDataTable, so any other type throws InvalidCastException; base
    /// data is copied first, then this type's own members.
    /// </summary>
    protected override void CloneFrom( Object aSource )
    {
      base.CloneFrom(aSource);

      SchemaJoinDataTable source = (SchemaJoinDataTable)aSource;
      this.MasterTable = source.MasterTable;

      // Sources are appended, not replaced, so the copy matches the source only when this list
      // starts empty, as it does for an instance made by Clone.
      SchemaJoinSourceTableCollection xSources = source.JoinSourceTables;
      if (xSources != null)
        foreach (SchemaJoinSourceTable iSource in xSources)
          this.JoinSourceTables.Add((SchemaJoinSourceTable)iSource.Clone());
    }

    public override object Clone()
    {
      SchemaJoinDataTable result = new SchemaJoinDataTable();
      result.CloneFrom(this);
      return result;
    }

    /// <summary>
    /// Stored and copied as a plain string; nothing here checks it against the source tables.
    /// </summary>
    private string fMasterTable;
    public string MasterTable { get { return fMasterTable; } set { fMasterTable = value; } }
    
    /// <summary>
    /// Created with the object and exposed without a setter, so callers change its contents but
    /// never the list instance.
    /// </summary>
    private SchemaJoinSourceTableCollection fJoinSourceTables = new SchemaJoinSourceTableCollection();
    public SchemaJoinSourceTableCollection JoinSourceTables
    {
      get
      {
        return fJoinSourceTables;
      }
    }
  }

  /// <summary>
  /// Holds join tables by name; the caseInsensitive flag is only passed to the base collection.
  /// </summary>
  [Xml("ItemClass", "TDAJoinDataTable")]
  [Xml("Type", "TDAJoinDataTableCollection")]
  [XmlListOptions(typeof(SchemaJoinDataTable),
    XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item",
    true)]
  public class SchemaJoinDataTableCollection : NamedSchemaCollection<SchemaJoinDataTable>
  {
    public SchemaJoinDataTableCollection()
    {
    }

    public SchemaJoinDataTableCollection(bool caseInsensitive)
      : base(caseInsensitive)
    {
    }
  }

  public class SchemaJoinSourceTable : SchemaElement
  {
    /// <summary>
    /// SchemaJoinSourceTable constructor.
    /// </summary>
    public SchemaJoinSourceTable()
    {
    }

    /// <summary>
    /// SchemaJoinSourceTable constructor.
    /// </summary>
    /// <param name="name">See <see cref="SchemaElement.Name"/></param>
    /// <param name="notification">See <see cref="SchemaElement.Collection"/></param>
    public SchemaJoinSourceTable(string name, INameChangeNotification notification = null)
      : base(name, notification)
    {
    }

    /// <summary>
    /// Like the join table's CloneFrom: base data first, then JoinType, then a clone of each
    /// condition appended to this instance's list.
    /// </summary>
    protected override void CloneFrom(object aSource)
    {
      base.CloneFrom(aSource);

      SchemaJoinSourceTable source = (SchemaJoinSourceTable)aSource;
      this.JoinType = source.JoinType;

      JoinConditionCollection conditions = source.JoinConditions;
      if (conditions != null)
        foreach (JoinCondition condition in conditions)
          this.JoinConditions.Add((JoinCondition)condition.Clone());
    }

    public override object Clone()
    {
      SchemaJoinSourceTable result = new SchemaJoinSourceTable();
      result.CloneFrom(this);
      return result;
    }

    /// <summary>
    /// Builds the fragment from the join keyword, then " ON (", the conditions joined by " AND ",
    /// and ")". For example, Inner with one condition from Orders.CustId to Customers.Id gives "
    /// INNER JOIN ON (Orders.CustId = Customers.Id)". No table name is written between the keyword
    /// and ON.
    /// </summary>
    public string GetJoinCondition()
    {
      StringBuilder xResult = new StringBuilder();

      // A JoinType outside these four cases appends no keyword, and the fragment starts at " ON
      // (".
      switch (fJoinType)
      {
        case JoinTypes.Cross:
          xResult.Append(" CROSS JOIN");
          break;
        case JoinTypes.Inner:
          xResult.Append(" INNER JOIN");
          break;
        case JoinTypes.LeftOuter:
          xResult.Append(" LEFT OUTER JOIN");
          break;
        case JoinTypes.RightOuter:
          xResult.Append(" RIGHT OUTER JOIN");
          break;
      }

        // Appended for every join type, Cross included.
        xResult.Append(" ON (");

        // Marks the first condition so " AND " goes only between conditions; with no conditions
        // the result ends in " ON ()".
        bool xFirst = true;

        if (fJoinConditions != null)
          foreach (JoinCondition xCondition in fJoinConditions)
          {
            if (!xFirst)
              xResult.Append(" AND ");
            xResult.Append(xCondition.FromTableName);
            xResult.Append(".");
            xResult.Append(xCondition.FromFieldName);
            xResult.Append(" = ");
            xResult.Append(xCondition.ToTableName);
            xResult.Append(".");
            xResult.Append(xCondition.ToFieldName);

            xFirst = false;
          }

        xResult.Append(')');
      return xResult.ToString();
    }


    private JoinTypes fJoinType;
    /// <summary>
    /// Type of join
    /// </summary>
    [XmlValueMap("Inner=jtInner, LeftOuter=jtLeftOuter, RightOuter=jtRightOuter, Cross=jtCross")]
    public JoinTypes JoinType
    {
      get { return fJoinType; }
      set { fJoinType = value; }
    }

    /// <summary>
    /// Each condition has a from table and field and a to table and field, which become one "from =
    /// to" term in GetJoinCondition.
    /// </summary>
    private JoinConditionCollection fJoinConditions = new JoinConditionCollection();
    /// <summary>
    /// See JoinCondition
    /// </summary>
    public JoinConditionCollection JoinConditions
    {
      get
      {
        return fJoinConditions;
      }
    }
  }

  /// <summary>
  /// A plain list that keeps source tables in insertion order, which is the order CloneFrom copies
  /// them in.
  /// </summary>
  [Xml("Type", "TDAJoinSourceTableCollection")]
  [Xml("ItemClass", "TDAJoinSourceTable")]
  [XmlListOptions(typeof(SchemaJoinSourceTable),
    XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item",
    true)]
  [XmlSkip("Capacity")]
  public class SchemaJoinSourceTableCollection : List<SchemaJoinSourceTable>
  {
    public SchemaJoinSourceTableCollection()
    {
    }

    /// <summary>
    /// Special constructor for Xml deserialization
    /// </summary>
    public SchemaJoinSourceTableCollection(IEnumerable<SchemaJoinSourceTable> collection)
      : base(collection)
    {
    }

    /// <summary>
    /// Special constructor for Xml deserialization
    /// </summary>
    public SchemaJoinSourceTableCollection(int capacity)
      : base(capacity)
    {
    }
  }
}
