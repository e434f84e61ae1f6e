using System;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// Specifies the attribute used for the documentation.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
  public class DocumentationAttribute : Attribute
  {
    #region Constructors

    /// <summary>
    /// Defaults to an empty string, so Text is never null unless set later.
    /// </summary>
    public DocumentationAttribute() : this("") { }

    public DocumentationAttribute(string text)
    {
      Text = text;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The raw documentation text.
    /// </summary>
    public string Text { get; set; }

    #endregion
  }
}
