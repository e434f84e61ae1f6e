/*
 * Adjusts a connection string by removing its pooling parameter, whatever pooling setting the
 * caller asks for.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
	class MSSQLCEConnectionStringProcessor : ConnectionStringProcessor
	{
		public MSSQLCEConnectionStringProcessor(string connectionString)
			: base(connectionString, false)
		{ }

		/// <summary>
		/// isAdoPoolingEnabled is never read, so both true and false give the same result.
		/// </summary>
		public override string SetupAdoPooling(Boolean isAdoPoolingEnabled)
		{
			RemovePoolingParameter();
			return fConnectionString;
		}
	}
}
