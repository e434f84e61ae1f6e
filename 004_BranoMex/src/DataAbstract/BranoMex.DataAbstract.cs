/*
 * Defines enum values for what a remote adapter is doing (idle, updating, filling, filling schema)
 * and for the kind of a schema relationship.
 */
namespace BranoMex.DataAbstract {
  using System.Data.Common;
  using System.Runtime.Remoting;
  using System.Runtime.Remoting.Messaging;
  using System.Runtime.Remoting.Proxies;
  
  
  public enum RemoteAdapterStatus {
    
    /// <summary>
    /// As the first member it has value zero, so it is the default value.
    /// </summary>
    Idle,
    
    Updating,
    
    Filling,
    
    FillingSchema,
  }
}

namespace BranoMex.DataAbstract.Schema {
  using BranoMex.SDK;
  using System.Data.Common;
  
  
  public enum RelationshipType {
    
    ForeignKey,
    
    MasterDetail,
  }
}
