using System;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK.Server;
using BranoMex.SDK.Server.ClassFactories;

namespace BranoMex.Server
{
  /// <summary>
  /// The Data Abstract service of the sample database: schema Sample.daSchema, on the connection
  /// the client chose when it logged in through SampleLoginService.
  /// </summary>
  [Service(Name = "SampleService", InvokerClass = typeof(SimpleDataAbstractService_Invoker))]
  [StandardClassFactory]
  public class SampleService : DataAbstractService
  {
    public SampleService()
    {
      ServiceSchemaName = "Sample";
      ServiceDataStreamer = new Bin2DataStreamer();
      AcquireConnection = true;
      RequireSession = true;
      AllowExecuteCommands = true;
      BeforeAcquireConnection += (sender, e) => e.ConnectionName = Session[SampleLoginService.ConnectionVariable] as string;
      // Each change runs after a savepoint, so one that fails leaves the others of the update in
      // place (PostgreSQL aborts the whole transaction after a failed statement otherwise).
      BeforeProcessChange += (sender, e) => Execute("SAVEPOINT delta_change");
      ProcessError += (sender, e) => Execute("ROLLBACK TO SAVEPOINT delta_change");
    }

    private void Execute(string sql)
    {
      using (var command = Connection.NewCommand(sql))
        command.ExecuteNonQuery();
    }
  }
}
