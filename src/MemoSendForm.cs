/*
 * Window for writing a memo to one friend. SetFriend prepares it; the send menu wraps the text in
 * a Memo and passes it to the main form's network, and the cancel menu closes the window. The soft
 * input panel is enabled while the form is active and disabled on closing, and each change resizes
 * the panel and text box so the text stays above the keyboard.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ZaldeNex.Entity;

namespace ZaldeNex
{
	/// <summary>
	/// Summary description for MemoSendForm.
	/// </summary>
	public class MemoSendForm : System.Windows.Forms.Form
	{
		private MainForm main;
		private Friend friend;
		/// <summary>
		/// Last memo sent from this form; null until the first send.
		/// </summary>
		public Memo memo;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.MenuItem sendMenu;
		private System.Windows.Forms.MenuItem cancelMenu;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox sendTextBox;
		private System.Windows.Forms.Label friendLabel;
		
		public MemoSendForm(MainForm main)
		{
			this.main = main;

			InitializeComponent();

			InitializeComponentManually();
		}

		public void SetFriend(Friend friend)
		{
			this.friend = friend;
			friendLabel.Text = "수신 : " + friend.GetShowName();
			// Clears the previous text so the form can be reused for another friend.
			this.sendTextBox.Text = "";
			this.Text = "쪽지 쓰기";
		}

		private void MemoSendForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			inputPanel1.Enabled = false;
		}

		private void MemoSendForm_Activated(object sender, System.EventArgs e) {
			inputPanel1.Enabled = true;
		}

		private void cancelMenu_Click(object sender, System.EventArgs e) {
			Close();
		}

		private void sendMenu_Click(object sender, System.EventArgs e) {
			// Text of only whitespace is refused; any other text is sent untrimmed.
			if(sendTextBox.Text.Trim() == "")
			{
				MessageBox.Show("내용이 없습니다.");
				return;
			}
			memo = new Memo();

			memo.friend = this.friend;
			memo.content = sendTextBox.Text;
			main.network.SendMemo(memo);

			Close();
		}

		private void inputPanel1_EnabledChanged(object sender, System.EventArgs e) {
			try
			{
				// VisibleDesktop is the screen area the input panel leaves free. With the panel
				// up, panel1 is undocked and sized to that height; with it down, panel1 fills the
				// form. The text box always takes the height left below the label.
				Rectangle r = inputPanel1.VisibleDesktop;

				if(inputPanel1.Enabled)
				{
					this.panel1.Dock = DockStyle.None;
					this.panel1.Size = new Size(this.Width, r.Height);
					this.sendTextBox.Size = new Size(this.Width, this.panel1.Height - this.friendLabel.Height);
				}
				else
				{
					this.panel1.Dock = DockStyle.Fill;
					this.panel1.Size = new Size(this.Width, this.Height);
					this.sendTextBox.Size = new Size(this.Width, this.panel1.Height - this.friendLabel.Height);
				}
			}
			catch{}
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
			this.sendMenu = new System.Windows.Forms.MenuItem();
			this.cancelMenu = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.sendTextBox = new System.Windows.Forms.TextBox();
			this.friendLabel = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.sendMenu);
			this.mainMenu1.MenuItems.Add(this.cancelMenu);
			// 
			// sendMenu
			// 
			this.sendMenu.Text = "보내기";
			this.sendMenu.Click += new System.EventHandler(this.sendMenu_Click);
			// 
			// cancelMenu
			// 
			this.cancelMenu.Text = "취소";
			this.cancelMenu.Click += new System.EventHandler(this.cancelMenu_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.sendTextBox);
			this.panel1.Controls.Add(this.friendLabel);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(320, 186);
			// 
			// sendTextBox
			// 
			this.sendTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.sendTextBox.Location = new System.Drawing.Point(0, -148);
			this.sendTextBox.Multiline = true;
			this.sendTextBox.Name = "sendTextBox";
			this.sendTextBox.Size = new System.Drawing.Size(320, 334);
			this.sendTextBox.TabIndex = 2;
			// 
			// friendLabel
			// 
			this.friendLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.friendLabel.Location = new System.Drawing.Point(0, 0);
			this.friendLabel.Name = "friendLabel";
			this.friendLabel.Size = new System.Drawing.Size(320, 27);
			// 
			// MemoSendForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(131F, 131F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(320, 186);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "MemoSendForm";
			this.Text = "MemoSendForm";
			this.Activated += new System.EventHandler(this.MemoSendForm_Activated);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MemoSendForm_Closing);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void InitializeComponentManually()
		{
			//
			// inputPanel1
			//
			inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			
			this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged);
		
			this.sendTextBox.ScrollBars = ScrollBars.Vertical;
			// With the designer sizes before scaling this is 186 - 27 = 159 pixels high.
			this.sendTextBox.Size = new Size(this.panel1.Width, this.panel1.Height-this.friendLabel.Height);
		}
	}
}
