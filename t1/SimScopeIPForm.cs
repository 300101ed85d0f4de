/*
 * Shows the device's serial number and IP address and asks for a name. On OK it appends a new
 * record to the saved device list and closes with DialogResult.OK. Cancel or Escape closes the
 * form without saving.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace t1
{
	/// <summary>
	/// Asks a name for a device found on the network and saves it, with the device's IP address
	/// and serial number, in SimScopesData.xml. An empty name is refused.
	/// </summary>
	public class SimScopeIPForm : Form
	{
		private readonly string _ip;
		private readonly string _serialNumber;
		private TextBox txtName;
		private Button btnOK;
		private Button btnCancel;
		private Label lblInfo;

		public SimScopeIPForm(string ip, string serialNumber)
		{
			_ip = ip;
			_serialNumber = serialNumber;
			InitializeComponent();
			lblInfo.Text = string.Format("Serial number: {0}   IP address: {1}", serialNumber, ip);
		}

		private void InitializeComponent()
		{
			this.lblInfo = new Label();
			this.txtName = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			this.lblInfo.Location = new System.Drawing.Point(12, 12);
			this.lblInfo.Size = new System.Drawing.Size(360, 20);
			this.txtName.Location = new System.Drawing.Point(12, 40);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(360, 22);
			this.btnOK.Location = new System.Drawing.Point(216, 76);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 28);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 76);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 28);
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 116);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Device Name";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string name = txtName.Text.Trim();
			if (name.Length == 0)
			{
				MessageBox.Show("Please enter a name for the device.", "SimScope");
				return;
			}
			// A null load starts an empty list. The new record is added to whatever was loaded,
			// with no check here for a serial number already saved.
			Collection<SimScope> simScopes = StanPatUserConfigSection.LoadSimScopesData() ?? new Collection<SimScope>();
			SimScope simScope = new SimScope();
			simScope.Name = name;
			simScope.IPAddress = _ip;
			simScope.SerialNumber = _serialNumber;
			simScopes.Add(simScope);
			StanPatUserConfigSection.SaveSimScopesData(simScopes);
			DialogResult = DialogResult.OK;
		}
	}
}
