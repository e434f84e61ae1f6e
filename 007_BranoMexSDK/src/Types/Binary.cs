/*
 * Wraps an in-memory byte stream with helpers that load it from text or another stream, copy it
 * out, and show it as hex.
 */
using System;
using System.IO;
using System.Text;

using BranoMex.SDK.Helpers;

namespace BranoMex.SDK.Types
{
	[Serializable]
	public class Binary : MemoryStream
	{
		public Binary()
		{ }

		public Binary(byte[] buffer)
			: base(buffer)
		{ }

		public Binary(String buffer)
		{
			this.LoadFromString(buffer);
		}

		public override string ToString()
		{
			return BinHelpers.HexStringFromBuffer(ToArray());
		}

		/// <summary>
		/// Replaces the whole contents with the ASCII bytes of value, then rewinds so the next read
		/// starts at the first byte.
		/// </summary>
		public void LoadFromString(String value)
		{
			byte[] buffer = Encoding.ASCII.GetBytes(value);

			this.SetLength(0);
			this.Write(buffer, 0, buffer.Length);
			this.Seek(0, SeekOrigin.Begin);
		}

		public void LoadFromString(String value, Encoding encoding)
		{
			byte[] buffer = encoding.GetBytes(value);

			this.SetLength(0);
			this.Write(buffer, 0, buffer.Length);
			this.Seek(0, SeekOrigin.Begin);
		}

		public void Write(byte[] buffer, int count)
		{
			this.Write(buffer, 0, count);
		}

		public int Read(byte[] buffer, int count)
		{
			return this.Read(buffer, 0, count);
		}

		/// <summary>
		/// Keeps the existing contents, unlike LoadFromStream, which first truncates them to empty.
		/// </summary>
		public void ReadFromStream(Stream stream)
		{
			StreamHelpers.CopyStreamToStream(stream, this);
		}

		public void ReadFromStream(Stream stream, int count)
		{
			StreamHelpers.CopyStreamToStream(stream, this, count);
		}

		public void LoadFromStream(Stream stream)
		{
			this.SetLength(0);
			StreamHelpers.CopyStreamToStream(stream, this);
		}

		public void LoadFromStream(Stream stream, int count)
		{
			this.SetLength(0);
			StreamHelpers.CopyStreamToStream(stream, this, count);
		}

		/// <summary>
		/// Rewinds first so the whole contents are copied whatever the current position.
		/// </summary>
		public void SaveToStream(Stream stream)
		{
			this.Seek(0, SeekOrigin.Begin);
			StreamHelpers.CopyStreamToStream(this, stream);
		}
	}
}
