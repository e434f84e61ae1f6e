/*
 * Serializable batch of row changes for one table: the table name, the list of field names and an
 * array of SimpleDeltaChange rows. Setters store the value and raise a change notification named
 * after the property. With strict ordering the serializer handles TableName, Fields and Rows in
 * declared order; otherwise it uses alphabetical order, Fields, Rows, TableName.
 * SimpleDelta_Activator supplies empty instances.
 */
using System;
using BranoMex.SDK;
using System.Reflection;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
	[Serializable]
	[ Obfuscation(Exclude = true), 
	Remotable( ActivatorClass=typeof(SimpleDelta_Activator) ) 
	]
	public class SimpleDelta : BranoMex.SDK.Types.ComplexType
	{
			private String ___TableName;
		   	private String[] ___Fields;
		   	/// <summary>
		   	/// Each element is a SimpleDeltaChange and is streamed through its own ReadComplex and
		   	/// WriteComplex.
		   	/// </summary>
		   	private SimpleDeltaChange[] ___Rows;
		
			private void set__TableName(String ___value___)
			{
				___TableName = ___value___;
				TriggerPropertyChanged("TableName");
			}
	
			private void set__Fields(String[] ___value___)
			{
				___Fields = ___value___;
				TriggerPropertyChanged("Fields");
			}
	
			private void set__Rows(SimpleDeltaChange[] ___value___)
			{
				___Rows = ___value___;
				TriggerPropertyChanged("Rows");
			}
	
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String TableName
			{
				get { return ___TableName; }
				set { set__TableName(value); }
			}
	
			/// <summary>
			/// Each field name in the array is streamed as a UTF-8 string.
			/// </summary>
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String[] Fields
			{
				get { return ___Fields; }
				set { set__Fields(value); }
			}
	
			public virtual SimpleDeltaChange[] Rows
			{
				get { return ___Rows; }
				set { set__Rows(value); }
			}
	 	
	  		public override void ReadComplex(Serializer serializer)
		  	{
		  		// The strict branch follows declaration order; the other branch is alphabetical,
		  		// which moves TableName to the end.
		  		if (serializer.RecordStrictOrder)
		  		{
				TableName = serializer.ReadUtf8String("TableName");
				Fields = (String[])serializer.Read("Fields", typeof(String[]),StreamingFormat.Utf8String);
				Rows = (SimpleDeltaChange[])serializer.Read("Rows", typeof(SimpleDeltaChange[]),StreamingFormat.Default);
		}
		  		else
		  		{
				Fields = (String[])serializer.Read("Fields", typeof(String[]),StreamingFormat.Utf8String);
				// Rows uses the default format, so element serialization is left to
				// SimpleDeltaChange.
				Rows = (SimpleDeltaChange[])serializer.Read("Rows", typeof(SimpleDeltaChange[]),StreamingFormat.Default);
				TableName = serializer.ReadUtf8String("TableName");
		}
		 }
	
		 /// <summary>
		 /// Write order mirrors the read order branch for branch; a new field needs a matching
		 /// entry in all four blocks.
		 /// </summary>
		 public override void WriteComplex(Serializer serializer)
		 {
		  		if (serializer.RecordStrictOrder)
		  		{
				serializer.WriteUtf8String("TableName", TableName );
				serializer.Write("Fields", Fields, typeof(String[]),StreamingFormat.Utf8String);
				serializer.Write("Rows", Rows, typeof(SimpleDeltaChange[]),StreamingFormat.Default);
		}
		  		else
		  		{
				serializer.Write("Fields", Fields, typeof(String[]),StreamingFormat.Utf8String);
				serializer.Write("Rows", Rows, typeof(SimpleDeltaChange[]),StreamingFormat.Default);
				serializer.WriteUtf8String("TableName", TableName );
		}
		}
	}
	
	[ Obfuscation( Exclude = true, ApplyToMembers = false ) ]
	public class SimpleDelta_Activator : BranoMex.SDK.ITypeActivator
	{
		public object CreateInstance()
		{
			// Returns a delta with no table name, fields or rows set.
			return new SimpleDelta();
		}
	}
}
