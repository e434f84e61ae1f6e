/*
 * Builds ADO.NET objects for a provider whose assembly is loaded at run time. The constructor
 * looks up the connection and command-builder classes by name in that assembly once, and each
 * Create call makes a fresh object of the stored type through its public parameterless
 * constructor.
 */
using System;
using System.Reflection;
using System.Data;
using System.Data.Common;
using BranoMex.DataAbstract.Schema;
using BranoMex.SDK.Server;
using BranoMex.Common.Collections;

namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Create connection by using native connection class
    /// </summary>
    internal class InternalProviderFactory : DbProviderFactory
    {
        #region Private fields

        private Assembly fProviderAssembly;
        private Type fConnectionType;
        private Type fCommandBuilderType;

        #endregion

        #region Constructor
        internal InternalProviderFactory(DataProviderInfo aDataProviderInfo, Assembly aAssembly)
            : base()
        {
            fProviderAssembly = aAssembly;
            // Assembly.GetType returns null for a name it cannot find, so a wrong class name is
            // not reported here; it shows up later as an ArgumentNullException when a Create
            // method runs.
            fConnectionType = fProviderAssembly.GetType(aDataProviderInfo.ConnectionClassName);
            fCommandBuilderType = fProviderAssembly.GetType(aDataProviderInfo.CommandBuilderClassName);
        }
        #endregion

        #region Public methods
        public override DbCommandBuilder CreateCommandBuilder()
        {
            // The cast throws InvalidCastException if the named class does not derive from
            // DbCommandBuilder.
            return (DbCommandBuilder)Activator.CreateInstance(fCommandBuilderType);
        }

        /// <summary>
        /// Declared without override, so this method runs only when called through an
        /// InternalProviderFactory reference, and it returns the interface type.
        /// </summary>
        public IDbConnection CreateConnection()
        {
          return (IDbConnection)Activator.CreateInstance(fConnectionType);
        }

        #endregion
    }
}
