/*
 * Read-only view of one friend's profile. SetFriend writes name, id, nick, birthday, phone, email
 * and the CY URL into a full-window text box, with a blank line after each. The close menu hides
 * the form instead of disposing it, so it can be filled again for another friend.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZaldeNex.Entity;

namespace ZaldeNex
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class ProfileViewForm : System.Windows.Forms.Form
	{
		private MainForm main;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TextBox profileTextBox;
		/// <summary>
		/// Left menu item with a blank caption and no click handler.
		/// </summary>
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem closeMenu;

		public ProfileViewForm(MainForm main)
		{
			this.main = main;
			InitializeComponent();
		}

		public void SetFriend(Friend friend)
		{
			String profile = "";
			profile += "이름   : " + friend.name + "\r\n\r\n";
			profile += "ID     : " + friend.id + "\r\n\r\n";
			profile += "대화명 : " + friend.nick + "\r\n\r\n";
			// The birthday is followed by "(-)" when bLunar is set and "(+)" otherwise.
			profile += "생일   : " + friend.birthday + " (" + (friend.bLunar ? "-" : "+") + ")\r\n\r\n";
			profile += "핸드폰 : " + friend.phone + "\r\n\r\n";
			profile += "e메일  : " + friend.email + "\r\n\r\n";			
			profile += "싸이   : " + friend.GetCYURL();

			this.profileTextBox.Text = profile;
		}

		private void ProfileViewForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
		
		}

		private void ProfileViewForm_Activated(object sender, System.EventArgs e) {
		
		}

		private void closeMenu_Click(object sender, System.EventArgs e) {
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
			this.profileTextBox = new System.Windows.Forms.TextBox();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.closeMenu = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.closeMenu);
			// 
			// profileTextBox
			// 
			this.profileTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.profileTextBox.Location = new System.Drawing.Point(0, 0);
			this.profileTextBox.Multiline = true;
			this.profileTextBox.Name = "profileTextBox";
			this.profileTextBox.Size = new System.Drawing.Size(240, 268);
			this.profileTextBox.TabIndex = 0;
			// 
			// menuItem1
			// 
			this.menuItem1.Text = " ";
			// 
			// closeMenu
			// 
			this.closeMenu.Text = "닫기";
			this.closeMenu.Click += new System.EventHandler(this.closeMenu_Click);
			// 
			// ProfileViewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.profileTextBox);
			this.Menu = this.mainMenu1;
			this.Name = "ProfileViewForm";
			this.Text = "ZaldeNex";
			this.Activated += new System.EventHandler(this.ProfileViewForm_Activated);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ProfileViewForm_Closing);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
