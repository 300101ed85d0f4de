using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GroupSetUI;
using SimpleWifi;
using SimSuitUIControl;
using StanPatDevice;
using StanPatDevices;

namespace t1
{
	/// <summary>
	/// Devices: the Wi-Fi access point box, the multicast loop that finds devices by their status
	/// lines, the device panels kept current by the battery timer, and the selected device's
	/// library tree, scenario panels, voice prompts and custom scenarios.
	/// </summary>
	public partial class Form1
	{
		private System.Timers.Timer tmrMulticastTimeOut;

		/// <summary>
		/// Fills the access point box; with select, the one access point left is chosen, which
		/// starts multicast on it.
		/// </summary>
		public static void AddTocbSimSuit(List<AccessPoint> accessPoints, bool select)
		{
			OnForm(f =>
			{
				f.cbSimSuit.Items.Clear();
				foreach (AccessPoint accessPoint in accessPoints)
				{
					f.cbSimSuit.Items.Add(accessPoint);
				}
				AppendText(string.Format("{0} : Found {1} Wi-Fi access point(s)\r\n", DateTime.Now.TimeOfDay, accessPoints.Count));
				if (select && f.cbSimSuit.Items.Count == 1)
				{
					f.cbSimSuit.SelectedIndex = 0;
				}
			});
		}

		/// <summary>
		/// Runs for the life of the program: when an access point is chosen (restartMulticast), it
		/// waits delayStartMulticast seconds, joins the devices' multicast group on that adapter and
		/// hands each status line received to MulticastStatusLine.
		/// </summary>
		public static void MulticastThreadProc()
		{
			while (!ApplicationIsClosing)
			{
				Thread.Sleep(200);
				Form1 f = form1;
				if (f == null || !f.restartMulticast)
				{
					continue;
				}
				f.restartMulticast = false;
				f.multicast.End();
				AccessPoint accessPoint = f.selectedAccessPoint;
				StanPatAppUserConfigSection settings = StanPatUserConfigSection.AppUserConfigSection;
				AppendText(string.Format("{0} : Start multicast on {1} in {2} s\r\n", DateTime.Now.TimeOfDay, accessPoint, settings.delayStartMulticast));
				Thread.Sleep(settings.delayStartMulticast * 1000);
				f.currentAccessPoint = accessPoint;
				SaveAP(accessPoint.Name, accessPoint.InterfaceGuid);

				string exception = null;
				if (!f.multicast.Init(settings.multicastIP, settings.udpPort, 1, ref exception, LocalAddress(accessPoint)))
				{
					AppendText(string.Format("{0} : Multicast could not start: {1}\r\n", DateTime.Now.TimeOfDay, exception));
					continue;
				}
				f.tmrMulticastTimeOut.Start();
				string data = null;
				string ip = null;
				while (!f.restartMulticast && !ApplicationIsClosing)
				{
					if (!f.multicast.Receive(ref data, ref ip))
					{
						AppendText(string.Format("{0} : Multicast receive failed: {1}\r\n", DateTime.Now.TimeOfDay, data));
						break;
					}
					f.tmrMulticastTimeOut.Stop();
					f.tmrMulticastTimeOut.Start();
					MulticastStatusLine(data.TrimEnd('\0'), ip);
				}
				f.tmrMulticastTimeOut.Stop();
			}
		}

		/// <summary>
		/// The IPv4 address of the access point's adapter.
		/// </summary>
		private static IPAddress LocalAddress(AccessPoint accessPoint)
		{
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (adapter.Name == accessPoint.InterfaceName)
				{
					foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
					{
						if (address.Address.AddressFamily == AddressFamily.InterNetwork)
						{
							return address.Address;
						}
					}
				}
			}
			return IPAddress.Any;
		}

