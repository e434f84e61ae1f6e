namespace BranoMex.DataAbstract.Server
{
	/// <summary>
	/// The product version named in the design-time type converter references.
	/// </summary>
	internal static class ReleaseInfo
	{
		public const string Version = "1.0.0.0";
	}
}
