using System;


namespace ZaldeNex.Entity
{
	public class User
	{
		public static User LoginUser;

		/// <summary>
		/// 유저 id (number)
		/// </summary>
		public string uid;

		/// <summary>
		/// 이름
		/// </summary>
		public string name;

		/// <summary>
		/// 닉네임 
		/// </summary>
		public string nick;

		/// <summary>
		/// 휴대폰 번호 
		/// </summary>
		public string phone;

		/// <summary>
		/// MS ID
		/// </summary>
		public string ticket;

		/// <summary>
		/// Cy ID
		/// </summary>
		public string cyNum;

		/// <summary>
		/// ZALDENEX ID 
		/// </summary>
		public string id;

		/// <summary>
		/// 사용자의 상태
		/// </summary>
		public char status;
 
		/// <summary>
		/// tmp is the split login record; indexes 2 to 15 must exist. "%00" marks an empty field,
		/// and a nick that is "%00" falls back to the name.
		/// </summary>
		public User(string[] tmp, bool isOffline) 
		{
			this.uid = tmp[2];
			this.name = tmp[3];
			if(tmp[4] == "%00")
			{
				this.nick = tmp[3];
			}
			else
			{
				this.nick = tmp[4];
				this.nick = this.nick.Replace("%20", " ");
				this.nick = this.nick.Replace("%25", "%");
			}
			
			this.phone = (tmp[5] == "%00") ? "" : tmp[5];
			this.ticket = tmp[7];
			this.cyNum = tmp[8];
			// The flag at index 12 decides whether the id is at index 14 or 15.
			if(tmp[12] == "N")
			{
				this.id = tmp[14];
			}
			else
			{
				this.id = tmp[15];
			}
			status = (isOffline) ? 'X' : 'O';
			// The newest constructed User always becomes the static LoginUser.
			LoginUser = this;
		}
	}
}
