/*
 * Defines the dictionary keys that a host fills in for a wizard, a factory that wraps those keys
 * in a WizardHost, and the items the host emits while it generates a project. FolderItem and
 * FileItem both derive from TemplateItem, with FileItem adding the generated bytes.
 * DictionaryHelper reads and writes the key dictionaries and is used throughout WizardHost.
 */
using System.Collections.Generic;

namespace AddinManagement
{
    #region WizardConstants

    /// <summary>
    /// Contains well-known wizard keys and static methods for wizard manipulation
    /// </summary>
    public static class WizardConstants
    {
        #region Properties

        public const string IdeCodeKey = "IdeCode";

        public const string IdeNameKey = "IdeName";

        public const string IdeVersionKey = "IdeVersion";

        public const string TemplateIdKey = "TemplateId";

        public const string WizardAssemblyKey = "WizardAssembly";

        public const string ReloadGeneratedProjectKey = "ReloadGeneratedProject";

        /// <summary>
        /// A file-name component equal to this value, compared case-insensitively, marks a file to
        /// copy byte for byte with no token processing. WizardHost also skips it when it evaluates
        /// name conditions.
        /// </summary>
        public const string BinaryPrefixKey = "$$BIN";

        #endregion

        /// <summary>
        /// Creates instance of the wizard host
        /// </summary>
        /// <param name="wizardKeys">Wizard keys holding well-known values such as the template id, IDE code and IDE version</param>
        /// <returns></returns>
        public static IProjectTemplate CreateWizard(IDictionary<string,string> wizardKeys)
        {
            return new WizardHost(wizardKeys);
        }
    }

    #endregion

    #region FolderItem

    /// <summary>
    /// Represents a generated directory. The folder path lands in the base Name and the directory
    /// name in the base Summary, with LicenseLevel.None as the category.
    /// </summary>
    internal class FolderItem : TemplateItem, IFolderItem
    {
        public FolderItem(string folder, string name) : base(LicenseLevel.None, folder, name)
        {
        }
    }

    #endregion

    #region TemplateItem
    internal abstract class TemplateItem : IProductInfo
    {
        #region Properties

        private LicenseLevel _category;

        private string _name;

        private string _summary;

        /// <summary>
        /// The three values are fixed at construction because every setter is private. Derived
        /// items pass the folder path as name and the item name as summary.
        /// </summary>
        protected TemplateItem(LicenseLevel category, string name, string summary)
        {
            this._category = category;
            this._name = name;
            this._summary = summary;
        }

        public LicenseLevel Category
        {
            get { return this._category; }
            private set { this._category = value; }
        }

        public string Name
        {
            get { return this._name; }
            private set { this._name = value; }
        }

        public string Summary
        {
            get { return this._summary; }
            private set { this._summary = value; }
        }

        #endregion
    }

    #endregion

    #region FileItem

    /// <summary>
    /// Represents a generated file. It uses LicenseLevel.Standard as the base category and stores
    /// the content bytes separately.
    /// </summary>
    internal class FileItem : TemplateItem, IProductIconInfo
    {
        private byte[] _bytes;

        public FileItem(string folder, string name, byte[] bytes) : base(LicenseLevel.Standard, folder, name)
        {
            this._bytes = bytes;
        }

        /// <summary>
        /// The `new` modifier hides the base Category only when the item is typed as FileItem.
        /// Through TemplateItem or IProductInfo, Category still returns LicenseLevel.Standard.
        /// </summary>
        public new byte[] Category
        {
            get { return this._bytes; }
            private set { this._bytes = value; }
        }
    }

    #endregion

    #region DictionaryHelper

    public sealed class DictionaryHelper
    {
        private DictionaryHelper()
        {
        }

        /// <summary>
        /// Checks for the key before indexing, so a missing key returns the default instead of
        /// throwing.
        /// </summary>
        public static string GetValueOrDefault(IDictionary<string, string> dictionary, string key, string defaultValue)
        {
            if (!dictionary.ContainsKey(key)) return defaultValue;
            return dictionary[key];
        }

        public static string GetValue(IDictionary<string, string> dictionary, string key)
        {
            // A missing key and a key stored with an empty value look the same to callers.
            return GetValueOrDefault(dictionary, key, string.Empty);
        }

        public static void SetValue(IDictionary<string, string> dictionary, string key, string value)
        {
            // Overwrites an existing key rather than letting Add throw on a duplicate.
            if (dictionary.ContainsKey(key)) dictionary[key] = value;
            else dictionary.Add(key, value);
        }
    }

    #endregion
}
