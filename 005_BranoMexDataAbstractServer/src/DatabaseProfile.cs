/*
 * Describes one database dialect read from an XML element: the element name becomes the profile
 * name, the QuotingIdentifiers attribute gives the quote pair, and each child element supplies an
 * SQL template or setting, with any unrecognised child rejected. The constructor also chooses a
 * SqlMacroProcessor, either from an explicitly named assembly and class or by looking in this
 * assembly for a type named after the profile, falling back to DefaultSqlMacroProcessor. The
 * quoting methods use the stored pair to decide whether an identifier is already quoted or needs
 * quoting, and to wrap it, quoting each dot-separated part separately.
 */
using System;
using System.Xml;
using System.Reflection;
using BranoMex.Common.Collections;
using BranoMex.Common.Xml;

namespace BranoMex.DataAbstract.Server
{
  /// <summary>
  /// DatabaseProfile.
  /// </summary>
  public class DatabaseProfile : NamedObject
  {
    #region Fields
    private string fDatabaseLocationType;
    private string fDatabaseLocationFileMask;
    private readonly string fGetForeignKeysSQL;
    private readonly string fGetDatabaseNamesSQL;
    private readonly string fGetTableNamesSQL;
    private readonly string fGetStoredProcedureNamesSQL;
    private readonly string fGetViewsNamesSQL;
    private readonly string fGetGeneratorNamesSQL;
    private readonly string fSelectSPSyntaxWithoutArguments;
    private readonly string fSelectSPSyntaxWithArguments;
    private readonly string fGetLastAutoIncSQL;
    /// <summary>
    /// Changed only by the SupportsAutoIncs attribute of a GetLastAutoInc child.
    /// </summary>
    private readonly bool fSupportsAutoIncs = false;
    /// <summary>
    /// Either empty or exactly two characters: opening quote, then closing quote.
    /// </summary>
    private readonly char[] fQuotingIdentifiers;
    private SqlMacroProcessor fMacroProcessor;

    #endregion

    #region Public methods
    /// <summary>
    /// MacroProcessor.
    /// </summary>
    public SqlMacroProcessor MacroProcessor
    {
      // Callers get GetNewInstance's result rather than the stored processor; the constructor
      // assigns it on every path that does not throw.
      get { return fMacroProcessor == null ? null : fMacroProcessor.GetNewInstance(); }
    }
    #endregion

