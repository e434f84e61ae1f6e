/*
 * Picks a query generator for a database profile. It looks the profile's name up in a lazily built
 * map from names to strategy numbers, then switches on that number. A null profile, a null name or
 * an unknown name all fall to the default generator. Several names can share one strategy number.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace BranoMex.DataAbstract.Server.SqlQueryGenerator
{
  //----------------------------------------------------------
  public static class QueryGeneratorFactory
  {
    /// <summary>
    /// Built on first use and then reused. It is volatile so other threads read the published
    /// dictionary. Two threads may each build a map, but both hold the same entries, so the last
    /// write wins with no effect on results.
    /// </summary>
    private static volatile Dictionary<string, int> strategyMap;

    //------------------------------------------------------
    public static QueryGenerator Create(DatabaseProfile profile)
    {
      int strategyIndex;

      // For example, "MySql4" maps to 4 and gives a MySqlQueryGenerator. "mysql" is not found,
      // because the default string comparer is case-sensitive, so it gives -1 and the default
      // generator.
      var strategy = profile?.Name switch
      {
        null => -1,
        _ => (strategyMap ?? InitializeStrategyMap()).TryGetValue(profile?.Name, out strategyIndex) ? strategyIndex : -1
      };

      // @formatter:off
      return strategy switch
      {
        0 => new MsSql2012QueryGenerator(profile),
        1 => new MsSql2000QueryGenerator(profile),
        2 => new MsSql2008QueryGenerator(profile),
        3 => new MsSql2012QueryGenerator(profile),
        4 => new MySqlQueryGenerator(profile),
        5 => new FirebirdQueryGenerator(profile),
        6 => new OracleQueryGenerator(profile),
        7 => new PostgreSqlQueryGenerator(profile),
        8 => new SQLiteQueryGenerator(profile),
        _ => new DefaultQueryGenerator(profile)
      };
      // @formatter:on
    }

    //----------------------------------------------------------
    private static Dictionary<string, int> InitializeStrategyMap()
    {
      // The capacity of 11 matches the number of entries below.
      var map = new Dictionary<string, int>(11)
      {
        {"MSSQL", 0},
        {"MSSQL2005", 1},
        {"MSSQL2008", 2},
        {"MSSQL2012", 3},
        {"MySql", 4},
        {"MySql4", 4},
        {"Firebird", 5},
        {"Interbase", 5},
        {"Oracle", 6},
        {"PostgreSQL", 7},
        {"SQLite", 8}
      };

      strategyMap = map;
      return map;
    }
  }
}
