/*
 * Lets the logged-in user edit their nickname. Each time the form is shown, it copies
 * User.LoginUser.nick into the text box. Confirming stores the text back, asks main's network
 * handle to send the change, refreshes main through NickChange and hides the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZaldeNex.Entity;

namespace ZaldeNex
{
	/// <summary>
	/// 대화명을 바꾸는 창
	/// </summary>
	public class ChangeNickForm : System.Windows.Forms.Form
	{
		private MainForm main;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem okMenu;
		private System.Windows.Forms.MenuItem cancelMenu;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label nickLabel;
		private System.Windows.Forms.TextBox nickTextBox;

		public ChangeNickForm(MainForm main)
		{
			this.main = main;
			InitializeComponent();
		}

		/// <summary>
		/// 창이 열릴 때마다 지금 대화명을 보여준다.
		/// </summary>
		private void ChangeNickForm_VisibleChanged(object sender, System.EventArgs e)
		{
			// Hiding also raises VisibleChanged, so the Visible test keeps a hide from overwriting
			// the box. Before login there is no nick to show.
			if(this.Visible && User.LoginUser != null)
			{
				nickTextBox.Text = User.LoginUser.nick;
			}
		}

		private void okMenu_Click(object sender, System.EventArgs e)
		{
			// A name made only of spaces is refused, but an accepted one is stored untrimmed, so "
			// ab " keeps its spaces.
			if(nickTextBox.Text.Trim() == "")
			{
				MessageBox.Show("대화명이 없습니다.");
				return;
			}
			User.LoginUser.nick = nickTextBox.Text;
			main.network.ChangeUserNick();
			main.NickChange();
			this.Hide();
		}

		private void cancelMenu_Click(object sender, System.EventArgs e)
		{
			this.Hide();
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
			this.okMenu = new System.Windows.Forms.MenuItem();
			this.cancelMenu = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.nickLabel = new System.Windows.Forms.Label();
			this.nickTextBox = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.okMenu);
			this.mainMenu1.MenuItems.Add(this.cancelMenu);
			// 
			// okMenu
			// 
			this.okMenu.Text = "확인";
			this.okMenu.Click += new System.EventHandler(this.okMenu_Click);
			// 
			// cancelMenu
			// 
			this.cancelMenu.Text = "취소";
			this.cancelMenu.Click += new System.EventHandler(this.cancelMenu_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.nickLabel);
			this.panel1.Controls.Add(this.nickTextBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// nickLabel
			// 
			this.nickLabel.Location = new System.Drawing.Point(4, 10);
			this.nickLabel.Name = "nickLabel";
			this.nickLabel.Size = new System.Drawing.Size(232, 18);
			this.nickLabel.Text = "대화명";
			// 
			// nickTextBox
			// 
			this.nickTextBox.Location = new System.Drawing.Point(4, 30);
			this.nickTextBox.Name = "nickTextBox";
			this.nickTextBox.Size = new System.Drawing.Size(232, 21);
			this.nickTextBox.TabIndex = 0;
			// 
			// ChangeNickForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "ChangeNickForm";
			this.Text = "대화명설정";
			this.VisibleChanged += new System.EventHandler(this.ChangeNickForm_VisibleChanged);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
