using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZaldeNex.Entity
{
	public class Friend
	{
		public static List<Friend> FriendList = new List<Friend>();
		public static List<Friend> BlockFriendList = new List<Friend>();

		/// <summary>
		/// A : 최근 대화
		/// B : 일반 친구
		/// C : 임시 친구
		/// D : 받은 쪽지
		/// </summary>
		public string type; 

		/// <summary>
		/// 상대 id
		/// </summary>
		public string id;

		/// <summary>
		/// 상대 uid
		/// </summary>
		public string uid;

		/// <summary>
		/// 상대 이름
		/// </summary>
		public string name;

		/// <summary>
		/// 상대 .값 상자에 표시되는 대화명
		/// </summary>
		public string nick;

		/// <summary>
		/// 전화번호 
		/// </summary>
		public string phone;

		/// <summary>
		/// email 
		/// </summary>
		public string email;

		/// <summary>
		/// 생일 : 양력 0 , 음력 2  id2 
		/// </summary>
		public string birthday;

		/// <summary>
		/// cy 번호
		/// </summary>
		public string cyNum;


		/// <summary>
		/// 음력 양력 ? 
		/// </summary>
		public bool bLunar;

		/// <summary>
		/// 상대방의 상태
		/// </summary>
		public char status;

		/// <summary>
		/// 마우스 이벤트를 처리하기위한 용도. ui 조작.
		/// </summary>
		public TreeNode node;

		/// <summary>
		/// 자신의 그룹
		/// </summary>
		public Group owner;

		/// <summary>
		/// 이 친구와 채팅 하는 채팅폼
		/// </summary>
		public ChatForm chatForm;

		/// <summary>
		/// 대화 할 친구를 선택하는 메뉴에서 이 유저를 나타낸다.
		/// </summary>
		public MenuItem menu;

		/// <summary>
		/// tmp is the split contact record and needs indexes 4 to 13; fields equal to "%00" become
		/// empty strings, and only the nick decodes %20 and %25.
		/// </summary>
		public Friend(string[] tmp)
		{
			type = tmp[4];
			id = tmp[5];
			uid = tmp[6];
			name = tmp[7];
			if(tmp[8] == "%00")
			{
				nick = name;
			}
			else
			{
				nick = tmp[8];
				nick = nick.Replace("%20", " ");
				nick = nick.Replace("%25", "%");
			}
			phone = (tmp[9] == "%00") ? "" : tmp[9];
			email = (tmp[10] == "%00") ? "" : tmp[10];
			birthday = (tmp[11] == "%00") ? "" : tmp[11];
			cyNum = (tmp[12] == "%00") ? "" : tmp[12];
			// "2" at index 13 means lunar birthday; any other value is solar.
			if(tmp[13] == "2")
				bLunar = true; 
			else
				bLunar = false;
			status = 'X';
			// Each friend lands in exactly one static list, blocked or normal, so lookups by id or
			// uid never find blocked friends.
			if(isBlock())
			{
				BlockFriendList.Add(this);
			}
			else
			{
				FriendList.Add(this);
			}
		}

		/// <summary>
		/// 차단된 사람?
		/// </summary>
		/// <returns>차단되면 true true!</returns>
		private bool isBlock()
		{
			// The third character of type is the block flag, so type must be at least three
			// characters long.
			return (type[2] == '1');
		}
		#region 닉네임 보여지는거
		/// <summary>
		/// 0 name, 1 nick, 2 name and id, 3 name and nick; any other value falls back to the name.
		/// </summary>
		public string GetShowName(int howToNickShow)
		{
			if(howToNickShow == 0)
			{
				return this.name;
			}
			else if(howToNickShow == 1)
			{
				return this.nick;
			}
			else if(howToNickShow == 2)
			{
				return this.name + " " + this.id;
			}
			else if(howToNickShow == 3)
			{
				return this.name + " " + this.nick;
			}

			return this.name;
		}

		public string GetShowName()
		{
			return GetShowName(MainForm.main.howToFriendNameShow);
		}
		#endregion

		public static Friend GetFriendByUID(string uid)
		{
			foreach(Friend f in FriendList)
			{
				if(f.uid == uid)
				{
					return f;
				}
			}

			return null;
		}

		public static Friend GetFriendByID(string id)
		{
			foreach(Friend f in FriendList)
			{
				if(f.id == id) 
				{
					return f;
				}
			}
			return null;
		}

		/// <summary>
		/// 대화 할 사람을 누군가 선택했스
		/// </summary>
		public void StartChatForm()
		{
			// Each call adds a new menu entry; FinishChatForm removes only the last one created.
			this.menu = new MenuItem();
			this.menu.Text = this.GetShowName();
			MainForm.main.selectChatMenu.MenuItems.Add(this.menu);
			this.menu.Click += new EventHandler(this.MenuClick);
		}

		public void MenuClick(Object sender, EventArgs e)
		{
			this.chatForm.Activate();
		}

		public void FinishChatForm()
		{
			MainForm.main.selectChatMenu.MenuItems.Remove(this.menu);
		}

		#region cy 관련 기능이라네
		/// <summary>
		/// An empty cyNum returns an empty string instead of a URL with no id.
		/// </summary>
		public string GetCYURL()
		{
			if(this.cyNum == "")
			{
				return "";
			}

			return "http://swing.cyworld.com/home/hmintro.asp?hpid=" + this.cyNum;
		}
		#endregion
	}
}
