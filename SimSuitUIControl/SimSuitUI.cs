/*
 * Shows the ECG and pulse sound names of a suit device, plus the lung sound name for version 1
 * records. Each DisplayCurrentStatus call reads spd.Status by its version digit, looks each key up
 * with GetCondition and writes the labels in the order ECG, pulse, lung. previous holds the last
 * logged ECG condition between calls, and ForceStatusUpdate nulls it so that the next call logs
 * the ECG sound again. A parse error stops the call at that point, and any labels not yet reached
 * keep their old text.
 */
using StanPatDevice;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using static StanPatDevice.StanPatDeviceClass;
using log4net;

namespace SimSuitUIControl
{
    /// <summary>
    /// Panel for the suit's ECG, pulse and lung sounds. Only changes to the ECG sound are logged.
    /// </summary>
    public class SimSuitUI : SimDeviceUI
    {
        /// <summary>
        /// Stays null until the first ECG key is parsed, and is compared by Name only.
        /// </summary>
        private ConditionSite previous;

        private static readonly ILog SessionDataLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SimSuitUI()
        {
            InitializeComponent();
            previous = null;
        }

        /// <summary>
        /// InitializeComponent runs first because it creates lblDeviceType.
        /// </summary>
        public SimSuitUI(StanPatDeviceClass sp)
        {
            InitializeComponent();
            previous = null;
            spd = sp;
            lblDeviceType.Text = "Bionic Hybrid Simulator";
        }

