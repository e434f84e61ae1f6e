/*
 * Declares an exception type derived from DAException that adds no state or behavior of its own;
 * each constructor passes its arguments unchanged to the matching base constructor.
 */
namespace BranoMex.DataAbstract.Server
{
	using System.Data.Common;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class DAConfigurationError : DAException
	{
		/// <summary>
		/// Rebuilds the exception from serialized data during deserialization.
		/// </summary>
		protected DAConfigurationError(System.Runtime.Serialization.SerializationInfo aInfo, System.Runtime.Serialization.StreamingContext aContext)
			: base(aInfo, aContext)
		{
		}

		public DAConfigurationError(string aMessage)
			: base(aMessage)
		{
		}

		public DAConfigurationError(string aMessage, bool aFromServer)
			: base(aMessage, aFromServer)
		{
		}

		public DAConfigurationError(string aMessage, object[] aParamList)
			: base(aMessage, aParamList)
		{
		}
	}

}
