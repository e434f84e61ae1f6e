using System;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using BranoMex.InternetPack;
using System.Security;

namespace BranoMex.SDK.Server {
/// <summary>
/// Packet kind bytes for the Super channel protocol.
/// </summary>
static class SuperHttpPackageKind {
    public const byte Hello = 0x00;
    public const byte Goodbye = 0x01;
    public const byte Package = 0x02;
    public const byte Error = 0x03;
    /// <summary>
    /// The Error_ values reuse 0x00 to 0x02, so they overlap Hello, Goodbye and Package. They are a
    /// separate set of codes and must not be checked with IsValidKind.
    /// </summary>
    public const byte Error_InvalidClientId = 0x00;
    public const byte Error_QueueFull = 0x01;
    public const byte Error_UnknownOption = 0x02;
    public const byte Options = 0x04;
    public const byte AsyncWait = 0x05;

    /// <summary>
    /// Accepts only 0x00 through AsyncWait. A new kind must take the next value after AsyncWait, or
    /// this upper bound must change with it.
    /// </summary>
    public static bool IsValidKind(byte kind) {
        if (kind >= Hello && kind <= AsyncWait)
            return true;
        return false;
    }
}

/// <summary>
/// Async TCP server owned by one channel. Each accepted connection is handled by the worker type
/// returned below.
/// </summary>
public class SuperTcpServer : AsyncServer {
    readonly SuperTcpServerChannel fOwner;

    public SuperTcpServer(SuperTcpServerChannel owner) {
      fOwner = owner;
    }

    public SuperTcpServerChannel Owner {
      get {
        return fOwner;
      }
    }

    /// <summary>
    /// The base server creates workers from this type, so the type must stay compatible with what
    /// AsyncServer expects.
    /// </summary>
    public override Type GetWorkerClass() {
      return typeof(SuperTcpServerChannelWorker);
    }
}
}
