/*
 * Runs the main window of a messenger client on a Windows CE device. It switches between a login
 * panel and a friend tree, passes menu commands to the network handle, and updates the display
 * when server events arrive. The constructor loads properties, builds the helpers and popup forms,
 * lays out the controls and shows the login view. Login reads credentials from the login panel and
 * calls the network handle; on success it builds the friend tree and switches views. Server events
 * come in through NetworkEvent, which queues UI work with BeginInvoke, and the bKill flag decides
 * whether a network error logs out and shows a message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZaldeNex.Entity;
using ZaldeNex.Util;
using System.Collections.Generic;
namespace ZaldeNex
{
	/// <summary>
	/// MainForm 에 대한 요약 설명입니다.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form, NetworkListener
	{

		/// <summary>
		///
        /// 필수 디자이너 변수입니다.
        /// 디자이너 지원을 사용해 정적으로 참조합니다.
		/// </summary>
		private System.ComponentModel.IContainer components;
        public String Version = "v0.13";               //버젼
		/// <summary>
		/// Static reference to the single form, set first in the constructor; incoming memo windows
		/// are created with it as their owner.
		/// </summary>
		public static MainForm main; //자신


        /////////////////////////////
        //기본 Util
        public NetworkHandle network;
        /// <summary>
        /// Replaced by a fresh instance each time ViewChange(0) runs, so other code must read it
        /// through this field rather than keep its own reference.
        /// </summary>
        public LoginPanel loginPanel;
        public ImageHandle imageUtil;
        public OptionForm optionForm;
        public SoundHandle soundHandle;
        /// <summary>
        /// Cleared on Logout; Exit walks it to dispose each entry's chat-form network.
        /// </summary>
        public List<Friend> chatFriendList;
        public PropertyHandle property;

        //////////////////////////
        //PopUp Form들
		public ChangeNickForm changeNickForm;
		public ProfileViewForm profileViewForm;
        public FileTransferManager fileTransferManager;
        public SMSSendForm smsSendForm;
        public FileTransferForm fileTransferForm;

        //////////////////////////////
        //기본 Option
        public string defaultURL;
        public string loginServer;
        public bool useDefaultConnect;
        public String id1;
        public String id2;
        public String pw;

        /////////////////////
        //Option
        public int howToFriendNameShow;
        /// <summary>
        /// Read by MakeFriendTree and the NTFY handler: 0 shows every friend under its group with
        /// online/total counts, 1 shows only friends not in status 'X' with an online count, and 2
        /// regroups friends into online, phone and offline folders.
        /// </summary>
        public int howToGrouping;
        public bool soundPlay;
        /// <summary>
        /// True after Logout, Kill or Exit and false after LoginSuccess; NetworkError does nothing
        /// while it is set.
        /// </summary>
        public bool bKill;            //강제종료
        public int FontSize = 10; //FontSize 확인
        public int REQC_NUMBER; //REQC에 사용되는 번호
        public static bool OFFLINE_RESEARCH;
        private MainMenu mainMenu1;
        /// <summary>
        /// Created in InitializeComponentManually rather than in designer code; MainForm_Activated
        /// disables it each time the form is activated.
        /// </summary>
        private Microsoft.WindowsCE.Forms.InputPanel keyboardPanel;
        private MenuItem zaldenexOptionMenu;
        private MenuItem loginMenuItem;
        private MenuItem closeMenuItem;
        private Panel friendPanel;
        private Panel panel2;
        private PictureBox statusPictureBox;
        private Label nickLabel;
        private TreeView friendListView;
        private MenuItem friendMenu;
        private MenuItem menuMenu;
        private MenuItem exitMenu;
        private MenuItem logoutMenu;
        private MenuItem statusMenu;
        private MenuItem changeNickMenu;
        private MenuItem chatMenu;
        private MenuItem memoMenu;
        private MenuItem smsMenu;
        private MenuItem infoMenu;
        private MenuItem statusOmenu;
        private MenuItem statusBmenu;
        private MenuItem statusPmenu;
        private MenuItem statusMmenu;
        private MenuItem statusXmenu;
        private MenuItem menuItem11;
        private MenuItem menuItem3;
        public MenuItem selectChatMenu;
        private MenuItem statusAmenu;
        private MenuItem menuItem6;
        private MenuItem cyMenu;
        private MenuItem fileTransMenu;

		/// <summary>
		/// InitializeComponent must run before ViewChange(0), because ViewChange clears and refills
		/// mainMenu1 and the controls it creates. The LoginPanel built here is disposed and
		/// replaced by the one ViewChange creates.
		/// </summary>
		public MainForm()
		{
			//
			// 필수 디자이너 지원에 필요한 생성자입니다.
			//
            main = this;
            //////////////////////////

            property = new PropertyHandle(this);
            // Properties are loaded before the helpers and popup forms below are built.
            property.LoadProperty();

            network = new NetworkHandle(this);
            loginPanel = new LoginPanel(this);
            imageUtil = new ImageHandle(this);
            soundHandle = new SoundHandle(this);
            fileTransferManager = new FileTransferManager(this);

            //////////////////////////
            //PopUp 창들 초기화

            changeNickForm = new ChangeNickForm(this);
            profileViewForm = new ProfileViewForm(this);
            smsSendForm = new SMSSendForm(this);
            fileTransferForm = new FileTransferForm(this);
            optionForm = new OptionForm(this);
			
            //
			// 자동 생성 코드와 함께 Open CF Form 디자이너에 지원을 추가합니다.


            InitializeComponent();
            // Overrides the designer sizes with ones that depend on the actual form width.
            InitializeComponentManually();

            chatFriendList = new List<Friend>();

            // Starts on the login view; index 1 is the friend view.
            ViewChange(0);


            REQC_NUMBER = 1234;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only on an explicit Dispose rather than
            // from a finalizer.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
		#region Windows Form Designer generated code
        /// <summary>
        /// 디자이너 지원에 필요한 메소드입니다. 
        /// 이 메소드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.friendMenu = new System.Windows.Forms.MenuItem();
            this.chatMenu = new System.Windows.Forms.MenuItem();
            this.memoMenu = new System.Windows.Forms.MenuItem();
            this.smsMenu = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.cyMenu = new System.Windows.Forms.MenuItem();
            this.infoMenu = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.fileTransMenu = new System.Windows.Forms.MenuItem();
            this.selectChatMenu = new System.Windows.Forms.MenuItem();
            this.menuMenu = new System.Windows.Forms.MenuItem();
            this.statusMenu = new System.Windows.Forms.MenuItem();
            this.statusOmenu = new System.Windows.Forms.MenuItem();
            this.statusAmenu = new System.Windows.Forms.MenuItem();
            this.statusBmenu = new System.Windows.Forms.MenuItem();
            this.statusPmenu = new System.Windows.Forms.MenuItem();
            this.statusMmenu = new System.Windows.Forms.MenuItem();
            this.statusXmenu = new System.Windows.Forms.MenuItem();
            this.changeNickMenu = new System.Windows.Forms.MenuItem();
            this.zaldenexOptionMenu = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.logoutMenu = new System.Windows.Forms.MenuItem();
            this.exitMenu = new System.Windows.Forms.MenuItem();
            this.loginMenuItem = new System.Windows.Forms.MenuItem();
            this.closeMenuItem = new System.Windows.Forms.MenuItem();
            this.friendPanel = new System.Windows.Forms.Panel();
            this.friendListView = new System.Windows.Forms.TreeView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.nickLabel = new System.Windows.Forms.Label();
            this.statusPictureBox = new System.Windows.Forms.PictureBox();
            this.friendPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.friendMenu);
            this.mainMenu1.MenuItems.Add(this.menuMenu);
            // 
            // friendMenu
            // 
            this.friendMenu.MenuItems.Add(this.chatMenu);
            this.friendMenu.MenuItems.Add(this.memoMenu);
            this.friendMenu.MenuItems.Add(this.smsMenu);
            this.friendMenu.MenuItems.Add(this.menuItem6);
            this.friendMenu.MenuItems.Add(this.cyMenu);
            this.friendMenu.MenuItems.Add(this.infoMenu);
            this.friendMenu.MenuItems.Add(this.menuItem3);
            this.friendMenu.MenuItems.Add(this.fileTransMenu);
            this.friendMenu.MenuItems.Add(this.selectChatMenu);
            this.friendMenu.Text = "친구";
            this.friendMenu.Click += new System.EventHandler(this.friendMenu_Click);
            // 
            // chatMenu
            // 
            this.chatMenu.Text = "대화하기";
            this.chatMenu.Click += new System.EventHandler(this.chatMenu_Click);
            // 
            // memoMenu
            // 
            this.memoMenu.Text = "쪽지보내기";
            this.memoMenu.Click += new System.EventHandler(this.memoMenu_Click);
            // 
            // smsMenu
            // 
            this.smsMenu.Text = "문자보내기";
            this.smsMenu.Click += new System.EventHandler(this.smsMenu_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "-";
            // 
            // cyMenu
            // 
            this.cyMenu.Text = "싸이가기";
            this.cyMenu.Click += new System.EventHandler(this.cyMenu_Click);
            // 
            // infoMenu
            // 
            this.infoMenu.Text = "프로필보기";
            this.infoMenu.Click += new System.EventHandler(this.infoMenu_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "-";
            // 
            // fileTransMenu
            // 
            this.fileTransMenu.Text = "파일전송창";
            this.fileTransMenu.Click += new System.EventHandler(this.fileTransMenu_Click);
            // 
            // selectChatMenu
            // 
            this.selectChatMenu.Text = "대화창 선택";
            this.selectChatMenu.Click += new System.EventHandler(this.selectChatMenu_Click);
            // 
            // menuMenu
            // 
            this.menuMenu.MenuItems.Add(this.statusMenu);
            this.menuMenu.MenuItems.Add(this.changeNickMenu);
            this.menuMenu.MenuItems.Add(this.zaldenexOptionMenu);
            this.menuMenu.MenuItems.Add(this.menuItem11);
            this.menuMenu.MenuItems.Add(this.logoutMenu);
            this.menuMenu.MenuItems.Add(this.exitMenu);
            this.menuMenu.Text = "메뉴";
            // 
            // statusMenu
            // 
            this.statusMenu.MenuItems.Add(this.statusOmenu);
            this.statusMenu.MenuItems.Add(this.statusAmenu);
            this.statusMenu.MenuItems.Add(this.statusBmenu);
            this.statusMenu.MenuItems.Add(this.statusPmenu);
            this.statusMenu.MenuItems.Add(this.statusMmenu);
            this.statusMenu.MenuItems.Add(this.statusXmenu);
            this.statusMenu.Text = "상태설정";
            // 
            // statusOmenu
            // 
            this.statusOmenu.Text = "온라인";
            this.statusOmenu.Click += new System.EventHandler(this.StatusChangeMenu);
            // 
            // statusAmenu
            // 
            this.statusAmenu.Text = "자리 비움";
            this.statusAmenu.Click += new System.EventHandler(this.StatusChangeMenu);
            // 
            // statusBmenu
            // 
            this.statusBmenu.Text = "다른 용무중";
            this.statusBmenu.Click += new System.EventHandler(this.StatusChangeMenu);
            // 
            // statusPmenu
            // 
            this.statusPmenu.Text = "통화 중";
            this.statusPmenu.Click += new System.EventHandler(this.StatusChangeMenu);
            // 
            // statusMmenu
            // 
            this.statusMmenu.Text = "회의 중";
            this.statusMmenu.Click += new System.EventHandler(this.StatusChangeMenu);
            // 
            // statusXmenu
            // 
            this.statusXmenu.Text = "오프라인 표시";
            this.statusXmenu.Click += new System.EventHandler(this.StatusChangeMenu);
            // 
            // changeNickMenu
            // 
            this.changeNickMenu.Text = "대화명설정";
            this.changeNickMenu.Click += new System.EventHandler(this.changeNickMenu_Click);
            // 
            // zaldenexOptionMenu
            // 
            this.zaldenexOptionMenu.Text = "MateOn설정";
            this.zaldenexOptionMenu.Click += new System.EventHandler(this.zaldenexOptionMenu_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Text = "-";
            // 
            // logoutMenu
            // 
            this.logoutMenu.Text = "로그아웃";
            this.logoutMenu.Click += new System.EventHandler(this.logoutMenu_Click);
            // 
            // exitMenu
            // 
            this.exitMenu.Text = "종료";
            this.exitMenu.Click += new System.EventHandler(this.exitMenu_Click);
            // 
            // loginMenuItem
            // 
            this.loginMenuItem.Text = "로그인";
            this.loginMenuItem.Click += new System.EventHandler(this.loginMenuItem_Click);
            // 
            // closeMenuItem
            // 
            this.closeMenuItem.Text = "종료";
            this.closeMenuItem.Click += new System.EventHandler(this.closeMenuItem_Click);
            // 
            // friendPanel
            // 
            this.friendPanel.Controls.Add(this.friendListView);
            this.friendPanel.Controls.Add(this.panel2);
            this.friendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.friendPanel.Location = new System.Drawing.Point(0, 0);
            this.friendPanel.Name = "friendPanel";
            this.friendPanel.Size = new System.Drawing.Size(240, 268);
            // 
            // friendListView
            // 
            this.friendListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.friendListView.Indent = 23;
            this.friendListView.Location = new System.Drawing.Point(0, 30);
            this.friendListView.Name = "friendListView";
            this.friendListView.ShowLines = false;
            this.friendListView.ShowRootLines = false;
            this.friendListView.Size = new System.Drawing.Size(240, 238);
            this.friendListView.TabIndex = 6;
            this.friendListView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.friendListView_KeyPress);
            this.friendListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.friendListView_KeyDown);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.nickLabel);
            this.panel2.Controls.Add(this.statusPictureBox);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(240, 30);
            // 
            // nickLabel
            // 
            this.nickLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.nickLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.nickLabel.Location = new System.Drawing.Point(44, 0);
            this.nickLabel.Name = "nickLabel";
            this.nickLabel.Size = new System.Drawing.Size(196, 30);
            // 
            // statusPictureBox
            // 
            this.statusPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.statusPictureBox.Location = new System.Drawing.Point(0, 0);
            this.statusPictureBox.Name = "statusPictureBox";
            this.statusPictureBox.Size = new System.Drawing.Size(38, 30);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.friendPanel);
            this.Menu = this.mainMenu1;
            this.Name = "MainForm";
            this.Text = "ZaldeNex";
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.friendPanel.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// 초기화에 대한 처리를 수동으로 처리한다.
        /// OpenCF 가 정의되지 않았던 디자이너가 잘못 생성했던 Form 처리를
        /// 위해, 직접 크기 및 위치 등을 관리한다.
        /// </summary>
        private void InitializeComponentManually()
        {
            // The header strip is 21 pixels high on a form 240 pixels wide and 35 pixels on any
            // other width.
            int iHeight = 21;

            if (this.Width == 240)
                iHeight = 21;
            else
                iHeight = 35;

            this.statusPictureBox.Size = new System.Drawing.Size(statusPictureBox.Width, iHeight);
            this.nickLabel.Size = new System.Drawing.Size(nickLabel.Width, iHeight);
            
            // The nick label fills the width left of the status picture plus a 1-pixel gap; on a
            // 240-wide form with the 38-wide picture that gives width 201 at x = 39.
            this.nickLabel.Size = new System.Drawing.Size(this.Width - (this.statusPictureBox.Width + 1), iHeight);
            this.nickLabel.Location = new System.Drawing.Point(this.statusPictureBox.Width + 1, this.nickLabel.Location.Y);
            
            this.panel2.Size = new System.Drawing.Size(this.Width, iHeight);
            this.panel2.Location = new System.Drawing.Point(0, 0);

            // The tree takes the whole height below the header strip; with a 268-high form and a
            // 21-high strip that is 247 pixels, starting at y = 21.
            this.friendListView.Size = new System.Drawing.Size(this.Width,this.Height - panel2.Size.Height);
            this.friendListView.Location = new System.Drawing.Point(0,panel2.Height);

            this.keyboardPanel = new Microsoft.WindowsCE.Forms.InputPanel();
        }

		#endregion

        public void Login()
        {
            // The ID parts and password are kept in fields on the shared form instance.
            main.id1 = loginPanel.GetID1();
            main.id2 = loginPanel.GetID2();
            main.pw = loginPanel.GetPW();

            // A network connection is opened here only when the default-connect option is set.
            if (useDefaultConnect)
                this.network.ConnectNetwork();
            
            loginPanel.UpdateProgress("로그인", 0);
            
            // Repaints the form before the network.Login call.
            Refresh();

            // Progress steps between 0 and 90 are reported by NetworkEvent while this call runs.
            bool loginSuccess = network.Login(loginPanel.GetID(),
                loginPanel.GetPW(),
                loginPanel.GetOfflineLogin());

            if (loginSuccess)
            {
                this.loginPanel.UpdateProgress("친구 목록 생성중", 90);
                LoginSuccess();
            }

            // Runs whether or not the login succeeded, so the progress display always ends at 100.
            this.loginPanel.UpdateProgress(null, 100);
        }

        private void StatusChangeMenu(Object sender, EventArgs e)
        {
            // Each of the six status items maps to one status letter sent to the server. The menu
            // check marks are not changed here; they change when the server's ONST event reaches
            // StatusChange.
            if (sender == this.statusOmenu)
                this.network.SendONST('O');
            else if (sender == this.statusBmenu)
                this.network.SendONST('B');
            else if (sender == this.statusAmenu)
                this.network.SendONST('A');
            else if (sender == this.statusMmenu)
                this.network.SendONST('M');
            else if (sender == this.statusPmenu)
                this.network.SendONST('P');
            else if (sender == this.statusXmenu)
                this.network.SendONST('X');
        }

        private void ChatRequest(Friend friend)
        {
            // Only sends the request; the chat window for the friend is created elsewhere.
            this.network.ChatRequest(friend);
        }

        // Successfully Login 처리
        private void LoginSuccess()
        {
            // The header, nick label and tree are filled from User.LoginUser, so this runs only
            // after network.Login has returned true.
            soundHandle.SoundPlayLogin();
            
            StatusChange();
            NickChange();
            MakeFriendTree();
            ViewChange(1);
            // Cleared so that network errors during the session log the user out and show a
            // message.
            bKill = false;
            property.SaveProperty();
        }

        public void MakeFriendTree()
        {
			// The image list is assigned before nodes are added so their ImageIndex values
			// resolve; index 4 is used for folder nodes.
			this.friendListView.ImageList = this.imageUtil.FriendTreeImageList;
            this.friendListView.Nodes.Clear();
            // Nodes are added between BeginUpdate and EndUpdate, so the tree is not redrawn for
            // each one.
            this.friendListView.BeginUpdate();   //-->업데이트 Invalidation 허용 X
            int im_no = 4;

            if (howToGrouping == 2) //상태별
            {
                // Status grouping uses three fixed folders: online, phone and offline. The group
                // nodes are not recorded on Group objects in this mode.
                TreeNode[] nodes = new TreeNode[3];
                for (int j = 0; j < 3; j++)
                {
                    nodes[j] = new TreeNode();
                }
                foreach (TreeNode node in nodes)
                {
                    node.ImageIndex = node.SelectedImageIndex = im_no;
                    friendListView.Nodes.Add(node);
                }
                int[] cnt = new int[3];
                for (int i = 0; i < Group.GroupList.Count; i++)
                {
                    foreach (Friend friend in Group.GroupList[i].friendList)
                    {
                        // s starts at 0, so any status other than 'X' counts as online; 'X' with a
                        // phone number goes to folder 1, and 'X' with an empty phone to folder 2.
                        int s = 0;
                        if (friend.status == 'O')
                            s = 0;
                        else if (friend.status == 'X' && friend.phone != "")
                            s = 1;
                        else if (friend.status == 'X' && friend.phone == "")
                            s = 2;

                        cnt[s]++;
                        TreeNode node = new TreeNode(friend.GetShowName(howToFriendNameShow));
                        node.ImageIndex = node.SelectedImageIndex = this.imageUtil.GetStatusImageIndex(friend.status);
                        // The friend keeps its node so that later status and nick events can
                        // update it in place.
                        friend.node = node;
                        nodes[s].Nodes.Add(node);
                    }
                }
                // Folder captions show counts, for example 3 online friends give "온라인 (3)".
                nodes[0].Text = "온라인 (" + cnt[0] + ")";
                nodes[1].Text = "휴대폰 (" + cnt[1] + ")";
                nodes[2].Text = "오프라인 (" + cnt[2] + ")";
            }
            else
            {
                for (int i = 0; i < Group.GroupList.Count; i++)
                {
                    Group group = Group.GroupList[i];
                    TreeNode node = new TreeNode();
                    node.ImageIndex = node.SelectedImageIndex = 4; //폴더 이미지
                    this.friendListView.Nodes.Add(node);
                    group.node = node;
                    // sum counts friends whose status is not 'X'; a group of 5 with 2 such friends
                    // shows "name (2/5)" under grouping 0 and "name (2)" under grouping 1.
                    int sum = 0;
                    foreach (Friend friend in group.friendList)
                    {
                        if (friend.status != 'X')
                            sum++;
                        TreeNode node2 = new TreeNode(friend.GetShowName(howToFriendNameShow));
                        node2.ImageIndex = node2.SelectedImageIndex = this.imageUtil.GetStatusImageIndex(friend.status);
                        // Under grouping 1 an offline friend still gets a node, kept only on the
                        // friend, so the NTFY handler can attach it when the friend comes online.
                        friend.node = node2;

                        if (howToGrouping == 0 || (howToGrouping == 1 && friend.status != 'X'))
                            friendListView.Nodes[i].Nodes.Add(node2);
                    }
                    if (howToGrouping == 0)
                        friendListView.Nodes[i].Text = group.name + " (" + sum + "/" +
                            group.friendList.Count + ")";
                    else
                        friendListView.Nodes[i].Text = group.name + " (" + sum + ")";
                }
            }
            this.friendListView.EndUpdate();
            this.friendListView.ExpandAll();
            // Selects the first top-level node so the menus have a selection to work on.
            this.friendListView.SelectedNode = this.friendListView.Nodes[0];
        }

        // idx = 0 -> Login Panel
        // idx = 1 -> Friend Pane;
        private void ViewChange(int idx)
        {
            // Removes both views and both menu sets, so only the chosen view and its menu remain
            // afterwards.
            this.Controls.Clear();
            this.mainMenu1.MenuItems.Clear();

            if (idx==0)
            {
                // A new LoginPanel on every switch empties the login fields, and the old one is
                // disposed. Login reads from whichever panel is current.
                loginPanel.Dispose();
                loginPanel = new LoginPanel(this);
                this.Controls.Add(loginPanel);
                this.mainMenu1.MenuItems.Add(loginMenuItem);
                this.mainMenu1.MenuItems.Add(closeMenuItem);
                loginPanel.id1TextBox.Focus();
            }
            else
            {
                // The same friendPanel and tree are reused, so the tree keeps whatever
                // MakeFriendTree last built.
                this.Controls.Add(this.friendPanel);
                this.mainMenu1.MenuItems.Add(this.friendMenu);
                this.mainMenu1.MenuItems.Add(this.menuMenu);
                this.friendListView.Focus();
             }

            // Assigns the menu again after its items have been replaced.
            this.Menu = this.mainMenu1;
            this.Refresh();
        }

        // 사용자 상태 변경시 Title Pane 에 변경된 사항 적용
        private void StatusChange()
        {
            // Resets all six check marks and then checks the one that matches the user's current
            // status letter, so at most one stays checked.
            this.statusPictureBox.Image = imageUtil.GetStatusImage(User.LoginUser.status);
            this.statusOmenu.Checked = false;
            this.statusAmenu.Checked = false;
            this.statusBmenu.Checked = false;
            this.statusMmenu.Checked = false;
            this.statusPmenu.Checked = false;
            this.statusXmenu.Checked = false;
            if (User.LoginUser.status == 'O')
                this.statusOmenu.Checked = true;
            if (User.LoginUser.status == 'A')
                this.statusAmenu.Checked = true;
            if (User.LoginUser.status == 'B')
                this.statusBmenu.Checked = true;
            if (User.LoginUser.status == 'M')
                this.statusMmenu.Checked = true;
            if (User.LoginUser.status == 'P')
                this.statusPmenu.Checked = true;
            if (User.LoginUser.status == 'X')
                this.statusXmenu.Checked = true;
        }

        // 사용자 닉네임 변경시 Title Pane 에 변경된 사항 적용
        public void NickChange()
        {
            // Called after login and, from other code, after the nick changes.
            this.nickLabel.Text = User.LoginUser.nick;
        }

        // 핸드폰인지 PC인지 알 수 없어서 public으로 둠.
        public void Logout()
        {
            // Set before the network is disposed, so a network error raised during disposal does
            // not cause a second logout and message.
            bKill = true;
            // A second call, or a call before login, only sets bKill.
            if (User.LoginUser != null)
            {
                User.LoginUser = null;
                network.Dispose();

                // Fresh network and file-transfer helpers replace the old ones so that the next
                // login starts clean.
                network = new NetworkHandle(this);               

                fileTransferManager = new FileTransferManager(this);

                // Resets the SMS form's remaining count to -1.
                this.smsSendForm.remainCount = -1;
                this.fileTransferForm.sendNode.Nodes.Clear();
                this.fileTransferForm.receiveNode.Nodes.Clear();
                if (chatFriendList.Count > 0)
                {                   
                    // Closes open chat windows by walking the global friend list, not
                    // chatFriendList.
                    foreach (Friend friend in Friend.FriendList)
                    {
                        if (friend.chatForm != null)
                            friend.chatForm.Close();    
                    }
                }
                chatFriendList.Clear();
                GC.Collect();
                // Back to the login view with a new, empty LoginPanel.
                this.ViewChange(0);
            }
        }

        public void Kill()
        {
            // Sets bKill before Logout, then tells the user that the account was logged in from
            // somewhere else.
            bKill = true;
            Logout();
            MessageBox.Show("다른 곳에서 로그인 하셨습니다.");
        }
        public void NetworkError()
        {
            // Ignored after Logout, Kill or Exit has set bKill; LoginSuccess clears it again.
            if (!bKill)
            {
                // Logs out first, then tells the user that the connection was lost or an error
                // occurred.
                Logout();
                MessageBox.Show("네트워크 연결이 해제되었거나 에러가 발생하였습니다.");
            }
        }

        private void Exit()
        {
            // Set first, as Logout does, so that the network error raised while the network is
            // disposed does not log out and show a message instead of exiting.
            bKill = true;
            // The network is disposed before the form closes; after that, the sound handle and
            // each chat form's network are disposed before the application exits.
            network.Dispose();
            this.Dispose();
            this.Close();
            soundHandle.Dispose();
            foreach (Friend friend in this.chatFriendList)
                friend.chatForm.network.Dispose();

            Application.Exit();
        }

        public void NetworkEvent(Object obj1, Object obj2, Object obj3)
        {
            // obj1 is always the command name; obj2 and obj3 carry data whose type depends on the
            // command.
            String cmd = (String)obj1;

            //////////////////////////////////////////////
            //로그인시도 Progress  표시용
            if (obj2 == null)
            {
                // With no payload the command only advances the login progress display, from 10
                // for the login server up to 80 for the group list.
                if (cmd == "LOGIN_SERVER")
                    loginPanel.UpdateProgress("로그인 서버 접속", 10);
                else if (cmd == "PVER")
                    loginPanel.UpdateProgress("버전 정보", 20);
                else if (cmd == "AUTH")
                    loginPanel.UpdateProgress("인증", 30);
                else if (cmd == "REQS")
                    loginPanel.UpdateProgress("서버 접속", 35);
                else if (cmd == "LSIN")
                    loginPanel.UpdateProgress("로그인 성공", 40);
                else if (cmd == "CONF")
                    loginPanel.UpdateProgress("서버 목록 수신", 50);
                else if (cmd == "LIST")
                    loginPanel.UpdateProgress("친구 목록 수신", 60);
                else if (cmd == "INFY")
                    loginPanel.UpdateProgress("온라인 친구 수신", 70);
                else if (cmd == "GLST")
                    loginPanel.UpdateProgress("그룹 목록 수신", 80);
            }
            
            /////////////////////////////////////////
            //상태가 바뀌었을 시 (WebCheck)
            else if (cmd == "ONST")
            {
                // The status is stored immediately, while the header refresh is posted to the UI
                // thread with BeginInvoke.
                char status = (char)obj2;
                User.LoginUser.status = status;
                EventHandler m = delegate
                {
                    this.StatusChange();
                };
                this.BeginInvoke(m);
                
            }

            /////////////////////////////////////////////////
            //친구가 상태가 바뀌었을 시
            else if (cmd == "NTFY")
            {
                EventHandler m = delegate
                {
                    // obj3 tells whether to play the buddy-login sound; obj2 is the friend, whose
                    // status is already updated.
                    if ((bool)obj3)
                        this.soundHandle.SoundPlayBuddyLogin();

                    Friend fr = (Friend)obj2;
                    fr.node.ImageIndex = fr.node.SelectedImageIndex = this.imageUtil.GetStatusImageIndex(fr.status);

                    if (howToGrouping == 2)         //상태별
                    {
                        // Removes the node from whichever status folder holds it, moves it to the
                        // right folder, and recounts all three captions from the folder sizes.
                        foreach (TreeNode node in this.friendListView.Nodes)
                            node.Nodes.Remove(fr.node);
                        // As in MakeFriendTree, every status but 'X' counts as online.
                        if (fr.status != 'X')
                            this.friendListView.Nodes[0].Nodes.Add(fr.node);
                        else if (fr.status == 'X' && fr.phone != "")
                            this.friendListView.Nodes[1].Nodes.Add(fr.node);
                        else
                            this.friendListView.Nodes[2].Nodes.Add(fr.node);
                        this.friendListView.Nodes[0].Text = "온라인 (" + this.friendListView.Nodes[0].Nodes.Count + ")";
                        this.friendListView.Nodes[1].Text = "휴대폰 (" + this.friendListView.Nodes[1].Nodes.Count + ")";
                        this.friendListView.Nodes[2].Text = "오프라인 (" + this.friendListView.Nodes[2].Nodes.Count + ")";
                    }
                    else
                    {
                        // For group views only the friend's own group caption is recounted; under
                        // grouping 1 the node is also added or removed as the friend leaves or
                        // enters status 'X'.
                        int sum = 0;
                        foreach (Friend friend in fr.owner.friendList)
                        {
                            if (friend.status != 'X')
                                sum++;
                        }
                        if (howToGrouping == 0)
                            fr.owner.node.Text = fr.owner.name + " (" + sum + "/" +
                                fr.owner.friendList.Count + ")";
                        else
                        {
                            fr.owner.node.Text = fr.owner.name + " (" + sum + ")";
                            if (fr.owner.node.Nodes.IndexOf(fr.node) == -1 && fr.status != 'X')
                                fr.owner.node.Nodes.Add(fr.node);
                            if (fr.owner.node.Nodes.IndexOf(fr.node) != -1 && fr.status == 'X')
                                fr.owner.node.Nodes.Remove(fr.node);
                        }
                    }
                    // Any open chat window is told about the change as well.
                    if (fr.chatForm != null)
                        fr.chatForm.ChangeStatus();
                };
                this.BeginInvoke(m);
                
            }
            ////////////////////////////////////////
            //친구의 닉네임이 바뀌었을 시
            else if (cmd.StartsWith("NNIK"))
            {
                EventHandler n = delegate
                {
                    // The friend is looked up by ID; an unknown ID is ignored. The nick arrives
                    // protocol-escaped and is decoded with GetLocalString.
                    Friend fr = Friend.GetFriendByID((String)obj2);
                    if (fr!=null)
                    {
                        fr.nick = GetLocalString((String)obj3);
                        fr.node.Text = fr.GetShowName(this.howToFriendNameShow);
                        if (fr.chatForm != null)
                            fr.chatForm.ChangeStatus();
                   }
                };
                this.BeginInvoke(n);
                
            }

            ////////////////////////////////////////
            //쪽지가 왔을 시
            else if (cmd.StartsWith("IMSG"))
            {
                EventHandler m = delegate
                {
                    // A separate receive window is opened for each memo.
                    MemoReceiveForm memoReceiveForm = new MemoReceiveForm(main, (Memo)obj2);
                    memoReceiveForm.Show();
                };
                this.BeginInvoke(m);
                
            }
            ////////////////////////////////////////////
            //에러 발생 시
            if (cmd == "ERROR")
            {
                // A bool in obj3 marks a network failure when obj2 is "NETWORK", handled on the UI
                // thread through NetworkError; any other error shows obj2 in a message box.
                if (obj3 is bool )
                {
                    if ("NETWORK".Equals((String)obj2))
                    {
                        EventHandler n = delegate
                        {
                            NetworkError();
                        };
                        this.BeginInvoke(n);
                    }
                }
                else
                {
                    MessageBox.Show((String)obj2, "Error");
                }
            }
        }

        private void loginMenuItem_Click(object sender, EventArgs e)
        {
            Login();
        }

        private void closeMenuItem_Click(object sender, EventArgs e)
        {
            this.Exit();
        }

        /// <summary>
        /// The handler is empty, so closing the form does not call Exit.
        /// </summary>
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void exitMenu_Click(object sender, System.EventArgs e)
        {
            this.Exit();
        }

        private void logoutMenu_Click(object sender, System.EventArgs e)
        {
            this.Logout();
        }

        private void friendListView_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void zaldenexOptionMenu_Click(object sender, EventArgs e)
        {
            optionForm.Show();
        }

        private void friendListView_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        private void chatMenu_Click(object sender, EventArgs e)
        {
            // A user who is shown as offline cannot start a chat.
            if (User.LoginUser.status == 'X')
            {
                MessageBox.Show("현재 오프라인 표시로 로그인중입니다.");
                return;
            }
            
            // Walks every group; if the selection is a group folder, the walk stops and falls
            // through to the message below.
            TreeNode node = this.friendListView.SelectedNode;
            foreach (Group group in Group.GroupList)
            {
                if (node == group.node)
                    break;
                foreach (Friend friend in group.friendList)
                    if (node == friend.node)
                    {
                        // An existing chat window is brought to the front; otherwise a request is
                        // sent only to a friend whose status is not 'X'.
                        if (friend.chatForm != null)
                        {
                            friend.chatForm.Activate();
                            return;
                        }
                        else
                        {
                            if (friend.status != 'X')
                            {
                                ChatRequest(friend);
                                return;
                            }
                        }
                    }
            }
            // Reached when nothing matching is selected, when a group is selected, or when the
            // selected friend is offline with no window open.
            MessageBox.Show("온라인 사용자에게 신청하세요");

        }

        private void changeNickMenu_Click(object sender, EventArgs e)
        {
            this.changeNickForm.Show();
        }

        /// <summary>
        /// '%' is escaped first so that the escapes added after it are not escaped again; "a b%"
        /// becomes "a%20b%25". A tab is sent as %20, so it comes back as a space.
        /// </summary>
        public String GetProtocolString(String str)
        {
            str = str.Replace("%", "%25");
            str = str.Replace(" ", "%20");
            str = str.Replace("\n", "%0A");
            str = str.Replace("\r", "%0D");
            str = str.Replace("\t", "%20");
            return str;
        }

        /// <summary>
        /// "%25" is decoded last, so "%2520" becomes "%20" and not " ", which keeps this the
        /// reverse of GetProtocolString.
        /// </summary>
        public String GetLocalString(String str)
        {
            str = str.Replace("%20", " ");
            str = str.Replace("%0A", "\n");
            str = str.Replace("%0D", "\r");
            str = str.Replace("%25", "%");
            return str;
        }

        private void selectChatMenu_Click(object sender, EventArgs e)
        {
        }

        private void friendMenu_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Disables the soft input panel each time the form is activated; any exception from it is
        /// ignored.
        /// </summary>
        private void MainForm_Activated(object sender, EventArgs e)
        {
            try
            {
                this.keyboardPanel.Enabled = false;
            }
            catch
            {
            }
        }

        private void infoMenu_Click(object sender, EventArgs e)
        {
            // Profile, memo and external-page actions all require a friend node to be selected.
            Friend selectedFriend = this.SelectedNodeFriend();
            if (selectedFriend == null)
            {
                MessageBox.Show("사용자를 선택하세요.");
                return;
            }
            profileViewForm.SetFriend(selectedFriend);
            profileViewForm.Show();
        }

        /// <summary>
        /// Returns null when the selection is a group folder or matches no friend's node.
        /// </summary>
        private Friend SelectedNodeFriend()
        {
            TreeNode node = this.friendListView.SelectedNode;
            foreach (Group group in Group.GroupList)
            {
                if (node == group.node)
                    return null;
                foreach (Friend friend in group.friendList)
                    if (node == friend.node)
                        return friend;
            }
            return null;
        }

        private void cyMenu_Click(object sender, EventArgs e)
        {
            Friend selectedFriend = this.SelectedNodeFriend();
            if (selectedFriend == null)
            {
                MessageBox.Show("사용자를 선택하세요.");
                return;
            }
            // An empty cyNum means there is no page to open.
            if (selectedFriend.cyNum == "")
            {
                MessageBox.Show("싸이월드 정보가 없습니다.");
                return;
            }
            // Opens the friend's page URL, built by GetCYURL, in a separate browser process.
            System.Diagnostics.Process ps = new System.Diagnostics.Process();
            ps.StartInfo.FileName = "iexplore.exe";
            ps.StartInfo.Arguments = selectedFriend.GetCYURL();
            ps.Start();
        }

        private void memoMenu_Click(object sender, EventArgs e)
        {
            Friend selectedFriend = this.SelectedNodeFriend();
            if (selectedFriend == null)
            {
                MessageBox.Show("사용자를 선택하세요.");
                return;
            }

            // A new memo form is created for each send, so several can be open at once.
            MemoSendForm memoSendForm = new MemoSendForm(this);
            memoSendForm.SetFriend(selectedFriend);
            memoSendForm.Show();
        }

        /// <summary>
        /// Opens a new memo form addressed to the given friend; it is not tied to the tree
        /// selection.
        /// </summary>
        public void MemoReply(Friend friend)
        {
            MemoSendForm memoSendForm = new MemoSendForm(this);
            memoSendForm.SetFriend(friend);
            memoSendForm.Show();
        }

        private void smsMenu_Click(object sender, EventArgs e)
        {
            // Unlike the other friend actions, the selection is passed on without checking it, and
            // the single shared SMS form is reused.
            Friend selectedFriend = this.SelectedNodeFriend();
            smsSendForm.SetFriend(selectedFriend);
            smsSendForm.Show();
        }

        private void fileTransMenu_Click(object sender, EventArgs e)
        {
            // Focus after Show brings the form to the front if it was already open.
            this.fileTransferForm.Show();
            this.fileTransferForm.Focus();
        }
    }
}
