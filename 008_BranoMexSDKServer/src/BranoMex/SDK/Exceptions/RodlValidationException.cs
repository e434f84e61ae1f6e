using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Exceptions
{
	/// <summary>
	/// Thrown when a RODL built at run time (code-first services) does not pass validation; Details
	/// holds one text per validation error.
	/// </summary>
	public class RodlValidationException : Exception
	{
		private readonly IList<string> fDetails;

		public RodlValidationException(string message, IList<string> details)
			: base(message)
		{
			fDetails = details ?? new List<string>();
		}

		public IList<string> Details
		{
			get { return fDetails; }
		}
	}
}
