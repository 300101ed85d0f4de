/*
 * Shows which stethoscope sound a SimScope device is playing and writes one session log line per
 * change of state. Each DisplayCurrentStatus call parses spd.Status, updates lblSimulationName and
 * compares the parsed ConditionSite with the field previous, which carries state from call to
 * call. A change writes a closing line for the previous span with its length in seconds, then an
 * opening line for the new one. ForceStatusUpdate nulls previous so the next call logs the current
 * state afresh. A status that is too short, has no '.' or has non-digit site characters throws
 * inside the try, and the rest of that call is skipped.
 */
using StanPatDevice;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using static StanPatDevice.StanPatDeviceClass;
using log4net;

namespace SimSuitUIControl
{
    public class SimScopeUI : SimDeviceUI
    {
        /// <summary>
        /// Holds the last logged state and is compared only by Name and SiteID, so a new timestamp
        /// alone never triggers a log line. It is the same object the logging call returned.
        /// </summary>
        private ConditionSite previous = new ConditionSite();

        /// <summary>
        /// Static, so every SimScopeUI instance writes through this one logger; lines from
        /// different devices are told apart by the serial number in each line.
        /// </summary>
        private static readonly ILog SessionDataLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SimScopeUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nulls previous so that the first status read after construction is logged even when the
        /// device is idle.
        /// </summary>
        public SimScopeUI(StanPatDeviceClass sp)
        {
            InitializeComponent();
            spd = sp;
            lblDeviceType.Text = "SimScope";
            previous = null;
        }

        /// <summary>
        /// The next call then writes only an opening line for the current state, with no closing
        /// line for the old span.
        /// </summary>
        public override void ForceStatusUpdate()
        {
            previous = null;
        }

        public override void UpdateDeviceType(string type)
        {
            lblDeviceType.Text = "SimScope: " + type;
        }

