using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace t1
{
	public partial class Form1
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeComponents();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.tsbHome = new System.Windows.Forms.ToolStripButton();
			this.tsbELearning = new System.Windows.Forms.ToolStripButton();
			this.tsbWiFiConfig = new System.Windows.Forms.ToolStripButton();
			this.tsbInitialize = new System.Windows.Forms.ToolStripButton();
			this.tsbUpdateFiles = new System.Windows.Forms.ToolStripButton();
			this.tsbRestoreFiles = new System.Windows.Forms.ToolStripButton();
			this.tsbLogFiles = new System.Windows.Forms.ToolStripButton();
			this.tsbNote = new System.Windows.Forms.ToolStripButton();
			this.tsbTest = new System.Windows.Forms.ToolStripButton();
			this.tsbSitesManagement = new System.Windows.Forms.ToolStripButton();
			this.tsbSoundSetsManagement = new System.Windows.Forms.ToolStripButton();
			this.tslDevice = new System.Windows.Forms.ToolStripLabel();
			this.cbxSelectedStanPat = new System.Windows.Forms.ToolStripComboBox();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.tsslStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.tspbProgress = new System.Windows.Forms.ToolStripProgressBar();
			this.gbScenarios = new System.Windows.Forms.GroupBox();
			this.groupBar1 = new Syncfusion.Windows.Forms.Tools.GroupBar();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.lbScenarios = new System.Windows.Forms.ListBox();
			this.pnlLibraryButtons = new System.Windows.Forms.Panel();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnReplace = new System.Windows.Forms.Button();
			this.btnSelectScenario = new System.Windows.Forms.Button();
			this.btnDeleteScenario = new System.Windows.Forms.Button();
			this.txtScenario = new System.Windows.Forms.TextBox();
			this.gbSelection = new System.Windows.Forms.GroupBox();
			this.groupBar2 = new Syncfusion.Windows.Forms.Tools.GroupBar();
			this.pnlScenarioSounds = new System.Windows.Forms.Panel();
			this.lbVoicePrompts = new System.Windows.Forms.ListBox();
			this.pnlSelectionButtons = new System.Windows.Forms.Panel();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnSaveSelection = new System.Windows.Forms.Button();
			this.btnSaveScenario = new System.Windows.Forms.Button();
			this.rbSiteID = new System.Windows.Forms.RadioButton();
			this.rbSoundID = new System.Windows.Forms.RadioButton();
			this.cbLockSiteVerification = new System.Windows.Forms.CheckBox();
			this.btnPlay = new System.Windows.Forms.Button();
			this.tbVolume = new System.Windows.Forms.TrackBar();
			this.lblVolume = new System.Windows.Forms.Label();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.gbDevices = new System.Windows.Forms.GroupBox();
			this.pnlDeviceOnLine = new System.Windows.Forms.Panel();
			this.gbWiFi = new System.Windows.Forms.GroupBox();
			this.cbSimSuit = new System.Windows.Forms.ComboBox();
			this.btnWiFiDisconnect = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.rtbDebug = new System.Windows.Forms.RichTextBox();
			this.tmrVBat = new System.Windows.Forms.Timer(this.components);
			this.toolStrip1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.gbScenarios.SuspendLayout();
			this.pnlLibraryButtons.SuspendLayout();
			this.gbSelection.SuspendLayout();
			this.pnlSelectionButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbVolume)).BeginInit();
			this.pnlRight.SuspendLayout();
			this.gbDevices.SuspendLayout();
			this.gbWiFi.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsbHome,
			this.tsbELearning,
			this.tsbWiFiConfig,
			this.tsbInitialize,
			this.tsbUpdateFiles,
			this.tsbRestoreFiles,
			this.tsbLogFiles,
			this.tsbNote,
			this.tsbTest,
			this.tsbSitesManagement,
			this.tsbSoundSetsManagement,
			this.tslDevice,
			this.cbxSelectedStanPat});
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.TabIndex = 0;
			this.tsbHome.Name = "tsbHome";
			this.tsbHome.Text = "Home";
			this.tsbHome.Click += new System.EventHandler(this.tsbHome_Click);
			this.tsbELearning.Name = "tsbELearning";
			this.tsbELearning.Text = "eLearning";
			this.tsbELearning.Click += new System.EventHandler(this.tsbELearning_Click);
			this.tsbWiFiConfig.Name = "tsbWiFiConfig";
			this.tsbWiFiConfig.Text = "Wi-Fi Configuration";
			this.tsbWiFiConfig.Click += new System.EventHandler(this.tsbWiFiConfig_Click);
			this.tsbInitialize.Name = "tsbInitialize";
			this.tsbInitialize.Text = "Initialize";
			this.tsbInitialize.Click += new System.EventHandler(this.tsbInitialize_Click);
			this.tsbUpdateFiles.Name = "tsbUpdateFiles";
			this.tsbUpdateFiles.Text = "Update";
			this.tsbUpdateFiles.ToolTipText = "Update the device's files from a package";
			this.tsbUpdateFiles.Click += new System.EventHandler(this.tsbUpdateFiles_Click);
			this.tsbRestoreFiles.Name = "tsbRestoreFiles";
			this.tsbRestoreFiles.Text = "Restore Files";
			this.tsbRestoreFiles.Click += new System.EventHandler(this.tsbRestoreFiles_Click);
			this.tsbLogFiles.Name = "tsbLogFiles";
			this.tsbLogFiles.Text = "Log Files";
			this.tsbLogFiles.Click += new System.EventHandler(this.tsbLogFiles_Click);
			this.tsbNote.Name = "tsbNote";
			this.tsbNote.Text = "Note";
			this.tsbNote.Click += new System.EventHandler(this.tsbNote_Click);
			this.tsbTest.Name = "tsbTest";
			this.tsbTest.Text = "Test";
			this.tsbTest.Click += new System.EventHandler(this.tsbTest_Click);
			this.tsbSitesManagement.Name = "tsbSitesManagement";
			this.tsbSitesManagement.Text = "Sites";
			this.tsbSitesManagement.Click += new System.EventHandler(this.tsbSitesManagement_Click);
			this.tsbSoundSetsManagement.Name = "tsbSoundSetsManagement";
			this.tsbSoundSetsManagement.Text = "Sound Sets";
			this.tsbSoundSetsManagement.Click += new System.EventHandler(this.tsbSoundSetsManagement_Click);
			this.tslDevice.Name = "tslDevice";
			this.tslDevice.Text = "Device:";
			// 
			// cbxSelectedStanPat
			// 
			this.cbxSelectedStanPat.Name = "cbxSelectedStanPat";
			this.cbxSelectedStanPat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxSelectedStanPat.Size = new System.Drawing.Size(260, 25);
			this.cbxSelectedStanPat.ComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbxSelectedStanPat.ComboBox.ItemHeight = 20;
			this.cbxSelectedStanPat.ComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbxSelectedStanPat_DrawItem);
			this.cbxSelectedStanPat.SelectedIndexChanged += new System.EventHandler(this.cbxSelectedStanPat_SelectedIndexChanged);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsslStatus,
			this.tspbProgress});
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.TabIndex = 4;
			this.tsslStatus.Name = "tsslStatus";
			this.tsslStatus.Spring = true;
			this.tsslStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.tsslStatus.Text = "Ready";
			this.tspbProgress.Name = "tspbProgress";
			this.tspbProgress.Size = new System.Drawing.Size(150, 16);
			this.tspbProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.tspbProgress.Visible = false;
			// 
			// gbScenarios: library tree and custom scenarios, with their buttons
			// 
			this.gbScenarios.Controls.Add(this.groupBar1);
			this.gbScenarios.Controls.Add(this.pnlLibraryButtons);
			this.gbScenarios.Dock = System.Windows.Forms.DockStyle.Left;
			this.gbScenarios.Name = "gbScenarios";
			this.gbScenarios.Padding = new System.Windows.Forms.Padding(6);
			this.gbScenarios.Size = new System.Drawing.Size(330, 600);
			this.gbScenarios.TabIndex = 1;
			this.gbScenarios.TabStop = false;
			this.gbScenarios.Text = "Sound Library";
			this.gbScenarios.Leave += new System.EventHandler(this.gbScenarios_Leave);
			this.groupBar1.GroupBarItems.Add(new Syncfusion.Windows.Forms.Tools.GroupBarItem { Text = "Library", Client = this.treeView1 });
			this.groupBar1.GroupBarItems.Add(new Syncfusion.Windows.Forms.Tools.GroupBarItem { Text = "Custom Scenarios", Client = this.lbScenarios });
			this.groupBar1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBar1.Name = "groupBar1";
			this.groupBar1.TabIndex = 0;
			this.groupBar1.GroupBarItemSelected += new System.EventHandler(this.groupBar1_GroupBarItemSelected);
			this.groupBar1.Enter += new System.EventHandler(this.groupBar1_Enter);
			this.treeView1.HideSelection = false;
			this.treeView1.Name = "treeView1";
			this.treeView1.TabIndex = 0;
			this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
			this.lbScenarios.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lbScenarios.HorizontalScrollbar = true;
			this.lbScenarios.IntegralHeight = false;
			this.lbScenarios.ItemHeight = 20;
			this.lbScenarios.Name = "lbScenarios";
			this.lbScenarios.TabIndex = 1;
			this.lbScenarios.Visible = false;
			this.lbScenarios.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lbScenarios_DrawItem);
			this.lbScenarios.DoubleClick += new System.EventHandler(this.lbScenarios_DoubleClick);
			this.pnlLibraryButtons.Controls.Add(this.btnAdd);
			this.pnlLibraryButtons.Controls.Add(this.btnReplace);
			this.pnlLibraryButtons.Controls.Add(this.btnSelectScenario);
			this.pnlLibraryButtons.Controls.Add(this.btnDeleteScenario);
			this.pnlLibraryButtons.Controls.Add(this.txtScenario);
			this.pnlLibraryButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlLibraryButtons.Name = "pnlLibraryButtons";
			this.pnlLibraryButtons.Size = new System.Drawing.Size(318, 64);
			this.btnAdd.Location = new System.Drawing.Point(3, 4);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(95, 28);
			this.btnAdd.TabIndex = 0;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnReplace.Location = new System.Drawing.Point(104, 4);
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.Size = new System.Drawing.Size(95, 28);
			this.btnReplace.TabIndex = 1;
			this.btnReplace.Text = "Replace";
			this.btnReplace.Click += new System.EventHandler(this.btnReplace_Click);
			this.btnSelectScenario.Location = new System.Drawing.Point(3, 4);
			this.btnSelectScenario.Name = "btnSelectScenario";
			this.btnSelectScenario.Size = new System.Drawing.Size(95, 28);
			this.btnSelectScenario.TabIndex = 2;
			this.btnSelectScenario.Text = "Select";
			this.btnSelectScenario.Visible = false;
			this.btnSelectScenario.Click += new System.EventHandler(this.btnSelectScenario_Click);
			this.btnDeleteScenario.Location = new System.Drawing.Point(104, 4);
			this.btnDeleteScenario.Name = "btnDeleteScenario";
			this.btnDeleteScenario.Size = new System.Drawing.Size(95, 28);
			this.btnDeleteScenario.TabIndex = 3;
			this.btnDeleteScenario.Text = "Delete";
			this.btnDeleteScenario.Visible = false;
			this.btnDeleteScenario.Click += new System.EventHandler(this.btnDeleteScenario_Click);
			this.txtScenario.Location = new System.Drawing.Point(3, 36);
			this.txtScenario.Name = "txtScenario";
			this.txtScenario.ReadOnly = true;
			this.txtScenario.Size = new System.Drawing.Size(312, 22);
			this.txtScenario.TabIndex = 4;
			// 
			// gbSelection: the scenario sounds and voice prompts of the selected device
			// 
			this.gbSelection.Controls.Add(this.groupBar2);
			this.gbSelection.Controls.Add(this.pnlSelectionButtons);
			this.gbSelection.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbSelection.Name = "gbSelection";
			this.gbSelection.Padding = new System.Windows.Forms.Padding(6);
			this.gbSelection.TabIndex = 2;
			this.gbSelection.TabStop = false;
			this.gbSelection.Text = "Scenario";
			this.groupBar2.GroupBarItems.Add(new Syncfusion.Windows.Forms.Tools.GroupBarItem { Text = "Set Site ID / Sound IDs", Client = this.pnlScenarioSounds });
			this.groupBar2.GroupBarItems.Add(new Syncfusion.Windows.Forms.Tools.GroupBarItem { Text = "Voice Prompts", Client = this.lbVoicePrompts });
			this.groupBar2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBar2.Name = "groupBar2";
			this.groupBar2.TabIndex = 0;
			this.groupBar2.GroupBarItemSelected += new System.EventHandler(this.groupBar2_GroupBarItemSelected);
			this.groupBar2.Enter += new System.EventHandler(this.groupBar2_Enter);
			this.pnlScenarioSounds.AutoScroll = true;
			this.pnlScenarioSounds.BackColor = System.Drawing.SystemColors.Window;
			this.pnlScenarioSounds.Name = "pnlScenarioSounds";
			this.pnlScenarioSounds.TabIndex = 0;
			this.pnlScenarioSounds.Layout += new System.Windows.Forms.LayoutEventHandler(this.pnlScenarioSounds_Layout);
			this.lbVoicePrompts.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lbVoicePrompts.HorizontalScrollbar = true;
			this.lbVoicePrompts.IntegralHeight = false;
			this.lbVoicePrompts.ItemHeight = 20;
			this.lbVoicePrompts.Name = "lbVoicePrompts";
			this.lbVoicePrompts.TabIndex = 1;
			this.lbVoicePrompts.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lbVoicePrompts_DrawItem);
			this.lbVoicePrompts.SelectedIndexChanged += new System.EventHandler(this.lbVoicePrompts_SelectedIndexChanged);
			this.pnlSelectionButtons.Controls.Add(this.btnRemove);
			this.pnlSelectionButtons.Controls.Add(this.btnSaveSelection);
			this.pnlSelectionButtons.Controls.Add(this.btnSaveScenario);
			this.pnlSelectionButtons.Controls.Add(this.rbSiteID);
			this.pnlSelectionButtons.Controls.Add(this.rbSoundID);
			this.pnlSelectionButtons.Controls.Add(this.cbLockSiteVerification);
			this.pnlSelectionButtons.Controls.Add(this.btnPlay);
			this.pnlSelectionButtons.Controls.Add(this.tbVolume);
			this.pnlSelectionButtons.Controls.Add(this.lblVolume);
			this.pnlSelectionButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlSelectionButtons.Name = "pnlSelectionButtons";
			this.pnlSelectionButtons.Size = new System.Drawing.Size(500, 72);
			this.btnRemove.Location = new System.Drawing.Point(3, 4);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(95, 28);
			this.btnRemove.TabIndex = 0;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			this.btnSaveSelection.Location = new System.Drawing.Point(104, 4);
			this.btnSaveSelection.Name = "btnSaveSelection";
			this.btnSaveSelection.Size = new System.Drawing.Size(95, 28);
			this.btnSaveSelection.TabIndex = 1;
			this.btnSaveSelection.Text = "Save";
			this.btnSaveSelection.Click += new System.EventHandler(this.btnSaveSelection_Click);
			this.btnSaveScenario.Location = new System.Drawing.Point(205, 4);
			this.btnSaveScenario.Name = "btnSaveScenario";
			this.btnSaveScenario.Size = new System.Drawing.Size(140, 28);
			this.btnSaveScenario.TabIndex = 2;
			this.btnSaveScenario.Text = "Save as Scenario";
			this.btnSaveScenario.Click += new System.EventHandler(this.btnSaveScenario_Click);
			this.rbSiteID.Checked = true;
			this.rbSiteID.Location = new System.Drawing.Point(3, 40);
			this.rbSiteID.Name = "rbSiteID";
			this.rbSiteID.Size = new System.Drawing.Size(110, 24);
			this.rbSiteID.TabIndex = 3;
			this.rbSiteID.TabStop = true;
			this.rbSiteID.Text = "By Site ID";
			this.rbSoundID.Location = new System.Drawing.Point(115, 40);
			this.rbSoundID.Name = "rbSoundID";
			this.rbSoundID.Size = new System.Drawing.Size(140, 24);
			this.rbSoundID.TabIndex = 4;
			this.rbSoundID.Text = "By Verification";
			this.cbLockSiteVerification.Location = new System.Drawing.Point(260, 40);
			this.cbLockSiteVerification.Name = "cbLockSiteVerification";
			this.cbLockSiteVerification.Size = new System.Drawing.Size(180, 24);
			this.cbLockSiteVerification.TabIndex = 5;
			this.cbLockSiteVerification.Text = "Lock Site Verification";
			this.btnPlay.Location = new System.Drawing.Point(3, 4);
			this.btnPlay.Name = "btnPlay";
			this.btnPlay.Size = new System.Drawing.Size(95, 28);
			this.btnPlay.TabIndex = 6;
			this.btnPlay.Text = "Play";
			this.btnPlay.Visible = false;
			this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
			this.tbVolume.Location = new System.Drawing.Point(104, 4);
			this.tbVolume.Maximum = 100;
			this.tbVolume.Name = "tbVolume";
			this.tbVolume.Size = new System.Drawing.Size(200, 45);
			this.tbVolume.TabIndex = 7;
			this.tbVolume.TickFrequency = 10;
			this.tbVolume.Visible = false;
			this.tbVolume.ValueChanged += new System.EventHandler(this.tbVolume_ValueChanged);
			this.tbVolume.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tbVolume_MouseUp);
			this.lblVolume.Location = new System.Drawing.Point(310, 10);
			this.lblVolume.Name = "lblVolume";
			this.lblVolume.Size = new System.Drawing.Size(40, 20);
			this.lblVolume.Text = "0";
			this.lblVolume.Visible = false;
			// 
			// pnlRight: devices on line, Wi-Fi access point, debug text
			// 
			this.pnlRight.Controls.Add(this.rtbDebug);
			this.pnlRight.Controls.Add(this.gbWiFi);
			this.pnlRight.Controls.Add(this.gbDevices);
			this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new System.Drawing.Size(380, 600);
			this.gbDevices.Controls.Add(this.pnlDeviceOnLine);
			this.gbDevices.Dock = System.Windows.Forms.DockStyle.Top;
			this.gbDevices.Name = "gbDevices";
			this.gbDevices.Size = new System.Drawing.Size(380, 260);
			this.gbDevices.TabStop = false;
			this.gbDevices.Text = "Devices On Line";
			this.pnlDeviceOnLine.AutoScroll = true;
			this.pnlDeviceOnLine.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlDeviceOnLine.Location = new System.Drawing.Point(3, 18);
			this.pnlDeviceOnLine.Size = new System.Drawing.Size(374, 239);
			this.pnlDeviceOnLine.Name = "pnlDeviceOnLine";
			this.pnlDeviceOnLine.Layout += new System.Windows.Forms.LayoutEventHandler(this.pnlDeviceOnLine_Layout);
			this.gbWiFi.Controls.Add(this.cbSimSuit);
			this.gbWiFi.Controls.Add(this.btnWiFiDisconnect);
			this.gbWiFi.Controls.Add(this.pictureBox1);
			this.gbWiFi.Controls.Add(this.pictureBox2);
			this.gbWiFi.Dock = System.Windows.Forms.DockStyle.Top;
			this.gbWiFi.Name = "gbWiFi";
			this.gbWiFi.Size = new System.Drawing.Size(380, 64);
			this.gbWiFi.TabStop = false;
			this.gbWiFi.Text = "Wi-Fi Access Point";
			this.cbSimSuit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSimSuit.Location = new System.Drawing.Point(8, 24);
			this.cbSimSuit.Name = "cbSimSuit";
			this.cbSimSuit.Size = new System.Drawing.Size(230, 24);
			this.cbSimSuit.TabIndex = 0;
			this.cbSimSuit.SelectedIndexChanged += new System.EventHandler(this.cbSimSuit_SelectedIndexChanged);
			this.cbSimSuit.DropDown += new System.EventHandler(this.cbSimSuit_DropDown);
			this.btnWiFiDisconnect.Location = new System.Drawing.Point(244, 22);
			this.btnWiFiDisconnect.Name = "btnWiFiDisconnect";
			this.btnWiFiDisconnect.Size = new System.Drawing.Size(90, 28);
			this.btnWiFiDisconnect.TabIndex = 1;
			this.btnWiFiDisconnect.Text = "Disconnect";
			this.btnWiFiDisconnect.Click += new System.EventHandler(this.btnWiFiDisconnect_Click);
			this.pictureBox1.Location = new System.Drawing.Point(340, 22);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(14, 28);
			this.pictureBox1.TabStop = false;
			this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
			this.pictureBox2.Location = new System.Drawing.Point(358, 22);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(14, 28);
			this.pictureBox2.TabStop = false;
			this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
			this.pictureBox2.Resize += new System.EventHandler(this.pictureBox2_Resize);
			this.rtbDebug.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtbDebug.Name = "rtbDebug";
			this.rtbDebug.ReadOnly = true;
			this.rtbDebug.TabIndex = 3;
			this.rtbDebug.Text = "";
			this.tmrVBat.Interval = 5000;
			this.tmrVBat.Tick += new System.EventHandler(this.tmrVBat_Tick);
			// 
			// Form1
			// 
			this.ClientSize = new System.Drawing.Size(1200, 740);
			this.Controls.Add(this.gbSelection);
			this.Controls.Add(this.pnlRight);
			this.Controls.Add(this.gbScenarios);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.toolStrip1);
			this.MinimumSize = new System.Drawing.Size(1000, 600);
			this.Name = "Form1";
			this.Text = "SimScope";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.gbScenarios.ResumeLayout(false);
			this.pnlLibraryButtons.ResumeLayout(false);
			this.pnlLibraryButtons.PerformLayout();
			this.gbSelection.ResumeLayout(false);
			this.pnlSelectionButtons.ResumeLayout(false);
			this.pnlSelectionButtons.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbVolume)).EndInit();
			this.pnlRight.ResumeLayout(false);
			this.gbDevices.ResumeLayout(false);
			this.gbWiFi.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton tsbHome;
		private System.Windows.Forms.ToolStripButton tsbELearning;
		private System.Windows.Forms.ToolStripButton tsbWiFiConfig;
		private System.Windows.Forms.ToolStripButton tsbInitialize;
		private System.Windows.Forms.ToolStripButton tsbUpdateFiles;
		private System.Windows.Forms.ToolStripButton tsbRestoreFiles;
		private System.Windows.Forms.ToolStripButton tsbLogFiles;
		private System.Windows.Forms.ToolStripButton tsbNote;
		private System.Windows.Forms.ToolStripButton tsbTest;
		private System.Windows.Forms.ToolStripButton tsbSitesManagement;
		private System.Windows.Forms.ToolStripButton tsbSoundSetsManagement;
		private System.Windows.Forms.ToolStripLabel tslDevice;
		private System.Windows.Forms.ToolStripComboBox cbxSelectedStanPat;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel tsslStatus;
		private System.Windows.Forms.ToolStripProgressBar tspbProgress;
		private System.Windows.Forms.GroupBox gbScenarios;
		private Syncfusion.Windows.Forms.Tools.GroupBar groupBar1;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.ListBox lbScenarios;
		private System.Windows.Forms.Panel pnlLibraryButtons;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnReplace;
		private System.Windows.Forms.Button btnSelectScenario;
		private System.Windows.Forms.Button btnDeleteScenario;
		private System.Windows.Forms.TextBox txtScenario;
		private System.Windows.Forms.GroupBox gbSelection;
		private Syncfusion.Windows.Forms.Tools.GroupBar groupBar2;
		private System.Windows.Forms.Panel pnlScenarioSounds;
		private System.Windows.Forms.ListBox lbVoicePrompts;
		private System.Windows.Forms.Panel pnlSelectionButtons;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnSaveSelection;
		private System.Windows.Forms.Button btnSaveScenario;
		private System.Windows.Forms.RadioButton rbSiteID;
		private System.Windows.Forms.RadioButton rbSoundID;
		private System.Windows.Forms.CheckBox cbLockSiteVerification;
		private System.Windows.Forms.Button btnPlay;
		private System.Windows.Forms.TrackBar tbVolume;
		private System.Windows.Forms.Label lblVolume;
		private System.Windows.Forms.Panel pnlRight;
		private System.Windows.Forms.GroupBox gbDevices;
		private System.Windows.Forms.Panel pnlDeviceOnLine;
		private System.Windows.Forms.GroupBox gbWiFi;
		private System.Windows.Forms.ComboBox cbSimSuit;
		private System.Windows.Forms.Button btnWiFiDisconnect;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.RichTextBox rtbDebug;
		private System.Windows.Forms.Timer tmrVBat;
	}
}
