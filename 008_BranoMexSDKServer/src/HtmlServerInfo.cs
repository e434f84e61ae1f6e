using System;
using System.Net;
using System.Reflection;
using System.Text;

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
      var root = (filePath ?? "/").TrimEnd('/') + "/";
      var html = new StringBuilder();
      html.AppendFormat("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body>\n", WebUtility.HtmlEncode(name));
      html.AppendFormat("<h1>{0}</h1>\n", WebUtility.HtmlEncode(name));

      html.Append("<h2>Services</h2>\n<ul>\n");
      foreach (var service in Engine.ServiceManager.GetServices())
      {
        if (!service.IsAbstract)
          html.AppendFormat("<li>{0}</li>\n", WebUtility.HtmlEncode(service.ServiceName));
      }
      html.Append("</ul>\n");

      html.Append("<h2>Dispatchers</h2>\n<ul>\n");
      foreach (var dispatcher in dispatchers)
      {
        html.AppendFormat("<li><a href=\"{0}{1}\">{1}</a> ({2}{3})</li>\n", root, WebUtility.HtmlEncode(dispatcher.Name),
          dispatcher.Message != null ? dispatcher.Message.GetType().Name : "no message", dispatcher.Enabled ? "" : ", disabled");
      }
      html.Append("</ul>\n");
      html.AppendFormat("<p><a href=\"{0}rodl\">RODL</a></p>\n", root);
      html.Append("</body></html>\n");
      return html.ToString();
    }
  }
}
