namespace BranoMex.DataAbstract.Server
{
	/// <summary>
	/// Helpers the server code calls in the form newer frameworks offer: string tests with one
	/// character, and an empty array for null.
	/// </summary>
	internal static class Extensions
	{
		public static bool Contains(this string value, char c)
		{
			return value.IndexOf(c) >= 0;
		}

		public static bool StartsWith(this string value, char c)
		{
			return value.Length > 0 && value[0] == c;
		}

		public static bool EndsWith(this string value, char c)
		{
			return value.Length > 0 && value[value.Length - 1] == c;
		}

		public static T[] EmptyIfNull<T>(this T[] array)
		{
			return array ?? new T[0];
		}
	}
}
