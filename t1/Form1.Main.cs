using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Communication;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using SimpleWifi;
using StanPatDevice;
using StanPatDevices;

namespace t1
{
	/// <summary>
	/// Main part of the main form: the state the other parts share, the helpers they call from any
	/// thread, and the start and end of the program.
	/// </summary>
	public partial class Form1
	{
		public static Form1 form1;
		public static StanPatDevicesClass StanPatInstalled;
		public static Collection<StanPatDeviceClass> StanPatDevicesToUpdateOverWiFi = new Collection<StanPatDeviceClass>();
		public static bool ApplicationIsClosing;
		public static ILog SessionDataLog;
		public static StanPatUserConfigSection UserSettings;
		public static Collection<StanPatUserConfigSection> UserSettingsCollection;
		public static Wifi wifi;

		public Multicast multicast = new Multicast();
		public AccessPoint currentAccessPoint;
		public AccessPoint selectedAccessPoint;
		public bool restartMulticast;
		public bool scrollToCaret = true;
		public int tmrVBatEnabled;
		public string SessionDataLogPlayList;
		public WiFiConfigForm wiFiConfigForm;

		private void Form1_Load(object sender, EventArgs e)
		{
			form1 = this;

			// The profiles; the one named by the application settings' selectedDevice is the
			// current one.
			UserSettingsCollection = StanPatUserConfigSection.GetUserConfigSections();
			foreach (StanPatUserConfigSection userSettings in UserSettingsCollection)
			{
				if (userSettings != null && userSettings.selected)
				{
					UserSettings = userSettings;
					break;
				}
			}
			if (UserSettings == null)
			{
				UserSettings = UserSettingsCollection[0];
			}
			CreateDefaultFoldersAndFiles();
			CreateLibraryFiles();

			StartSessionDataLog();

			StanPatDeviceClass.SendSPMessage = AppendText;
			StanPatDeviceClass.SendMessage = AppendText;
			StanPatDeviceClass.SendUpdateStatus = UpdateStatus;
			StanPatDeviceClass.SendUpdateDeviceStatus = UpdateDeviceStatus;
			StanPatDeviceClass.SendUpdateBatteryVoltage = UpdateStatus;
			StanPatDeviceClass.SendUpdateDeviceBatteryVoltage = UpdateDeviceBatteryVoltage;

			// Started once the window and all its controls are made: on Mono a worker that
			// reaches the controls while they are still being made can break their handle table.
			Thread thd = new Thread(USBDevicesThreadProc);
			thd.IsBackground = true;
			BeginInvoke(new Action(() => thd.Start(null)));

			// Wi-Fi devices: the access point box, then multicast on the access point chosen.
			tmrMulticastTimeOut = new System.Timers.Timer(60000);
			tmrMulticastTimeOut.AutoReset = false;
			tmrMulticastTimeOut.Elapsed += MulticastTimeOut;
			wifi = new Wifi();
			wifi.ConnectionStatusChanged += wifi_ConnectionStatusChanged;
			Populate_cbSimSuit(StanPatUserConfigSection.AppUserConfigSection.wiFiAutoConnect);
			Thread multicastThread = new Thread(MulticastThreadProc);
			multicastThread.IsBackground = true;
			multicastThread.Start();
			tmrVBatEnabled = 1;
			tmrVBat.Start();
		}

		/// <summary>
		/// The session log: one line a message, in a file under the user's application data.
		/// </summary>
		private static void StartSessionDataLog()
		{
			if (SessionDataLog != null)
			{
				return;
			}
			PatternLayout layout = new PatternLayout("%message%newline");
			layout.ActivateOptions();
			FileAppender appender = new FileAppender();
			appender.File = Path.Combine(Application.UserAppDataPath, "SessionData.log");
			appender.AppendToFile = true;
			appender.Layout = layout;
			appender.ActivateOptions();
			BasicConfigurator.Configure(appender);
			SessionDataLog = LogManager.GetLogger(typeof(Form1));
		}

		/// <summary>
		/// Reads and writes the XML files of the library and the devices.
		/// </summary>
		public static T ReadXml<T>(string file)
		{
			using (FileStream stream = new FileStream(file, FileMode.Open))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}

		public static void WriteXml<T>(string file, T value)
		{
			using (FileStream stream = new FileStream(file, FileMode.Create))
			{
				new XmlSerializer(typeof(T)).Serialize(stream, value);
			}
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			ApplicationIsClosing = true;
			StanPatDeviceClass.ApplicationIsClosing = true;
		}

