/*
 * Reads the entry assembly's name and description once, at construction, and keeps them in
 * properties that outside code can only read.
 */
using System;
using System.Reflection;


namespace BranoMex.SDK.Server {

  internal sealed class AppInfo {

    #region Properties

    public string AssemblyName { get; private set; }
    public string AssemblyDescription { get; private set; }

    #endregion

    #region Construction

    public AppInfo() {
      GetAppInformation();
    }

    #endregion

    #region Private Methods

    private void GetAppInformation() {

      // This call can return null, for example when the process was started from unmanaged code,
      // so a fixed fallback name is used instead.
      Assembly assembly = Assembly.GetEntryAssembly();
      if (assembly == null) {
        AssemblyName = "Generic Remoting SDK Server";
        AssemblyDescription = "";
      }
      else {
        AssemblyName = assembly.GetName().Name;
        AssemblyDescription = GetAssemblyDescription(assembly);
      }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Returns the text of the assembly's description attribute, or an empty string when that
    /// attribute is absent.
    /// </summary>
    private static string GetAssemblyDescription(Assembly assembly) {
      Attribute attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute));
      if (attribute == null) {
        return "";
      }

      return ((AssemblyDescriptionAttribute) attribute).Description;
    }

    #endregion

  }
}
