/*
 * Builds an EDMX metadata document, declaring data service version 2.0, from a data-abstract
 * schema. GenerateMetadata first creates the Edmx, DataServices and Schema skeleton. It then adds
 * one EntityType per qualifying table through CreateTable, followed by an EntityContainer with one
 * EntitySet per qualifying table. Plain, union and join tables are handled in that order. A table
 * qualifies only when it is public and has at least one primary key field, so every EntitySet
 * refers to an EntityType emitted in the same document.
 */
namespace BranoMex.DataAbstract.Server
{
	using System.Xml;
	using BranoMex.SDK.Helpers;
	using BranoMex.DataAbstract.Schema;

	static class ODataMetadata
	{
		const string EDMX = "http://schemas.microsoft.com/ado/2007/06/edmx";
		const string EDM = "http://schemas.microsoft.com/ado/2007/05/edm";
		const string Annotation = "http://schemas.microsoft.com/ado/2009/02/edm/annotation";
		
		/// <summary>
		/// Returns an EntityType named by the cleaned table name. A Key element listing one
		/// PropertyRef per key field is added only when the table has key fields. After that, every
		/// field becomes a Property, in field order.
		/// </summary>
		static XmlElement CreateTable(XmlDocument doc, SchemaDataTable el)
		{
			XmlElement res = doc.CreateElement("EntityType", EDM);
			res.SetAttribute("Name", el.Name.ClearIdentifier());
			XmlElement part;
			if (el.Fields.PrimaryKeyFieldCount > 0)
			{
				part = doc.CreateElement("Key", EDM);
				res.AppendChild(part);
				foreach (var f in el.Fields)
				{
					if (!f.InPrimaryKey) continue;
					XmlElement part2 = doc.CreateElement("PropertyRef", EDM);
					part2.SetAttribute("Name", f.Name);
					part.AppendChild(part2);
				}
			}
			foreach (var f in el.Fields)
			{
				part = doc.CreateElement("Property", EDM);
				part.SetAttribute("Name", f.Name);
				// Key fields are written as non-nullable even when they are not marked Required,
				// because an entity key property can't be null.
				if (f.Required || f.InPrimaryKey)
				{
					part.SetAttribute("Nullable", "false");
				}
				else
				{
					part.SetAttribute("Nullable", "true");
				}
				// Maps the schema type to an EDM primitive type. For example, AutoInc becomes
				// Edm.Int32 plus a StoreGeneratedPattern attribute of Identity in the annotation
				// namespace, and LargeUInt is written as Edm.Int64.
				switch (f.DataType)
				{
					case DataType.AutoInc:
						part.SetAttribute("StoreGeneratedPattern", Annotation, "Identity");
						part.SetAttribute("Type", "Edm.Int32");
						break;
					case DataType.LargeAutoInc:
						part.SetAttribute("StoreGeneratedPattern", Annotation, "Identity");
						part.SetAttribute("Type", "Edm.Int64");
						break;
					case DataType.Blob:
						part.SetAttribute("Type", "Edm.Binary");
						break;
					case DataType.Boolean:
						part.SetAttribute("Type", "Edm.Boolean");
						break;
					case DataType.Byte:
						part.SetAttribute("Type", "Edm.Byte");
						break;
					case DataType.Cardinal:
						part.SetAttribute("Type", "Edm.Int32");
						break;
					case DataType.Currency:
						part.SetAttribute("Type", "Edm.Decimal");
						break;
					case DataType.DateTime:
						part.SetAttribute("Type", "Edm.DateTime");
						break;
					case DataType.Decimal:
						part.SetAttribute("Type", "Edm.Decimal");
						break;
					case DataType.Float:
						part.SetAttribute("Type", "Edm.Double");
						break;
					case DataType.Guid:
						part.SetAttribute("Type", "Edm.Guid");
						break;
					case DataType.Memo:
						part.SetAttribute("Type", "Edm.String");
						break;
					case DataType.SingleFloat:
						part.SetAttribute("Type", "Edm.Single");
						break;
					case DataType.String:
						part.SetAttribute("Type", "Edm.String");
						break;
					case DataType.WideMemo:
						part.SetAttribute("Type", "Edm.String");
						break;
					case DataType.WideString:
						part.SetAttribute("Type", "Edm.String");
						break;
					case DataType.Word:
						part.SetAttribute("Type", "Edm.Int16");
						break;
					case DataType.Xml:
						part.SetAttribute("Type", "Edm.String");
						break;
					case DataType.Integer:
						part.SetAttribute("Type", "Edm.Int32");
						break;
					case DataType.LargeInt:
						part.SetAttribute("Type", "Edm.Int64");
						break;
					case DataType.LargeUInt:
						part.SetAttribute("Type", "Edm.Int64");
						break;
					case DataType.ShortInt:
						part.SetAttribute("Type", "Edm.SByte");
						break;
					case DataType.SmallInt:
						part.SetAttribute("Type", "Edm.Int16");
						break;
					// Any data type not listed above is written as Edm.String.
					default:
						part.SetAttribute("Type", "Edm.String");
						break;
				}
				res.AppendChild(part);
			}
			
			return res;
		}
		
