/*
 * A visual plugin that is embedded under a parent WinForms Control.
 */
using System.Windows.Forms;

namespace BranoMex.Hydra
{
    public interface IWinFormsVisualPlugin : IVisualPlugin
    {
        void ShowParented(System.Windows.Forms.Control parent);
    }
}
