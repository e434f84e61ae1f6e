/*
 * Wraps a WPF user control so it can act as a cross-platform visual plugin inside a native window,
 * a WinForms control or a WPF element. VisualPluginWrapper creates the plugin by reflection and
 * forwards each interface call to it. It also counts live wrappers so the last one disposed
 * outside the default AppDomain can stop the control's dispatcher. VisualPlugin hosts itself in a
 * lazily created ElementHost for native and WinForms parents, and drops that host when placed
 * directly in WPF. Show and Hide optionally fade opacity, and tab navigation passes through
 * events, WPF focus traversal and finally messages to the native parent.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BranoMex.Hydra;
using BranoMex.Hydra.CrossPlatform;
using BranoMex.Hydra.Internal;

namespace BranoMex.Hydra.WPF.Internal {
    /// <summary>
    /// Forwarding wrapper: CreateInternalInstance must run before any other member, because every
    /// member dereferences _plugin.
    /// </summary>
    public class VisualPluginWrapper : IDisposable, IHYCrossPlatformWrapper, IHYCrossPlatformPlugin, IHYCrossPlatformVisualPlugin, IHYCrossPlatformVisualPluginEx {
        protected IHYCrossPlatformVisualPlugin PluginInstance {
            get {
                return _plugin;
            }
        }
        /// <summary>
        /// Shared by every wrapper in the AppDomain; it goes up on each CreateInternalInstance and
        /// down on each Dispose.
        /// </summary>
        private static int _pluginCounter = 0;
        private IHYCrossPlatformVisualPlugin _plugin;

        public VisualPluginWrapper() {

        }
        /// <summary>
        /// pluginType needs a parameterless constructor and must implement
        /// IHYCrossPlatformVisualPlugin, otherwise Activator or the cast throws.
        /// </summary>
        public void CreateInternalInstance(Type pluginType) {
            Interlocked.Increment(ref _pluginCounter);
            _plugin = (IHYCrossPlatformVisualPlugin)Activator.CreateInstance(pluginType);
        }    
        /// <summary>
        /// With two live wrappers the counter goes 2 to 1 on the first Dispose, then 1 to 0 on the
        /// second. Only that last one, and only outside the default AppDomain, shuts down the
        /// dispatcher of a plugin that is a UserControl.
        /// </summary>
        public virtual void Dispose() {
            int newValue = Interlocked.Decrement(ref _pluginCounter);
            if ((newValue == 0) && (!AppDomain.CurrentDomain.IsDefaultAppDomain())) {
                UserControl pluginControl = _plugin as UserControl;
                if (pluginControl != null) {
                    pluginControl.Dispatcher.InvokeShutdown();
                }
            }
            GC.SuppressFinalize(this);
        }
        #region IHYCrossPlatformPlugin Members

        /// <summary>
        /// Casts the plugin to IHYCrossPlatformPlugin on every access, so a plugin type lacking
        /// that interface throws InvalidCastException here.
        /// </summary>
        IHYCrossPlatformHost IHYCrossPlatformPlugin.Host {
            get {
              return ((IHYCrossPlatformPlugin)_plugin).Host;
            }
            set {
                ((IHYCrossPlatformPlugin)_plugin).Host = value;
            }
        }

        #endregion
        #region IHYCrossPlatformVisualPlugin Members

        void IHYCrossPlatformVisualPlugin.ShowParented(IntPtr parent) {
            _plugin.ShowParented(parent);
        }

        void IHYCrossPlatformVisualPlugin.SetSize(int width, int height) {
            _plugin.SetSize(width, height);
        }

        void IHYCrossPlatformVisualPlugin.Hide() {
            _plugin.Hide();
        }

        void IHYCrossPlatformVisualPlugin.Show() {
            _plugin.Show();
        }

        bool IHYCrossPlatformVisualPlugin.HandleKeyboardAccelerator(ushort Char) {
            return _plugin.HandleKeyboardAccelerator(Char);
        }

        int IHYCrossPlatformVisualPlugin.GetDialogCode() {
            return _plugin.GetDialogCode();
        }

        IntPtr IHYCrossPlatformVisualPlugin.GetHandle() {
            return _plugin.GetHandle();
        }

        bool IHYCrossPlatformVisualPlugin.ProcessTabKey(bool forward) {
            return _plugin.ProcessTabKey(forward);
        }

        bool IHYCrossPlatformVisualPlugin.SelectEntryControl(bool forward) {
            return _plugin.SelectEntryControl(forward);
        }

        void IHYCrossPlatformVisualPlugin.SetFocus() {
            _plugin.SetFocus();
        }

        bool IHYCrossPlatformVisualPlugin.Visible {
            get {
                return _plugin.Visible;
            }
            set {
                _plugin.Visible = value;
            }
        }

        #endregion
        #region IHYCrossPlatformVisualPluginEx Members

        /// <summary>
        /// As with Host, the plugin must also implement IHYCrossPlatformVisualPluginEx or the cast
        /// throws.
        /// </summary>
        bool IHYCrossPlatformVisualPluginEx.HandleShortCuts(ushort Char) {
            return ((IHYCrossPlatformVisualPluginEx)_plugin).HandleShortCuts(Char);
        }

        void IHYCrossPlatformVisualPluginEx.RemoveFocus() {
            ((IHYCrossPlatformVisualPluginEx)_plugin).RemoveFocus();
        }

        #endregion
    }
}

namespace BranoMex.Hydra.WPF {
    /// <summary>
    /// Adds a WPF-parent overload so the control can be placed in a WPF tree without an
    /// ElementHost.
    /// </summary>
    public interface IWPFVisualPlugin : IVisualPlugin {
        void ShowParented(UIElement aParent);
    }

    [VisualPlugin]
    [Plugin]
    [LicenseProvider(typeof(ROLicenseProvider))]
    [NeedsManagedWrapper(typeof(Internal.VisualPluginWrapper))]
    public partial class VisualPlugin : UserControl, IHYCrossPlatformInterface, IPlugin, IWinFormsVisualPlugin, IWPFVisualPlugin, IHYCrossPlatformPlugin, IHYCrossPlatformVisualPlugin, IHYCrossPlatformVisualPluginEx, IKeyboardInputSite {
        #region Internal Implementation        
        private bool get_Visible() {
            return fVisible;
        }

        #region IHYCrossPlatformVisualPlugin-Implementation
        /// <summary>
        /// Opacity is zeroed before the host window appears, so the control does not flash at full
        /// opacity before the fade starts. Reading WinFormsHost creates the ElementHost if needed,
        /// and SetParent then moves its window under the native parent handle.
        /// </summary>
        void IHYCrossPlatformVisualPlugin.ShowParented(IntPtr parent) {
            this.fParentHandle = parent;
            if (fFadeOnShow) {
                this.Opacity = 0;
            }
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            WinFormsHost.Show();
            UnsafeNativeMethods.SetParent(WinFormsHost.Handle, parent);
            if (fFadeOnShow) {

                var fadeInAnimation = new DoubleAnimation(0, 1, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, this.fFadeDuration)));
                this.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
            }
            this.fVisible = true;
            // find out whether the host is FireMonkey
            fFireMonkeyHost = UnsafeNativeMethods.SendMessage(parent, 1029u, 0, 0) == FMX_HOST;

            this.IHYCrossPlatformVisualPlugin_SetFocus();

            // Making this object the keyboard input site lets WPF call OnNoMoreTabStops here when
            // traversal runs past the last control.
            IKeyboardInputSite site = (IKeyboardInputSite)this.WinFormsHost.HostContainer;
            if (site != null) {
                site.Sink.KeyboardInputSite = this;

            }

            // .NET 3.5 and earlier versions deal badly with layered windows
            // and prevent drop operations. This is a regression that can be
            // overcome by registering the window manually...
            if (Environment.Version.Major < 4) {

                // Both reflection lookups target non-public members; if either is missing,
                // registration is skipped silently and showing still succeeds.
                MethodInfo registerMethod = typeof(DragDrop).GetMethod("RegisterDropTarget", BindingFlags.Static | BindingFlags.NonPublic);
                if (registerMethod == null) {
                    return;
                }

                FieldInfo dropTargetCountField = typeof(HwndSource).GetField("_registeredDropTargetCount", BindingFlags.NonPublic | BindingFlags.Instance);
                if (dropTargetCountField == null) {
                    return;
                }
                // Each current source is registered as a drop target, and its private counter is
                // raised by one to match that registration.
                foreach (HwndSource source in PresentationSource.CurrentSources) {
                    registerMethod.Invoke(null, new object[] { source.Handle });
                    int count = (int)dropTargetCountField.GetValue(source);
                    dropTargetCountField.SetValue(source, count + 1);
                }
            }
        }
        #endregion
        #region IWinFormsVisualPlugin-Implementation
        /// <summary>
        /// The parent handle is cleared here, so a handle saved by an earlier native ShowParented
        /// is not kept. Bounds come from the parent's size at this moment, and the ElementHost's
        /// Fill docking handles later resizes.
        /// </summary>
        void IWinFormsVisualPlugin.ShowParented(System.Windows.Forms.Control parent) {
            this.fParentHandle = IntPtr.Zero;
            if (fFadeOnShow) {
                this.Opacity = 0;
            }
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            WinFormsHost.Parent = parent;
            WinFormsHost.Show();
            WinFormsHost.SetBounds(0, 0, parent.Width, parent.Height);
            if (fFadeOnShow) {
                var fadeInAnimation = new DoubleAnimation(0, 1, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, this.fFadeDuration)));
                this.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
            } 
            this.fVisible = true;
        }
        #endregion

        #region IWPFVisualPlugin-Implementation
        /// <summary>
        /// The ElementHost is detached before disposal so this control is free to take a new
        /// parent. The parent must implement IAddChild or the cast throws. Afterwards GetHandle
        /// returns zero, and Show, Hide and SetSize do nothing because they check for a null host.
        /// </summary>
        void IWPFVisualPlugin.ShowParented(UIElement parent) {
            this.fParentHandle = IntPtr.Zero;
            if (fFadeOnShow) {
                this.Opacity = 0;
            }
            if (fWinFormsHost != null) {
                fWinFormsHost.Child = null;
                fWinFormsHost.Dispose();
                fWinFormsHost = null;
            }
            ((System.Windows.Markup.IAddChild)parent).AddChild(this);
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            if (fFadeOnShow) {
                var fadeInAnimation = new DoubleAnimation(0, 1, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, this.fFadeDuration)));
                this.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
            }
            this.fVisible = true;
        }
        #endregion

        #region IHYCrossPlatformVisualPlugin Members
        bool IHYCrossPlatformVisualPlugin.HandleKeyboardAccelerator(ushort charCode){
            return false;
        }

        int IHYCrossPlatformVisualPlugin.GetDialogCode() {
            // DLGC_WANTCHARS asks the host's dialog manager to pass character messages to this
            // window.
            return UnsafeNativeMethods.DLGC_WANTCHARS;
        }

        IntPtr IHYCrossPlatformVisualPlugin.GetHandle() {
            return this.fWinFormsHost == null ? IntPtr.Zero : this.fWinFormsHost.Handle;
        }

        /// <summary>
        /// Order of attempts: TabKeyPressed handlers, whose argument is the inverse of forward,
        /// then WPF focus movement, then the native parent. The first one that succeeds ends the
        /// chain.
        /// </summary>
        bool IHYCrossPlatformVisualPlugin.ProcessTabKey(bool forward) {
            if (this.TabKeyPressed != null) {
                TabKeyPressedEventArgs e = new TabKeyPressedEventArgs(!forward);
                this.TabKeyPressed(this, e);
                if (e.Handled) {
                    return true;
                }
            }
            bool processed;
            
            // invoke managed code first...
            
            if (this.IsFocused) {
                processed = SelectEntryControl(forward);
            } else {
                processed = this.ChildSelectNextControl(forward);
            }
            

            // If we are hosted natively, try this...
            // if successful (i.e. we got focus), it's handled
            if (fUnmanagedHost && !processed) {
                // The parent gets message 1025 with 1 for forward and 0 for backward, and only a
                // reply of 1 counts as handled.
                processed = UnsafeNativeMethods.SendMessage(fParentHandle, 1025u,
                        forward ? 1 : 0, 0) == (IntPtr)1;
            }
            return processed;

        }

        /// <summary>
        /// Focus returns false when the control cannot take focus. With a native host, focus then
        /// goes to the first inner entry control.
        /// </summary>
        void IHYCrossPlatformVisualPlugin.SetFocus() {
            // This happens if someone set the focus to the plugin's Interface (tab-focus is handled separately)
            // Instead we focus the first entry-control inside the WPF panel.
            if (!this.Focus() && fUnmanagedHost) {
                this.SelectEntryControl(true);
            }
        }
        #endregion
        #region IHYCrossPlatformVisualPlugin-Show-Hide
        void IHYCrossPlatformVisualPlugin.Show() {
            this.IHYCrossPlatformVisualPlugin_Show();
        }

        void IHYCrossPlatformVisualPlugin.Hide() {
            this.IHYCrossPlatformVisualPlugin_Hide();
        }

        /// <summary>
        /// Returns early without a host or when already visible. The host window is shown before
        /// the fade starts so the animation can be seen.
        /// </summary>
        void IHYCrossPlatformVisualPlugin_Show() {
            if (fWinFormsHost == null || fVisible) return;
            
            this.fVisible = true;
            if (fFadeOnShow) {
                fWinFormsHost.Show();
                var fadeInAnimation = new DoubleAnimation(0, 1, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, this.fFadeDuration)));
                fadeInAnimation.Completed += this.OnFadeInCompleted;
                this.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
            } else {
                fWinFormsHost.Show();
            }
        }

        /// <summary>
        /// With fading on, the host window stays visible during the fade-out and is hidden in
        /// OnFadeInCompleted. If Show runs mid-fade, fVisible is true again, so completion leaves
        /// the host visible.
        /// </summary>
        void IHYCrossPlatformVisualPlugin_Hide() {
            if (fWinFormsHost == null || !fVisible) return;
            
            fVisible = false;
            if (fFadeOnShow) {
                var fadeOutAnimation = new DoubleAnimation(1, 0, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, this.fFadeDuration)));
                fadeOutAnimation.Completed += this.OnFadeInCompleted;
                this.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
            } else {
                fWinFormsHost.Hide();
            }

        }
        #endregion
        #region IHYCrossPlatformVisualPlugin Members (SetSize, Visible)

        /// <summary>
        /// Non-positive sizes are ignored. For example, SetSize(0, 300) keeps the previous bounds.
        /// </summary>
        void IHYCrossPlatformVisualPlugin.SetSize(int width, int height) {
            if ((fWinFormsHost != null) && (width > 0) && (height > 0)) {
                this.WinFormsHost.SetBounds(0, 0, width, height);
            }
        }

        bool IHYCrossPlatformVisualPlugin.Visible {
            get { return this.get_Visible(); }
            set { this.set_Visible(value); }
        }

        /// <summary>
        /// Focusing the control first makes the First or Last traversal start from it. The result
        /// is whatever MoveFocus reports.
        /// </summary>
        bool IHYCrossPlatformVisualPlugin.SelectEntryControl(bool forward) {
            FocusNavigationDirection direction;
            TraversalRequest request;

            this.Focus();

            direction = FocusNavigationDirection.First;
            if (!forward) {
                direction = FocusNavigationDirection.Last;
            }
           
            request = new TraversalRequest(direction);
            return base.MoveFocus(request);
        }
        #endregion
        #region IHYCrossPlatformVisualPluginEx Members
        bool IHYCrossPlatformVisualPluginEx.HandleShortCuts(ushort charCode) {
            return false;
        }

        void IHYCrossPlatformVisualPluginEx.RemoveFocus() {
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Created on first read and reused after that. TabStop is false so the WinForms tab order
        /// does not stop on the host wrapper itself.
        /// </summary>
        protected ElementHost WinFormsHost {
            get
            {
                if (fWinFormsHost == null) {
                    fWinFormsHost = new ElementHost() {
                        Dock = System.Windows.Forms.DockStyle.Fill,
                        Child = this,
                        TabStop = false
                    };
                    this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                }
                return fWinFormsHost;
            }
        }
        /// <summary>
        /// Setting the value it already has does nothing. Otherwise it runs the same Show or Hide
        /// path as the interface methods.
        /// </summary>
        private void set_Visible(bool value) {
            if (value == fVisible) return;
            if (value) {
                this.IHYCrossPlatformVisualPlugin_Show();
            } else {
                this.IHYCrossPlatformVisualPlugin_Hide();
            }

        }
        /// <summary>
        /// Serves both fades and copies the final fVisible onto the host window: true after a
        /// fade-in, false after a fade-out.
        /// </summary>
        private void OnFadeInCompleted(object sender, EventArgs e) {
            if (fWinFormsHost != null) {
                fWinFormsHost.Visible = fVisible;
            }
        }
        /// <summary>
        /// Releases the ElementHost when WPF unloads the control. A later read of WinFormsHost
        /// builds a fresh one.
        /// </summary>
        private void OnPluginUnloaded(object sender, RoutedEventArgs e) {
            if (fWinFormsHost != null) {
                fWinFormsHost.Child = null;
                fWinFormsHost.Parent = null;
                fWinFormsHost.Dispose();
                fWinFormsHost = null;
            }
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            
            // Only a native host is told of the focus gain, through message 1026 sent to the saved
            // parent handle.
            if (fUnmanagedHost) {
                // tell the host that we now have the keyboard focus
                UnsafeNativeMethods.SendMessage(fParentHandle, 1026u, 0, 0);
            }
        }
        void IKeyboardInputSite.Unregister() {    
        }

        /// <summary>
        /// Sets the flag that ChildSelectNextControl checks. Returning false leaves WPF without a
        /// further stop, so focus can leave the control.
        /// </summary>
        bool IKeyboardInputSite.OnNoMoreTabStops(TraversalRequest request) {
            LastControlReached = true;
            return false;
        }

        IKeyboardInputSink IKeyboardInputSite.Sink {
            get { 
                return fSink;
            }
        } 
        /// <summary>
        /// Sends a synthetic Tab KeyDown, with timestamp 0, through the input manager, so the
        /// focused element handles it like a real key press.
        /// </summary>
        private void SendTabKey() {
            var tabKeyEvent = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
            tabKeyEvent.RoutedEvent = Keyboard.KeyDownEvent;
            InputManager.Current.ProcessInput(tabKeyEvent);
        }
        #endregion

        #endregion

        #region Public
        /// <summary>
        /// Defaults to a native host with a 250 ms fade. The license is checked only outside the
        /// designer, and LicenseManager.Validate throws if it is not granted.
        /// </summary>
        public VisualPlugin() {
            fUnmanagedHost = true;
            fFireMonkeyHost = false;
            LastControlReached = false;
            fInstanceID = BranoMex.Hydra.Internal.PluginServices.GetNextID();
            if (!DesignerProperties.GetIsInDesignMode(this)) { 
                fLicense = LicenseManager.Validate(typeof(VisualPlugin), this);
            }
            fFadeOnShow = true;
            fFadeDuration = 250;
            this.Unloaded += OnPluginUnloaded;
            this.GotKeyboardFocus += OnGotKeyboardFocus;
            fFireMonkeyHost = false;
        }

        public bool FadeOnShow { 
            get { return fFadeOnShow; }    
            set { fFadeOnShow = value; }    
        }
        /// <summary>
        /// Given in milliseconds and read each time a fade starts. For example, 250 gives a
        /// quarter-second animation.
        /// </summary>
        public int FadeDuration  {
            get { return fFadeDuration; }   
            set { fFadeDuration = value; }   
        }
        #endregion
        #region IHYCrossPlatformInterface Members
        IHYCrossPlatformHost IHYCrossPlatformPlugin.Host {
            get { return this.get_Host(); }
            set { this.set_Host(value); }
        }
        /// <summary>
        /// HostChanged fires on every assignment, including when the value does not change.
        /// </summary>
        protected void set_Host(IHYCrossPlatformHost aValue) {
            this.fHost = aValue;
            if (this.HostChanged != null) {
                this.HostChanged(this, new HostChangedEventArgs(aValue));
            }
        }
        protected IHYCrossPlatformHost get_Host() {
            return fHost;
        }
        protected int get_InstanceID() {
            return fInstanceID;
        }
        /// <summary>
        /// A focused text box that accepts tabs receives a real Tab key unless Ctrl or Shift is
        /// held. Otherwise focus moves to the next or previous element.
        /// </summary>
        protected virtual bool ChildSelectNextControl(bool forward) {
            DependencyObject focused = (DependencyObject)Keyboard.FocusedElement;
            if ((focused != null) && IsTabAcceptedByControl(focused,
                Keyboard.IsKeyDown(Key.LeftCtrl),
                Keyboard.IsKeyDown(Key.RightCtrl),
                Keyboard.IsKeyDown(Key.LeftShift),
                Keyboard.IsKeyDown(Key.RightShift))) {
                
                this.SendTabKey();
                return true;
            }
            bool handled = false;

            FocusNavigationDirection direction;

            if (forward) {
                direction = FocusNavigationDirection.Next;
            } else {
                direction = FocusNavigationDirection.Previous;
            }

            TraversalRequest request = new TraversalRequest(direction);
            // Cleared before traversal so that a true value afterwards can only come from this
            // move reaching the end.
            this.LastControlReached = false;

            if (focused is UIElement) {
                handled = ((UIElement)focused).MoveFocus(request);
            } else if (focused is ContentElement) {
                handled = ((ContentElement)focused).MoveFocus(request);
            }
            // At the end of the tab order, MoveFocus may still report success, but false is
            // returned so the caller can hand the Tab on to the native host.
            if (LastControlReached) {
                handled = false;
            }
            return handled;
        }

        /// <summary>
        /// With a FireMonkey host, Tab is first offered to the parent as message 1283. A reply of 1
        /// consumes the key, so WPF never processes it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            if (fFireMonkeyHost
            && (e.Key == Key.Tab)
            && (UnsafeNativeMethods.SendMessage(fParentHandle, 1283u, 9, 0) == (IntPtr)1)) {

                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Any held Ctrl or Shift key rejects the tab. Only TextBoxBase controls with AcceptsTab
        /// set accept it, and subclasses can override this.
        /// </summary>
        protected virtual bool IsTabAcceptedByControl(object control, bool leftCtrl, bool rightCtrl, bool leftShift, bool rightShift) {
            if (leftCtrl || rightCtrl || leftShift || rightShift) {
                return false;
            }
            TextBoxBase t = control as TextBoxBase;
            return t != null && t.AcceptsTab;
        }
        #endregion

        public event HostChangedEventHandler HostChanged;
        /// <summary>
        /// Raised first by ProcessTabKey, and setting Handled stops all further tab processing.
        /// </summary>
        public event TabKeyPressedEventHandler TabKeyPressed;
    }
}
