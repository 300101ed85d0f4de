/*
 * Modal dialog that asks for a name and, when requested, a one-character ID, rejecting blanks and
 * case-insensitive duplicates of existing entries. initForm stores the existing lists and finds
 * the edited entry, and btnOK_Click validates against those lists, so initForm must run before OK
 * is pressed. On success the accepted text goes into NewValue and NewDeviceID, and the dialog
 * closes with DialogResult.OK.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace t1
{
	public class TextForm : System.Windows.Forms.Form
	{
		private bool _edit;

		private string _oldData;

		private Collection<string> _existingData;

		private Collection<string> _existingID;

		/// <summary>
		/// Row of the edited entry in the existing names, which the duplicate checks skip; it stays
		/// 0 when no match is found.
		/// </summary>
		private int _index;

		private Label lblID;

		private TextBox tbID;

		public string NewValue;

		public string NewDeviceID;

		private Button btnCancel;

		private Button btnOK;

		private TextBox tbNew;

		private Label lblNew;

		private Container components;

		public TextForm(Collection<string> existingData, string oldData, bool edit, string msg)
		{
			this.InitializeComponent();
			this.initForm(existingData, oldData, edit, msg, null, null);
		}

		public TextForm(Collection<string> existingData, string oldData, bool edit, string msg, string deviceID, Collection<string> existingID)
		{
			this.InitializeComponent();
			this.initForm(existingData, oldData, edit, msg, deviceID, existingID);
		}

		public TextForm(string msg)
		{
			this.InitializeComponent();
			this.Text = string.Format("New {0}", msg);
		}

		public TextForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The ID box is shown only when deviceID is exactly the empty string; null, as the shorter
		/// constructor passes, hides it.
		/// </summary>
		public void initForm(Collection<string> existingData, string oldData, bool edit, string msg, string deviceID, Collection<string> existingID)
		{
			if (deviceID == "")
			{
				this.tbID.Visible = true;
				this.lblID.Visible = true;
			}
			else
			{
				this.tbID.Visible = false;
				this.lblID.Visible = false;
			}
			this.tbNew.Text = oldData;
			this._existingData = existingData;
			this._existingID = existingID;
			this._edit = edit;
			this._oldData = oldData;
			if (edit)
			{
				this.Text = string.Format("Edit {0}", msg);
			}
			else
			{
				this.Text = string.Format("New {0}", msg);
			}
			// Case-insensitive search for oldData: "Pump" against ["Tank","pump"] gives _index 1.
			int row = 0;
			if (this._existingData.Count > 0)
			{
				do
				{
					if (oldData.ToLower() == this._existingData[row].ToLower())
					{
						this._index = row;
						break;
					}
					row++;
				}
				while (row < this._existingData.Count);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (this.components != null)
					{
						this.components.Dispose();
					}
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			base.Dispose(false);
		}

		/// <summary>
		/// The ID box accepts one character and starts hidden until initForm shows it.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new Button();
			this.btnOK = new Button();
			this.tbNew = new TextBox();
			this.lblNew = new Label();
			this.lblID = new Label();
			this.tbID = new TextBox();
			base.SuspendLayout();
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(428, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 21;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnOK.Location = new Point(347, 64);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 20;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.tbNew.Location = new Point(12, 25);
			this.tbNew.Name = "tbNew";
			this.tbNew.Size = new System.Drawing.Size(491, 20);
			this.tbNew.TabIndex = 22;
			this.lblNew.AutoSize = true;
			this.lblNew.Location = new Point(12, 9);
			this.lblNew.Name = "lblNew";
			this.lblNew.Size = new System.Drawing.Size(38, 13);
			this.lblNew.TabIndex = 23;
			this.lblNew.Text = "Name:";
			this.lblID.AutoSize = true;
			this.lblID.Location = new Point(12, 48);
			this.lblID.Name = "lblID";
			this.lblID.Size = new System.Drawing.Size(21, 13);
			this.lblID.TabIndex = 24;
			this.lblID.Text = "ID:";
			this.lblID.Visible = false;
			this.tbID.Location = new Point(15, 64);
			this.tbID.MaxLength = 1;
			this.tbID.Name = "tbID";
			this.tbID.Size = new System.Drawing.Size(35, 20);
			this.tbID.TabIndex = 25;
			this.tbID.Visible = false;
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			base.ClientSize = new System.Drawing.Size(515, 98);
			base.Controls.Add(this.tbID);
			base.Controls.Add(this.lblID);
			base.Controls.Add(this.lblNew);
			base.Controls.Add(this.tbNew);
			base.Controls.Add(this.btnCancel);
			base.Controls.Add(this.btnOK);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "TextForm";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "TextForm";
			base.Shown += new EventHandler(this.TextForm_Shown);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			int row = 0;
			if (this._existingData.Count > 0)
			{
				do
				{
					// While editing, the entry's own row is skipped, so renaming "pump" to "PUMP"
					// passes.
					if (this.tbNew.Text.ToLower() == this._existingData[row].ToLower() && (!this._edit || this._index != row))
					{
						MessageBox.Show("Duplicate Name", "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return;
					}
					row++;
				}
				while (row < this._existingData.Count);
			}
			// This runs after the duplicate scan, so an empty name that equals an existing empty
			// entry is reported as a duplicate instead.
			if (this.tbNew.Text == "")
			{
				MessageBox.Show("Name can not be empty", "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			this.NewValue = this.tbNew.Text;
			if (this.tbID.Visible)
			{
				row = 0;
				if (this._existingID.Count > 0)
				{
					do
					{
						// This uses the name row _index, so the ID list is matched position for
						// position with the name list.
						if (this.tbID.Text.ToLower() == this._existingID[row].ToLower() && (!this._edit || this._index != row))
						{
							MessageBox.Show("Duplicate ID", "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							return;
						}
						row++;
					}
					while (row < this._existingID.Count);
				}
				if (this.tbID.Text == "")
				{
					MessageBox.Show("ID can not be empty", "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				this.NewDeviceID = this.tbID.Text;
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void TextForm_Shown(object sender, EventArgs e)
		{
			this.tbNew.Focus();
		}
	}
}
