/*
 * Shows outgoing and incoming file transfers as two branches of a tree, with details, status text
 * and progress for the selected transfer. Each branch's child nodes are matched to the file
 * manager's send and receive lists by position, so child N of a branch must stand for entry N of
 * the matching list. Selecting a node marks only that file to report to this form. Network code
 * then calls SetValue, which queues progress or status refreshes onto the UI thread. Menu actions
 * accept, reject or cancel the selected transfer, depending on its current status.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using ZaldeNex.Util;

namespace ZaldeNex
{
	/// <summary>
	/// 파일 전송 상태를 보여주는 폼
	/// </summary>
	public class FileTransferForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Main Form 
		/// </summary>
		private MainForm main;
		public TreeNode sendNode;
		public TreeNode receiveNode;
		private TransferFile selectedFile;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.TextBox statusTextBox;
		private System.Windows.Forms.Panel progressPanel;
		private System.Windows.Forms.Label progressLabel;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.TreeView fileTreeView;
		private System.Windows.Forms.MenuItem cancelMenu;
		private System.Windows.Forms.MenuItem menuMenu;
		private System.Windows.Forms.MenuItem receiveStartMenu;
		private System.Windows.Forms.MenuItem receiveRejectMenu;
		private System.Windows.Forms.MenuItem closeMenu;
		/// <summary>
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FileTransferForm(MainForm main)
		{
			//
			// Windows Form 디자이너 지원에 필요합니다.
			//
			this.main = main;
			// The root nodes are added after InitializeComponent because the tree view exists only
			// from then on.
			InitializeComponent();
			sendNode = new TreeNode();
			sendNode.Text = "보내는 파일";
			receiveNode = new TreeNode();
			receiveNode.Text = "받는 파일";
			fileTreeView.Nodes.Add(sendNode);
			fileTreeView.Nodes.Add(receiveNode);
			fileTreeView.ExpandAll();
			fileTreeView.Focus();
		}

		/// <summary>
		/// Value 0 shows the progress panel and 100 hides it. -1 leaves the bar unchanged, so a
		/// caller can update just the label, and a null string leaves the label as it is.
		/// </summary>
		public void UpdateProgress(string str, int value)
		{
			if(value == 0)
			{
				progressPanel.Visible = true;
			}
			else if(value == 100) 
			{
				progressPanel.Visible = false;
			}

			if(str != null)
			{
				progressLabel.Text = str;
			}
			
			if(value != -1)
			{
				progressBar.Value =  value;
			}
			progressBar.Refresh();
			progressLabel.Refresh();
		}
		private void fileTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNode node = fileTreeView.SelectedNode;
			
			// Root nodes clear the selection and show their caption; since they stand for no file,
			// the loops below turn off reporting for every file.
			if( node == sendNode)
			{
				progressLabel.Text = "보내는 파일";
				selectedFile = null;
				
			}
			else if(node == receiveNode)
			{
				progressLabel.Text = "받는 파일";
				selectedFile = null;
			}

			statusTextBox.Text = "";
			progressBar.Value = 0;
			SendFile sendFile;

			// A node's index within its branch picks the file at the same index. Every other file
			// stops reporting, so at most one file drives the form.
			foreach(TreeNode n in sendNode.Nodes) 
			{
				sendFile = (SendFile)FileTransferManager.Instance.sendFileList[sendNode.Nodes.IndexOf(n)];
				if(n == node)
				{
					selectedFile = sendFile;
					sendFile.bReportForm = true;		
					ChangeStatus(sendFile);
					
				}
				else
				{
					sendFile.bReportForm = false;
				}
			}
			
			ReceiveFile receiveFile;
			foreach(TreeNode n in receiveNode.Nodes) 
			{
				receiveFile = (ReceiveFile)FileTransferManager.Instance.receiveFileList[receiveNode.Nodes.IndexOf(n)];
				if(n == node)
				{
					selectedFile = receiveFile;
					receiveFile.bReportForm = true;				
					ChangeStatus(receiveFile);
					
				}
				else
				{
					receiveFile.bReportForm = false;
				}
			}
		}
		
		/// <summary>
		/// Builds the text from the file's friend, name, size and status. A status that matches
		/// none of the values listed for its direction leaves the status line empty.
		/// </summary>
		public void ChangeStatus(TransferFile file)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("사용자 ID : " + file.friend.id + "\r\n");
			sb.Append("파일명 : " + file.GetOnlyFilename() + "\r\n");
			sb.Append("파일크기 : " + file.GetFileSize() + "\r\n");
			sb.Append("상태 : ");

			/* send */
			if(file is SendFile)
			{
				if(file.GetStatus() == FileStatus.SEND_FAIL) 
					sb.Append("보내기 실패");
				else if(file.GetStatus() == FileStatus.SEND_FRIEND_CANCEL)
					sb.Append("상대방이 받는 중 취소");
				else if(file.GetStatus() == FileStatus.SEND_FRIEND_NOT_SELECT)
					sb.Append("상대방이 요청 수락 전");
				else if(file.GetStatus() == FileStatus.SEND_FRIEND_REJECT)
					sb.Append("상대방이 받기 거절");
				else if(file.GetStatus() == FileStatus.SEND_SENDING)
					sb.Append("보내는 중");
				else if(file.GetStatus() == FileStatus.SEND_SUCCESS)
					sb.Append("보내기 완료");
				else if(file.GetStatus() == FileStatus.SEND_USER_CANCEL)
					sb.Append("보내는 중 취소");
				else if(file.GetStatus() == FileStatus.SEND_USER_REJECT)
					sb.Append("상대방이 요청 수락 전 취소");
				
			}
			/* receive */
			else
			{
				if(file.GetStatus() == FileStatus.RECEIVE_FAIL) 
					sb.Append("받기 실패");
				else if(file.GetStatus() == FileStatus.RECEIVE_FRIEND_CANCEL)
					sb.Append("상대방이 보내는 중 취소");
				else if(file.GetStatus() == FileStatus.RECEIVE_FRIEND_REJECT)
					sb.Append("상대방이 보내기 전 취소");
				else if(file.GetStatus() == FileStatus.RECEIVE_RECEIVING)
					sb.Append("받는 중");
				else if(file.GetStatus() == FileStatus.RECEIVE_SUCCESS)
					sb.Append("받기 완료");
				else if(file.GetStatus() == FileStatus.RECEIVE_USER_CANCEL)
					sb.Append("받는 중 취소");
				else if(file.GetStatus() == FileStatus.RECEIVE_USER_NOT_SELECT)
					sb.Append("받기 요청 수락 전");
				else if(file.GetStatus() == FileStatus.RECEIVE_USER_REJECT)
					sb.Append("받기 거절");
			}
			

			sb.Append("\r\n");
			statusTextBox.Text = sb.ToString();	

			ChangeProgress(file);
			
		}

		public void ChangeProgress(TransferFile file) 
		{
			// Without a network object the label and bar keep their previous values, such as the
			// zero set by a new selection.
			if(file.network != null) 
			{
				progressLabel.Text = file.network.progressSize + " / " + file.GetFileSize();
				// Percent is computed before the int cast, e.g. 512 of 2048 bytes gives 25; a file
				// of zero bytes has nothing to wait for and shows 100.
				progressBar.Value = file.GetFileSize() == 0 ? 100 : (int)(file.network.progressSize * 100 / file.GetFileSize());
			}
		}
		/// <summary>
		/// BeginInvoke queues the refresh on the form's UI thread and returns without waiting. The
		/// "ING" command refreshes only the progress; any other command rebuilds the whole status.
		/// </summary>
		public void SetValue(TransferFile transferFile , string cmd)
		{	
			if(cmd == "ING")
			{
				this.BeginInvoke( new EventHandler(delegate(object sender, EventArgs ea)
					{
						ChangeProgress(transferFile);						
					}));

			}
			else
			{

				this.BeginInvoke( new EventHandler(delegate(object sender, EventArgs ea)
					{
						ChangeStatus(transferFile);						
					}));
			}
		}
		
		/// <summary>
		/// Hiding instead of closing keeps the form and its tree nodes for later use; the selected
		/// file stops reporting to it.
		/// </summary>
		private void closeMenu_Click(object sender, System.EventArgs e)
		{
			if(selectedFile != null)
			{
				selectedFile.bReportForm = false;
			}
			this.Hide();
			
		}

		/// <summary>
		/// Only a receive that is still waiting for the user's answer can be started; other states
		/// are ignored without a message.
		/// </summary>
		private void receiveStartMenu_Click(object sender, System.EventArgs e)
		{
			if(selectedFile != null)
			{
				if(selectedFile.GetStatus() == FileStatus.RECEIVE_USER_NOT_SELECT)
				{
					MainForm.main.network.SendReceiveFileCommand((ReceiveFile)selectedFile);					
				}
			}
		}

		private void receiveRejectMenu_Click(object sender, System.EventArgs e)
		{
			if(selectedFile != null)
			{
				if(selectedFile.GetStatus() == FileStatus.RECEIVE_USER_NOT_SELECT)
				{
					// The refusal goes over the friend's chat form connection, not the main one,
					// so that chat form must exist.
					selectedFile.friend.chatForm.network.Send(((ReceiveFile)selectedFile).GetNACKCommand());
				}
			}
		}

		private void cancelMenu_Click(object sender, System.EventArgs e)
		{
			if(selectedFile != null)
			{
				// Only an active send or receive can be cancelled. After confirmation the cancel
				// is sent, the transfer's network object is disposed, the status is set by
				// direction and the text is redrawn.
				if( selectedFile.GetStatus() == FileStatus.RECEIVE_RECEIVING || 
					selectedFile.GetStatus() == FileStatus.SEND_SENDING )
				{
					DialogResult dr = MessageBox.Show(selectedFile.GetFilename() + " 파일 전송을 취소하시겠습니까?", 
						"파일 전송",
						MessageBoxButtons.YesNo, 
						MessageBoxIcon.Question, 
						MessageBoxDefaultButton.Button1);
					if(dr == DialogResult.Yes) 
					{
						main.network.SendFileTransferCancel(selectedFile);
						selectedFile.network.Dispose();
						if(selectedFile is ReceiveFile)
							selectedFile.SetStatus(FileStatus.RECEIVE_USER_CANCEL);
						else if(selectedFile is SendFile)
							selectedFile.SetStatus(FileStatus.SEND_USER_CANCEL);

						ChangeStatus(selectedFile);
					}
				}
				else
				{
					MessageBox.Show("전송중인 파일이 아닙니다.");
				}
			}
		}

		/// <summary>
		/// Closing also stops the selected file from reporting, the same as the close menu.
		/// </summary>
		private void FileTransferForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(selectedFile != null)
			{
				selectedFile.bReportForm = false;
			}
		}

		/// <summary>
		/// 사용된 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only when disposing is true; the base disposal runs
			// in both cases.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form 디자이너에서 생성한 코드
		/// <summary>
		/// 디자이너 지원에 필요한 메서드입니다. 
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.cancelMenu = new System.Windows.Forms.MenuItem();
			this.menuMenu = new System.Windows.Forms.MenuItem();
			this.receiveStartMenu = new System.Windows.Forms.MenuItem();
			this.receiveRejectMenu = new System.Windows.Forms.MenuItem();
			this.closeMenu = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.statusTextBox = new System.Windows.Forms.TextBox();
			this.progressPanel = new System.Windows.Forms.Panel();
			this.progressLabel = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.panel2 = new System.Windows.Forms.Panel();
			this.fileTreeView = new System.Windows.Forms.TreeView();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.progressPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.cancelMenu);
			this.mainMenu1.MenuItems.Add(this.menuMenu);
			// 
			// cancelMenu
			// 
			this.cancelMenu.Text = "전송취소";
			this.cancelMenu.Click += new System.EventHandler(this.cancelMenu_Click);
			// 
			// menuMenu
			// 
			this.menuMenu.MenuItems.Add(this.closeMenu);
			this.menuMenu.MenuItems.Add(this.receiveStartMenu);
			this.menuMenu.MenuItems.Add(this.receiveRejectMenu);
			this.menuMenu.Text = "메뉴";
			// 
			// receiveStartMenu
			// 
			this.receiveStartMenu.Text = "받기 시작";
			this.receiveStartMenu.Click += new System.EventHandler(this.receiveStartMenu_Click);
			// 
			// receiveRejectMenu
			// 
			this.receiveRejectMenu.Text = "받기 거절";
			this.receiveRejectMenu.Click += new System.EventHandler(this.receiveRejectMenu_Click);
			// 
			// closeMenu
			// 
			this.closeMenu.Text = "닫기";
			this.closeMenu.Click += new System.EventHandler(this.closeMenu_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 268);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.statusTextBox);
			this.panel3.Controls.Add(this.progressPanel);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel3.Location = new System.Drawing.Point(0, 125);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(240, 143);
			// 
			// statusTextBox
			// 
			this.statusTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.statusTextBox.Location = new System.Drawing.Point(0, 0);
			this.statusTextBox.Multiline = true;
			this.statusTextBox.Name = "statusTextBox";
			this.statusTextBox.ReadOnly = true;
			this.statusTextBox.Size = new System.Drawing.Size(240, 103);
			this.statusTextBox.TabIndex = 2;
			// 
			// progressPanel
			// 
			this.progressPanel.Controls.Add(this.progressLabel);
			this.progressPanel.Controls.Add(this.progressBar);
			this.progressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressPanel.Location = new System.Drawing.Point(0, 108);
			this.progressPanel.Name = "progressPanel";
			this.progressPanel.Size = new System.Drawing.Size(240, 35);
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
			// panel2
			// 
			this.panel2.Controls.Add(this.fileTreeView);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(240, 119);
			// 
			// fileTreeView
			// 
			this.fileTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fileTreeView.Location = new System.Drawing.Point(0, 0);
			this.fileTreeView.Name = "fileTreeView";
			this.fileTreeView.Size = new System.Drawing.Size(240, 119);
			this.fileTreeView.TabIndex = 0;
			this.fileTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.fileTreeView_AfterSelect);
			// 
			// FileTransferForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "FileTransferForm";
			this.Text = "ZaldeNex";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FileTransferForm_Closing);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.progressPanel.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
