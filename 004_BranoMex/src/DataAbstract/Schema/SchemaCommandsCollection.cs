namespace BranoMex.DataAbstract.Schema {
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using BranoMex.DataAbstract;
	using BranoMex.Common.Xml;

	#region SchemaCommandsCollection

	/// <summary>
	/// A named collection of SchemaCommand items, and its attributes control XML serialization:
	/// items are grouped directly under the root, and each item is written with the custom element
	/// name Item.
	/// </summary>
	[Xml("Type", "TDASQLCommandCollection")]
	[XmlListOptions(typeof(SchemaCommand), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
	[Xml("ItemClass", "TDASQLCommand")]
	public class SchemaCommandsCollection : NamedSchemaCollection<SchemaCommand> {
		public SchemaCommandsCollection() : base() { }

		/// <summary>
		/// Passes the case-sensitivity choice to NamedSchemaCollection, whereas the parameterless
		/// constructor uses the base default.
		/// </summary>
		public SchemaCommandsCollection(bool caseInsensitive)
			: base(caseInsensitive) {
		}
	}

	#endregion SchemaCommandsCollection
}
