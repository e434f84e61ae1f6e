/*
 * Event data raised around validation of SQL text: it bundles the connection, the statement, its
 * parameter names and values, and an Allowed flag seeded from the constructor. Every property has
 * a setter, so a handler can change the statement, parameters or connection as well as grant or
 * deny execution by flipping Allowed.
 */
using System;

namespace BranoMex.DataAbstract.Server {
  public class DataAbstractServiceSQLValidationEventArgs : DataAbstractServiceEventArgs {
    #region Constructors
    public DataAbstractServiceSQLValidationEventArgs(
      DataAbstractService service,
      IAbstractConnection connection,
      String sql,
      String[] paramNames,
      Object[] paramValues,
      Boolean isAllowed)
      : base(service) {
      this.fConnection = connection;
      this.fSQLText = sql;
      this.fParamNames = paramNames;
      this.fParamValues = paramValues;
      // isAllowed only sets the starting verdict; whatever Allowed holds when the handlers return
      // is what the args carry back.
      this.fAllowed = isAllowed;
    }
    #endregion

    #region Private members 
      private IAbstractConnection fConnection;
      private String fSQLText;
      private String[] fParamNames;
      private Object[] fParamValues;
      private Boolean fAllowed;
    #endregion

    #region Public properties
    public IAbstractConnection Connection { get { return this.fConnection; } set { this.fConnection = value; } }
    public String SQLText { get { return this.fSQLText; } set { this.fSQLText = value; } }
    public String[] ParamNames { get { return this.fParamNames; } set { this.fParamNames = value; } }
    public Object[] ParamValues { get { return this.fParamValues; } set { this.fParamValues = value; } }
    public Boolean Allowed { get { return this.fAllowed; } set { this.fAllowed = value; } }
    #endregion
  } // branomex.dataabstract.server.DataAbstractServiceSQLValidationEventArgs
} // branomex.dataabstract.server