    #region Protected methods
    /// <summary>
    /// DatabaseProfile.
    /// </summary>
    public DatabaseProfile(XmlNode node, INameChangeNotification changeNotification)
      : base(node.Name, changeNotification)
    {
      // Only the first and last characters are kept: "[]" gives '[' and ']', while a single
      // character such as a double quote is used for both ends.
      string quotingIdentifiers = NodeHelper.GetValueAsString(node.Attributes["QuotingIdentifiers"], "");
      if (string.IsNullOrEmpty(quotingIdentifiers))
      {
        fQuotingIdentifiers = new char[0];
      }
      else
      {
        fQuotingIdentifiers = new char[]
        {
          quotingIdentifiers[0], quotingIdentifiers[quotingIdentifiers.Length - 1]
        };
      }

      string macroProcessorAssemblyName = null;
      string macroProcessorClassName = null;
      foreach (XmlNode child in node.ChildNodes)
      {
        // Comments are skipped; any other node, text included, must match a case below or the
        // constructor throws.
        if (child.NodeType == XmlNodeType.Comment)
          continue;
        switch (child.Name)
        {
          case "MacroProcessorAssemblyName":
            macroProcessorAssemblyName = NodeHelper.GetValueOrInnerAsString(child, "");
            break;
          case "MacroProcessorClassName":
            macroProcessorClassName = NodeHelper.GetValueOrInnerAsString(child, "");
            break;
          case "GetDatabaseNames":
            fGetDatabaseNamesSQL = NodeHelper.GetValueAsString(child.Attributes["SQL"], "");
            break;
          case "GetTableNames":
            fGetTableNamesSQL = NodeHelper.GetValueAsString(child.Attributes["SQL"], "");
            break;
          case "GetForeignKeys":
            fGetForeignKeysSQL = NodeHelper.GetValueAsString(child.Attributes["SQL"], "");
            break;
          case "GetStoredProcedureNames":
            fGetStoredProcedureNamesSQL = NodeHelper.GetValueAsString(child.Attributes["SQL"], "");
            break;
          // Both spellings fill the same field; whichever appears last wins.
          case "GetViewNames":
            fGetViewsNamesSQL = NodeHelper.GetValueAsString(child.Attributes["SQL"], "");
            break;
          case "GetViewsNames":
            fGetViewsNamesSQL = NodeHelper.GetValueAsString(child.Attributes["SQL"], "");
            break;
          case "ExecuteStoredProcedure":
            fSelectSPSyntaxWithArguments = NodeHelper.GetValueAsString(child.Attributes["WithParams"], "");
            fSelectSPSyntaxWithoutArguments = NodeHelper.GetValueAsString(child.Attributes["WithoutParams"], "");
            // WithoutParams falls back to WithParams when absent or empty.
            if (string.IsNullOrEmpty(fSelectSPSyntaxWithoutArguments))
            {
              fSelectSPSyntaxWithoutArguments = fSelectSPSyntaxWithArguments;
            }
            break;
          // Reads the same attributes into the same fields as ExecuteStoredProcedure, so whichever
          // of the two comes later wins.
          case "SelectSPSyntax": //legacy
            fSelectSPSyntaxWithArguments = NodeHelper.GetValueAsString(child.Attributes["WithParams"], "");
            fSelectSPSyntaxWithoutArguments = NodeHelper.GetValueAsString(child.Attributes["WithoutParams"], "");
            if (String.IsNullOrEmpty(fSelectSPSyntaxWithoutArguments))
            {
              fSelectSPSyntaxWithoutArguments = fSelectSPSyntaxWithArguments;
            }
            break;
          case "GetGeneratorNames":
            fGetGeneratorNamesSQL = NodeHelper.GetValueAsString(child.Attributes["SQL"], "");
            break;
          case "GetLastAutoInc":
            fGetLastAutoIncSQL = NodeHelper.GetValueAsString(child.Attributes["SQL"], "");
            // Stays false when the profile has no GetLastAutoInc child.
            fSupportsAutoIncs = NodeHelper.GetValueAsBoolean(child.Attributes["SupportsAutoIncs"], false);
            break;
          case "DatabaseLocation":
            fDatabaseLocationType = NodeHelper.GetValueAsString(child.Attributes["Type"], "");
            fDatabaseLocationFileMask = NodeHelper.GetValueAsString(child.Attributes["FileMask"], "");
            break;
          default:
            throw new DAConfigurationException(
              string.Format("Invalid configuration setting {0}.{1}", node, child.Name));
        }
      }
      // Exactly one of the two being set is an error; both or neither are accepted.
      if (String.IsNullOrEmpty(macroProcessorAssemblyName) ^ String.IsNullOrEmpty(macroProcessorClassName))
      {
        throw new DAConfigurationException("MacroProcessorAssemblyName and MacroProcessorClassName must both be set in DatabaseProfile \"" + node.Name + "\"");
      }
      if (String.IsNullOrEmpty(macroProcessorAssemblyName) && String.IsNullOrEmpty(macroProcessorClassName))
      {
        Assembly thisAssembly = this.GetType().Assembly;
        // For a profile element named X this looks for
        // BranoMex.DataAbstract.Server.XMacroProcessor, case-insensitively and without throwing if
        // it is missing.
        macroProcessorClassName = "BranoMex.DataAbstract.Server." + node.Name + "MacroProcessor";
        Type attributeProcessorType = thisAssembly.GetType(macroProcessorClassName, false, true);
        if (attributeProcessorType != null)
          fMacroProcessor = (SqlMacroProcessor)Activator.CreateInstance(attributeProcessorType);
        else
          fMacroProcessor = new DefaultSqlMacroProcessor();
      }
      else
      {
        try
        {
            Assembly macroProcessorAssembly;
            macroProcessorAssembly = Assembly.Load(macroProcessorAssemblyName);
            // Here a missing type throws, and that, like an assembly load or cast failure, is
            // rethrown as DAConfigurationException carrying only the inner message.
            Type attributeProcessorType = macroProcessorAssembly.GetType(macroProcessorClassName, true, true);
            fMacroProcessor = (SqlMacroProcessor)Activator.CreateInstance(attributeProcessorType);
        }
        catch (Exception ex)
        {
          throw new DAConfigurationException(
            String.Format("Loading of MacroProcessor for DatabaseProfile \"{0}\" failed. {1}", node.Name, ex.Message));
        }
      }
    }

