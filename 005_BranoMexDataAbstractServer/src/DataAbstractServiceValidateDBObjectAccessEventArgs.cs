/*
 * Event data for deciding whether a named database object may be accessed: it holds the
 * connection, the object name, the parameter names and values, the service schema and an Allowed
 * flag. All of them are writable, so a handler can substitute the object name, connection or
 * schema and set the verdict in Allowed.
 */
using System;

namespace BranoMex.DataAbstract.Server {
  public class DataAbstractServiceValidateDBObjectAccessEventArgs : DataAbstractServiceEventArgs {
    #region Constructors
    public DataAbstractServiceValidateDBObjectAccessEventArgs(
      DataAbstractService service,
      IAbstractConnection connection,
      String objectName,
      String[] paramNames,
      Object[] paramValues,
      BranoMex.DataAbstract.Schema.ServiceSchema schema,
      Boolean isAllowed)
      : base(service) {
      this.fConnection = connection;
      this.fDBObjectName = objectName;
      this.fParamNames = paramNames;
      this.fParamValues = paramValues;
      this.fSchema = schema;
      // The incoming isAllowed is only the default verdict that handlers may overwrite.
      this.fAllowed = isAllowed;
    }
    #endregion

    #region Private members 
      private IAbstractConnection fConnection;
      private String fDBObjectName;
      private String[] fParamNames;
      private Object[] fParamValues;
      /// <summary>
      /// Holds the ServiceSchema instance passed in, so a handler reading Schema looks the object
      /// up in the same schema instance the caller supplied.
      /// </summary>
      private BranoMex.DataAbstract.Schema.ServiceSchema fSchema;
      private Boolean fAllowed;
    #endregion

    #region Public properties
    public IAbstractConnection Connection { get { return this.fConnection; } set { this.fConnection = value; } }
    public String DBObjectName { get { return this.fDBObjectName; } set { this.fDBObjectName = value; } }
    public String[] ParamNames { get { return this.fParamNames; } set { this.fParamNames = value; } }
    public Object[] ParamValues { get { return this.fParamValues; } set { this.fParamValues = value; } }
    public BranoMex.DataAbstract.Schema.ServiceSchema Schema { get { return this.fSchema; } set { this.fSchema = value; } }
    public Boolean Allowed { get { return this.fAllowed; } set { this.fAllowed = value; } }
    #endregion
  } // branomex.dataabstract.server.DataAbstractServiceValidateDBObjectAccessEventArgs
} // branomex.dataabstract.server