		/// <summary>
		/// Runs action on the form's thread; from another thread it is posted there.
		/// </summary>
		private static void OnForm(Action<Form1> action)
		{
			Form1 f = form1;
			if (f == null || f.IsDisposed)
			{
				return;
			}
			if (f.InvokeRequired)
			{
				try
				{
					f.BeginInvoke(action, f);
				}
				catch (InvalidOperationException)
				{
					// The window is being closed.
				}
			}
			else
			{
				action(f);
			}
		}

		public static void AppendText(string text)
		{
			OnForm(f =>
			{
				// The device messages end lines with "\r" alone.
				f.rtbDebug.AppendText(text.Replace("\r\n", "\n").Replace('\r', '\n'));
				if (f.scrollToCaret)
				{
					f.rtbDebug.ScrollToCaret();
				}
			});
		}

		public static void UpdateStatus(string text)
		{
			OnForm(f => f.tsslStatus.Text = text.Trim());
		}

		public static void EnableProgressBar(bool enable)
		{
			OnForm(f => f.tspbProgress.Visible = enable);
		}

		public static void SetLockOnForm(bool lockForm)
		{
			OnForm(f =>
			{
				f.toolStrip1.Enabled = !lockForm;
				f.gbScenarios.Enabled = !lockForm;
				f.gbSelection.Enabled = !lockForm;
				f.UseWaitCursor = lockForm;
				// No status reads while a device operation runs: they would set the device's
				// ProcedureStatus that the operation is judged by.
				f.tmrVBatEnabled = lockForm ? 0 : 1;
			});
		}

		/// <summary>
		/// Shows msg in the status line of the device's own panel, or in the main status line when
		/// the device has none.
		/// </summary>
		public static void UpdateDeviceStatus(StanPatDeviceClass spd, string msg)
		{
			UpdateDevicePanelItem(spd, "lblStatus", msg);
		}

		public static void UpdateDeviceBatteryVoltage(StanPatDeviceClass spd, string msg)
		{
			UpdateDevicePanelItem(spd, "lblVbat", msg);
		}

		private static void UpdateDevicePanelItem(StanPatDeviceClass spd, string item, string msg)
		{
			OnForm(f =>
			{
				Control panel = spd.simDeviceUI as Control;
				if (panel != null)
				{
					foreach (Control c in panel.Controls.Find("statusStrip1", true))
					{
						ToolStripItem[] items = ((ToolStrip)c).Items.Find(item, false);
						if (items.Length > 0)
						{
							items[0].Text = msg.Trim();
							return;
						}
					}
				}
				f.tsslStatus.Text = string.Format("{0}: {1}", spd.ComboBoxName ?? spd.Name, msg.Trim());
			});
		}

		public static void UpdatebtnSaveSelectionBackColor(Color color)
		{
			OnForm(f => f.btnSaveSelection.BackColor = color);
		}

		/// <summary>
		/// The text a device is listed under in the device combo box.
		/// </summary>
		private static string DeviceComboBoxName(StanPatDeviceClass spd, string serialNumber)
		{
			return string.Format("{0} {1} ({2})",
				spd.GetSimDeviceName(),
				spd.Name ?? serialNumber,
				spd.ControlMode == 1 ? spd.PortName : spd.IPAddress);
		}

		public static void AddTocbxSelectedStanPat(StanPatDeviceClass spd)
		{
			OnForm(f =>
			{
				spd.ComboBoxName = DeviceComboBoxName(spd, spd.FWConfig.SerialNumber);
				if (!f.cbxSelectedStanPat.Items.Contains(spd))
				{
					f.cbxSelectedStanPat.Items.Add(spd);
				}
				f.cbxSelectedStanPat.ToolTipText = spd.BuildToolTip();
				AddDevicePanel(f, spd);
				spd.Listed = true;
				AppendText(string.Format("{0} : Listed {1}\r\n", DateTime.Now.TimeOfDay, spd.ComboBoxName));
			});
		}

		public static void RemoveFromcbxSelectedStanPat(StanPatDeviceClass spd)
		{
			OnForm(f =>
			{
				f.cbxSelectedStanPat.Items.Remove(spd);
				RemoveDevicePanel(f, spd);
				spd.Listed = false;
				if (StanPatDevicesClass.SelectedStanPat == spd)
				{
					StanPatDevicesClass.SelectedStanPat = null;
				}
			});
		}

		/// <summary>
		/// Shows the serial number just written to the device (RAMConfig) in its combo box entry.
		/// </summary>
		public static void UpdateSerialNumberOncbxSelectedStanPat(StanPatDeviceClass spd)
		{
			OnForm(f =>
			{
				spd.ComboBoxName = DeviceComboBoxName(spd, spd.RAMConfig.SerialNumber);
				f.cbxSelectedStanPat.ComboBox.Invalidate();
			});
		}
	}
}
