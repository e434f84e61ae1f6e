/*
 * Builds the tray-driven server form: a notify icon whose context menu has a disabled title item,
 * a start/stop toggle and a shutdown item, separated by two separators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using BranoMex.SDK;

namespace BranoMex.SDK.Forms
{
	public partial class ServerBaseForm : Form
	{
		// Designer features

		public ServerBaseForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				// DoStopServer resets the toggle text and tray text, and stops the server only if
				// it still reports active.
				DoStopServer();
			}
			base.Dispose( disposing );
		}


		// Controls

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
			this.AboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ServerControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ServerShutdownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(126, 6);
			// 
			// toolStripMenuItem4
			// 
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new System.Drawing.Size(126, 6);
			// 
			// AboutMenuItem
			// 
			this.AboutMenuItem.Enabled = false;
			this.AboutMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
			this.AboutMenuItem.Name = "AboutMenuItem";
			this.AboutMenuItem.Size = new System.Drawing.Size(129, 22);
			this.AboutMenuItem.Text = "SERVER NAME";
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.AboutMenuItem,
			this.toolStripMenuItem1,
			this.ServerControlMenuItem,
			this.toolStripMenuItem4,
			this.ServerShutdownMenuItem});
			this.contextMenu.Name = "ContextMenu";
			this.contextMenu.ShowImageMargin = false;
			this.contextMenu.Size = new System.Drawing.Size(130, 82);
			// 
			// ServerControlMenuItem
			// 
			this.ServerControlMenuItem.Name = "ServerControlMenuItem";
			this.ServerControlMenuItem.Size = new System.Drawing.Size(129, 22);
			this.ServerControlMenuItem.Text = "Start server";
			this.ServerControlMenuItem.Click += new System.EventHandler(this.ServerControlMenuItem_Click);
			// 
			// ServerShutdownMenuItem
			// 
			this.ServerShutdownMenuItem.Name = "ServerShutdownMenuItem";
			this.ServerShutdownMenuItem.Size = new System.Drawing.Size(129, 22);
			this.ServerShutdownMenuItem.Text = "Shutdown";
			this.ServerShutdownMenuItem.Click += new System.EventHandler(this.ServerShutdownMenuItem_Click);
			// 
			//	notifyIcon
			// 
			this.notifyIcon.ContextMenuStrip = this.contextMenu;
			this.notifyIcon.Text = "RO SDK Server";
			this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
			this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
			// 
			// ServerBaseForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 264);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ServerBaseForm";
			this.Text = "ServerBaseForm";
			this.SizeChanged += new System.EventHandler(this.ServerBaseForm_SizeChanged);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ServerBaseForm_KeyPress);
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem ServerControlMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ServerShutdownMenuItem;
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
	}
}
