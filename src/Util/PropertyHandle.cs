/*
 * Keeps the program settings in property.txt beside the executable as "name : value" lines and
 * moves them to and from fields of MainForm. LoadProperty fills the table from the file and then
 * calls AssignVariable. SaveProperty first calls AssignPropertyValue and then rewrites the file.
 * The password passes through Protect and Unprotect on its way to and from the file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace ZaldeNex.Util
{
	/// <summary>
	/// Summary description for PropertyHandle.
	/// </summary>
	public class PropertyHandle
	{
		private const string propertyFile = "property.txt";
		private const int PROPERTY_COUNT = 10;
		/// <summary>
		/// Columns: 0 is the name as written in the file, 1 the default, 2 the current value. The
		/// constructor sets column 2 to "" so later ToLower calls and comparisons never meet null.
		/// </summary>
		private string [,] propertyList;
		private MainForm main;

		public PropertyHandle(MainForm main)
		{
			propertyList = new String [PROPERTY_COUNT,3];
			propertyList[0,0] = "DefaultConnectURL";
			propertyList[0,1] = "http://chat.example/ZaldeNex.dummy";
			propertyList[0,2] = "";

			propertyList[1,0] = "UseDefaultConnect";
			propertyList[1,1] = "true";
			propertyList[1,2] = "";

			propertyList[2,0] = "ID1";
			propertyList[2,1] = "";
			propertyList[2,2] = "";

			propertyList[3,0] = "ID2";
			propertyList[3,1] = "";
			propertyList[3,2] = "";

			propertyList[4,0] = "PW";
			propertyList[4,1] = "";
			propertyList[4,2] = "";

			propertyList[5,0] = "HowToFriendNameShow";
			propertyList[5,1] = "3";
			propertyList[5,2] = "";
			
			propertyList[6,0] = "HowToGrouping";
			propertyList[6,1] = "1";
			propertyList[6,2] = "";
	
			propertyList[7,0] = "SoundPlay";
			propertyList[7,1] = "On";
			propertyList[7,2] = "";

			propertyList[8,0] = "FontSize";
			propertyList[8,1] = "10";
			propertyList[8,2] = "";

			propertyList[9,0] = "LoginServer";
			propertyList[9,1] = "203.0.113.10";
			propertyList[9,2] = "";

			this.main = main;
		}	
		private void AssignVariable()
		{
			main.defaultURL = propertyList[0,2];
			// Unlike rows 5, 6 and 8, these rows take no default when empty: an empty
			// UseDefaultConnect gives false and an empty LoginServer stays empty.
			main.useDefaultConnect = propertyList[1,2].ToLower() == "true";
			main.id1 = propertyList[2,2];
			main.id2 = propertyList[3,2];
			main.pw = Unprotect(propertyList[4,2]);
			// An entry the file lacks is empty and takes its default.
			main.howToFriendNameShow = int.Parse(propertyList[5,2] == "" ? propertyList[5,1] : propertyList[5,2]);
			main.howToGrouping = int.Parse(propertyList[6,2] == "" ? propertyList[6,1] : propertyList[6,2]);
			main.soundPlay = propertyList[7,2].ToLower() == "on";
			main.loginServer = propertyList[9,2];

			try
			{
				// An empty or non-numeric FontSize falls back to 10.
				main.FontSize = propertyList[8,2] == "" ? 10 : int.Parse(propertyList[8,2]);
			}
			catch
			{
				main.FontSize = 10;	
			}
		}

		private void AssignPropertyValue()
		{
			propertyList[0,2] = main.defaultURL;
			propertyList[1,2] = (main.useDefaultConnect ? "true" : "false");
			propertyList[2,2] = main.id1;
			propertyList[3,2] = main.id2;
			propertyList[4,2] = Protect(main.pw);
			propertyList[5,2] = main.howToFriendNameShow + "";
			propertyList[6,2] = main.howToGrouping + "";
			propertyList[7,2] = (main.soundPlay ? "On" : "Off");
			propertyList[8,2] = main.FontSize + "";
			propertyList[9,2] = main.loginServer;
		}

		public void LoadProperty()
		{
			StreamReader r = null;

			try
			{
				string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" +propertyFile;

				// A missing file takes the same catch as a read error, which copies every default
				// into column 2 and overwrites any values already read.
				if(!File.Exists(path))
					throw new Exception();

				r = new StreamReader(path, System.Text.Encoding.GetEncoding(949));

				String curr;
				while((curr=r.ReadLine())!=null)
				{
					if(curr.Trim().Length == 0 || curr.StartsWith("#") || curr.IndexOf(":") == -1)
						continue;

					String [] temp = new String[2];
					temp[0] = curr.Substring(0, curr.IndexOf(":"));
					temp[1] = curr.Substring(curr.IndexOf(":")+1);
					for(int i=0; i<propertyList.GetLength(0); i++)
					{
						if(temp[0].Trim() == propertyList[i,0])
						{
							propertyList[i,2] = temp[1].Trim();
							break;
						}
					}
				}
				r.Close();
			}
			catch
			{
				loadDefaultProperty();
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}
			}

			AssignVariable();
		}

		/// <summary>
		/// The password is kept in the file encrypted for the current user, never as plain text.
		/// </summary>
		private string Protect(string pw)
		{
			// An empty password is stored as empty. Any other password is encrypted with DPAPI for
			// the current Windows user and Base64-encoded, so another account cannot read it back.
			if(pw == "")
				return "";
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(pw), null, DataProtectionScope.CurrentUser));
		}

		private string Unprotect(string value)
		{
			try
			{
				return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
			}
			catch
			{
				// Empty, or written before the password was encrypted.
				return value;
			}
		}

		private void loadDefaultProperty()
		{
			for(int i=0; i<PROPERTY_COUNT; i++)
			{
				propertyList[i,2] = propertyList[i,1];
			}
		}

		public bool SaveProperty()
		{
			AssignPropertyValue();

			StreamReader r = null;
			MemoryStream memStream = null;
			StreamWriter w = null;

			try
			{				
				string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" +propertyFile;

				// For an existing file, blank, '#' and colon-less lines are copied unchanged and
				// lines with a known name are rewritten as "name : value". Lines with an unknown
				// name are left out, and settings the file does not name are not added.
				if(File.Exists(path))
				{
					r = new StreamReader(path, System.Text.Encoding.GetEncoding(949));
					memStream = new MemoryStream();
					w = new StreamWriter(memStream, System.Text.Encoding.GetEncoding(949));

					string curr = null;
					while((curr = r.ReadLine()) != null)
					{
						if(curr.Trim().Length == 0 || curr.StartsWith("#"))
						{
							w.Write(curr);
							w.WriteLine();
							continue;
						}

						String [] temp = curr.Split(new char[] {':'}, 2);
						if(temp.Length != 2)
						{
							w.Write(curr);
							w.WriteLine();
							continue;
						}

						for(int i=0; i<propertyList.GetLength(0); i++)
						{
							if(temp[0].Trim() == propertyList[i,0])
							{
								w.Write(propertyList[i,0] + " : " + propertyList[i,2]);
								w.WriteLine();
								break;
							}
						}
					}

					r.Close();
				}
				else
				{
					memStream = new MemoryStream();
					w = new StreamWriter(memStream, System.Text.Encoding.GetEncoding(949));

					// Without a file, all ten settings are written in table order.
					for(int i=0; i<PROPERTY_COUNT; i++)
					{
						w.Write(propertyList[i,0] + " : " + propertyList[i,2]);
						w.WriteLine();
					}
				}

				w.Flush();
				w.Close();

				// The old file is deleted before the new one is written.
				File.Delete (path);

				StreamWriter sw = new StreamWriter (path, false, System.Text.Encoding.UTF8);

				// Closing the writer also closed the memory stream, but ToArray still returns its
				// contents; the code page 949 bytes are decoded back to text and written to the
				// new file as UTF-8.
				byte [] tempBytes = memStream.ToArray();
				sw.Write(System.Text.Encoding.GetEncoding(949).GetString(tempBytes, 0, tempBytes.Length));

				sw.Flush ();
				sw.Close();

				
				return true;
			}
			catch
			{
				// Any exception while reading, deleting or writing returns false.
				return false;
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}

				if (memStream != null)
				{
					memStream.Close();
				}
			}
			
		}
	}
}
