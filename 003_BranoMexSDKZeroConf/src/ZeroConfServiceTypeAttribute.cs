using System;

namespace BranoMex.SDK.ZeroConf
{
	/// <summary>
	/// Marks an exported type of the server program whose service type, such as "_myservice._tcp",
	/// ZeroConfRegistration announces while the server channel is open.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
	public class ZeroConfServiceTypeAttribute : Attribute
	{
		private readonly string fType;

		public ZeroConfServiceTypeAttribute(string type)
		{
			fType = type;
		}

		public string Type { get { return fType; } }
	}
}
