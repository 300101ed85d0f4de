/*
 * Shows and edits the selected device's Wi-Fi settings, which live as "name=value" lines in
 * WiFi.cfg, and queues device requests for the EAP credentials, a certificate and a test of the
 * settings. The constructor takes the device, disables all editing when there is none and disables
 * saving over Wi-Fi. It then fills the fields from the file and queues a read of the EAP user and
 * password, whose callback fills those two fields on the form's thread. Saving reads the file
 * again, lets SetLine replace or append the known lines, and rewrites it. A successful read or
 * save also copies SSID and PSK into spd.SDCardSSID and spd.SDCardPSK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using StanPatDevice;
using StanPatDevices;
using Syncfusion.Windows.Forms.Tools;
using TextBoxTouchControl;

namespace t1
{
	/// <summary>
	/// Wi-Fi configuration of the selected device. The network settings are the "name=value"
	/// lines of WiFi.cfg in the device's DevicePath (its SD card over USB, the local copy over
	/// Wi-Fi); lines the dialog does not know are kept as they are. The EAP user and password,
	/// the certificate and the test of the settings are device requests; the device code refuses
	/// them for a device connected over Wi-Fi.
	/// </summary>
	public class WiFiConfigForm : Form
	{
		public const string ConfigFileName = "WiFi.cfg";

		// The names of the WiFi.cfg lines. None is the start of another.
		private const string SSIDName = "SSID";
		private const string PSKName = "PSK";
		private const string SecurityName = "Security";
		private const string ChannelName = "Channel";
		private const string DHCPName = "DHCP";
		private const string IPAddressName = "IPAddress";
		private const string SubnetMaskName = "SubnetMask";
		private const string GatewayName = "Gateway";
		private const string PortName = "Port";

		/// <summary>
		/// Null when no device was selected. Every control whose handler uses it (Save, the test
		/// box and both group boxes) is disabled in that case.
		/// </summary>
		private readonly StanPatDeviceClass spd;

		private TextBoxTouch txtSSID;
		private ComboBoxAdv cbSecurity;
		private TextBoxTouch txtPSK;
		private ComboBoxAdv cbChannel;
		private ComboBoxAdv cbDHCP;
		private TextBoxTouch txtIPAddress;
		private TextBoxTouch txtSubnetMask;
		private TextBoxTouch txtGateway;
		private TextBoxTouch txtPort;
		private TextBoxTouch txtEAPUser;
		private TextBoxTouch txtEAPPassword;
		private ComboBoxAdv cbCertificateType;
		private CheckBox chkRunWiFiTest;
		private Button btnStoreEAP;
		private Button btnCertificate;
		private Button btnSave;
		private Button btnClose;
		private Label lblDevice;
		private Label lblFile;
		private Label lblStatus;
		private GroupBox gbNetwork;
		private GroupBox gbEAP;

		public WiFiConfigForm(Form1 form1)
		{
			this.spd = StanPatDevicesClass.SelectedStanPat;
			InitializeComponent();
			// This must follow InitializeComponent, because it walks the controls created there.
			// AddRow leaves room for the combo box height that this call gives.
			Module1.AdjustComboBoxForTouchRecursive(this.Controls);

			if (spd == null)
			{
				lblDevice.Text = "No device selected.";
				gbNetwork.Enabled = false;
				gbEAP.Enabled = false;
				chkRunWiFiTest.Enabled = false;
				btnSave.Enabled = false;
				return;
			}

			lblDevice.Text = spd.ComboBoxName ?? spd.Name;
			chkRunWiFiTest.Checked = spd.RunWiFiTest;
			if (spd.ControlMode == 0)
			{
				// Over Wi-Fi DevicePath holds the copy read from the device; nothing writes it back.
				btnSave.Enabled = false;
				chkRunWiFiTest.Enabled = false;
				lblDevice.Text += " - connected over Wi-Fi: the settings shown are the copy read from the device; connect it by USB to change them.";
			}
			ReadWiFiConfig();

			// The EAP user and password are kept in the device.
			spd.RequestQueue.Enqueue(new SimScopeRequest(
				new StanPatDeviceClass.SendFirstCommandDelegate(spd.ReadEAPUserPassword),
				new StanPatDeviceClass.SendNextCommandDelegate(spd.ReadEAPUserPasswordNextRequest),
				delegate (StanPatDeviceClass device)
				{
					Form1.ReadEAPUserPasswordOperationResult(device);
					// Only a status of 0 fills the fields. BeginInvoke needs a window handle, so
					// the check skips the update when the form has none.
					if (device.ProcedureStatus == 0 && IsHandleCreated)
					{
						BeginInvoke(new Action(() =>
						{
							txtEAPUser.Text = device.EAP_User;
							txtEAPPassword.Text = device.EAP_Password;
						}));
					}
				},
				1));
		}

		private string ConfigFilePath
		{
			get { return Path.Combine(spd.DevicePath, ConfigFileName); }
		}

		/// <summary>
		/// Fills the fields from WiFi.cfg. A line whose value does not parse leaves its field as
		/// Module1.cbGetValue / cbSelection leave it.
		/// </summary>
		private void ReadWiFiConfig()
		{
			try
			{
				lblFile.Text = ConfigFilePath;
				if (!File.Exists(ConfigFilePath))
				{
					lblFile.Text = string.Format("{0} not found; saving creates it.", ConfigFilePath);
					return;
				}
				foreach (string line in File.ReadAllLines(ConfigFilePath))
				{
					// The || chain stops at the first helper that accepts the line, so each line
					// fills at most one field. Lines matching no name are ignored here but kept by
					// saving.
					if (Module1.txtFill(SSIDName + "=", txtSSID, line)
						|| Module1.txtFill(PSKName + "=", txtPSK, line)
						|| Module1.cbSelection(SecurityName + "=", cbSecurity, line)
						|| Module1.cbSelection(DHCPName + "=", cbDHCP, line)
						|| Module1.txtFill(IPAddressName + "=", txtIPAddress, line)
						|| Module1.txtFill(SubnetMaskName + "=", txtSubnetMask, line)
						|| Module1.txtFill(GatewayName + "=", txtGateway, line)
						|| Module1.txtFill(PortName + "=", txtPort, line))
					{
						continue;
					}
					// Channel is handled apart because its value is a channel number, not a list
					// index. The text cbGetValue leaves in Tag is looked up in the list, so "6"
					// selects index 5. A number outside 1 to 13 gives IndexOf -1.
					if (Module1.cbGetValue(ChannelName + "=", cbChannel, line) && cbChannel.Tag != null)
					{
						// The value is a channel number; the list holds the channel numbers.
						cbChannel.SelectedIndex = cbChannel.Items.IndexOf(cbChannel.Tag.ToString());
					}
				}
				// A missing file or a failed read returns before this point, so the device keeps
				// its earlier SDCardSSID and SDCardPSK.
				spd.SDCardSSID = txtSSID.Text;
				spd.SDCardPSK = txtPSK.Text;
			}
			catch (Exception ex)
			{
				lblFile.Text = string.Format("Reading {0} failed: {1}", ConfigFileName, ex.Message);
			}
		}

		/// <summary>
		/// Writes the fields back into WiFi.cfg as "name=value" lines, in place of the lines of the
		/// same name; the other lines are kept. A list with nothing chosen leaves its line as it is.
		/// Then, when asked for, the device tests the settings.
		/// </summary>
		private bool SaveWiFiConfig()
		{
			try
			{
				// The file is read again at save time, so its unknown lines keep their place and
				// order.
				List<string> lines = new List<string>();
				if (File.Exists(ConfigFilePath))
				{
					lines.AddRange(File.ReadAllLines(ConfigFilePath));
				}
				SetLine(lines, SSIDName, txtSSID.Text);
				SetLine(lines, PSKName, txtPSK.Text);
				// Security and DHCP are written as list indexes, Channel as item text. "WPA2-PSK"
				// gives "Security=3" and channel "6" gives "Channel=6". An index of -1 passes
				// null, so the line stays as it is.
				SetLine(lines, SecurityName, cbSecurity.SelectedIndex < 0 ? null : cbSecurity.SelectedIndex.ToString());
				SetLine(lines, ChannelName, cbChannel.SelectedIndex < 0 ? null : cbChannel.Items[cbChannel.SelectedIndex].ToString());
				SetLine(lines, DHCPName, cbDHCP.SelectedIndex < 0 ? null : cbDHCP.SelectedIndex.ToString());
				SetLine(lines, IPAddressName, txtIPAddress.Text);
				SetLine(lines, SubnetMaskName, txtSubnetMask.Text);
				SetLine(lines, GatewayName, txtGateway.Text);
				SetLine(lines, PortName, txtPort.Text);
				StringWriter text = new StringWriter();
				// StringWriter would otherwise use Environment.NewLine. This gives CRLF endings on
				// every platform, including after the last line.
				text.NewLine = "\r\n";
				foreach (string line in lines)
				{
					text.WriteLine(line);
				}
				File.WriteAllText(ConfigFilePath, text.ToString());
				spd.SDCardSSID = txtSSID.Text;
				spd.SDCardPSK = txtPSK.Text;
				SetStatus(string.Format("{0} saved.", ConfigFileName));
			}
			catch (Exception ex)
			{
				// Returning here skips the two steps after the try block, so a failed write
				// neither stores the checkbox nor queues the test.
				SetStatus(string.Format("Saving {0} failed: {1}", ConfigFileName, ex.Message));
				return false;
			}
			// The choice is kept on the device object. The constructor reads it back into the
			// checkbox the next time the dialog opens.
			spd.RunWiFiTest = chkRunWiFiTest.Checked;
			if (spd.RunWiFiTest)
			{
				spd.RequestQueue.Enqueue(new SimScopeRequest(
					new StanPatDeviceClass.SendFirstCommandDelegate(spd.TestWiFiConfiguration),
					new StanPatDeviceClass.SendNextCommandDelegate(spd.TestWiFiConfigurationNextRequest),
					null,
					1));
			}
			return true;
		}

		private static void SetLine(List<string> lines, string name, string value)
		{
			if (value == null)
			{
				return;
			}
			// Only the first line with that name is replaced. Matching on "name=" keeps "SSID"
			// from matching a line such as "SSIDx=". With ["SSID=old","X=1"], value "new" gives
			// ["SSID=new","X=1"].
			int index = lines.FindIndex(line => line.StartsWith(name + "="));
			if (index < 0)
			{
				// An empty field adds no line.
				if (value.Length != 0)
				{
					lines.Add(name + "=" + value);
				}
			}
			else
			{
				// An empty field still overwrites an existing line. "Port=80" becomes "Port=".
				lines[index] = name + "=" + value;
			}
		}

		/// <summary>
		/// Asks the device to keep the EAP user and password of the fields.
		/// </summary>
		private void StoreEAPUserPassword()
		{
			// The values are set on spd before the request is queued. The request has no callback,
			// so its outcome does not reach this dialog.
			spd.EAP_User = txtEAPUser.Text;
			spd.EAP_Password = txtEAPPassword.Text;
			spd.RequestQueue.Enqueue(new SimScopeRequest(
				new StanPatDeviceClass.SendFirstCommandDelegate(spd.SetEAPUserPassword),
				new StanPatDeviceClass.SendNextCommandDelegate(spd.SetEAPUserPasswordNextRequest),
				null,
				1));
		}

		/// <summary>
		/// Sends a certificate file of the chosen type to the device; no file removes it.
		/// </summary>
		private void SendCertificate(string file)
		{
			spd.certificateFile = file;
			// A SelectedIndex of -1 becomes 0, the CA certificate. The indexes 0 to 2 fit in the
			// byte.
			spd.certificateType = (byte)Math.Max(cbCertificateType.SelectedIndex, 0);
			spd.RequestQueue.Enqueue(new SimScopeRequest(
				new StanPatDeviceClass.SendFirstCommandDelegate(spd.SetCertificate),
				new StanPatDeviceClass.SendNextCommandDelegate(spd.SetCertificateNextRequest),
				null,
				1));
		}

		private void SetStatus(string text)
		{
			lblStatus.Text = text;
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			// The outcome shows in lblStatus.
			SaveWiFiConfig();
		}

		private void btnStoreEAP_Click(object sender, EventArgs e)
		{
			StoreEAPUserPassword();
		}

		private void btnCertificate_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Certificate for the device";
				dialog.Filter = "Certificates (*.pem;*.cer;*.crt;*.der;*.key)|*.pem;*.cer;*.crt;*.der;*.key|All files (*.*)|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					SendCertificate(dialog.FileName);
				}
			}
		}

		/// <summary>
		/// The layout is built by hand. The item order matters: Security and DHCP indexes are
		/// written to WiFi.cfg, the certificate type index is sent to the device, and channels 1 to
		/// 13 are the texts that reading looks up.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbNetwork = new GroupBox();
			this.gbEAP = new GroupBox();
			this.txtSSID = new TextBoxTouch();
			this.cbSecurity = new ComboBoxAdv();
			this.txtPSK = new TextBoxTouch();
			this.cbChannel = new ComboBoxAdv();
			this.cbDHCP = new ComboBoxAdv();
			this.txtIPAddress = new TextBoxTouch();
			this.txtSubnetMask = new TextBoxTouch();
			this.txtGateway = new TextBoxTouch();
			this.txtPort = new TextBoxTouch();
			this.txtEAPUser = new TextBoxTouch();
			this.txtEAPPassword = new TextBoxTouch();
			this.cbCertificateType = new ComboBoxAdv();
			this.btnStoreEAP = new Button();
			this.btnCertificate = new Button();
			this.chkRunWiFiTest = new CheckBox();
			this.btnSave = new Button();
			this.btnClose = new Button();
			this.lblDevice = new Label();
			this.lblFile = new Label();
			this.lblStatus = new Label();
			this.SuspendLayout();
			this.AutoScaleMode = AutoScaleMode.None;
			this.Font = new Font("Microsoft Sans Serif", 10F);

			this.cbSecurity.Items.AddRange(new object[] { "Open", "WEP", "WPA-PSK", "WPA2-PSK", "WPA2-Enterprise (EAP)" });
			this.cbDHCP.Items.AddRange(new object[] { "Off (fixed address)", "On" });
			for (int channel = 1; channel <= 13; channel++)
			{
				this.cbChannel.Items.Add(channel.ToString());
			}
			this.cbCertificateType.Items.AddRange(new object[] { "CA certificate", "Client certificate", "Client private key" });
			this.cbCertificateType.SelectedIndex = 0;
			this.txtPSK.UseSystemPasswordChar = true;
			this.txtEAPPassword.UseSystemPasswordChar = true;

			this.lblDevice.Location = new Point(12, 8);
			this.lblDevice.Size = new Size(840, 40);
			this.lblDevice.Font = new Font(this.Font, FontStyle.Bold);
			this.lblFile.Location = new Point(12, 50);
			this.lblFile.Size = new Size(840, 22);

			// Network: WiFi.cfg.
			this.gbNetwork.Text = "Wi-Fi network (WiFi.cfg)";
			this.gbNetwork.Location = new Point(12, 76);
			this.gbNetwork.Size = new Size(430, 480);
			int y = 26;
			AddRow(this.gbNetwork, "SSID", this.txtSSID, ref y);
			AddRow(this.gbNetwork, "Security", this.cbSecurity, ref y);
			AddRow(this.gbNetwork, "PSK (pass phrase)", this.txtPSK, ref y);
			AddRow(this.gbNetwork, "Channel", this.cbChannel, ref y);
			AddRow(this.gbNetwork, "DHCP", this.cbDHCP, ref y);
			AddRow(this.gbNetwork, "IP address", this.txtIPAddress, ref y);
			AddRow(this.gbNetwork, "Subnet mask", this.txtSubnetMask, ref y);
			AddRow(this.gbNetwork, "Gateway", this.txtGateway, ref y);
			AddRow(this.gbNetwork, "TCP port", this.txtPort, ref y);

			// Enterprise networks: kept in the device, not in WiFi.cfg.
			this.gbEAP.Text = "Enterprise network (EAP)";
			this.gbEAP.Location = new Point(454, 76);
			this.gbEAP.Size = new Size(398, 330);
			y = 26;
			AddRow(this.gbEAP, "EAP user", this.txtEAPUser, ref y);
			AddRow(this.gbEAP, "EAP password", this.txtEAPPassword, ref y);
			this.btnStoreEAP.Text = "Store in device";
			this.btnStoreEAP.Location = new Point(150, y);
			this.btnStoreEAP.Size = new Size(236, 40);
			this.btnStoreEAP.Click += new EventHandler(this.btnStoreEAP_Click);
			this.gbEAP.Controls.Add(this.btnStoreEAP);
			y += 56;
			AddRow(this.gbEAP, "Certificate", this.cbCertificateType, ref y);
			this.btnCertificate.Text = "Send certificate ...";
			this.btnCertificate.Location = new Point(150, y);
			this.btnCertificate.Size = new Size(236, 40);
			this.btnCertificate.Click += new EventHandler(this.btnCertificate_Click);
			this.gbEAP.Controls.Add(this.btnCertificate);

			this.chkRunWiFiTest.Text = "Test the settings on the device after saving";
			this.chkRunWiFiTest.Location = new Point(454, 420);
			this.chkRunWiFiTest.Size = new Size(398, 40);

			this.btnSave.Text = "Save";
			this.btnSave.Location = new Point(454, 470);
			this.btnSave.Size = new Size(190, 50);
			this.btnSave.Click += new EventHandler(this.btnSave_Click);
			this.btnClose.Text = "Close";
			this.btnClose.DialogResult = DialogResult.Cancel;
			this.btnClose.Location = new Point(662, 470);
			this.btnClose.Size = new Size(190, 50);

			this.lblStatus.Location = new Point(454, 536);
			this.lblStatus.Size = new Size(398, 60);

			this.ClientSize = new Size(864, 600);
			this.Controls.Add(this.lblDevice);
			this.Controls.Add(this.lblFile);
			this.Controls.Add(this.gbNetwork);
			this.Controls.Add(this.gbEAP);
			this.Controls.Add(this.chkRunWiFiTest);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.lblStatus);
			this.CancelButton = this.btnClose;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "WiFiConfigForm";
			this.Text = "Wi-Fi Configuration";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// A label and its field on one row; ComboBoxAdv rows leave room for the touch height that
		/// Module1.AdjustComboBoxForTouchRecursive gives them.
		/// </summary>
		private static void AddRow(Control parent, string caption, Control field, ref int y)
		{
			bool comboBox = field is ComboBoxAdv;
			Label label = new Label();
			label.Text = caption;
			// A combo box row puts its label 18 pixels lower, next to the taller touch field.
			label.Location = new Point(10, y + (comboBox ? 18 : 3));
			label.Size = new Size(136, 22);
			field.Location = new Point(150, y);
			// The parent's Size must be set before this call. For gbNetwork, 430 wide, fields run
			// from x 150 to 418.
			field.Width = parent.Width - 162;
			parent.Controls.Add(label);
			parent.Controls.Add(field);
			// Combo box rows take 63 pixels, text rows 36. In gbNetwork, rows starting at 26 put
			// Security at 62, PSK at 125 and Channel at 161.
			y += comboBox ? 0x37 + 8 : 36;
		}
	}
}