        public override void ForceStatusUpdate()
        {
            previous = null;
        }
        public override void UpdateDeviceType(string type)
        {
            lblDeviceType.Text = "Bionic Hybrid Simulator: " + type;
        }
        public override ConditionSite DisplayCurrentStatus()
        {
            ConditionSite tmpCS = new ConditionSite();
            try
            {
                // "#2" marks a suit record; version "0" carries ECG and pulse only, and version
                // "1" also carries lung.
                if (spd.Listed && spd.Status.Substring(0, 2) == "#2")
                {
                    if (spd.Status.Substring(2, 1) == "0")
                    {
                        // In version 0, each key is a 12-character field, at 24 for ECG and 36 for
                        // pulse, cut at the first '.'. A missing '.' throws into the catch.
                        string statusResult = spd.Status.Substring(24, 12);
                        statusResult = statusResult.Substring(0, statusResult.IndexOf('.'));
                        tmpCS = spd.GetCondition(statusResult);
                        lblECGSimulationName.Text = "ECG:" + tmpCS.Name;
                        // previous tracks only the ECG condition, so pulse and lung changes never
                        // reach the log.
                        if (previous == null || tmpCS.Name != previous.Name)
                        {
                            // Code 0 marks an ECG line; unlike SimScopeUI, no closing line or
                            // duration is written.
                            SessionDataLog.Info(string.Format("{0},{1,7},0,: ECG playing: {2}", DateTime.Now.TimeOfDay, spd.FWConfig.SerialNumber, tmpCS.Name));
                            previous = tmpCS;
                        }
                        // Parsed after the ECG logging, so a bad ECG field also leaves the pulse
                        // label unchanged.
                        statusResult = spd.Status.Substring(36, 12);
                        statusResult = statusResult.Substring(0, statusResult.IndexOf('.'));
                        tmpCS = spd.GetCondition(statusResult);
                        lblPulseSimulationName.Text = "Pulse: " + tmpCS.Name;
                    }
                    else if (spd.Status.Substring(2, 1) == "1")
                    {
                        // In version 1, keys are 8-character fields padded with NUL, at 15 for
                        // ECG, 31 for pulse and 23 for lung.
                        string statusResult = spd.Status.Substring(15, 8).Trim('\0');
                        tmpCS = spd.GetCondition(statusResult);
                        lblECGSimulationName.Text = "ECG:" + tmpCS.Name;
                        if (previous == null || tmpCS.Name != previous.Name)
                        {
                            SessionDataLog.Info(string.Format("{0},{1,7},0,: ECG playing: {2}", DateTime.Now.TimeOfDay, spd.FWConfig.SerialNumber, tmpCS.Name));
                            previous = tmpCS;
                        }
                        // Substring(31, 8) needs at least 39 characters. A shorter status throws
                        // here, after the ECG label and log are done, and leaves the pulse and
                        // lung labels unchanged.
                        statusResult = spd.Status.Substring(31, 8).Trim('\0');
                        tmpCS = spd.GetCondition(statusResult);
                        lblPulseSimulationName.Text = "Pulse: " + tmpCS.Name;
                        statusResult = spd.Status.Substring(23, 8).Trim('\0');
                        tmpCS = spd.GetCondition(statusResult);
                        lblLungSimulationName.Text = "Lung: " + tmpCS.Name;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Returns the last condition parsed: pulse in version 0, lung in version 1.
            return (tmpCS);
        }

        #region Component Designer generated code

        /// <summary>
        /// Disposes the designer container, then lets the base class dispose the panel and its
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the three sound labels, device label, chevron and status strip from the
        /// SimSuitUI resources; both constructors call it first.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SimSuitUI));
            this.lblLungSimulationName = new System.Windows.Forms.Label();
            this.lblPulseSimulationName = new System.Windows.Forms.Label();
            this.lblECGSimulationName = new System.Windows.Forms.Label();
            this.lblDeviceType = new System.Windows.Forms.Label();
            this.cbChevron = new System.Windows.Forms.CheckBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbStatus = new System.Windows.Forms.ToolStripProgressBar();
            this.lblVbat = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblBeat = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // lblLungSimulationName
            //
            resources.ApplyResources(this.lblLungSimulationName, "lblLungSimulationName");
            this.lblLungSimulationName.AutoEllipsis = true;
            this.lblLungSimulationName.Name = "lblLungSimulationName";
            //
            // lblPulseSimulationName
            //
            resources.ApplyResources(this.lblPulseSimulationName, "lblPulseSimulationName");
            this.lblPulseSimulationName.AutoEllipsis = true;
            this.lblPulseSimulationName.Name = "lblPulseSimulationName";
            //
            // lblECGSimulationName
            //
            resources.ApplyResources(this.lblECGSimulationName, "lblECGSimulationName");
            this.lblECGSimulationName.AutoEllipsis = true;
            this.lblECGSimulationName.Name = "lblECGSimulationName";
            //
            // lblDeviceType
            //
            resources.ApplyResources(this.lblDeviceType, "lblDeviceType");
            this.lblDeviceType.AutoEllipsis = true;
            this.lblDeviceType.Name = "lblDeviceType";
            //
            // cbChevron
            //
            resources.ApplyResources(this.cbChevron, "cbChevron");
            this.cbChevron.Name = "cbChevron";
            this.cbChevron.UseVisualStyleBackColor = true;
            //
            // statusStrip1
            //
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.pbStatus,
            this.lblVbat,
            this.lblBeat});
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.SizingGrip = false;
            //
            // lblStatus
            //
            this.lblStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblStatus.Name = "lblStatus";
            resources.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.Spring = true;
            //
            // pbStatus
            //
            this.pbStatus.Name = "pbStatus";
            resources.ApplyResources(this.pbStatus, "pbStatus");
            this.pbStatus.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            //
            // lblVbat
            //
            this.lblVbat.Name = "lblVbat";
            resources.ApplyResources(this.lblVbat, "lblVbat");
            //
            // lblBeat
            //
            resources.ApplyResources(this.lblBeat, "lblBeat");
            this.lblBeat.Name = "lblBeat";
            //
            // SimSuitUI
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.lblLungSimulationName);
            this.Controls.Add(this.lblPulseSimulationName);
            this.Controls.Add(this.lblECGSimulationName);
            this.Controls.Add(this.lblDeviceType);
            this.Controls.Add(this.cbChevron);
            this.Controls.Add(this.statusStrip1);
            this.Name = "SimSuitUI";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// InitializeComponent never assigns this, so Dispose only disposes it if something else
        /// does.
        /// </summary>
        private IContainer components;
        private StatusStrip statusStrip1;
        private CheckBox cbChevron;
        private Label lblDeviceType;
        private Label lblECGSimulationName;
        private ToolStripProgressBar pbStatus;
        private ToolStripStatusLabel lblBeat;
        private ToolStripStatusLabel lblStatus;
        private ToolStripStatusLabel lblVbat;
        private Label lblPulseSimulationName;
        private Label lblLungSimulationName;
        #endregion
    }
}
