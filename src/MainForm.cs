/*
 * Plays background music and a numbered list of announcement files, and can pass live captured
 * sound to playback. Play keeps the chosen file in anntobeplayed and starts
 * FadeThread.FadeAndPlayAnn on a new thread. The chime's end then plays that file, and the
 * announcement's end, or Stop, starts FadeBackIn. Live builds one-second capture and playback
 * buffers with notification events in static fields and starts a Streamer.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;

namespace Time2Play
{
	public class MainForm : Form
	{
		public MediaPlayer MusicPlayer = new MediaPlayer(), DingDongPlayer = new MediaPlayer(), AnnPlayer = new MediaPlayer();
		public ListView AnnList = new ListView();
		public ToolStripItem PlayButton, StopButton, LiveButton;
		/// <summary>
		/// Settings are read from appSettings while the form's fields initialize, so a value that
		/// int.Parse or bool.Parse cannot read makes the constructor throw.
		/// </summary>
		public int options_musicvol = int.Parse(Setting("musicvol", "100"));
		public int options_fadevol = int.Parse(Setting("fadevol", "60"));
		public int options_fadespeed = int.Parse(Setting("fadespeed", "10"));
		public bool options_dingdong = bool.Parse(Setting("dingdong", "true"));
		public string options_dingdongfile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Setting("dingdongfile", "chime.wav"));
		/// <summary>
		/// alreadyplaying blocks a second Play until Stop clears it, and DingDongEnded plays
		/// anntobeplayed only while it is set.
		/// </summary>
		public bool alreadyplaying;
		public string anntobeplayed = "";

		public static CaptureBuffer cap_buf;
		public static SecondaryBuffer play_buf;
		// A second of 8-bit mono at 8000 bytes a second.
		public static int buffersize = 8000;
		public static bool buffer_ready, started;
		public static AutoResetEvent buffer_ready_event = new AutoResetEvent(false), play1 = new AutoResetEvent(false), play2 = new AutoResetEvent(false), play3 = new AutoResetEvent(false), play4 = new AutoResetEvent(false);
		public static Thread playfeedthread;

		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}

		static string Setting(string name, string defaultvalue)
		{
			return ConfigurationManager.AppSettings[name] ?? defaultvalue;
		}

		public MainForm()
		{
			Text = "Announcements";
			AnnList.View = View.Details;
			AnnList.FullRowSelect = true;
			AnnList.Dock = DockStyle.Fill;
			AnnList.Columns.Add("No.", 50);
			AnnList.Columns.Add("File", 400);
			// With a sorter set, the ListView re-sorts as rows are added, so row order follows
			// AnnComparer rather than insertion order.
			AnnList.ListViewItemSorter = new AnnComparer();
			Controls.Add(AnnList);
			ToolStrip buttons = new ToolStrip();
			Controls.Add(buttons);
			buttons.Items.Add("Music…", null, new EventHandler(MusicClick));
			buttons.Items.Add("Add…", null, new EventHandler(AddClick));
			PlayButton = buttons.Items.Add("Play", null, new EventHandler(PlayClick));
			StopButton = buttons.Items.Add("Stop", null, new EventHandler(StopClick));
			LiveButton = buttons.Items.Add("Live", null, new EventHandler(LiveClick));
			foreach (MediaPlayer player in new MediaPlayer[] { AnnPlayer, DingDongPlayer, MusicPlayer })
			{
				player.Dock = DockStyle.Bottom;
				Controls.Add(player);
			}
			MusicPlayer.Volume = options_musicvol;
			DingDongPlayer.Ended += new EventHandler(DingDongEnded);
			AnnPlayer.Ended += new EventHandler(AnnEnded);
			FormClosed += new FormClosedEventHandler(WindowClosed);
		}

		void MusicClick(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				// The volume is reset first, so a new track starts at the configured level even
				// after a fade has left it lower.
				MusicPlayer.Volume = options_musicvol;
				MusicPlayer.Play(dialog.FileName);
			}
		}

		void AddClick(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Multiselect = true;
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				AddAnnouncements(dialog.FileNames);
			}
		}

		public void AddAnnouncements(string[] files)
		{
			foreach (string file in files)
			{
				// Numbers continue from the current row count: with one row, adding three files
				// gives 2, 3 and 4. The same file added twice gets two rows.
				AnnList.Items.Add(new ListViewItem(new string[] { (AnnList.Items.Count + 1).ToString(), file }));
			}
		}

		void PlayClick(object sender, EventArgs e)
		{
			if (AnnList.SelectedItems.Count == 0 || alreadyplaying)
			{
				return;
			}
			alreadyplaying = true;
			anntobeplayed = AnnList.SelectedItems[0].SubItems[1].Text;
			new Thread(new ThreadStart(new FadeThread(this).FadeAndPlayAnn)).Start();
		}

		void StopClick(object sender, EventArgs e)
		{
			// The flag is cleared first, so a chime that ends after this no longer starts the
			// announcement. AnnEnded is then called directly, so every Stop starts a fade back,
			// even when nothing was playing.
			alreadyplaying = false;
			DingDongPlayer.Stop();
			AnnPlayer.Stop();
			AnnEnded(sender, e);
		}

		void DingDongEnded(object sender, EventArgs e)
		{
			if (alreadyplaying)
			{
				PlayAnnouncement(anntobeplayed);
			}
		}

		void AnnEnded(object sender, EventArgs e)
		{
			new Thread(new ThreadStart(new FadeThread(this).FadeBackIn)).Start();
		}

		public void PlayDingDong(string file)
		{
			DingDongPlayer.Play(file);
		}

		public void PlayAnnouncement(string file)
		{
			AnnPlayer.Play(file);
		}

		public void SetMusicVolume(int volume)
		{
			MusicPlayer.Volume = volume;
		}

		public int GetMusicVolume()
		{
			return MusicPlayer.Volume;
		}

		void LiveClick(object sender, EventArgs e)
		{
			// A second click only clears started; the buffers and threads from the first click are
			// not touched here.
			if (started)
			{
				started = false;
				return;
			}
			cap_buf = new CaptureBuffer(buffersize, 8000);
			play_buf = new SecondaryBuffer(buffersize, 8000);
			// With one event and a step of 4000, the capture buffer signals only at offset 3999,
			// once a lap; the playback buffer gets 1999, 3999, 5999 and 7999.
			new Notify(cap_buf).SetNotificationPositions(Positions(buffersize / 2, buffer_ready_event));
			new Notify(play_buf).SetNotificationPositions(Positions(buffersize / 4, play1, play2, play3, play4));
			buffer_ready = false;
			started = true;
			// Only the capture thread starts here; the feed thread is stored unstarted in
			// playfeedthread.
			Streamer streamer = new Streamer();
			playfeedthread = new Thread(new ThreadStart(streamer.PlayBufferFeed));
			new Thread(new ThreadStart(streamer.CaptureBufferControl)).Start();
		}

		// One notification at the last byte of each step of the buffer.
		static BufferPositionNotify[] Positions(int step, params AutoResetEvent[] events)
		{
			BufferPositionNotify[] positions = new BufferPositionNotify[events.Length];
			for (int i = 0; i < events.Length; i++)
			{
				positions[i].Offset = step * (i + 1) - 1;
				positions[i].Event = events[i];
			}
			return positions;
		}

		void WindowClosed(object sender, FormClosedEventArgs e)
		{
			started = false;
		}
	}
}
