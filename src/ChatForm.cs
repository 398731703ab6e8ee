/*
 * A chat window tied to one friend. Incoming traffic reaches it through NetworkEvent, which turns
 * each message type into a text line and queues it onto the UI thread through AddLine. Outgoing
 * text, typing notices and file offers go out through the ChatNetworkHandle that StartNetwork
 * creates. Closing disposes that handle and detaches the window from the friend and from main's
 * chat list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZaldeNex.Entity;

namespace ZaldeNex
{
	/// <summary>
	/// 친구와 대화하는 창
	/// </summary>
	public class ChatForm : System.Windows.Forms.Form, NetworkListener
	{
		private MainForm main;
		private Friend friend;
		/// <summary>
		/// Null until StartNetwork runs. Only the typing handler checks for that, so the send and
		/// file menus expect StartNetwork to have run first.
		/// </summary>
		public ChatNetworkHandle network;

		/// <summary>
		/// 대화방에 있는 다른 사람들의 id
		/// </summary>
		public List<string> chattingList = new List<string>();

		/// <summary>
		/// Tracks the last typing state sent, so SendTyping goes out only when the box turns from
		/// empty to non-empty or back, not on every key.
		/// </summary>
		private bool bTyping = false;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.MenuItem sendMenu;
		private System.Windows.Forms.MenuItem menuMenu;
		private System.Windows.Forms.MenuItem fileSendMenu;
		private System.Windows.Forms.MenuItem fileTransMenu;
		private System.Windows.Forms.MenuItem closeMenu;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox chatTextBox;
		private System.Windows.Forms.TextBox inputTextBox;

		public ChatForm(MainForm main, Friend friend)
		{
			this.main = main;
			this.friend = friend;

			InitializeComponent();

			InitializeComponentManually();

			// 네트워크 스레드가 BeginInvoke 할 수 있도록 창 핸들을 미리 만든다.
			CreateHandle();
			ChangeStatus();
		}

		/// <summary>
		/// 대화서버에 접속하여 대화방에 들어간다.
		/// </summary>
		public void StartNetwork(string ip, string port, string ress, bool bRequest)
		{
			// A second call disposes the earlier handle before replacing it, so the window holds
			// one handle at a time.
			if(network != null)
			{
				network.Dispose();
			}
			network = new ChatNetworkHandle(friend, ip, port);
			network.SendENTR(ress);
			Show();
		}

		/// <summary>
		/// 창 제목에 친구의 이름과 상태를 보여준다.
		/// </summary>
		public void ChangeStatus()
		{
			string status = "오프라인";
			// Any other status character shows offline. For example, status 'A' on a friend shown
			// as X gives the title "X (자리 비움)".
			if(friend.status == 'O')
				status = "온라인";
			else if(friend.status == 'A')
				status = "자리 비움";
			else if(friend.status == 'B')
				status = "다른 용무중";
			else if(friend.status == 'P')
				status = "통화 중";
			else if(friend.status == 'M')
				status = "회의 중";

			this.Text = friend.GetShowName() + " (" + status + ")";
		}

		private string GetName(string id)
		{
			// Your own id gives your own nick, and a known friend's id gives that friend's show
			// name. An id not in the friend list is shown raw.
			if(id == User.LoginUser.id)
				return User.LoginUser.nick;
			Friend f = Friend.GetFriendByID(id);
			return (f == null) ? id : f.GetShowName();
		}

		private void AddLine(string line)
		{
			// BeginInvoke needs the window handle, which the constructor creates. Lines are posted
			// in call order.
			this.BeginInvoke(new EventHandler(delegate(object sender, EventArgs e)
			{
				chatTextBox.AppendText(line + "\r\n");
			}));
		}

		#region NetworkListener 멤버

		/// <summary>
		/// 대화서버와 파일 전송에서 오는 알림. 네트워크 스레드에서 불린다.
		/// </summary>
		public void NetworkEvent(object obj1, object obj2, object obj3)
		{
			// What obj2 and obj3 hold depends on the type. MESG carries text and sender id; JOIN
			// and USER carry an array of id then name; QUIT carries an id; SEND and RECEIVE carry
			// a step and a TransferFile.
			string type = (string)obj1;

			if(type == "MESG")
			{
				if(obj2 != null)
					AddLine(GetName((string)obj3) + " : " + main.GetLocalString((string)obj2));
			}
			else if(type == "JOIN" || type == "USER")
			{
				string[] names = (string[])obj2;
				// A repeated JOIN for one id adds it twice, and a QUIT removes only one copy.
				chattingList.Add(names[0]);
				AddLine(main.GetLocalString(names[1]) + "님이 들어왔습니다.");
			}
			else if(type == "QUIT")
			{
				string id = (string)obj2;
				chattingList.Remove(id);
				AddLine(GetName(id) + "님이 나갔습니다.");
			}
			else if(type == "ERROR")
			{
				AddLine((string)obj2);
			}
			else if(type == "SEND" || type == "RECEIVE")
			{
				string step = (string)obj2;
				TransferFile file = (TransferFile)obj3;
				// file may be null, which leaves no name prefix. Only the REQUEST branch reads
				// from file itself. Steps not listed here add no line.
				string name = (file == null) ? "" : file.GetOnlyFilename() + " : ";

				if(step == "WHSP")
					AddLine("파일 보내기를 요청했습니다.");
				else if(step == "REQUEST")
					AddLine(name + file.GetFileSize() + " 바이트 파일 받기 요청. 파일전송창에서 받기 시작 또는 받기 거절을 고르세요.");
				else if(step == "NACK")
					AddLine(name + "상대방이 받기를 거절했습니다.");
				else if(step == "START")
					AddLine(name + (type == "SEND" ? "보내기 시작" : "받기 시작"));
				else if(step == "END")
					AddLine(name + (type == "SEND" ? "보내기 완료" : "받기 완료"));
				else if(step == "CANCEL")
					AddLine(name + "상대방이 전송을 취소했습니다.");
				else if(step == "FAIL")
					AddLine(name + "파일 전송 실패");
			}
		}

		#endregion

		private void sendMenu_Click(object sender, System.EventArgs e)
		{
			string text = inputTextBox.Text;
			if(text.Trim() == "")
			{
				return;
			}
			// The protocol form of the text is sent, while the local echo shows it as typed under
			// the user's own nick.
			network.SendChat(main.GetProtocolString(text));
			chatTextBox.AppendText(User.LoginUser.nick + " : " + text + "\r\n");
			inputTextBox.Text = "";
		}

		private void inputTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if(network == null)
				return;
			if(!bTyping && inputTextBox.Text != "")
			{
				bTyping = true;
				network.SendTyping(true);
			}
			else if(bTyping && inputTextBox.Text == "")
			{
				bTyping = false;
				network.SendTyping(false);
			}
		}

		private void fileSendMenu_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				network.SendFILE(dialog.FileName);
			}
		}

		private void fileTransMenu_Click(object sender, System.EventArgs e)
		{
			main.fileTransferForm.Show();
		}

		private void closeMenu_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void ChatForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Order: the keyboard is turned off, the handle is disposed, and then the window is
			// unlinked from the friend and from main's chat list.
			inputPanel1.Enabled = false;
			if(network != null)
			{
				network.Dispose();
			}
			friend.FinishChatForm();
			main.chatFriendList.Remove(friend);
			friend.chatForm = null;
		}

		private void inputTextBox_GotFocus(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = true;
		}

		private void inputTextBox_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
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
			this.menuMenu = new System.Windows.Forms.MenuItem();
			this.fileSendMenu = new System.Windows.Forms.MenuItem();
			this.fileTransMenu = new System.Windows.Forms.MenuItem();
			this.closeMenu = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.chatTextBox = new System.Windows.Forms.TextBox();
			this.inputTextBox = new System.Windows.Forms.TextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.sendMenu);
			this.mainMenu1.MenuItems.Add(this.menuMenu);
			// 
			// sendMenu
			// 
			this.sendMenu.Text = "보내기";
			this.sendMenu.Click += new System.EventHandler(this.sendMenu_Click);
			// 
			// menuMenu
			// 
			this.menuMenu.MenuItems.Add(this.fileSendMenu);
			this.menuMenu.MenuItems.Add(this.fileTransMenu);
			this.menuMenu.MenuItems.Add(this.closeMenu);
			this.menuMenu.Text = "메뉴";
			// 
			// fileSendMenu
			// 
			this.fileSendMenu.Text = "파일보내기";
			this.fileSendMenu.Click += new System.EventHandler(this.fileSendMenu_Click);
			// 
			// fileTransMenu
			// 
			this.fileTransMenu.Text = "파일전송창";
			this.fileTransMenu.Click += new System.EventHandler(this.fileTransMenu_Click);
			// 
			// closeMenu
			// 
			this.closeMenu.Text = "닫기";
			this.closeMenu.Click += new System.EventHandler(this.closeMenu_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.chatTextBox);
			this.panel1.Controls.Add(this.inputTextBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// chatTextBox
			// 
			this.chatTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chatTextBox.Location = new System.Drawing.Point(0, 0);
			this.chatTextBox.Multiline = true;
			this.chatTextBox.Name = "chatTextBox";
			this.chatTextBox.ReadOnly = true;
			this.chatTextBox.Size = new System.Drawing.Size(240, 216);
			this.chatTextBox.TabIndex = 1;
			// 
			// inputTextBox
			// 
			this.inputTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.inputTextBox.Location = new System.Drawing.Point(0, 216);
			this.inputTextBox.Multiline = true;
			this.inputTextBox.Name = "inputTextBox";
			this.inputTextBox.Size = new System.Drawing.Size(240, 52);
			this.inputTextBox.TabIndex = 0;
			this.inputTextBox.TextChanged += new System.EventHandler(this.inputTextBox_TextChanged);
			this.inputTextBox.GotFocus += new System.EventHandler(this.inputTextBox_GotFocus);
			this.inputTextBox.LostFocus += new System.EventHandler(this.inputTextBox_LostFocus);
			// 
			// ChatForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "ChatForm";
			this.Text = "ZaldeNex";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ChatForm_Closing);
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

			this.chatTextBox.ScrollBars = ScrollBars.Vertical;
			this.chatTextBox.Font = new Font("Tahoma", main.FontSize, FontStyle.Regular);
			this.inputTextBox.Font = new Font("Tahoma", main.FontSize, FontStyle.Regular);
		}
	}
}
