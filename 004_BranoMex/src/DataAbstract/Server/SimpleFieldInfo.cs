/*
 * Serializable description of one column: its name, its SimpleDataType and a Hidden flag. Setters
 * store the value and raise a change notification named after the property. ReadComplex and
 * WriteComplex transfer Name, DataType, Hidden in declared order when the serializer records
 * strict order, and DataType, Hidden, Name alphabetically otherwise. SimpleFieldInfo_Activator
 * supplies empty instances.
 */
using System;
using BranoMex.SDK;
using System.Reflection;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
	[Serializable]
	[ Obfuscation(Exclude = true), 
	Remotable( ActivatorClass=typeof(SimpleFieldInfo_Activator) ) 
	]
	public class SimpleFieldInfo : BranoMex.SDK.Types.ComplexType
	{
			private String ___Name;
		   	private SimpleDataType ___DataType;
		   	/// <summary>
		   	/// Hidden defaults to false until it is assigned or read in.
		   	/// </summary>
		   	private Boolean ___Hidden;
		
			private void set__Name(String ___value___)
			{
				___Name = ___value___;
				TriggerPropertyChanged("Name");
			}
	
			private void set__DataType(SimpleDataType ___value___)
			{
				___DataType = ___value___;
				TriggerPropertyChanged("DataType");
			}
	
			private void set__Hidden(Boolean ___value___)
			{
				___Hidden = ___value___;
				TriggerPropertyChanged("Hidden");
			}
	
			/// <summary>
			/// Only Name is streamed as UTF-8; DataType uses the default format and Hidden is read
			/// and written as a Boolean.
			/// </summary>
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String Name
			{
				get { return ___Name; }
				set { set__Name(value); }
			}
	
			public virtual SimpleDataType DataType
			{
				get { return ___DataType; }
				set { set__DataType(value); }
			}
	
			public virtual Boolean Hidden
			{
				get { return ___Hidden; }
				set { set__Hidden(value); }
			}
	 	
	  		public override void ReadComplex(Serializer serializer)
		  	{
		  		// Strict order follows the declaration; the non-strict branch is alphabetical,
		  		// which moves Name from first to last.
		  		if (serializer.RecordStrictOrder)
		  		{
				Name = serializer.ReadUtf8String("Name");
				DataType = (SimpleDataType)serializer.Read("DataType", typeof(SimpleDataType),StreamingFormat.Default);
				Hidden = serializer.ReadBoolean("Hidden");
		}
		  		else
		  		{
				DataType = (SimpleDataType)serializer.Read("DataType", typeof(SimpleDataType),StreamingFormat.Default);
				Hidden = serializer.ReadBoolean("Hidden");
				Name = serializer.ReadUtf8String("Name");
		}
		 }
	
		 /// <summary>
		 /// The write order must match ReadComplex branch for branch, so a new column attribute has
		 /// to go into all four blocks at the right position.
		 /// </summary>
		 public override void WriteComplex(Serializer serializer)
		 {
		  		if (serializer.RecordStrictOrder)
		  		{
				serializer.WriteUtf8String("Name", Name );
				serializer.Write("DataType", DataType, typeof(SimpleDataType),StreamingFormat.Default);
				serializer.WriteBoolean("Hidden", Hidden );
		}
		  		else
		  		{
				serializer.Write("DataType", DataType, typeof(SimpleDataType),StreamingFormat.Default);
				serializer.WriteBoolean("Hidden", Hidden );
				serializer.WriteUtf8String("Name", Name );
		}
		}
	}
	
	[ Obfuscation( Exclude = true, ApplyToMembers = false ) ]
	public class SimpleFieldInfo_Activator : BranoMex.SDK.ITypeActivator
	{
		public object CreateInstance()
		{
			// Returns a column description with a null name, DataType at its enum default and
			// Hidden false.
			return new SimpleFieldInfo();
		}
	}
}