        /// <summary>
        /// Each log line is the time of day, the serial number right-aligned to seven characters, a
        /// code, then text. Codes 1 and 3 open a playing or not-playing span, and codes 2 and 4
        /// close the previous span with its length in whole seconds. For example, a span started at
        /// 10:00:00.0 and replaced at 10:00:42.9 closes with (42s), because the int cast truncates.
        /// </summary>
        public override ConditionSite DisplayCurrentStatus()
        {
            ConditionSite tmpCS = new ConditionSite();

            try
            {
                // Status is a fixed-position string; "#1" marks a scope record and character 2
                // picks the layout version, "0" or "1". Any other version leaves the default
                // ConditionSite.
                if (spd.Listed && spd.Status.Substring(0, 2) == "#1")
                {
                    if (spd.Status.Substring(2, 1) == "0")
                    {
                        // The site field is three characters at offset 3: a leading '0' marks a
                        // usable ID, and the last two digits give the site number, so "019" gives
                        // site 19.
                        string siteID = spd.Status.Substring(3, 3);
                        // Characters 9 and 10 must read "P" and "L" for a sound to count as
                        // playing; anything else takes the not-playing branch.
                        if (spd.Status.Substring(10, 1) == "L" && spd.Status.Substring(9, 1) == "P")
                        {
                            // The condition key sits in a 12-character field from offset 19 and
                            // ends at the first '.'. With no '.', IndexOf returns -1, Substring
                            // throws and the catch returns whatever tmpCS holds so far.
                            string statusResult = spd.Status.Substring(19, 12);
                            statusResult = statusResult.Substring(0, statusResult.IndexOf('.'));
                            tmpCS = spd.GetCondition(statusResult);
                            // Throws FormatException if either site digit is not a number; the
                            // catch absorbs it before any label or log change.
                            tmpCS.SiteID = Convert.ToUInt16(siteID.Substring(1, 2));
                            tmpCS.DateTime = DateTime.Now;
                            // The site name from the condition wins; only when it is null is the
                            // name looked up from the site field. A site field whose first digit
                            // is not '0' is shown as "Bad ID".
                            if (tmpCS.SiteName == null)
                            {
                                if (siteID.Substring(0, 1) == "0")
                                {
                                    tmpCS.SiteName = spd.GetSiteName(Convert.ToUInt16(siteID.Substring(1, 2)));
                                }
                                else
                                {
                                    tmpCS.SiteName = "Bad ID";
                                }
                            }
                            lblSimulationName.Text = $"SimScope: {tmpCS.Name}";
                            tmpCS.Active = true;
                            // previous is null after construction or ForceStatusUpdate, so the
                            // current state is always logged once then.
                            if (previous == null)
                            {
                                SessionDataLog.Info(string.Format("{0},{1,7},1,: {2} {3} playing: {4}, {5}", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, tmpCS.SiteName, tmpCS.Name));
                                previous = tmpCS;
                            }
                            else if (tmpCS.Name != previous.Name || tmpCS.SiteID != previous.SiteID)
                            {
                                // Name or site changed, so the previous span is closed first;
                                // previous.Active being false means the device had been idle, so
                                // the close uses code 4.
                                if (!previous.Active)
                                {
                                    SessionDataLog.Info(string.Format("{0},{1,7},4,: ({4}s) {2} {3} not playing", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, (int)(tmpCS.DateTime - previous.DateTime).TotalSeconds));
                                }
                                else
                                {
                                    SessionDataLog.Info(string.Format("{0},{1,7},2,: ({6}s) {2} {3} playing: {4}, {5}", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, previous.SiteName, previous.Name, (int)(tmpCS.DateTime - previous.DateTime).TotalSeconds));
                                }
                                // Then the new span is opened, so each change writes exactly two
                                // lines.
                                SessionDataLog.Info(string.Format("{0},{1,7},1,: {2} {3} playing: {4}, {5}", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, tmpCS.SiteName, tmpCS.Name));
                                previous = tmpCS;
                            }
                        }
                        else
                        {
                            // tmpCS here is a fresh ConditionSite, so the change test compares its
                            // default Name and SiteID with previous. A stop is logged only when
                            // those differ.
                            lblSimulationName.Text = "SimScope not playing";
                            tmpCS.Active = false;
                            tmpCS.DateTime = DateTime.Now;
                            if (previous == null)
                            {
                                SessionDataLog.Info(string.Format("{0},{1,7},3,: {2} {3} not playing", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name));
                                previous = tmpCS;
                            }
                            else if (tmpCS.Name != previous.Name || tmpCS.SiteID != previous.SiteID)
                            {
                                // Going idle after playing closes the playing span with the old
                                // site and condition names before the idle line is logged.
                                if (previous.Active)
                                {
                                    SessionDataLog.Info(string.Format("{0},{1,7},2,: ({6}s) {2} {3} playing: {4}, {5}", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, previous.SiteName, previous.Name, (int)(tmpCS.DateTime - previous.DateTime).TotalSeconds));
                                }
                                else
                                {
                                    SessionDataLog.Info(string.Format("{0},{1,7},4,: ({4}s) {2} {3} not playing", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, (int)(tmpCS.DateTime - previous.DateTime).TotalSeconds));
                                }
                                SessionDataLog.Info(string.Format("{0},{1,7},3,: {2} {3} not playing", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name));
                                previous = tmpCS;
                            }
                        }
                    }
                    else if (spd.Status.Substring(2, 1) == "1")
                    {
                        // Version 1 uses the same offsets as version 0 and adds Korotkoff phase
                        // handling and the verification-mode rename.
                        string siteID = spd.Status.Substring(3, 3);
                        if (spd.Status.Substring(10, 1) == "L" && spd.Status.Substring(9, 1) == "P")
                        {
                            string statusResult = spd.Status.Substring(19, 12);
                            statusResult = statusResult.Substring(0, statusResult.IndexOf('.'));

                            // Parsed once here and reused for both the phase check and SiteID.
                            uint siteNumber = Convert.ToUInt16(siteID.Substring(1, 2));
                            char korotkoffPhase = ' ';
                            // At sites 19 and 20, a last key digit from 0 to 5 is read as the
                            // Korotkoff phase. It is replaced by '0', so one condition covers
                            // every phase. For example, "AB3" becomes "AB0" with phase '3'.
                            if (siteNumber == 19 || siteNumber == 20)
                            {
                                // An empty key, caused by a '.' at the start of the field, makes
                                // Last throw into the catch.
                                char lastStatusChar = statusResult.Last();
                                if (lastStatusChar >= '0' && lastStatusChar <= '5')
                                {
                                    korotkoffPhase = lastStatusChar;
                                    statusResult = statusResult.Substring(0, statusResult.Length - 1) + "0";
                                }
                            }
                            
                            // The phase-free key is the one looked up, so GetCondition never sees
                            // the phase digit.
                            tmpCS = spd.GetCondition(statusResult);
                            tmpCS.SiteID = siteNumber;
                            tmpCS.DateTime = DateTime.Now;
                            // When the condition already has a site name, the '9' rename below
                            // never happens.
                            if (tmpCS.SiteName == null)
                            {
                                if (siteID.Substring(0, 1) == "0")
                                {
                                    tmpCS.SiteName = spd.GetSiteName(Convert.ToUInt16(siteID.Substring(1, 2)));
                                }
                                else
                                {
                                    // A site field starting with '9' renames the condition to
                                    // verification mode as well as marking the ID bad.
                                    if (siteID.Substring(0, 1) == "9")
                                    {
                                        tmpCS.Name = "Verfication Mode";
                                    }
                                    tmpCS.SiteName = "Bad ID";
                                }
                            }
                            // ' ' means no phase was read. Phase '0' shows plain "Korotkoff" and
                            // phases 1 to 5 show the number.
                            if (korotkoffPhase == ' ')
                            {
                                lblSimulationName.Text = $"SimScope: {tmpCS.Name}";
                            }
                            else if(korotkoffPhase == '0')
                            {
                                lblSimulationName.Text = $"SimScope: {tmpCS.Name}, Korotkoff";
                            }
                            else
                            {
                                lblSimulationName.Text = $"SimScope: {tmpCS.Name}, Korotkoff (Phase {korotkoffPhase})";
                            }

                            tmpCS.Active = true;
                            // Same change test and two-line logging as version 0. A phase change
                            // alone keeps Name and SiteID, so it updates the label without writing
                            // a log line.
                            if (previous == null)
                            {
                                SessionDataLog.Info(string.Format("{0},{1,7},1,: {2} {3} playing: {4}, {5}", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, tmpCS.SiteName, tmpCS.Name));
                                previous = tmpCS;
                            }
                            else if (tmpCS.Name != previous.Name || tmpCS.SiteID != previous.SiteID)
                            {
                                if (!previous.Active)
                                {
                                    SessionDataLog.Info(string.Format("{0},{1,7},4,: ({4}s) {2} {3} not playing", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, (int)(tmpCS.DateTime - previous.DateTime).TotalSeconds));
                                }
                                else
                                {
                                    SessionDataLog.Info(string.Format("{0},{1,7},2,: ({6}s) {2} {3} playing: {4}, {5}", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, previous.SiteName, previous.Name, (int)(tmpCS.DateTime - previous.DateTime).TotalSeconds));
                                }
                                SessionDataLog.Info(string.Format("{0},{1,7},1,: {2} {3} playing: {4}, {5}", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, tmpCS.SiteName, tmpCS.Name));
                                previous = tmpCS;
                            }
                        }
                        else
                        {
                            // Idle handling is the same as in version 0.
                            lblSimulationName.Text = "SimScope not playing";
                            tmpCS.Active = false;
                            tmpCS.DateTime = DateTime.Now;
                            if (previous == null)
                            {
                                SessionDataLog.Info(string.Format("{0},{1,7},3,: {2} {3} not playing", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name));
                                previous = tmpCS;
                            }
                            else if (tmpCS.Name != previous.Name || tmpCS.SiteID != previous.SiteID)
                            {
                                if (previous.Active)
                                {
                                    SessionDataLog.Info(string.Format("{0},{1,7},2,: ({6}s) {2} {3} playing: {4}, {5}", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, previous.SiteName, previous.Name, (int)(tmpCS.DateTime - previous.DateTime).TotalSeconds));
                                }
                                else
                                {
                                    SessionDataLog.Info(string.Format("{0},{1,7},4,: ({4}s) {2} {3} not playing", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name, (int)(tmpCS.DateTime - previous.DateTime).TotalSeconds));
                                }
                                SessionDataLog.Info(string.Format("{0},{1,7},3,: {2} {3} not playing", tmpCS.DateTime.TimeOfDay, spd.FWConfig.SerialNumber, spd.GetSimDeviceName(), spd.Name));
                                previous = tmpCS;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Returns the default ConditionSite when the status is not listed, is not a scope
            // record or has an unknown version.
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
        /// Creates the panel's controls and applies layout and text from the SimScopeUI resources;
        /// both constructors call it before touching lblDeviceType.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SimScopeUI));
            this.lblSimulationName = new System.Windows.Forms.Label();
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
            // lblSimulationName
            //
            resources.ApplyResources(this.lblSimulationName, "lblSimulationName");
            this.lblSimulationName.AutoEllipsis = true;
            this.lblSimulationName.Name = "lblSimulationName";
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
            // SimScopeUI
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.lblSimulationName);
            this.Controls.Add(this.lblDeviceType);
            this.Controls.Add(this.cbChevron);
            this.Controls.Add(this.statusStrip1);
            this.Name = "SimScopeUI";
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
        private Label lblSimulationName;
        private ToolStripProgressBar pbStatus;
        private ToolStripStatusLabel lblBeat;
        private ToolStripStatusLabel lblVbat;
        private ToolStripStatusLabel lblStatus;
        #endregion
    }
}
