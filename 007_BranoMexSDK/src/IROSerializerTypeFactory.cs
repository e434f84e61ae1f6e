namespace BranoMex.SDK {
  using BranoMex.SDK.Types;

  /// <summary>
  /// A factory interface for custom types used by serializers
  /// </summary>
  public interface IROSerializerTypeFactory {
    /// <summary>
    /// Creates a new instance of an <code>ICustomEnum</code> class
    /// </summary>
    /// <returns></returns>
    ICustomEnum CreateEnum();
    /// <summary>
    /// Creates a new instance of an <code>ICustomArrayType</code> class
    /// </summary>
    /// <returns></returns>
    ICustomArrayType CreateArray();
    /// <summary>
    /// Creates a new instance of an <code>ComplexType</code> class
    /// </summary>
    /// <returns></returns>
    ComplexType CreateComplex(string name);
  }
}