    /// <summary>
    /// Called by Configuration.LoadFromXml after construction and before the profile is added; the
    /// base version accepts everything.
    /// </summary>
    public virtual void Validate()
    {
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// IdentifierIsQuoted.
    /// </summary>
    /// <param name="identifier"></param>
    /// <returns></returns>
    public bool IdentifierIsQuoted(string identifier)
    {
      // Without a quote pair no identifier counts as quoted.
      if (this.fQuotingIdentifiers.Length == 0)
        return false;
      int length = (identifier == null ? 0 : identifier.Length);
      // Length must exceed 2, so "[a]" is quoted but "[]" is not; null counts as length 0 and
      // gives false.
      return (length > 2 && identifier[0] == this.fQuotingIdentifiers[0] && identifier[length - 1] == this.fQuotingIdentifiers[1]);
    }

    /// <summary>
    /// IdentifierNeedsQuoting.
    /// </summary>
    /// <param name="identifier"></param>
    /// <returns></returns>
    public bool IdentifierNeedsQuoting(string identifier)
    {
      // Already quoted identifiers, or profiles without a quote pair, never need quoting.
      if (this.fQuotingIdentifiers.Length == 0 || this.IdentifierIsQuoted(identifier))
        return false;

      int length = (identifier == null ? 0 : identifier.Length);
      // Any character other than ASCII letters, digits, underscore or dot triggers quoting: "Order
      // Details" needs it because of the space, "dbo.Orders" does not; null or empty gives false.
      for (int i = 0; i < length; i++)
      {
        char chr = identifier[i];
        if (!(
           ('0' <= chr && chr <= '9') ||
           ('a' <= chr && chr <= 'z') ||
           ('A' <= chr && chr <= 'Z') ||
           '_' == chr ||
           '.' == chr
        ))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// QuoteIdentifierIfNeeded.
    /// </summary>
    /// <param name="identifier"></param>
    /// <returns></returns>
    public string QuoteIdentifierIfNeeded(string identifier)
    {
      return this.IdentifierNeedsQuoting(identifier) ? this.QuoteIdentifier(identifier) : identifier;
    }

    /// <summary>
    /// QuoteIdentifier.
    /// </summary>
    /// <param name="identifier"></param>
    /// <returns></returns>
    public string QuoteIdentifier(string identifier)
    {
      // Only spaces are trimmed; a null identifier throws NullReferenceException here.
      string qtTrimmed = identifier.Trim(new char[] { ' ' });

      // Without a quote pair the trimmed text is returned unwrapped.
      if (this.fQuotingIdentifiers.Length > 0)
      {
        if (qtTrimmed.IndexOf('.') != -1)
        {
          // With '[' and ']', "dbo.Orders" becomes "dbo].[Orders" after Replace and then
          // "[dbo].[Orders]" after wrapping.
          qtTrimmed = new string(fQuotingIdentifiers[0], 1) + qtTrimmed.Replace(".", new string(fQuotingIdentifiers[1], 1) + "." + new string(fQuotingIdentifiers[0], 1)) + new string(fQuotingIdentifiers[1], 1);
        }
        else
        {
          qtTrimmed = new string(fQuotingIdentifiers[0], 1) + qtTrimmed + new string(fQuotingIdentifiers[1], 1);
        }
      }

      return qtTrimmed;
    }
    #endregion

    #region Properties
    /// <summary>
    /// GetForeignKeysSQL.
    /// </summary>
    public string GetForeignKeysSQL
    {
      // Like the other SQL templates, null when the matching child element is absent.
      get { return this.fGetForeignKeysSQL; }
    }

    /// <summary>
    /// GetDatabaseNamesSQL.
    /// </summary>
    public string GetDatabaseNamesSQL
    {
      get { return this.fGetDatabaseNamesSQL; }
    }

    /// <summary>
    /// GetTableNamesSQL.
    /// </summary>
    public string GetTableNamesSQL
    {
      get { return this.fGetTableNamesSQL; }
    }

    /// <summary>
    /// GetStoredProcedureNamesSQL.
    /// </summary>
    public string GetStoredProcedureNamesSQL
    {
      get { return this.fGetStoredProcedureNamesSQL; }
    }

    /// <summary>
    /// GetViewsNamesSQL.
    /// </summary>
    public string GetViewsNamesSQL
    {
      get { return this.fGetViewsNamesSQL; }
    }

    /// <summary>
    /// GetGeneratorNamesSQL.
    /// </summary>
    public string GetGeneratorNamesSQL
    {
      get { return this.fGetGeneratorNamesSQL; }
    }

    /// <summary>
    /// GetLastAutoIncSQL.
    /// </summary>
    public string GetLastAutoIncSQL
    {
      get { return this.fGetLastAutoIncSQL; }
    }

    /// <summary>
    /// SelectSPSyntaxWithoutArguments.
    /// </summary>
    public string SelectSPSyntaxWithoutArguments
    {
      get { return this.fSelectSPSyntaxWithoutArguments; }
    }

    /// <summary>
    /// SelectSPSyntaxWithArguments.
    /// </summary>
    public string SelectSPSyntaxWithArguments
    {
      get { return this.fSelectSPSyntaxWithArguments; }
    }

    /// <summary>
    /// SupportsAutoIncs.
    /// </summary>
    public bool SupportsAutoIncs
    {
      get { return this.fSupportsAutoIncs; }
    }

    /// <summary>
    /// QuotingIdentifiers.
    /// </summary>
    public char[] QuotingIdentifiers
    {
      // Returns the stored array itself, so changes made by a caller alter this profile's quoting.
      get { return this.fQuotingIdentifiers; }
    }

    /// <summary>
    /// DatabaseLocationType.
    /// </summary>
    public string DatabaseLocationType
    {
      get { return this.fDatabaseLocationType; }
    }

    /// <summary>
    /// Null when the profile has no DatabaseLocation child.
    /// </summary>
    public string DatabaseLocationFileMask
    {
	    get { return fDatabaseLocationFileMask; }
    }
    #endregion
  }
}
