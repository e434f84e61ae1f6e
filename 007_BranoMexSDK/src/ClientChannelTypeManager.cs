using System;

namespace BranoMex.SDK
{
	/// <summary>
	/// Manages a reflection indexed list of Client Channels for discovery by user code
	/// </summary>
	public static class ClientChannelTypeManager
	{

		/// <summary>
		/// Creates an instance of the Client Channel that was registered for the protocol.
		/// <para>See <see cref="ChannelProtocolAttribute"/>.</para>
		/// </summary>
		/// <param name="protocol">The protocol</param>
		/// <returns></returns>
		public static IClientChannel CreateClientChannelForProtocol(string protocol)
		{
			// The protocol is matched against each registered ChannelProtocolAttribute's Protocol
			// value.
			Type type = TypeManager.FindAliasedType<ChannelProtocolAttribute>
				(protocol, AliasResolver);

			if (type == null)
				throw new Exception("No client channel registered for the requested protocol: " + protocol);

			// "as" yields null for a registered type that does not implement IClientChannel, which
			// is reported below instead of failing with a cast error.
			var retval = Activator.CreateInstance(type) as IClientChannel;
			if (retval == null)
				throw new Exception(
					String.Format("Type '{0}' registered for protocol '{1}' is not a Client Channel",
						type.Name, protocol)
				);

			return retval;
		}

		static string AliasResolver(Type type, ChannelProtocolAttribute aliasAttribute)
		{
			return aliasAttribute.Protocol;
		}

		/// <summary>
		/// Override the registered Client Channel type with a user-defined type
		/// </summary>
		/// <param name="protocol">The ChannelProtocol to overwrite</param>
		/// <param name="type"> The channel to instantiate for the protocol</param>
		public static void OverrideClientChannelForProtocol(string protocol, Type type)
		{
			// Later calls to CreateClientChannelForProtocol for this protocol create the given
			// type.
			TypeManager.OverrideAliasedType(protocol, type);
		}

		/// <summary>
		/// Determines if the uri protocol prefix is one of the well known protocols.
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		public static bool IsWellKnownUriProtocol(String uri) {
			// Null or empty is never a known protocol.
			if (String.IsNullOrEmpty(uri))
				return false;

			uri = uri.ToLower(System.Globalization.CultureInfo.InvariantCulture);

			return
				uri.StartsWith("http://", StringComparison.Ordinal) ||
				uri.StartsWith("https://", StringComparison.Ordinal) ||
				uri.StartsWith("superhttp://", StringComparison.Ordinal) ||
				uri.StartsWith("superhttps://", StringComparison.Ordinal) ||
				uri.StartsWith("tcp://", StringComparison.Ordinal) ||
				uri.StartsWith("tcps://", StringComparison.Ordinal) ||
				uri.StartsWith("supertcp://", StringComparison.Ordinal) ||
				uri.StartsWith("supertcps://", StringComparison.Ordinal) ||
				uri.StartsWith("namedpipe://", StringComparison.Ordinal);
		}
	}
}
