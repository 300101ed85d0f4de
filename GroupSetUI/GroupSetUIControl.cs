/*
 * Shows one group set as a group box titled with the group name, a label with the sound set name,
 * and a chevron toggle that shows or hides a top-down panel holding one SiteUIControl per site.
 * All direct children of the group box start disabled and greyed. Entering the box enables them
 * and writes the selected group path into the shared device object. Leaving it stops any playing
 * site and disables them again. Double-clicks press the form's "btnRemove" button, and the
 * constructor disposes the control and rethrows if setup fails.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SiteUI;
using StanPatDevice;

namespace GroupSetUI
{
    public partial class GroupSetUIControl : UserControl
    {
        public GroupSetUIControl(StanPatDeviceClass stanPat, GroupSet groupSet)
        {
            try
            {
                InitializeComponent();
                //Load Chevron Images
                Assembly curAssembly = Assembly.GetExecutingAssembly();
                // The designer leaves components null, so it is created here; the ImageList and
                // ToolTip attached to it are then released by Dispose.
                components = new System.ComponentModel.Container();
                ImageList imageList = new ImageList(components);
                cbChevron.ImageList = imageList;
                // The size is set before any image is added, so both images are stored at 32x32.
                cbChevron.ImageList.ImageSize = new System.Drawing.Size(32, 32);
                // Index 0 is the down chevron for the closed state and index 1 the up chevron for
                // the open state; cbChevron_CheckedChanged switches between these indexes.
                imageList.Images.Add(Image.FromStream(curAssembly.GetManifestResourceStream("chevron down 32x32.png")));
                imageList.Images.Add(Image.FromStream(curAssembly.GetManifestResourceStream("chevron up 32x32.png")));
                cbChevron.ImageIndex = 0;
                GroupSet = groupSet;
                StanPat = stanPat;
                // The selection is cleared here and set again only when a group box raises Enter.
                stanPat.SelectedGroupName = null;
                flpSites.SuspendLayout();
                gbGroupSet.SuspendLayout();
                SuspendLayout();
                gbGroupSet.Text = GroupSet.Name;
                // The chevron is hidden only when no site ID lies in 86 to 90 inclusive and the
                // "Bionic Hybrid Simulator" device is selected. For example, sites 12 and 40 with
                // that device hide it, while a site 88 keeps it visible.
                bool hasSite86To90 = false;
                foreach (SiteSound soundsite in GroupSet.SoundSet.Sites)
                {
                    if (soundsite.Site.SiteID <= 90 && soundsite.Site.SiteID >= 86)
                    {
                        hasSite86To90 = true;
                        break;
                    }
                }
                if (!hasSite86To90 && StanPat.HasSelectedDevice("Bionic Hybrid Simulator"))
                {
                    cbChevron.Visible = false;
                }
                lblScenarioName.Text = GroupSet.SoundSet.Name;
                foreach (SiteSound soundsite in GroupSet.SoundSet.Sites)
                {
                    SiteUIControl ctrl = new SiteUIControl(StanPat, soundsite);
                    ctrl.Name = "SiteUIControl";
                    flpSites.Controls.Add(ctrl);
                }
                //Disable all sub-controls
                flpSites.Visible = false;
                // This also disables the chevron and the sites panel, so nothing in the group can
                // be used until the box is entered.
                foreach (Control ctrl in gbGroupSet.Controls)
                {
                    ctrl.Enabled = false;
                }


                //Add Tooltip
                cbChevronToolTip = new ToolTip(components);
                cbChevronToolTip.AutoPopDelay = 5000;
                cbChevronToolTip.InitialDelay = 1000;
                cbChevronToolTip.ReshowDelay = 500;
                cbChevronToolTip.ShowAlways = true;

                // Set up the ToolTip text for the chevron button.
                cbChevronToolTip.SetToolTip(this.cbChevron, "Open");
                // Layout is resumed from the innermost container outward, so the group box and the
                // control size themselves from the filled sites panel.
                flpSites.ResumeLayout(true);
                flpSites.PerformLayout();
                gbGroupSet.ResumeLayout(false);
                gbGroupSet.PerformLayout();
                ResumeLayout(false);

            }
            catch
            {
                // Releases whatever was created before the failure; the bare throw keeps the
                // original exception and stack.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Builds only the designer layout with an empty group set; no site controls, chevron
        /// images or tooltip are created.
        /// </summary>
        public GroupSetUIControl()
        {
            try
            {
                InitializeComponent();
                GroupSet = new StanPatDevice.GroupSet();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        System.ComponentModel.ComponentResourceManager resources;
        public GroupSet GroupSet;
        public StanPatDeviceClass StanPat;
        private Label lblScenarioName;
        private FlowLayoutPanel flpSites;
        private CheckBox cbChevron;
        private int min_height;
        private int max_height;
        private Panel panel1;
        private ToolTip cbChevronToolTip;
        public Collection<SiteUIControl> Sites;
        private GroupBox gbGroupSet;

        /// <summary>
        /// Records the selection as the text of the group box's third ancestor, a backslash and the
        /// group name. For example, "Mix" and "Drums" give "Mix\Drums".
        /// </summary>
        private void gbGroupSet_Enter(object sender, EventArgs e)
        {
            foreach (Control ctrl in gbGroupSet.Controls)
            {
                ctrl.Enabled = true;
            }
            gbGroupSet.ForeColor = System.Drawing.SystemColors.ControlText;
            StanPat.SelectedGroupName = this.gbGroupSet.Parent.Parent.Parent.Text + "\\" + this.gbGroupSet.Text;
        }
        /// <summary>
        /// Enabled sites are checked by full type name, and any that are playing are stopped before
        /// all children are disabled. SelectedGroupName is left unchanged.
        /// </summary>
        private void gbGroupSet_Leave(object sender, EventArgs e)
        {
            foreach (Control ctrl in flpSites.Controls)
            {
                if (ctrl.Enabled && ctrl.GetType().ToString() == "SiteUI.SiteUIControl")
                {
                    SiteUIControl siteControl = (SiteUIControl)ctrl;
                    if (siteControl.IsPlaying) { siteControl.StopPlaying(); }
                }
            }
            foreach (Control ctrl in gbGroupSet.Controls)
            {
                ctrl.Enabled = false;
            }
            gbGroupSet.ForeColor = System.Drawing.SystemColors.ControlDark;
        }
        /// <summary>
        /// Focusing the box can raise Enter, which activates the group.
        /// </summary>
        private void gbGroupSet_MouseClick(object sender, MouseEventArgs e)
        {
            gbGroupSet.Focus();
        }
        /// <summary>
        /// Presses the first control named "btnRemove" found anywhere on the owning form.
        /// </summary>
        private void gbGroupSet_DoubleClick(object sender, EventArgs e)
        {
            ((Button)FindForm().Controls.Find("btnRemove", true)[0]).PerformClick();
        }
        private void lblScenarioName_DoubleClick(object sender, EventArgs e)
        {
            ((Button)FindForm().Controls.Find("btnRemove", true)[0]).PerformClick();
        }
        private void lblVolume_DoubleClick(object sender, EventArgs e)
        {
            ((Button)FindForm().Controls.Find("btnRemove", true)[0]).PerformClick();
        }
        private void lblMute_DoubleClick(object sender, EventArgs e)
        {
            ((Button)FindForm().Controls.Find("btnRemove", true)[0]).PerformClick();
        }
        private void lblSite_DoubleClick(object sender, EventArgs e)
        {
            ((Button)FindForm().Controls.Find("btnRemove", true)[0]).PerformClick();
        }

        /// <summary>
        /// Errors are reported through StanPat.SendMessageNL instead of propagating out of the
        /// event.
        /// </summary>
        private void cbChevron_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbChevron.Checked)
                {
                    flpSites.Visible = true;
                    cbChevron.ImageIndex = 1;
                    cbChevronToolTip.SetToolTip(this.cbChevron, "Close");
                }
                else
                {
                    flpSites.Visible = false;
                    cbChevron.ImageIndex = 0;
                    cbChevronToolTip.SetToolTip(this.cbChevron, "Open");
                }
            }
            catch (Exception ex)
            {
                StanPat.SendMessageNL(ex.Message);
            }
        }
    }
}
