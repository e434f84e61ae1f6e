/*
 * Describes the host that scripts see: server flag, session and schema.
 */
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract {
  public interface IScriptContext {
    /// <summary>
    /// BaseDataAdapter answers false here and returns a null Session.
    /// </summary>
    bool IsServer { get; }
    IScriptSession Session { get; }
    Schema.Schema Schema { get; }
  }
}
