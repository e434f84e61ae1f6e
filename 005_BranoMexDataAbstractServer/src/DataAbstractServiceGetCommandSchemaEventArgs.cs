/*
 * Event data that carries the table names whose command schema is requested, together with the
 * service passed to the base event args.
 */
using System;

namespace BranoMex.DataAbstract.Server {
  public class DataAbstractServiceGetCommandSchemaEventArgs : DataAbstractServiceEventArgs {
    #region Public members
    public DataAbstractServiceGetCommandSchemaEventArgs(DataAbstractService service, String[] tableNames) : base(service) {
      // Keeps the caller's array itself, not a copy, so element changes made by either side are
      // visible to both.
      this.fTableNameArray = tableNames;
    }
    #endregion
    #region Private members
    private readonly String[] fTableNameArray;
    #endregion
    #region Public properties
    public String[] TableNameArray {
      get { return this.fTableNameArray; }
    }
    #endregion

  } // branomex.dataabstract.server.DataAbstractServiceGetCommandSchemaEventArgs
} // branomex.dataabstract.server
