/*
 * Plays named wave files from a sound folder beside the executable through one media player COM
 * object created on first use. Nothing plays when the main form's sound option is off or the file
 * is missing. Dispose releases the player.
 */
using System;
using System.IO;
using System.Reflection;

namespace ZaldeNex.Util
{
	public class SoundHandle
	{
		private const string SOUND_PATH = "sound";

		private MainForm main;
		private WMPLib.WindowsMediaPlayer player;
				
		public SoundHandle(MainForm main)
		{
			this.main = main;
		}

		public void SoundPlayLogin()
		{
			SoundPlay("login.wav");
		}

		public void SoundPlayBuddyLogin()
		{
			SoundPlay("buddy_login.wav");
		}

		public void SoundPlayMiniHompy()
		{
			SoundPlay("minihompy.wav");
		}

		public void SoundPlayRecvChat()
		{
			SoundPlay("recv_chat.wav");
		}

		public void SoundPlayRecvMail()
		{
			SoundPlay("recv_mail.wav");
		}

		public void SoundPlayRecvMemo()
		{
			SoundPlay("recv_memo.wav");
		}

		public void SoundPlayTransComp()
		{
			SoundPlay("trans_comp.wav");
		}

		private void SoundPlay(string str)
		{
			if(main.soundPlay == false)
			{
				return;
			}
			// The path starts from the directory of the running assembly's first module, e.g. a
			// module in C:\App gives C:\App\sound\login.wav.
			str = Path.GetDirectoryName(
				Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + 
				@"\" + 
				SOUND_PATH + 
				@"\" + 
				str;
			if(File.Exists(str) == false)
			{
				return;
			}

			// The player is created once and reused for every sound.
			if(player == null)
			{
				player = new WMPLib.WindowsMediaPlayerClass();
			}
			player.URL = str;
			player.settings.volume = 100;
			player.controls.play();
		}

		public void Dispose()
		{
			releaseCOMObjects();
		}

		private void releaseCOMObjects()
		{
			if(player != null)
			{
				if(System.Runtime.InteropServices.Marshal.IsComObject(player))
					System.Runtime.InteropServices.Marshal.FinalReleaseComObject(player);
				player = null;
				System.GC.Collect();
			}
		}
	}
}
