using System;
using System.IO;
using System.Reflection;

namespace CameraMouse
{
	/// <summary>
	/// Plays Camera Mouse's click and control sounds (embedded WAV resources).
	/// </summary>
	public class SoundPlayer
	{
		private bool m_singleClick = true;

		/// <summary>
		/// The next Play plays a single click when true, a double click when false (then back to single).
		/// </summary>
		public bool SingleClick
		{
			get
			{
				bool retval = true;
				lock (this)
				{
					retval = m_singleClick;
				}
				return retval;
			}
			set
			{
				lock (this)
				{
					m_singleClick = value;
				}
			}
		}

		public void Play()
		{
			// A single click leaves the flag as it is; only the double-click sound resets it to
			// single.
			if (SingleClick)
			{
				PlayResource("CameraMouse.click.wav");
				return;
			}
			PlayResource("CameraMouse.double_click.wav");
			SingleClick = true;
		}

		public void PlayControlChange()
		{
			PlayResource("CameraMouse.control_change.wav");
		}

		private static void PlayResource(string name)
		{
			try
			{
				// A missing resource gives a null stream and no sound, and playback errors are
				// swallowed. Play returns without waiting for the sound to finish.
				Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
				if (stream != null)
				{
					new System.Media.SoundPlayer(stream).Play();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
