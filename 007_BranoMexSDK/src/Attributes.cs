/*
 * Declares attribute classes that attach metadata to fields, classes, interfaces, enums,
 * assemblies, methods, properties and parameters. Each one only stores the values it is given,
 * either through its constructor or through settable properties used as named arguments; reading
 * them back is left to whatever code inspects these attributes.
 */
using System;

namespace BranoMex.SDK
{
	/// <summary>
	/// Only one is allowed per field and it is not inherited; the public setter lets the
	/// constructor-supplied name be replaced after creation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field,
		AllowMultiple = false, Inherited = false)]
	public sealed class RODLOriginalSOAPNameAttribute : Attribute
	{
		private string fName;

		public RODLOriginalSOAPNameAttribute(string name)
		{
			fName = name;
		}

		public string Name
		{
			get { return fName; }
			set { fName = value; }
		}
	}

	/// <summary>
	/// AllowMultiple is true, so a class can carry several of these, each holding one protocol
	/// string.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class,
		AllowMultiple = true, Inherited = false)]
	public class ChannelProtocolAttribute : Attribute
	{
		private String fProtocol;
		public ChannelProtocolAttribute(string protocol)
		{
			Protocol = protocol;
		}

		public String Protocol
		{
			get { return fProtocol; }
			// The private setter means the protocol is fixed once the constructor has run.
			private set { fProtocol = value; }
		}
	}

	/// <summary>
	/// Has no explicit constructor, so Name and InvokerClass can only be given as named arguments;
	/// both stay null when omitted.
	/// </summary>
	[AttributeUsage(AttributeTargets.Interface,
		AllowMultiple = false, Inherited = true)]
	public class EventSinkAttribute : Attribute
	{
		private string fName;
		private Type fInvokerClass;
		
		public string Name
		{
			get { return fName; }
			set { fName = value; }
		}
		
		public Type InvokerClass
		{
			get { return fInvokerClass; }
			set { fInvokerClass = value; }
		}
	}

	[AttributeUsage(AttributeTargets.Class,
		AllowMultiple = false, Inherited = false)]
	public class MessageAttribute : Attribute
	{
		public MessageAttribute(String dispatcherName)
		{
			DispatcherName = dispatcherName;
		}

		public String DispatcherName { get; private set; }
	}

	/// <summary>
	/// Inherited is true, so classes derived from a marked class also report it; ActivatorClass is
	/// null unless set as a named argument.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum, AllowMultiple = false, Inherited = true)]
	public class RemotableAttribute : Attribute
	{
		public Type ActivatorClass
		{
			get { return fActivatorClass; }
			set { fActivatorClass = value; }
		}

		private Type fActivatorClass;
	}

	/// <summary>
	/// Applies at assembly level, and AllowMultiple lets an assembly carry several name and value
	/// pairs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly,
		AllowMultiple = true, Inherited = false)]
	[Obsolete]
	public class RODLCustomAttribute : Attribute
	{
		private string fName;
		private string fValue;
		
		public RODLCustomAttribute(string name, string value)
		{
			fName = name;
			fValue = value;
		}
		
		public string Name
		{
			get { return fName; }
			set { fName = value; }
		}
		
		public string Value
		{
			get { return fValue; }
			set { fValue = value; }
		}
	}

	/// <summary>
	/// The format passed to the constructor can still be changed later through the StreamingFormat
	/// property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter,
		AllowMultiple = false, Inherited = false)]
	public class StreamAsAttribute : Attribute
	{
		private StreamingFormat fFormat;

		public StreamAsAttribute(StreamingFormat format)
		{
			fFormat = format;
		}
		
		public StreamingFormat StreamingFormat
		{
			get { return fFormat; }
			set { fFormat = value; }
		}
	}
}
