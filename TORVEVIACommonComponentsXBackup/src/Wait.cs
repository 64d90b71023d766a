/*
 * Borderless, topmost 360 by 60 window, centred on screen and kept out of the taskbar, whose
 * single docked label shows the Message text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TORVEVIA.CommonComponents.XBackup
{
	/// <summary>
	/// 等待窗口：长时间操作时显示的无边框提示窗口。
	/// </summary>
	public class Wait : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;

		public Wait()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 提示信息
		/// </summary>
		public string Message
		{
			get { return lblMessage.Text; }
			set { lblMessage.Text = value; }
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Wait
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(360, 60);
			this.Controls.Add(this.lblMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Wait";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
