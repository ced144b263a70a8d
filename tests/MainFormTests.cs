/*
 * Drives MainForm through its toolbar with the MediaPlayer used here, whose Text begins with the
 * file it plays. The one announcement row is the chime file itself, so Pump tells chime and
 * announcement apart by which player shows it. xUnit builds a fresh form for each test and closes
 * it in Dispose.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Time2Play;
using Xunit;

public class MainFormTests : IDisposable
{
	MainForm form = new MainForm();
	bool chimeplayed;
	int annvolume = -1;

	public MainFormTests()
	{
		form.Show();
		form.AddAnnouncements(new string[] { form.options_dingdongfile });
	}

	public void Dispose()
	{
		form.Close();
	}

	// Pumps the form's thread, noting what played and the music's volume then.
	void Pump(int milliseconds)
	{
		for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(5))
		{
			Application.DoEvents();
			chimeplayed |= form.DingDongPlayer.Text.StartsWith(form.options_dingdongfile);
			// annvolume is recorded once, when the announcement starts, and by then the chime must
			// have played exactly when options_dingdong is set.
			if (annvolume < 0 && form.AnnPlayer.Text.StartsWith(form.options_dingdongfile))
			{
				annvolume = form.GetMusicVolume();
				Assert.Equal(form.options_dingdong, chimeplayed);
			}
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void PlayFadesDownPlaysThenFadesBack(bool dingdong)
	{
		form.options_dingdong = dingdong;
		form.AnnList.Items[0].Selected = true;
		form.PlayButton.PerformClick();
		Pump(3000);
		Assert.Equal(50, annvolume);
		Assert.Equal(100, form.GetMusicVolume());
		Assert.False(form.alreadyplaying);
		Assert.Equal("", form.anntobeplayed);
	}

	[Fact]
	public void StopDuringFadePlaysNothing()
	{
		form.AnnList.Items[0].Selected = true;
		form.PlayButton.PerformClick();
		// Stop comes 120 ms after Play; the test then expects neither sound to have started and
		// the music to be back at 100.
		Pump(120);
		form.StopButton.PerformClick();
		Pump(1000);
		Assert.False(chimeplayed);
		Assert.Equal(-1, annvolume);
		Assert.Equal(100, form.GetMusicVolume());
	}

	[Fact]
	public void PlayWithNoRowSelectedDoesNothing()
	{
		form.PlayButton.PerformClick();
		Assert.False(form.alreadyplaying);
	}

	[Fact]
	public void RowsStandInNumericOrder()
	{
		form.AddAnnouncements("a b c d e f g h i".Split(' '));
		// The ten rows must read 1 to 10 in order, which a plain string sort would break by
		// putting 10 right after 1.
		for (int i = 0; i < 10; i++)
		{
			Assert.Equal((i + 1).ToString(), form.AnnList.Items[i].Text);
		}
		Assert.Throws<FormatException>(new Action(CompareWordToNumber));
	}

	void CompareWordToNumber()
	{
		form.AnnList.ListViewItemSorter.Compare(new ListViewItem("x"), form.AnnList.Items[0]);
	}

	[Fact]
	public void LivePlaysCapturedBytesInOrder()
	{
		string input = Path.GetTempFileName(), output = Path.GetTempFileName();
		byte[] bytes = new byte[64000];
		for (int i = 0; i < bytes.Length; i++)
		{
			// 251 does not divide 8000, so a byte played from the wrong lap of the buffer would
			// break the match.
			bytes[i] = (byte)(i % 251);
		}
		File.WriteAllBytes(input, bytes);
		// The DirectSound buffers used here read and write these files, and the variables stay set
		// for the rest of the process.
		Environment.SetEnvironmentVariable("CAPTURE_FILE", input);
		Environment.SetEnvironmentVariable("PLAYBACK_FILE", output);
		form.LiveButton.PerformClick();
		Thread.Sleep(2000);
		form.LiveButton.PerformClick();
		MainForm.playfeedthread.Join();
		byte[] played = File.ReadAllBytes(output);
		Assert.True(played.Length >= MainForm.buffersize);
		Array.Resize(ref bytes, played.Length);
		Assert.Equal(bytes, played);
	}
}
