/*
 * Exposes an array type's attributes as indexed names and values, with a count.
 */
namespace BranoMex.SDK
{
	public interface IArrayType
	{
		string GetAttributeName(int index);
		int GetAttributeCount();
		string GetAttributeValue(int index);
	}
}
