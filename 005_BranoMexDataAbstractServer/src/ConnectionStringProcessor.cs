using System;
using System.Collections.Generic;

namespace BranoMex.DataAbstract.Server
{
  /// <summary>
  /// Connection string processor
  /// </summary>
  /// <remarks>
  /// Custom processors may be implemented in provider assembly.
  /// </remarks>
  internal class ConnectionStringProcessor
  {
    /// <summary>
    /// Is pooling parameter removed from connenction string.
    /// </summary>
    private bool fIsPoolingParameterRemoved;

    /// <summary>
    /// Is pooling supported by provider
    /// </summary>
    protected readonly bool fIsPoolingSupported;

    /// <summary>
    /// Connection string
    /// </summary>
    protected string fConnectionString;


    /// <summary>
    /// Remove pooling parameter from connection string
    /// </summary>
    protected void RemovePoolingParameter()
    {
      // The flag makes the removal run at most once per instance, even if a later string still
      // holds a pooling key.
      if (this.fIsPoolingParameterRemoved)
      {
        return;
      }
      this.fIsPoolingParameterRemoved = true;

      // Only the first occurrence is removed, matched case-insensitively anywhere in the string,
      // so a key that merely contains "Pooling" is cut instead if it comes first.
      var i = this.fConnectionString.IndexOf("Pooling", StringComparison.OrdinalIgnoreCase);
      if (i == -1)
      {
        return;
      }

      // The removal runs through the following ';' so no empty segment is left; with no ';' it
      // runs to the end of the string.
      var j = this.fConnectionString.IndexOf(';', i);
      if (j == -1)
      {
        j = this.fConnectionString.Length;
      }
      else
      {
        ++j;
      }

      this.fConnectionString = this.fConnectionString.Remove(i, j - i);
    }


    /// <summary>
    /// Append parameter to connection string
    /// </summary>
    /// <param name="parameterString">String to append</param>
    protected string AppendParameter(string parameterString)
    {
      // A ';' is added only when the trimmed string does not already end with one, so "a=1;" plus
      // "Pooling=true" gives "a=1;Pooling=true".
      return this.fConnectionString + string.Format("{0}{1}", (!this.fConnectionString.Trim().EndsWith(';') ? ";" : String.Empty), parameterString);
    }


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="connectionString">Connection string to process</param>
    protected ConnectionStringProcessor(string connectionString, bool isPoolingSupported)
    {
      this.fConnectionString = connectionString;
      this.fIsPoolingParameterRemoved = false;
      this.fIsPoolingSupported = isPoolingSupported;
    }


    /// <summary>
    /// Setup ADO.NET Connection pooling parameters in connection string
    /// </summary>
    /// <param name="isAdoPoolingEnabled">Is ADO.NET Connection pooling enabled</param>
    /// <returns>Processed string</returns>
    public virtual string SetupAdoPooling(bool isAdoPoolingEnabled)
    {
      //Not supported
      if (!this.fIsPoolingSupported)
      {
        // Providers without pooling support get the string back unchanged, with no Pooling key
        // added or removed.
        return this.fConnectionString;
      }

      //Remove
      this.RemovePoolingParameter();
      //Append
      return this.AppendParameter(string.Format("Pooling={0}", isAdoPoolingEnabled ? "true" : "false"));
    }


    /// <summary>
    /// Connection string processor fabric
    /// </summary>
    /// <param name="connectionString">Connection string to process</param>
    /// <returns>Connection string processor based on provider</returns>
    public static ConnectionStringProcessor Create(string connectionString)
    {
      string driverName;
      DataProviderInfo providerInfo;
      DatabaseProfile profile;
      IDictionary<string, string> extraOptions;

      int freeEntry = 0;
      // Driver names are compared in upper case; a string that fails to parse, or an unknown
      // driver, falls through to a processor without pooling support.
      if (ConnectionStringParser.Parse(connectionString, out driverName, out providerInfo, out profile, out extraOptions, ref freeEntry))
      {
        driverName = driverName.ToUpperInvariant();
        switch (driverName)
        {
          case "MSSQL.NET":
          case "MSSQL2005.NET":
          case "MSSQL2008.NET":
            return new ConnectionStringProcessor(connectionString, true);
          case "MSSQLCE.NET":
            return new MSSQLCEConnectionStringProcessor(connectionString);
          case "NPGSQL.NET":
            return new ConnectionStringProcessor(connectionString, true);
          case "FB.NET":
            return new ConnectionStringProcessor(connectionString, true);
          case "MYSQL.NET":
          case "MYSQLV4.NET":
            return new ConnectionStringProcessor(connectionString, false);
          case "ORACLE.NET":
          case "ODP9I.NET":
          case "ODP10GI.NET":
          case "ODP12C.NET":
            return new ConnectionStringProcessor(connectionString, true);
          case "SQLITE.NET":
            return new ConnectionStringProcessor(connectionString, true);
          case "ODBC.NET":
            return new ConnectionStringProcessor(connectionString, false);
          case "OLEDB.NET":
            return new ConnectionStringProcessor(connectionString, false);
        }
      }

      return new ConnectionStringProcessor(connectionString, false);
    }
  }
}
