namespace BranoMex.Hydra
{
    /// <summary>
    /// Marks a class as a Hydra plugin. A licensed IPlugin counts only the licence saved in its
    /// own assembly.
    /// </summary>
    public interface IPlugin
    {
    }
}
