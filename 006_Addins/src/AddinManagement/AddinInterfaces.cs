/*
 * Contracts that add-in code works against: looking up and setting product values, describing
 * products and icons, reading and writing settings and files through one storage abstraction, and
 * applying project templates. Only the member shapes are fixed here, so callers depend on them and
 * not on any concrete type.
 */
using System.Collections.Generic;
using System.IO;

namespace AddinManagement
{
  public interface IProductLookup
  {
    IDictionary<string, object> LoadValues(string key);
    object SetValue(string section, string name, object value);
  }

  public interface IProductInfo
  {
    LicenseLevel Category { get; }
    string Name { get; }
    string Summary { get; }
  }

  /// <summary>
  /// A folder among the items a template produces; it carries no bytes.
  /// </summary>
  public interface IFolderItem : IProductInfo
  {
  }

  public interface IProductIconInfo : IProductInfo
  {
    /// <summary>
    /// The new modifier hides the inherited LicenseLevel Category with a byte array of the same
    /// name. Which one a caller gets depends on the static type of the reference. An implementer
    /// must supply both, and at least one of them through explicit interface implementation,
    /// because they differ only in type.
    /// </summary>
    new byte[] Category { get; }
  }

  public interface IFileStorage
  {
    string GetSetting(string key, string defaultValue);
    bool HasSetting(string key);
    void RemoveSetting(string key);
    IList<string> ListKeys(string key);
    IList<string> FindKeys(string key, string pattern);
    string ReadText(string path);
    string ReadTitle(string path);
    bool IsFolder(string path);
    IList<string> ListFiles(string path);
    IList<string> ListFilesIn(string path, string pattern);
    string ReadPath(string path);
    byte[] ReadBytes(string path);
    void WriteText(string path, string text);
    void WriteBytes(string path, byte[] data);
  }

  public interface IProjectTemplate
  {
    bool ValidateNames(IEnumerable<string> names);
    bool IsReady();
    object ResolveState(bool force);
    IList<string> GetNames();
    void Reset();
    bool TryApply(string target, IList<IProductInfo> products, IDictionary<string, string> values);
    bool Execute(string command, object[] args);
    IList<string> ListItems();
    Stream PackageStream { get; }
    string Label { get; }
    Stream ContentStream { get; }
    Stream PreviewStream { get; }
    bool IsEnabled { get; }
    bool IsVisible { get; }
    IDictionary<string, string> Properties { get; }
  }
}
