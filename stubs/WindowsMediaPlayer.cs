// Stand-in for the media player COM object (WMPLib) that SoundHandle plays its sounds with.
// There is no sound device here: play() writes "play <URL> volume <n>" to standard error, so a
// run shows which sound each event played.
using System;

namespace WMPLib
{
	public interface WindowsMediaPlayer
	{
		string URL { get; set; }
		Settings settings { get; }
		Controls controls { get; }
	}

	public class Settings
	{
		public int volume;
	}

	public class Controls
	{
		private readonly WindowsMediaPlayerClass player;

		public Controls(WindowsMediaPlayerClass player)
		{
			this.player = player;
		}

		public void play()
		{
			Console.Error.WriteLine("play " + player.URL + " volume " + player.settings.volume);
		}
	}

	public class WindowsMediaPlayerClass : WindowsMediaPlayer
	{
		private readonly Settings playerSettings = new Settings();
		private readonly Controls playerControls;

		public WindowsMediaPlayerClass()
		{
			playerControls = new Controls(this);
		}

		public string URL { get; set; }
		public Settings settings { get { return playerSettings; } }
		public Controls controls { get { return playerControls; } }
	}
}
