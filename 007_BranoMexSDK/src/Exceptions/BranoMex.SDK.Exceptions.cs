/*
 * Declares four exception types named for JSON, XML-RPC, POST and SOAP, each passing its message
 * straight to the base Exception.
 */
using System;

namespace BranoMex.SDK.Exceptions
{
  public class JsonSerializerException : Exception
  {
    public JsonSerializerException(string message) : base(message) {}
  }

  public class XmlRpcSerializationException : Exception
  {
    /// <summary>
    /// Only this type also has a parameterless constructor, which leaves the base Exception's
    /// default message.
    /// </summary>
    public XmlRpcSerializationException()
    { }
    public XmlRpcSerializationException(string message) : base (message)
    { }
  }
  
  public class PostSerializationException : Exception
  {
    public PostSerializationException(string message) : base (message)
    {}
  }
  
  public class SoapException : Exception
  {
    public SoapException(string message) : base(message)
    {      
    }
  }
}
