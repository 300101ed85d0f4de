using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using StanPatDevice;

namespace SiteUI
{
    /// <summary>
    /// One site of a selected group set: its name, a volume track bar and a mute box that change
    /// the SiteSound, and a button that plays the site's sound on the device.
    /// </summary>
    public class SiteUIControl : UserControl
    {
        private readonly StanPatDeviceClass stanPat;
        private readonly SiteSound siteSound;
        private readonly Label lblSite = new Label();
        private readonly TrackBar tbVolume = new TrackBar();
        private readonly Label lblVolume = new Label();
        private readonly CheckBox cbMute = new CheckBox();
        private readonly Button btnPlay = new Button();

        public bool IsPlaying;

        public SiteUIControl(StanPatDeviceClass stanPat, SiteSound siteSound)
        {
            this.stanPat = stanPat;
            this.siteSound = siteSound;

            lblSite.Text = siteSound.Site.Name;
            lblSite.AutoEllipsis = true;
            lblSite.SetBounds(3, 8, 120, 20);
            tbVolume.Minimum = 0;
            tbVolume.Maximum = 100;
            tbVolume.TickFrequency = 10;
            tbVolume.Value = Math.Max(0, Math.Min(100, siteSound.Volume));
            tbVolume.SetBounds(125, 3, 150, 30);
            tbVolume.ValueChanged += tbVolume_ValueChanged;
            lblVolume.Text = tbVolume.Value.ToString();
            lblVolume.SetBounds(278, 8, 30, 20);
            cbMute.Text = "Mute";
            cbMute.Checked = siteSound.Mute;
            cbMute.SetBounds(310, 6, 60, 22);
            cbMute.CheckedChanged += cbMute_CheckedChanged;
            btnPlay.Text = "Play";
            btnPlay.SetBounds(372, 4, 60, 26);
            btnPlay.Click += btnPlay_Click;
            Controls.AddRange(new Control[] { lblSite, tbVolume, lblVolume, cbMute, btnPlay });
            Size = new Size(440, 36);
        }

        private void tbVolume_ValueChanged(object sender, EventArgs e)
        {
            lblVolume.Text = tbVolume.Value.ToString();
            siteSound.Volume = tbVolume.Value;
            stanPat.CustomVolumeAvailable = true;
        }

        private void cbMute_CheckedChanged(object sender, EventArgs e)
        {
            siteSound.Mute = cbMute.Checked;
            stanPat.CustomVolumeAvailable = true;
        }

        private void btnPlay_Click(object sender, EventArgs e)
        {
            if (IsPlaying)
            {
                StopPlaying();
            }
            else
            {
                SendPlay(siteSound.Mute ? 63 : (siteSound.Volume * 62 + 50) / 100);
                IsPlaying = true;
                btnPlay.Text = "Stop";
            }
        }

        /// <summary>
        /// Plays the site's sound again at volume 63, which the device takes as mute.
        /// </summary>
        public void StopPlaying()
        {
            SendPlay(63);
            IsPlaying = false;
            btnPlay.Text = "Play";
        }

        // Same command as a voice prompt (Form1 btnPlay_Click): the file name padded to 12
        // characters, then a two-digit volume; queued as a load-prompt request (type 3).
        private void SendPlay(int volume)
        {
            StringBuilder soundParam = new StringBuilder();
            soundParam.AppendFormat(">001,{0}", siteSound.FileName);
            for (int J = 0; J < (12 - siteSound.FileName.Length); J++)
            {
                soundParam.Append(" ");
            }
            soundParam.AppendFormat(",{0:00},0", volume);
            stanPat.RequestQueue.Enqueue(new SimScopeRequest(
                new StanPatDeviceClass.SendCommandDelegate(stanPat.SendCommand), soundParam.ToString(), 3));
        }
    }
}
