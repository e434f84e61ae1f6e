/*
 * Holds three integer settings, MaxSessions, SessionDuration and MessageDuration, as a remotable
 * complex type that a Serializer reads and writes by field name. The Remotable attribute points to
 * the activator class at the bottom, whose CreateInstance returns a new default instance that
 * ReadComplex can then populate. ReadComplex and WriteComplex must keep matching orders. When the
 * serializer records strict order, the fields go in declaration order; otherwise they go in
 * alphabetical order.
 */
using System;
using BranoMex.SDK.Types;

namespace BranoMex.SDK.Server.MasterServer
{
	[BranoMex.SDK.Remotable(ActivatorClass = typeof(TROSessionManagerConfiguration_Activator))]
	public class TROSessionManagerConfiguration : ComplexType
	{
		#region MaxSessions
		private int __MaxSessions = default (int);
		public virtual int MaxSessions
		{
			get { return __MaxSessions; }
			set { __MaxSessions = value;}
		}
		#endregion

		#region SessionDuration
		private int __SessionDuration = default (int);
		public virtual int SessionDuration
		{
			get { return __SessionDuration; }
			set { __SessionDuration = value;}
		}
		#endregion

		#region MessageDuration
		private int __MessageDuration = default (int);
		public virtual int MessageDuration
		{
			get { return __MessageDuration; }
			set { __MessageDuration = value;}
		}
		#endregion

		#region overriden methods
		public override void ReadComplex(Serializer aSerializer)
		{
			// For example, with strict order off, WriteComplex emits MaxSessions, MessageDuration,
			// SessionDuration, and this branch reads in that same sequence, so each value lands
			// back in the property it came from.
			if (aSerializer.RecordStrictOrder)
			{
				MaxSessions = aSerializer.ReadInt32("MaxSessions");
				SessionDuration = aSerializer.ReadInt32("SessionDuration");
				MessageDuration = aSerializer.ReadInt32("MessageDuration");
			}
			else
			{
				MaxSessions = aSerializer.ReadInt32("MaxSessions");
				MessageDuration = aSerializer.ReadInt32("MessageDuration");
				SessionDuration = aSerializer.ReadInt32("SessionDuration");
			}
		}
		
		public override void WriteComplex(Serializer aSerializer)
		{
			if (aSerializer.RecordStrictOrder)
			{
				aSerializer.WriteInt32("MaxSessions", MaxSessions);
				aSerializer.WriteInt32("SessionDuration", SessionDuration);
				aSerializer.WriteInt32("MessageDuration", MessageDuration);
			}
			else
			{
				aSerializer.WriteInt32("MaxSessions", MaxSessions);
				aSerializer.WriteInt32("MessageDuration", MessageDuration);
				aSerializer.WriteInt32("SessionDuration", SessionDuration);
			}
		}
		#endregion
	}

	#region helper type TROSessionManagerConfiguration_Activator
	[BranoMex.SDK.Activator]
	public class TROSessionManagerConfiguration_Activator : TypeActivator
	{
		#region CreateInstance
		public override Object CreateInstance()
		{
			return new TROSessionManagerConfiguration();
		}
		#endregion
	}
	#endregion
}
