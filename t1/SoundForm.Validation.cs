/*
 * Validates the fields of a modal dialog that adds or edits one sound record, and writes the
 * accepted values into NewSite. The OK handler checks the site selection, the sound ID (through
 * IsUnique), the source file, the short file name, the default volume and some site-specific
 * rules, in that order. It stops at the first failure with a message and leaves the dialog open.
 * Only a full pass sets DialogResult to OK and closes the form. Duplicate checks scan _library and
 * skip the entry at _index when _edit is set. NewSite is filled in step by step as checks pass, so
 * a failed attempt can leave it partly updated.
 */
#pragma warning disable 1591

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Windows.Forms;

using Encryption;
using StanPatDevice;

namespace t1
{
    public partial class SoundForm : Form
    {
        private SiteSound _site;
        /// <summary>
        /// Existing sound records that every duplicate check (sound ID, source file, short file
        /// name) compares against.
        /// </summary>
        private Collection<SiteSound> _library;
        private Collection<Group> _groups;
        /// <summary>
        /// When true, the record at _index in _library is the one being edited, so matching its own
        /// values does not count as a duplicate.
        /// </summary>
        private Boolean _edit;
        private Collection<SiteSound> _sites;
        /// <summary>
        /// Passed to Module1.ValidateECGFileName for site 95.
        /// </summary>
        private Set _selset;
        private Int32 _index;

