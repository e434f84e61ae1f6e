/*
 * Serializable tabular result made of a table name, an array of SimpleFieldInfo column
 * descriptions and a jagged array of string cells. Setters store the value and raise a change
 * notification named after the property. ReadComplex and WriteComplex transfer the three fields in
 * declared order when the serializer records strict order, and in alphabetical order (Data,
 * FieldInfo, TableName) otherwise. SimpleDataResult_Activator supplies empty instances.
 */
using System;
using BranoMex.SDK;
using System.Reflection;
using BranoMex.SDK.Types;

namespace BranoMex.DataAbstract.Server
{
	[Serializable]
	[ Obfuscation(Exclude = true), 
	Remotable( ActivatorClass=typeof(SimpleDataResult_Activator) ) 
	]
	public class SimpleDataResult : BranoMex.SDK.Types.ComplexType
	{
			private String ___TableName;
		   	private SimpleFieldInfo[] ___FieldInfo;
		   	/// <summary>
		   	/// Every cell is held as a string, and rows may differ in length because the array is
		   	/// jagged.
		   	/// </summary>
		   	private String[][] ___Data;
		
			private void set__TableName(String ___value___)
			{
				___TableName = ___value___;
				TriggerPropertyChanged("TableName");
			}
	
			private void set__FieldInfo(SimpleFieldInfo[] ___value___)
			{
				___FieldInfo = ___value___;
				// The whole array reference is replaced and one notification is raised; changing
				// an element in place raises none.
				TriggerPropertyChanged("FieldInfo");
			}
	
			private void set__Data(String[][] ___value___)
			{
				___Data = ___value___;
				TriggerPropertyChanged("Data");
			}
	
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String TableName
			{
				get { return ___TableName; }
				set { set__TableName(value); }
			}
	
			public virtual SimpleFieldInfo[] FieldInfo
			{
				get { return ___FieldInfo; }
				set { set__FieldInfo(value); }
			}
	
			/// <summary>
			/// The UTF-8 format applies to every string inside the jagged array.
			/// </summary>
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String[][] Data
			{
				get { return ___Data; }
				set { set__Data(value); }
			}
	 	
	  		public override void ReadComplex(Serializer serializer)
		  	{
		  		// Strict order follows the declaration, TableName then FieldInfo then Data; the
		  		// non-strict branch reverses it into alphabetical order.
		  		if (serializer.RecordStrictOrder)
		  		{
				TableName = serializer.ReadUtf8String("TableName");
				// FieldInfo uses the default format, so each element is handled by
				// SimpleFieldInfo's own ReadComplex.
				FieldInfo = (SimpleFieldInfo[])serializer.Read("FieldInfo", typeof(SimpleFieldInfo[]),StreamingFormat.Default);
				Data = (String[][])serializer.Read("Data", typeof(String[][]),StreamingFormat.Utf8String);
		}
		  		else
		  		{
				Data = (String[][])serializer.Read("Data", typeof(String[][]),StreamingFormat.Utf8String);
				FieldInfo = (SimpleFieldInfo[])serializer.Read("FieldInfo", typeof(SimpleFieldInfo[]),StreamingFormat.Default);
				TableName = serializer.ReadUtf8String("TableName");
		}
		 }
	
		 /// <summary>
		 /// Each branch here must list fields in the same order as the matching branch of
		 /// ReadComplex, or values land in the wrong fields.
		 /// </summary>
		 public override void WriteComplex(Serializer serializer)
		 {
		  		if (serializer.RecordStrictOrder)
		  		{
				serializer.WriteUtf8String("TableName", TableName );
				serializer.Write("FieldInfo", FieldInfo, typeof(SimpleFieldInfo[]),StreamingFormat.Default);
				serializer.Write("Data", Data, typeof(String[][]),StreamingFormat.Utf8String);
		}
		  		else
		  		{
				serializer.Write("Data", Data, typeof(String[][]),StreamingFormat.Utf8String);
				serializer.Write("FieldInfo", FieldInfo, typeof(SimpleFieldInfo[]),StreamingFormat.Default);
				serializer.WriteUtf8String("TableName", TableName );
		}
		}
	}
	
	[ Obfuscation( Exclude = true, ApplyToMembers = false ) ]
	public class SimpleDataResult_Activator : BranoMex.SDK.ITypeActivator
	{
		/// <summary>
		/// Returns an empty result whose table name, columns and data are all null.
		/// </summary>
		public object CreateInstance()
		{
			return new SimpleDataResult();
		}
	}
}
