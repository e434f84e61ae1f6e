/*
 * Exception carrying a fixed message that the service instance is not activated.
 */
using System;

namespace BranoMex.SDK.Server
{
	public class ServiceInstanceNotActiveException : Exception
	{
		private const string MESSAGE = "This service instance has not been activated yet.";

		public ServiceInstanceNotActiveException() : base(MESSAGE)
		{
		}
	}
}
