/*
 * Builds groups from split protocol fields and adds each one to a static list; lookups by group id
 * scan that list in order and return the first match.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZaldeNex.Entity
{
	public class Group
	{
		public string groupID;
		public string name;

		public List<Friend> friendList;
		public TreeNode node;

		public static List<Group> GroupList = new List<Group>(); 
		
		public Group(string[] tmp)
		{
			friendList = new List<Friend>();
			this.groupID = tmp[5];
			this.name = tmp[6];
			this.name = name.Replace("%20", " ");
			GroupList.Add(this);
		}

		public static Group GetGroup(string gid)
		{
			foreach(Group g in GroupList)
			{
				if(g.groupID == gid)
					return g;
			}
			return null;
		}

		/// <summary>
		/// Does nothing unless both ids resolve; the friend must already be in the friend list, and
		/// blocked friends never are.
		/// </summary>
		public static void AddFriend(string gid, string uid)
		{
			Friend f = Friend.GetFriendByUID(uid);
			Group g = GetGroup(gid);
			if(f != null && g != null)
			{
				g.friendList.Add(f);
				f.owner = g;
			}
		}
	}
}
