using System;
using System.Threading;
using StanPatDevices;

namespace t1
{
	public partial class Form1
	{
		/// <summary>
		/// Runs on the STA thread tsbWiFiConfig_Click starts for a device in USB mode, after the
		/// request that unlocks its SD card. It polls every 500 ms until the card is mounted, with no
		/// timeout, turns off the progress bar and the form lock the click turned on, and then
		/// shows the Wi-Fi configuration dialog on the main window's thread, waiting until it closes.
		/// </summary>
		public static void WaitSDCardMountOpenWiFiThreadProc()
		{
			try
			{
				do // Wait Till StanPat card is mounted (inserted)
				{
					Thread.Sleep(500);
				} while (StanPatDevicesClass.SelectedStanPat.Mounted == false);
				AppendText(StanPatDevicesClass.SelectedStanPat.DevicePath + " Was Mounted (WaitSDCardMountOpenWiFiThreadProc)\r\n");

				EnableProgressBar(false);
				SetLockOnForm(false);
				UpdateStatus("");

				form1.Invoke(new Action(() =>
				{
					WiFiConfigForm wifi = new WiFiConfigForm(form1);
					form1.wiFiConfigForm = wifi;
					wifi.ShowDialog();
				}));
			}
			catch (Exception e)
			{
				EnableProgressBar(false);
				SetLockOnForm(false);
				UpdateStatus(string.Format("WaitSDCardMountOpenWiFiThreadProc throws exception: {0}", e.Message));
			}
		}
	}
}
