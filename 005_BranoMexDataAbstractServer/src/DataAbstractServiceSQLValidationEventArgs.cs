using System;

namespace BranoMex.DataAbstract.Server {
  /// <summary>
  /// Event data for validating raw SQL text together with its parameter names and values. Handlers
  /// can rewrite any field, including Allowed.
  /// </summary>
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
      this.ef = connection;
      this.eg = sql;
      this.eh = paramNames;
      this.ei = paramValues;
      this.ej = isAllowed;
    }
    #endregion

    #region Private members 
      private IAbstractConnection ef;
      private String eg;
      private String[] eh;
      private Object[] ei;
      private Boolean ej;
    #endregion

    #region Public properties
    public IAbstractConnection Connection { get { return this.ef; } set { this.ef = value; } }
    public String SQLText { get { return this.eg; } set { this.eg = value; } }
    public String[] ParamNames { get { return this.eh; } set { this.eh = value; } }
    public Object[] ParamValues { get { return this.ei; } set { this.ei = value; } }
    public Boolean Allowed { get { return this.ej; } set { this.ej = value; } }
    #endregion
  } // branomex.dataabstract.server.DataAbstractServiceSQLValidationEventArgs
} // branomex.dataabstract.server