        /// <summary>
        /// Returns true only if rsid passes every rule below, and as a side effect stores it in
        /// NewSite.SoundID. With throwMessage false it fails silently, which is how the random
        /// generator uses it.
        /// </summary>
        public Boolean IsUnique(String rsid, Boolean throwMessage)
        {
            Boolean lsid_unique_flag;
            try
            {
                if (rsid.Length == 0)
                {
                    if (throwMessage)
                    {
                        MessageBox.Show("'Sound ID' can not be empty",
                            "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return false;
                }
                // Exactly three characters are required, so "12" and "1234" both fail here.
                if (rsid.Length != 3)
                {
                    if (throwMessage)
                    {
                        MessageBox.Show("'Sound ID' must have 3 characters",
                            "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return false;
                }
                // Only the first character is range-checked: codes 49..56 are '1'..'8'. So "3AB"
                // (51) passes, "9AB" (57) and "0AB" (48) fail the inner test, and "A12" fails
                // Char.IsDigit.
                Char lfirst_char = Convert.ToChar(rsid.Substring(0, 1));
                if (Char.IsDigit(lfirst_char))
                {
                    Int32 lfc_value = (Int32)lfirst_char;
                    if ((lfc_value >= 49) && (lfc_value <= 56))
                    {// first character is between 1 and 8
                        lsid_unique_flag = true;
                        foreach (SiteSound ssite in _library)
                        {
                            if (ssite.SoundID == rsid)
                            {
                                // The same ID at position _index is the record itself during an
                                // edit and is allowed; in add mode any match fails.
                                if (!_edit || _index != _library.IndexOf(ssite))
                                {
                                    lsid_unique_flag = false;
                                    break;
                                }
                            }
                        }
                        if (!lsid_unique_flag)
                        {
                            if (throwMessage)
                            {
                                MessageBox.Show("'Sound ID' is not unique",
                                    "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            return false;
                        }
                        if (rsid.Substring(0, 1) == "v")
                        {
                            if (throwMessage)
                            {
                                MessageBox.Show("'Sound ID' can not start with 'v'",
                                    "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            return false;
                        }
                        if (rsid.Length > 3)
                        {
                            if (throwMessage)
                            {
                                MessageBox.Show("'Sound ID' is longer than 3 characters",
                                    "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            return false;
                        }
                        Char[] lbad_chars = new Char[]
						{
							'\\',
							'/',
							':',
							'*',
							'?',
							'"',
							'<',
							'>',
							'|',
							' ',
							'.'
						};
                        // The characters are joined only so the message can show them.
                        StringBuilder lbad_chars_text = new StringBuilder();
                        for (Int32 i = 0; i < lbad_chars.Length; i++)
                        {
                            lbad_chars_text.Append(lbad_chars[i]);
                        }
                        // Catches IDs such as "1A." or "1 B", whose first character is valid but
                        // whose rest is not.
                        if (rsid.IndexOfAny(lbad_chars) != -1)
                        {
                            if (throwMessage)
                            {
                                MessageBox.Show(string.Format("Bad Sound ID. Do not include any of this characters: {0}", lbad_chars_text), 
                                    "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            return false;
                        }
                        // Written before returning true, so even the silent calls from
                        // btnGenerateRandomSoundID_Click overwrite NewSite.SoundID with each
                        // accepted candidate.
                        NewSite.SoundID = rsid;
                        return true;
                    }
                    else
                    {
                        if (throwMessage)
                        {
                            MessageBox.Show("'Sound ID' must start with a number between 1 and 8",
                                "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        return false;
                    }
                }
                else
                {
                    if (throwMessage)
                    {
                        MessageBox.Show("'Sound ID' must start with a number between 1 and 8",
                            "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example rsid or _library being null, makes the ID count as
                // invalid instead of escaping the handler.
                if (throwMessage)
                {
                    MessageBox.Show(String.Format("'IsUnique()' throws exception: {0}", ex.Message),
                        "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }
        }

        /// <summary>
        /// InitializeComponent builds the controls and attaches the click and selection handlers
        /// defined in this file.
        /// </summary>
        public SoundForm()
        {
            InitializeComponent();
        }
		
		/// <summary>
		/// Disposes the designer container if one was created; it is called from Dispose(true).
		/// </summary>
		private void ReleaseComponents()
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}

		private void btnChangeLongFileName_Click(Object sender, EventArgs e)
		{
            try
            {
                // Restore previously selected directory
                this.openFileDialog.RestoreDirectory = true;
                // The full chosen path replaces the read-only text box only on OK; cancelling
                // keeps the previous value.
                if (this.openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.tbLongFileName.Text = this.openFileDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("'btnChangeLongFileName_Click()' in 'SoundFrom' throws exception: {0}", ex.Message),
                    "SimScope");
            }
		}
		
		private void btnOK_Click(Object sender, EventArgs e)
		{
			if (this.cbName.SelectedItem == null)
			{
                MessageBox.Show("Please select a 'Site Name'",
                    "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
            // The site name and ID are copied into NewSite.Site before any other check, so NewSite
            // and its Site must already exist when the dialog opens.
            this.NewSite.Site.Name = ((SiteC)this.cbName.SelectedItem).Name;
            this.NewSite.Site.SiteID = ((SiteC)this.cbName.SelectedItem).SiteID;
			if (this.IsUnique(this.tbSoundID.Text, true))
			{
                Boolean isUnique = true;
				foreach (SiteSound siteSound in this._library)
				{
					// Stored LongFileName values are relative to the dialog's initial folder, so
					// they are rebuilt into full paths and compared without regard to case.
					if (Path.Combine(this.openFileDialog.InitialDirectory, siteSound.LongFileName).ToLower() == this.tbLongFileName.Text.ToLower())
					{
                        if (!this._edit || this._index != this._library.IndexOf(siteSound))
						{
                            isUnique = false;
							break;
						}
					}
				}
				if (!isUnique)
				{
                    MessageBox.Show("Duplicate 'Source File'",
                        "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else if (this.tbLongFileName.Text.Length == this.openFileDialog.InitialDirectory.Length)
				{
                    MessageBox.Show("'Source File' can not be empty",
                        "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				// The folder name must end at the separator, so a sibling folder whose name
				// starts with it does not pass.
				else if (!this.tbLongFileName.Text.StartsWith(this.openFileDialog.InitialDirectory + Path.DirectorySeparatorChar))
				{
					MessageBox.Show(String.Format("'Source File' must be in this folder: {0}", 
                        this.openFileDialog.InitialDirectory),
                        "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else
				{
					// Keeps only the part after the folder and its separator. With folder "Src"
					// and text "Src\a.wav", the substring starts at index 4 and yields "a.wav".
					this.NewSite.LongFileName = this.tbLongFileName.Text.Substring(this.openFileDialog.InitialDirectory.Length + 1);
					Boolean isUniqueFileName = true;
					foreach (SiteSound siteSound in this._library)
					{
						// Stored file names carry the ".wev" extension, so the typed short name
						// gets it appended before a case-insensitive comparison.
						if (siteSound.FileName.ToLower() == String.Format("{0}.wev", this.tbShortFileName.Text.ToLower()) && (!this._edit || this._index != this._library.IndexOf(siteSound)))
						{
						    isUniqueFileName = false;
							break;
						}
					}
					if (!isUniqueFileName)
					{
                        String lAppNameStr = "SimScope";
						MessageBox.Show(String.Format("Duplicate '{0} File Name'", lAppNameStr),
                            lAppNameStr, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					else if (this.tbShortFileName.Text == "")
                    {
                        String lAppNameStr = "SimScope";
                        MessageBox.Show(String.Format("'{0} File Name' can not be empty", lAppNameStr),
                            lAppNameStr, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					else if (this.tbShortFileName.Text.Length > 8)
					{
                        String lAppNameStr = "SimScope";
                        MessageBox.Show(String.Format("'{0} File Name' is longer than 8 characters", lAppNameStr),
                            lAppNameStr, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					else
					{
						Char[] lbad_chars = new Char[]
						{
							'\\',
							'/',
							':',
							'*',
							'?',
							'"',
							'<',
							'>',
							'|',
							' ',
							'.'
						};
						StringBuilder lbad_chars_text = new StringBuilder();
						for (Int32 i = 0; i < lbad_chars.Length; i++)
						{
							lbad_chars_text.Append(lbad_chars[i]);
						}
						if (this.tbShortFileName.Text.IndexOfAny(lbad_chars) != -1)
						{
							MessageBox.Show(String.Format("Bad File Name format. Do not include any of this characters: {0}", 
                                lbad_chars_text),
                                "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
						else
						{
							this.NewSite.FileName = String.Format("{0}.wev", this.tbShortFileName.Text);
							// Site IDs 90 and 86 allow up to 300, matching the label text set in
							// cbName_SelectedIndexChanged. All others allow up to 100, and both
							// bounds are inclusive.
							Int32 maxDefaultVolume = 100;
							if (this.NewSite.Site.SiteID == 90 || this.NewSite.Site.SiteID == 86)
							{
								maxDefaultVolume = 300;
							}
                            Int32 lvalue = 0;
							// An empty text, non-numeric text, negative value or value above the
							// limit all lead to the range message. For example, "150" fails for
							// site 5 but passes for site 90.
							if (this.tbDefaultVolume.Text != "" && Int32.TryParse(this.tbDefaultVolume.Text, out lvalue) && lvalue >= 0 && lvalue <= maxDefaultVolume)
							{
								this.NewSite.DefaultVolume = lvalue;
								this.NewSite.Volume = lvalue;
								// This check only runs when the source folder path ends with the
								// "SimScope_Bionic Hybrid Simulator" / "Source Files" pair and the
								// site ID is 5 to 8. A non-empty result is a warning the user can
								// accept with OK or abort with Cancel.
								if (this.openFileDialog.InitialDirectory.EndsWith(Path.Combine(string.Format(@"SimScope_{0}", "Bionic Hybrid Simulator"), "Source Files")) && ((this.NewSite.Site.SiteID == 5 || this.NewSite.Site.SiteID == 6 || this.NewSite.Site.SiteID == 7 || this.NewSite.Site.SiteID == 8)))
								{
                                    String lcheck_message = Module1.ValidateSimScopeLungSound(this.NewSite);
									if (!String.IsNullOrEmpty(lcheck_message) && (MessageBox.Show(lcheck_message,
                                        "SimScope", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel))
									{
										return;
									}
								}
								// A MessageBox with only an OK button returns OK, so a missing
								// "R0" suffix (case-sensitive) always shows the message and keeps
								// the dialog open.
								if (this.NewSite.Site.SiteID == 19 && !this.tbShortFileName.Text.EndsWith("R0") && MessageBox.Show("Short File Name must end with R0",
                                    "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation) == DialogResult.OK)
								{
									return;
								}
								if (this.NewSite.Site.SiteID == 20 && !this.tbShortFileName.Text.EndsWith("L0") && MessageBox.Show("Short File Name must end with L0",
                                    "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation) == DialogResult.OK)
								{
									return;
								}
								// Same accept-or-cancel pattern as the lung sound check, with the
								// selection set passed in as well.
								if (this.NewSite.Site.SiteID == 95)
								{
                                    String lcheck_message = Module1.ValidateECGFileName(this.NewSite, this._selset);
									if (!String.IsNullOrEmpty(lcheck_message) && MessageBox.Show(lcheck_message,
                                        "SimScope", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
									{
										return;
									}
								}
								// Only now does the dialog close with OK, after NewSite has been
								// fully populated.
								base.DialogResult = DialogResult.OK;
								base.Close();
							}
							else
							{
								MessageBox.Show(String.Format("'Default Volume' must be a number between {0} and {1}", 
                                    0, maxDefaultVolume),
                                    "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							}
						}
					}
				}
			}
		}

		private void btnGenerateRandomSoundID_Click(object sender, EventArgs e)
		{
			String lnew_soundid = null;
			// Repeats until IsUnique accepts a candidate, so the loop ends only when a generated
			// ID passes every rule.
			do
			{
				lnew_soundid = XTEAEncryption.GenerateRandomSoundID();
			}
			while (!this.IsUnique(lnew_soundid, false));
			this.tbSoundID.Text = lnew_soundid;
		}

		private void cbName_SelectedIndexChanged(Object sender, EventArgs e)
		{
			ComboBox cbSender = (ComboBox)sender;
			SiteC selectedSite = (SiteC)cbSender.SelectedItem;
			// The labels mirror the rules btnOK_Click enforces for the chosen site ID: the volume
			// limit for 90 and 86, and the required suffix for 19 and 20.
			if (selectedSite.SiteID != 90 && selectedSite.SiteID != 86)
			{
				this.lblDefaultVolume.Text = "Default Volume (0..100):";
			}
			else
			{
				this.lblDefaultVolume.Text = "Default Pressure (0..300):";
			}
			if (selectedSite.SiteID == 19)
			{
				this.label2.Text = "Short File Name. Maximum 8 characters and must end with R0.";
			}
            else if (selectedSite.SiteID == 20)
			{
				this.label2.Text = "Short File Name. Maximum 8 characters and must end with L0.";
			}
			else
			{
				this.label2.Text = "Short File Name. Maximum 8 characters.";
			}
		}
    }
}


#pragma warning restore 1591
