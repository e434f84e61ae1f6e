/*
 * Shows a small top-most window with a caption and logo and, on Windows, disables every other
 * visible, enabled window of the calling thread until it is dismissed. ShowStatus sets the
 * caption, sizes the form to fit it and shows it. Lock then walks the thread's windows through
 * CollectTaskWindow, which records and disables each one except the form itself. Dismiss, which
 * Dispose also calls, re-enables the recorded windows that still exist and closes the form. Lock
 * and Unlock share TaskWindowList, and fShown keeps Dismiss from acting twice.
 */
namespace BranoMex.Everwood;

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

public class StatusForm : System.Windows.Forms.Form
{
    [DllImport("user32.dll", SetLastError=true)]
    public static extern bool EnumThreadWindows
        ([MarshalAs(UnmanagedType.U4)] int dwThreadId,
        WindowEnumProc lpfn,
        IntPtr lParam);		
    public delegate bool WindowEnumProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern bool IsWindow(IntPtr HWnd);

    [DllImport("user32.dll")]
    public static extern bool IsWindowVisible(IntPtr HWnd);

    [DllImport("user32.dll")]
    public static extern bool IsWindowEnabled(IntPtr HWnd);

    [DllImport("user32.dll")]
    public static extern bool EnableWindow(IntPtr HWnd, bool bEnable);

    [DllImport("user32.dll")]
    public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

    [DllImport("kernel32")]
    public static extern int GetCurrentThreadId();

    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.PictureBox img_Logo;
    private System.Windows.Forms.Label lbl_Caption;
    /// <summary>
    /// The window that is left enabled during enumeration; Lock sets it to the form's own handle.
    /// </summary>
    private IntPtr TaskActiveWindow;
    /// <summary>
    /// Holds only the windows this form disabled, so Unlock restores just those. The list is
    /// non-empty while a lock is in place.
    /// </summary>
    private System.Collections.ArrayList TaskWindowList = new System.Collections.ArrayList();	
    private bool fShown = false;

    public StatusForm()
        {
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();
        AddinManagement.AddinManager.ApplyVisualStyleToControls(this);
        }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusForm));
        this.img_Logo = new System.Windows.Forms.PictureBox();
        this.lbl_Caption = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.img_Logo)).BeginInit();
        this.SuspendLayout();
        // 
        // img_Logo
        // 
        resources.ApplyResources(this.img_Logo, "img_Logo");
        this.img_Logo.Name = "img_Logo";
        this.img_Logo.TabStop = false;
        // 
        // lbl_Caption
        // 
        resources.ApplyResources(this.lbl_Caption, "lbl_Caption");
        this.lbl_Caption.Name = "lbl_Caption";
        // 
        // StatusForm
        // 
        resources.ApplyResources(this, "$this");
        this.Controls.Add(this.lbl_Caption);
        this.Controls.Add(this.img_Logo);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "StatusForm";
        this.TopMost = true;
        ((System.ComponentModel.ISupportInitialize)(this.img_Logo)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
        }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
        // Dismiss runs before disposal, so the windows are re-enabled even when the form is
        // disposed without an explicit Dismiss.
        Dismiss();
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Callback for EnumThreadWindows; returning true keeps the enumeration going. Hidden or
    /// already disabled windows are skipped, so Unlock will not enable them later.
    /// </summary>
    public bool CollectTaskWindow(IntPtr hwnd, IntPtr lParam)
        {
        if (hwnd != TaskActiveWindow) {
            if (IsWindowVisible(hwnd)) {
                if (IsWindowEnabled(hwnd)) {
                    TaskWindowList.Add(new TaskWindow(hwnd));
                    EnableWindow(hwnd, false);
                }
            }
        }
        return true;
        }


    private void Unlock()
        {
        for (int i = 0; i < TaskWindowList.Count; i++) {
            TaskWindow window = ((TaskWindow)(TaskWindowList[i]));
            // A recorded window may have been destroyed in the meantime, and IsWindow stops a
            // stale handle from being enabled.
            if (IsWindow(window.Handle)) EnableWindow(window.Handle, true);
        }
        TaskWindowList.Clear();
        }

    private void Lock(IntPtr ActiveWindow)
        {
        // On Windows, calling Lock while windows are still recorded throws, so a second ShowStatus
        // before Dismiss fails.
        if (TaskWindowList.Count != 0) throw new Exception("Already showed!");
        // user32 and kernel32 exist only on Windows; elsewhere (Mono) the other windows stay enabled.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
                
        TaskActiveWindow = ActiveWindow; 
        try {
            // If enumeration throws, the windows already disabled are re-enabled before the
            // exception is rethrown.
            EnumThreadWindows(GetCurrentThreadId(), new WindowEnumProc(this.CollectTaskWindow), System.IntPtr.Zero);
        } catch (Exception e) {
            Unlock();
            throw e;
        }
        }

    public void ShowStatus(IWin32Window iParent, string aCaption)
        {
        // Reparenting happens only on Windows NT, where user32 is available.
        if (iParent != null && Environment.OSVersion.Platform == PlatformID.Win32NT) SetParent(this.Handle, iParent.Handle);
        this.lbl_Caption.Text = aCaption;
        // The form's width is the label's right edge plus 8 pixels; for example, a label at left
        // 60 with width 200 gives 268.
        this.Width = this.lbl_Caption.Left + this.lbl_Caption.Width + 8;
        this.Show();
        Lock(this.Handle);
        // Processes pending messages so the form can paint before the caller carries on with work
        // on this thread.
        Application.DoEvents();
        // This is set only after Lock succeeds, so if Lock throws, Dismiss neither unlocks nor
        // closes the form.
        fShown = true;
        }

    public void Dismiss()
        {
        if (fShown) {
            fShown = false;
            Unlock();
            this.Close();
        }
        }

    public Image LogoImage {
        get {
            return this.img_Logo.Image;
        }

        set {
            this.img_Logo.Image = value;
        }
        }

    #region Nested type: TaskWindow

    /// <summary>
    /// Records the handle of one disabled window so that Unlock can re-enable it.
    /// </summary>
    private class TaskWindow
    {
        public IntPtr Handle;

        // constructor to save the details of the window
        public TaskWindow(IntPtr handle)
        {
            this.Handle = handle;
        }
    }

    #endregion
}
