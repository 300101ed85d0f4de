/*
 * Lets a user move scenario sets between an Available tree and a Selected tree, each a three-level
 * hierarchy of library, group and set. The constructor reads one library per config section from a
 * SimScope.xml file and drops every set already in the selected libraries, matched by library,
 * group and set name. It then prunes groups and libraries left empty and fills both TreeViews.
 * Each node's Tag holds the library, group or set object it shows, and the add and remove handlers
 * read those tags to move one set between AvailableGroups and SelectedGroups, changing the trees
 * to match. Save closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace t1
{
    public class BuySoundsForm : Form
    {
        /// <summary>
        /// Model behind tvAvailableScenarios. btnAdd_Click and btnRemove_Click edit its
        /// stethoscopeLibrary collection in step with the tree nodes.
        /// </summary>
        public StanPatDevice.SoundLibrary AvailableGroups;
        /// <summary>
        /// Model behind tvSelectedScenarios, kept in step with that tree the same way as
        /// AvailableGroups.
        /// </summary>
        public StanPatDevice.SoundLibrary SelectedGroups;
        /// <summary>
        /// Rebuilds the tree from scratch: one root node per library that has groups, a child per
        /// group and a grandchild per set. Each node is keyed and labelled by Name and tagged with
        /// its object. The handlers depend on this depth layout: 0 is library, 1 is group, 2 is
        /// set.
        /// </summary>
        private bool PopulateTreeView(TreeView tv, Collection<StanPatDevice.StethoscopeLibrary> libraries)
        {
            bool result = false;
            // BeginUpdate suspends repainting while the nodes are added; the finally block always
            // pairs it with EndUpdate, even when an exception passes to the caller.
            tv.BeginUpdate();
            tv.Nodes.Clear();
            try
            {
                if (libraries != null)
                {
                    int groupCount = 0;
                    foreach (StanPatDevice.StethoscopeLibrary sl in libraries)
                    {
                        // Libraries with no groups get no node. That is why groupCount counts
                        // added roots rather than libraries, so tv.Nodes[groupCount] is always the
                        // node just added.
                        if (sl.groups.Count == 0)
                            continue;

                        string slKey = sl.Name;
                        tv.Nodes.Add(slKey, slKey);
                        tv.Nodes[groupCount].Tag = sl;

                        // The counters index the nodes just added, since each level starts empty
                        // after Clear. For example, the second group of the first shown library is
                        // at Nodes[0].Nodes[1].
                        int groupSetCount = 0;
                        foreach (StanPatDevice.Group gr in sl.groups)
                        {
                            tv.Nodes[groupCount].Nodes.Add(gr.Name, gr.Name);
                            tv.Nodes[groupCount].Nodes[groupSetCount].Tag = gr;

                            int setCount = 0;
                            foreach (StanPatDevice.Set set in gr.Sets)
                            {
                                tv.Nodes[groupCount].Nodes[groupSetCount].Nodes.Add(set.Name, set.Name);
                                tv.Nodes[groupCount].Nodes[groupSetCount].Nodes[setCount].Tag = set;
                                setCount++;
                            }
                            groupSetCount++;
                        }
                        groupCount++;
                    }
                }
                // Only reached when every node was added; an exception skips this and propagates
                // after EndUpdate.
                result = true;
            }
            finally
            {
                tv.EndUpdate();
            }
            return result;
        }

        private bool PopulateTreeView(TreeView tv, Collection<StanPatDevice.Group> group)
        {
            return true;
        }

        /// <summary>
        /// Adds one library per config section, named after the section and holding the groups read
        /// from SimScope.xml in its sourceFilesPath. With FileMode.Open a missing file throws, and
        /// the exception leaves the constructor. An empty section collection adds nothing.
        /// </summary>
        private void GetAllAvailableScenarios(Collection<StanPatDevice.StethoscopeLibrary> availableLibrary, Collection<StanPatUserConfigSection> userSettingsCollection)
        {
            foreach (StanPatUserConfigSection userSettings in userSettingsCollection)
            {
                // The stream is also closed when Deserialize throws.
                using FileStream stream = new FileStream(Path.Combine(userSettings.sourceFilesPath, "SimScope.xml"), FileMode.Open);
                // The file must hold an XML-serialized Collection of Group; each group's Sets come
                // from that file.
                Collection<StanPatDevice.Group> AvilableGroup = new XmlSerializer(typeof(Collection<StanPatDevice.Group>)).Deserialize(stream) as Collection<StanPatDevice.Group>;
                stream.Close();
                StanPatDevice.StethoscopeLibrary tmpAvilablelibrary = new StanPatDevice.StethoscopeLibrary();
                tmpAvilablelibrary.Name = userSettings.Name;
                tmpAvilablelibrary.groups = AvilableGroup;
                availableLibrary.Add(tmpAvilablelibrary);
            }
        }

        /// <summary>
        /// serialNumber only affects the caption of the selected box; null selects the upload
        /// caption.
        /// </summary>
        public BuySoundsForm(Collection<StanPatUserConfigSection> userSettingsCollection, Collection<StanPatDevice.StethoscopeLibrary> selectedLibrary, string serialNumber)
        {

            InitializeComponent();

            // Built fresh from disk here, so the pruning below edits only this collection and not
            // selectedLibrary.
            Collection<StanPatDevice.StethoscopeLibrary> avilablelibrary = new Collection<StanPatDevice.StethoscopeLibrary>();
            GetAllAvailableScenarios(avilablelibrary, userSettingsCollection);

            // For each selected set, removes the first available set with the same name in a group
            // and library of the same names. For example, if Selected has A/G/s1 and Available has
            // A/G/{s1,s2}, Available keeps A/G/{s2}.
            foreach (StanPatDevice.StethoscopeLibrary libSelected in selectedLibrary)
            {
                foreach (StanPatDevice.Group groupSel in libSelected.groups)
                {
                    foreach (StanPatDevice.StethoscopeLibrary libAvilable in avilablelibrary)
                    {
                        if (libSelected.Name == libAvilable.Name)
                        {
                            foreach (StanPatDevice.Group groupAva in libAvilable.groups)
                            {
                                if (groupSel.Name == groupAva.Name)
                                {
                                    foreach (StanPatDevice.Set setSel in groupSel.Sets)
                                    {
                                        foreach (StanPatDevice.Set setAva in groupAva.Sets)
                                        {
                                            if (setSel.Name == setAva.Name)
                                            {
                                                // The break right after Remove stops enumerating
                                                // groupAva.Sets, since continuing over a collection
                                                // changed mid-loop would throw.
                                                groupAva.Sets.Remove(setAva);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each pass removes at most one empty group per library and then breaks out of that
            // enumeration. The do loop repeats until a full pass removes nothing.
            bool done;

            do
            {
                done = true;
                foreach (StanPatDevice.StethoscopeLibrary lib in avilablelibrary)
                {
                    foreach (StanPatDevice.Group gr in lib.groups)
                    {
                        if (gr.Sets.Count == 0)
                        {
                            lib.groups.Remove(gr);
                            done = false;
                            break;
                        }
                    }
                }
            }
            while (done == false);

            // Runs after the group pruning so that libraries emptied by it are also caught. It
            // removes one empty library per pass and restarts, for the same enumeration reason.
            do
            {
                done = true;
                foreach (StanPatDevice.StethoscopeLibrary lib in avilablelibrary)
                {
                    if (lib.groups.Count == 0)
                    {
                        avilablelibrary.Remove(lib);
                        done = false;
                        break;
                    }
                }
            }
            while (done == false);

            // The tooltips go in components, so they are disposed with the form.
            components = new Container();
            ToolTip toolTip1 = new ToolTip(components);
            toolTip1.AutoPopDelay = 5000;
            toolTip1.InitialDelay = 1000;
            toolTip1.ReshowDelay = 500;
            toolTip1.ShowAlways = true;
            toolTip1.SetToolTip(btnAdd, "Add Scenario To Selected Scenarios");

            ToolTip toolTip2 = new ToolTip(components);
            toolTip2.AutoPopDelay = 5000;
            toolTip2.InitialDelay = 1000;
            toolTip2.ReshowDelay = 500;
            toolTip2.ShowAlways = true;
            toolTip2.SetToolTip(btnRemove, "Remove Scenario From Selected Scenario");


            // Built after pruning, so AvailableGroups only covers libraries that still have sets.
            AvailableGroups = new StanPatDevice.SoundLibrary(avilablelibrary);
            SelectedGroups = new StanPatDevice.SoundLibrary(selectedLibrary);

            if (serialNumber == null)
            {
                gbCurrentSounds.Text = "Selected Scenarios For Upload";
            }
            else
            {
                // Argument {1} is the product name and {0} the serial, so serial 123 gives
                // "Selected Scenarios for SimScope SN: 123".
                gbCurrentSounds.Text = string.Format("Selected Scenarios for {1} SN: {0}", serialNumber, "SimScope");
            }

            // Both trees are filled from the same collections passed to the SoundLibrary
            // constructors above.
            PopulateTreeView(tvAvailableScenarios, avilablelibrary);
            PopulateTreeView(tvSelectedScenarios, selectedLibrary);
        }

        #region Windows Form Designer generated code


        private System.Windows.Forms.GroupBox gbNewSounds;
        private System.Windows.Forms.GroupBox gbCurrentSounds;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TreeView tvAvailableScenarios;
        private System.Windows.Forms.TreeView tvSelectedScenarios;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Designer constructor: it leaves AvailableGroups and SelectedGroups null and both trees
        /// empty.
        /// </summary>
        public BuySoundsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// components also owns the tooltips created in the other constructor, so they are disposed
        /// here before the base form.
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
        /// Method required for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuySoundsForm));
            this.gbNewSounds = new System.Windows.Forms.GroupBox();
            this.tvAvailableScenarios = new System.Windows.Forms.TreeView();
            this.gbCurrentSounds = new System.Windows.Forms.GroupBox();
            this.tvSelectedScenarios = new System.Windows.Forms.TreeView();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.gbNewSounds.SuspendLayout();
            this.gbCurrentSounds.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbNewSounds
            // 
            this.gbNewSounds.Controls.Add(this.tvAvailableScenarios);
            this.gbNewSounds.Location = new System.Drawing.Point(12, 12);
            this.gbNewSounds.Name = "gbNewSounds";
            this.gbNewSounds.Size = new System.Drawing.Size(288, 408);
            this.gbNewSounds.TabIndex = 0;
            this.gbNewSounds.TabStop = false;
            this.gbNewSounds.Text = "Available Scenarios";
            // 
            // tvAvailableScenarios
            // 
            this.tvAvailableScenarios.Location = new System.Drawing.Point(6, 19);
            this.tvAvailableScenarios.Name = "tvAvailableScenarios";
            this.tvAvailableScenarios.Size = new System.Drawing.Size(276, 383);
            this.tvAvailableScenarios.TabIndex = 0;
            this.tvAvailableScenarios.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvAvailableScenarios_NodeMouseDoubleClick);
            // 
            // gbCurrentSounds
            // 
            this.gbCurrentSounds.Controls.Add(this.tvSelectedScenarios);
            this.gbCurrentSounds.Location = new System.Drawing.Point(376, 12);
            this.gbCurrentSounds.Name = "gbCurrentSounds";
            this.gbCurrentSounds.Size = new System.Drawing.Size(288, 408);
            this.gbCurrentSounds.TabIndex = 1;
            this.gbCurrentSounds.TabStop = false;
            this.gbCurrentSounds.Text = "Selected Scenarios";
            // 
            // tvSelectedScenarios
            // 
            this.tvSelectedScenarios.Location = new System.Drawing.Point(6, 19);
            this.tvSelectedScenarios.Name = "tvSelectedScenarios";
            this.tvSelectedScenarios.Size = new System.Drawing.Size(276, 383);
            this.tvSelectedScenarios.TabIndex = 0;
            this.tvSelectedScenarios.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvSelectedScenarios_NodeMouseDoubleClick);
            // 
            // btnAdd
            // 
            this.btnAdd.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.Location = new System.Drawing.Point(306, 31);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(64, 64);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnRemove.Image = ((System.Drawing.Image)(resources.GetObject("btnRemove.Image")));
            this.btnRemove.Location = new System.Drawing.Point(306, 121);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(64, 64);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(588, 426);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(507, 426);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // BuySoundsForm
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(675, 459);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.gbCurrentSounds);
            this.Controls.Add(this.gbNewSounds);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BuySoundsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage Scenarios";
            this.gbNewSounds.ResumeLayout(false);
            this.gbCurrentSounds.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Moves the selected set object from the available side to the selected side, then removes
        /// its group and library from the available side if they became empty. Any exception is
        /// caught and shown in a message box instead of escaping the click.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Requires a node with no descendants. In trees built by PopulateTreeView, that is
                // normally a set node at depth 2.
                if ((tvAvailableScenarios.SelectedNode != null) && (tvAvailableScenarios.SelectedNode.GetNodeCount(true) == 0))
                {
                    TreeNode newTreeNode = null;
                    StanPatDevice.Group newGroup = null;
                    // Relies on the depth layout: the parent's Tag is the Group and the
                    // grandparent's Tag is the StethoscopeLibrary.
                    StanPatDevice.Group setGroup = (StanPatDevice.Group)tvAvailableScenarios.SelectedNode.Parent.Tag;
                    StanPatDevice.StethoscopeLibrary stethoscopeLibrary = (StanPatDevice.StethoscopeLibrary)tvAvailableScenarios.SelectedNode.Parent.Parent.Tag;
                    StanPatDevice.Set innerGroupSet = (StanPatDevice.Set)tvAvailableScenarios.SelectedNode.Tag;


                    // Matching across the two sides is by library name; -1 means SelectedGroups
                    // has no library of that name yet.
                    int Index = SelectedGroups.IndexOfName(stethoscopeLibrary.Name);
                    // Creates an empty library and root node of the same name. The group is then
                    // added by the newGroup == null branch below.
                    if (Index == -1)
                    {
                        StanPatDevice.StethoscopeLibrary newStethoscopeLibrary = new StanPatDevice.StethoscopeLibrary();
                        newStethoscopeLibrary.Name = stethoscopeLibrary.Name;
                        SelectedGroups.stethoscopeLibrary.Add(newStethoscopeLibrary);
                        Index = SelectedGroups.IndexOfName(stethoscopeLibrary.Name);

                        string key = stethoscopeLibrary.Name;
                        newTreeNode = tvSelectedScenarios.Nodes.Add(key, key);
                        newTreeNode.Tag = newStethoscopeLibrary;
                    }
                    else
                    {
                        // The tree root is found by key, which PopulateTreeView and this handler
                        // both set to the library name.
                        StanPatDevice.StethoscopeLibrary targetLibrary = SelectedGroups.stethoscopeLibrary[Index];
                        int libraryIndex = tvSelectedScenarios.Nodes.IndexOfKey(targetLibrary.Name);
                        foreach (StanPatDevice.Group currentGroup in targetLibrary.groups)
                        {
                            if (currentGroup.Name == setGroup.Name)
                            {
                                // The same Set instance is appended to the matching group, so both
                                // models hold the object that is removed from the source group
                                // below.
                                currentGroup.Sets.Add(innerGroupSet);
                                newGroup = currentGroup;
                                newTreeNode = tvSelectedScenarios.Nodes[libraryIndex].Nodes[tvSelectedScenarios.Nodes[libraryIndex].Nodes.IndexOfKey(currentGroup.Name)];
                                break;
                            }
                        }
                        if (newGroup == null)
                        {
                            newTreeNode = tvSelectedScenarios.Nodes[libraryIndex];
                        }
                    }

                    // Reached when the library is new or has no group of this name. It builds a
                    // one-set group under the name of the source group and adds its node under the
                    // library node.
                    if (newGroup == null)
                    {
                        Collection<StanPatDevice.Set> newGroupColSets = new Collection<StanPatDevice.Set>();
                        newGroupColSets.Add(innerGroupSet);
                        newGroup = new StanPatDevice.Group(setGroup.Name, newGroupColSets);
                        SelectedGroups.stethoscopeLibrary[Index].groups.Add(newGroup);

                        newTreeNode = newTreeNode.Nodes.Add(setGroup.Name, setGroup.Name);
                    }
                    // newTreeNode is now the group node in either branch; for an existing group
                    // this re-assigns the same object.
                    newTreeNode.Tag = newGroup;

                    // Adds the set as a child of the group node and selects it, so the user sees
                    // where it went.
                    newTreeNode = newTreeNode.Nodes.Add(innerGroupSet.Name, innerGroupSet.Name);
                    newTreeNode.Tag = innerGroupSet;

                    tvSelectedScenarios.SelectedNode = newTreeNode;
                    tvSelectedScenarios.Focus();

                    // Removes the set from the source group, in both the model and the tree.
                    setGroup.Sets.Remove(innerGroupSet);
                    tvAvailableScenarios.SelectedNode.Remove();

                    // Emptied group and library are removed in that order. The next two Remove
                    // calls act on tvAvailableScenarios.SelectedNode as it stands after each
                    // earlier Remove. For example, moving the last set of A/G removes G from A
                    // and, if A had only G, removes A from AvailableGroups.
                    if (setGroup.Sets.Count == 0)
                    {
                        stethoscopeLibrary.groups.Remove(setGroup);
                        tvAvailableScenarios.SelectedNode.Remove();
                        if (stethoscopeLibrary.groups.Count == 0)
                        {
                            AvailableGroups.stethoscopeLibrary.Remove(stethoscopeLibrary);
                            tvAvailableScenarios.SelectedNode.Remove();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Please select a Scenario in Available Scenarios panel which you want to add to Selected Scenarios panel", "SimScope");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("'btnAdd_Click' in 'BuySoundsForm' throws exception: {0}", ex.Message), "SimScope");
            }
        }
        /// <summary>
        /// Mirror of btnAdd_Click, moving a set from the selected side back to the available side
        /// with the same creation and pruning steps.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            try
            {

                // The selected node must be a set, neither a library nor a group, because the
                // handler reads Parent.Tag as a group and Parent.Parent.Tag as a library.
                if ((tvSelectedScenarios.SelectedNode != null) && (tvSelectedScenarios.SelectedNode.Parent != null) && (tvSelectedScenarios.SelectedNode.Parent.Parent != null))
                {
                    TreeNode newTreeNode = null;
                    StanPatDevice.Group newGroup = null;
                    StanPatDevice.Group setGroup = (StanPatDevice.Group)tvSelectedScenarios.SelectedNode.Parent.Tag;
                    StanPatDevice.StethoscopeLibrary stethoscopeLibrary = (StanPatDevice.StethoscopeLibrary)tvSelectedScenarios.SelectedNode.Parent.Parent.Tag;
                    StanPatDevice.Set innerGroupSet = (StanPatDevice.Set)tvSelectedScenarios.SelectedNode.Tag;


                    // Looks up the library by name in AvailableGroups. It may be absent if it was
                    // pruned earlier, and then it is recreated below.
                    int Index = AvailableGroups.IndexOfName(stethoscopeLibrary.Name);
                    if (Index == -1)
                    {
                        StanPatDevice.StethoscopeLibrary newStethoscopeLibrary = new StanPatDevice.StethoscopeLibrary();
                        newStethoscopeLibrary.Name = stethoscopeLibrary.Name;
                        AvailableGroups.stethoscopeLibrary.Add(newStethoscopeLibrary);
                        Index = AvailableGroups.IndexOfName(stethoscopeLibrary.Name);

                        string key = stethoscopeLibrary.Name;
                        newTreeNode = tvAvailableScenarios.Nodes.Add(key, key);
                        newTreeNode.Tag = newStethoscopeLibrary;
                    }
                    else
                    {
                        StanPatDevice.StethoscopeLibrary targetLibrary = AvailableGroups.stethoscopeLibrary[Index];
                        int libraryIndex = tvAvailableScenarios.Nodes.IndexOfKey(targetLibrary.Name);
                        foreach (StanPatDevice.Group currentGroup in targetLibrary.groups)
                        {
                            if (currentGroup.Name == setGroup.Name)
                            {
                                currentGroup.Sets.Add(innerGroupSet);
                                newGroup = currentGroup;
                                newTreeNode = tvAvailableScenarios.Nodes[libraryIndex].Nodes[tvAvailableScenarios.Nodes[libraryIndex].Nodes.IndexOfKey(currentGroup.Name)];
                                break;
                            }
                        }
                        if (newGroup == null)
                        {
                            newTreeNode = tvAvailableScenarios.Nodes[libraryIndex];
                        }
                    }

                    if (newGroup == null)
                    {
                        Collection<StanPatDevice.Set> newGroupColSets = new Collection<StanPatDevice.Set>();
                        newGroupColSets.Add(innerGroupSet);
                        newGroup = new StanPatDevice.Group(setGroup.Name, newGroupColSets);
                        AvailableGroups.stethoscopeLibrary[Index].groups.Add(newGroup);

                        newTreeNode = newTreeNode.Nodes.Add(setGroup.Name, setGroup.Name);
                    }
                    newTreeNode.Tag = newGroup;

                    newTreeNode = newTreeNode.Nodes.Add(innerGroupSet.Name, innerGroupSet.Name);
                    newTreeNode.Tag = innerGroupSet;

                    tvAvailableScenarios.SelectedNode = newTreeNode;
                    tvAvailableScenarios.Focus();

                    // The set is removed from the selected side only after it is placed on the
                    // available side. The following SelectedNode removals follow the same order as
                    // in btnAdd_Click.
                    setGroup.Sets.Remove(innerGroupSet);
                    tvSelectedScenarios.SelectedNode.Remove();

                    if (setGroup.Sets.Count == 0)
                    {
                        stethoscopeLibrary.groups.Remove(setGroup);
                        tvSelectedScenarios.SelectedNode.Remove();
                        if (stethoscopeLibrary.groups.Count == 0)
                        {
                            SelectedGroups.stethoscopeLibrary.Remove(stethoscopeLibrary);
                            tvSelectedScenarios.SelectedNode.Remove();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Please select a Scenario in Selected Scenarios panel which you want to add to Selected Scenarios panel", "SimScope");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("'btnRemove_Click' in 'BuySoundsForm' throws exception: {0}", ex.Message), "SimScope");
            }
        }
        /// <summary>
        /// Closes with DialogResult.OK; the caller can then read the edited AvailableGroups and
        /// SelectedGroups fields.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// A double-click goes through btnAdd, so it gets the same node checks and error message.
        /// </summary>
        private void tvAvailableScenarios_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            btnAdd.PerformClick();
        }

        /// <summary>
        /// A double-click goes through btnRemove, with its depth check and exception handling.
        /// </summary>
        private void tvSelectedScenarios_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            btnRemove.PerformClick();
        }


    }

}
