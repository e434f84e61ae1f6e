/*
 * A WinForms visual plugin that also exposes an explicit Release call.
 */
namespace BranoMex.Hydra
{
    public interface ISilverlightVisualPlugin : IWinFormsVisualPlugin
    {
        void Release();
    }
}
