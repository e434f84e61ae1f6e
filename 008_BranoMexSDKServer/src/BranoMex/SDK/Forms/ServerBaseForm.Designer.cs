using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BranoMex.SDK.Forms
{
	public partial class ServerBaseForm : Form
	{
		// Properties

		[DefaultValue("RO.SDK Server")]
		[Category("Appearance")]
		public string ServerName
		{
			get { return fServerName; }
			set { fServerName = value; Text = value; notifyIcon.Text = value; AboutMenuItem.Text = value; }
		}

		[Category("Appearance")]
		public Icon TrayIcon
		{
			get { return notifyIcon.Icon; }
			set { notifyIcon.Icon = value; }
		}

		[Category("Appearance")]
		[DefaultValue(false)]
		public Boolean ShowBalloonTip
		{
			get { return fShowBalloonTip; }
			set { fShowBalloonTip = value; }
		}

		[Category("Appearance")]
		[DefaultValue("")]
		public String ShowBalloonFlagRegistryKey
		{
			get { return fShowBalloonFlagRegistryKey; }
			set { fShowBalloonFlagRegistryKey = value; }
		}


		// Event Handlers

		private void ServerBaseForm_SizeChanged( object sender, EventArgs e )
		{
			FormAction_FormSizeChanged();
		}

		private void notifyIcon_MouseClick( Object sender, MouseEventArgs e )
		{
			if (e.Button == MouseButtons.Left)
				FormAction_RestoreForm();
		}

		private void ServerControlMenuItem_Click( object sender, EventArgs e )
		{
			if (IsServerActive)
				DoStopServer();
			else
				DoStartServer();
		}

		private void ServerShutdownMenuItem_Click( object sender, EventArgs e )
		{
			FormAction_CloseForm();
		}

		private void ServerBaseForm_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)27) // Escape
				this.WindowState = FormWindowState.Minimized;
		}

		#region Fields

		private static readonly bool IsWindowsHost;

		private String fServerName;
		private Boolean fShowBalloonTip;
		private String fShowBalloonFlagRegistryKey;

		#endregion

		static ServerBaseForm()
		{
			PlatformID platform = Environment.OSVersion.Platform;
			IsWindowsHost = platform == PlatformID.Win32NT || platform == PlatformID.Win32S || platform == PlatformID.Win32Windows;
		}


		// Methods

		protected void DoStartServer()
		{
			if (IsServerActive)
				DoStopServer();

			StartServer();

			if (IsServerActive)
				ServerControlMenuItem.Text = "Stop server";

			if (TrayIcon == null)
				TrayIcon = Icon;

			notifyIcon.Visible = true;
			notifyIcon.Text = ServerName;
		}

		protected void DoStopServer()
		{
			ServerControlMenuItem.Text = "Start server";
			notifyIcon.Text = ServerName + " (paused)";

			if (IsServerActive)
				StopServer();
		}

		protected void DoShutdownServer()
		{
			ShutdownServer();
		}

		private Boolean ReadShowBalloonFlag()
		{
			if (!IsWindowsHost)
				return false;
			try
			{
				if (String.IsNullOrEmpty(fShowBalloonFlagRegistryKey))
					return true;

				String[] keys = fShowBalloonFlagRegistryKey.Split(new String[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
				RegistryKey key = Registry.CurrentUser;
				for (Int32 i = 0; i < keys.Length; i++)
				{
					if (key == null)
						return false;
					key = key.OpenSubKey(keys[i], RegistryKeyPermissionCheck.ReadSubTree);
				}
				if (key == null)
					return false;

				Int32 showBalloonTip = (Int32)key.GetValue("ShowBalloonTip", 1, RegistryValueOptions.None);
				return showBalloonTip == 1;
			}
			catch (Exception)
			{ }

			return true;
		}

		private void WriteShowBalloonFlag(Boolean aFlag)
		{
			if (!IsWindowsHost)
				return;
			if (String.IsNullOrEmpty(fShowBalloonFlagRegistryKey))
				return;

			try
			{
				String[] keys = fShowBalloonFlagRegistryKey.Split(new String[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
				RegistryKey key = Registry.CurrentUser;
				for (Int32 i = 0; i < keys.Length; i++)
				{
					if (key == null)
						break;
					key = key.OpenSubKey(keys[i], RegistryKeyPermissionCheck.ReadWriteSubTree)
					  ?? key.CreateSubKey(keys[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
				}
				if (key != null)
					key.SetValue("ShowBalloonTip", aFlag ? 1 : 0, RegistryValueKind.DWord);
			}
			catch (Exception)
			{ }
		}

		protected virtual void StartServer()
		{ }

		protected virtual void StopServer()
		{ }

		protected virtual bool IsServerActive
		{
			get { return true; }
		}

		protected virtual void ShutdownServer()
		{
			StopServer();
		}

		private void FormAction_FormSizeChanged()
		{
			ShowInTaskbar = IsWindowsHost ? (this.WindowState != FormWindowState.Minimized) : true;
			FormBorderStyle = (this.WindowState == FormWindowState.Minimized) ? FormBorderStyle.SizableToolWindow : FormBorderStyle.FixedDialog;
			if (this.WindowState == FormWindowState.Minimized)
			{
				if (fShowBalloonTip)
				{
					if (ReadShowBalloonFlag())
					{
						notifyIcon.ShowBalloonTip(2000, string.Empty, ServerName, ToolTipIcon.None);
						WriteShowBalloonFlag(false);
					}
					fShowBalloonTip = false;
				}
			}
		}

		private void FormAction_RestoreForm()
		{
			WindowState = (this.WindowState == FormWindowState.Minimized) ? FormWindowState.Normal : FormWindowState.Minimized;
			ShowInTaskbar = IsWindowsHost ? (WindowState != FormWindowState.Minimized) : true;
		}

		private void FormAction_CloseForm()
		{
			DoShutdownServer();
			Close();
		}
	}
}
