namespace BranoMex.DataAbstract
{
  using System.ComponentModel;
  using BranoMex.DataAbstract.Server;

  /// <summary>
  /// Runs a schema command by name with data parameters; descendants say how the call travels
  /// (RemoteCommand, LocalCommand).
  /// </summary>
  public abstract class BaseCommand : BaseComponent
  {
    protected BaseCommand() { }

    protected BaseCommand(IContainer container) : base(container) { }

    /// <summary>
    /// Runs the command and returns the number of rows it affected.
    /// </summary>
    public int Execute(string commandName, params DataParameter[] parameters)
    {
      return InternalExecute(commandName, parameters);
    }

    /// <summary>
    /// Runs the command and hands back its output parameters too.
    /// </summary>
    public int Execute(string commandName, DataParameter[] parameters, out DataParameter[] output)
    {
      return InternalExecute(commandName, parameters, out output);
    }

    protected abstract int InternalExecute(string commandName, DataParameter[] parameters);

    protected abstract int InternalExecute(string commandName, DataParameter[] parameters, out DataParameter[] output);
  }
}
