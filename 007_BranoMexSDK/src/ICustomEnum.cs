/*
 * An enum-like value with a type name, settable as either a string or an integer.
 */
namespace BranoMex.SDK
{
	public interface ICustomEnum
	{
		string TypeName{ get; }
		string StringValue { get; set; }
		int IntegerValue { get; set; }
	}
}
