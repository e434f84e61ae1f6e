/*
 * Holds, under a name, four database commands for refreshing, inserting, updating and deleting,
 * each beside its own parameter mapping collection, as plain settable state with no logic.
 */
using System;
using System.Data;

namespace BranoMex.DataAbstract.Server
{
	class DeltaProcessorItem
	{
		public IDbCommand RefreshCommand { get; set; }

		public IDbCommand InsertCommand { get; set; }

		public IDbCommand UpdateCommand { get; set; }

		public IDbCommand DeleteCommand { get; set; }

		public ParamMappingCollection InsertCommandMapping { get; set; }

		public ParamMappingCollection UpdateCommandMapping { get; set; }

		public ParamMappingCollection DeleteCommandMapping { get; set; }

		public ParamMappingCollection RefreshCommandMapping { get; set; }

		public String Name { get; set; }
	}
}
