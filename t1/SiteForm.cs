/*
 * A modal dialog that creates or edits one SiteSound. The constructor copies the given site's
 * name, ID, source path, short file name and default volume into text boxes, and builds one list
 * of the loose sites plus every site in every group's sets. On OK, Verify checks the fields in a
 * fixed order and writes each accepted value into NewSite. Only when every check passes does the
 * form set DialogResult.OK and close, so NewSite is fully filled only after an OK result. Site IDs
 * 90 and 86 switch the volume field to a pressure range of 0..300 instead of 0..100.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using StanPatDevice;

#pragma warning disable 1591

namespace t1
{
	public class SiteForm : Form
	{
		#region Private members
        
		private const string cProgramName = "SimScope";

		/// <summary>
		/// The site passed in; in edit mode its original name and ID are compared with the edited
		/// text.
		/// </summary>
		private SiteSound _site;
        private bool _edit;
        /// <summary>
        /// Position of the edited site in _allSounds. _allSounds begins with the _sites entries in
        /// their own order, so for a loose site this also equals _sites.IndexOf. The duplicate
        /// checks use it to let a site match itself.
        /// </summary>
        private int _index;
        private Collection<SiteSound> _sites;
        private Collection<Group> _groups;
        /// <summary>
        /// Loose sites first, then the sites of every set in every group. The source file and file
        /// name checks run against this list.
        /// </summary>
        private Collection<SiteSound> _allSounds;
        /// <summary>
        /// Receives the validated values in Verify; the caller reads it after the dialog returns
        /// OK.
        /// </summary>
        public SiteSound NewSite;

        private TextBox tbSiteID;
        private Label lblSiteID;
        private TextBox tbName;
        private TextBox tbDefaultVolume;
        private Label lblDefaultVolume;
        private TextBox tbShortFileName;
        private Label label2;
        private Button btnChangeLongFileName;
        private TextBox tbLongFileName;
        private Label label1;
        private Label lblName;
        private Button btnCancel;
        private Button btnOK;
        private OpenFileDialog openFileDialog;

        #endregion

        #region Constructor, Destructor
        /// <summary>
        /// If any step throws, the form is disposed and the exception is rethrown, so the caller
        /// never gets a half-built dialog.
        /// </summary>
        public SiteForm(Collection<SiteSound> sites, SiteSound site, bool edit, string initialDirectory, Collection<Group> groups)
		{
			try
			{
				InitializeComponent();

                label2.Text = $"{cProgramName} File Name:";
                _groups = groups;
				_site = site; 
                _sites = sites; 
                _edit = edit;

                _allSounds = new Collection<SiteSound>();

                foreach (SiteSound site1 in _sites) 
                    _allSounds.Add(site1);

                foreach(Group group in _groups)                
                    foreach(Set set in group.Sets)                    
                        foreach (SiteSound site1 in set.Sites) 
                            _allSounds.Add(site1);

                // This is -1 when the site is in none of the lists. In edit mode every match is
                // then counted as a duplicate.
                _index = _allSounds.IndexOf(site);

                NewSite = new SiteSound();

				openFileDialog.InitialDirectory = initialDirectory;

				// edit mode or create new mode?
				if (edit == true)
				{
					Text = "Edit Site";
				}
				else
				{
					Text = "New Site";
					
				}
				tbName.Text = site.Site.Name;
				tbSiteID.Text = site.Site.SiteID.ToString();
				// The same ID rule is used by tbSiteID_Leave and by the volume range check in
				// Verify.
				if ((site.Site.SiteID == 90) || ( site.Site.SiteID == 86))
					lblDefaultVolume.Text = "Default Pressure (0..300):";
				else
					lblDefaultVolume.Text = "Default Volume  (0..100):";
				// When the path is empty this yields just the folder; Verify treats that as no
				// file chosen.
				tbLongFileName.Text = Path.Combine(initialDirectory, site.LongFileName);
				// Cuts at the first dot, so "beat.wev" shows as "beat". A name starting with a dot
				// (index 0) is shown whole.
				int index = site.FileName.IndexOf( "." );
				if ( index > 0 )
				{
					tbShortFileName.Text = site.FileName.Substring( 0, index );
				}
				else
				{
					tbShortFileName.Text = site.FileName;
				}
				tbDefaultVolume.Text = site.DefaultVolume.ToString();
			}
			catch
			{
				Dispose();
				throw;
			}
        }

        public SiteForm()
		{
			try
			{
				InitializeComponent();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		#endregion
        #region Windows Forms Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #endregion
        #region Windows Forms Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.tbSiteID = new System.Windows.Forms.TextBox();
			this.lblSiteID = new System.Windows.Forms.Label();
			this.tbName = new System.Windows.Forms.TextBox();
			this.tbDefaultVolume = new System.Windows.Forms.TextBox();
			this.lblDefaultVolume = new System.Windows.Forms.Label();
			this.tbShortFileName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.btnChangeLongFileName = new System.Windows.Forms.Button();
			this.tbLongFileName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// tbSiteID
			// 
			this.tbSiteID.Location = new System.Drawing.Point(12, 71);
			this.tbSiteID.MaxLength = 2;
			this.tbSiteID.Name = "tbSiteID";
			this.tbSiteID.Size = new System.Drawing.Size(79, 20);
			this.tbSiteID.TabIndex = 2;
			this.tbSiteID.Leave += new System.EventHandler(this.tbSiteID_Leave);
			// 
			// lblSiteID
			// 
			this.lblSiteID.AutoSize = true;
			this.lblSiteID.Location = new System.Drawing.Point(9, 55);
			this.lblSiteID.Name = "lblSiteID";
			this.lblSiteID.Size = new System.Drawing.Size(42, 13);
			this.lblSiteID.TabIndex = 21;
			this.lblSiteID.Text = "Site ID:";
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point(12, 32);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(454, 20);
			this.tbName.TabIndex = 1;
			// 
			// tbDefaultVolume
			// 
			this.tbDefaultVolume.Location = new System.Drawing.Point(12, 188);
			this.tbDefaultVolume.MaxLength = 3;
			this.tbDefaultVolume.Name = "tbDefaultVolume";
			this.tbDefaultVolume.Size = new System.Drawing.Size(81, 20);
			this.tbDefaultVolume.TabIndex = 5;
			// 
			// lblDefaultVolume
			// 
			this.lblDefaultVolume.AutoSize = true;
			this.lblDefaultVolume.Location = new System.Drawing.Point(11, 172);
			this.lblDefaultVolume.Name = "lblDefaultVolume";
			this.lblDefaultVolume.Size = new System.Drawing.Size(82, 13);
			this.lblDefaultVolume.TabIndex = 18;
			this.lblDefaultVolume.Text = "Default Volume:";
			// 
			// tbShortFileName
			// 
			this.tbShortFileName.Location = new System.Drawing.Point(12, 149);
			this.tbShortFileName.MaxLength = 8;
			this.tbShortFileName.Name = "tbShortFileName";
			this.tbShortFileName.Size = new System.Drawing.Size(454, 20);
			this.tbShortFileName.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 133);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(0, 13);
			this.label2.TabIndex = 16;
			// 
			// btnChangeLongFileName
			// 
			this.btnChangeLongFileName.Location = new System.Drawing.Point(437, 110);
			this.btnChangeLongFileName.Name = "btnChangeLongFileName";
			this.btnChangeLongFileName.Size = new System.Drawing.Size(29, 20);
			this.btnChangeLongFileName.TabIndex = 3;
			this.btnChangeLongFileName.Text = "...";
			this.btnChangeLongFileName.UseVisualStyleBackColor = true;
			this.btnChangeLongFileName.Click += new System.EventHandler(this.btnChangeLongFileName_Click);
			// 
			// tbLongFileName
			// 
			this.tbLongFileName.Location = new System.Drawing.Point(12, 110);
			this.tbLongFileName.Name = "tbLongFileName";
			this.tbLongFileName.ReadOnly = true;
			this.tbLongFileName.Size = new System.Drawing.Size(419, 20);
			this.tbLongFileName.TabIndex = 14;
			this.tbLongFileName.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 94);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 13);
			this.label1.TabIndex = 13;
			this.label1.Text = "Source File:";
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Location = new System.Drawing.Point(9, 16);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(38, 13);
			this.lblName.TabIndex = 12;
			this.lblName.Text = "Name:";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(386, 248);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(305, 248);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// SiteForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(473, 283);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.tbSiteID);
			this.Controls.Add(this.lblSiteID);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.tbDefaultVolume);
			this.Controls.Add(this.lblDefaultVolume);
			this.Controls.Add(this.tbShortFileName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnChangeLongFileName);
			this.Controls.Add(this.tbLongFileName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SiteForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Site";
			this.Shown += new System.EventHandler(this.SiteForm_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#region Private methods
        #region Events

        private void SiteForm_Shown(object sender, EventArgs e)
		{
			tbName.Focus();
		}

		private void btnChangeLongFileName_Click(object sender, EventArgs e)
		{
			try
			{
				// Puts the process's current directory back after the file dialog closes.
				openFileDialog.RestoreDirectory = true;
				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					tbLongFileName.Text = openFileDialog.FileName;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show($"'btnChangeLongFileName_Click' in 'SiteForm' throws exception: {ex.Message}", cProgramName);
			}
		}

		/// <summary>
		/// Returns true, after showing a message, when the name cannot be used. In edit mode,
		/// changing the name or ID is refused if any set still holds a site with the original name,
		/// compared case-insensitively. The new name is then compared case-insensitively with every
		/// loose site; in edit mode a match at the edited site's own index is ignored.
		/// </summary>
		private bool FindDuplicateName()
		{
			// editing?
			if (_edit == true)
			{
				// is name new?
				if (tbName.Text != _site.Site.Name || tbSiteID.Text != _site.Site.SiteID.ToString())
				{
					// is this site already used by some sound(s)?
					foreach (Group group in _groups)
						foreach (Set set in group.Sets)
							foreach (SiteSound site in set.Sites)
								if (site.Site.Name.ToLower() == _site.Site.Name.ToLower())
								{
									MessageBox.Show("You cannot 'Edit' site because it is used by a sound", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return true;
								}
				}
			}

			bool ok = true;
			foreach(SiteSound site in _sites)
			{
				if (site.Site.Name.ToLower() == tbName.Text.ToLower())
				{
					if ((_edit == false))
					{
						ok = false; 
						break;
					}
					else if (_index != _sites.IndexOf(site))
					{
						ok = false;
						break;
					}
				}
			}
			if (!ok)
			{
				MessageBox.Show("Duplicate 'Name'", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each failing check shows one message and returns false. Accepted fields are written into
		/// NewSite as the checks go, so a failed call can leave NewSite partly updated. The single
		/// true result comes from the volume check at the end.
		/// </summary>
		private bool Verify()
		{
			if (FindDuplicateName() == true)
				return false;

			// check if name is there
			if (tbName.Text == "")
			{
				MessageBox.Show("Name' can not be empty", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			NewSite.Site.Name = tbName.Text;

			// check Site ID
			bool ok = true;
			int ID;
			// Empty or non-numeric text fails TryParse and gets the range message at once.
			if (int.TryParse(tbSiteID.Text, out ID) == true)
			{
				foreach (SiteSound site in _sites)
				{
					if (site.Site.SiteID == ID)
					{
						if ((_edit == false))
						{
							ok = false;
							break;
						}
						else if (_index != _sites.IndexOf(site))
						{
							ok = false;
							break;
						}
					}
				}
			}
			else
			{
				MessageBox.Show("'Site ID' must be a number between 0 and 99", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			if (!ok)
			{
				MessageBox.Show("Duplicate 'Site ID'", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}

			// Site ID must be <= 99 (0 is allowed)
			if (tbSiteID.Text == "" || ID < 0 || ID > 99)
			{
				MessageBox.Show("'Site ID' must be a number between 0 and 99", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			NewSite.Site.SiteID = ID;

			// source wev file
			ok = true;
			foreach (SiteSound sound in _allSounds)
			{
				if (sound.LongFileName.ToLower() == tbLongFileName.Text.ToLower())
				{
					if ((_edit == false))
					{
						ok = false;
						break;
					}
					else if (_index != _allSounds.IndexOf(sound))
					{
						ok = false;
						break;
					}
				}
			}
			if (!ok)
			{
				MessageBox.Show("Duplicate 'Source File'", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			// A path as long as the folder alone, such as the combined path of a site with an
			// empty source name, counts as no file chosen.
			if (tbLongFileName.Text.Length == openFileDialog.InitialDirectory.Length)
			{
				MessageBox.Show("'Source File' can not be empty", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			// The folder name must end at a separator, so a sibling folder whose name starts with
			// it does not pass; with no folder set (the default) any file passes.
			string folder = openFileDialog.InitialDirectory;
			if (!tbLongFileName.Text.StartsWith(folder == "" || folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar))
			{
				MessageBox.Show($"'Source File' must be in this folder: {openFileDialog.InitialDirectory}", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			NewSite.LongFileName = tbLongFileName.Text;

			// check file name format and existence
			ok = true;
			// Compared with the file name the site gets below: the short name with .ecg or .ecp
			// after a source file of that extension, else with .wev.
			string extension = Path.GetExtension(NewSite.LongFileName);
			string fileName = $"{tbShortFileName.Text}{(extension == ".ecg" || extension == ".ecp" ? extension : ".wev")}";
			// As with the name and ID checks, a match is ignored only in edit mode and only at the
			// edited site's own index.
			foreach (SiteSound sound in _allSounds)
			{
				if (sound.FileName.ToLower() == fileName.ToLower())
				{
					if ((_edit == false))
					{
						ok = false;
						break;
					}
					else if (_index != _allSounds.IndexOf(sound))
					{
						ok = false;
						break;
					}
				}
			}
			if (!ok)
			{
				string name = cProgramName;
				MessageBox.Show($"Duplicate '{name} File Name'", name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			// The empty check runs after the duplicate check, so an empty name that matches a file
			// name of just an extension reports a duplicate first.
			if (tbShortFileName.Text == "")
			{
				string name = cProgramName;
				MessageBox.Show($"'{name} File Name' can not be empty", name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			// The text box also limits input to 8 characters.
			if (tbShortFileName.Text.Length > 8)
			{
				string name = cProgramName;
				MessageBox.Show($"'{name} File Name' is longer than 8 characters", name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}

			// check for bad characters
			char[] badChars =
			{
				'\\','/',':','*','?', '"', '<', '>', '|', ' ', '.'
			};
			// Built only to list the rejected characters in the message.
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < badChars.Length; i++)
				sb.Append(badChars[i]);

			if (tbShortFileName.Text.IndexOfAny(badChars) != -1)
			{
				string name = cProgramName;
				MessageBox.Show($"Bad '{name} File Name' format. Do not include any of this characters: {sb}", name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}

			// is this an ecg waveform?
			if (Path.GetExtension(NewSite.LongFileName) == ".ecg")
				NewSite.FileName = $"{tbShortFileName.Text}.ecg";
			else if (Path.GetExtension(NewSite.LongFileName) == ".ecp")
				NewSite.FileName = $"{tbShortFileName.Text}.ecp";
			else
				NewSite.FileName = $"{tbShortFileName.Text}.wev";

			// check default volume
			int maxVal = 100;
			// Reads the ID stored at the Site ID check, so the range follows the accepted ID.
			if ((NewSite.Site.SiteID == 90) || (NewSite.Site.SiteID == 86))
				maxVal = 300;
			int volume;
			// With ID 90 the value "250" passes, but with ID 12 it fails. On success both
			// DefaultVolume and Volume get the same value.
			if (tbDefaultVolume.Text != "" && int.TryParse(tbDefaultVolume.Text, out volume) == true)
			{
				if (volume >= 0 && volume <= maxVal)
				{
					NewSite.DefaultVolume = volume;
					NewSite.Volume = volume;
					return true;
				}
			}
			// The {0} interpolates the literal 0, so the message reads "between 0 and 100" or
			// "between 0 and 300".
			MessageBox.Show($"'Default Volume' must be a number between {0} and {maxVal}", cProgramName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return false;
		}

		private void btnOK_Click(object sender, EventArgs e)
        {
	        if (!Verify())
                return;

            // The result is set only after Verify passes; Cancel's DialogResult is set in the
            // designer code.
            DialogResult = DialogResult.OK;

			Close();
		}

		#endregion

		/// <summary>
		/// Relabels the volume box when focus leaves the ID box. Text that is not a number gets a
		/// placeholder label until a number is entered.
		/// </summary>
		private void tbSiteID_Leave(object sender, EventArgs e)
		{
			if (int.TryParse(tbSiteID.Text, out int siteID) == true)
			{
				switch (siteID)
				{
					case 90:
					case 86:
						lblDefaultVolume.Text = "Default Pressure (0..300):";
						break;
					default:
						lblDefaultVolume.Text = "Default Volume (0..100):";
						break;
				}
			}
			else
			{
				lblDefaultVolume.Text = "Default ???:";
			}
		}
	}

		#endregion
}
#pragma warning restore 1591
