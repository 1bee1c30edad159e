using System;
using System.Threading;

namespace EvveRix.Sound
{
	/// <summary>
	/// Plays a WAV file on a background thread. A missing file or a failed playback is ignored.
	/// </summary>
	public class Sound
	{
		private string stPath;

		public Sound(string stFile)
		{
			stPath = stFile;
		}

		public void Play()
		{
			Thread myThread = new Thread(new ThreadStart(PlaySync));
			myThread.IsBackground = true;
			myThread.Start();
		}

		private void PlaySync()
		{
			try
			{
				using (System.Media.SoundPlayer myPlayer = new System.Media.SoundPlayer(stPath))
				{
					myPlayer.PlaySync();
				}
			}
			catch
			{
			}
		}
	}
}
