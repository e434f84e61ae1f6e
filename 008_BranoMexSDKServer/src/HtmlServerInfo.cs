using System;
using System.Net;
using System.Reflection;
using System.Text;
using BranoMex.SDK.Rodl;

namespace BranoMex.SDK.Server
{
  /// <summary>
  /// The info page an HTTP channel shows at "/": the server's name, its services, its message
  /// dispatchers and the RODL link.
  /// </summary>
  public static class HtmlServerInfo
  {
    public static string GetServerInfo(Assembly assembly, MessageDispatchers dispatchers, HttpDispatchers extendedDispatchers, string filePath)
    {
      var name = assembly != null ? assembly.GetName().Name : "Application Server";
      // A null filePath gives "/", and "/api" or "/api/" both give "/api/", so a dispatcher named
      // "bin" is linked as "/api/bin".
      var root = (filePath ?? "/").TrimEnd('/') + "/";
      var html = new StringBuilder();
      html.AppendFormat("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body>\n", WebUtility.HtmlEncode(name));
      html.AppendFormat("<h1>{0}</h1>\n", WebUtility.HtmlEncode(name));

      html.Append("<h2>Services</h2>\n<ul>\n");
      foreach (var service in Engine.ServiceManager.GetServices())
      {
        // Abstract services are left off the list; only the concrete ones appear.
        if (!service.IsAbstract)
          html.AppendFormat("<li>{0}</li>\n", WebUtility.HtmlEncode(service.ServiceName));
      }
      html.Append("</ul>\n");

      html.Append("<h2>Dispatchers</h2>\n<ul>\n");
      foreach (var dispatcher in dispatchers)
      {
        // Argument {1} is both the link target and the link text. A disabled dispatcher is still
        // listed, with ", disabled" after its message type.
        html.AppendFormat("<li><a href=\"{0}{1}\">{1}</a> ({2}{3})</li>\n", root, WebUtility.HtmlEncode(dispatcher.Name),
          dispatcher.Message != null ? dispatcher.Message.GetType().Name : "no message", dispatcher.Enabled ? "" : ", disabled");
      }
      html.Append("</ul>\n");
      html.AppendFormat("<p><a href=\"{0}rodl\">RODL</a></p>\n", root);
      html.Append("</body></html>\n");
      return html.ToString();
    }

    /// <summary>
    /// The "doc" page: the services of the RODL (the assembly's, or the server's whole RODL)
    /// with their operations and documentation.
    /// </summary>
    public static string GetServerDocumentation(Assembly assembly)
    {
      // With an assembly only that assembly's RODL is shown; without one, the server's whole
      // system RODL is shown.
      var library = new RodlLibrary(assembly != null ? new RodlResource(assembly).GetRodl() : RodlResource.GetSystemRodl());
      var html = new StringBuilder();
      html.AppendFormat("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body>\n", WebUtility.HtmlEncode(library.Name));
      // A null Documentation gives an empty paragraph instead of failing, here and for each
      // service and operation.
      html.AppendFormat("<h1>{0}</h1>\n<p>{1}</p>\n", WebUtility.HtmlEncode(library.Name), WebUtility.HtmlEncode(library.Documentation ?? ""));
      foreach (RodlService service in library.Services)
      {
        html.AppendFormat("<h2>{0}</h2>\n<p>{1}</p>\n<ul>\n", WebUtility.HtmlEncode(service.Name), WebUtility.HtmlEncode(service.Documentation ?? ""));
        foreach (RodlOperation operation in service.DefaultInterface.Items)
          html.AppendFormat("<li>{0}: {1}</li>\n", WebUtility.HtmlEncode(operation.Name), WebUtility.HtmlEncode(operation.Documentation ?? ""));
        html.Append("</ul>\n");
      }
      html.Append("</body></html>\n");
      return html.ToString();
    }
  }
}
