/*
 * Edits, for each device profile, a tree of groups, scenarios (Set) and site sounds, and writes it
 * back as XML. The constructor reads the shared site list and every profile's SimScope.xml into
 * combo box items. Choosing an item points _groups at that item's collection and rebuilds the
 * tree. Selecting a tree node fills the grid with that node's children, or fills the site panel
 * for a single sound. The Add, Edit and Remove buttons act on the level of the selected node,
 * changing the model object, its grid row and its tree node together, and SaveChanges writes every
 * profile's groups back on OK or Apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.IO;
using StanPatDevice;


namespace t1
{
    /// <summary>
    /// Each tree node carries its model object in Tag and uses the object's display name as its
    /// key, so renames and deletes find nodes by name. The grid rows carry the same objects in
    /// their Tag.
    /// </summary>
    public class SoundSetsManagement : Form
    {
		#region Members		

		/// <summary>
		/// Groups of the device selected in cbDevice. This is the same collection object as that
		/// item's groups, so edits here change what SaveChanges writes for that item.
		/// </summary>
		private Collection<Group> _groups;
        /// <summary>
        /// Site list read from Sites.xml; it is only passed on to SoundForm.
        /// </summary>
        private Collection<SiteSound> _sitesNameSound;
        /// <summary>
        /// Every sound of every profile, kept in step when sounds are added or replaced here and
        /// handed to SoundForm.
        /// </summary>
        private Collection<SiteSound> _library;
        private Collection<Collection<Group>> groupsCollection;
		/// <summary>
		/// Settings of the selected device. Its sourceFilesPath is joined with each sound's
		/// LongFileName for display and is given to SoundForm.
		/// </summary>
		private StanPatUserConfigSection _userSettings;

		private System.Windows.Forms.TextBox tbSoundID;
		private System.Windows.Forms.Label lblSoundID;
		/// <summary>
		/// Holds one CBObject per profile, each with its name, settings and groups.
		/// </summary>
		private System.Windows.Forms.ComboBox cbDevice;
		private System.Windows.Forms.Label lblDevice;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.TextBox tbDefaultVolume;
		private System.Windows.Forms.Label lblDefaultVolume;
		private System.Windows.Forms.TextBox tbShortFileName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbLongFileName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TreeView tvSounds;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.DataGridView dgvData;
		private System.Windows.Forms.Button btnRemove;
		/// <summary>
		/// The grid's only column; its header text changes to say which level is listed.
		/// </summary>
		private System.Windows.Forms.DataGridViewTextBoxColumn Data;
		private System.Windows.Forms.GroupBox gbSite;
		private System.ComponentModel.Container components = null;

		#endregion

		#region Private methods

		/// <summary>
		/// Used to store XML-object in file.
		/// </summary>
		/// <returns>Return true, if data is saved</returns>
		private bool SaveChanges()
		{
			// Stays true only if every device's file was written. A failure on one device is
			// reported and the loop goes on with the next device.
			bool bRet = true;

			// Every device's groups are written to its own folder, so edits made before switching
			// the device are saved too.
			foreach (CBObject device in cbDevice.Items)
			{
				// FileMode.Create replaces any existing SimScope.xml in that folder.
				FileStream fs = new FileStream(Path.Combine(device.userSettings.sourceFilesPath, "SimScope.xml"), FileMode.Create);
				System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Collection<Group>));

				try
				{
					// The whole group tree is written: each group with its sets and each set's sites.
					xs.Serialize(fs, device.groups);
				}
				catch (Exception ex)
				{
					MessageBox.Show(String.Format("'SaveChanges()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
					bRet = false;
				}
				finally
				{
					// Runs in finally so the file handle is released whether or not serialization
					// succeeded.
					fs.Close();
				}
			}

			return bRet;
		}




		/// <summary>
		/// Asks for a new name through TextForm, starting from an empty value and giving it the
		/// names currently listed in the grid. The entered text comes back through newValue, and
		/// the dialog result tells the caller whether to use it. Any exception is shown and
		/// reported as Cancel.
		/// </summary>
		private DialogResult AddText(string msg, ref string newValue)
		{
			try
			{
				Collection<string> others = new Collection<string>();
				for (int l = 0; l < dgvData.Rows.Count; l++)
				{
					others.Add(dgvData.Rows[l].Cells[0].Value.ToString());
				}

				TextForm f = new TextForm(others, "", false, msg);
				DialogResult res = f.ShowDialog();
				newValue = f.NewValue;

				return res;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'AddText()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
			}
			return DialogResult.Cancel;
		}

		/// <summary>
		/// Same as AddText, except TextForm starts with the current name and its edit flag set.
		/// </summary>
		private DialogResult EditText(string oldText, string msg, ref string newValue)
		{
			try
			{
				Collection<string> others = new Collection<string>();
				for (int l = 0; l < dgvData.Rows.Count; l++)
				{
					others.Add(dgvData.Rows[l].Cells[0].Value.ToString());
				}

				TextForm f = new TextForm(others, oldText, true, msg);
				DialogResult res = f.ShowDialog();
				newValue = f.NewValue;

				return res;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'EditText()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
				return DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Opens SoundForm in add mode on a blank SiteSound, passing the site list, current groups,
		/// source path, target set and library. The created sound is returned through newSite.
		/// </summary>
		private DialogResult AddSound(ref SiteSound newSite, Set selset)
		{
			SoundForm f = new SoundForm(this._sitesNameSound, this._groups, new SiteSound(), false, _userSettings.sourceFilesPath, selset, _library);

			try
			{
				DialogResult res = f.ShowDialog();
				newSite = f.NewSite;
				return res;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'AddSound()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
			}
			return DialogResult.Cancel;
		}

		/// <summary>
		/// Opens SoundForm in edit mode on oldSound. newSound receives the object the form
		/// produces, which the caller puts in place of oldSound.
		/// </summary>
		private DialogResult EditSound(SiteSound oldSound, ref SiteSound newSound, Set selset)
		{
			SoundForm f = new SoundForm(_sitesNameSound, _groups, oldSound, true, _userSettings.sourceFilesPath, selset, _library);

			try
			{
				DialogResult res = f.ShowDialog();
				newSound = f.NewSite;
				return res;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'EditSound()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
			}
			return DialogResult.Cancel;
		}


		/// <summary>
		/// Removes a sound from the set whose node is selected (level 2). The node's parent gives
		/// the group index, the node's position gives the set node, and that node's Tag is looked
		/// up in group.Sets. The tree node is then removed by the sound's name key and the selected
		/// grid row is dropped, so that row must be the one for site.
		/// </summary>
		private bool DeleteSite(SiteSound site)
		{
			try
			{
				int groupIndex = tvSounds.SelectedNode.Parent.Index;
				int index = tvSounds.Nodes[0].Nodes[groupIndex].Nodes.IndexOf(tvSounds.SelectedNode);

				Group selgroup = ((Group)tvSounds.Nodes[0].Nodes[groupIndex].Tag);
				int indSet = selgroup.Sets.IndexOf((Set)tvSounds.Nodes[0].Nodes[groupIndex].Nodes[index].Tag);
				selgroup.Sets[indSet].Sites.Remove(site);

				//remove from tree
				tvSounds.Nodes[0].Nodes[groupIndex].Nodes[index].Nodes.RemoveByKey(site.Site.Name);
				//remove from grid
				dgvData.Rows.RemoveAt(dgvData.SelectedRows[0].Index);

				// With no sounds left in the set there is nothing to edit or remove.
				if (tvSounds.Nodes[0].Nodes[groupIndex].Nodes[index].Nodes.Count == 0)
				{
					btnEdit.Enabled = false;
					btnRemove.Enabled = false;
				}

				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'DeleteSite()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
				return false;
			}
		}
		/// <summary>
		/// Removes a set from the group whose node is selected (level 1). It then removes the set's
		/// tree node by name key and the selected grid row.
		/// </summary>
		private bool DeleteScenario(Set set)
		{
			try
			{
				int groupIndex = tvSounds.Nodes[0].Nodes.IndexOf(tvSounds.SelectedNode);
				((Group)tvSounds.Nodes[0].Nodes[groupIndex].Tag).Sets.Remove(set);
				//remove from tree
				tvSounds.Nodes[0].Nodes[groupIndex].Nodes.RemoveByKey(set.Name);
				//remove from grid
				dgvData.Rows.RemoveAt(dgvData.SelectedRows[0].Index);

				if (tvSounds.Nodes[0].Nodes[groupIndex].Nodes.Count == 0)
				{
					btnEdit.Enabled = false;
					btnRemove.Enabled = false;
				}

				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'DeleteScenario()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
				return false;
			}

		}

		/// <summary>
		/// Called with the root selected. Removes the group from _groups, its tree node by name and
		/// its grid row, then reselects the root, also after a failure.
		/// </summary>
		private bool DeleteGroup(Group group)
		{
			try
			{
				_groups.Remove(group);
				//remove from tree
				tvSounds.Nodes[0].Nodes.RemoveByKey(group.Name);
				//remove from grid
				dgvData.Rows.RemoveAt(dgvData.SelectedRows[0].Index);

				tvSounds.SelectedNode = tvSounds.Nodes[0];

				if (_groups.Count == 0)
				{
					btnEdit.Enabled = false;
					btnRemove.Enabled = false;
				}

				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'DeleteGroup()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
				tvSounds.SelectedNode = tvSounds.Nodes[0];
				return false;
			}
		}

		/// <summary>
		/// Replaces the grid rows with one row per entry, each row's Tag holding the entry's
		/// object. It then switches the right side from the site panel to the grid and its three
		/// buttons. On an exception everything on that side is hidden and false is returned.
		/// </summary>
		private bool PopulateDataGrid(string header, DataGridObject[] data)
		{
			dgvData.Rows.Clear();
			Data.HeaderText = header;

			try
			{
				foreach (DataGridObject grObj in data)
				{
					// Rows.Add returns the new row's index, which is used to set that row's Tag.
					dgvData.Rows[dgvData.Rows.Add(new object[] { grObj.name })].Tag = grObj.obj;
				}

				gbSite.Visible = false;

				dgvData.Visible = true;
				btnRemove.Visible = true;
				btnEdit.Visible = true;
				btnAdd.Visible = true;

				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'PopulateDataGrid()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
				gbSite.Visible = false;
				dgvData.Visible = false;
				btnRemove.Visible = false;
				btnEdit.Visible = false;
				btnAdd.Visible = false;
			}
			return false;
		}




		/// <summary>
		/// Rebuilds the tree from _groups: a root node, groups at level 1, sets at level 2 and
		/// sounds at level 3. Each node gets its display name as both key and text and its model
		/// object as Tag. tvSounds_AfterSelect and the button handlers switch on these levels.
		/// </summary>
		private bool PopulateTreeView()
		{
			try
			{
				tvSounds.BeginUpdate();
				tvSounds.Nodes.Clear();
				tvSounds.Nodes.Add("Groups");
				int i = 0;

				foreach (Group group in _groups)
				{
					tvSounds.Nodes[0].Nodes.Add(group.Name, group.Name);
					// The counters i, j and k hold the index of the node just added, so its Tag
					// can be set.
					tvSounds.Nodes[0].Nodes[i].Tag = group;

					int j = 0;
					foreach (Set scenario in group.Sets)
					{
						tvSounds.Nodes[0].Nodes[i].Nodes.Add(scenario.Name, scenario.Name);
						tvSounds.Nodes[0].Nodes[i].Nodes[j].Tag = scenario;

						int k = 0;
						foreach (SiteSound site in scenario.Sites)
						{
							tvSounds.Nodes[0].Nodes[i].Nodes[j].Nodes.Add(site.Site.Name, site.Site.Name);
							tvSounds.Nodes[0].Nodes[i].Nodes[j].Nodes[k].Tag = site;

							k++;
						}

						j++;
					}

					i++;
				}

				tvSounds.EndUpdate();

				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'PopulateTreeView()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");
				return false;
			}
		}


		/// <summary>
		/// Lists all groups in the grid. Edit and Remove are enabled only when there is a group to
		/// act on.
		/// </summary>
		private bool PopulateGroups()
		{
			if (_groups.Count == 0)
			{
				btnEdit.Enabled = false;
				btnRemove.Enabled = false;
			}
			else
			{
				btnEdit.Enabled = true;
				btnRemove.Enabled = true;
			}

			int index = 0;
			DataGridObject[] objs = new DataGridObject[this._groups.Count];

			foreach (Group group in _groups)
			{
				objs[index] = new DataGridObject();
				objs[index].name = group.Name;
				objs[index].obj = group;
				index++;
			}

			return PopulateDataGrid("Groups", objs);
		}

		/// <summary>
		/// Lists a group's sets. A group with no sets shows an empty grid with Edit and Remove
		/// disabled, leaving only Add.
		/// </summary>
		private bool PopulateScenarios(Group group)
		{
			if (group.Sets.Count == 0)
			{
				btnEdit.Enabled = false;
				btnRemove.Enabled = false;
			}
			else
			{
				btnEdit.Enabled = true;
				btnRemove.Enabled = true;
			}

			int index = 0;
			DataGridObject[] objs = new DataGridObject[group.Sets.Count];

			foreach (Set scenario in group.Sets)
			{
				objs[index] = new DataGridObject();
				objs[index].name = scenario.Name;
				objs[index].obj = scenario;
				index++;
			}

			return PopulateDataGrid(String.Format("Scenarios for '{0}' Group:", group.Name), objs);
		}

		/// <summary>
		/// Lists a set's sounds by site name, enabling Edit and Remove only when the set has any.
		/// </summary>
		private bool PopulateSites(Set scenario)
		{
			if (scenario.Sites.Count == 0)
			{
				btnEdit.Enabled = false;
				btnRemove.Enabled = false;
			}
			else
			{
				btnEdit.Enabled = true;
				btnRemove.Enabled = true;
			}

			int index = 0;
			DataGridObject[] objs = new DataGridObject[scenario.Sites.Count];

			foreach (SiteSound site in scenario.Sites)
			{
				objs[index] = new DataGridObject();
				objs[index].name = site.Site.Name;
				objs[index].obj = site;
				index++;
			}

			return PopulateDataGrid(String.Format("Sites for '{0}' Scenario:", scenario.Name), objs);
		}

		/// <summary>
		/// Shows one sound in the read-only site panel in place of the grid, leaving only Edit
		/// visible.
		/// </summary>
		private bool PopulateSite(SiteSound site)
		{

			try
			{
				tbName.Text = site.Site.Name;
				// The file name is shown as a full path under the selected device's source folder.
				tbLongFileName.Text = Path.Combine(_userSettings.sourceFilesPath, site.LongFileName); ;
				// Puts the caret just before the last character so the end of a long path is in
				// view.
				tbLongFileName.SelectionStart = tbLongFileName.Text.Length - 1;
				tbLongFileName.SelectionLength = 0;
				tbSoundID.Text = site.SoundID;
				tbShortFileName.Text = site.FileName;
				tbDefaultVolume.Text = site.DefaultVolume.ToString();

				// Sites with SiteID 90 or 86 have their value labelled as a pressure from 0 to
				// 300. All other sites are labelled as a volume from 0 to 100.
				if (site.Site.SiteID != 90 && site.Site.SiteID != 86)
				{
					lblDefaultVolume.Text = "Default Volume (0..100):";
				}
				else
				{
					lblDefaultVolume.Text = "Default Pressure (0..300):";
				}

				dgvData.Visible = false;
				gbSite.Visible = true;

				btnRemove.Visible = false;
				btnEdit.Visible = true;
				btnAdd.Visible = false;

				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("'PopulateSite()' in 'SoundSetsManagement' throws exception: {0}", ex.Message), "SimScope");

				dgvData.Visible = false;
				gbSite.Visible = false;
				btnRemove.Visible = false;
				btnEdit.Visible = false;
				btnAdd.Visible = false;
			}

			return false;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Only builds the controls; no data is loaded.
		/// </summary>
		public SoundSetsManagement()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Loads the site names from Sites.xml and, for each profile, the groups of its
		/// SimScope.xml into a cbDevice item. _library holds every sound of every profile (the
		/// same objects as in the groups), so SoundForm can check a new or edited sound against
		/// all of them. The selected profile is shown first.
		/// </summary>
		public SoundSetsManagement(Collection<StanPatUserConfigSection> userSettingsCollection)
		{
			// Set to true only at the end of the try. If anything throws, the finally disposes the
			// form, and since there is no catch here the exception goes on to the caller.
			bool bRslt = false;
			try
			{
				InitializeComponent();

				using FileStream sitesStream = new FileStream(Path.Combine(StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath, "Sites.xml"), FileMode.Open);
				System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Collection<SiteSound>));
				_sitesNameSound = (Collection<SiteSound>)xs.Deserialize(sitesStream);
				sitesStream.Close();

				_library = new Collection<SiteSound>();
				xs = new System.Xml.Serialization.XmlSerializer(typeof(Collection<Group>));
				// Stays -1 until a profile marked selected is met; with none marked, the first
				// item is used.
				int selectedIndex = -1;

				foreach (StanPatUserConfigSection userSettings in userSettingsCollection)
				{
					CBObject device = new CBObject();
					device.name = userSettings.Name;
					device.userSettings = userSettings;

					using FileStream groupsStream = new FileStream(Path.Combine(userSettings.sourceFilesPath, "SimScope.xml"), FileMode.Open);
					// The same serializer is reused for each profile's file. The using declaration
					// closes the stream at the end of each loop pass.
					device.groups = (Collection<Group>)xs.Deserialize(groupsStream);
					groupsStream.Close();

					// Sounds are gathered group by group and set by set, so _library follows the
					// order in the files.
					foreach (Group group in device.groups)
						foreach (Set set in group.Sets)
							foreach (SiteSound site in set.Sites)
								_library.Add(site);

					// The first selected profile is the current one, as in Form1_Load.
					if (selectedIndex < 0 && userSettings.selected)
						selectedIndex = cbDevice.Items.Count;

					cbDevice.Items.Add(device);
				}

				if (selectedIndex < 0)
					selectedIndex = 0;
				// Items are shown by their name field.
				cbDevice.DisplayMember = "name";

				// Selecting the item loads its groups into the tree (cbDevice_SelectedIndexChanged);
				// selecting the root then lists them in the grid. Both are done once the controls
				// exist, so the selection events are raised.
				Load += delegate
				{
					cbDevice.SelectedIndex = selectedIndex;
					tvSounds.SelectedNode = tvSounds.Nodes[0];
				};

				bRslt = true;
			}
			finally
			{
				if (!bRslt)
					Dispose(true);
			}
		}

		#endregion

		#region Designer

		/// <summary>
		/// Disposes the component container when there is one, then the form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the controls, places them and wires their events. dgvData and gbSite share the
		/// same location and are switched by visibility. OK is the accept button, and Cancel, whose
		/// DialogResult is Cancel, is the cancel button.
		/// </summary>
		private void InitializeComponent()
		{
			this.tvSounds = new System.Windows.Forms.TreeView();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.dgvData = new System.Windows.Forms.DataGridView();
			this.Data = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.btnRemove = new System.Windows.Forms.Button();
			this.gbSite = new System.Windows.Forms.GroupBox();
			this.tbSoundID = new System.Windows.Forms.TextBox();
			this.lblSoundID = new System.Windows.Forms.Label();
			this.tbName = new System.Windows.Forms.TextBox();
			this.tbDefaultVolume = new System.Windows.Forms.TextBox();
			this.lblDefaultVolume = new System.Windows.Forms.Label();
			this.tbShortFileName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbLongFileName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.cbDevice = new System.Windows.Forms.ComboBox();
			this.lblDevice = new System.Windows.Forms.Label();
			this.btnApply = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.dgvData)).BeginInit();
			this.gbSite.SuspendLayout();
			this.SuspendLayout();
			// 
			// tvSounds
			// 
			this.tvSounds.HideSelection = false;
			this.tvSounds.Location = new System.Drawing.Point(12, 52);
			this.tvSounds.Name = "tvSounds";
			this.tvSounds.Size = new System.Drawing.Size(324, 406);
			this.tvSounds.TabIndex = 0;
			this.tvSounds.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSounds_AfterSelect);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(593, 464);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(755, 464);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dgvData
			// 
			this.dgvData.AllowUserToAddRows = false;
			this.dgvData.AllowUserToDeleteRows = false;
			this.dgvData.AllowUserToResizeColumns = false;
			this.dgvData.AllowUserToResizeRows = false;
			this.dgvData.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dgvData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Data});
			this.dgvData.Location = new System.Drawing.Point(357, 52);
			this.dgvData.MultiSelect = false;
			this.dgvData.Name = "dgvData";
			this.dgvData.ReadOnly = true;
			this.dgvData.RowHeadersVisible = false;
			this.dgvData.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.dgvData.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgvData.Size = new System.Drawing.Size(472, 348);
			this.dgvData.TabIndex = 6;
			// 
			// Data
			// 
			this.Data.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.Data.HeaderText = "Header";
			this.Data.Name = "Data";
			this.Data.ReadOnly = true;
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(519, 420);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(75, 23);
			this.btnRemove.TabIndex = 8;
			this.btnRemove.Text = "Remove";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// gbSite
			// 
			this.gbSite.Controls.Add(this.tbSoundID);
			this.gbSite.Controls.Add(this.lblSoundID);
			this.gbSite.Controls.Add(this.tbName);
			this.gbSite.Controls.Add(this.tbDefaultVolume);
			this.gbSite.Controls.Add(this.lblDefaultVolume);
			this.gbSite.Controls.Add(this.tbShortFileName);
			this.gbSite.Controls.Add(this.label2);
			this.gbSite.Controls.Add(this.tbLongFileName);
			this.gbSite.Controls.Add(this.label1);
			this.gbSite.Controls.Add(this.lblName);
			this.gbSite.Location = new System.Drawing.Point(357, 52);
			this.gbSite.Name = "gbSite";
			this.gbSite.Size = new System.Drawing.Size(472, 230);
			this.gbSite.TabIndex = 10;
			this.gbSite.TabStop = false;
			this.gbSite.Text = "Site";
			// 
			// tbSoundID
			// 
			this.tbSoundID.Location = new System.Drawing.Point(9, 82);
			this.tbSoundID.Name = "tbSoundID";
			this.tbSoundID.ReadOnly = true;
			this.tbSoundID.Size = new System.Drawing.Size(100, 20);
			this.tbSoundID.TabIndex = 11;
			// 
			// lblSoundID
			// 
			this.lblSoundID.AutoSize = true;
			this.lblSoundID.Location = new System.Drawing.Point(9, 66);
			this.lblSoundID.Name = "lblSoundID";
			this.lblSoundID.Size = new System.Drawing.Size(55, 13);
			this.lblSoundID.TabIndex = 10;
			this.lblSoundID.Text = "Sound ID:";
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point(9, 43);
			this.tbName.Name = "tbName";
			this.tbName.ReadOnly = true;
			this.tbName.Size = new System.Drawing.Size(457, 20);
			this.tbName.TabIndex = 9;
			// 
			// tbDefaultVolume
			// 
			this.tbDefaultVolume.Location = new System.Drawing.Point(11, 200);
			this.tbDefaultVolume.MaxLength = 3;
			this.tbDefaultVolume.Name = "tbDefaultVolume";
			this.tbDefaultVolume.ReadOnly = true;
			this.tbDefaultVolume.Size = new System.Drawing.Size(81, 20);
			this.tbDefaultVolume.TabIndex = 8;
			// 
			// lblDefaultVolume
			// 
			this.lblDefaultVolume.AutoSize = true;
			this.lblDefaultVolume.Location = new System.Drawing.Point(8, 184);
			this.lblDefaultVolume.Name = "lblDefaultVolume";
			this.lblDefaultVolume.Size = new System.Drawing.Size(82, 13);
			this.lblDefaultVolume.TabIndex = 7;
			this.lblDefaultVolume.Text = "Default Volume:";
			// 
			// tbShortFileName
			// 
			this.tbShortFileName.Location = new System.Drawing.Point(9, 161);
			this.tbShortFileName.MaxLength = 8;
			this.tbShortFileName.Name = "tbShortFileName";
			this.tbShortFileName.ReadOnly = true;
			this.tbShortFileName.Size = new System.Drawing.Size(454, 20);
			this.tbShortFileName.TabIndex = 6;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 145);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(94, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Device File Name:";
			// 
			// tbLongFileName
			// 
			this.tbLongFileName.Location = new System.Drawing.Point(9, 122);
			this.tbLongFileName.Name = "tbLongFileName";
			this.tbLongFileName.ReadOnly = true;
			this.tbLongFileName.Size = new System.Drawing.Size(454, 20);
			this.tbLongFileName.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 106);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(99, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Source File (*.wav):";
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Location = new System.Drawing.Point(6, 27);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(59, 13);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "Site Name:";
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(438, 420);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(75, 23);
			this.btnAdd.TabIndex = 11;
			this.btnAdd.Text = "Add";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.Location = new System.Drawing.Point(357, 420);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(75, 23);
			this.btnEdit.TabIndex = 12;
			this.btnEdit.Text = "Edit";
			this.btnEdit.UseVisualStyleBackColor = true;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// cbDevice
			// 
			this.cbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDevice.FormattingEnabled = true;
			this.cbDevice.Location = new System.Drawing.Point(12, 25);
			this.cbDevice.Name = "cbDevice";
			this.cbDevice.Size = new System.Drawing.Size(324, 21);
			this.cbDevice.TabIndex = 13;
			this.cbDevice.SelectedIndexChanged += new System.EventHandler(this.cbDevice_SelectedIndexChanged);
			// 
			// lblDevice
			// 
			this.lblDevice.AutoSize = true;
			this.lblDevice.Location = new System.Drawing.Point(12, 9);
			this.lblDevice.Name = "lblDevice";
			this.lblDevice.Size = new System.Drawing.Size(44, 13);
			this.lblDevice.TabIndex = 14;
			this.lblDevice.Text = "Device:";
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(674, 464);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(75, 23);
			this.btnApply.TabIndex = 15;
			this.btnApply.Text = "Apply";
			this.btnApply.UseVisualStyleBackColor = true;
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Location = new System.Drawing.Point(357, 457);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(472, 1);
			this.panel1.TabIndex = 16;
			// 
			// SoundSetsManagement
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(842, 499);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.lblDevice);
			this.Controls.Add(this.cbDevice);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.gbSite);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.dgvData);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tvSounds);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SoundSetsManagement";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Sounds Management";
			((System.ComponentModel.ISupportInitialize)(this.dgvData)).EndInit();
			this.gbSite.ResumeLayout(false);
			this.gbSite.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region Events

		private void tvSounds_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// The node level picks what the right side shows: 0 all groups, 1 a group's sets, 2 a
			// set's sounds, 3 one sound's details.
			switch (e.Node.Level)
			{
				case 0: PopulateGroups(); break;
				case 1: PopulateScenarios((Group)e.Node.Tag); break;
				case 2: PopulateSites((Set)e.Node.Tag); break;
				case 3: PopulateSite((SiteSound)e.Node.Tag); break;
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The dialog stays open when saving fails, after the error message has been shown.
			if (SaveChanges())
				Close();
		}

		/// <summary>
		/// The grid lists the children of the selected node, so level 0 removes a group, level 1 a
		/// set and level 2 a sound, each only after OK in a warning box. At level 3 the Remove
		/// button is hidden and no case applies.
		/// </summary>
		private void btnRemove_Click(object sender, EventArgs e)
		{
			switch (tvSounds.SelectedNode.Level)
			{
				case 0:
					//Group was selected to be deleted
					if (MessageBox.Show(String.Format("Are you sure you want to delete '{0}' group with all Scenarios?", ((Group)dgvData.SelectedRows[0].Tag).Name), "SimScope", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
					{
						DeleteGroup((Group)dgvData.SelectedRows[0].Tag);
					}
					break;

				case 1:
					//Scenario was selected to be deleted
					if (MessageBox.Show(String.Format("Are you sure you want to delete '{0}' scenario with all Sites?", ((Set)dgvData.SelectedRows[0].Tag).Name), "SimScope", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
					{
						DeleteScenario((Set)dgvData.SelectedRows[0].Tag);
					}
					break;

				case 2:
					//Site was selected to be deleted
					if (MessageBox.Show(String.Format("Are you sure you want to delete '{0}' Site?", ((SiteSound)dgvData.SelectedRows[0].Tag).Site.Name), "SimScope", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
					{
						DeleteSite((SiteSound)dgvData.SelectedRows[0].Tag);
					}
					break;
			}

		}

		/// <summary>
		/// Renames the selected grid row's group or set through EditText, or replaces a sound
		/// through EditSound. Level 3 edits the sound shown in the site panel.
		/// </summary>
		private void btnEdit_Click(object sender, EventArgs e)
		{
			string newValue = null;

			SiteSound siteSound = null;

			switch (tvSounds.SelectedNode.Level)
			{
				case 0:

					if (EditText(dgvData.SelectedRows[0].Cells[0].Value.ToString(), "Group", ref newValue) == DialogResult.OK)
					{

						// The group is renamed in place, so the same object stays in _groups.
						Group editgrp = ((Group)this.dgvData.SelectedRows[0].Tag);

						string oldVal = editgrp.Name;

						editgrp.Name = newValue;
						this.dgvData.SelectedRows[0].Cells[0].Value = newValue;
						this.dgvData.SelectedRows[0].Tag = editgrp;

						this.tvSounds.BeginUpdate();
						// The node is found by its old key. Tag and Text are set first and Name
						// last, because once Name changes the old key no longer finds the node.
						this.tvSounds.Nodes[0].Nodes[this.tvSounds.Nodes[0].Nodes.IndexOfKey(oldVal)].Tag = editgrp;
						this.tvSounds.Nodes[0].Nodes[this.tvSounds.Nodes[0].Nodes.IndexOfKey(oldVal)].Text = newValue;
						this.tvSounds.Nodes[0].Nodes[this.tvSounds.Nodes[0].Nodes.IndexOfKey(oldVal)].Name = newValue;
						this.tvSounds.SelectedNode = this.tvSounds.Nodes[0];
						this.tvSounds.EndUpdate();

					}

					break;

				case 1:

					if (EditText(dgvData.SelectedRows[0].Cells[0].Value.ToString(), "Scenario", ref newValue) == DialogResult.OK)
					{

						Set editset = ((Set)dgvData.SelectedRows[0].Tag);
						string oldVal = editset.Name;

						editset.Name = newValue;
						dgvData.SelectedRows[0].Cells[0].Value = newValue;
						dgvData.SelectedRows[0].Tag = editset;


						tvSounds.BeginUpdate();

						// The selected node is the group, so its position under the root gives the
						// group index.
						int groupIndex = tvSounds.Nodes[0].Nodes.IndexOf(tvSounds.SelectedNode);

						// As for groups, the key is changed last, after Tag and Text are set
						// through the old key.
						tvSounds.Nodes[0].Nodes[groupIndex].Nodes[tvSounds.Nodes[0].Nodes[groupIndex].Nodes.IndexOfKey(oldVal)].Tag = editset;
						tvSounds.Nodes[0].Nodes[groupIndex].Nodes[tvSounds.Nodes[0].Nodes[groupIndex].Nodes.IndexOfKey(oldVal)].Text = newValue;
						tvSounds.Nodes[0].Nodes[groupIndex].Nodes[tvSounds.Nodes[0].Nodes[groupIndex].Nodes.IndexOfKey(oldVal)].Name = newValue;
						tvSounds.SelectedNode = tvSounds.Nodes[0].Nodes[groupIndex];

						tvSounds.EndUpdate();
					}
					break;

				case 2:

					// At level 2 the selected node is a set. Its parent's index and its own
					// position lead to the Set object in the group.
					int iGrpIndx = tvSounds.SelectedNode.Parent.Index;
					Group group = ((Group)tvSounds.Nodes[0].Nodes[iGrpIndx].Tag);
					int index = tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes.IndexOf(tvSounds.SelectedNode);
					int indSet = group.Sets.IndexOf((Set)tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes[index].Tag);
					Set selset = group.Sets[indSet];

					if (EditSound((SiteSound)dgvData.SelectedRows[0].Tag, ref siteSound, selset) == DialogResult.OK)
					{
						string oldVal = ((SiteSound)dgvData.SelectedRows[0].Tag).Site.Name;

						// The edited sound is a new object. The old one is removed and the new one
						// appended, so it moves to the end of the set's list and of _library,
						// while its tree node keeps its place.
						selset.Sites.Remove((SiteSound)dgvData.SelectedRows[0].Tag);
						selset.Sites.Add(siteSound);
						_library.Remove((SiteSound)dgvData.SelectedRows[0].Tag);
						_library.Add(siteSound);
						dgvData.SelectedRows[0].Cells[0].Value = siteSound.Site.Name;
						dgvData.SelectedRows[0].Tag = siteSound;

						this.tvSounds.BeginUpdate();
						tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes[index].Nodes[tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes[index].Nodes.IndexOfKey(oldVal)].Tag = siteSound;
						this.tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes[index].Nodes[tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes[index].Nodes.IndexOfKey(oldVal)].Text = siteSound.Site.Name;
						this.tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes[index].Nodes[tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes[index].Nodes.IndexOfKey(oldVal)].Name = siteSound.Site.Name;
						this.tvSounds.SelectedNode = tvSounds.Nodes[0].Nodes[iGrpIndx].Nodes[index];
						this.tvSounds.EndUpdate();
					}

					break;

				case 3:

					// At level 3 the selected node is a sound, so its parent is the set and its
					// grandparent the group.
					int groupIndex2 = tvSounds.SelectedNode.Parent.Parent.Index;
					Group group2 = ((Group)tvSounds.Nodes[0].Nodes[groupIndex2].Tag);
					int index2 = tvSounds.Nodes[0].Nodes[groupIndex2].Nodes.IndexOf(tvSounds.SelectedNode.Parent);
					int indSet2 = group2.Sets.IndexOf((Set)tvSounds.Nodes[0].Nodes[groupIndex2].Nodes[index2].Tag);
					Set selset2 = group2.Sets[indSet2];

					if (EditSound((SiteSound)tvSounds.SelectedNode.Tag, ref siteSound, selset2) == DialogResult.OK)
					{
						string oldVal = ((SiteSound)tvSounds.SelectedNode.Tag).Site.Name;
						// The node's position is kept so the same node can be reselected after its
						// key and text change.
						int idx = tvSounds.SelectedNode.Index;

						selset2.Sites.Remove((SiteSound)tvSounds.SelectedNode.Tag);
						selset2.Sites.Add(siteSound);
						_library.Remove((SiteSound)tvSounds.SelectedNode.Tag);
						_library.Add(siteSound);
						// Refreshes the site panel with the new sound's values.
						PopulateSite(siteSound);

						this.tvSounds.BeginUpdate();
						tvSounds.Nodes[0].Nodes[groupIndex2].Nodes[index2].Nodes[tvSounds.Nodes[0].Nodes[groupIndex2].Nodes[index2].Nodes.IndexOfKey(oldVal)].Tag = siteSound;
						this.tvSounds.Nodes[0].Nodes[groupIndex2].Nodes[index2].Nodes[tvSounds.Nodes[0].Nodes[groupIndex2].Nodes[index2].Nodes.IndexOfKey(oldVal)].Text = siteSound.Site.Name;
						this.tvSounds.Nodes[0].Nodes[groupIndex2].Nodes[index2].Nodes[tvSounds.Nodes[0].Nodes[groupIndex2].Nodes[index2].Nodes.IndexOfKey(oldVal)].Name = siteSound.Site.Name;
						this.tvSounds.SelectedNode = tvSounds.Nodes[0].Nodes[groupIndex2].Nodes[index2].Nodes[idx];
						this.tvSounds.EndUpdate();

					}

					break;
			}
		}


		/// <summary>
		/// Adds a child to the selected node: a group at level 0, a set at level 1, a sound at
		/// level 2. Model, grid and tree are updated together, and Edit and Remove are enabled
		/// because the list is no longer empty. At level 3 Add is hidden and no case applies.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			SiteSound siteSound = null;

			string newValue = null;

			switch (tvSounds.SelectedNode.Level)
			{
				case 0:

					if (AddText("Group", ref newValue) == DialogResult.OK)
					{
						Group grp = new Group(newValue);
						_groups.Add(grp);
						dgvData.Rows[dgvData.Rows.Add(new object[] { newValue })].Tag = grp;
						this.tvSounds.BeginUpdate();
						// Nodes.Add returns the new node, whose Tag is set in the same statement.
						// Its key is the new name, which later lookups use.
						tvSounds.Nodes[0].Nodes.Add(newValue, newValue).Tag = grp;
						this.tvSounds.EndUpdate();

						btnEdit.Enabled = true;
						btnRemove.Enabled = true;
					}
					break;

				case 1:	//Add Scenario

					if (AddText("Scenario", ref newValue) == DialogResult.OK)
					{
						// The selected node is the group that receives the new set.
						int parentIndex = tvSounds.Nodes[0].Nodes.IndexOf(tvSounds.SelectedNode);
						Set newset = new Set(newValue);

						((Group)tvSounds.Nodes[0].Nodes[parentIndex].Tag).Sets.Add(newset);
						dgvData.Rows[dgvData.Rows.Add(new object[] { newValue })].Tag = newset;
						this.tvSounds.BeginUpdate();
						tvSounds.Nodes[0].Nodes[parentIndex].Nodes.Add(newValue, newValue).Tag = newset;
						this.tvSounds.EndUpdate();
						btnEdit.Enabled = true;
						btnRemove.Enabled = true;
					}
					break;

				case 2:

					// Finds the selected set as btnEdit_Click does, then appends the new sound to
					// it and to _library.
					int groupIndex = tvSounds.SelectedNode.Parent.Index;
					Group group = ((Group)tvSounds.Nodes[0].Nodes[groupIndex].Tag);
					int index = tvSounds.Nodes[0].Nodes[groupIndex].Nodes.IndexOf(tvSounds.SelectedNode);
					int indSet = group.Sets.IndexOf((Set)tvSounds.Nodes[0].Nodes[groupIndex].Nodes[index].Tag);
					Set selset = group.Sets[indSet];

					if (AddSound(ref siteSound, selset) == DialogResult.OK)
					{
						selset.Sites.Add(siteSound);
						_library.Add(siteSound);
						dgvData.Rows[dgvData.Rows.Add(new object[] { siteSound.Site.Name })].Tag = siteSound;

						this.tvSounds.BeginUpdate();

						tvSounds.Nodes[0].Nodes[groupIndex].Nodes[index].Nodes.Add
							(siteSound.Site.Name, siteSound.Site.Name).Tag = siteSound;

						this.tvSounds.EndUpdate();

						btnEdit.Enabled = true;
						btnRemove.Enabled = true;
					}

					break;
			}

		}

        /// <summary>
        /// Saves every device without closing. SaveChanges has already shown any error, so its
        /// result is not used.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            SaveChanges();
        }

        private void cbDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching device replaces both the settings and the group collection being edited.
            // Unsaved edits to the previous device's groups stay in that device's collection
            // object, which SaveChanges writes with the others.
            _userSettings = new StanPatUserConfigSection(((CBObject)cbDevice.SelectedItem).userSettings);
            // Unlike _userSettings, which is a new object built from the item's settings, _groups
            // is the item's own collection, so edits land in the item.
            _groups = ((CBObject)cbDevice.SelectedItem).groups;
            // The site panel is hidden and the tree is rebuilt from the new device's groups.
            gbSite.Visible = false;

            PopulateTreeView();
            this.tvSounds.Focus();
        }

        //====================================================
        private class DataGridObject
        {
            /// <summary>
            /// Text shown in the grid's column.
            /// </summary>
            public string name;
            /// <summary>
            /// The Group, Set or SiteSound stored as the row's Tag.
            /// </summary>
            public object obj;
        }

        #endregion
    }
}
