/*
 * Hosts a WPF user control as a plugin that can be shown inside three kinds of parent: a native
 * window handle, a Windows Forms control, or a WPF element. For the first two, the control is
 * wrapped in a lazily created ElementHost that fills its parent, while the WPF path adds the
 * control directly and disposes any wrapper. Each ShowParented variant can fade opacity from 0 to
 * 1 and marks the plugin visible, and later Show and Hide requests act on the same wrapper. Tab
 * navigation is tried in stages: TabKeyPressed subscribers, then WPF focus traversal, then a
 * message to the native parent. Unloading disposes the wrapper, so a later access to WinformHost
 * builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.ComponentModel.Design;
using System.Reflection;
using BranoMex.Hydra;
using BranoMex.Hydra.CrossPlatform;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Input;

namespace BranoMex.Hydra.WPF
{
    [NeedsManagedWrapperAttribute(typeof(Internal.VisualPluginWrapper))]
    [VisualPluginAttribute()]
    [PluginAttribute]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [LicenseProvider(typeof(BranoMex.Hydra.Internal.ROLicenseProvider))] 
    public class VisualPlugin : System.Windows.Controls.UserControl, IBasePlugin, IPlugin, IWinFormsVisualPlugin, IWPFVisualPlugin, IHYCrossPlatformVisualPlugin, IHYCrossPlatformVisualPluginEx, IKeyboardInputSite
    {
        #region Fields
        /// <summary>
        /// Native parent window that receives the numbered messages sent below; only the
        /// handle-based ShowParented sets it, and the WinForms and WPF paths reset it to
        /// IntPtr.Zero.
        /// </summary>
        private IntPtr fParentHandle;
        private System.ComponentModel.License fLicense;
        internal IHYCrossPlatformHost fHost;
        private ElementHost fWinformHost;
        private HostChangedEventHandler fHostChanged;
        private TabKeyPressedEventHandler fTabKeyPressed;
        private bool fVisible;
        private bool fFadeOnShow = true;
        private int fFadeDuration = 250;
        private bool fUnmanagedHost = true;
        private bool fFireMonkeyHost = false;
        /// <summary>
        /// Taken once per instance at construction from PluginServices and exposed read-only as
        /// InstanceID.
        /// </summary>
        private int fID = BranoMex.Hydra.Internal.PluginServices.GetNextID();
        private IKeyboardInputSink fSink;
        #endregion
        #region Properties
        protected BranoMex.Hydra.CrossPlatform.IHYCrossPlatformHost Host {
            get {
                return fHost;
            }
            // Every assignment raises HostChanged with the new value, even when the same host is
            // assigned again.
            set {
                fHost = value;
                if (fHostChanged != null)
                    fHostChanged(this, new BranoMex.Hydra.WPF.HostChangedEventArgs(value));
            }
        }
        protected int InstanceID
        {
            get
            {
                return fID;
            }
        }

        /// <summary>
        /// The handle and WinForms ShowParented paths both go through this getter, while Unloaded
        /// and the WPF path set the field back to null.
        /// </summary>
        protected ElementHost WinformHost {
            get {
                if (fWinformHost == null) {
                    fWinformHost = new ElementHost();
                    fWinformHost.Dock = DockStyle.Fill;
                    fWinformHost.Child = this;
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                }
                return fWinformHost;
            }
        }

        public bool FadeOnShow
        {
            get
            {
                return fFadeOnShow;
            }
            set
            {
                fFadeOnShow = value;
            }
        }

        /// <summary>
        /// Milliseconds used for both fade-in and fade-out; the default 250 gives a quarter-second
        /// animation.
        /// </summary>
        public int FadeDuration
        {
            get
            {
                return fFadeDuration;
            }
            set
            {
                fFadeDuration = value;
            }
        }
        /// <summary>
        /// Setting the current value again does nothing; otherwise the request goes to the Show or
        /// Hide routine, which in turn does nothing until a WinForms host exists.
        /// </summary>
        bool Visible {
            get {
                return fVisible;
            }
            set {
                if (value != fVisible) {
                    if (value)
                        IHYCrossPlatformVisualPlugin_Show();
                    else
                        IHYCrossPlatformVisualPlugin_Hide();
                }
            }
        }
        #endregion
        #region Events
        public event HostChangedEventHandler HostChanged {
            add {
                fHostChanged = Delegate.Combine(fHostChanged, value) as HostChangedEventHandler;
            }
            remove {
                fHostChanged = Delegate.Remove(fHostChanged, value) as HostChangedEventHandler;
            }
        }
        [System.ComponentModel.Category("Key")]
        public event TabKeyPressedEventHandler TabKeyPressed {
            add {
                fTabKeyPressed = Delegate.Combine(fTabKeyPressed, value) as TabKeyPressedEventHandler;
            }
            remove {
                fTabKeyPressed = Delegate.Remove(fTabKeyPressed, value) as TabKeyPressedEventHandler;
            }
        }
        #endregion
        #region Constructror
        public VisualPlugin()
        {
            // LicenseManager.Validate throws when no valid license is found, so construction fails
            // at run time without one; in the designer the check is skipped and fLicense stays
            // null.
            if (!DesignerProperties.GetIsInDesignMode(this))
                fLicense = System.ComponentModel.LicenseManager.Validate(typeof(VisualPlugin), this);

            this.Unloaded += new System.Windows.RoutedEventHandler(OnPluginUnloaded);
            this.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(OnGotKeyboardFocus);

            fFireMonkeyHost = false;
        }
        #endregion
        #region Private
        /// <summary>
        /// Runs when a fade started by Show or Hide finishes and applies the current fVisible
        /// rather than that animation's direction, so if Hide follows Show before the fade ends,
        /// the last request decides whether the host stays visible.
        /// </summary>
        private void OnFadeInCompleted(object sender, EventArgs e) {
            if (fWinformHost != null)
                fWinformHost.Visible = fVisible;
        }

        /// <summary>
        /// Detaches and disposes the wrapper so that the next WinformHost access creates a new one.
        /// </summary>
        private void OnPluginUnloaded(object sender, System.Windows.RoutedEventArgs e) {
            if (fWinformHost != null) {
                fWinformHost.Child = null;
                fWinformHost.Parent = null;
                fWinformHost.Dispose();
                fWinformHost = null;
            }
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Tells the native parent via message 1026 that focus entered the plugin; after the
            // WinForms or WPF paths fParentHandle is IntPtr.Zero.
            if (fUnmanagedHost)
                BranoMex.Hydra.Internal.UnsafeNativeMethods.SendMessage(fParentHandle, 1026, 0, 0);
        }
        #endregion
        #region IKeyboardInputSite
        void IKeyboardInputSite.Unregister() {
        }

        bool LastControlReached = false;
        /// <summary>
        /// Reached through the keyboard site installed in the handle-based ShowParented when
        /// traversal runs past the last tab stop; the flag lets ChildSelectNextControl report the
        /// move as unhandled so the Tab goes on to the parent.
        /// </summary>
        Boolean IKeyboardInputSite.OnNoMoreTabStops(TraversalRequest request)
        {
            LastControlReached = true;
            return false;
        }

        System.Windows.Interop.IKeyboardInputSink IKeyboardInputSite.Sink {
            get { return fSink; }
        }

        #endregion
        #region IHYCrossPlatformVisualPlugin
        private void IHYCrossPlatformVisualPlugin_Show() {
            if ((fWinformHost != null) && (!fVisible)) {
                fVisible = true;
                if (fFadeOnShow) {
                    // With fading, the host is shown before the 0 to 1 animation so the fade can
                    // be seen; OnFadeInCompleted then reapplies the visible state.
                    fWinformHost.Show();
                    DoubleAnimation xAni = new DoubleAnimation(0, 1, new Duration(new TimeSpan(0, 0, 0, 0, fFadeDuration)));
                    xAni.Completed += OnFadeInCompleted;
                    BeginAnimation(System.Windows.UIElement.OpacityProperty, xAni);
                }
                else
                    fWinformHost.Show();
            }
        }

        private void IHYCrossPlatformVisualPlugin_Hide() {
            if ((fWinformHost != null) && (fVisible)) {
                fVisible = false;
                // The host is not hidden at once here; because fVisible is already false,
                // OnFadeInCompleted hides it once opacity reaches 0.
                if (fFadeOnShow) {
                    DoubleAnimation xAni = new DoubleAnimation(1,0 , new Duration(new TimeSpan(0, 0, 0, 0, fFadeDuration)));
                    xAni.Completed += OnFadeInCompleted;
                    BeginAnimation(System.Windows.UIElement.OpacityProperty, xAni );
                }
                else
                    fWinformHost.Hide();
            }
        }

        void IHYCrossPlatformVisualPlugin.ShowParented(IntPtr aParentHandle) {
            fParentHandle = aParentHandle;
            // Opacity is zeroed before the host appears so the control is not drawn fully opaque
            // ahead of the fade.
            if (fFadeOnShow)
                this.Opacity = 0;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            WinformHost.Show();
            // Reparents the ElementHost's native window into the given handle; reading
            // WinformHost.Handle creates that window if it does not exist yet.
            BranoMex.Hydra.Internal.UnsafeNativeMethods.SetParent(WinformHost.Handle, aParentHandle);

            // In this path fVisible becomes true whether or not fading is on.
            if (fFadeOnShow) {
                var xAni = new DoubleAnimation(0, 1, new Duration(new TimeSpan(0, 0, 0, 0, fFadeDuration)));
                this.BeginAnimation(System.Windows.UIElement.OpacityProperty, xAni);
            }
            fVisible = true;
            // The parent's reply to message 1029 is compared with Constants.FMX_HOST; the
            // resulting flag changes SetFocus and Tab handling in OnPreviewKeyDown.
            fFireMonkeyHost = BranoMex.Hydra.Internal.UnsafeNativeMethods.SendMessage(aParentHandle,
              1029, 0, 0)
                == BranoMex.Hydra.Internal.Constants.FMX_HOST;

            // Installs this plugin as the keyboard input site of the host container's sink, which
            // is how OnNoMoreTabStops calls reach LastControlReached.
            IKeyboardInputSite xSite = (IKeyboardInputSite)WinformHost.HostContainer;
            if (xSite != null) {
                xSite.Sink.KeyboardInputSite = this;
            }
            if (System.Environment.Version.Major < 4) { //workaround for broken framework in .NET 3 and 3.5
                // Via reflection, each current PresentationSource has its handle passed to the
                // non-public DragDrop.RegisterDropTarget and its private registered drop target
                // count raised by one; if either member is not found the method returns early,
                // after the plugin is already shown.
                var xRegisterMethod = typeof(DragDrop).GetMethod("RegisterDropTarget", BindingFlags.NonPublic | BindingFlags.Static);
                if (xRegisterMethod == null) return;
                var xDropTargetCount = typeof(HwndSource).GetField("_registeredDropTargetCount", BindingFlags.NonPublic | BindingFlags.Instance);
                if (xDropTargetCount == null) return;
                var xSources = System.Windows.PresentationSource.CurrentSources!=null ? PresentationSource.CurrentSources.GetEnumerator():null;
                if (xSources != null) {
                    while (xSources.MoveNext()) {
                        HwndSource xSource = (HwndSource)xSources.Current;
                        xRegisterMethod.Invoke(null, new object[] { xSource.Handle });
                        int xCount = (int)xDropTargetCount.GetValue(xSource);
                        xDropTargetCount.SetValue(xSource, xCount + 1);
                    }
                }
            }
        }
        void IWinFormsVisualPlugin.ShowParented(Control aParent) {
            fParentHandle = IntPtr.Zero;
            if (fFadeOnShow)
                this.Opacity = 0;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            WinformHost.Parent = aParent;
            WinformHost.Show();

            // Sizes the wrapper to the parent's current width and height; later resizes arrive
            // through SetSize.
            WinformHost.SetBounds(0, 0, aParent.Width, aParent.Height);

            if (fFadeOnShow) {
                var xAni = new DoubleAnimation(0, 1, new Duration(new TimeSpan(0, 0, 0, 0, fFadeDuration)));
                this.BeginAnimation(System.Windows.UIElement.OpacityProperty, xAni );
            }
            fVisible = true;

        }
        void IWPFVisualPlugin.ShowParented(System.Windows.UIElement aParent) {
            fParentHandle = IntPtr.Zero;
            if (fFadeOnShow)
                this.Opacity = 0;
            // A WPF parent holds this control directly, so any existing ElementHost is emptied and
            // disposed first to release the control from it.
            if (fWinformHost != null) {
                fWinformHost.Child = null;
                fWinformHost.Dispose();
                fWinformHost = null;
            }
            ((System.Windows.Markup.IAddChild)aParent).AddChild(this);
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            if (fFadeOnShow) {
                var xAni = new DoubleAnimation(0, 1, new Duration(new TimeSpan(0, 0, 0, 0, fFadeDuration)));
                this.BeginAnimation(System.Windows.UIElement.OpacityProperty, xAni );
            }
            fVisible = true;

        }

        bool BranoMex.Hydra.CrossPlatform.IHYCrossPlatformVisualPlugin.HandleKeyboardAccelerator(ushort aChar) {
            return false;
        }

        int BranoMex.Hydra.CrossPlatform.IHYCrossPlatformVisualPlugin.GetDialogCode() {
            return BranoMex.Hydra.Internal.UnsafeNativeMethods.DLGC_WANTCHARS;
        }

        /// <summary>
        /// Returns 0 when no WinForms host exists, as after the WPF path or an unload.
        /// </summary>
        int BranoMex.Hydra.CrossPlatform.IHYCrossPlatformVisualPlugin.GetHandle() {
            int xResult = default(int);
            if (fWinformHost != null)
                xResult = (int)fWinformHost.Handle;

            return xResult;
        }

        /// <summary>
        /// Example: forward Tab from the last child with no subscriber handling it:
        /// ChildSelectNextControl ends with LastControlReached set and returns false, so message
        /// 1025 goes to the parent with wParam 1, and a reply of 1 makes the result true.
        /// </summary>
        bool BranoMex.Hydra.CrossPlatform.IHYCrossPlatformVisualPlugin.ProcessTabKey(bool aForward) {
            TabKeyPressedEventArgs xTestTab; 
            if (fTabKeyPressed != null) {
                // Subscribers receive the negation of aForward and can stop further processing by
                // setting Handled.
                xTestTab = new TabKeyPressedEventArgs(!aForward);
                fTabKeyPressed(this, xTestTab);
                if (xTestTab.Handled)
                    return true;
            }

            bool xHandled;
            // When the plugin itself holds focus, focus enters at its first or last element;
            // otherwise it moves from the focused child to the next or previous one.
            if (this.IsFocused)
                xHandled = ((IHYCrossPlatformVisualPlugin)this).SelectEntryControl(aForward);
            else
                xHandled = this.ChildSelectNextControl(aForward);
            if ((fUnmanagedHost) && (!xHandled)) {
                xHandled = BranoMex.Hydra.Internal.UnsafeNativeMethods.SendMessage(fParentHandle, 1025, ((aForward) ? 1 : 0), 0) == 1;
            }
            return xHandled;
        }

        void BranoMex.Hydra.CrossPlatform.IHYCrossPlatformVisualPlugin.SetFocus() {
            // If the plugin cannot take focus itself and the parent replied with the FMX_HOST
            // value, focus goes to its first element instead.
            if ((!this.Focus()) && (fFireMonkeyHost))
                ((IHYCrossPlatformVisualPlugin)this).SelectEntryControl(true);
        }

        void BranoMex.Hydra.CrossPlatform.IHYCrossPlatformVisualPlugin.SetSize(int aWidth, int aHeight) {
            // Zero or negative sizes are ignored, and nothing happens before a WinForms host
            // exists.
            if ((fWinformHost != null) && (aWidth > 0) && (aHeight > 0))
                WinformHost.SetBounds(0, 0, aWidth, aHeight);
        }

        bool IHYCrossPlatformVisualPlugin.SelectEntryControl(bool aForward) {
            bool xResult = false;
            // Focusing the plugin first gives MoveFocus a starting point inside it; First is used
            // forward and Last backward, and the result is whatever MoveFocus reports.
            this.Focus();
            System.Windows.Input.FocusNavigationDirection xDir = FocusNavigationDirection.First;
            if (!aForward)
                xDir = FocusNavigationDirection.Last;
            TraversalRequest xTr = new TraversalRequest(xDir);
            xResult = MoveFocus(xTr);
            return xResult;
        }

        bool BranoMex.Hydra.CrossPlatform.IHYCrossPlatformVisualPluginEx.HandleShortCuts(ushort aChar) {
            return false;
        }

        void BranoMex.Hydra.CrossPlatform.IHYCrossPlatformVisualPluginEx.RemoveFocus() {
        }
        #endregion

        protected virtual bool ChildSelectNextControl(bool aForward) {
            System.Windows.Input.FocusNavigationDirection xDir;
            if (aForward)
                xDir = System.Windows.Input.FocusNavigationDirection.Next;
            else
                xDir = System.Windows.Input.FocusNavigationDirection.Previous;

            TraversalRequest xTr = new TraversalRequest(xDir);

            // Traversal starts from the element that currently has keyboard focus; if that is
            // neither a UIElement nor a ContentElement, nothing moves and false is returned.
            IInputElement xFocused = Keyboard.FocusedElement;
            DependencyObject xDO = xFocused as DependencyObject;

            var xHandled = false;
            // Cleared before the move so that only an OnNoMoreTabStops call made during this
            // traversal turns a successful move into false.
            LastControlReached = false;
            if (xDO is System.Windows.UIElement)
                xHandled = (xDO as UIElement).MoveFocus(xTr);
            else if (xDO is System.Windows.ContentElement)
                xHandled = (xDO as ContentElement).MoveFocus(xTr);
            if (LastControlReached)
                xHandled = false;
            return xHandled;
        }
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e) {
            // Under the parent flagged by FMX_HOST, Tab is first offered to the parent with
            // message 1283 and the Tab key code; a reply of 1 consumes the key and skips base
            // handling, and any other reply lets WPF process it normally.
            if (fFireMonkeyHost) {
                if ((e.Key == Key.Tab) &&
                    (BranoMex.Hydra.Internal.UnsafeNativeMethods.SendMessage(fParentHandle, 1283, (int)Keys.Tab, 0) ==
                    1)) {
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewKeyDown(e);
        }

    }
}
