using System;

namespace BranoMex.DataAbstract.Server {
  /// <summary>
  /// Event data asking whether a database object may be accessed. Handlers can change the Allowed
  /// flag, and every other field is writable as well.
  /// </summary>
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
      this.dz = connection;
      this.ea = objectName;
      this.eb = paramNames;
      this.ec = paramValues;
      this.ed = schema;
      this.ee = isAllowed;
    }
    #endregion

    #region Private members 
      private IAbstractConnection dz;
      private String ea;
      private String[] eb;
      private Object[] ec;
      private BranoMex.DataAbstract.Schema.ServiceSchema ed;
      private Boolean ee;
    #endregion

    #region Public properties
    public IAbstractConnection Connection { get { return this.dz; } set { this.dz = value; } }
    public String DBObjectName { get { return this.ea; } set { this.ea = value; } }
    public String[] ParamNames { get { return this.eb; } set { this.eb = value; } }
    public Object[] ParamValues { get { return this.ec; } set { this.ec = value; } }
    public BranoMex.DataAbstract.Schema.ServiceSchema Schema { get { return this.ed; } set { this.ed = value; } }
    /// <summary>
    /// The initial value comes from the constructor, and the value a handler leaves here is the
    /// decision the caller reads back.
    /// </summary>
    public Boolean Allowed { get { return this.ee; } set { this.ee = value; } }
    #endregion
  } // branomex.dataabstract.server.DataAbstractServiceValidateDBObjectAccessEventArgs
} // branomex.dataabstract.server
