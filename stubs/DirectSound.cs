// Stand-in for Managed DirectX's DirectSound (Windows-only, and a sound device). A buffer's cursor
// moves at its byte rate; capture takes in the raw file named by CAPTURE_FILE (else silence), and
// playing appends each byte it passes to PLAYBACK_FILE.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Microsoft.DirectX.DirectSound
{
	public enum LockFlag
	{
		None
	}

	public enum BufferPlayFlags
	{
		Looping
	}

	public struct BufferPositionNotify
	{
		public int Offset;
		public EventWaitHandle Event;
	}

	public class Notify
	{
		SoundBuffer buffer;

		public Notify(SoundBuffer buffer)
		{
			this.buffer = buffer;
		}

		public void SetNotificationPositions(BufferPositionNotify[] positions)
		{
			buffer.positions = positions;
		}
	}

	public class SoundBuffer
	{
		protected byte[] data;
		internal BufferPositionNotify[] positions = new BufferPositionNotify[0];
		int byterate;
		long passed;
		bool running;
		Thread ticker;
		Stream file;
		Stopwatch clock;

		public SoundBuffer(int size, int byterate)
		{
			data = new byte[size];
			this.byterate = byterate;
		}

		protected void Run(string variable, FileMode mode)
		{
			string name = Environment.GetEnvironmentVariable(variable);
			file = name == null ? Stream.Null : new FileStream(name, mode);
			running = true;
			clock = Stopwatch.StartNew();
			ticker = new Thread(new ThreadStart(Tick));
			ticker.IsBackground = true;
			ticker.Start();
		}

		void Tick()
		{
			while (running)
			{
				Advance();
				Thread.Sleep(10);
			}
		}

		// Moves the cursor up to the clock.
		protected void Advance()
		{
			lock (data)
			{
				for (; passed < clock.ElapsedMilliseconds * byterate / 1000; passed++)
				{
					int i = (int)(passed % data.Length);
					if (this is CaptureBuffer)
					{
						data[i] = (byte)Math.Max(file.ReadByte(), 0);
					}
					else
					{
						file.WriteByte(data[i]);
					}
					foreach (BufferPositionNotify position in positions)
					{
						if (position.Offset == i)
						{
							position.Event.Set();
						}
					}
				}
			}
		}

		public void Stop()
		{
			running = false;
			ticker.Join();
			file.Dispose();
		}
	}

	public class CaptureBuffer : SoundBuffer
	{
		public CaptureBuffer(int size, int byterate) : base(size, byterate)
		{
		}

		/// <summary>
		/// looping is ignored: this stub always wraps round the buffer, whereas DirectSound stops
		/// capturing at the buffer's end when looping is false.
		/// </summary>
		public void Start(bool looping)
		{
			Run("CAPTURE_FILE", FileMode.Open);
		}

		public void Read(int offset, Stream stream, int count, LockFlag flags)
		{
			Advance();
			lock (data)
			{
				for (int i = 0; i < count; i++)
				{
					stream.WriteByte(data[(offset + i) % data.Length]);
				}
			}
		}
	}

	public class SecondaryBuffer : SoundBuffer
	{
		public SecondaryBuffer(int size, int byterate) : base(size, byterate)
		{
		}

		/// <summary>
		/// priority and flags are ignored: playback always wraps round here, whereas DirectSound
		/// plays the buffer once unless Looping is given.
		/// </summary>
		public void Play(int priority, BufferPlayFlags flags)
		{
			Run("PLAYBACK_FILE", FileMode.Append);
		}

		public void Write(int offset, Stream stream, int count, LockFlag flags)
		{
			lock (data)
			{
				for (int i = 0; i < count; i++)
				{
					data[(offset + i) % data.Length] = (byte)stream.ReadByte();
				}
			}
		}
	}
}
