/*
 * Shows a small top-most status window with a logo and a caption, and blocks input to the calling
 * thread's other windows. On Windows, ShowMe displays the form, then disables and records every
 * other visible, enabled top-level window of the current thread. HideMe re-enables exactly the
 * recorded windows and closes the form. Dispose calls HideMe, so disposing a shown form also
 * restores those windows. ShowMe and HideMe must alternate, because the disable step throws while
 * windows are still recorded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;

namespace BranoMex.Everwood.Status
{
  public class StatusForm : System.Windows.Forms.Form, IDisposable
  {
   public delegate bool EnumThreadWndProc(IntPtr hwnd, IntPtr lParam);

   private System.Windows.Forms.PictureBox img_Logo;
   [DllImport("user32.dll", SetLastError=true)]
   public static extern bool EnumThreadWindows(
    [MarshalAs(UnmanagedType.U4)] int dwThreadId,
    EnumThreadWndProc lpfn,
    IntPtr lParam);
   [DllImport("kernel32")]
   public static extern int GetCurrentThreadId();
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

   private System.Windows.Forms.Label lbl_Caption;

   private System.ComponentModel.Container components = null;

   /// <summary>
   /// Holds the windows disabled by DisableTaskWindows. Only EnableTaskWindows empties it.
   /// </summary>
   private ArrayList TaskWindowList = new ArrayList();
   private IntPtr TaskActiveWindow;

   /// <summary>
   /// Set only after a show completes, so HideMe and Dispose do nothing for a form that was never
   /// shown.
   /// </summary>
   private bool fShown = false;

   private class TaskWin
   {
    public IntPtr window;
    public TaskWin(IntPtr iWindow)
    {
     window = iWindow;
    }
   }

   public StatusForm()
   {
    InitializeComponent();
   }

   private void InitializeComponent()
   {
    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StatusForm));
    this.img_Logo = new System.Windows.Forms.PictureBox();
    this.lbl_Caption = new System.Windows.Forms.Label();
    this.SuspendLayout();
    // 
    // img_Logo
    // 
    this.img_Logo.Image = ((System.Drawing.Image)(resources.GetObject("img_Logo.Image")));
    this.img_Logo.Location = new System.Drawing.Point(8, 8);
    this.img_Logo.Name = "img_Logo";
    this.img_Logo.Size = new System.Drawing.Size(48, 48);
    this.img_Logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
    this.img_Logo.TabIndex = 0;
    this.img_Logo.TabStop = false;
    // 
    // lbl_Caption
    // 
    this.lbl_Caption.AutoSize = true;
    this.lbl_Caption.Location = new System.Drawing.Point(65, 25);
    this.lbl_Caption.Name = "lbl_Caption";
    this.lbl_Caption.Size = new System.Drawing.Size(216, 16);
    this.lbl_Caption.TabIndex = 1;
    this.lbl_Caption.Text = "Installing components with Visual Studio...";
    // 
    // StatusForm
    // 
    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.ClientSize = new System.Drawing.Size(314, 64);
    this.Controls.Add(this.lbl_Caption);
    this.Controls.Add(this.img_Logo);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "StatusForm";
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
    this.Text = "BranoMex Everwood";
    this.TopMost = true;
    this.ResumeLayout(false);
   }

   protected override void Dispose(bool disposing)
   {
    HideMe();
    if(disposing && components != null)
     components.Dispose();
    base.Dispose(disposing);
   }

   //based off code from http://support.microsoft.com/default.aspx?scid=kb;en-us;829067&Product=ie6
   public bool DoDisableWindow(IntPtr hwnd, IntPtr lParam)
   {
    // Called by EnumThreadWindows for each window. It skips the status form and any window already
    // hidden or disabled, so the later re-enable never turns on a window that was off before.
    // Returning true keeps the enumeration going.
    if((hwnd != this.TaskActiveWindow) && IsWindowVisible(hwnd) && IsWindowEnabled(hwnd))
    {
     TaskWin tWin = new TaskWin(hwnd);
     TaskWindowList.Add(tWin);
     EnableWindow(hwnd, false);
    }
    return true;
   }

   private void EnableTaskWindows()
   {
    for(int i = 0; i < this.TaskWindowList.Count; i++)
    {
     TaskWin tWin = TaskWindowList[i] as TaskWin;
     // A recorded window may have been destroyed since, so only live handles are re-enabled.
     if(IsWindow(tWin.window)) 
      EnableWindow(tWin.window, true);
    }
    TaskWindowList.Clear();
   }

   private void DisableTaskWindows(IntPtr ActiveWindow)
   {
    if(TaskWindowList.Count != 0) throw new Exception("Already showed!");
    // user32 and kernel32 exist only on Windows; elsewhere (Mono) the other windows stay enabled.
    if(Environment.OSVersion.Platform != PlatformID.Win32NT) return;
    this.TaskActiveWindow = ActiveWindow;
    try 
    {
      EnumThreadWindows(GetCurrentThreadId(), new EnumThreadWndProc(DoDisableWindow), IntPtr.Zero);
    } 
    catch(Exception e) 
    {
      // Re-enables the windows disabled before the failure, so none stays locked.
      EnableTaskWindows();
      throw e;
    }
   }

   public void ShowMe(IWin32Window iParent, string aCaption)
   {
    if(iParent != null && Environment.OSVersion.Platform == PlatformID.Win32NT) SetParent(this.Handle, iParent.Handle);
    lbl_Caption.Text = aCaption;
    // The label sizes itself to the caption, and the form is made to end 8 pixels past the label's
    // right edge.
    Width = lbl_Caption.Left + lbl_Caption.Width + 8;
    this.Show();
    DisableTaskWindows(this.Handle);
    // Pumps pending messages so the form can paint before control returns to the caller.
    Application.DoEvents();
    fShown = true;
   }

   public void HideMe()
   {
    if(fShown)
    {
      fShown = false;
      EnableTaskWindows();
      this.Close();
    }
   }
  }
}
