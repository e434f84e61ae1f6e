/*
 * Bridges a Connection's byte counters to the channel's transfer-progress event. A subclass hooks
 * a connection before use and unhooks it after. Each send or receive notification reports that
 * connection's running total for its direction. Hooking is skipped when nobody listens for
 * progress.
 */
using System;
using BranoMex.InternetPack;

namespace BranoMex.SDK
{
  public abstract class IpClientChannel : ClientChannel
  {
    protected void HookUpConnectionEvents(Connection connection)
    {
      if (!HasOnTransferProgress)
        return;
      connection.OnBytesSent += OnBytesSent;
      connection.OnBytesReceived += OnBytesReceived;
      connection.ResetStatistics();
    }

    protected void UnhookConnectionEvents(Connection connection)
    {
      connection.OnBytesSent -= OnBytesSent;
      connection.OnBytesReceived -= OnBytesReceived;
      connection.ResetStatistics();
    }

    protected void OnBytesSent(object sender, EventArgs e)
    {
      TriggerOnTransferProgress(TransferDirection.Send, ((Connection)sender).BytesSent);
    }

    protected void OnBytesReceived(object sender, EventArgs e)
    {
      TriggerOnTransferProgress(TransferDirection.Receive, ((Connection)sender).BytesReceived);
    }
  }
}
