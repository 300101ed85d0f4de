/*
 * Displays blood pressure simulator readings from the device object spd, which the base class
 * holds and the second constructor sets. Each DisplayCurrentStatus call checks the prefix of spd's
 * Status string and copies the pressure values from spd into the labels. Any exception, such as a
 * Status too short for Substring, is swallowed, and the labels keep their last text.
 */
using StanPatDevice;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using log4net;
using static StanPatDevice.StanPatDeviceClass;

namespace SimSuitUIControl
{
    /// <summary>
    /// Panel showing cuff pressure and the set systolic and diastolic pressures; it writes no
    /// session log.
    /// </summary>
    public class SimBloodPressureUI : SimDeviceUI
    {
        /// <summary>
        /// Starts as a fresh ConditionSite, whereas SimScopeUI's device constructor sets its own
        /// previous to null.
        /// </summary>
        private ConditionSite previous = new ConditionSite();

        /// <summary>
        /// Does not assign spd, and lblDeviceType keeps its resource text.
        /// </summary>
        public SimBloodPressureUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// previous is never read in this class, so resetting it changes nothing here.
        /// </summary>
        public override void ForceStatusUpdate()
        {
            previous = null;
        }
        /// <summary>
        /// InitializeComponent must run first, because lblDeviceType is created there.
        /// </summary>
        public SimBloodPressureUI(StanPatDeviceClass sp)
        {
            InitializeComponent();
            spd = sp;
            lblDeviceType.Text = "Blood Pressure Simulator";
        }

        /// <summary>
        /// Rebuilds the text from the fixed prefix each time, so repeated calls replace the type
        /// suffix rather than stacking it.
        /// </summary>
        public override void UpdateDeviceType(string type)
        {
            lblDeviceType.Text = "Blood Pressure Simulator: " + type;
        }

        /// <summary>
        /// If spd is null, reading spd.Listed throws, the catch swallows it, and no label changes.
        /// </summary>
        public override ConditionSite DisplayCurrentStatus()
        {
            ConditionSite tmpCS = new ConditionSite();
            try
            {
                // Only "#3" records of version "1" update the labels; any other status leaves them
                // as they are.
                if (spd.Listed && spd.Status.Substring(0, 2) == "#3")
                    if (spd.Status.Substring(2, 1) == "1")
                    {
                        // Production devices also show raw ADC counts and both step counters next
                        // to the pressure.
                        if (spd.Production)
                        {
                            lblPressure.Text = string.Format("Cuff Pressure: {0} mmHg | {1} counts | {2} steps | {3} steps NA", spd.Pressure, spd.ADCps, spd.Steps, spd.StepsNA);
                        }
                        else
                        {
                            lblPressure.Text = $"Cuff Pressure: {spd.Pressure} mmHg";
                        }
                        lblDiastolicPressure.Text = $"Diastolic Pressure Setting: {spd.DiastolicPressure} mmHg";
                        lblSystolicPressure.Text = $"Systolic Pressure Setting: {spd.SystolicPressure} mmHg";
                    }
            }
            catch (Exception)
            {
            }
            // Always returns an empty ConditionSite, since this panel tracks no condition.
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
        /// Builds the labels, chevron check box and status strip, taking layout and text from the
        /// SimBloodPressureUI resources, with layout suspended until all are added.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SimBloodPressureUI));
            this.lblPressure = new System.Windows.Forms.Label();
            this.lblDeviceType = new System.Windows.Forms.Label();
            this.cbChevron = new System.Windows.Forms.CheckBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbStatus = new System.Windows.Forms.ToolStripProgressBar();
            this.lblVbat = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblBeat = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSystolicPressure = new System.Windows.Forms.Label();
            this.lblDiastolicPressure = new System.Windows.Forms.Label();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // lblPressure
            //
            resources.ApplyResources(this.lblPressure, "lblPressure");
            this.lblPressure.AutoEllipsis = true;
            this.lblPressure.Name = "lblPressure";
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
            // lblSystolicPressure
            //
            resources.ApplyResources(this.lblSystolicPressure, "lblSystolicPressure");
            this.lblSystolicPressure.AutoEllipsis = true;
            this.lblSystolicPressure.Name = "lblSystolicPressure";
            //
            // lblDiastolicPressure
            //
            resources.ApplyResources(this.lblDiastolicPressure, "lblDiastolicPressure");
            this.lblDiastolicPressure.AutoEllipsis = true;
            this.lblDiastolicPressure.Name = "lblDiastolicPressure";
            //
            // SimBloodPressureUI
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.lblDiastolicPressure);
            this.Controls.Add(this.lblSystolicPressure);
            this.Controls.Add(this.lblPressure);
            this.Controls.Add(this.lblDeviceType);
            this.Controls.Add(this.cbChevron);
            this.Controls.Add(this.statusStrip1);
            this.Name = "SimBloodPressureUI";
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
        private Label lblPressure;
        private ToolStripProgressBar pbStatus;
        private ToolStripStatusLabel lblBeat;
        private ToolStripStatusLabel lblStatus;
        private ToolStripStatusLabel lblVbat;
        private Label lblSystolicPressure;
        private Label lblDiastolicPressure;
        #endregion
    }
}
