// Stand-in for the maker's licence server, from which the add-ins' licence manager downloads a
// product's licence record (AddinManagement.LicenseManager.DownloadLicense). It listens on this
// machine only and refuses every request: it never hands out a licence.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace IdeHost
{
    public sealed class LicenseServer : IDisposable
    {
        private readonly HttpListener fListener = new HttpListener();
        private readonly Thread fThread;

        public LicenseServer(int aPort)
        {
            Url = "http://127.0.0.1:" + aPort + "/licenses/";
            fListener.Prefixes.Add(Url);
            fListener.Start();
            fThread = new Thread(Serve) { IsBackground = true };
            fThread.Start();
        }

        public string Url { get; private set; }
        public int Refused { get; private set; }

        private void Serve()
        {
            while (fListener.IsListening)
            {
                HttpListenerContext lContext;
                try
                {
                    lContext = fListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Refused++;
                var lBody = Encoding.UTF8.GetBytes("No licence is issued for this request.");
                lContext.Response.StatusCode = 403;
                lContext.Response.ContentType = "text/plain";
                lContext.Response.OutputStream.Write(lBody, 0, lBody.Length);
                lContext.Response.Close();
            }
        }

        public void Dispose()
        {
            fListener.Close();
        }
    }
}
