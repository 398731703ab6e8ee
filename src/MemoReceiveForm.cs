/*
 * Displays one received memo read-only. The constructor fills the sender, date and content from
 * the Memo, and reply hands the sender to main.MemoReply before closing the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZaldeNex.Entity;

namespace ZaldeNex
{
	/// <summary>
	/// 받은 쪽지를 보여주는 창
	/// </summary>
	public class MemoReceiveForm : System.Windows.Forms.Form
	{
		private MainForm main;
		private Memo memo;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem replyMenu;
		private System.Windows.Forms.MenuItem closeMenu;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label friendLabel;
		private System.Windows.Forms.Label dateLabel;
		private System.Windows.Forms.TextBox contentTextBox;

		public MemoReceiveForm(MainForm main, Memo memo)
		{
			this.main = main;
			this.memo = memo;

			InitializeComponent();

			// 친구 목록에 없는 사람이 보낸 쪽지는 이름을 보여주지 않는다.
			friendLabel.Text = "보낸이 : " + (memo.friend == null ? "" : memo.friend.GetShowName());
			// The date is shown exactly as the Memo holds it.
			dateLabel.Text = "날짜 : " + memo.date;
			contentTextBox.Text = memo.content;
			this.Text = "받은 쪽지";
		}

		private void replyMenu_Click(object sender, System.EventArgs e)
		{
			// With no known sender there is no one to reply to, so the click does nothing and the
			// window stays open.
			if(memo.friend == null)
			{
				return;
			}
			main.MemoReply(memo.friend);
			// Closed, not hidden as the settings forms are, so each window lives for one memo.
			Close();
		}

		private void closeMenu_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.replyMenu = new System.Windows.Forms.MenuItem();
			this.closeMenu = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.friendLabel = new System.Windows.Forms.Label();
			this.dateLabel = new System.Windows.Forms.Label();
			this.contentTextBox = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.replyMenu);
			this.mainMenu1.MenuItems.Add(this.closeMenu);
			// 
			// replyMenu
			// 
			this.replyMenu.Text = "답장";
			this.replyMenu.Click += new System.EventHandler(this.replyMenu_Click);
			// 
			// closeMenu
			// 
			this.closeMenu.Text = "닫기";
			this.closeMenu.Click += new System.EventHandler(this.closeMenu_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.contentTextBox);
			this.panel1.Controls.Add(this.dateLabel);
			this.panel1.Controls.Add(this.friendLabel);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// friendLabel
			// 
			this.friendLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.friendLabel.Location = new System.Drawing.Point(0, 0);
			this.friendLabel.Name = "friendLabel";
			this.friendLabel.Size = new System.Drawing.Size(240, 20);
			// 
			// dateLabel
			// 
			this.dateLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.dateLabel.Location = new System.Drawing.Point(0, 20);
			this.dateLabel.Name = "dateLabel";
			this.dateLabel.Size = new System.Drawing.Size(240, 20);
			// 
			// contentTextBox
			// 
			this.contentTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contentTextBox.Location = new System.Drawing.Point(0, 40);
			this.contentTextBox.Multiline = true;
			this.contentTextBox.Name = "contentTextBox";
			this.contentTextBox.ReadOnly = true;
			this.contentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.contentTextBox.Size = new System.Drawing.Size(240, 228);
			this.contentTextBox.TabIndex = 0;
			// 
			// MemoReceiveForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "MemoReceiveForm";
			this.Text = "ZaldeNex";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
