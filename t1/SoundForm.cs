/*
 * Lays out the sound dialog and wires its buttons and site list to the handlers in the validation
 * part. Enter triggers OK and Escape triggers Cancel. Cancel closes the form through its
 * DialogResult without running any validation.
 */
#pragma warning disable 1591

namespace t1
{
    partial class SoundForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// The finally block makes base.Dispose run even if releasing the components throws.
			if (disposing)
			{
				try
				{
					this.ReleaseComponents();
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else {
				base.Dispose(disposing);
			}
		}

        #region Windows Form Designer generated code

        /// <summary>
        /// Metodă necesară pentru suport Designer - nu modificaţi
        /// conţinutul acestei metode cu editorul de cod.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbDefaultVolume = new System.Windows.Forms.TextBox();
            this.lblDefaultVolume = new System.Windows.Forms.Label();
            this.tbShortFileName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnChangeLongFileName = new System.Windows.Forms.Button();
            this.tbLongFileName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbName = new System.Windows.Forms.ComboBox();
            this.lblName = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblSoundID = new System.Windows.Forms.Label();
            this.tbSoundID = new System.Windows.Forms.TextBox();
            this.btnGenerateRandomSoundID = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbDefaultVolume
            // 
            this.tbDefaultVolume.Location = new System.Drawing.Point(6, 187);
            this.tbDefaultVolume.MaxLength = 3;
            this.tbDefaultVolume.Name = "tbDefaultVolume";
            this.tbDefaultVolume.Size = new System.Drawing.Size(81, 20);
            this.tbDefaultVolume.TabIndex = 4;
            // 
            // lblDefaultVolume
            // 
            this.lblDefaultVolume.AutoSize = true;
            this.lblDefaultVolume.Location = new System.Drawing.Point(3, 171);
            this.lblDefaultVolume.Name = "lblDefaultVolume";
            this.lblDefaultVolume.Size = new System.Drawing.Size(82, 13);
            this.lblDefaultVolume.TabIndex = 16;
            this.lblDefaultVolume.Text = "Default Volume:";
            // 
            // tbShortFileName
            // 
            this.tbShortFileName.Location = new System.Drawing.Point(4, 148);
            this.tbShortFileName.MaxLength = 8;
            this.tbShortFileName.Name = "tbShortFileName";
            this.tbShortFileName.Size = new System.Drawing.Size(454, 20);
            this.tbShortFileName.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(1, 132);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 14;
            // 
            // btnChangeLongFileName
            // 
            this.btnChangeLongFileName.Location = new System.Drawing.Point(429, 108);
            this.btnChangeLongFileName.Name = "btnChangeLongFileName";
            this.btnChangeLongFileName.Size = new System.Drawing.Size(29, 20);
            this.btnChangeLongFileName.TabIndex = 2;
            this.btnChangeLongFileName.Text = "...";
            this.btnChangeLongFileName.UseVisualStyleBackColor = true;
            this.btnChangeLongFileName.Click += new System.EventHandler(this.btnChangeLongFileName_Click);
            // 
            // tbLongFileName
            // 
            this.tbLongFileName.Location = new System.Drawing.Point(4, 109);
            this.tbLongFileName.Name = "tbLongFileName";
            this.tbLongFileName.ReadOnly = true;
            this.tbLongFileName.Size = new System.Drawing.Size(419, 20);
            this.tbLongFileName.TabIndex = 12;
            this.tbLongFileName.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Source File (*.wav):";
            // 
            // cbName
            // 
            this.cbName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbName.FormattingEnabled = true;
            this.cbName.Location = new System.Drawing.Point(4, 28);
            this.cbName.Name = "cbName";
            this.cbName.Size = new System.Drawing.Size(457, 21);
            this.cbName.TabIndex = 1;
            this.cbName.SelectedIndexChanged += new System.EventHandler(this.cbName_SelectedIndexChanged);
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(1, 12);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(59, 13);
            this.lblName.TabIndex = 9;
            this.lblName.Text = "Site Name:";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(305, 206);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(386, 206);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblSoundID
            // 
            this.lblSoundID.AutoSize = true;
            this.lblSoundID.Location = new System.Drawing.Point(1, 52);
            this.lblSoundID.Name = "lblSoundID";
            this.lblSoundID.Size = new System.Drawing.Size(55, 13);
            this.lblSoundID.TabIndex = 17;
            this.lblSoundID.Text = "Sound ID:";
            // 
            // tbSoundID
            // 
            this.tbSoundID.Location = new System.Drawing.Point(4, 68);
            this.tbSoundID.MaxLength = 3;
            this.tbSoundID.Name = "tbSoundID";
            this.tbSoundID.Size = new System.Drawing.Size(83, 20);
            this.tbSoundID.TabIndex = 2;
            // 
            // btnGenerateRandomSoundID
            // 
            this.btnGenerateRandomSoundID.Location = new System.Drawing.Point(102, 66);
            this.btnGenerateRandomSoundID.Name = "btnGenerateRandomSoundID";
            this.btnGenerateRandomSoundID.Size = new System.Drawing.Size(159, 23);
            this.btnGenerateRandomSoundID.TabIndex = 18;
            this.btnGenerateRandomSoundID.Text = "Generate Random SoundID";
            this.btnGenerateRandomSoundID.UseVisualStyleBackColor = true;
            this.btnGenerateRandomSoundID.Click += new System.EventHandler(this.btnGenerateRandomSoundID_Click);
            // 
            // SoundForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(473, 236);
            this.Controls.Add(this.btnGenerateRandomSoundID);
            this.Controls.Add(this.tbSoundID);
            this.Controls.Add(this.lblSoundID);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.tbDefaultVolume);
            this.Controls.Add(this.lblDefaultVolume);
            this.Controls.Add(this.tbShortFileName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnChangeLongFileName);
            this.Controls.Add(this.tbLongFileName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbName);
            this.Controls.Add(this.lblName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SoundForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sound";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The record the dialog fills in; callers supply it and read it back after an OK result.
        /// </summary>
        public StanPatDevice.SiteSound NewSite;
        private System.Windows.Forms.TextBox tbDefaultVolume;
        private System.Windows.Forms.Label lblDefaultVolume;
        private System.Windows.Forms.TextBox tbShortFileName;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Opens the file dialog, since the long file name box itself is read-only.
        /// </summary>
        private System.Windows.Forms.Button btnChangeLongFileName;
        private System.Windows.Forms.TextBox tbLongFileName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbName;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblSoundID;
        /// <summary>
        /// MaxLength 3 matches the exact length IsUnique requires.
        /// </summary>
        private System.Windows.Forms.TextBox tbSoundID;
        private System.Windows.Forms.Button btnGenerateRandomSoundID;
    }
}

#pragma warning restore 1591
