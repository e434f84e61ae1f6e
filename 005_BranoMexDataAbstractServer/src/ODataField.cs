/*
 * Represents a bare identifier in a parsed OData filter and writes it into a SQL WHERE clause. The
 * literals true and false become 1 and 0, and any other name must be a field of the given table
 * and is emitted inside double quotes.
 */
namespace BranoMex.DataAbstract.Server
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using BranoMex.DataAbstract.Schema;

	class ODataField : ODataFilter
	{
		readonly string fField;

		public ODataField(string aField)
		{
			fField = aField;
		}

		public string Field => fField;

		public override ODataFilterKind Kind => ODataFilterKind.Field;

		public override string ToString() => fField;

		public override void GenerateSQLWhere(SchemaDataTable schema, StringBuilder sb)
		{
			if (fField == "true")
			{
				sb.Append('1');
				return;
			}
			else if (fField == "false")
			{
				sb.Append('0');
				return;
			}
			
			// An unknown name throws before anything is appended, so sb is left unchanged for it.
			if (!schema.Fields.Contains(fField))
			{
				throw new ODataException("Field used from filter does not exist: "+fField);
			}
			sb.Append('"');
			sb.Append(fField);
			sb.Append('"');
		}
	}

	abstract class ODataFilter
	{
		public abstract ODataFilterKind Kind { get; }
		public abstract void GenerateSQLWhere(SchemaDataTable schema, StringBuilder sb);

		/// <summary>
		/// By default a filter node adds no SQL parameters and reports false.
		/// </summary>
		public virtual bool TryGetSqlParameters(SchemaDataTable schema, Dictionary<string, string> parameters) => false;
	}
}
