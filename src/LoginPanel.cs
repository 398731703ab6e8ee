/*
 * Builds the login screen as a panel that fills its parent. The screen has two text boxes for the
 * halves of the ID, a password box, a combo box of mail domains that fills the second half, two
 * check boxes and a login button. The constructor first creates the controls in
 * InitializeComponent. InitializeComponentManually then picks the QVGA or VGA layout from
 * MainForm.main.Width, wires events and fills the combo box, and only after that are values from
 * main copied into the controls. The Get methods expose what was entered, UpdateProgress drives a
 * progress strip at the bottom, and focus and tap handlers show or hide the Windows CE soft
 * keyboard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;


namespace ZaldeNex
{
	public class LoginPanel : Panel
	{
		/// <summary>
		/// The owning form supplies the starting ID, password, connect setting and version text,
		/// and it receives Login() calls and useDefaultConnect updates.
		/// </summary>
		private MainForm main;
		/// <summary>
		/// These are created here rather than in InitializeComponent because only the VGA layout
		/// uses panel3 and panel5. There they form a header strip with programLabel on the left and
		/// versionLabel on the right.
		/// </summary>
		private Panel panel3 = new Panel();
		private Panel panel5 = new Panel();
		private Panel progressPanel;
		private Label progressLabel;
		private ProgressBar progressBar;
		/// <summary>
		/// This is the soft input panel; ShowKeyboard and HideKeyboard toggle its Enabled flag. It
		/// is created in InitializeComponentManually.
		/// </summary>
		private InputPanel keyboardPanel;
		/// <summary>
		/// InitializeComponent does not create this button; InitializeComponentManually creates it
		/// before either layout method sets its properties.
		/// </summary>
		private Button loginButton;

		public LoginPanel(MainForm main)
		{
			this.main = main;
			// The order matters here. InitializeComponent creates the controls and suspends
			// layout, and the manual step needs them to exist. The values assigned below must come
			// last, or the layout methods' default texts and the combo box selection would replace
			// them.
			InitializeComponent();
			InitializeComponentManually();
			// This overrides the QVGA layout's Checked = true, so the offline box always starts
			// unchecked.
			offlineCheckBox.Checked = false;
			id1TextBox.Text = main.id1;
			id2TextBox.Text = main.id2;
			pwTextBox.Text = main.pw;
			// This is assigned after the CheckStateChanged handler is wired, so any change here
			// writes the same value back to main.useDefaultConnect.
			useConnectCheckBox.Checked = main.useDefaultConnect;			
		}

		/// <summary>
		/// A value of 0 shows the progress strip, 100 hides it, and -1 leaves the bar unchanged; a
		/// null str keeps the current label text. For example, UpdateProgress(null, 50) moves only
		/// the bar, and UpdateProgress(null, 100) fills the bar and hides the strip. Any value
		/// other than -1 goes straight into the bar, so it must lie in the bar's range, which is
		/// left at its default of 0 to 100.
		/// </summary>
		public void UpdateProgress( string str, int value )
		{
			if ( value == 0 )	progressPanel.Visible = true;
			else if ( value == 100 )
				progressPanel.Visible = false;

			if ( str != null )	progressLabel.Text = str;
			if ( value != -1 )	progressBar.Value = value;

			// Refresh repaints at once, so the update shows even if the caller keeps the UI thread
			// busy before returning to the message loop.
			progressBar.Refresh();
			progressLabel.Refresh();
		}

		public string GetID()
		{
			return id1TextBox.Text + "@" + id2TextBox.Text;
		}

		public string GetID1()
		{
			return id1TextBox.Text;
		}

		public string GetID2()
		{
			return id2TextBox.Text;
		}

		public string GetPW()
		{
			return pwTextBox.Text;
		}

		public bool GetOfflineLogin()
		{
			return offlineCheckBox.Checked;
		}
		private void ShowKeyboard()
		{
			// Enabled is checked first so the input panel is touched only when its state actually
			// changes; HideKeyboard mirrors this.
			if(!keyboardPanel.Enabled) keyboardPanel.Enabled = true;
		}
		private void HideKeyboard()
		{
			if(keyboardPanel.Enabled) keyboardPanel.Enabled = false;
		}

		/// <summary>
		/// Text entry fields raise the keyboard when they get focus. The offline check box, the
		/// login button and taps on the panel lower it.
		/// </summary>
		private void idTextBox_GotFocus(object sender, EventArgs e)
		{
			ShowKeyboard();
		}
		private void MainForm_MouseDown(object sender, MouseEventArgs e)
		{
			HideKeyboard();
		}

		private void id2TextBox_GotFocus(object sender, EventArgs e)
		{
			ShowKeyboard();
		}

		private void pwTextBox_GotFocus(object sender, EventArgs e)
		{
			ShowKeyboard();
		}

		private void offlineCheckBox_GotFocus(object sender, EventArgs e)
		{
			HideKeyboard();
		}

		private void loginPanel_MouseDown(object sender, MouseEventArgs e)
		{
			HideKeyboard();
		}

		/// <summary>
		/// This handler does nothing, so focusing the combo box leaves the keyboard as it was.
		/// </summary>
		private void mailComboBox_GotFocus(object sender, EventArgs e)
		{
		
		}

		private void loginButton_GotFocus(object sender, EventArgs e)
		{
			HideKeyboard();
		}

		private ComboBox mailComboBox;
		public TextBox id1TextBox;

		private CheckBox offlineCheckBox;
		private TextBox pwTextBox;
		private Label label2;
		private Label programLabel;
		private Label versionLabel;
		private Label label1;
		private TextBox id2TextBox;
		private CheckBox useConnectCheckBox;
		void loginButton_Click(object sender, EventArgs e)
		{
			// The keyboard is hidden before control passes to main.Login().
			HideKeyboard();
			main.Login();			
		}

		/// <summary>
		/// Index 0 is the first item added in InitializeComponentManually, the entry for typing the
		/// domain by hand, so selecting it clears id2TextBox. Any other item copies its text into
		/// id2TextBox; for example, index 2 puts the third item's text there.
		/// </summary>
		void mailComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(mailComboBox.SelectedIndex == 0) 
				this.id2TextBox.Text = "";
			else
				this.id2TextBox.Text = mailComboBox.SelectedItem.ToString();			
		}

		/// <summary>
		/// The choice is written straight back to main, so the setting changes as soon as the box
		/// is ticked, without pressing the login button.
		/// </summary>
		void useConnectCheckBox_CheckStateChanged(object sender, EventArgs e)
		{
			main.useDefaultConnect = useConnectCheckBox.Checked;
		}

		#region WindowsCE Designer generated code


		/// <summary>
		/// This method only creates the controls and suspends layout. The matching ResumeLayout
		/// calls are at the end of InitializeComponentQVGA and InitializeComponentVGA, so one of
		/// those must run after this.
		/// </summary>
		private void InitializeComponent()
		{
			this.mailComboBox = new System.Windows.Forms.ComboBox();
			this.progressPanel = new System.Windows.Forms.Panel();
			this.progressLabel = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.id2TextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.programLabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.offlineCheckBox = new System.Windows.Forms.CheckBox();
			this.pwTextBox = new System.Windows.Forms.TextBox();
			this.id1TextBox = new System.Windows.Forms.TextBox();
			this.useConnectCheckBox = new System.Windows.Forms.CheckBox();
			this.progressPanel.SuspendLayout();
			this.SuspendLayout();
		}


		/// <summary>
		/// Lays out controls for a 240-pixel-wide screen. InitializeComponentManually later
		/// repositions the header labels and shifts the input controls down.
		/// </summary>
		private void InitializeComponentQVGA()
		{
			// 
			// mailComboBox
			// 
			this.mailComboBox.Location = new System.Drawing.Point(153, 52);
			this.mailComboBox.Name = "mailComboBox";
			this.mailComboBox.Size = new System.Drawing.Size(80, 22);
			this.mailComboBox.TabIndex = 3;

			this.progressPanel.Controls.Add(this.progressLabel);
			this.progressPanel.Controls.Add(this.progressBar);
			// The strip is docked to the bottom and stays hidden until UpdateProgress is called
			// with 0.
			this.progressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressPanel.Location = new System.Drawing.Point(0, 233);
			this.progressPanel.Name = "progressPanel";
			this.progressPanel.Size = new System.Drawing.Size(240, 35);
			this.progressPanel.Visible = false;
			// 
			// progressLabel
			// 
			this.progressLabel.BackColor = System.Drawing.Color.Transparent;
			this.progressLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.progressLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.progressLabel.Location = new System.Drawing.Point(0, 0);
			this.progressLabel.Name = "progressLabel";
			this.progressLabel.Size = new System.Drawing.Size(240, 16);
			this.progressLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// progressBar
			// 
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressBar.Location = new System.Drawing.Point(0, 19);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(240, 16);


			// 
			// loginButton
			// 
			this.loginButton.Location = new System.Drawing.Point(153, 82);
			this.loginButton.Name = "loginButton";
			this.loginButton.Size = new System.Drawing.Size(80, 26);
			this.loginButton.TabIndex = 5;
			this.loginButton.Text = "로그인";
			// 
			// id2TextBox
			// 
			this.id2TextBox.Location = new System.Drawing.Point(153, 22);
			this.id2TextBox.Name = "id2TextBox";
			this.id2TextBox.Size = new System.Drawing.Size(80, 21);
			this.id2TextBox.TabIndex = 1;
			// Once the combo box selection and then the constructor have run, this text is
			// replaced first by the selected domain and then by main.id2.
			this.id2TextBox.Text = "nate.com";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(62, 18);
			this.label2.Text = "비밀번호";

			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(51, 18);
			this.label1.Text = "아이디";

			// 
			// programLabel
			// 
			this.programLabel.Location = new System.Drawing.Point(4, 16);
			this.programLabel.Name = "programLabel";
			this.programLabel.Size = new System.Drawing.Size(70, 18);
			this.programLabel.Text = "ZaldeNex";

			// 
			// versionLabel
			// 
			this.versionLabel.Location = new System.Drawing.Point(0, 0);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(100, 20);

			// 
			// offlineCheckBox
			// 
			this.offlineCheckBox.Checked = true;
			this.offlineCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.offlineCheckBox.Location = new System.Drawing.Point(66, 84);
			this.offlineCheckBox.Name = "offlineCheckBox";
			this.offlineCheckBox.Size = new System.Drawing.Size(80, 26);
			this.offlineCheckBox.TabIndex = 4;
			this.offlineCheckBox.Text = "남몰래";
			// 
			// pwTextBox
			// 
			this.pwTextBox.Location = new System.Drawing.Point(66, 53);
			this.pwTextBox.Name = "pwTextBox";
			this.pwTextBox.PasswordChar = '*';
			this.pwTextBox.Size = new System.Drawing.Size(80, 21);
			this.pwTextBox.TabIndex = 2;
			this.pwTextBox.Text = "PASSWORD_PLACEHOLDER";
			// 
			// id1TextBox
			// 
			this.id1TextBox.Location = new System.Drawing.Point(66, 22);
			this.id1TextBox.Name = "id1TextBox";
			this.id1TextBox.Size = new System.Drawing.Size(80, 21);
			this.id1TextBox.TabIndex = 0;
			this.id1TextBox.Text = "sampleuser";
			// 
			// useConnectCheckBox
			// 
			this.useConnectCheckBox.Location = new System.Drawing.Point(66, 114);
			this.useConnectCheckBox.Name = "useConnectCheckBox";
			this.useConnectCheckBox.Size = new System.Drawing.Size(100, 20);
			// InitializeComponentManually later reassigns every tab index, giving this box 6.
			this.useConnectCheckBox.TabIndex = 0;
			this.useConnectCheckBox.Text = "네트워크 연결";
			// 
			// loginPanel
			// 
			this.AutoScroll = true;
			this.Controls.Add(this.programLabel);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.progressPanel);
			this.Controls.Add(this.loginButton);
			this.Controls.Add(this.id2TextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.offlineCheckBox);
			this.Controls.Add(this.pwTextBox);
			this.Controls.Add(this.id1TextBox);
			this.Controls.Add(this.mailComboBox);
			this.Controls.Add(this.useConnectCheckBox);
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "loginPanel";
			this.Size = new System.Drawing.Size(240, 268);

			this.progressPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Lays out controls for a 480-pixel-wide screen at roughly twice the QVGA sizes.
		/// programLabel and versionLabel are nested in panel3 and panel5 as a header rather than
		/// added to the panel directly.
		/// </summary>
		private void InitializeComponentVGA()
		{
			
			// 
			// id2TextBox
			// 
			this.id2TextBox.Location = new System.Drawing.Point(305, 102);
			this.id2TextBox.Name = "id2TextBox";
			this.id2TextBox.Size = new System.Drawing.Size(149, 41);
			this.id2TextBox.TabIndex = 10;
			this.id2TextBox.Text = "nate.com";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 102);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(94, 41);
			this.label1.Text = "아이디";
			// 
			// offlineCheckBox
			// 
			this.offlineCheckBox.Location = new System.Drawing.Point(126, 233);
			this.offlineCheckBox.Name = "offlineCheckBox";
			this.offlineCheckBox.Size = new System.Drawing.Size(168, 50);
			this.offlineCheckBox.TabIndex = 15;
			this.offlineCheckBox.Text = "남몰래";

			this.progressPanel.Controls.Add(this.progressLabel);
			this.progressPanel.Controls.Add(this.progressBar);
			this.progressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressPanel.Location = new System.Drawing.Point(0, 475);
			this.progressPanel.Name = "progressPanel";
			this.progressPanel.Size = new System.Drawing.Size(480, 61);
			this.progressPanel.Visible = false;
			// 
			// progressLabel
			// 
			this.progressLabel.BackColor = System.Drawing.Color.Transparent;
			this.progressLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.progressLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.progressLabel.Location = new System.Drawing.Point(0, 0);
			this.progressLabel.Name = "progressLabel";
			this.progressLabel.Size = new System.Drawing.Size(480, 31);
			this.progressLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// progressBar
			// 
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressBar.Location = new System.Drawing.Point(0, 34);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(480, 27);

			// 
			// loginButton
			// 
			this.loginButton.Location = new System.Drawing.Point(305, 233);
			this.loginButton.Name = "loginButton";
			this.loginButton.Size = new System.Drawing.Size(149, 50);
			this.loginButton.TabIndex = 16;
			this.loginButton.Text = "로그인";

			// 
			// pwTextBox
			// 
			this.pwTextBox.Location = new System.Drawing.Point(136, 167);
			this.pwTextBox.Name = "pwTextBox";
			this.pwTextBox.PasswordChar = '*';
			this.pwTextBox.Size = new System.Drawing.Size(142, 41);
			this.pwTextBox.TabIndex = 11;
			this.pwTextBox.Text = "";
			// 
			// id1TextBox
			// 
			this.id1TextBox.Location = new System.Drawing.Point(136, 102);
			this.id1TextBox.Name = "id1TextBox";
			this.id1TextBox.Size = new System.Drawing.Size(142, 41);
			this.id1TextBox.TabIndex = 6;
			this.id1TextBox.Text = "";
			// 
			// mailComboBox
			// 
			this.mailComboBox.Location = new System.Drawing.Point(305, 167);
			this.mailComboBox.Name = "mailComboBox";
			this.mailComboBox.Size = new System.Drawing.Size(149, 41);
			this.mailComboBox.TabIndex = 14;
			
			// 
			// useConnectCheckBox
			// 
			this.useConnectCheckBox.Location = new System.Drawing.Point(126, 296);
			this.useConnectCheckBox.Name = "useConnectCheckBox";
			this.useConnectCheckBox.Size = new System.Drawing.Size(189, 49);
			this.useConnectCheckBox.TabIndex = 7;
			this.useConnectCheckBox.Text = "네트워크 연결";


			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.panel5);
			this.panel3.Controls.Add(this.programLabel);
			this.panel3.Location = new System.Drawing.Point(95, 32);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(324, 31);
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.versionLabel);
			// Docking this panel to the right inside panel3 puts versionLabel to the right of the
			// left-docked programLabel.
			this.panel5.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel5.Location = new System.Drawing.Point(177, 0);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(147, 31);
			// 
			// versionLabel
			// 
			this.versionLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.versionLabel.Location = new System.Drawing.Point(0, 6);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(147, 25);
			this.versionLabel.Text = "v0.13";
			// 
			// programLabel
			// 
			this.programLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.programLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.programLabel.ForeColor = System.Drawing.Color.Blue;
			this.programLabel.Location = new System.Drawing.Point(0, 0);
			this.programLabel.Name = "programLabel";
			this.programLabel.Size = new System.Drawing.Size(172, 31);
			this.programLabel.Text = "ZaldeNex";
			this.programLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(3, 167);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(127, 41);
			this.label2.Text = "비밀번호";
			// 
			// loginPanel
			// 
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(480, 536);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.id2TextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.offlineCheckBox);
			this.Controls.Add(this.progressPanel);
			this.Controls.Add(this.loginButton);
			this.Controls.Add(this.pwTextBox);
			this.Controls.Add(this.id1TextBox);
			this.Controls.Add(this.mailComboBox);
			this.Controls.Add(this.useConnectCheckBox);
			this.Location = new System.Drawing.Point(0, 52);

			this.progressPanel.ResumeLayout(false);

			this.panel3.ResumeLayout(false);
			this.panel5.ResumeLayout(false);

			this.ResumeLayout(false);

			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "loginPanel";
			this.Size = new System.Drawing.Size(240, 268);
		}

		/// <summary>
		/// Creates the two controls that InitializeComponent leaves out and chooses a layout from
		/// MainForm.main.Width. It then wires events, fills the combo box and sets one tab order
		/// for both layouts.
		/// </summary>
		private void InitializeComponentManually()
		{
			// The button must exist before either layout method sets its Location, Text and other
			// properties.
			this.loginButton = new System.Windows.Forms.Button();
			this.keyboardPanel = new Microsoft.WindowsCE.Forms.InputPanel();

			if(MainForm.main.Width == 240)	//Q-VGA
			{
				// This is the vertical shift, in pixels, applied below to every input control to
				// leave room for the header labels.
				int c = 20;
				InitializeComponentQVGA();

				/* Label */
				programLabel.Font = new Font("Tahoma", 11, FontStyle.Bold);
				programLabel.ForeColor = Color.Blue;
				programLabel.Text = "ZaldeNex";
				programLabel.TextAlign = ContentAlignment.TopCenter;
				
				
				versionLabel.Location = new Point(4, 10);
				versionLabel.Font = new Font("Tahoma", 9, FontStyle.Bold);
				versionLabel.Text = main.Version;
				versionLabel.TextAlign = ContentAlignment.TopCenter;
				versionLabel.Size = new Size(40, programLabel.Size.Height);
				// This centres the two labels as a pair. With programLabel 70 wide, versionLabel
				// 40 wide and main 240 wide, programLabel goes to x = (240 - 70 - 40) / 2 = 65,
				// and versionLabel goes to 65 + 70 = 135, 3 pixels lower.
				programLabel.Location = new Point((main.Width - programLabel.Size.Width - versionLabel.Size.Width)/2, 10);
				versionLabel.Location = new Point(programLabel.Location.X + programLabel.Size.Width, 13);
				
				/* Control Location change*/
				label1.Location = new Point(label1.Location.X, label1.Location.Y+c);
				id1TextBox.Location = new Point(id1TextBox.Location.X, id1TextBox.Location.Y+c);
				id2TextBox.Location = new Point(id2TextBox.Location.X, id2TextBox.Location.Y+c);
				label2.Location = new Point(label2.Location.X, label2.Location.Y+c);
				pwTextBox.Location = new Point(pwTextBox.Location.X, pwTextBox.Location.Y+c);
				mailComboBox.Location = new Point(mailComboBox.Location.X, mailComboBox.Location.Y+c);
				offlineCheckBox.Location = new Point(offlineCheckBox.Location.X, offlineCheckBox.Location.Y+c);
				loginButton.Location = new Point(loginButton.Location.X, loginButton.Location.Y+c);				
				useConnectCheckBox.Location = new Point(useConnectCheckBox.Location.X, useConnectCheckBox.Location.Y+c);

			}
			else if(MainForm.main.Width == 480)
			{
				InitializeComponentVGA();
			}
			else
			{
				// Any screen width other than 240 or 480 falls back to the VGA layout after the
				// main form is resized to 480 by 640.
				MainForm.main.Width = 480;
				MainForm.main.Height = 640;
				InitializeComponentVGA();
			}
			// Taps on the panel background, outside any child control, hide the keyboard.
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.loginPanel_MouseDown);
			mailComboBox.SelectedIndexChanged += new EventHandler(mailComboBox_SelectedIndexChanged);
			mailComboBox.GotFocus += new System.EventHandler(this.mailComboBox_GotFocus);
			id2TextBox.GotFocus +=new EventHandler(id2TextBox_GotFocus);
			offlineCheckBox.GotFocus +=new EventHandler(offlineCheckBox_GotFocus);
			pwTextBox.GotFocus +=new EventHandler(pwTextBox_GotFocus);
			id1TextBox.GotFocus +=new EventHandler(idTextBox_GotFocus);
			this.useConnectCheckBox.CheckStateChanged +=new EventHandler(useConnectCheckBox_CheckStateChanged);
			this.loginButton.Click +=new EventHandler(loginButton_Click);
			this.loginButton.GotFocus +=new EventHandler(loginButton_GotFocus);
			
			// Item order matters: index 0 must stay the hand-entry item, because
			// mailComboBox_SelectedIndexChanged treats index 0 as a request to clear the domain
			// field.
			mailComboBox.Items.Add("직접입력");
			mailComboBox.Items.Add("nate.com");
			mailComboBox.Items.Add("lycos.co.kr");
			mailComboBox.Items.Add("netsgo.com");
			mailComboBox.Items.Add("empal.com");
			mailComboBox.Items.Add("hanmail.net");
			mailComboBox.Items.Add("naver.com");
			mailComboBox.Items.Add("yahoo.co.kr");
			mailComboBox.Items.Add("paran.com");
			mailComboBox.Items.Add("hotmail.com");
			mailComboBox.Items.Add("dreamwiz.com");
			// This is set after the handler is attached, so the selection copies the second item
			// into id2TextBox; the constructor later replaces that text with main.id2.
			this.mailComboBox.SelectedIndex = 1;
			// Both layout methods set their own TabIndex values. These lines overwrite them so
			// that tab order on either screen runs from the ID, domain and password boxes to the
			// combo box, offline box, login button and connect box.
			id1TextBox.TabIndex = 0;
			id2TextBox.TabIndex = 1;
			pwTextBox.TabIndex = 2;
			mailComboBox.TabIndex = 3;
			offlineCheckBox.TabIndex = 4;
			loginButton.TabIndex = 5;
			useConnectCheckBox.TabIndex = 6;

		}	
		#endregion WindowsCE Designer generated code
	}
}
