/*
 * Turns connection pooling on or off by setting or clearing the client's connection pool.
 */
using System.ComponentModel;
using BranoMex.SDK;

using BranoMex.SDK.Helpers;
using BranoMex.InternetPack;


namespace BranoMex.SDK
{
	public class TcpClient : Client
	{
		[Category("Http")]
		[DefaultValue(false)]
		public bool UseConnectionPooling
		{
			get { return this.ConnectionPool != null; }
			set
			{
				// Enabling keeps any existing pool; only a missing one gets the default.
				if (!value)
					this.ConnectionPool = null;
				else if (this.ConnectionPool == null)
					this.ConnectionPool = this.GetDefaultConnectionPool();
			}
		}
	}
}
