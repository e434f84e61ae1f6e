/*
 * Event data for an access check on a named schema object within a service schema, together with
 * its parameter names and values. Handlers may swap the connection and the object's schema element
 * and may set Allowed. The name, the service schema and the parameter arrays are read-only.
 */
using System;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
	public class ValidateSchemaObjectAccessEventArgs : EventArgs
	{
		private IAbstractConnection fConnection;
		private readonly ServiceSchema fServiceSchema;
		private readonly string fObjectName;
		private BranoMex.DataAbstract.Schema.SchemaElement fObjectSchema;
		/// <summary>
		/// Being readonly fixes only the array references; the array elements can still be changed.
		/// </summary>
		private readonly string[] fParameterNames;
		private readonly object[] fParameterValues;
		private bool fAllowed;

		public ValidateSchemaObjectAccessEventArgs(IAbstractConnection connection, string objectName, SchemaElement objectSchema, string[] parameterNames, object[] parameterValues, ServiceSchema serviceSchema, bool isAllowed)
		{
			this.fConnection = connection;
			this.fServiceSchema = serviceSchema;
			this.fObjectName = objectName;
			this.fObjectSchema = objectSchema;
			this.fParameterNames = parameterNames;
			this.fParameterValues = parameterValues;
			// Unlike the direct SQL arguments, the starting Allowed value comes from the caller
			// instead of defaulting to true.
			this.fAllowed = isAllowed;
		}

		public IAbstractConnection Connection
		{
			get { return fConnection; }
			set { fConnection = value; }
		}

		public ServiceSchema ServiceSchema
		{
			get { return fServiceSchema; }
		}

		public string ObjectName
		{
			get { return fObjectName; }
		}

		public SchemaElement ObjectSchema
		{
			get { return fObjectSchema; }
			set { fObjectSchema = value; }
		}

		public string[] ParameterNames
		{
			get { return fParameterNames; }
		}

		public object[] ParameterValues
		{
			get { return fParameterValues; }
		}

		public bool Allowed
		{
			get { return fAllowed; }
			set { fAllowed = value; }
		}
	}
}
