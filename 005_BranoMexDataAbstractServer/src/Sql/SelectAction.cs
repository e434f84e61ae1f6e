/*
 * Defines the result table for one SELECT: SetupResultTable walks the query's top-level select
 * items, adds one column per expression item, works out each column's SchemaField, relaxes
 * constraints where the query requires it and renames columns whose names collide.
 * GetSchemaFieldForExpression decides field types for computed items, GetUniqueFieldName names
 * generated fields and ResolveFieldNameCoincidence produces the suffixed names.
 */
using System;
using System.Collections.Generic;

using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server.Sql
{
    public sealed class SelectAction : DASqlAction
    {
        /// <summary>
        /// Recomputed from the current query on every read, so assigning Query changes it too.
        /// </summary>
        public override List<SelectItem> Items { get { return GetFirstLevelItems(this.fQuery);  } }
        private int fFieldCounter = 0;

        private QueryExpression fQuery;

        private SchemaField GetSchemaFieldForExpression(ExpressionSelectItem expression)
        {
            if (expression.SchemaField != null)
                return expression.SchemaField.Clone() as SchemaField;

            if (((expression.Value as IdentifierExpression) != null) && ((expression.Value as IdentifierExpression).Identifier == "@SourceTable"))
                return new SchemaField("@SourceTable", DataType.Integer);

            #region Operation was not processed by DA

            if ((expression.Value as ValueExpression) != null)
            {
                if ((expression.Value as ValueExpression).Type != ValueType.Null)
                    throw new DAException("DA SQL operation cannot be processed");

                if (String.IsNullOrEmpty(expression.Alias))
                    expression.Alias = this.GetUniqueFieldName("NullField");

                return new SchemaField(expression.Alias, DataType.Integer);
            }

            #endregion

            #region Field is subquery

            if ((expression.Value as Select) != null)
                return new SchemaField(this.GetUniqueFieldName("Subquery"), DataType.Float);

            #endregion

            #region Field is aggregate

            // Anything that reaches this point must be an aggregate. The only COUNT variants
            // with a fixed type are COUNT, COUNT(*) and COUNT(DISTINCT), and those yield Integer.
            SetFunctionExpression aggregate = expression.Value as SetFunctionExpression;
            if (aggregate == null)
                throw new DAException("DA SQL operation cannot be processed");
            bool isHandledAggregate = aggregate.Kind == SetFunctionKind.Count
                || aggregate.Kind == SetFunctionKind.CountAll || aggregate.Kind == SetFunctionKind.CountDistinct;

            Expression aggregatedExpression = aggregate.Value;

            //Column was explicitly specified
            if ((aggregatedExpression as IdentifierExpression) != null)
            {
                // The clone, not the identifier's own field, has its type forced to Integer for
                // the COUNT variants; other aggregates keep the column's type.
                var column = (aggregatedExpression as IdentifierExpression).SchemaField.Clone() as SchemaField;
                if (isHandledAggregate)
                    column.DataType = DataType.Integer;

                return column;
            }

            //Column wasn't specified
            var aggregatedSchemaField = new SchemaField();
            aggregatedSchemaField.Name = this.GetUniqueFieldName("Aggregate");
            aggregatedSchemaField.DataType = isHandledAggregate ? DataType.Integer : DataType.Float;

            #endregion

            return aggregatedSchemaField;
        }

        /// <summary>
        /// Returns baseName unchanged while the counter is zero; otherwise appends the counter and
        /// advances it, so with a counter of 3 Aggregate becomes Aggregate3.
        /// </summary>
        private string GetUniqueFieldName(string baseName)
        {
            if (this.fFieldCounter == 0)
                return baseName;

            baseName += this.fFieldCounter.ToString();
            this.fFieldCounter++;
            return baseName;
        }

        /// <summary>
        /// Clears Required and turns generated keys into plain numbers: AutoInc becomes Integer and
        /// LargeAutoInc becomes LargeInt; other types are left as they are.
        /// </summary>
        private void RelaxFieldConstraints(SchemaField field)
        {
            field.Required = false;

            if (field.DataType == DataType.AutoInc)
                field.DataType = DataType.Integer;
            else if (field.DataType == DataType.LargeAutoInc)
                field.DataType = DataType.LargeInt;
        }

        /// <summary>
        /// Bumps a numeric suffix after the last underscore: Name gives Name_0 and Name_0 gives
        /// Name_1; a non-numeric suffix is kept and gets _1 appended, so First_Name gives
        /// First_Name_1, and an underscore at position 0 does not count, so _x gives _x_0.
        /// </summary>
        private static string ResolveFieldNameCoincidence(string fieldName)
        {
            string sourceIndexStr = String.Empty;
            int lastSourceIndex = 0;
            string fieldNameBase = fieldName;

            int p = fieldNameBase.LastIndexOf("_", StringComparison.Ordinal);
            if (p > 0)
            {
                sourceIndexStr = fieldNameBase.Substring(p + 1);
                if (Int32.TryParse(sourceIndexStr, out lastSourceIndex))
                    fieldNameBase = fieldNameBase.Substring(0, p);

                lastSourceIndex++;
            }

            return fieldNameBase + "_" + lastSourceIndex;
        }

        public SelectAction(QueryExpression source)
        {
            this.fQuery = source;
            fFieldCounter = 0;
        }

        /// <summary>
        /// Rebuilds the column set from scratch; items that are not ExpressionSelectItem, and a
        /// query without top-level items, add no columns.
        /// </summary>
        public override void SetupResultTable()
        {
            this.ResultTable.Columns.Clear();

            bool needRelaxConstraints = CheckNeedRelaxConstraint(fQuery);

            var items = GetFirstLevelItems(fQuery);
            if (items == null)
                return;

            foreach (var item in items)
            {
                var expression = item as ExpressionSelectItem;
                if (expression == null)
                    continue;

                var column = this.ResultTable.Columns.Add();
                string fieldName;
                SchemaField field = null;
                if (expression.Value is SetFunctionExpression)
                {
                    SetFunctionExpression aggregate = expression.Value as SetFunctionExpression;

                    string aggregateAlias = aggregate.Kind.ToString();
                    //Asterisk
                    if (aggregate.AsteriskValue)
                    {
                        // Asterisk aggregates are Integer and, without an alias, are named from
                        // the aggregate kind followed by _ALL.
                        fieldName = String.IsNullOrEmpty(expression.Alias) ? String.Format("{0}_ALL", aggregateAlias) : expression.Alias;
                        field = new SchemaField(fieldName, DataType.Integer);
                    }
                    else
                    {
                        field = this.GetSchemaFieldForExpression(expression);
                        this.RelaxFieldConstraints(field);
                        // Other aggregates always get relaxed constraints and, without an alias,
                        // the name kind_field built from the aggregate kind and the field name.
                        fieldName = String.IsNullOrEmpty(expression.Alias) ? String.Format("{0}_{1}", aggregateAlias, field.Name) : expression.Alias;
                    }
                }
                else
                {
                    field = this.GetSchemaFieldForExpression(expression);
                    fieldName = String.IsNullOrEmpty(expression.Alias) ? field.Name : expression.Alias;

                    // Plain items are relaxed on a clone that is also stored back on the select
                    // item, so later readers of its SchemaField see the relaxed version.
                    if (needRelaxConstraints)
                    {
                        field = field.Clone() as SchemaField;
                        expression.SchemaField = field;
                        this.RelaxFieldConstraints(field);
                    }
                }

                //Check for duplicated aliases being set explicitly
                while (this.ResultTable.Columns.Contains(fieldName))
                    fieldName = ResolveFieldNameCoincidence(fieldName);

                // The field is renamed only while it is copied onto the column, so the SchemaField
                // keeps its own name afterwards.
                string oldFieldName = field.Name;
                field.Name = fieldName;
                field.AssignToColumn(column);
                field.Name = oldFieldName;
            }
        }

        public QueryExpression Query
        {
            set { this.fQuery = value; }
            get { return this.fQuery; }
        }
    }
}
