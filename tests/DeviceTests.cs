using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GroupSetUI;
using StanPatDevice;
using StanPatDevices;
using Xunit;

namespace t1.Tests
{
    [Collection("Program")]
    public class DeviceTests
    {
        /// <summary>
        /// A device folder with a "Heart" group of two sets, "Normal" selected, two voice prompts
        /// and one custom scenario in Custom.csv, as a device's card keeps it.
        /// </summary>
        public static string MakeDeviceFolder(bool withSelection)
        {
            // The path ends with a directory separator because file names are appended straight to
            // DevicePath rather than combined with it.
            string dir = Path.Combine(Path.GetTempPath(), "t1-device-" + System.Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            Group heart = new Group("Heart");
            Set normal = new Set("Normal");
            normal.Sites.Add(new SiteSound("Aortic", "Normal Aortic.wav", "NORMA1.wev", 1, "101"));
            heart.Sets.Add(normal);
            heart.Sets.Add(new Set("Murmur"));
            // A device loaded from this library shows one stethoscope named SimScope, with the
            // Heart group under it.
            Form1.WriteXml(Path.Combine(dir, "SimScope.xml"), new Collection<Group> { heart });
            StanPatSelection selection = new StanPatSelection();
            selection.GroupSets.Add(new GroupSet("Heart", normal));
            // Without Sel.xml the device loads with an empty selection, the case
            // ADeviceFolderWithoutSelectionLoadsWithAnEmptySelection checks.
            if (withSelection)
            {
                Form1.WriteXml(Path.Combine(dir, "Sel.xml"), selection);
            }
            Form1.WriteXml(Path.Combine(dir, "cue.xml"), new Collection<CueSound> { new CueSound("Mode 1.wav", "MODE1.wav"), new CueSound("Mode 2.wav", "MODE2.wav") });
            // ACustomScenarioWithAnUnknownDeviceIDIsReportedAndNotWritten changes this line's
            // third field from 0 to 9 to make the device-ID lookup fail.
            File.WriteAllText(Path.Combine(dir, "Custom.csv"), "Exam,1,0,1,0,50,50,101\r\n");
            return dir;
        }

        /// <summary>
        /// Loads the folder's configuration into a new device and adds it to the form's selector
        /// without selecting it, so the caller's selection raises the change under test.
        /// </summary>
        private static StanPatDeviceClass ListDevice(string dir)
        {
            StanPatDeviceClass spd = new StanPatDeviceClass();
            spd.DevicePath = dir;
            spd.PortName = "COM9";
            StanPatDevicesClass.LoadStanPatConfiguration(spd);
            Form1.AddTocbxSelectedStanPat(spd);
            return spd;
        }

        [Fact]
        public void SelectingADeviceShowsItsLibraryPromptsScenariosAndSelection()
        {
            Form1 form = TestProgram.Start();
            StanPatDeviceClass spd = ListDevice(MakeDeviceFolder(true));

            // Setting SelectedItem raises the selector's change handler, which makes this the
            // selected device and fills the tree, lists and panels checked below.
            form.Get<ToolStripComboBox>("cbxSelectedStanPat").SelectedItem = spd;

            Assert.Same(spd, StanPatDevicesClass.SelectedStanPat);
            TreeNode simScope = form.Get<TreeView>("treeView1").Nodes.Cast<TreeNode>().Single();
            Assert.Equal("SimScope", simScope.Text);
            // Nodes[0] is the Heart group, and its children are its sets in the order they were
            // added.
            Assert.Equal(new[] { "Normal", "Murmur" }, simScope.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "MODE1.wav", "MODE2.wav" }, form.Get<ListBox>("lbVoicePrompts").Items.Cast<CueSound>().Select(c => c.FileName));
            Assert.Equal(new object[] { "Exam" }, form.Get<ListBox>("lbScenarios").Items.Cast<object>());
            // The search includes nested controls. The panel's grandparent carries the
            // stethoscope's name.
            GroupSetUIControl panel = (GroupSetUIControl)form.Get<Panel>("pnlScenarioSounds").Controls.Find("GroupSetUIControl", true).Single();
            Assert.Equal("SimScope", panel.Parent.Parent.Text);
            Assert.Equal("Normal", panel.GroupSet.SoundSet.Name);
            Assert.Same(spd.simDeviceUI, form.Get<Panel>("pnlDeviceOnLine").Controls.Find("SimDeviceUI", false).Single(c => c == spd.simDeviceUI));
        }

