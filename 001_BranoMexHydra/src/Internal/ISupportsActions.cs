/*
 * Contract for an owner of actions, toolbars and an image list that can also invoke a given
 * action.
 */
using System;
using System.Windows.Forms;
using BranoMex.Hydra.Actions;

namespace BranoMex.Hydra.Internal
{
    public interface ISupportsActions
    {
        ActionList Actions { get; }
        ToolbarList Toolbars { get; }
        ImageList Images { get; }

        bool UseLegacyActions { get; }

        void InvokeAction(BranoMex.Hydra.Actions.Action action);
    }
}
