/*
 * Carries one stored user session as a remotable complex type: an identifier, its creation and
 * last-access times, and a Binary blob holding the session's values. The activator class at the
 * bottom creates blank instances, and ReadComplex and WriteComplex move the four fields through a
 * Serializer by name. MasterServerSessionManager rewinds Data and passes it to
 * MasterServerSession.LoadFromStream to rebuild the session's values.
 */
using System;
using BranoMex.SDK;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Server.MasterServer
{
	[BranoMex.SDK.Remotable(ActivatorClass = typeof(TROUserSession_Activator))]
	public class TROUserSession : ComplexType
	{
		#region SessionID
		private String __SessionID = default (String);
		/// <summary>
		/// StreamAs marks SessionID for the AnsiString format, matching the ReadAnsiString and
		/// WriteAnsiString calls below.
		/// </summary>
		[BranoMex.SDK.StreamAs(StreamingFormat.AnsiString)]
		public virtual String SessionID
		{
			get { return __SessionID; }
			set { __SessionID = value;}
		}
		#endregion

		#region Created
		private DateTime __Created = default (DateTime);
		public virtual DateTime Created
		{
			get { return __Created; }
			set { __Created = value;}
		}
		#endregion

		#region LastAccessed
		private DateTime __LastAccessed = default (DateTime);
		public virtual DateTime LastAccessed
		{
			get { return __LastAccessed; }
			set { __LastAccessed = value;}
		}
		#endregion

		#region Data
		private BranoMex.SDK.Types.Binary __Data = default (BranoMex.SDK.Types.Binary);
		public virtual BranoMex.SDK.Types.Binary Data
		{
			get { return __Data; }
			set { __Data = value;}
		}
		#endregion

		#region overriden methods
		public override void ReadComplex(Serializer aSerializer)
		{
			// Strict order follows declaration order. Otherwise the fields go alphabetically
			// (Created, Data, LastAccessed, SessionID). Each branch here must mirror the same
			// branch in WriteComplex, or values are read into the wrong fields.
			if (aSerializer.RecordStrictOrder)
			{
				SessionID = aSerializer.ReadAnsiString("SessionID");
				Created = aSerializer.ReadDateTime("Created");
				LastAccessed = aSerializer.ReadDateTime("LastAccessed");
				// Data goes through the generic Read with the Native format and is cast back to
				// Binary; WriteComplex uses the matching generic Write.
				Data = (BranoMex.SDK.Types.Binary)aSerializer.Read("Data", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Native);
			}
			else
			{
				Created = aSerializer.ReadDateTime("Created");
				Data = (BranoMex.SDK.Types.Binary)aSerializer.Read("Data", typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Native);
				LastAccessed = aSerializer.ReadDateTime("LastAccessed");
				SessionID = aSerializer.ReadAnsiString("SessionID");
			}
		}
		
		public override void WriteComplex(Serializer aSerializer)
		{
			if (aSerializer.RecordStrictOrder)
			{
				aSerializer.WriteAnsiString("SessionID", SessionID);
				aSerializer.WriteDateTime("Created", Created);
				aSerializer.WriteDateTime("LastAccessed", LastAccessed);
				aSerializer.Write("Data", Data, typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Native);
			}
			else
			{
				aSerializer.WriteDateTime("Created", Created);
				aSerializer.Write("Data", Data, typeof(BranoMex.SDK.Types.Binary), StreamingFormat.Native);
				aSerializer.WriteDateTime("LastAccessed", LastAccessed);
				aSerializer.WriteAnsiString("SessionID", SessionID);
			}
		}
		#endregion
	}

	#region helper type TROUserSession_Activator
	[BranoMex.SDK.Activator]
	public class TROUserSession_Activator : TypeActivator
	{
		#region CreateInstance
		public override Object CreateInstance()
		{
			return new TROUserSession();
		}
		#endregion
	}
	#endregion
}