        [Fact]
        public void AStatusLineFromANewAddressListsTheDeviceUnderItsRegisteredNameWithItsBatteryAndScenarios()
        {
            Form1 form = TestProgram.Start();
            string card = MakeDeviceFolder(true);
            DeviceStandIn.Device device = new DeviceStandIn.Device(card, 0, "SIMSCP", "1907777");
            device.Start();
            try
            {
                StanPatUserConfigSection.DeleteSimScopesSN("1907777");
                StanPatUserConfigSection.SaveSimScopesData(new Collection<SimScope> { new SimScope { Name = "Ward 3", SerialNumber = "1907777", IPAddress = "127.0.0.1" } });
                StanPatUserConfigSection.AppUserConfigSection.simScopePort = device.Port;

                // A SimScope, nothing playing, its battery at 0x05DC = 1500 mV.
                Form1.MulticastStatusLine("#10000000  0DC0501F            00", "127.0.0.1");
                // The device is named from the saved record matched by its address, so the test
                // waits for an entry called Ward 3.
                TestProgram.WaitFor(() => form.Get<ToolStripComboBox>("cbxSelectedStanPat").Items.OfType<StanPatDeviceClass>().Any(d => d.Name == "Ward 3"));

                StanPatDeviceClass spd = StanPatDevicesClass.WiFiDevices.Single(d => d.Name == "Ward 3");
                Assert.True(spd.Listed);
                Assert.Contains("Ward 3", spd.ComboBoxName);
                Assert.True(File.Exists(Path.Combine(spd.DevicePath, "cue.xml")));
                Assert.Equal("Normal", spd.Stethoscopes.Single().Selection.GroupSets.Single().SoundSet.Name);
                Assert.Equal("Exam", Path.GetFileNameWithoutExtension(spd.CustomScenarios.Single()));
                // The battery timer's status read shows the battery on the device's panel.
                ToolStripItem battery = ((StatusStrip)((Control)spd.simDeviceUI).Controls.Find("statusStrip1", true).Single()).Items["lblVbat"];
                // 1500 mV is shown in volts with two decimals: 1.50 V.
                TestProgram.WaitFor(() => battery.Text == "Battery Voltage: 1.50 V");

                // A voice prompt chosen and played reaches the device.
                form.Get<ToolStripComboBox>("cbxSelectedStanPat").SelectedItem = spd;
                form.Get<ListBox>("lbVoicePrompts").SelectedIndex = 1;
                form.Get<Button>("btnPlay").PerformClick();
                TestProgram.WaitFor(() => device.LastPrompt == "MODE2.wav   ,31,0");

                // A second status line from an address already known must not add another device.
                Form1.MulticastStatusLine("#11", "127.0.0.1");
                Assert.Single(StanPatDevicesClass.WiFiDevices, d => d.IPAddress == "127.0.0.1");
                // The listing is undone so that later tests in the collection start without this
                // device.
                Form1.RemoveFromcbxSelectedStanPat(spd);
                StanPatDevicesClass.WiFiDevices.Remove(spd);
                spd.CloseWiFiConnection();
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void ADeviceFolderWithoutSelectionLoadsWithAnEmptySelection()
        {
            StanPatDeviceClass spd = new StanPatDeviceClass();
            spd.DevicePath = MakeDeviceFolder(false);

            StanPatDevicesClass.LoadStanPatConfiguration(spd);

            Stethoscope simScope = spd.Stethoscopes.Single();
            // A missing selection file still loads both sets of the group and the one scenario.
            Assert.Empty(simScope.Selection.GroupSets);
            Assert.Equal(2, simScope.Groups[0].Sets.Count);
            Assert.Single(spd.CustomScenarios);
        }

        [Fact]
        public void ACustomScenarioWithAnUnknownDeviceIDIsReportedAndNotWritten()
        {
            Form1 form = TestProgram.Start();
            StanPatDeviceClass spd = new StanPatDeviceClass();
            spd.DevicePath = MakeDeviceFolder(false);
            File.WriteAllText(Path.Combine(spd.DevicePath, "Custom.csv"), "Exam,1,9,1,0,50,50,101\r\n");

            StanPatDevicesClass.LoadStanPatConfiguration(spd);

            // The scenario is dropped and the failure is written to the form's debug box, which is
            // why this test starts the form.
            Assert.Empty(spd.CustomScenarios);
            Assert.Contains("Could not get device name from DevID.xml", form.Get<RichTextBox>("rtbDebug").Text);
        }

        [Fact]
        public void ACardShownAfterAListedUSBDeviceWasFoundIsJoinedToTheDeviceOfItsSerialNumber()
        {
            StanPatDeviceClass spd = new StanPatDeviceClass();
            // The serial number is the last segment of the composite device's instance path.
            spd.DeviceIDCompositeDevice = "USB\\VID_04D8&PID_0057\\1907777";
            spd.Listed = true;
            string card = MakeDeviceFolder(true);

            // This card's instance ID carries serial 1908888, so it is not joined and DevicePath
            // stays null. The matching ID on the next call joins, mounts and loads it.
            StanPatDevicesClass.JoinSDCard(spd, "USBSTOR\\DISK&VEN_MICROCHP&PROD_MASS_STORAGE&REV_0001\\1908888&0", card);
            Assert.Null(spd.DevicePath);
            StanPatDevicesClass.JoinSDCard(spd, "USBSTOR\\DISK&VEN_MICROCHP&PROD_MASS_STORAGE&REV_0001\\1907777&0", card);

            Assert.Equal(card, spd.DevicePath);
            Assert.True(spd.Mounted);
            Assert.Equal("SimScope", spd.Stethoscopes.Single().Name);
        }

        [Fact]
        public void DeviceNameIsSavedWithItsAddressAndAnEmptyNameIsRefused()
        {
            TestProgram.Start();
            StanPatUserConfigSection.DeleteSimScopesSN("1234567");
            SimScopeIPForm form = new SimScopeIPForm("127.0.0.1", "1234567");
            form.Show();

            // Exactly one message box, the empty-name warning, must appear, and nothing may be
            // saved.
            var refused = TestProgram.AnswerMessageBoxes(() => form.Get<Button>("btnOK").PerformClick());
            Assert.True(refused.Count == 1, string.Join(" | ", refused));
            Assert.False(StanPatUserConfigSection.SNExist("1234567"));

            form.Get<TextBox>("txtName").Text = "Bench";
            // btnOK has no DialogResult of its own, so OK here comes from the click handler after
            // it saves.
            form.Get<Button>("btnOK").PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.Equal("Bench", StanPatUserConfigSection.GetName("1234567"));
            Assert.True(StanPatUserConfigSection.IPAddressExist("127.0.0.1"));
            form.Dispose();
        }

        [Fact]
        public void EmptyScenarioAndVoicePromptListsDrawTheFocusOfNoItem()
        {
            Form1 form = TestProgram.Start();
            foreach (string name in new[] { "lbScenarios", "lbVoicePrompts" })
            {
                ListBox list = form.Get<ListBox>(name);
                // With no items, the draw handler receives index -1. It must return without
                // reading an item, or the invoke throws and the test fails.
                list.Items.Clear();
                // An empty owner-drawn list box with the focus is asked to draw item -1.
                using (Graphics graphics = list.CreateGraphics())
                {
                    typeof(ListBox).GetMethod("OnDrawItem", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(list, new object[] { new DrawItemEventArgs(graphics, list.Font, list.ClientRectangle, -1, DrawItemState.Focus) });
                }
            }
        }
    }
}
