/*
 * Turns a string into a repeatable Guid: the seed's ASCII bytes are MD5-hashed and the 16-byte
 * digest becomes the Guid, so equal seeds always give equal Guids.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Server.CodeFirst
{
	sealed class GuidGenerator
	{
		readonly MD5 _hasher;

		public GuidGenerator()
		{
			_hasher = MD5.Create();
		}

		public Guid Generate(string seed)
		{
			var seedBuffer = BinHelpers.StringToBuffer(seed, Encoding.ASCII);
			var hashBuffer = _hasher.ComputeHash(seedBuffer);

			return new Guid(hashBuffer);
		}
	}
}
