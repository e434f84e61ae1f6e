/*
 * Defines a contract for types that write and read themselves by name through a Serializer.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Timers;

namespace BranoMex.SDK
{
  public interface IROSerializable
  {
    void Write(String name, Serializer serializer);
    void Read(String name, Serializer serializer);
  }
}
