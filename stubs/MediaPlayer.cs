// Stand-in for the media player control, a sound renderer this machine lacks. It makes no sound:
// its text shows its file and volume, and Ended comes after a WAV file's play time.
using System;
using System.IO;
using System.Windows.Forms;

namespace Time2Play
{
	public class MediaPlayer : Label
	{
		public event EventHandler Ended;
		string file = "";
		int volume = 100;
		Timer timer = new Timer();

		public MediaPlayer()
		{
			timer.Tick += new EventHandler(Tick);
		}

		public int Volume
		{
			get
			{
				return volume;
			}
			set
			{
				volume = value;
				Text = file + " volume " + value;
			}
		}

		public void Play(string file)
		{
			byte[] wav = File.ReadAllBytes(file);
			this.file = file;
			Volume = volume;
			timer.Interval = Math.Max(1, (int)((wav.Length - 44) * 1000L / BitConverter.ToInt32(wav, 28)));
			timer.Start();
		}

		public void Stop()
		{
			timer.Stop();
			file = "";
			Volume = volume;
		}

		void Tick(object sender, EventArgs e)
		{
			Stop();
			Ended?.Invoke(this, e);
		}
	}
}
