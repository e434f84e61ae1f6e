using System;
using System.ComponentModel;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using BranoMex.Hydra;
using BranoMex.Hydra.CrossPlatform;

namespace BranoMex.Hydra.WPF {
    /// <summary>
    /// The state that VisualPlugin (Internal/VisualPlugin.cs) keeps, and the IVisualPlugin members
    /// that a managed host calls.
    /// </summary>
    public partial class VisualPlugin {
        #region Fields
        /// <summary>
        /// The reply of a FireMonkey host to message 1029 (HM_QUERYFIREMONKEY); other windows answer 0.
        /// </summary>
        private static readonly IntPtr FMX_HOST = (IntPtr)1;

        private IntPtr fParentHandle;
        private License fLicense;
        private IHYCrossPlatformHost fHost;
        private ElementHost fWinFormsHost;
        private bool fVisible;
        private bool fFadeOnShow;
        private int fFadeDuration;
        private bool fUnmanagedHost;
        private bool fFireMonkeyHost;
        private int fInstanceID;
        private IKeyboardInputSink fSink;
        private bool LastControlReached;
        #endregion

        /// <summary>
        /// SetFocus is implemented explicitly on IHYCrossPlatformVisualPlugin, so it can only be
        /// reached through a cast to that interface; this wrapper lets the class call it by name.
        /// </summary>
        private void IHYCrossPlatformVisualPlugin_SetFocus() {
            ((IHYCrossPlatformVisualPlugin)this).SetFocus();
        }

        private bool SelectEntryControl(bool forward) {
            return ((IHYCrossPlatformVisualPlugin)this).SelectEntryControl(forward);
        }

        #region IVisualPlugin Members
        /// <summary>
        /// Both accessors forward to get_Visible and set_Visible, so a managed host sees the same
        /// visibility state as every other caller.
        /// </summary>
        bool IVisualPlugin.Visible {
            get { return this.get_Visible(); }
            set { this.set_Visible(value); }
        }

        /// <summary>
        /// Show and Hide for a managed host add nothing of their own; they run the cross-platform
        /// implementations.
        /// </summary>
        void IVisualPlugin.Show() {
            this.IHYCrossPlatformVisualPlugin_Show();
        }

        void IVisualPlugin.Hide() {
            this.IHYCrossPlatformVisualPlugin_Hide();
        }
        #endregion
    }
}
