/*
 * Event-argument classes carrying message parameters, exceptions with a retry flag, host names,
 * SOAP fault details and streams. Retry, HostName and both Stream properties have public setters,
 * so event handlers can change them, while the other classes are read-only after construction.
 */
using BranoMex.SDK;
using System;
using System.IO;
using System.Security;
using System.Xml;

namespace BranoMex.SDK
{
  public class MessageParamEventArgs : EventArgs
  {
    private readonly string fName;
    private readonly object fParameter;
    private readonly System.Type fType;
    private readonly StreamingFormat fStreamAs;

    /// <summary>
    /// When no type is given, it is taken from the parameter's runtime type, e.g. ("Count", 5,
    /// null) yields Int32. If both type and parameter are null, Type stays null.
    /// </summary>
    public MessageParamEventArgs(string name, object parameter, System.Type type, StreamingFormat format)
    {
      fName = name;
      fParameter = parameter;
      fStreamAs = format;
      fType = type;

      if (fType == null && parameter != null)
        fType = parameter.GetType();
    }

    public MessageParamEventArgs(string name, object parameter, System.Type type)
      : this(name, parameter, type, StreamingFormat.Default)
    {
    }

    public MessageParamEventArgs(string name, object parameter)
      : this(name, parameter, null, StreamingFormat.Default)
    {
    }

    public string Name
    {
      get { return fName; }
    }

    public object Parameter
    {
      get { return fParameter; }
    }

    public Type Type
    {
      get { return fType; }
    }

    public StreamingFormat StreamAs
    {
      get { return fStreamAs; }
    }
  }

  public class RequestExceptionEventArgs : ExceptionEventArgs
  {
    private bool fRetry;
    public RequestExceptionEventArgs(System.Exception exception) : base(exception)
    {
      // Retry starts false, so nothing is retried unless a handler sets it to true.
      fRetry = false;
    }

    public bool Retry
    {
      get { return fRetry; }
      set { fRetry = value; }
    }
  }

  public class ResolveHostNameEventArgs : EventArgs
  {
    private string fHostName;

    public ResolveHostNameEventArgs(string hostname)
    {
      fHostName = hostname;
    }

    public string HostName
    {
      get { return fHostName; }
      set { fHostName = value; }
    }
  }

  public class SoapFaultEventArgs : EventArgs
  {
    private XmlNode fFaultNode;
    private string fFaultCode;
    private string fFaultActor;
    private string fFaultString;
    private string fFaultDetail;

    /// <summary>
    /// The message argument is stored as FaultString. The private setters are never called here, so
    /// the values stay fixed after construction.
    /// </summary>
    public SoapFaultEventArgs(XmlNode node, string code, string actor, string message, string detail)
    {
      fFaultNode = node;
      fFaultCode = code;
      fFaultActor = actor;
      fFaultString = message;
      fFaultDetail = detail;
    }

    public XmlNode FaultNode
    {
      get { return fFaultNode; }
      private set { fFaultNode = value; }
    }

    public string FaultCode
    {
      get { return fFaultCode; }
      private set { fFaultCode = value; }
    }

    public string FaultActor
    {
      get { return fFaultActor; }
      private set { fFaultActor = value; }
    }

    public string FaultString
    {
      get { return fFaultString; }
      private set { fFaultString = value; }
    }

    public string FaultDetail
    {
      get { return fFaultDetail; }
      private set { fFaultDetail = value; }
    }
  }

  public class StreamEventArgs : EventArgs
  {
    private Stream fStream;

    public StreamEventArgs(Stream stream)
    {
      fStream = stream;
    }

    public Stream Stream
    {
      get { return fStream; }
      set { fStream = value; }
    }
  }

  public class StreamOperationEventArgs : EventArgs
  {
    /// <summary>
    /// Same shape as StreamEventArgs: the stream is held as given and can be replaced through the
    /// setter.
    /// </summary>
    private Stream fStream;
    public StreamOperationEventArgs(Stream stream)
    {
      fStream = stream;
    }

    public Stream Stream
    {
      get { return fStream; }
      set { fStream = value; }
    }
  }
}
