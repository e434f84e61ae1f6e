namespace BranoMex.SDK.Rodl
{
    /// <summary>
    /// Represents a field in a struct.
    /// </summary>
    public class RodlField : RodlTypedEntity
    {
    }
}
