/*
 * Shows the site sounds stored in Sites.xml as a dialog where they can be added, edited and
 * removed. The main constructor reads Sites.xml from the shared sites path and merges the groups
 * from every user setting's SimScope.xml. It turns each site's file name into a full path and
 * fills the tree. Each tree node is keyed and labelled by site name and holds its SiteSound in
 * Tag, and selecting a node fills the read-only fields. Changes stay in memory until OK or Apply
 * calls SaveChanges, which writes relative names back to Sites.xml and then restores the full
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using StanPatDevice;

namespace t1
{
    public class SitesManagement : Form
    {
        #region Data Members

        private TextBox tbSiteID;
        private Label lblSiteID;
        private GroupBox gbSites;
        private Button btnAdd;
        private Button btnEdit;
        private Button btnApply;

        /// <summary>
        /// Each entry supplies a sourceFilesPath whose SimScope.xml adds groups; the sites folder
        /// itself always comes from the static AppUserConfigSection, not from these entries.
        /// </summary>
        private Collection<StanPatUserConfigSection> _userSettingsCollection;
        /// <summary>
        /// While the dialog is open every LongFileName here holds a full path under the sites
        /// folder; tree node Tags point at these same objects, and SaveChanges serializes this
        /// list.
        /// </summary>
        private Collection<SiteSound> _sitesNameSound;
        /// <summary>
        /// Groups from all SimScope.xml files appended in settings order with no merging of
        /// duplicates; used to block deleting sites still in use and handed to SiteForm.
        /// </summary>
        private Collection<Group> _groups;
        private GroupBox gbSite;
        private TextBox tbDefaultVolume;
        private Label lblDefaultVolume;
        private TextBox tbShortFileName;
        private Label label2;
        private TextBox tbLongFileName;
        private Label label1;
        private Label lblName;
        private Button btnRemove;
        private TreeView tvSounds;
        private Button btnCancel;
        private Button btnOK;
        private TextBox tbName;

        #endregion

        #region Constructors

        /// <summary>
        /// If any step throws, such as a missing file, bad XML or an empty settings collection at
        /// index 0, bRslt stays false, the finally disposes the half-built form, and the exception
        /// still reaches the caller.
        /// </summary>
        public SitesManagement(Collection<StanPatUserConfigSection> UserSettingsCollection)
        {
            bool bRslt = false;
            try
            {
                InitializeComponent();

                this._userSettingsCollection = UserSettingsCollection;

                // Load Sites.xml
                StanPatUserConfigSection userSetting = UserSettingsCollection[0];
                using FileStream sitesStream = new FileStream(Path.Combine(StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath, "Sites.xml"), FileMode.Open);
                // The serializer expects the whole file to be one serialized
                // Collection<SiteSound>.
                var serializer = new XmlSerializer(typeof(Collection<SiteSound>));
                this._sitesNameSound = (Collection<SiteSound>)serializer.Deserialize(sitesStream);
                sitesStream.Close();

                // Load groups
                this._groups = new Collection<Group>();
                // Every setting must have a SimScope.xml in its sourceFilesPath; FileMode.Open
                // throws if one is missing, which aborts the whole dialog.
                foreach (var userSetting1 in this._userSettingsCollection)
                {
                    using FileStream groupsStream = new FileStream(Path.Combine(userSetting1.sourceFilesPath, "SimScope.xml"), FileMode.Open);
                    serializer = new XmlSerializer(typeof(Collection<Group>));
                    Collection<Group> groups = (Collection<Group>)serializer.Deserialize(groupsStream);
                    groupsStream.Close();

                    foreach (var group in groups)
                        this._groups.Add(group);
                }

                // Stored names are relative to the sites folder, so with folder P and stored name
                // a.wav the field becomes P plus separator plus a.wav; Path.Combine returns a
                // rooted name unchanged.
                foreach (SiteSound site in this._sitesNameSound)
                    site.LongFileName = Path.Combine(StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath, site.LongFileName);

                // Runs last because it needs both the loaded sites and the full paths; selecting
                // the first node fills the fields.
                this.PopulateTreeView();
                bRslt = true;
            }
            finally
            {
                if (!bRslt)
                    Dispose(true);
            }
        }
        /// <summary>
        /// Builds only the controls; the collections stay unset, so the load, edit and save paths
        /// need the other constructor.
        /// </summary>
        public SitesManagement()
        {
            bool bRslt = false;
            try
            {
                InitializeComponent();
                bRslt = true;
            }
            finally
            {
                if (!bRslt)
                    Dispose(true);
            }
        }

        #endregion

        /// <summary>
        /// Returns false only when serialization fails; the strip and restore loops run outside the
        /// try, so their exceptions reach the caller.
        /// </summary>
        private bool SaveChanges()
        {
            bool bRslt = true;

            {
                foreach (SiteSound site in this._sitesNameSound)
                {
                    // Undoes the constructor's join: P plus separator plus a.wav loses P.Length +
                    // 1 characters and becomes a.wav again. Names outside P, or any name when P is
                    // empty, are written unchanged.
                    if (StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath != "" && site.LongFileName.StartsWith(StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath + Path.DirectorySeparatorChar) == true)
                        site.LongFileName = site.LongFileName.Substring(StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath.Length + 1);
                }

            
                var temp = this._userSettingsCollection[0];
                // FileMode.Create empties an existing Sites.xml before anything is written to it.
                FileStream fs = new FileStream(Path.Combine(StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath, "Sites.xml"), FileMode.Create);
                XmlSerializer xs = new XmlSerializer(typeof(Collection<SiteSound>));

                try
                {
                    // On failure the message is shown and false stops btnOK_Click from closing, so
                    // the user can retry.
                    xs.Serialize(fs, this._sitesNameSound);
                }
                catch (Exception exc)
                {
                    MessageBox.Show(string.Format("'SaveChanges()' in 'SitesManagement' throws exception: {0}", exc.Message), "SimScope");
                    bRslt = false;
                }
                finally
                {
                    fs.Close();
                }

                // The sites stay with full paths in the dialog, as loaded, after they are saved.
                foreach (SiteSound site in this._sitesNameSound)
                    site.LongFileName = Path.Combine(StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath, site.LongFileName);
            }

            return bRslt;
        }
        /// <summary>
        /// Scans every set of every loaded group and compares names ignoring case. The first match
        /// shows a warning and returns false without touching the list or the tree.
        /// </summary>
        private bool DeleteSite(SiteSound site)
        {
            bool bRslt = true;
            try
            {
                foreach (Group group in this._groups)
                {
                    foreach (StanPatDevice.Set set in group.Sets)
                    {
                        foreach (SiteSound site1 in set.Sites)
                        {
                            if (site1.Site.Name.ToLower() == site.Site.Name.ToLower())
                            {
                                MessageBox.Show("You cannot delete this site because it is used by a sound", "SimScope");
                                return false;
                            }
                        }
                    }
                }

                this._sitesNameSound.Remove(site);
                // The node key is the site name, so RemoveByKey drops the first node with that
                // name.
                this.tvSounds.Nodes.RemoveByKey(site.Site.Name);

                // With no sites left nothing can be selected, so the fields are cleared and Edit
                // and Remove are disabled until btnAdd_Click enables them again.
                if (this.tvSounds.Nodes.Count == 0)
                {
                    this.btnEdit.Enabled = false;
                    this.btnRemove.Enabled = false;
                    this.tbName.Text = "";
                    this.tbSiteID.Text = "";
                    this.tbLongFileName.Text = "";
                    this.tbShortFileName.Text = "";
                    this.tbDefaultVolume.Text = "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("'DeleteSite()' in 'SitesManagement' throws exception: {0}", ex.Message), "SimScope");
                bRslt = false;
            }

            return bRslt;
        }
        /// <summary>
        /// Copies one site into the read-only fields; it is called from AfterSelect and after an
        /// edit.
        /// </summary>
        private bool PopulateSite(SiteSound site)
        {
            bool bRslt = false;
            try
            {
                this.tbName.Text = site.Site.Name;
                this.tbSiteID.Text = site.Site.SiteID.ToString();
                // Site IDs 90 and 86 label the value as a pressure from 0 to 300; every other ID
                // labels it as a volume from 0 to 100.
                if(site.Site.SiteID != 90 && site.Site.SiteID != 86)
                    this.lblDefaultVolume.Text = "Default Volume (0..100):";
                else
                    this.lblDefaultVolume.Text = "Default Pressure (0..300):";

                this.tbLongFileName.Text = site.LongFileName;
                this.tbShortFileName.Text = site.FileName;
                this.tbDefaultVolume.Text = site.DefaultVolume.ToString();

                bRslt = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("'PopulateSite()' throws exception: {0}", ex.Message), "SimScope");
                bRslt = false;
            }

            return bRslt;
        }
        /// <summary>
        /// Rebuilds the tree from the collection in list order; BeginUpdate and EndUpdate bracket
        /// the batch.
        /// </summary>
        private bool PopulateTreeView()
        {
            bool bRslt = false;
            try
            {
                this.tvSounds.BeginUpdate();
                this.tvSounds.Nodes.Clear();

                // i follows the index of the node just added; because Nodes was cleared first,
                // node i matches list element i.
                int i = 0;
                foreach (SiteSound site in this._sitesNameSound)
                {
                    this.tvSounds.Nodes.Add(site.Site.Name, site.Site.Name);
                    this.tvSounds.Nodes[i].Tag = site;
                    i++;
                }

                if (this.tvSounds.Nodes.Count != 0)
                {
                    // Setting SelectedNode raises AfterSelect, which calls PopulateSite for that
                    // site.
                    this.tvSounds.SelectedNode = this.tvSounds.Nodes[0];
                }
                else
                {
                    this.tbName.Text = "";
                    this.tbSiteID.Text = "";
                    this.tbLongFileName.Text = "";
                    this.tbShortFileName.Text = "";
                    this.tbDefaultVolume.Text = "";
                    this.btnEdit.Enabled = false;
                    this.btnRemove.Enabled = false;
                }

                this.tvSounds.Focus();
                this.tvSounds.EndUpdate();
                bRslt = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("'PopulateTreeView()' throws exception: {0}", ex.Message), "SimScope");
                bRslt = false;
            }

            return bRslt;
        }

        /// <summary>
        /// Every node's Tag is a SiteSound, set in PopulateTreeView, btnEdit_Click and
        /// btnAdd_Click.
        /// </summary>
        private void tvSounds_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.PopulateSite((SiteSound)e.Node.Tag);
        }
        /// <summary>
        /// Needs a selected node; Remove is disabled whenever the tree becomes empty.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(string.Format("Are you sure you want to delete '{0}' site?", ((SiteSound)tvSounds.SelectedNode.Tag).Site.Name), "SimScope",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                this.DeleteSite((SiteSound)tvSounds.SelectedNode.Tag);
        }
        /// <summary>
        /// Opens SiteForm in edit mode with the full list, the groups and the sites folder. On OK
        /// the old object is removed and NewSite is appended, so in Sites.xml the edited site moves
        /// to the end while its node keeps its place.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            SiteForm siteForm;
            string oldKey = null;
            SiteSound selectedSite;

            selectedSite = (SiteSound) this.tvSounds.SelectedNode.Tag;

            var temp = this._userSettingsCollection[0];
            siteForm = new SiteForm(this._sitesNameSound, selectedSite, true, StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath, this._groups);

            try
            {
                if (siteForm.ShowDialog() == DialogResult.OK)
                {
                    oldKey = ((SiteSound)this.tvSounds.SelectedNode.Tag).Site.Name;

                    this._sitesNameSound.Remove(selectedSite);
                    this._sitesNameSound.Add(siteForm.NewSite);

                    this.tvSounds.BeginUpdate();
                    // Each of the three lookups still finds the node by oldKey, which is why Name
                    // is renamed last.
                    this.tvSounds.Nodes[this.tvSounds.Nodes.IndexOfKey(oldKey)].Tag = siteForm.NewSite;
                    this.tvSounds.Nodes[this.tvSounds.Nodes.IndexOfKey(oldKey)].Text = siteForm.NewSite.Site.Name;
                    this.tvSounds.Nodes[this.tvSounds.Nodes.IndexOfKey(oldKey)].Name = siteForm.NewSite.Site.Name;
                    this.tvSounds.SelectedNode = this.tvSounds.Nodes[this.tvSounds.Nodes.IndexOfKey(siteForm.NewSite.Site.Name)];
                    this.tvSounds.EndUpdate();

                    // The selected node is the same node as before, so the fields are refreshed
                    // directly with the new values.
                    this.PopulateSite(siteForm.NewSite);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(string.Format("'btnEdit_Click()' in 'SitesManagement' throws exception: {0}", exc.Message), "SimScope");
            }
        }
        /// <summary>
        /// Opens SiteForm in add mode with a fresh SiteSound; nothing changes unless it returns OK.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            SiteForm siteForm;

            var temp = this._userSettingsCollection[0];
            siteForm = new SiteForm(this._sitesNameSound, new SiteSound(), false, StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath, this._groups);
            try
            {
                if (siteForm.ShowDialog() == DialogResult.OK)
                {
                    this._sitesNameSound.Add(siteForm.NewSite);

                    this.tvSounds.BeginUpdate();
                    // IndexOf finds NewSite itself, so the Tag is that same object, and the new
                    // node sits last, matching its place in the list.
                    this.tvSounds.Nodes.Add(siteForm.NewSite.Site.Name, siteForm.NewSite.Site.Name).Tag = this._sitesNameSound[this._sitesNameSound.IndexOf(siteForm.NewSite)];
                    this.tvSounds.SelectedNode = this.tvSounds.Nodes[this.tvSounds.Nodes.IndexOfKey(siteForm.NewSite.Site.Name)];
                    this.tvSounds.EndUpdate();

                    // Re-enabled because the tree may have been empty before this add.
                    this.btnEdit.Enabled = true;
                    this.btnRemove.Enabled = true;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(string.Format("'btnAdd_Click()' in 'SitesManagement' throws exception: {0}", exc.Message), "SimScope");
            }
        }
        /// <summary>
        /// Closes only after a successful save, so a failed write leaves the dialog open with the
        /// edits intact.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.SaveChanges())
                this.Close();
        }
        /// <summary>
        /// Closes without saving; only what an earlier Apply wrote to Sites.xml is kept.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        /// <summary>
        /// The result is ignored because SaveChanges has already shown any error.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            this.SaveChanges();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// All site fields are read-only and change only through PopulateSite; site ID is limited
        /// to 3 characters and the device file name to 8.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbSite = new System.Windows.Forms.GroupBox();
            this.btnEdit = new System.Windows.Forms.Button();
            this.tbSiteID = new System.Windows.Forms.TextBox();
            this.lblSiteID = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.tbDefaultVolume = new System.Windows.Forms.TextBox();
            this.lblDefaultVolume = new System.Windows.Forms.Label();
            this.btnRemove = new System.Windows.Forms.Button();
            this.tbShortFileName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbLongFileName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.tvSounds = new System.Windows.Forms.TreeView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.gbSites = new System.Windows.Forms.GroupBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.gbSite.SuspendLayout();
            this.gbSites.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbSite
            // 
            this.gbSite.Controls.Add(this.btnEdit);
            this.gbSite.Controls.Add(this.tbSiteID);
            this.gbSite.Controls.Add(this.lblSiteID);
            this.gbSite.Controls.Add(this.tbName);
            this.gbSite.Controls.Add(this.tbDefaultVolume);
            this.gbSite.Controls.Add(this.lblDefaultVolume);
            this.gbSite.Controls.Add(this.btnRemove);
            this.gbSite.Controls.Add(this.tbShortFileName);
            this.gbSite.Controls.Add(this.label2);
            this.gbSite.Controls.Add(this.tbLongFileName);
            this.gbSite.Controls.Add(this.label1);
            this.gbSite.Controls.Add(this.lblName);
            this.gbSite.Location = new System.Drawing.Point(357, 10);
            this.gbSite.Name = "gbSite";
            this.gbSite.Size = new System.Drawing.Size(472, 406);
            this.gbSite.TabIndex = 14;
            this.gbSite.TabStop = false;
            this.gbSite.Text = "Site";
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(12, 368);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(75, 23);
            this.btnEdit.TabIndex = 19;
            this.btnEdit.Text = "Edit";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // tbSiteID
            // 
            this.tbSiteID.Location = new System.Drawing.Point(12, 82);
            this.tbSiteID.MaxLength = 3;
            this.tbSiteID.Name = "tbSiteID";
            this.tbSiteID.ReadOnly = true;
            this.tbSiteID.Size = new System.Drawing.Size(79, 20);
            this.tbSiteID.TabIndex = 11;
            // 
            // lblSiteID
            // 
            this.lblSiteID.AutoSize = true;
            this.lblSiteID.Location = new System.Drawing.Point(9, 66);
            this.lblSiteID.Name = "lblSiteID";
            this.lblSiteID.Size = new System.Drawing.Size(42, 13);
            this.lblSiteID.TabIndex = 10;
            this.lblSiteID.Text = "Site ID:";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(12, 43);
            this.tbName.Name = "tbName";
            this.tbName.ReadOnly = true;
            this.tbName.Size = new System.Drawing.Size(454, 20);
            this.tbName.TabIndex = 9;
            // 
            // tbDefaultVolume
            // 
            this.tbDefaultVolume.Location = new System.Drawing.Point(12, 199);
            this.tbDefaultVolume.MaxLength = 3;
            this.tbDefaultVolume.Name = "tbDefaultVolume";
            this.tbDefaultVolume.ReadOnly = true;
            this.tbDefaultVolume.Size = new System.Drawing.Size(81, 20);
            this.tbDefaultVolume.TabIndex = 8;
            // 
            // lblDefaultVolume
            // 
            this.lblDefaultVolume.AutoSize = true;
            this.lblDefaultVolume.Location = new System.Drawing.Point(11, 183);
            this.lblDefaultVolume.Name = "lblDefaultVolume";
            this.lblDefaultVolume.Size = new System.Drawing.Size(82, 13);
            this.lblDefaultVolume.TabIndex = 7;
            this.lblDefaultVolume.Text = "Default Volume:";
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(93, 368);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 13;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // tbShortFileName
            // 
            this.tbShortFileName.Location = new System.Drawing.Point(12, 160);
            this.tbShortFileName.MaxLength = 8;
            this.tbShortFileName.Name = "tbShortFileName";
            this.tbShortFileName.ReadOnly = true;
            this.tbShortFileName.Size = new System.Drawing.Size(454, 20);
            this.tbShortFileName.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 144);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(94, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Device File Name:";
            // 
            // tbLongFileName
            // 
            this.tbLongFileName.Location = new System.Drawing.Point(12, 121);
            this.tbLongFileName.Name = "tbLongFileName";
            this.tbLongFileName.ReadOnly = true;
            this.tbLongFileName.Size = new System.Drawing.Size(454, 20);
            this.tbLongFileName.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 105);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Source File:";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(6, 27);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(38, 13);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Name:";
            // 
            // tvSounds
            // 
            this.tvSounds.HideSelection = false;
            this.tvSounds.Location = new System.Drawing.Point(6, 19);
            this.tvSounds.Name = "tvSounds";
            this.tvSounds.Size = new System.Drawing.Size(312, 331);
            this.tvSounds.TabIndex = 11;
            this.tvSounds.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSounds_AfterSelect);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(748, 422);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(586, 422);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 15;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // gbSites
            // 
            this.gbSites.Controls.Add(this.btnAdd);
            this.gbSites.Controls.Add(this.tvSounds);
            this.gbSites.Location = new System.Drawing.Point(12, 12);
            this.gbSites.Name = "gbSites";
            this.gbSites.Size = new System.Drawing.Size(324, 404);
            this.gbSites.TabIndex = 18;
            this.gbSites.TabStop = false;
            this.gbSites.Text = "Sites";
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(6, 366);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 12;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(667, 422);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 21;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // SitesManagement
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(842, 458);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.gbSites);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gbSite);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SitesManagement";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sites Management";
            this.gbSite.ResumeLayout(false);
            this.gbSite.PerformLayout();
            this.gbSites.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
