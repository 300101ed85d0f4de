using System;
using System.Drawing;
using System.Windows.Forms;

namespace t1
{
	/// <summary>
	/// A note the user writes during a session; with OK, tsbNote writes it to the session log.
	/// </summary>
	public class Notes : Form
	{
		private TextBox tbNotes;

		private Button btnOK;

		private Button btnCancel;

		public Notes()
		{
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.tbNotes = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			base.SuspendLayout();
			this.tbNotes.Location = new Point(12, 12);
			this.tbNotes.Multiline = true;
			this.tbNotes.Name = "tbNotes";
			this.tbNotes.ScrollBars = ScrollBars.Vertical;
			this.tbNotes.Size = new Size(400, 150);
			this.tbNotes.TabIndex = 0;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(256, 172);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(337, 172);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.CancelButton = this.btnCancel;
			base.ClientSize = new Size(424, 206);
			base.Controls.Add(this.tbNotes);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.btnCancel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "Notes";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Note";
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// The note on one line, as the session log keeps one entry a line.
		/// </summary>
		public string GetNotes()
		{
			return string.Join(" ", this.tbNotes.Lines);
		}
	}
}
