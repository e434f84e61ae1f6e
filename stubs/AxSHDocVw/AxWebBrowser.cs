// Stand-in for AxSHDocVw.AxWebBrowser, the ActiveX wrapper of the Internet Explorer control that
// Windows generates from shdocvw.dll. That control exists only on Windows; this one shows the text of
// the page it navigates to (a local .html file), with the markup taken out, in a read-only text box.
// Only the members 006's SampleInfoForm uses are here.
using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AxSHDocVw
{
    public class AxWebBrowser : TextBox, ISupportInitialize
    {
        public AxWebBrowser()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Vertical;
        }

        public bool RegisterAsBrowser { get; set; }
        public bool RegisterAsDropTarget { get; set; }
        public bool Silent { get; set; }
        public string LocationURL { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// Shows the text of a local page; other addresses are only shown by name.
        /// </summary>
        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            LocationURL = URL;
            if (!File.Exists(URL))
            {
                Text = URL;
                return;
            }
            var html = File.ReadAllText(URL);
            html = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<br\s*/?>|</p>|</h\d>|</li>|</div>", "\r\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<[^>]+>", "");
            Text = System.Net.WebUtility.HtmlDecode(html).Trim();
        }
    }

    /// <summary>
    /// Arguments of the browser's BeforeNavigate2 event.
    /// </summary>
    public class DWebBrowserEvents2_BeforeNavigate2Event
    {
        public object uRL;
        public bool cancel;

        public DWebBrowserEvents2_BeforeNavigate2Event(object uRL, bool cancel)
        {
            this.uRL = uRL;
            this.cancel = cancel;
        }
    }
}
