/*
 * Declares callback signatures for DataAbstractService events; the two schema forms receive the
 * service as sender, the rest only their arguments object.
 */
using System.Security.Principal;
using System.Web;

using BranoMex.SDK;
using BranoMex.SDK.Server;

using Data = BranoMex.DataAbstract.Data;
using Schema = BranoMex.DataAbstract.Schema;


namespace BranoMex.DataAbstract.Server
{
  /// <summary>
  /// With no sender parameter, a handler must draw any context it needs from the arguments.
  /// </summary>
  public delegate void DataAbstractServiceSQLValidationEventHandler(DataAbstractServiceSQLValidationEventArgs e);
  public delegate void DataAbstractServiceGetTableSchemaEventHandler(DataAbstractService sender, DataAbstractServiceGetTableSchemaEventArgs e);
  public delegate void DataAbstractServiceGetCommandSchemaEventHandler(DataAbstractService sender, DataAbstractServiceGetCommandSchemaEventArgs e);
  public delegate void DataAbstractServiceValidateDBObjectAccessEventHandler(DataAbstractServiceValidateDBObjectAccessEventArgs e);
}