		/// <summary>
		/// aName becomes the Schema namespace and the prefix of each EntitySet's EntityType
		/// reference, as in aName plus a dot plus the cleaned table name. ServiceName names the
		/// EntityContainer.
		/// </summary>
		public static XmlDocument GenerateMetadata(string aRoot, string aName, string ServiceName, Schema schema)
		{
			var res = new XmlDocument();
			res.AppendChild(res.CreateXmlDeclaration("1.0", "utf-8", null));
			var a = res.CreateElement("edmx", "Edmx", EDMX);
			a.SetAttribute("Version", "1.0");
			res.AppendChild(a);
			var b = res.CreateElement("edmx", "DataServices", EDMX);
			// The m prefix is declared here, on DataServices, for the DataServiceVersion attribute
			// set on this element.
			b.SetAttribute("xmlns:m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
			b.SetAttribute("m:DataServiceVersion", "2.0");
			a.AppendChild(b);
			var c = res.CreateElement("Schema", EDM);
			b.AppendChild(c);
			c.SetAttribute("Namespace", aName);
			c.SetAttribute("xmlns:d", "http://schemas.microsoft.com/ado/2007/08/dataservices");
			
			// Each table collection may be null, and a null collection is skipped.
			if (schema.DataTables != null)
			foreach (var el in schema.DataTables)
			{
				if (el.IsPublic && el.Fields.PrimaryKeyFieldCount > 0)
				{
					c.AppendChild(CreateTable(res, el));
				}
			}
			if (schema.UnionDataTables != null)
			foreach (var el in schema.UnionDataTables)
			{
				if (el.IsPublic && el.Fields.PrimaryKeyFieldCount > 0)
				{
					c.AppendChild(CreateTable(res, el));
				}
			}
			if (schema.JoinDataTables != null)
			foreach (var el in schema.JoinDataTables)
			{
				if (el.IsPublic && el.Fields.PrimaryKeyFieldCount > 0)
				{
					c.AppendChild(CreateTable(res, el));
				}
			}
			
			// The container is appended after all EntityType elements, inside the same Schema
			// element.
			var container = res.CreateElement("EntityContainer", EDM);
			c.AppendChild(container);
			container.SetAttribute("Name", ServiceName);
			container.SetAttribute("IsDefaultEntityContainer", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", "true");
			
			if (schema.DataTables != null)
			foreach (var el in schema.DataTables)
			{
				// Uses the same public-and-has-key test as the EntityType loop, so each set's
				// EntityType reference names a type emitted above.
				if (!el.IsPublic || el.Fields.PrimaryKeyFieldCount <= 0) continue;
				
				XmlElement eset = res.CreateElement("EntitySet", EDM);
				eset.SetAttribute("Name", el.Name.ClearIdentifier());
				eset.SetAttribute("EntityType", aName + "." + el.Name.ClearIdentifier());

				container.AppendChild(eset);
			}
			if (schema.UnionDataTables != null)
			foreach (var el in schema.UnionDataTables)
			{
				if (!el.IsPublic || el.Fields.PrimaryKeyFieldCount <= 0) continue;
				
				XmlElement eset = res.CreateElement("EntitySet", EDM);
				eset.SetAttribute("Name", el.Name.ClearIdentifier());
				eset.SetAttribute("EntityType", aName + "." + el.Name.ClearIdentifier());

				container.AppendChild(eset);
			}
			if (schema.JoinDataTables != null)
			foreach (var el in schema.JoinDataTables)
			{
				if (!el.IsPublic || el.Fields.PrimaryKeyFieldCount <= 0) continue;
				
				XmlElement eset = res.CreateElement("EntitySet", EDM);
				eset.SetAttribute("Name", el.Name.ClearIdentifier());
				eset.SetAttribute("EntityType", aName + "." + el.Name.ClearIdentifier());

				container.AppendChild(eset);
			}
			return res;
		}
	}

}
