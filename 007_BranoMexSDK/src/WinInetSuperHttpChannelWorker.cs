/*
 * Carries SuperHttp requests over System.Net HttpWebRequest, creating a new request for each call.
 * The latest request on each side is kept only so CancelRequest can abort it. There are no
 * persistent connections to create or reset, so activation and ResetConnection do nothing.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK
{
  public class WinInetSuperHttpChannelWorker: SuperHttpClientChannelWorker
  {
    private HttpWebRequest _requestDispatch;
    private HttpWebRequest _requestWait;

    protected override void InternalActivate()
    {
    }

    protected override void InternalDeactivate()
    {
      _requestWait = null;
      _requestDispatch = null;
    }

    protected override byte[] DispatchRequest(bool waitingThread, byte[] request, int timeout)
    {
      var httpRequest = (HttpWebRequest)WebRequest.Create(this.TargetUrl);
      httpRequest.KeepAlive = true;
      httpRequest.UserAgent = UserAgent;
      httpRequest.Method = "POST";
      // HttpWebRequest.Timeout is in milliseconds, so the base timeout is passed on unchanged.
      httpRequest.Timeout = timeout;
      httpRequest.AllowAutoRedirect = true;
      httpRequest.ContentType = "application/octet-stream";
      httpRequest.ContentLength = request.Length;
      // Turns off the Expect 100-continue handshake for this host's ServicePoint, so the body is
      // sent without waiting for an interim reply. The setting applies to every request to that
      // ServicePoint.
      httpRequest.ServicePoint.Expect100Continue = false;

      if (waitingThread)
      {
        _requestWait = httpRequest;
      }
      else
      {
        _requestDispatch = httpRequest;
      }

      // Send request
      using (var requestStream = httpRequest.GetRequestStream())
      {
        requestStream.Write(request, 0, request.Length);
      }

      // Get response
      using (var httpResponse = httpRequest.GetResponse())
      {
        using (var responseStream = httpResponse.GetResponseStream())
        {
          using (var memoryStream = new MemoryStream())
          {
            StreamHelpers.CopyStreamToStream(responseStream, memoryStream);
            return memoryStream.ToArray();
          }
        }
      }
    }

    /// <summary>
    /// Aborts both the waiting and the dispatch requests, each in its own try block, so a failure
    /// on one still lets the other be aborted.
    /// </summary>
    protected override void CancelRequest(bool waitingThread)
    {
      if (!waitingThread)
        return;

      try
      {
        if (_requestWait != null)
        {
          _requestWait.Abort();
        }
      }
      catch (Exception)
      {
      }

      try
        {
        if (_requestDispatch != null)
          {
            _requestDispatch.Abort();
          }
        }
      catch (Exception)
      {
      }
    }

    protected override void ResetConnection(bool waiting)
    {
    }
  }
}
