/*
 * Keeps schemas in a dictionary keyed by name and exposes them through a read-only indexer and a
 * count. At run time InitializeInstance registers the manager with Engine and then calls
 * ScanForSchemaResources, which returns 0 without touching the dictionary.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BranoMex.Common;

namespace BranoMex.DataAbstract.Server {
	[ToolboxItem(false)]
	public class SchemaManager : BaseComponent {
		private Dictionary<string, BranoMex.DataAbstract.Schema.Schema> fSchemas = new Dictionary<string, BranoMex.DataAbstract.Schema.Schema>();

		/// <summary>
		/// IndexerName gives the indexer the name Schemas for languages that use named indexed
		/// properties; an unknown name throws KeyNotFoundException from the dictionary.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Schemas")]
		public BranoMex.DataAbstract.Schema.Schema this[string Name] {
			get {
				return this.GetSchemas(Name);
			}
		}

		public int SchemaCount {
			get {
				return this.GetSchemaCount();
			}
		}

		private BranoMex.DataAbstract.Schema.Schema GetSchemas(string aName) {
			return this.fSchemas[aName];
		}

		public SchemaManager() : base() { }

		public SchemaManager(System.ComponentModel.IContainer aContainer) : base(aContainer) {
		}

		public int ScanForSchemaResources() {
			return 0;
		}

		private int GetSchemaCount() {
			return this.fSchemas.Count;
		}

		/// <summary>
		/// Registration and the resource scan happen only at run time; in design mode the registry
		/// stays as built.
		/// </summary>
		protected override void InitializeInstance() {
			if (!this.DesignMode) {
				Engine.RegisterSchemaManager(this);
				this.ScanForSchemaResources();
			}
		}
	}
}
