/*
 * Fades the music volume down and back up in 50 ms steps from a non-UI thread. Each volume read or
 * write goes through Control.Invoke on MusicPlayer, so it runs on that control's thread.
 * FadeAndPlayAnn lowers the volume and then starts either the ding-dong or the announcement.
 * FadeBackIn raises the volume to the configured level and then clears the form's alreadyplaying
 * flag and pending announcement. Clearing alreadyplaying elsewhere ends either fade loop early.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Time2Play
{
    public class FadeThread
    {
        delegate void set_delegate(int s);
        delegate int get_delegate();
        delegate void open_delegate(string file);
        delegate void stop_delegate();

        public MainForm mainform;

        public FadeThread(MainForm m_mainform)
        {
            mainform = m_mainform;
        }

        public void FadeAndPlayAnn()
        {
            set_delegate asyncset = new set_delegate(set_volume);
            get_delegate asyncget = new get_delegate(get_volume);
            open_delegate asyncdingdong = new open_delegate(mainform.PlayDingDong);
            open_delegate asyncplayann = new open_delegate(mainform.PlayAnnouncement);
            object[] argsarray = new object[1];

            // The fade stops once the volume reaches musicvol minus fadevol. For example, with
            // musicvol 80, fadevol 50 and speed 10 starting from 80, it sets 80, 70, 60, 50 and
            // 40, and the loop ends at 30.
            for (int x = (int)mainform.MusicPlayer.Invoke(asyncget); (x > (mainform.options_musicvol - mainform.options_fadevol)) && (((x - mainform.options_fadespeed) > -9999) && (mainform.alreadyplaying)) ; x -= mainform.options_fadespeed)
            {
                argsarray[0] = x;
                mainform.MusicPlayer.Invoke(asyncset, argsarray);
                Thread.Sleep(TimeSpan.FromMilliseconds(50));
            }
            // If the fade was cancelled partway, nothing is played.
            if (!mainform.alreadyplaying)
            {
                return;
            }
            if (mainform.options_dingdong)
            {
                argsarray[0] = mainform.options_dingdongfile;
                mainform.DingDongPlayer.Invoke(asyncdingdong, argsarray);
                // When the ding-dong is enabled, this method does not start the announcement
                // itself.
                return;
            }
            else
            {
                argsarray[0] = mainform.anntobeplayed;
                mainform.AnnPlayer.Invoke(asyncplayann, argsarray);
            }
        }

        public void FadeBackIn()
        {
            set_delegate asyncset = new set_delegate(set_volume);
            get_delegate asyncget = new get_delegate(get_volume);
            object[] argsarray = new object[1];
            int x = (int)mainform.MusicPlayer.Invoke(asyncget);
            while (x < mainform.options_musicvol && mainform.alreadyplaying)
            {
                argsarray[0] = x;
                mainform.MusicPlayer.Invoke(asyncset, argsarray);
                Thread.Sleep(TimeSpan.FromMilliseconds(50));
                // The last step can overshoot musicvol, so the call after the loop sets the exact
                // level.
                x += mainform.options_fadespeed;
            }
            argsarray[0] = mainform.options_musicvol;
            mainform.MusicPlayer.Invoke(asyncset, argsarray);
            mainform.alreadyplaying = false;
            mainform.anntobeplayed = "";
        }

        public void set_volume(int volume)
        {
            mainform.SetMusicVolume(volume);
        }

        public int get_volume()
        {
            return mainform.GetMusicVolume();
        }
    }
}
