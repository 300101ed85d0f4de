/*
 * Handles the main form's events: toolbar buttons, the custom scenario list, voice prompts, the
 * WiFi access point combo box and panel layout. When the selected device has ControlMode 1, the
 * scenario, WiFi and restore actions queue the command "a" on that device's RequestQueue, lock the
 * form, show the progress bar and start a worker thread that carries the action on; in other modes
 * the WiFi and scenario actions run at once on the UI thread. The registration methods check a
 * device's IP address and serial number against StanPatUserConfigSection and ask the user whether
 * to save or update the entry through SimScopeIPForm. The WiFi handlers share the static form1
 * instance, its selectedAccessPoint, currentAccessPoint, multicast and restartMulticast members,
 * and persist the last access point through SaveAP.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using StanPatDevice;
using StanPatDevices;
using GroupSetUI;
using SimpleWifi;
using SimpleWifi.Win32.Interop;
using Encryption;
using System.Windows.Threading;

namespace t1
{
        public partial class Form1 : Form
        {
                /// <summary>
                /// Takes one of two paths. If a device is selected and has ControlMode 1, the
                /// dialog is not opened here: the method checks the firmware, queues a request and
                /// hands the rest to WaitSDCardMountOpenWiFiThreadProc on a new STA thread. If no
                /// device is selected, or it has another mode, a WiFiConfigForm opens modally right
                /// away.
                /// </summary>
                private void tsbWiFiConfig_Click(object sender, EventArgs e)
                {
                        // Do this so that focus is removed from comboBox1, whose 
                        // content may also be changed by exiting preferences dialog.
                        toolStrip1.Focus();

                        // The null test comes first, so the && stops ControlMode from being read
                        // on a null device. A missing device falls through to the else branch,
                        // which opens the dialog without queuing anything.
                        if (StanPatDevicesClass.SelectedStanPat != null && StanPatDevicesClass.SelectedStanPat.ControlMode == 1)
                        {
                                // This check runs before the status text, progress bar and form
                                // lock are set, so returning here leaves nothing to undo.
                                if (StanPatDevicesClass.SelectedStanPat.ValidFWVersion() == false) // Firmware is out of date.
                                {
                                        MessageBox.Show(String.Format("Old firmware detected. Cannot display this window."),
                                                                        "SimScope");
                                        return;
                                }

                                // Nothing on this path turns these three off again, so the form
                                // stays locked and the progress bar keeps running after the click
                                // handler returns.
                                UpdateStatus("Please Wait. Accessing WiFi.cfg file ...");
                                EnableProgressBar(true);
                                SetLockOnForm(true);

                                // Enqueue request to unlock SD card.
                                SimScopeRequest simScopeRequest = new SimScopeRequest(
                                                                        new StanPatDeviceClass.SendCommandDelegate(StanPatDevicesClass.SelectedStanPat.SendCommand), "a");
                                // The request wraps the device's SendCommand as a delegate with
                                // the command text "a". It is only queued here, and this method
                                // does not wait for it to be sent.
                                StanPatDevicesClass.SelectedStanPat.RequestQueue.Enqueue(simScopeRequest);

                                // Create thread to handle open wifiSettings Form.
                                Thread thd = new System.Threading.Thread(WaitSDCardMountOpenWiFiThreadProc);
                                // The thread proc waits for the card, then opens the dialog on
                                // the window's thread.
                                thd.SetApartmentState(ApartmentState.STA);
                                // The thread is neither kept nor joined, so the handler returns at
                                // once. Because IsBackground is left at its default of false, the
                                // thread keeps the process alive until it finishes.
                                thd.Start();
                        }
                        else // StanPat is in local mode or StanPat is not connected.
                        {
                                // Reflect settings changes onto GUI.
                                WiFiConfigForm wifi = new WiFiConfigForm(form1);
                                // The dialog is stored in the wiFiConfigForm field before
                                // ShowDialog, so it can be reached through that field while
                                // ShowDialog blocks. The field still refers to it after the dialog
                                // closes.
                                wiFiConfigForm = wifi;
                                wifi.ShowDialog();
                        }
                }

                /// <summary>
                /// Hands a fixed web address to Process.Start. tsbELearning_Click passes the same
                /// address.
                /// </summary>
                private void tsbHome_Click(object sender, EventArgs e)
                {
                        System.Diagnostics.Process.Start("www.drabetra.com");
                }

                private void tsbELearning_Click(object sender, EventArgs e)
                {
                        System.Diagnostics.Process.Start("www.drabetra.com");
                }

                /// <summary>
                /// Asks for a scenario name in NewScenarioForm and switches groupBar1 to item 1. If
                /// a device is selected, the name moves into CustomScenario and btnSaveSelection's
                /// click does the saving. With no device selected, the name is only left in
                /// txtScenario.
                /// </summary>
                private void btnSaveScenario_Click(object sender, EventArgs e)
                {
                        NewScenarioForm newScenarioForm = new NewScenarioForm();
                        if (newScenarioForm.ShowDialog() == DialogResult.OK)
                        {
                                groupBar1.SelectedItem = 1;
                                this.txtScenario.Text = newScenarioForm.NewScenarioName;
                                if (StanPatDevicesClass.SelectedStanPat != null)
                                {
                                        // btnDeleteScenario_Click sends its work through the same
                                        // btnSaveSelection click with this flag set to true.
                                        // Clearing it here marks this pass as a save and not a
                                        // delete.
                                        StanPatDevicesClass.SelectedStanPat.CustomScenarioDeleteOperation = false;
                                        StanPatDevicesClass.SelectedStanPat.CustomScenario = this.txtScenario.Text;
                                        // The text box is emptied before the click, so the new
                                        // name reaches the save only through CustomScenario.
                                        this.txtScenario.Text = "";
                                        // PerformClick raises Click only when the button can be
                                        // selected, so nothing happens while btnSaveSelection is
                                        // hidden or disabled. groupBar2_GroupBarItemSelected hides
                                        // it whenever voice prompts are shown.
                                        this.btnSaveSelection.PerformClick();
                                }
                        }
                }

                private void btnDeleteScenario_Click(object sender, EventArgs e)
                {
                        // With no scenario selected, only a message is shown and nothing is sent
                        // to the device.
                        if (lbScenarios.SelectedItem == null)
                        {
                                string title = "SimScope";
                                MessageBox.Show(String.Format("Please select a Scenario from Custom Scenarios list", title), title);
                        }
                        else
                        {
                                // Delete reuses the save path. The flag is set to true,
                                // CustomScenario is set to the selected item's text, and
                                // btnSaveSelection's click then carries out the operation.
                                StanPatDevicesClass.SelectedStanPat.CustomScenarioDeleteOperation = true;
                                StanPatDevicesClass.SelectedStanPat.CustomScenario = lbScenarios.SelectedItem.ToString();
                                this.btnSaveSelection.PerformClick();
                        }
                }

                /// <summary>
                /// Only a child node sets the group. A click on a root node has no parent, so
                /// SelectedGroupName keeps its old value.
                /// </summary>
                private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
                {
                        if (e.Node.Parent != null)
                        {
                                // The parent's FullPath is stored, not the clicked node's. For
                                // node C under B under root A, with the default "\" separator,
                                // this stores "A\B".
                                StanPatDevicesClass.SelectedStanPat.SelectedGroupName = e.Node.Parent.FullPath;
                        }
                }

                /// <summary>
                /// Returns "Bad IP address." when all four address bytes are zero. Otherwise it
                /// looks up the dotted address and the firmware serial number in the user
                /// configuration, and for three of the four known/unknown combinations asks whether
                /// to save or update. It returns null whether the user answers Yes or No.
                /// </summary>
                public static string RegisterSimScope(StanPatDeviceClass spd)
                {
                        StringBuilder IP = new StringBuilder();

                        // The all-zero address is rejected before any lookup or prompt, so no
                        // dialog ever opens for it.
                        if (spd.NetworkParameters.IPAddress[0] == 0 &&
                                spd.NetworkParameters.IPAddress[1] == 0 &&
                                spd.NetworkParameters.IPAddress[2] == 0 &&
                                spd.NetworkParameters.IPAddress[3] == 0)
                        {
                                return "Bad IP address.";
                        }

                        // The four bytes are formatted in index order with dots between them. The
                        // resulting string is the key for the IP lookup, the delete and the form
                        // below.
                        IP.Append(String.Format("{0}.{1}.{2}.{3}",
                                spd.NetworkParameters.IPAddress[0],
                                spd.NetworkParameters.IPAddress[1],
                                spd.NetworkParameters.IPAddress[2],
                                spd.NetworkParameters.IPAddress[3]));

                        // Each lookup is reduced to a 0/1 byte. The branches below cover all four
                        // combinations exactly once.
                        byte isIP = StanPatUserConfigSection.IPAddressExist(IP.ToString()) ? (byte)1 : (byte)0;
                        byte isSN = StanPatUserConfigSection.SNExist(spd.FWConfig.SerialNumber) ? (byte)1 : (byte)0;
                        string title;

                        // Neither the IP nor the serial is stored. Button2 (No) is the default, so
                        // pressing Enter declines and nothing is saved.
                        if (isIP == 0 && isSN == 0)
                        {
                                title = "SimScope";
                                if (MessageBox.Show(String.Format("Found new {1} at IP address: {0}. Do you want to save it?",
                                                                                                        IP.ToString(),
                                                                                                        title),
                                                                                                                title,
                                                                                                                MessageBoxButtons.YesNo,
                                                                                                                MessageBoxIcon.Question,
                                                                                                                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                                {
                                        new SimScopeIPForm(IP.ToString(), spd.FWConfig.SerialNumber).ShowDialog();
                                }
                        }
                        else if (isIP == 1 && isSN == 0)
                        {
                                title = "SimScope";
                                if (MessageBox.Show(String.Format("Found new {1} at already registered IP address: {0}. Do you want to update the information?",
                                                                                                                        IP.ToString(),
                                                                                                                        title),
                                                                                                                title,
                                                                                                                MessageBoxButtons.YesNo,
                                                                                                                MessageBoxIcon.Question,
                                                                                                                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                                {
                                        // The IP is stored but the serial is new. The entry stored
                                        // under this IP is deleted first, then the form opens with
                                        // the same IP and the new serial number.
                                        StanPatUserConfigSection.DeleteSimScopesIP(IP.ToString());
                                        new SimScopeIPForm(IP.ToString(), spd.FWConfig.SerialNumber).ShowDialog();
                                }
                        }
                        else if (isIP == 1 && isSN == 1)
                        {
                                // Nothing to do.
                        }
                        else // isIP == 0 && isSN == 1
                        {
                                title = "SimScope";
                                if (MessageBox.Show(String.Format("{1} with serial number {2} has a new IP address: {0}. Do you want to update the information?",
                                                                        IP.ToString(),
                                                                        title,
                                                                        spd.FWConfig.SerialNumber), title,
                                                                        MessageBoxButtons.YesNo,
                                                                        MessageBoxIcon.Question,
                                                                        MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                                {
                                        // The serial is stored but the IP is new. The entry for
                                        // this serial number is deleted, then the form opens with
                                        // the new IP.
                                        StanPatUserConfigSection.DeleteSimScopesSN(spd.FWConfig.SerialNumber);
                                        new SimScopeIPForm(IP.ToString(), spd.FWConfig.SerialNumber).ShowDialog();
                                }
                        }
                        // Null signals success to the caller. The "Bad IP address." text above is
                        // the only other return value.
                        return null;
                }

                public static String MulticastRegisterSimScope(StanPatDeviceClass spd)
                {
                        try
                        {
                                string title;
                                byte isSN = StanPatUserConfigSection.SNExist(spd.FWConfig.SerialNumber) ? (byte)1 : (byte)0;

                                // Unlike RegisterSimScope, a known serial gets no prompt here and
                                // the IP is never compared.
                                if (isSN == 0)
                                {
                                        title = "SimScope";
                                        if (MessageBox.Show(String.Format("Found new {0} with serial number: {1}. Please give it a name.",
                                                                            spd.GetSimDeviceName(),
                                                                            spd.FWConfig.SerialNumber), title,
                                                                            MessageBoxButtons.YesNo,
                                                                            MessageBoxIcon.Question,
                                                                            MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                                        {
                                                new SimScopeIPForm("0.0.0.0", spd.FWConfig.SerialNumber).ShowDialog();
                                        }
                                }

                                // The name lookup runs after both Yes and No. When GetName returns
                                // null, for example for serial "A123" with no stored name, the
                                // device's Name becomes "A123".
                                String n = StanPatUserConfigSection.GetName(spd.FWConfig.SerialNumber);
                                if (n != null)
                                {
                                        spd.Name = n;
                                }
                                else
                                {
                                        spd.Name  = spd.FWConfig.SerialNumber;
                                }

                                return null;
                        }
                        catch (Exception exc)
                        {
                                // Catching everything keeps a failed lookup or dialog from
                                // propagating to the caller. The message is both logged and
                                // returned.
                                AppendText(String.Format("'MulticastRegisterSimScope()' throws exception: {0}", exc.Message));
                                return exc.Message;
                        }
                }

                /// <summary>
                /// Clamps val into the scrollbar's Minimum..Maximum before assigning it, because
                /// ScrollProperties.Value throws ArgumentOutOfRangeException outside that range.
                /// With Minimum 0 and Maximum 100, a val of 150 becomes 100 and -5 becomes 0.
                /// </summary>
                public void setScrollValue(System.Windows.Forms.ScrollProperties scrollbar, int val)
                {
                        if (val < scrollbar.Minimum)
                        {
                                val = scrollbar.Minimum;
                        }

                        if (val > scrollbar.Maximum)
                        {
                                val = scrollbar.Maximum;
                        }

                        scrollbar.Value = val;
                }

                /// <summary>
                /// Owner-draw handler for the device combo box. An item is drawn from its text if
                /// it is a string, or from ComboBoxName if it is a device. Index -1 means there is
                /// no item to draw, so the method draws nothing.
                /// </summary>
                private void cbxSelectedStanPat_DrawItem(object sender, DrawItemEventArgs e)
                {
                        if (e.Index >= 0)
                        {
                                // default background
                                e.DrawBackground();

                                // select the font and brush to draw the text with
                                using Font font = new Font(FontFamily.GenericSansSerif, this.Font.Size, FontStyle.Regular);

                                string cbxItemText;
                                // The test is for exactly String. Every other item is cast to
                                // StanPatDeviceClass, so the list may only hold strings and
                                // StanPatDeviceClass objects.
                                if (cbxSelectedStanPat.ComboBox.Items[e.Index].GetType() == typeof(String))
                                {
                                        cbxItemText = cbxSelectedStanPat.ComboBox.Items[e.Index].ToString();
                                }
                                else
                                {
                                        cbxItemText = ((StanPatDeviceClass) (cbxSelectedStanPat.ComboBox.Items[e.Index])).ComboBoxName;
                                }

                                var bounds = e.Bounds;

                                var height = (float)(bounds.Height);
                                // Centres the text vertically in the item. With an item 20 high
                                // and a font size of 9, offset is (20 - 9) * 0.5 = 5.5, so drawing
                                // starts 5.5 below the top of the item.
                                var offset = (height - this.Font.Size) * 0.5;

                                var rectf = new RectangleF(bounds.X,
                                        (float)(bounds.Y + offset), // y relative position
                                        bounds.Width, // width remaining on the line
                                        bounds.Height);

                                // The text is always black. Selection is shown only by the
                                // background that DrawBackground chose for the item's state.
                                e.Graphics.DrawString(cbxItemText, font, Brushes.Black, rectf);

                                e.DrawFocusRectangle();
                        }
                }

                /// <summary>
                /// Owner-draw handler for the custom scenario list. It fills the background
                /// (CornflowerBlue when selected), draws the item text centred vertically, draws
                /// the focus rectangle, then widens the list's scroll range if needed.
                /// </summary>
                private void lbScenarios_DrawItem(Object sender, DrawItemEventArgs e)
                {
                        // Index is -1 when there is no item to draw, e.g. an empty list.
                        if (e.Index < 0)
                        {
                                return;
                        }

                        if ((e.State & DrawItemState.Selected) != 0)
                        {
                                // Highlight the selected item.
                                e.Graphics.FillRectangle(System.Drawing.Brushes.CornflowerBlue, e.Bounds);
                        }
                        else
                        {
                                // Other items get the default control background.
                                using SolidBrush brush = new SolidBrush(Control.DefaultBackColor);
                                e.Graphics.FillRectangle(brush, e.Bounds);
                        }

                        // Draw the current item text
                        var height = (float)(((ListBox)sender).ItemHeight);
                        // Centres using the item height and the font's line height in pixels. With
                        // ItemHeight 20 and GetHeight() 15, offset is 2.5.
                        var offset = (height - this.Font.GetHeight()) * 0.5;

                        e.Graphics.DrawString(lbScenarios.Items[e.Index].ToString(),
                                                                        this.Font,
                                                                        System.Drawing.Brushes.Black,
                                                                        e.Bounds.X,
                                                                        (float)(e.Bounds.Y + offset));

                        // Draw the focus rectangle
                        e.DrawFocusRectangle();

                        // HorizontalExtent only ever grows here, to the widest item drawn so far.
                        // Removing a long item does not shrink it. The measured width is truncated
                        // to int, so 230.7 becomes 230.
                        SizeF stringSize = new SizeF();
                        using Graphics graphics = lbScenarios.CreateGraphics();
                        stringSize = graphics.MeasureString(lbScenarios.Items[e.Index] as string, lbScenarios.Font);
                        int width = (int)stringSize.Width;
                        if (width > lbScenarios.HorizontalExtent)
                        {
                                lbScenarios.HorizontalExtent = width;
                        }
                }

                /// <summary>
                /// Builds the scenario file path DevicePath\Scenarios\&lt;selected name&gt;.xml.
                /// With ControlMode 1 it queues "a", locks the form and passes the path to
                /// WaitSDCardMountLoadCustomSelectionThreadProc on a new thread. Otherwise it loads
                /// the file at once with Module1.LoadCustomSelection. Any exception, for example
                /// with no device or no selected item, is shown in a message box.
                /// </summary>
                private void lbScenarios_DoubleClick(object sender, EventArgs e)
                {
                        Thread thd = null;

                        try
                        {
                                if (StanPatDevicesClass.SelectedStanPat.ControlMode == 1)
                                {
                                        UpdateStatus("Please Wait. Loading Custom Scenario ...");
                                        EnableProgressBar(true);
                                        SetLockOnForm(true);

                                        // Enqueue request to unlock SD card.
                                        SimScopeRequest simScopeRequest = new SimScopeRequest(
                                                                                new StanPatDevice.StanPatDeviceClass.SendCommandDelegate(StanPatDevicesClass.SelectedStanPat.SendCommand), "a");
                                        StanPatDevicesClass.SelectedStanPat.RequestQueue.Enqueue(simScopeRequest);

                                        // Create thread to handle loadingCustomSelection.
                                        thd = new Thread(WaitSDCardMountLoadCustomSelectionThreadProc);
                                        // The path is built on the UI thread and passed through
                                        // Thread.Start(object), so the worker never reads
                                        // lbScenarios. With DevicePath "D:\" and item "Drill", the
                                        // path is "D:\Scenarios\Drill.xml".
                                        thd.Start(Path.Combine(StanPatDevicesClass.SelectedStanPat.DevicePath, "Scenarios",
                                                                        lbScenarios.SelectedItem.ToString() + ".xml"));
                                }
                                else
                                {
                                        // Without ControlMode 1 no request is queued, and the form
                                        // is neither locked nor shown as busy.
                                        Module1.LoadCustomSelection(Path.Combine(StanPatDevicesClass.SelectedStanPat.DevicePath,
                                                                                                        "Scenarios", lbScenarios.SelectedItem.ToString() + ".xml"));
                                }
                        }
                        catch (Exception ex)
                        {
                                MessageBox.Show(String.Format("'lbScenarios_DoubleClick()' throws exception: {0}", ex.Message), "SimScope");
                        }
                }

                /// <summary>
                /// Reuses the double-click handler, passing null for the event arguments, which
                /// that handler does not read. The selection is cleared afterwards in every case.
                /// </summary>
                private void btnSelectScenario_Click(object sender, EventArgs e)
                {
                        if (lbScenarios.SelectedItem == null)
                        {
                                string title = "SimScope";
                                MessageBox.Show(String.Format("Please select a Scenario from Custom Scenarios list", title), title);
                        }
                        else
                        {
                                lbScenarios_DoubleClick(lbScenarios, null);
                        }
                        // By the time this runs, the double-click handler has already built the
                        // file path, so clearing the selection does not change which file loads.
                        lbScenarios.SelectedIndex = -1;
                }

                /// <summary>
                /// Leaving the scenarios group box clears the selection. After that, SelectedItem
                /// is null, and the select and delete buttons show their prompt instead of acting.
                /// </summary>
                private void gbScenarios_Leave(object sender, EventArgs e)
                {
                        lbScenarios.SelectedIndex = -1;
                }

                /// <summary>
                /// Callback given to ConnectAsync in cbSimSuit_SelectedIndexChanged. Only a
                /// successful connect sets restartMulticast. After a failure, multicast stays ended
                /// and is not flagged for restart here.
                /// </summary>
                private void OnConnectedComplete(bool success)
                {
                        AppendText(String.Format("\n{0} : OnConnectedComplete success: {1}", DateTime.Now.TimeOfDay, success));
                        if (success)
                        {
                                AppendText(String.Format("\n{0} : Connected to AP", DateTime.Now.TimeOfDay));
                                form1.restartMulticast = true;
                        }
                }

                /// <summary>
                /// On the first selection (currentAccessPoint is null) it only logs and sets
                /// restartMulticast, without connecting. On a later selection it ends multicast and
                /// starts an asynchronous connect if the network or interface name differs from the
                /// current one. A null SelectedItem, such as a cleared selection, does nothing.
                /// </summary>
                private void cbSimSuit_SelectedIndexChanged(object sender, EventArgs e)
                {
                        SimpleWifi.AccessPoint acc = (SimpleWifi.AccessPoint)this.cbSimSuit.SelectedItem;
                        if (acc != null)
                        {
                                form1.selectedAccessPoint = acc;
                                if (currentAccessPoint == null)
                                {
                                        AppendText(String.Format("\n{0} : IPUptime2 : {1}", DateTime.Now.TimeOfDay, form1.selectedAccessPoint.GetIPUptime()));
                                        // InterfaceState is cast to WlanInterfaceState so the log
                                        // shows the state's name rather than its number.
                                        AppendText(String.Format("\n{0} : InterfaceState: {1}", DateTime.Now.TimeOfDay, ((WlanInterfaceState) (form1.selectedAccessPoint.InterfaceState)).ToString()));
                                        // Both branches set restartMulticast to true. Only the log
                                        // line differs between an access point that is already
                                        // connected and one that is not.
                                        if (form1.selectedAccessPoint.IsConnected)
                                        {
                                                AppendText(String.Format("\n{0} : First connection. Already connected to AP", DateTime.Now.TimeOfDay));
                                                form1.restartMulticast = true;
                                        }
                                        else
                                        {
                                                form1.restartMulticast = true;
                                        }
                                }
                                else
                                {
                                        // Compares by DisplayName and InterfaceName, not by
                                        // object, so picking the same network on the same adapter
                                        // again does nothing even if it is a different AccessPoint
                                        // object.
                                        if (currentAccessPoint.DisplayName != form1.selectedAccessPoint.DisplayName ||
                                                currentAccessPoint.InterfaceName != form1.selectedAccessPoint.InterfaceName)
                                        {
                                                // Multicast is ended before connecting.
                                                // OnConnectedComplete requests the restart only when
                                                // the connect succeeds.
                                                form1.multicast.End();
                                                form1.selectedAccessPoint.ConnectAsync(new AuthRequest(form1.selectedAccessPoint), false, OnConnectedComplete);
                                        }
                                }
                        }
                }

                /// <summary>
                /// Item 0 shows the site/sound ID editing controls, and any other item shows the
                /// voice prompt controls. tbVolume and lblVolume end up hidden on every path.
                /// btnPlay is shown only when a voice prompt is selected.
                /// </summary>
                private void groupBar2_GroupBarItemSelected(object sender, EventArgs e)
                {
                        if (groupBar2.SelectedItem == 0) // Set Site ID/Sound IDs.
                        {
                                this.btnRemove.Visible = true;
                                this.rbSiteID.Visible = true;
                                this.rbSoundID.Visible = true;
                                this.cbLockSiteVerification.Visible = true;
                                this.btnSaveSelection.Visible = true;
                                this.btnPlay.Visible = false;
                                this.tbVolume.Visible = false;
                                this.lblVolume.Visible = false;
                        }
                        else // Set Voice Prompt.
                        {
                                this.btnRemove.Visible = false;
                                this.rbSiteID.Visible = false;
                                this.rbSoundID.Visible = false;
                                this.cbLockSiteVerification.Visible = false;
                                this.btnSaveSelection.Visible = false;

                                if (this.lbVoicePrompts.SelectedIndex != -1)
                                {
                                        this.btnPlay.Visible = true;
                                        this.tbVolume.Visible = false;
                                        this.lblVolume.Visible = false;
                                }
                                else
                                {
                                        this.btnPlay.Visible = false;
                                        this.tbVolume.Visible = false;
                                        this.lblVolume.Visible = false;
                                }
                        }
                }

                /// <summary>
                /// Item 0 shows the replace/add buttons and hides the scenario list. Any other item
                /// shows the list. The select and delete buttons appear only when at least one
                /// device is installed and the selected one has ControlMode 1.
                /// </summary>
                private void groupBar1_GroupBarItemSelected(object sender, EventArgs e)
                {
                        if (groupBar1.SelectedItem == 0)
                        {
                                this.lbScenarios.Visible = false;
                                this.btnReplace.Visible = true;
                                this.btnAdd.Visible = true;
                                this.btnSelectScenario.Visible = false;
                                this.btnDeleteScenario.Visible = false;
                        }
                        else
                        {
                                this.lbScenarios.Visible = true;
                                this.btnReplace.Visible = false;
                                this.btnAdd.Visible = false;

                                // Count is tested first, so with no installed devices ControlMode
                                // is never read.
                                if (StanPatInstalled.Count != 0 && StanPatDevicesClass.SelectedStanPat.ControlMode == 1)
                                {
                                        this.btnSelectScenario.Visible = true;
                                        this.btnDeleteScenario.Visible = true;
                                }
                                else
                                {
                                        this.btnSelectScenario.Visible = false;
                                        this.btnDeleteScenario.Visible = false;
                                }
                        }
                }

                /// <summary>
                /// Entering the second group bar clears the tree selection. Any exception is
                /// swallowed, so entering the group bar never fails.
                /// </summary>
                private void groupBar2_Enter(object sender, EventArgs e)
                {
                        try
                        {
                                treeView1.SelectedNode = null;
                        }
                        catch (Exception)
                        {
                        }
                }

                /// <summary>
                /// Entering the first group bar clears the selected group name. With no device
                /// selected, the NullReferenceException is swallowed by the empty catch.
                /// </summary>
                private void groupBar1_Enter(object sender, EventArgs e)
                {
                        try
                        {
                                StanPatDevicesClass.SelectedStanPat.SelectedGroupName = null;
                        }
                        catch (Exception)
                        {
                        }
                }

                /// <summary>
                /// Owner-draw handler for the voice prompt list. Every item must be a CueSound, and
                /// its LongFileName is drawn without folder or extension, so "prompts\Welcome.wav"
                /// shows as "Welcome". Background, centring and the growing HorizontalExtent work
                /// as in lbScenarios_DrawItem.
                /// </summary>
                private void lbVoicePrompts_DrawItem(Object sender, DrawItemEventArgs e)
                {
                        string str;

                        // Index is -1 when there is no item to draw, e.g. an empty list.
                        if (e.Index < 0)
                        {
                                return;
                        }

                        if ((e.State & DrawItemState.Selected) != 0)
                        {
                                // Highlight the selected item.
                                e.Graphics.FillRectangle(System.Drawing.Brushes.CornflowerBlue, e.Bounds);
                        }
                        else
                        {
                                // Other items get the default control background.
                                using SolidBrush brush = new SolidBrush(Control.DefaultBackColor);
                                e.Graphics.FillRectangle(brush, e.Bounds);
                        }

                        str = Path.GetFileNameWithoutExtension(((CueSound) (lbVoicePrompts.Items[e.Index])).LongFileName);

                        var height = (float)(((ListBox)sender).ItemHeight);
                        var offset = (height - this.Font.GetHeight()) * 0.5;

                        e.Graphics.DrawString(str,
                                                                        this.Font,
                                                                        System.Drawing.Brushes.Black,
                                                                        e.Bounds.X,
                                                                        (float)(e.Bounds.Y + offset));
                        e.DrawFocusRectangle();

                        SizeF stringSize = new SizeF();
                        using Graphics graphics = lbVoicePrompts.CreateGraphics();
                        stringSize = graphics.MeasureString(str, lbVoicePrompts.Font);
                        int width = (int)stringSize.Width;
                        if (width > lbVoicePrompts.HorizontalExtent)
                        {
                                lbVoicePrompts.HorizontalExtent = width;
                        }
                }

                /// <summary>
                /// On every layout of pnlScenarioSounds, searches all nested controls by Name and
                /// fixes each one's width to the panel width minus a margin. The margins are 40 for
                /// GroupSetUIControl and gbGroupSet, 45 for panel1 and 60 for SiteUIControl.
                /// Setting MinimumSize and MaximumSize to the same width fixes the width, and a
                /// height of 0 leaves the height unconstrained. For a panel 500 wide, the widths
                /// are 460, 460, 455 and 440.
                /// </summary>
                private void pnlScenarioSounds_Layout(object sender, LayoutEventArgs e)
                {
                        int panelIndex;
                        Control[] siteUICtls;
                        Control[] panels;

                        // Passing true makes Find search every nested level, not only the panel's
                        // direct children, and it returns every control with that Name.
                        Control[] groupSetUICtls = this.pnlScenarioSounds.Controls.Find("GroupSetUIControl", true);
                        int ind = 0;
                        // Each if/do-while pair runs its body once per element and skips empty
                        // arrays, the same as a for loop.
                        if (0 < groupSetUICtls.Length) {
                                do {
                                        Control groupSetUICtl = groupSetUICtls[ind];
                                        groupSetUICtl.MaximumSize = new Size(pnlScenarioSounds.Size.Width - 40, 0);
                                        groupSetUICtl.MinimumSize = new Size(pnlScenarioSounds.Size.Width - 40, 0);
                                        ind = ind + 1;
                                } while (ind < groupSetUICtls.Length);
                        }
                        Control[] gbGroupSets = this.pnlScenarioSounds.Controls.Find("gbGroupSet", true);
                        int index = 0;
                        if (0 < gbGroupSets.Length) {
                                do {
                                        Control gbGroupSet = gbGroupSets[index];
                                        gbGroupSet.MaximumSize = new Size(pnlScenarioSounds.Size.Width - 40, 0);
                                        gbGroupSet.MinimumSize = new Size(pnlScenarioSounds.Size.Width - 40, 0);
                                        index = index + 1;
                                } while (index < gbGroupSets.Length);
                        }

                        panels = pnlScenarioSounds.Controls.Find("panel1", true);
                        panelIndex = 0;
                        if (0 < panels.Length)
                        {
                                do
                                {
                                        var panel = panels[panelIndex];
                                        panel.MaximumSize = new Size(pnlScenarioSounds.Size.Width - 45, 0);
                                        panel.MinimumSize = new Size(pnlScenarioSounds.Size.Width - 45, 0);
                                        panelIndex = panelIndex + 1;
                                } while (panelIndex < panels.Length);
                        }

                        siteUICtls = pnlScenarioSounds.Controls.Find("SiteUIControl", true);
                        var siteIndex = 0;
                        if (0 < siteUICtls.Length)
                        {
                                do
                                {
                                        var siteUICtl = siteUICtls[siteIndex];
                                        siteUICtl.MaximumSize = new Size(pnlScenarioSounds.Size.Width - 60, 0);
                                        siteUICtl.MinimumSize = new Size(pnlScenarioSounds.Size.Width - 60, 0);
                                        siteIndex = siteIndex + 1;
                                } while (siteIndex < siteUICtls.Length);
                        }
                }

                /// <summary>
                /// Resizes every nested SimDeviceUI control to the panel width minus 10 and keeps
                /// its own height. A panel 300 wide gives each control a width of 290.
                /// </summary>
                private void pnlDeviceOnLine_Layout(object sender, LayoutEventArgs e)
                {
                        try
                        {
                                Control[] arr = this.pnlDeviceOnLine.Controls.Find("SimDeviceUI", true);
                                int I = 0;
                                while (I < arr.Length)
                                {
                                        var instance = arr[I];
                                        Size size = pnlDeviceOnLine.Size;
                                        instance.Size = new Size(size.Width - 10, instance.Height);
                                        I = I + 1;
                                }
                        }
                        finally
                        {
                        }
                }

                /// <summary>
                /// Writes the SSID and interface GUID into AppUserConfigSection, replaces that
                /// section with a new one built from it, and passes the new one to
                /// UpdateAppUserConfigSection. wifi_ConnectionStatusChanged calls it with null and
                /// Guid.Empty to forget the last access point.
                /// </summary>
                public static void SaveAP(string ssid, Guid guid)
                {
                        StanPatUserConfigSection l = new StanPatUserConfigSection(UserSettings);
                        StanPatUserConfigSection.AppUserConfigSection.lastSSID = ssid;
                        StanPatUserConfigSection.AppUserConfigSection.lastInterfaceGuid = guid;
                        StanPatUserConfigSection.AppUserConfigSection = new StanPatAppUserConfigSection(StanPatUserConfigSection.AppUserConfigSection);
                        StanPatAppUserConfigSection.UpdateAppUserConfigSection(StanPatUserConfigSection.AppUserConfigSection);
                }

                /// <summary>
                /// Fills cbSimSuit with access points through AddTocbSimSuit. With select false,
                /// every access point wifi returns is passed on. With select true, only the
                /// connected access point matching the saved interface GUID and SSID is passed on.
                /// Any exception is only logged.
                /// </summary>
                public static void Populate_cbSimSuit(bool select)
                {
                        System.Collections.Generic.List<SimpleWifi.AccessPoint> aps = null;
                        List<AccessPoint> apsFiltered = null;
                        SimpleWifi.AccessPoint lastap, srcAp = null, primap;
                        primap = null;
                        lastap = null;
                        srcAp = null;

                        try
                        {
                                aps = wifi.GetAccessPoints();

                                apsFiltered = new System.Collections.Generic.List<SimpleWifi.AccessPoint>();

                                // Copies every access point into a new list, so the list can be
                                // cleared or narrowed below.
                                foreach (AccessPoint acc in aps)
                                {
                                        srcAp = acc;
                                        apsFiltered.Add(acc);
                                }

                                if (select == true)
                                {
                                        // If no interface has been saved (Guid.Empty, as SaveAP
                                        // stores on disconnect), the method returns silently and
                                        // the combo box is left untouched.
                                        if (StanPatUserConfigSection.AppUserConfigSection.lastInterfaceGuid != Guid.Empty)
                                        {
                                                lastap = null;
                                                foreach (AccessPoint prim in apsFiltered)
                                                {
                                                        primap = prim;
                                                        // The access point must be connected and must match
                                                        // both the saved interface GUID and the saved SSID.
                                                        // The loop stops at the first such match.
                                                        if (primap.IsConnected == true &&
                                                                primap.InterfaceGuid == StanPatUserConfigSection.AppUserConfigSection.lastInterfaceGuid &&
                                                                primap.Name == StanPatUserConfigSection.AppUserConfigSection.lastSSID)
                                                        {
                                                                lastap = primap;
                                                                break;
                                                        }
                                                }

                                                if (lastap != null)
                                                {
                                                        apsFiltered.Clear();
                                                        apsFiltered.Add(lastap);
                                                }
                                                else
                                                {
                                                        // If no connected access point matches, the combo
                                                        // box is not filled. The user is asked through the
                                                        // status text to choose one instead.
                                                        UpdateStatus(String.Format("Last used access point {0} is not in range. Please select a new one.",
                                                                                        StanPatUserConfigSection.AppUserConfigSection.lastSSID));
                                                        return;
                                                }
                                        }
                                        else
                                        {
                                                return;
                                        }
                                }

                                AddTocbSimSuit(apsFiltered, select);
                        }
                        catch (Exception exc)
                        {
                                AppendText(String.Format("Populate_cbSimSuit failed due to exception: {0}\r", exc.Message));
                        }
                }

                /// <summary>
                /// Static handler for WiFi status changes. Every change is logged. Multicast is
                /// ended and the saved access point cleared only when the change is to Disconnected
                /// on the current access point's interface. Changes on other interfaces, or with no
                /// current access point, only log.
                /// </summary>
                private static void wifi_ConnectionStatusChanged(object sender, WifiStatusEventArgs e)
                {
                        AppendText(String.Format("\n{1} : wifi_ConnectionStatusChanged on interface : {2} to : {0}", e.NewStatus.ToString(), DateTime.Now.TimeOfDay, e.InterfaceGuid));
                        // currentAccessPoint is read once into a local, and both the null test and
                        // the GUID comparison use that same reference.
                        AccessPoint a = form1.currentAccessPoint;
                        if (a != null)
                        {
                                if (e.InterfaceGuid == a.InterfaceGuid && e.NewStatus == WifiStatus.Disconnected)
                                {
                                        AppendText(String.Format("\n{0} : Disconnect from AP and end multicast", DateTime.Now.TimeOfDay));
                                        form1.multicast.End();
                                        SaveAP(null, Guid.Empty);
                                }
                        }
                }

                private void tsbTest_Click(object sender, EventArgs e)
                {
                }

                private void pictureBox2_Resize(object sender, EventArgs e)
                {

                }

                /// <summary>
                /// Builds the play command "&gt;001,&lt;FileName padded to 12
                /// characters&gt;,&lt;two-digit volume&gt;,0", logs the prompt and queues the
                /// command with request type 3. For "HELLO.WAV" (9 characters) at slider value 50,
                /// the text is "&gt;001,HELLO.WAV   ,31,0". Nothing happens when no prompt is
                /// selected.
                /// </summary>
                private void btnPlay_Click(object sender, EventArgs e)
                {
                        bool Mute = true;

                        if (lbVoicePrompts.SelectedItem != null)
                        {
                                CueSound cueSound = (CueSound)lbVoicePrompts.SelectedItem;

                                StringBuilder soundParam = new StringBuilder();
                                soundParam.AppendFormat(">001,{0}", cueSound.FileName);

                                TimeSpan t;
                                t = DateTime.Now.TimeOfDay;
                                // The serial number is right-aligned in a 7-character field. The
                                // last four characters of LongFileName are dropped, so
                                // "Welcome.wav" is logged as "Welcome". LongFileName therefore
                                // needs at least four characters or Substring throws.
                                SessionDataLog.Info(String.Format("{0},{1,7},0,: Voice Prompt: {2}",
                                                                                                        t,
                                                                                                        StanPatDevicesClass.SelectedStanPat.FWConfig.SerialNumber,
                                                                                                        cueSound.LongFileName.Substring(0, cueSound.LongFileName.Length - 4)));

                                // Pads the file name with spaces to 12 characters. A name of 12 or
                                // more characters gets no padding and is not cut.
                                for (int J = 0; J < (12 - cueSound.FileName.Length); J++)
                                {
                                        soundParam.Append(" ");
                                }

                                int actual_volume;

                                // Volume 63 is kept for mute. Any other volume maps slider values
                                // 0..100 to 0..62 with rounding: (50*62+50)/100 = 31 and
                                // (100*62+50)/100 = 62.
                                if (cueSound.Mute == Mute) // Mute this voice prompt.
                                        actual_volume = 63;
                                else
                                        actual_volume = (tbVolume.Value * 62 + 50) / 100;

                                soundParam.AppendFormat(",{0:00},0", actual_volume);

                                SimScopeRequest simScopeRequest = new SimScopeRequest(
                                                                        new StanPatDeviceClass.SendCommandDelegate(StanPatDevicesClass.SelectedStanPat.SendCommand),
                                                                        soundParam.ToString(),
                                                                        3); // Load Prompt.
                                StanPatDevicesClass.SelectedStanPat.RequestQueue.Enqueue(simScopeRequest);
                        }
                }

                private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
                {

                }

                private void pictureBox2_Click(object sender, EventArgs e)
                {

                }

                /// <summary>
                /// Restores files on the selected device. Unlike the other actions here, it does
                /// not check ControlMode: it always queues "a", locks the form and starts
                /// WaitSDCardMountRestoreFilesThreadProc. The lock and progress bar are undone here
                /// only when an exception is caught.
                /// </summary>
                private void tsbRestoreFiles_Click(object sender, EventArgs e)
                {
                        string str;
                        Thread thd = null;

                        try
                        {
                                // Enqueue request to unlock SD card.
                                SimScopeRequest simScopeRequest = new SimScopeRequest(
                                                                        new StanPatDeviceClass.SendCommandDelegate(StanPatDevicesClass.SelectedStanPat.SendCommand), "a");
                                // With no device selected, this line throws before anything is
                                // locked. The catch still turns the progress bar and lock off,
                                // which has no effect in that case.
                                StanPatDevicesClass.SelectedStanPat.RequestQueue.Enqueue(simScopeRequest);

                                EnableProgressBar(true);
                                SetLockOnForm(true);

                                // Create thread to handle RestoreAllFiles.
                                thd = new Thread(WaitSDCardMountRestoreFilesThreadProc);
                                thd.Start();
                        }
                        catch (Exception ex)
                        {
                                EnableProgressBar(false);
                                SetLockOnForm(false);

                                // The same failure text is sent to the log, the status line and a
                                // message box.
                                str = String.Format("tsbRestoreFiles_Click failed due to exception: {0}\r", ex.Message);
                                AppendText(str);
                                UpdateStatus(str);
                                MessageBox.Show(String.Format("tsbRestoreFiles_Click throws exception: {0}", ex.Message), "SimScope");
                        }
                }

                /// <summary>
                /// Shows the Play button and loads the selected prompt's stored Volume into the
                /// slider. Setting tbVolume.Value raises tbVolume_ValueChanged, which updates the
                /// label and writes the same value back into the prompt. A TrackBar throws
                /// ArgumentOutOfRangeException for a value outside its Minimum..Maximum.
                /// </summary>
                private void lbVoicePrompts_SelectedIndexChanged(object sender, EventArgs e)
                {
                        this.btnPlay.Visible = true;
                        this.tbVolume.Visible = false;
                        this.lblVolume.Visible = false;
                        if (lbVoicePrompts.SelectedItem == null)
                        {
                                return;
                        }
                        this.tbVolume.Value = ((CueSound)lbVoicePrompts.SelectedItem).Volume;
                        this.lblVolume.Text = this.tbVolume.Value.ToString();
                }

                /// <summary>
                /// Keeps the label and the selected CueSound's Volume in step with the slider, so
                /// btnPlay_Click and later selections use the same value. The cast requires a
                /// selected prompt whenever the slider changes.
                /// </summary>
                private void tbVolume_ValueChanged(object sender, EventArgs e)
                {
                        lblVolume.Text = this.tbVolume.Value.ToString();
                        ((CueSound)lbVoicePrompts.SelectedItem).Volume = this.tbVolume.Value;
                }

                /// <summary>
                /// On mouse release, sets the slider from the click position: value = round(x /
                /// width * (Maximum - Minimum)), then clamped. With range 0..100 and width 200, a
                /// release at x = 50 gives 25. Convert.ToInt32 rounds halves to even, so 12.5
                /// becomes 12.
                /// </summary>
                private void tbVolume_MouseUp(object sender, MouseEventArgs e)
                {
                        Point location = e.Location;
                        double range = tbVolume.Maximum - tbVolume.Minimum;
                        double clickX = location.X;
                        int value;
                        value = Convert.ToInt32((clickX / tbVolume.Width) * range);

                        // Validate the value.
                        int clampedValue;
                        if (value > tbVolume.Maximum)
                                clampedValue = tbVolume.Maximum;
                        else if (value < tbVolume.Minimum)
                                clampedValue = tbVolume.Minimum;
                        else
                                clampedValue = value;
                        tbVolume.Value = clampedValue;
                }

                /// <summary>
                /// Opening the drop-down refreshes the list with select false, so every access
                /// point found is offered.
                /// </summary>
                private void cbSimSuit_DropDown(object sender, EventArgs e)
                {
                        Populate_cbSimSuit(false);
                }

                /// <summary>
                /// Ends multicast only when the selected access point is connected. No disconnect
                /// is requested from the access point itself here.
                /// </summary>
                private void btnWiFiDisconnect_Click(object sender, EventArgs e)
                {
                        SimpleWifi.AccessPoint wifiAP = this.selectedAccessPoint;
                        if (wifiAP != null)
                        {
                                if (wifiAP.IsConnected == true)
                                {
                                        multicast.End();
                                }
                        }
                }

                private void tsbLogFiles_Click(object sender, EventArgs e)
                {
                        ProcessStartInfo _ProcessStartInfo = new ProcessStartInfo();
                        _ProcessStartInfo.FileName = "explorer";  //Command Line Comand as(write explorer)

                        // Explorer's /root switch opens the window rooted at the application's
                        // per-user data folder. Path.Combine with a single argument returns that
                        // path unchanged.
                        _ProcessStartInfo.Arguments = String.Format("/root,{0}", Path.Combine(Application.UserAppDataPath));
                        _ProcessStartInfo.UseShellExecute = true;
                        Process _Process = new Process();
                        _Process.StartInfo = _ProcessStartInfo;
                        _Process.Start();
                }

                /// <summary>
                /// Logs a note typed into the Notes dialog only when it closes with OK. The literal
                /// "      0" (six spaces and a zero) fills the same 7-character column that
                /// btnPlay_Click uses for the serial number, so both kinds of line keep the same
                /// layout.
                /// </summary>
                private void tsbNote_Click(object sender, EventArgs e)
                {
                        Notes notes = new Notes();
                        if (notes.ShowDialog() == DialogResult.OK)
                        {
                                TimeSpan T;
                                T = DateTime.Now.TimeOfDay;
                                SessionDataLog.Info(String.Format("{0},      0,0,: (Note) {1}", T, notes.GetNotes()));
                        }
                }

                /// <summary>
                /// Replace is remove then add, both carried out by the buttons' own click handlers.
                /// btnRemove.Tag is set to false before its click runs. Both PerformClick calls
                /// raise Click only if that button can be selected, so they rely on btnRemove and
                /// btnAdd being visible and enabled.
                /// </summary>
                private void btnReplace_Click(object sender, EventArgs e)
                {
                        if (StanPatInstalled != null && StanPatDevicesClass.SelectedStanPat != null)
                        {
                                btnRemove.Tag = false;
                                btnRemove.PerformClick();
                                btnAdd.PerformClick();
                        }
                }
        }
}
