/*
 * Hosts a WPF user control as a plugin that can be placed in a WinForms control, in a WPF parent,
 * or in a native window handle. For WinForms and native parents it wraps itself in a lazily
 * created ElementHost; for a WPF parent it drops that wrapper and adds itself directly. Show,
 * Hide, SetSize and GetHandle act only once an ElementHost exists, so a ShowParented call normally
 * comes first. Tab handling tries TabKeyPressed subscribers, then WPF focus traversal inside the
 * control, then a message to the native parent. The fields fVisible, fParentHandle,
 * fFireMonkeyHost and LastControlReached carry state between these paths.
 */
namespace BranoMex.Hydra.WPF;

using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Forms.Integration;
using BranoMex.Hydra.CrossPlatform;
using BranoMex.Hydra.Internal;
using BranoMex.Hydra.WPF.Internal;
using WinControl = System.Windows.Forms.Control;

/// <summary>
/// Plugin/plugin host base for plugins with a visual UI.
/// Call this UserControl a "visual plugin".
/// </summary>
[LicenseProvider(typeof(ROLicenseProvider))]
[Plugin]
[NeedsManagedWrapper(typeof(VisualPluginWrapper))]
[VisualPlugin]
public partial class VisualPlugin : UserControl, IBasePlugin, IPlugin,
                                    IWinFormsVisualPlugin, IWPFVisualPlugin,
                                    IHYCrossPlatformPlugin, IHYCrossPlatformVisualPlugin,
                                    IHYCrossPlatformVisualPluginEx, IKeyboardInputSite
{
    /// <summary>
    /// Private message numbers sent with SendMessage to fParentHandle: a focus-move request on Tab,
    /// a notice on focus gain, a host query compared with FMX_HOST, and a question about whether
    /// the parent wants a key.
    /// </summary>
    private const uint PM_TABKEYPRESSED = 1025;
    private const uint PM_RESETLASTCONTROL = 1026;
    private const uint HM_QUERYFIREMONKEY = 1029;
    private const uint HM_WANTKEY = 1283;
    /// <summary>
    /// VK_TAB is the Win32 virtual-key code sent as wParam with HM_WANTKEY; DLGC_WANTCHARS is the
    /// dialog code GetDialogCode returns.
    /// </summary>
    private const int VK_TAB = 9;
    private const int DLGC_WANTCHARS = 0x0080;

    private int fInstanceID;
    private bool fFadeOnShow;
    private int fFadeDuration;
    private HostChangedEventHandler fHostChanged;
    private TabKeyPressedEventHandler fTabKeyPressed;

    /**********************************************
     *                                            *
     *      Constructor and Destructor            *
     * ********************************************/

    public VisualPlugin() : base()
    {
        // The unmanaged-host default means Tab fallbacks and focus notices go to fParentHandle
        // until a host sets otherwise; fFireMonkeyHost stays false until ShowParented(IntPtr)
        // queries the parent.
        fUnmanagedHost = true;
        fFireMonkeyHost = false;
        LastControlReached = false;
        // Each instance takes the next number from PluginServices.GetNextID.
        fInstanceID = PluginServices.GetNextID();
        fFadeOnShow = true;
        fFadeDuration = 250;
        // License validation is skipped in the designer, so fLicense stays unset there.
        if (!DesignerProperties.GetIsInDesignMode(this))
            fLicense = LicenseManager.Validate(typeof(VisualPlugin), this);
        // Unloaded disposes the ElementHost; GotKeyboardFocus notifies the native parent.
        Unloaded += OnPluginUnloaded;
        GotKeyboardFocus += OnGotKeyboardFocus;
        fFireMonkeyHost = false;
    }

    /**********************************************
     *                                            *
     *        Property Implementations            *
     *                                            *
     * ********************************************/

    IKeyboardInputSink IKeyboardInputSite.Sink
    {
        // WPF keyboard navigation reads the sink from here, which is fSink.
        get { return fSink; }
    }

    /// <summary>
    /// Returns either the host this plugin was initialized with, or nil.
    /// </summary>
    protected IHYCrossPlatformHost Host
    {
        get { return fHost; }
        set
        {
            // The new host is stored before HostChanged fires, so handlers reading Host see the
            // new value.
            fHost = value;
            if (fHostChanged != null)
                fHostChanged(this, new HostChangedEventArgs(value));
        }
    }

    protected ElementHost WinformHost
    {
        get
        {
            // First access creates the ElementHost, docked to fill, with this control as its
            // child; later reads return the same instance until it is disposed.
            if (fWinformHost == null)
            {
                fWinformHost = new ElementHost();
                fWinformHost.Dock = System.Windows.Forms.DockStyle.Fill;
                fWinformHost.Child = this;
                HorizontalAlignment = HorizontalAlignment.Stretch;
                VerticalAlignment = VerticalAlignment.Stretch;
            }
            return fWinformHost;
        }
    }

    /// <summary>
    /// Identity of this control instance, assigned on creation.
    /// </summary>
    protected int InstanceID
    {
        get { return fInstanceID; }
    }

    /// <summary>
    /// Determines whether or not the plugin will fade in when shown and fade out when hidden.
    /// </summary>
    public bool FadeOnShow
    {
        get { return fFadeOnShow; }
        set { fFadeOnShow = value; }
    }

    /// <summary>
    /// Amount of time, in milliseconds, of the fade.
    /// </summary>
    public int FadeDuration
    {
        get { return fFadeDuration; }
        set { fFadeDuration = value; }
    }

    /// <summary>
    /// Resizes the hosting window.
    /// </summary>
    /// <param name="aWidth">Number of horizontal pixels for window.</param>
    /// <param name="aHeight">Number of vertical pixels for window.</param>
    void IHYCrossPlatformVisualPlugin.SetSize(int aWidth, int aHeight)
    {
        // Non-positive sizes are ignored, e.g. SetSize(0, 300) leaves the bounds unchanged;
        // nothing happens before a host exists.
        if (fWinformHost != null && aWidth > 0 && aHeight > 0)
            WinformHost.SetBounds(0, 0, aWidth, aHeight);
    }

    /// <summary>
    /// Moves the focus on a Tab key press.
    /// </summary>
    /// <param name="aForward">True if forward tab (extra -> document), otherwise false.</param>
    /// <returns>True if the focus moved, otherwise false.</returns>
    bool IHYCrossPlatformVisualPlugin.ProcessTabKey(bool aForward)
    {
        // The handler is copied to a local so an unsubscribe between the null check and the call
        // cannot null it. The args are built with !aForward, so they receive true when moving
        // backward.
        var lNotify = fTabKeyPressed;
        if (lNotify != null)
        {
            var lTabEvent = new TabKeyPressedEventArgs(!aForward);
            lNotify(this, lTabEvent);
            if (lTabEvent.Handled)
                return true;
        }

        bool lResult;
        // When the control itself has focus, focus enters its first or last child; otherwise
        // traversal continues from the focused child.
        if (IsFocused)
            lResult = ((IHYCrossPlatformVisualPlugin)this).SelectEntryControl(aForward);
        else
            lResult = ChildSelectNextControl(aForward);

        // If nothing moved inside and the host is unmanaged, the parent gets wParam 1 for forward
        // or 0 for backward, and a reply of 1 counts as a move.
        if (fUnmanagedHost && !lResult)
            lResult = UnsafeNativeMethods.SendMessage(fParentHandle, PM_TABKEYPRESSED, aForward ? 1 : 0, 0) == 1;
        return lResult;
    }

    bool IHYCrossPlatformVisualPlugin.HandleKeyboardAccelerator(ushort aChar)
    {
        return false;
    }

    /// <summary>
    /// Tells the host the plugin wants character messages.
    /// </summary>
    int IHYCrossPlatformVisualPlugin.GetDialogCode()
    {
        return DLGC_WANTCHARS;
    }

    int IHYCrossPlatformVisualPlugin.GetHandle()
    {
        // Returns 0 until an ElementHost exists; otherwise its window handle cast to int.
        int lResult = default;
        if (fWinformHost != null)
            lResult = (int)fWinformHost.Handle;
        return lResult;
    }

    bool IHYCrossPlatformVisualPluginEx.HandleShortCuts(ushort aChar)
    {
        return false;
    }

    bool IHYCrossPlatformVisualPlugin.SelectEntryControl(bool aForward)
    {
        // The control is focused first, then focus goes to the first descendant (forward) or last
        // (backward); the result is whether MoveFocus succeeded.
        Focus();
        var lDirection = FocusNavigationDirection.First;
        if (!aForward)
            lDirection = FocusNavigationDirection.Last;
        var lNavigator = new TraversalRequest(lDirection);
        return MoveFocus(lNavigator);
    }

    void IHYCrossPlatformVisualPluginEx.RemoveFocus()
    {
    }

    public event HostChangedEventHandler HostChanged
    {
        // Combine and Remove update the backing field that the Host setter and ProcessTabKey
        // invoke.
        add { fHostChanged = Delegate.Combine(fHostChanged, value) as HostChangedEventHandler; }
        remove { fHostChanged = Delegate.Remove(fHostChanged, value) as HostChangedEventHandler; }
    }

    [Category("Key")]
    public event TabKeyPressedEventHandler TabKeyPressed
    {
        add { fTabKeyPressed = Delegate.Combine(fTabKeyPressed, value) as TabKeyPressedEventHandler; }
        remove { fTabKeyPressed = Delegate.Remove(fTabKeyPressed, value) as TabKeyPressedEventHandler; }
    }

    /**********************************************
     *                                            *
     *           Protected Methods                *
     *                                            *
     * ********************************************/

    /// <summary>
    /// Lets a FireMonkey host take over a Tab key press.
    /// </summary>
    /// <param name="e">Key Event Args, used for processing.</param>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Only for FireMonkey hosts: Tab is offered to the parent through HM_WANTKEY, and a reply
        // of 1 marks the key handled so WPF does not move focus.
        if (fFireMonkeyHost)
        {
            if (Key.Tab == e.Key && UnsafeNativeMethods.SendMessage(fParentHandle, HM_WANTKEY, VK_TAB, 0) == 1)
            {
                e.Handled = true;
                return;
            }
        }

        base.OnPreviewKeyDown(e);
    }

    protected virtual bool ChildSelectNextControl(bool aForward)
    {
        bool lResult = false;
        var lDirection = aForward ? FocusNavigationDirection.Next : FocusNavigationDirection.Previous;
        var lNavigator = new TraversalRequest(lDirection);
        // If nothing has keyboard focus, both type checks fail and the result stays false.
        var lFocused = (DependencyObject)Keyboard.FocusedElement;
        // The flag is cleared before traversal; OnNoMoreTabStops sets it when navigation runs out
        // of stops, and the result is then forced to false so ProcessTabKey falls back to the
        // parent.
        LastControlReached = false;
        if (lFocused is UIElement)
            lResult = ((UIElement)lFocused).MoveFocus(lNavigator);
        else if (lFocused is ContentElement)
            lResult = ((ContentElement)lFocused).MoveFocus(lNavigator);

        if (LastControlReached)
            lResult = false;
        return lResult;
    }

    /**********************************************
     *                                            *
     *           Private Methods                  *
     *                                            *
     * ********************************************/

    void IWinFormsVisualPlugin.ShowParented(WinControl aParent)
    {
        // No native parent handle is recorded when parented to a WinForms control.
        fParentHandle = IntPtr.Zero;

        // Opacity drops to 0 before the host is shown so the fade starts from invisible.
        if (FadeOnShow)
            Opacity = 0f;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;
        WinformHost.Parent = aParent;
        WinformHost.Show();
        // The host takes the parent's current Width and Height, starting at its top-left corner.
        WinformHost.SetBounds(0, 0, aParent.Width, aParent.Height);

        if (FadeOnShow)
        {
            // Fades opacity from 0 to 1 over FadeDuration milliseconds, 250 by default.
            var lAnimation = new DoubleAnimation(0, 1, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, FadeDuration)));
            BeginAnimation(OpacityProperty, lAnimation);
        }
        fVisible = true;
    }

    void IWPFVisualPlugin.ShowParented(UIElement aParent)
    {
        fParentHandle = IntPtr.Zero;
        if (FadeOnShow)
            Opacity = 0f;
        if (fWinformHost != null)
        {
            // The child is cleared before disposal, releasing this control from the ElementHost
            // before it is added to the WPF parent.
            fWinformHost.Child = null;
            fWinformHost.Dispose();
            fWinformHost = null;
        }

        ((IAddChild)aParent).AddChild(this);
        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;

        if (FadeOnShow)
        {
            var lAnimation = new DoubleAnimation(0, 1, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, FadeDuration)));
            BeginAnimation(OpacityProperty, lAnimation);
        }
        fVisible = true;
    }

    void IHYCrossPlatformVisualPlugin.ShowParented(IntPtr aParentHandle)
    {
        // The handle is kept as the target of later SendMessage calls.
        fParentHandle = aParentHandle;
        if (FadeOnShow)
            Opacity = 0f;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;
        WinformHost.Show();

        // The ElementHost window is reparented into the native window; reading Handle creates that
        // window if needed.
        UnsafeNativeMethods.SetParent(WinformHost.Handle, aParentHandle);

        if (FadeOnShow)
        {
            var lAnimation = new DoubleAnimation(0, 1, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, FadeDuration)));
            BeginAnimation(OpacityProperty, lAnimation);
        }
        fVisible = true;

        // A matching reply enables Tab interception in OnPreviewKeyDown and the fallback in
        // SetFocus.
        fFireMonkeyHost = UnsafeNativeMethods.SendMessage(aParentHandle, HM_QUERYFIREMONKEY, 0, 0) == FMX_HOST;

        // We need the KeyboardInputSite (IKeyboardInputSite) to have a Sink.
        IKeyboardInputSite lSite = (IKeyboardInputSite)WinformHost.HostContainer;
        if (lSite != null)
            lSite.Sink.KeyboardInputSite = this;

        // Older runtimes need the drop targets of the existing sources registered.
        if (Environment.Version.Major < 4)
        {
            // Both members are non-public and found by reflection; if either is missing the method
            // returns, after the control has already been shown.
            var lMethod = typeof(DragDrop).GetMethod("RegisterDropTarget", BindingFlags.Static | BindingFlags.NonPublic);
            if (lMethod == null)
                return;

            var lRegisteredDropCount = typeof(HwndSource).GetField("_registeredDropTargetCount", BindingFlags.Instance | BindingFlags.NonPublic);
            if (lRegisteredDropCount == null)
                return;

            IEnumerable lSources = PresentationSource.CurrentSources;
            if (lSources != null)
            {
                var lEnumerator = lSources.GetEnumerator();
                if (lEnumerator != null)
                {
                    try
                    {
                        while (lEnumerator.MoveNext())
                        {
                            // Each current source must be an HwndSource or the cast throws; each
                            // one gets RegisterDropTarget on its handle and its count raised by
                            // one.
                            var source = (HwndSource)lEnumerator.Current;
                            lMethod.Invoke(null, new object[] { source.Handle });
                            int count = (int)lRegisteredDropCount.GetValue(source);
                            lRegisteredDropCount.SetValue(source, count + 1);
                        }
                    }
                    finally
                    {
                        // The enumerator is disposed when it supports IDisposable, even if a
                        // reflective call throws.
                        var lDisposable = lEnumerator as IDisposable;
                        if (lDisposable != null)
                            lDisposable.Dispose();
                    }
                }
            }
        }
    }

    void IKeyboardInputSite.Unregister()
    {
    }

    bool IKeyboardInputSite.OnNoMoreTabStops(TraversalRequest request)
    {
        // Returning false reports that this site did not take focus; the flag tells
        // ChildSelectNextControl that traversal hit the end.
        LastControlReached = true;
        return false;
    }

    void IHYCrossPlatformVisualPlugin.Show()
    {
        // Acts only when a host exists and the plugin is hidden; fVisible is set before the
        // animation so the completion handler keeps the host shown.
        if (fWinformHost != null && !fVisible)
        {
            fVisible = true;
            if (fFadeOnShow)
            {
                // The host is shown before fading so the fade-in is visible.
                fWinformHost.Show();

                var lAnimation = new DoubleAnimation(0, 1, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, FadeDuration)));
                lAnimation.Completed += OnFadeInCompleted;
                BeginAnimation(OpacityProperty, lAnimation);
            }
            else
                fWinformHost.Show();
        }
    }

    void IHYCrossPlatformVisualPlugin.Hide()
    {
        if (fWinformHost != null && fVisible)
        {
            fVisible = false;
            // During a fade-out the host stays shown; OnFadeInCompleted hides it afterward because
            // fVisible is already false.
            if (fFadeOnShow)
            {
                var lAnimation = new DoubleAnimation(1, 0, new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, FadeDuration)));
                lAnimation.Completed += OnFadeInCompleted;
                BeginAnimation(OpacityProperty, lAnimation);
            }
            else
                fWinformHost.Hide();
        }
    }

    bool IHYCrossPlatformVisualPlugin.Visible
    {
        set
        {
            // Show or Hide runs only when the value actually changes.
            if (value != fVisible)
            {
                if (value)
                    ((IHYCrossPlatformVisualPlugin)this).Show();
                else
                    ((IHYCrossPlatformVisualPlugin)this).Hide();
            }
        }
        get { return fVisible; }
    }

    void IHYCrossPlatformVisualPlugin.SetFocus()
    {
        // If Focus fails under a FireMonkey host, focus goes to the first child instead.
        if (!Focus() && fFireMonkeyHost)
            ((IHYCrossPlatformVisualPlugin)this).SelectEntryControl(true);
    }

    private void OnFadeInCompleted(object sender, EventArgs e)
    {
        // After either animation, host visibility follows fVisible: true after fade-in, false
        // after fade-out.
        if (fWinformHost != null)
            fWinformHost.Visible = fVisible;
    }

    private void OnPluginUnloaded(object sender, RoutedEventArgs e)
    {
        // The host is detached and disposed; a later WinForms or native ShowParented creates a new
        // one through WinformHost.
        if (fWinformHost != null)
        {
            fWinformHost.Child = null;
            fWinformHost.Parent = null;
            fWinformHost.Dispose();
            fWinformHost = null;
        }
    }

    private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Sent on every keyboard focus gain when the host is unmanaged.
        if (fUnmanagedHost)
            UnsafeNativeMethods.SendMessage(fParentHandle, PM_RESETLASTCONTROL, 0, 0);
    }
}
