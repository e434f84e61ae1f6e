using System;

namespace BranoMex.DataAbstract.Server {
  /// <summary>
  /// Event data for a command schema request, holding the names of the tables involved. The array
  /// is stored as passed, not copied.
  /// </summary>
  public class DataAbstractServiceGetCommandSchemaEventArgs : DataAbstractServiceEventArgs {
    #region Public members
    public DataAbstractServiceGetCommandSchemaEventArgs(DataAbstractService service, String[] tableNames) : base(service) {
      this.dy = tableNames;
    }
    #endregion
    #region Private members
    private readonly String[] dy;
    #endregion
    #region Public properties
    public String[] TableNameArray {
      get { return this.dy; }
    }
    #endregion

  } // branomex.dataabstract.server.DataAbstractServiceGetCommandSchemaEventArgs
} // branomex.dataabstract.server