		/// <summary>
		/// One status line from a device at ip: kept as its last status; a device already known
		/// is kept alive, a new address gets a device in Wi-Fi mode that is connected and, once
		/// it is ready, named and listed.
		/// </summary>
		public static void MulticastStatusLine(string data, string ip)
		{
			LastStatusClass status = new LastStatusClass();
			status.data = data;
			StanPatDeviceClass.LastStatus[ip] = status;

			foreach (StanPatDeviceClass known in StanPatDevicesClass.WiFiDevices)
			{
				if (known.IPAddress == ip && !known.WiFiDeleted)
				{
					known.RemoveWiFiSimScopeCounter = 3;
					return;
				}
			}

			StanPatDeviceClass spd = new StanPatDeviceClass();
			spd.ControlMode = 0;
			spd.IPAddress = ip;
			spd.IPPortNumber = StanPatUserConfigSection.AppUserConfigSection.simScopePort;
			spd.UserAppDataPath = Application.UserAppDataPath + "\\";
			spd.CacheFiles = StanPatUserConfigSection.AppUserConfigSection.cacheFiles;
			StanPatDevicesClass.WiFiDevices.Add(spd);
			if (!spd.OpenWiFiConnection())
			{
				StanPatDevicesClass.WiFiDevices.Remove(spd);
				return;
			}
			Thread thd = new Thread(WaitWiFiReadyThreadProc);
			thd.IsBackground = true;
			thd.Start(spd);
		}

		/// <summary>
		/// Waits until the connection of a new Wi-Fi device has read its information, then names
		/// it, loads its files and lists it; a device that could not be read is dropped.
		/// </summary>
		public static void WaitWiFiReadyThreadProc(object obj)
		{
			StanPatDeviceClass spd = (StanPatDeviceClass)obj;
			while (!spd.connectCallbackExecuted && !ApplicationIsClosing)
			{
				Thread.Sleep(100);
			}
			if (!spd.WiFiReady)
			{
				AppendText(string.Format("{0} : {1} could not be read\r\n", DateTime.Now.TimeOfDay, spd.IPAddress));
				DropWiFiDevice(spd);
				return;
			}
			form1.Invoke(new Func<StanPatDeviceClass, string>(MulticastRegisterSimScope), spd);
			StanPatDevicesClass.LoadStanPatConfiguration(spd);
			AddTocbxSelectedStanPat(spd);
		}

		private static void DropWiFiDevice(StanPatDeviceClass spd)
		{
			spd.WiFiDeleted = true;
			spd.CloseWiFiConnection();
			StanPatDevicesClass.WiFiDevices.Remove(spd);
			RemoveFromcbxSelectedStanPat(spd);
			StanPatDeviceClass.LastStatus.TryRemove(spd.IPAddress, out _);
		}

		/// <summary>
		/// Keeps the panels of the devices on line current: asks each for its status and shows it,
		/// and drops a Wi-Fi device that no longer answers.
		/// </summary>
		private void tmrVBat_Tick(object sender, EventArgs e)
		{
			if (tmrVBatEnabled != 1)
			{
				return;
			}
			foreach (StanPatDeviceClass spd in StanPatDevicesClass.WiFiDevices.ToList())
			{
				if (spd.Listed && spd.RemoveWiFiSimScopeCounter == 0)
				{
					AppendText(string.Format("{0} : {1} at {2} is no longer on line\r\n", DateTime.Now.TimeOfDay, spd.Name, spd.IPAddress));
					DropWiFiDevice(spd);
				}
			}
			foreach (StanPatDeviceClass spd in StanPatDevicesClass.Device.Concat(StanPatDevicesClass.WiFiDevices).ToList())
			{
				if (spd.Listed)
				{
					spd.RequestQueue.Enqueue(new SimScopeRequest(
						new StanPatDeviceClass.SendFirstCommandDelegate(spd.ReadBatteryVoltage),
						null,
						new StanPatDeviceClass.FinalizeJobDelegate(FinishReadBatteryVoltage),
						4));
				}
			}
		}

		public static void FinishReadBatteryVoltage(StanPatDeviceClass spd)
		{
			if (spd.ProcedureStatus != -2 && spd.ParseStatus(true))
			{
				spd.ParseAndUpdateStatus();
				OnForm(f =>
				{
					SimDeviceUI panel = spd.simDeviceUI as SimDeviceUI;
					if (panel != null)
					{
						panel.DisplayCurrentStatus();
					}
				});
			}
		}

		/// <summary>
		/// The panel of a device on line, by its hardware: SimScope, Bionic Hybrid Simulator or
		/// Blood Pressure Simulator.
		/// </summary>
		private static void AddDevicePanel(Form1 f, StanPatDeviceClass spd)
		{
			if (spd.simDeviceUI != null)
			{
				return;
			}
			SimDeviceUI panel;
			if (spd.GetHardwareID() == "EEEEEE")
			{
				panel = new SimSuitUI(spd);
			}
			else if (spd.GetHardwareID() == "FFFFFF")
			{
				panel = new SimBloodPressureUI(spd);
			}
			else
			{
				panel = new SimScopeUI(spd);
			}
			panel.Name = "SimDeviceUI";
			panel.Dock = DockStyle.Top;
			panel.UpdateDeviceType(spd.Name ?? spd.FWConfig.SerialNumber);
			spd.simDeviceUI = panel;
			f.pnlDeviceOnLine.Controls.Add(panel);
		}

