using System;
using System.Data;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using BranoMex.SDK.Server;
using Engine = BranoMex.DataAbstract.Server.Engine;
using BranoMex.SDK.Server.ClassFactories;

namespace BranoMex.Server
{
  /// <summary>
  /// Logs in the users of the sample database's users table, on the connection the login string
  /// names ("User Id=demo;Password=demo;Connection=MariaDB"), else the default one.
  /// </summary>
  [Service(Name = "SampleLoginService", InvokerClass = typeof(MultiDbLoginServiceV5_Invoker))]
  [StandardClassFactory]
  public class SampleLoginService : MultiDbLoginServiceV5
  {
    public const string ConnectionVariable = "Connection";

    public SampleLoginService()
    {
      ExecuteLogin += CheckUser;
      ExecuteLogout += (sender, e) => DestroySession();
    }

    private void CheckUser(object sender, MultiDbLoginEventArgs e)
    {
      string connectionName = String.IsNullOrEmpty(e.Connection) ? GetDefaultConnectionName() : e.Connection;
      var parameters = new SchemaParameterCollection();
      parameters.Add(new SchemaParameter("Login", DataType.String, BranoMex.SDK.ParameterDirection.In, 30, 0, 0, BlobType.Unknown) { Value = e.UserID });
      parameters.Add(new SchemaParameter("Password", DataType.String, BranoMex.SDK.ParameterDirection.In, 30, 0, 0, BlobType.Unknown) { Value = e.Password });
      IAbstractConnection connection = Engine.ConnectionManager.AcquireConnection(connectionName, true);
      try
      {
        using (IDbCommand command = connection.NewCommand("SELECT COUNT(*) FROM users WHERE login = :Login AND password = :Password", CommandType.Text, parameters, ""))
          e.LoginSuccessful = Convert.ToInt32(command.ExecuteScalar()) == 1;
      }
      finally
      {
        Engine.ConnectionManager.ReleaseConnection(connection);
      }
      if (e.LoginSuccessful)
        Session[ConnectionVariable] = connectionName;
      else
        DestroySession();
    }
  }
}
