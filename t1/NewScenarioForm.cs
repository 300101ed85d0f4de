using System;
using System.Drawing;
using System.Windows.Forms;

namespace t1
{
	/// <summary>
	/// Asks the name of a new custom scenario; after OK the name is in NewScenarioName.
	/// </summary>
	public class NewScenarioForm : Form
	{
		/// <summary>
		/// Stays null when the dialog is cancelled. btnOK_Click sets it already trimmed, and the
		/// trimmed name may be empty.
		/// </summary>
		public string NewScenarioName;

		private Label lblName;

		private TextBox tbName;

		private Button btnOK;

		private Button btnCancel;

		public NewScenarioForm()
		{
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblName = new Label();
			this.tbName = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			base.SuspendLayout();
			this.lblName.AutoSize = true;
			this.lblName.Location = new Point(12, 9);
			this.lblName.Name = "lblName";
			this.lblName.Text = "Scenario Name:";
			this.tbName.Location = new Point(12, 28);
			this.tbName.Name = "tbName";
			this.tbName.Size = new Size(360, 20);
			this.tbName.TabIndex = 0;
			this.btnOK.Location = new Point(216, 60);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(297, 60);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			base.ClientSize = new Size(384, 94);
			base.Controls.Add(this.lblName);
			base.Controls.Add(this.tbName);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.btnCancel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "NewScenarioForm";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "New Scenario";
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The name becomes the scenario's file name, Scenarios\<name>.xml; the save refuses
			// an empty one.
			this.NewScenarioName = this.tbName.Text.Trim();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
