/*
 * Serializable record of a single typed parameter: a SimpleDataType, a name and a value kept as a
 * string. Every property setter stores its value and then raises a change notification with the
 * property's name. ReadComplex and WriteComplex move the three fields through a Serializer, and
 * the Remotable attribute names SimpleDataParameter_Activator as the class that supplies new
 * instances.
 */
using System;
using BranoMex.SDK;
using System.Reflection;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
	[Serializable]
	[ Obfuscation(Exclude = true), 
	Remotable( ActivatorClass=typeof(SimpleDataParameter_Activator) ) 
	]
	public class SimpleDataParameter : BranoMex.SDK.Types.ComplexType
	{
			private SimpleDataType ___DataType;
		   	private String ___Name;
		   	private String ___Value;
		
			/// <summary>
			/// The notification is raised on every assignment, even when the value is unchanged,
			/// and deserialization assigns through these setters too.
			/// </summary>
			private void set__DataType(SimpleDataType ___value___)
			{
				___DataType = ___value___;
				TriggerPropertyChanged("DataType");
			}
	
			private void set__Name(String ___value___)
			{
				___Name = ___value___;
				TriggerPropertyChanged("Name");
			}
	
			private void set__Value(String ___value___)
			{
				___Value = ___value___;
				TriggerPropertyChanged("Value");
			}
	
			public virtual SimpleDataType DataType
			{
				get { return ___DataType; }
				set { set__DataType(value); }
			}
	
			/// <summary>
			/// Name and Value are streamed as UTF-8 strings; DataType uses the default format for
			/// its type.
			/// </summary>
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String Name
			{
				get { return ___Name; }
				set { set__Name(value); }
			}
	
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String Value
			{
				get { return ___Value; }
				set { set__Value(value); }
			}
	 	
	  		public override void ReadComplex(Serializer serializer)
		  	{
		  		// The strict and non-strict branches are identical here because the declared order
		  		// DataType, Name, Value is already alphabetical; in the other types the non-strict
		  		// branch lists fields alphabetically.
		  		if (serializer.RecordStrictOrder)
		  		{
				DataType = (SimpleDataType)serializer.Read("DataType", typeof(SimpleDataType),StreamingFormat.Default);
				Name = serializer.ReadUtf8String("Name");
				Value = serializer.ReadUtf8String("Value");
		}
		  		else
		  		{
				DataType = (SimpleDataType)serializer.Read("DataType", typeof(SimpleDataType),StreamingFormat.Default);
				Name = serializer.ReadUtf8String("Name");
				Value = serializer.ReadUtf8String("Value");
		}
		 }
	
		 /// <summary>
		 /// Write order must match the read order of the same branch, so a new field has to be
		 /// added to both branches of both methods.
		 /// </summary>
		 public override void WriteComplex(Serializer serializer)
		 {
		  		if (serializer.RecordStrictOrder)
		  		{
				serializer.Write("DataType", DataType, typeof(SimpleDataType),StreamingFormat.Default);
				serializer.WriteUtf8String("Name", Name );
				serializer.WriteUtf8String("Value", Value );
		}
		  		else
		  		{
				serializer.Write("DataType", DataType, typeof(SimpleDataType),StreamingFormat.Default);
				serializer.WriteUtf8String("Name", Name );
				serializer.WriteUtf8String("Value", Value );
		}
		}
	}
	
	[ Obfuscation( Exclude = true, ApplyToMembers = false ) ]
	public class SimpleDataParameter_Activator : BranoMex.SDK.ITypeActivator
	{
		/// <summary>
		/// Each call returns a new instance with all fields at their defaults.
		/// </summary>
		public object CreateInstance()
		{
			return new SimpleDataParameter();
		}
	}
}
