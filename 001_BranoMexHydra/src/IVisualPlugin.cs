/*
 * Minimal visual plugin contract: a visibility flag plus Show and Hide.
 */
using System.Windows.Forms;

namespace BranoMex.Hydra
{
	public interface IVisualPlugin : IPlugin
	{
		bool Visible{ get; set; }
		void Hide();
		void Show();
	}
}
