/*
 * Edits four settings that live on main: friend name display, friend list grouping, sound and chat
 * font size. Each time the form is shown, the controls are refilled from main, so cancel just
 * hides and unsaved edits vanish. Save copies all four back, persists them and, when a user is
 * logged in, rebuilds the friend tree.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZaldeNex.Entity;

namespace ZaldeNex
{
	/// <summary>
	/// 친구 이름 표시, 친구 목록 그룹, 소리, 대화 글꼴 크기를 고치는 설정 창
	/// </summary>
	public class OptionForm : System.Windows.Forms.Form
	{
		private MainForm main;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem saveMenu;
		private System.Windows.Forms.MenuItem cancelMenu;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label nameShowLabel;
		private System.Windows.Forms.ComboBox nameShowComboBox;
		private System.Windows.Forms.Label groupingLabel;
		private System.Windows.Forms.ComboBox groupingComboBox;
		private System.Windows.Forms.CheckBox soundCheckBox;
		private System.Windows.Forms.Label fontSizeLabel;
		private System.Windows.Forms.NumericUpDown fontSizeUpDown;

		public OptionForm(MainForm main)
		{
			this.main = main;
			InitializeComponent();
		}

		/// <summary>
		/// 창이 열릴 때마다 지금 설정을 보여준다.
		/// </summary>
		private void OptionForm_VisibleChanged(object sender, System.EventArgs e)
		{
			if(!this.Visible)
				return;
			// Each combo index must be -1 or in range, 0 to 3 here and 0 to 2 for grouping, or the
			// setter throws.
			nameShowComboBox.SelectedIndex = main.howToFriendNameShow;
			groupingComboBox.SelectedIndex = main.howToGrouping;
			soundCheckBox.Checked = main.soundPlay;
			// The up-down takes only 6 to 30, so a stored size outside that range throws rather
			// than being clamped.
			fontSizeUpDown.Value = main.FontSize;
		}

		private void saveMenu_Click(object sender, System.EventArgs e)
		{
			main.howToFriendNameShow = nameShowComboBox.SelectedIndex;
			main.howToGrouping = groupingComboBox.SelectedIndex;
			main.soundPlay = soundCheckBox.Checked;
			main.FontSize = (int)fontSizeUpDown.Value;
			// Called after all four fields are updated.
			main.property.SaveProperty();
			if(User.LoginUser != null)
			{
				// Without a logged-in user the tree is left as it is.
				main.MakeFriendTree();
			}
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
			this.saveMenu = new System.Windows.Forms.MenuItem();
			this.cancelMenu = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.nameShowLabel = new System.Windows.Forms.Label();
			this.nameShowComboBox = new System.Windows.Forms.ComboBox();
			this.groupingLabel = new System.Windows.Forms.Label();
			this.groupingComboBox = new System.Windows.Forms.ComboBox();
			this.soundCheckBox = new System.Windows.Forms.CheckBox();
			this.fontSizeLabel = new System.Windows.Forms.Label();
			this.fontSizeUpDown = new System.Windows.Forms.NumericUpDown();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.saveMenu);
			this.mainMenu1.MenuItems.Add(this.cancelMenu);
			// 
			// saveMenu
			// 
			this.saveMenu.Text = "저장";
			this.saveMenu.Click += new System.EventHandler(this.saveMenu_Click);
			// 
			// cancelMenu
			// 
			this.cancelMenu.Text = "취소";
			this.cancelMenu.Click += new System.EventHandler(this.cancelMenu_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.nameShowLabel);
			this.panel1.Controls.Add(this.nameShowComboBox);
			this.panel1.Controls.Add(this.groupingLabel);
			this.panel1.Controls.Add(this.groupingComboBox);
			this.panel1.Controls.Add(this.soundCheckBox);
			this.panel1.Controls.Add(this.fontSizeLabel);
			this.panel1.Controls.Add(this.fontSizeUpDown);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// nameShowLabel
			// 
			this.nameShowLabel.Location = new System.Drawing.Point(4, 10);
			this.nameShowLabel.Name = "nameShowLabel";
			this.nameShowLabel.Size = new System.Drawing.Size(232, 18);
			this.nameShowLabel.Text = "친구 이름 표시";
			// 
			// nameShowComboBox
			// 
			this.nameShowComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.nameShowComboBox.Items.Add("이름");
			this.nameShowComboBox.Items.Add("대화명");
			this.nameShowComboBox.Items.Add("이름+ID");
			this.nameShowComboBox.Items.Add("이름+대화명");
			this.nameShowComboBox.Location = new System.Drawing.Point(4, 30);
			this.nameShowComboBox.Name = "nameShowComboBox";
			this.nameShowComboBox.Size = new System.Drawing.Size(232, 22);
			this.nameShowComboBox.TabIndex = 0;
			// 
			// groupingLabel
			// 
			this.groupingLabel.Location = new System.Drawing.Point(4, 62);
			this.groupingLabel.Name = "groupingLabel";
			this.groupingLabel.Size = new System.Drawing.Size(232, 18);
			this.groupingLabel.Text = "친구 목록 보기";
			// 
			// groupingComboBox
			// 
			this.groupingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.groupingComboBox.Items.Add("그룹별 (모든 친구)");
			this.groupingComboBox.Items.Add("그룹별 (온라인 친구만)");
			this.groupingComboBox.Items.Add("상태별");
			this.groupingComboBox.Location = new System.Drawing.Point(4, 82);
			this.groupingComboBox.Name = "groupingComboBox";
			this.groupingComboBox.Size = new System.Drawing.Size(232, 22);
			this.groupingComboBox.TabIndex = 1;
			// 
			// soundCheckBox
			// 
			this.soundCheckBox.Location = new System.Drawing.Point(4, 114);
			this.soundCheckBox.Name = "soundCheckBox";
			this.soundCheckBox.Size = new System.Drawing.Size(232, 22);
			this.soundCheckBox.TabIndex = 2;
			this.soundCheckBox.Text = "소리 켜기";
			// 
			// fontSizeLabel
			// 
			this.fontSizeLabel.Location = new System.Drawing.Point(4, 148);
			this.fontSizeLabel.Name = "fontSizeLabel";
			this.fontSizeLabel.Size = new System.Drawing.Size(120, 18);
			this.fontSizeLabel.Text = "대화 글꼴 크기";
			// 
			// fontSizeUpDown
			// 
			this.fontSizeUpDown.Location = new System.Drawing.Point(130, 146);
			this.fontSizeUpDown.Minimum = new decimal(6);
			this.fontSizeUpDown.Maximum = new decimal(30);
			this.fontSizeUpDown.Name = "fontSizeUpDown";
			this.fontSizeUpDown.Size = new System.Drawing.Size(60, 22);
			this.fontSizeUpDown.TabIndex = 3;
			this.fontSizeUpDown.Value = new decimal(10);
			// 
			// OptionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "OptionForm";
			this.Text = "MateOn설정";
			this.VisibleChanged += new System.EventHandler(this.OptionForm_VisibleChanged);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
