namespace BranoMex.Hydra.Actions
{
    /// <summary>
    /// An action that a plugin publishes to the host (see ISupportsActions).
    /// </summary>
    public class Action
    {
    }

    public class ActionList
    {
    }

    public class ToolbarList
    {
    }
}
