using System;
using System.IO;
using System.Threading;
using Microsoft.DirectX.DirectSound;

namespace Time2Play
{
	// Handle input and output from and to sound drivers
	public class Streamer
	{
		private int cap_position;
		private int play_position;

		public Streamer()
		{
		}
 
		// thread method, sets up stream of audio to start channel
		public void CaptureBufferControl()
		{
			// get audio input into capture buffer
			MainForm.cap_buf.Start(true);

			// wait until capture buffer has filled once
			if (!MainForm.buffer_ready)
			{
				// turn play on, send stream to channel
				MemoryStream temp_buf = new MemoryStream(MainForm.buffersize);
				
				// Blocks until capture reports the buffer half filled.
				MainForm.buffer_ready_event.WaitOne();

				// Copy the filled first half of the capture buffer to the play buffer.
				MainForm.cap_buf.Read(0, temp_buf, MainForm.buffersize / 2, LockFlag.None);
				// Rewind so Write reads the copied bytes from the start.
				temp_buf.Position = 0;
				MainForm.play_buf.Write(0, temp_buf, MainForm.buffersize / 2, LockFlag.None);

				// The feeder picks up at the second half, because the first half has already been
				// copied. With a buffersize of 1000, both positions start at 500.
				cap_position = MainForm.buffersize / 2;
				play_position = MainForm.buffersize / 2;

				MainForm.buffer_ready = true;
				MainForm.playfeedthread.Start();
			}
		}

		public void PlayBufferFeed()
		{
			WaitHandle[] handles = new WaitHandle[4] {MainForm.play1, MainForm.play2, MainForm.play3, MainForm.play4};

			MainForm.play_buf.Play(0, BufferPlayFlags.Looping);
			while (MainForm.started)
			{
				// Copies one quarter after any notification fires, or after 3 seconds even if none
				// fires.
				WaitHandle.WaitAny(handles, 3000, true);

				// If the play buffer is gone, return without stopping either buffer.
				if (MainForm.play_buf == null)
					return;
				MemoryStream temp_buf = new MemoryStream();
				
				MainForm.cap_buf.Read(cap_position, temp_buf, MainForm.buffersize / 4, LockFlag.None);
				temp_buf.Position = 0;
				MainForm.play_buf.Write(play_position, temp_buf, MainForm.buffersize / 4, LockFlag.None);

				// Both positions step by a quarter and wrap, so they stay on quarter boundaries.
				// With 1000, they go 500, 750, 0, 250.
				cap_position += (MainForm.buffersize / 4);
				cap_position %= MainForm.buffersize;
				play_position += (MainForm.buffersize / 4);
				play_position %= MainForm.buffersize;
			}
			MainForm.play_buf.Stop();
			MainForm.cap_buf.Stop();
		}
	}

	public class AnnComparer : System.Collections.IComparer
	{
		public AnnComparer(){}

		public int Compare(object x, object y)
		{
			int i_x, i_y;

			System.Windows.Forms.ListViewItem op_x = (System.Windows.Forms.ListViewItem) x;
			// Row text must parse as a base-10 integer, or FormatException is thrown. A null text
			// counts as 0.
			i_x = System.Convert.ToInt32(op_x.Text, 10);

			System.Windows.Forms.ListViewItem op_y = (System.Windows.Forms.ListViewItem) y;
			i_y = System.Convert.ToInt32(op_y.Text, 10);

			if (i_x == i_y) 
				return 0;
			else if (i_x < i_y) 
				return -1;
			else if (i_x > i_y) 
				return 1;
			else 
				return 0;
		}
	}
}
