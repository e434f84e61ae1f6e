/*
 * Values that are passed as the flags argument of GetAutomationObject on a Silverlight host.
 */
namespace BranoMex.Hydra
{
    public enum GetAutomationObjectFlag
    {
        Get     = 1,
        Create  = 2
    }
}
