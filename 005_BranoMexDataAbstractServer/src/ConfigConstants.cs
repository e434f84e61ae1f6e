/*
 * Gathers the fixed strings of the server configuration: the config file extension and name, and
 * the node and attribute names read from the provider, driver, profile and mapping sections. Every
 * member is a public const, so the C# compiler copies each value into any calling assembly. After
 * a value changes, those callers must be rebuilt or they keep the old string. In several places a
 * constant's name and its value differ, and only the value is what gets matched.
 */
using System;

namespace BranoMex.DataAbstract.Server
{
    public static class ConfigConstants
    {
        /// <summary>
        /// The leading dot is part of the value, so it can be appended straight to a base name.
        /// </summary>
        public const String ConfigExtenstion = ".daConfig";

        /// <summary>
        /// Evaluated at compile time: "DataAbstract" + ".daConfig" gives "DataAbstract.daConfig",
        /// so changing ConfigExtenstion changes this name as well.
        /// </summary>
        public const String ConfigName = "DataAbstract" + ConfigExtenstion;

        #region Known driver / providers nodes

        public const String node_KnownProviders = "KnownProviders";

        public const String node_KnownDrivers = "KnownDrivers";

        public const String node_DatabaseProfiles = "DatabaseProfiles";

        /// <summary>
        /// The value is "CorePackageAssemblyName", not "AssemblyName", so a config node must carry
        /// that longer name to match.
        /// </summary>
        public const String node_AssemblyName = "CorePackageAssemblyName";

        public const String node_FactoryClassName = "FactoryClassName";

        public const String node_ConnectionClassName = "ConnectionClassName";

        public const String node_CommandBuilderClassName = "CommandBuilderClassName";

        public const String node_MacroProcessorClassName = "MacroProcessorClassName";

        public const String node_MacroProcessorAssemblyName = "MacroProcessorAssemblyName";

        public const String node_ProviderName = "ProviderName";

        public const String node_DataAdapterClassName = "DataAdapterClassName";

        public const String node_ConnectionStringBuilderClassName = "ConnectionStringBuilderClassName";

        /// <summary>
        /// Holds "GetViewsNames", with an extra s, while node_GetViewNames below holds
        /// "GetViewNames"; the two strings never match each other.
        /// </summary>
        public const String node_GetViewNames_OLD = "GetViewsNames";

        #endregion

        #region Db Profile nodes

        public const String node_Description = "Description";

        public const String node_NewConnectionHelp = "NewConnectionHelpText";

        /// <summary>
        /// The value is "CorePackageNotFoundText", whose wording differs from the constant's name.
        /// </summary>
        public const String node_DriverNotFoundText = "CorePackageNotFoundText";

        /// <summary>
        /// attr_Profile holds the same string, "Profile", so one literal serves both names.
        /// </summary>
        public const String node_DatabaseProfile = "Profile";

        public const String node_ProfilesMappings = "ProfileMappings";

        public const String node_OptionalParameters = "OptionalParameters";

        public const String node_DatabaseLocation = "DatabaseLocation";

        # endregion

        # region XML node Mapping nodes

        public const String node_Mapping = "Mapping";

        public const String node_Parameter = "Parameter";

        public const String node_GetDatabaseNames = "GetDatabaseNames";

        public const String node_GetTableNames = "GetTableNames";

        public const String node_GetForeignKeys = "GetForeignKeys";

        public const String node_GetStoredProcedureNames = "GetStoredProcedureNames";

        public const String node_GetViewNames = "GetViewNames";

        public const String node_GetGeneratorNames = "GetGeneratorNames";

        public const String node_GetLastAutoInc = "GetLastAutoInc";

        public const String node_GetTableFields = "GetTableFields";

        public const String node_SelectSpSyntax = "SelectSPSyntax";

        public const String node_ExecuteStoredProcedure = "ExecuteStoredProcedure";

        public const String node_ParameterHandling = "ParameterHandling";

        public const String node_GetStoredProcedureParameters = "GetStoredProcedureParameters";

        public const String node_TypesMappings = "TypesMappings";

        public const String node_ParamMappings = "ParamMappings";

        public const String node_ParamAliases = "ParamAliases";

        public const String attr_SQL = "SQL";

        /// <summary>
        /// The values here are "WithParams" and "WithoutParams", not the SQLArgs wording of the
        /// constant names.
        /// </summary>
        public const String attr_SQLArgs = "WithParams";

        public const String attr_SQLNoArgs = "WithoutParams";

        public const String attr_SupportsAutoIncs = "SupportsAutoIncs";

        public const String attr_IsNullableValue = "IsNullableValue";

        public const String attr_InputDirectionValue = "InputDirectionValue";

        public const String attr_OutputDirectionValue = "OutputDirectionValue";

        public const String attr_InputOutputDirectionValue = "InputOutputDirectionValue";

        public const String attr_ResultDirectionValue = "ResultDirectionValue";

        public const String attr_QuotingIdentifiers = "QuotingIdentifiers";

        public const String attr_Type = "Type";

        public const String attr_FileMask = "FileMask";

        public const String attr_Profile = "Profile";

        public const String attr_DefaultAuxParams = "DefaultAuxParams";

        public const String attr_Value = "Value";

        public const String attr_Name = "Name";

        public const String attr_Match = "Match";

        public const String attr_MapsTo = "MapsTo";

        public const String attr_NameSymbol = "NameSymbol";

        public const String attr_SQLSymbol = "SQLSymbol";

        /// <summary>
        /// The four attr_Map values drop the Map prefix: "Database", "Server", "UserID" and
        /// "Password".
        /// </summary>
        public const String attr_MapDatabase = "Database";

        public const String attr_MapServer = "Server";

        public const String attr_MapUserID = "UserID";

        public const String attr_MapPassword = "Password";
        #endregion
    }
}
