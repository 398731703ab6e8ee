/*
 * Loads status icons and a group icon from the image folder beside the executable and maps a
 * one-character status code to an icon. The ImageList holds the four status bitmaps at indexes 0
 * to 3 and the group icon at 4, so GetStatusImage and GetStatusImageIndex must keep that order.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ZaldeNex.Util
{
	/// <summary>
	/// Summary description for ImageHandle.
	/// </summary>
	public class ImageHandle
	{
		private const string IMAGE_PATH = "image";
		private MainForm main;

		public Bitmap[] StatusImage;
		public ImageList FriendTreeImageList;

		public ImageHandle(MainForm main)
		{
			this.main = main;

			StatusImage = new Bitmap[4];
			StatusImage[0] = GetImage("bi.png");
			StatusImage[1] = GetImage("bi2.png");
			StatusImage[2] = GetImage("bi3.png");
			StatusImage[3] = GetImage("bi4.png");
		
			FriendTreeImageList = new ImageList();
			FriendTreeImageList.Images.Add(StatusImage[0]);
			FriendTreeImageList.Images.Add(StatusImage[1]);
			FriendTreeImageList.Images.Add(StatusImage[2]);
			FriendTreeImageList.Images.Add(StatusImage[3]);
			FriendTreeImageList.Images.Add(GetImage("buddyview_group_btn.png"));
		}

		public Bitmap GetStatusImage(char c)
		{
			// 'O' maps to 0, 'A' or 'M' to 2, 'X' to 3, and any other character to 1.
			if(c == 'O')
				return StatusImage[0];
			if(c == 'A' || c == 'M')
				return StatusImage[2];
			else if(c == 'X')
				return StatusImage[3];
			return StatusImage[1];
		}

		public int GetStatusImageIndex(char c)
		{
			if(c == 'O')
				return 0;
			if(c == 'A' || c == 'M')
				return 2;
			else if(c == 'X')
				return 3;
			return 1;
		}

		public Bitmap GetImage(string str)
		{
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + IMAGE_PATH + "\\" + str;
			
			// A missing file gives null instead of throwing.
			if(!File.Exists(path))
				return null;

			FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);

			byte [] temp = new byte[fs.Length];

			int index = 0;
			// Read may return fewer bytes than asked, so it loops until the whole file is in
			// memory; the bitmap is decoded from that copy after the file is closed, and a
			// decoding failure also gives null.
			do
			{
				index += fs.Read(temp, index, temp.Length-index);
			}
			while(temp.Length > index);

			fs.Close();

			MemoryStream stream = new MemoryStream(temp);

			Bitmap img = null;
			try
			{
				img = new Bitmap(stream);
			}
			catch
			{
			}
			return img;
		}
	}
}
