/*
 * Declares the named collection of SchemaDataTable items, whose attributes set its XML type and
 * item class and write items grouped under the root as "Item" elements.
 */
using BranoMex.DataAbstract.Collections;
using BranoMex.DataAbstract.Xml;
using BranoMex.Common.Collections;
using BranoMex.Common.Xml;

namespace BranoMex.DataAbstract.Schema
{
    [Xml("Type", "TDADatasetCollection")]
    [Xml("ItemClass","TDADataset")]
    [XmlListOptions(typeof(SchemaDataTable), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
	public class SchemaDataTableCollection : NamedSchemaCollection<SchemaDataTable>
	{
		public SchemaDataTableCollection()
		{
		}
		public SchemaDataTableCollection(bool caseInsensitive): base(caseInsensitive)
		{
		}
	}
}
