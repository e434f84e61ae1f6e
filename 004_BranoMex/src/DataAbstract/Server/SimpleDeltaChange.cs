/*
 * Serializable record of a change to one row: old and new values as string arrays, an error
 * message and a SimpleDataMode. Every setter stores its value and raises a change notification
 * carrying the property's name. ReadComplex and WriteComplex move the four fields in declared
 * order (OldValues, NewValues, Error, Mode) when the serializer records strict order, and in
 * alphabetical order (Error, Mode, NewValues, OldValues) otherwise. SimpleDeltaChange_Activator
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
	Remotable( ActivatorClass=typeof(SimpleDeltaChange_Activator) ) 
	]
	public class SimpleDeltaChange : BranoMex.SDK.Types.ComplexType
	{
			/// <summary>
			/// Holds values as strings only; nothing in this class ties their positions to any list
			/// of field names.
			/// </summary>
			private String[] ___OldValues;
		   	private String[] ___NewValues;
		   	private String ___Error;
		   	/// <summary>
		   	/// The mode is stored as the SimpleDataMode enum and is serialized in the default
		   	/// format.
		   	/// </summary>
		   	private SimpleDataMode ___Mode;
		
			/// <summary>
			/// Replacing the array raises one notification; writing into an element of the existing
			/// array raises none.
			/// </summary>
			private void set__OldValues(String[] ___value___)
			{
				___OldValues = ___value___;
				TriggerPropertyChanged("OldValues");
			}
	
			private void set__NewValues(String[] ___value___)
			{
				___NewValues = ___value___;
				TriggerPropertyChanged("NewValues");
			}
	
			private void set__Error(String ___value___)
			{
				___Error = ___value___;
				TriggerPropertyChanged("Error");
			}
	
			private void set__Mode(SimpleDataMode ___value___)
			{
				___Mode = ___value___;
				TriggerPropertyChanged("Mode");
			}
	
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String[] OldValues
			{
				get { return ___OldValues; }
				set { set__OldValues(value); }
			}
	
			/// <summary>
			/// NewValues and OldValues stream each element as UTF-8, just as the single Error
			/// string does.
			/// </summary>
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String[] NewValues
			{
				get { return ___NewValues; }
				set { set__NewValues(value); }
			}
	
			[ StreamAs( StreamingFormat.Utf8String ) ]
			public virtual String Error
			{
				get { return ___Error; }
				set { set__Error(value); }
			}
	
			public virtual SimpleDataMode Mode
			{
				get { return ___Mode; }
				set { set__Mode(value); }
			}
	 	
	  		public override void ReadComplex(Serializer serializer)
		  	{
		  		// Strict order reads OldValues, NewValues, Error, Mode exactly as they are
		  		// declared.
		  		if (serializer.RecordStrictOrder)
		  		{
				OldValues = (String[])serializer.Read("OldValues", typeof(String[]),StreamingFormat.Utf8String);
				NewValues = (String[])serializer.Read("NewValues", typeof(String[]),StreamingFormat.Utf8String);
				Error = serializer.ReadUtf8String("Error");
				Mode = (SimpleDataMode)serializer.Read("Mode", typeof(SimpleDataMode),StreamingFormat.Default);
		}
		  		else
		  		{
				// The non-strict branch reads in alphabetical order, so Error comes first and
				// OldValues last.
				Error = serializer.ReadUtf8String("Error");
				Mode = (SimpleDataMode)serializer.Read("Mode", typeof(SimpleDataMode),StreamingFormat.Default);
				NewValues = (String[])serializer.Read("NewValues", typeof(String[]),StreamingFormat.Utf8String);
				OldValues = (String[])serializer.Read("OldValues", typeof(String[]),StreamingFormat.Utf8String);
		}
		 }
	
		 /// <summary>
		 /// Both branches must keep the same order as their counterparts in ReadComplex; any
		 /// mismatch assigns values to the wrong fields.
		 /// </summary>
		 public override void WriteComplex(Serializer serializer)
		 {
		  		if (serializer.RecordStrictOrder)
		  		{
				serializer.Write("OldValues", OldValues, typeof(String[]),StreamingFormat.Utf8String);
				serializer.Write("NewValues", NewValues, typeof(String[]),StreamingFormat.Utf8String);
				serializer.WriteUtf8String("Error", Error );
				serializer.Write("Mode", Mode, typeof(SimpleDataMode),StreamingFormat.Default);
		}
		  		else
		  		{
				serializer.WriteUtf8String("Error", Error );
				serializer.Write("Mode", Mode, typeof(SimpleDataMode),StreamingFormat.Default);
				serializer.Write("NewValues", NewValues, typeof(String[]),StreamingFormat.Utf8String);
				serializer.Write("OldValues", OldValues, typeof(String[]),StreamingFormat.Utf8String);
		}
		}
	}
	
	[ Obfuscation( Exclude = true, ApplyToMembers = false ) ]
	public class SimpleDeltaChange_Activator : BranoMex.SDK.ITypeActivator
	{
		public object CreateInstance()
		{
			// Returns a change with null arrays and error and Mode at its enum default.
			return new SimpleDeltaChange();
		}
	}
}