		private static void RemoveDevicePanel(Form1 f, StanPatDeviceClass spd)
		{
			Control panel = spd.simDeviceUI as Control;
			if (panel != null)
			{
				f.pnlDeviceOnLine.Controls.Remove(panel);
				panel.Dispose();
				spd.simDeviceUI = null;
			}
		}

		private void cbxSelectedStanPat_SelectedIndexChanged(object sender, EventArgs e)
		{
			StanPatDevicesClass.SelectedStanPat = cbxSelectedStanPat.SelectedItem as StanPatDeviceClass;
			if (StanPatDevicesClass.SelectedStanPat != null)
			{
				cbxSelectedStanPat.ToolTipText = StanPatDevicesClass.SelectedStanPat.BuildToolTip();
				PopulateTreeView(StanPatDevicesClass.SelectedStanPat, true);
			}
		}

		/// <summary>
		/// Shows a device's library (stethoscopes, their groups and sets) in the tree, its voice
		/// prompts and custom scenarios, and with showSelection a scenario panel for each group set
		/// of each stethoscope's selection, in a box named after the stethoscope.
		/// </summary>
		public static void PopulateTreeView(StanPatDeviceClass spd, bool showSelection)
		{
			OnForm(f =>
			{
				f.treeView1.BeginUpdate();
				f.treeView1.Nodes.Clear();
				foreach (Stethoscope stethoscope in spd.Stethoscopes)
				{
					TreeNode stethoscopeNode = f.treeView1.Nodes.Add(stethoscope.Name);
					foreach (Group group in stethoscope.Groups)
					{
						TreeNode groupNode = stethoscopeNode.Nodes.Add(group.Name);
						foreach (Set set in group.Sets)
						{
							groupNode.Nodes.Add(set.Name);
						}
					}
				}
				f.treeView1.EndUpdate();

				f.lbVoicePrompts.Items.Clear();
				if (spd.cueSounds != null)
				{
					foreach (CueSound cueSound in spd.cueSounds)
					{
						f.lbVoicePrompts.Items.Add(cueSound);
					}
				}

				UpdateCustomScenario(f.txtScenario.Text);

				if (showSelection)
				{
					ShowSelection(f, spd);
				}
			});
		}

		private static void ShowSelection(Form1 f, StanPatDeviceClass spd)
		{
			f.pnlScenarioSounds.SuspendLayout();
			foreach (Control old in f.pnlScenarioSounds.Controls.Cast<Control>().ToList())
			{
				f.pnlScenarioSounds.Controls.Remove(old);
				old.Dispose();
			}
			foreach (Stethoscope stethoscope in spd.Stethoscopes)
			{
				if (stethoscope.Selection == null || stethoscope.Selection.GroupSets.Count == 0)
				{
					continue;
				}
				GroupBox gbStethoscope = new GroupBox();
				gbStethoscope.Name = stethoscope.Name;
				gbStethoscope.Text = stethoscope.Name;
				gbStethoscope.AutoSize = true;
				gbStethoscope.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				gbStethoscope.Dock = DockStyle.Top;
				FlowLayoutPanel flpGroupSets = new FlowLayoutPanel();
				flpGroupSets.FlowDirection = FlowDirection.TopDown;
				flpGroupSets.WrapContents = false;
				flpGroupSets.AutoSize = true;
				flpGroupSets.Dock = DockStyle.Top;
				foreach (GroupSet groupSet in stethoscope.Selection.GroupSets)
				{
					GroupSetUIControl groupSetUI = new GroupSetUIControl(spd, groupSet);
					groupSetUI.Name = "GroupSetUIControl";
					flpGroupSets.Controls.Add(groupSetUI);
				}
				gbStethoscope.Controls.Add(flpGroupSets);
				f.pnlScenarioSounds.Controls.Add(gbStethoscope);
			}
			f.pnlScenarioSounds.ResumeLayout(true);
			UpdatebtnSaveSelectionBackColor(spd.SelectionIdentical() ? System.Drawing.SystemColors.Control : System.Drawing.Color.Red);
		}
	}
}
