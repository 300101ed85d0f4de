/*
 * Builds a device folder in a fresh temp directory: DevID.xml, SimScope.xml with Heart and Lung,
 * Dev.xml with an ECG library, Sites.xml and MURM.ecp. Device then loads that folder as the
 * selected device and fills the library tree. Add picks a set in the tree and presses Add, and
 * Panels reads back the scenario panels. Saving is awaited with TestProgram.WaitFor and checked
 * against the files written to the folder. The tests cover playlists for three hardware IDs,
 * remove and replace, playback stopping on focus change, custom scenarios, the session log,
 * unlocking after failed saves and a Wi-Fi save checked byte by byte. Dispose clears the selected
 * device and deletes the folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GroupSetUI;
using StanPatDevice;
using StanPatDevices;
using Syncfusion.Windows.Forms.Tools;
using Xunit;

namespace t1.Tests
{
    /// <summary>
    /// The scenario built from the library tree and saved to a device folder made here: a SimScope
    /// library (heart and lung), a Bionic Hybrid Simulator ECG library and the device IDs.
    /// </summary>
    [Collection("Program")]
    public class SelectionTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so form is already set when the
        /// group bar item is selected.
        /// </summary>
        private readonly Form1 form = TestProgram.Start();
        /// <summary>
        /// Ends in a separator so file names can be appended with +.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "t1-sel-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public SelectionTests()
        {
            // The library tree, with the Add button.
            form.Get<GroupBar>("groupBar1").SelectedItem = 0;
        }

        public void Dispose()
        {
            // The selected device is static; clearing it keeps this folder's device away from the
            // next test.
            StanPatDevicesClass.SelectedStanPat = null;
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        private static SiteSound Sound(int site, string longFileName, string fileName, string soundID, int volume)
        {
            // The site name is "Site n". The Volume set here, not DefaultVolume, reaches the
            // playlists, where 100 shows as 62 and 50 as 31.
            SiteSound sound = new SiteSound("Site " + site, longFileName, fileName, site, soundID);
            sound.Volume = volume;
            return sound;
        }

        private static Group Group(string name, params Set[] sets)
        {
            return new Group(name, new Collection<Set>(sets.ToList()));
        }

        private static Set Set(string name, params SiteSound[] sounds)
        {
            return new Set(name, new Collection<SiteSound>(sounds.ToList()));
        }

        /// <summary>
        /// The device folder, loaded into a selected device as the program loads a found device.
        /// </summary>
        private StanPatDeviceClass Device(string hardwareID, int controlMode)
        {
            MakeFolder();
            StanPatDeviceClass spd = new StanPatDeviceClass();
            // The USB tests use mode 1, and the tests on a device listed over Wi-Fi use 0.
            spd.ControlMode = controlMode;
            spd.DevicePath = dir;
            // A cache folder inside the same temp folder, so Dispose removes it too.
            spd.UserAppDataPath = dir + "cache" + Path.DirectorySeparatorChar;
            spd.FWConfig.SerialNumber = "1234567";
            // The last word is the hardware ID. The save tests pass SIMSCP, EEEEEE and FFFFFF and
            // expect three different playlists.
            spd.StanPatFWVersion = "V4.23.180810 " + hardwareID;
            // Mounted, so a save finds the card at once; the unplug test clears this to make the
            // save wait.
            spd.Mounted = true;
            StanPatDevicesClass.LoadStanPatConfiguration(spd);
            StanPatDevicesClass.SelectedStanPat = spd;
            Form1.PopulateTreeView(spd, true);
            return spd;
        }

        private void MakeFolder()
        {
            Directory.CreateDirectory(dir);
            // Device IDs 0 and 1 reappear in Custom.csv as the stethoscope IDs.
            Form1.WriteXml(dir + "DevID.xml", new Collection<DeviceID>
            {
                new DeviceID { Name = "SimScope", ID = "0" },
                new DeviceID { Name = "Bionic Hybrid Simulator", ID = "1" },
            });
            // Heart offers two sets on site 1. Lung has one set covering sites 5 to 8 with the
            // same CLEAR.wev, so one set fills four sites.
            Form1.WriteXml(dir + "SimScope.xml", new Collection<Group>
            {
                Group("Heart",
                    Set("Normal", Sound(1, "Normal.wav", "NORM.wev", "101", 50)),
                    Set("Murmur", Sound(1, "Murmur.wav", "MURM.wev", "102", 100))),
                Group("Lung",
                    Set("Clear", Sound(5, "Clear.wav", "CLEAR.wev", "201", 50), Sound(6, "Clear.wav", "CLEAR.wev", "202", 50),
                        Sound(7, "Clear.wav", "CLEAR.wev", "203", 50), Sound(8, "Clear.wav", "CLEAR.wev", "204", 50))),
            });
            // The ECG library on site 95, which the playlists list as 195 or E95.
            StethoscopeLibrary ecg = new StethoscopeLibrary { Name = "Bionic Hybrid Simulator" };
            ecg.groups.Add(Group("ECG", Set("Sinus", Sound(95, "Sinus.700.ecg", "SINUS.ecg", "301", 50))));
            Form1.WriteXml(dir + "Dev.xml", new Collection<StethoscopeLibrary> { ecg });
            // Site 1 with AORTIC.wav; the sound-ID playlist lists it as its 901 line.
            Form1.WriteXml(dir + "Sites.xml", new Collection<SiteSound> { Sound(1, "Aortic.wav", "AORTIC.wav", "", 50) });
            // The heart beat of MURM: its shortest period, (6000 + 4) / 8 = 750 ms, takes the 700 ms ECG.
            File.WriteAllBytes(dir + "MURM.ecp", new byte[] { 0x70, 0x17, 0x70, 0x17, 0, 0 });
        }

        /// <summary>
        /// Runs one of the form's event handlers, for controls the test cannot click.
        /// </summary>
        private void Raise(string handler, object sender)
        {
            // NonPublic | Instance finds the private handler, which gets sender and
            // EventArgs.Empty as a click would give it.
            typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new[] { sender, EventArgs.Empty });
        }

        /// <summary>
        /// Answers the next dialog of type T the program shows, as the user would.
        /// </summary>
        private static void Answer<T>(Action<T> answer) where T : Form
        {
            // Polls every 100 ms on the UI thread, so it also runs inside a modal dialog's loop.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (dialog != null)
                {
                    // Stopped before answering, so each call answers one dialog.
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Chooses a set in the library tree, as a click on it does, and presses Add.
        /// </summary>
        private void Add(string stethoscope, string group, string set)
        {
            // Walks stethoscope, group and set nodes by text. Single throws if any level is
            // missing or appears twice.
            TreeNode node = form.Get<TreeView>("treeView1").Nodes.Cast<TreeNode>().Single(n => n.Text == stethoscope)
                .Nodes.Cast<TreeNode>().Single(n => n.Text == group)
                .Nodes.Cast<TreeNode>().Single(n => n.Text == set);
            form.Get<TreeView>("treeView1").SelectedNode = node;
            // The parent's full path with the tree's backslash separator, e.g. "SimScope\Heart".
            // The Remove and Replace tests set it by hand too.
            StanPatDevicesClass.SelectedStanPat.SelectedGroupName = node.Parent.FullPath;
            form.Get<Button>("btnAdd").PerformClick();
        }

        private string[] Panels()
        {
            // Each scenario panel reads as "box title\group:set", e.g. "SimScope\Heart:Murmur";
            // the title comes from the control two levels up.
            return form.Get<Panel>("pnlScenarioSounds").Controls.Find("GroupSetUIControl", true)
                .Select(c => c.Parent.Parent.Text + "\\" + ((GroupSetUIControl)c).GroupSet.Name + ":" + ((GroupSetUIControl)c).GroupSet.SoundSet.Name)
                .ToArray();
        }

        private string[] Lines(string file)
        {
            return File.ReadAllLines(dir + file);
        }

        private void AddScenarioAndSaveOverUSB(string hardwareID)
        {
            // Murmur added after Normal takes Normal's place in the Heart group, so three panels
            // are expected, not four.
            Device(hardwareID, 1);
            Add("SimScope", "Heart", "Normal");
            Add("SimScope", "Heart", "Murmur");
            Add("SimScope", "Lung", "Clear");
            Add("Bionic Hybrid Simulator", "ECG", "Sinus");
            Assert.Equal(new[] { "SimScope\\Heart:Murmur", "SimScope\\Lung:Clear", "Bionic Hybrid Simulator\\ECG:Sinus" }, Panels());
            // Index 1 is the lung panel, the second inside the SimScope box.
            Control lung = form.Get<Panel>("pnlScenarioSounds").Controls.Find("GroupSetUIControl", true)[1];
            // The box's client area must be tall enough to reach the lung panel's bottom.
            Assert.True(lung.Parent.Parent.ClientSize.Height >= lung.Parent.Top + lung.Bottom, "the SimScope box shows its second panel");
            // Red before the save; the wait below ends once the button is back to the system
            // colour.
            Assert.Equal(Color.Red, form.Get<Button>("btnSaveSelection").BackColor);

            form.Get<Button>("btnSaveSelection").PerformClick();
            // The save runs in the background; the test waits for the selection box to be enabled
            // again.
            TestProgram.WaitFor(() => form.Get<GroupBox>("gbSelection").Enabled && form.Get<Button>("btnSaveSelection").BackColor == SystemColors.Control);

            Assert.Equal("Operation was successful.", form.Get<ToolStripStatusLabel>("tsslStatus").Text);
            Assert.Contains("<Name>Murmur</Name>", File.ReadAllText(dir + "Sel.xml"));
            Assert.Contains("<Name>Sinus</Name>", File.ReadAllText(dir + "SelDev.xml"));
            // Each line is the short name padded to eight characters, then four three-character
            // sound ID slots, with ? for empty ones. NORM has one ID and nine question marks;
            // CLEAR fills all four.
            Assert.Equal(new[] { "NORM    101?????????", "MURM    102?????????", "CLEAR   201202203204" }, Lines("helper.txt"));
        }

        [Fact]
        public void AddReplacesTheGroupsSetAndSaveWritesTheSimScopePlaylist()
        {
            // By verification, with the site verification locked.
            form.Get<RadioButton>("rbSoundID").Checked = true;
            form.Get<CheckBox>("cbLockSiteVerification").Checked = true;
            try
            {
                AddScenarioAndSaveOverUSB("SIMSCP");
            }
            finally
            {
                form.Get<RadioButton>("rbSiteID").Checked = true;
                form.Get<CheckBox>("cbLockSiteVerification").Checked = false;
            }

            // PlayMode is 2 here, against 1 without sound-ID verification. Names are padded to 12
            // characters. First come the selected sounds by site (site 95 as 195), then the 901
            // verification line, then every library sound by its sound ID.
            Assert.Equal(new[]
            {
                "PlayMode=2",
                "001,MURM.wev    ,62,1",
                "005,CLEAR.wev   ,31,1",
                "006,CLEAR.wev   ,31,1",
                "007,CLEAR.wev   ,31,1",
                "008,CLEAR.wev   ,31,1",
                "195,SINUS.ecg   ,31,1",
                "901,AORTIC.wav  ,31,2",
                "301,SINUS.ecg   ,31,1",
                "101,NORM.wev    ,31,1",
                "102,MURM.wev    ,62,1",
                "201,CLEAR.wev   ,31,1",
                "202,CLEAR.wev   ,31,1",
                "203,CLEAR.wev   ,31,1",
                "204,CLEAR.wev   ,31,1",
            }, Lines("playlist.txt"));
        }

        [Fact]
        public void SaveWritesTheBionicHybridSimulatorPlaylist()
        {
            // With hardware ID EEEEEE, heart sounds are listed as .ecp and lung sounds as .lng.
            // E-prefixed site entries come both before and after the sound-ID lines.
            AddScenarioAndSaveOverUSB("EEEEEE");

            Assert.Equal(new[]
            {
                "PlayMode=1",
                "E94,MURM.ecp    ,62,1",
                "E93,CLEAR.lng   ,31,1",
                "E95,SINUS.ecg   ,31,1",
                "301,SINUS.ecg   ,31,1",
                "101,NORM.ecp    ,31,1",
                "102,MURM.ecp    ,62,1",
                "201,CLEAR.lng   ,31,1",
                "202,CLEAR.lng   ,31,1",
                "203,CLEAR.lng   ,31,1",
                "204,CLEAR.lng   ,31,1",
                "E95,SINUS.ecg   ,31,1",
                "E94,MURM.ecp    ,62,1",
                "E93,CLEAR.lng   ,31,1",
            }, Lines("playlist.txt"));
        }

        [Fact]
        public void SaveWritesTheBloodPressureSimulatorPlaylist()
        {
            // With FFFFFF, the heart sounds in the sound-ID lines become .pls, followed by F91,
            // F92 and F90 entries naming MURM.pls and the two Default files.
            AddScenarioAndSaveOverUSB("FFFFFF");

            Assert.Equal(new[]
            {
                "PlayMode=1",
                "001,MURM.wev    ,62,1",
                "005,CLEAR.wev   ,31,1",
                "006,CLEAR.wev   ,31,1",
                "007,CLEAR.wev   ,31,1",
                "008,CLEAR.wev   ,31,1",
                "195,SINUS.ecg   ,31,1",
                "301,SINUS.ecg   ,31,1",
                "101,NORM.pls    ,31,1",
                "102,MURM.pls    ,62,1",
                "F91,MURM.pls    ,62,1",
                "F92,Default.adj ,31,1",
                "F90,Default.mhg ,31,1",
            }, Lines("playlist.txt"));
        }

        private void AssertUnlocked()
        {
            // Unlocked means the selection box and the toolbar are both enabled and no progress
            // bar shows.
            Assert.True(form.Get<GroupBox>("gbSelection").Enabled && form.Get<ToolStrip>("toolStrip1").Enabled, "the form is unlocked");
            Assert.False(form.Get<ToolStripProgressBar>("tspbProgress").Visible);
        }

        [Fact]
        public void AUSBDeviceUnpluggedWhileItsSaveWaitsForTheCardLeavesTheFormUnlocked()
        {
            StanPatDeviceClass spd = Device("SIMSCP", 1);
            // Not mounted, so the save thread waits for the card.
            spd.Mounted = false;
            Add("SimScope", "Heart", "Normal");

            form.Get<Button>("btnSaveSelection").PerformClick();
            // As the USB deletion event does.
            Form1.RemoveFromcbxSelectedStanPat(spd);
            TestProgram.WaitFor(() => form.Get<ToolStripStatusLabel>("tsslStatus").Text.StartsWith("WaitSDCardMountSaveSelectionThreadProc throws exception"));

            AssertUnlocked();
        }

        [Fact]
        public void SavingToAWiFiDeviceThatIsNotListedLeavesTheFormUnlocked()
        {
            // Wi-Fi mode, but the device was never added to the Wi-Fi device list.
            Device("SIMSCP", 0);
            Add("SimScope", "Heart", "Normal");

            form.Get<Button>("btnSaveSelection").PerformClick();

            // Checked straight after the click, with no wait.
            AssertUnlocked();
        }

        [Fact]
        public void RemoveTakesOutTheFocusedGroupSetOnceConfirmed()
        {
            StanPatDeviceClass spd = Device("SIMSCP", 1);
            Add("SimScope", "Heart", "Normal");
            Add("SimScope", "Lung", "Clear");

            // A focused scenario panel names its group so.
            spd.SelectedGroupName = "SimScope\\Lung";
            // The user answers Yes.
            Timer yes = new Timer { Interval = 100 };
            // Clicks Yes on every open message box at each tick; Replace strips the & mnemonic
            // marker from the button text.
            yes.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    box.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "Yes").PerformClick();
                }
            };
            yes.Start();
            // Returns once the confirmation has been answered.
            form.Get<Button>("btnRemove").PerformClick();
            // Stopped so it cannot answer boxes from later tests.
            yes.Stop();

            Assert.Equal(new[] { "SimScope\\Heart:Normal" }, Panels());
            // The device's selection for its first stethoscope must lose the group too, not just
            // the screen.
            Assert.Equal(new[] { "Heart" }, spd.Stethoscopes[0].Selection.GroupSets.Select(g => g.Name));
        }

        [Fact]
        public void ReplaceRemovesTheGroupWithoutAskingAndAddsTheChosenSet()
        {
            Device("SIMSCP", 1);
            Add("SimScope", "Heart", "Normal");
            Add("SimScope", "Lung", "Clear");
            // SimScope, Heart, then its second set, Murmur, in SimScope.xml order.
            form.Get<TreeView>("treeView1").SelectedNode = form.Get<TreeView>("treeView1").Nodes[0].Nodes[0].Nodes[1];
            StanPatDevicesClass.SelectedStanPat.SelectedGroupName = "SimScope\\Heart";

            // AnswerMessageBoxes returns the texts of any boxes shown during the click; none may
            // appear.
            Assert.Empty(TestProgram.AnswerMessageBoxes(() => form.Get<Button>("btnReplace").PerformClick()));
            // Heart's panel leaves its place and comes back after Lung with Murmur.
            Assert.Equal(new[] { "SimScope\\Lung:Clear", "SimScope\\Heart:Murmur" }, Panels());
            // The button's Tag is expected to be cleared after Replace.
            Assert.Null(form.Get<Button>("btnRemove").Tag);
        }

        [Fact]
        public void ASitePlayingStopsWhenFocusLeavesItsGroupPanel()
        {
            StanPatDeviceClass spd = Device("SIMSCP", 1);
            Add("SimScope", "Heart", "Normal");
            Add("SimScope", "Lung", "Clear");
            Control[] panels = form.Get<Panel>("pnlScenarioSounds").Controls.Find("GroupSetUIControl", true);
            // The first site of the Heart panel, and its only button.
            Button play = panels[0].Controls.Find("SiteUIControl", true)[0].Controls.OfType<Button>().Single();

            // The user clicks the Heart panel, opens it, plays its site, then clicks the Lung panel.
            panels[0].Controls.Find("gbGroupSet", true)[0].Focus();
            ((CheckBox)panels[0].Controls.Find("cbChevron", true)[0]).Checked = true;
            play.PerformClick();
            Assert.Equal("Stop", play.Text);
            // Focus moving to the Lung panel must stop the Heart site.
            panels[1].Controls.Find("gbGroupSet", true)[0].Focus();

            Assert.Equal("Play", play.Text);
            // The last request queued for the device is expected to end in ",63,0".
            Assert.EndsWith(",63,0", spd.RequestQueue.Last().ParamFirstCommand);
        }

        [Fact]
        public void ACustomScenarioIsSavedListedLoadedBackAndDeleted()
        {
            StanPatDeviceClass spd = Device("SIMSCP", 1);
            Add("SimScope", "Heart", "Murmur");
            Add("SimScope", "Lung", "Clear");

            // Save as Scenario, and the name asked is "Exam".
            Answer<NewScenarioForm>(dialog =>
            {
                dialog.Controls["tbName"].Text = "Exam";
                ((Button)dialog.Controls["btnOK"]).PerformClick();
            });
            form.Get<Button>("btnSaveScenario").PerformClick();
            // The save runs in the background; CustomScenario is back to null once it is done.
            TestProgram.WaitFor(() => spd.CustomScenario == null && form.Get<GroupBox>("gbSelection").Enabled);

            Assert.True(File.Exists(dir + Path.Combine("Scenarios", "Exam.xml")));
            Assert.Equal("Exam", form.Get<TextBox>("txtScenario").Text);
            Assert.Equal(new object[] { "Exam" }, form.Get<ListBox>("lbScenarios").Items.Cast<object>());
            // Name, 2 stethoscopes; SimScope (ID 0) 5 sounds of mute, default volume, volume, sound ID; the ECG (ID 1) none.
            Assert.Equal("Exam,2,0,5,0,0,100,102,0,0,50,201,0,0,50,202,0,0,50,203,0,0,50,204,1,0", File.ReadAllLines(dir + "Custom.csv")[0]);

            // Back to the library tree, where Normal then replaces Murmur, so loading the scenario
            // has something to undo.
            form.Get<GroupBar>("groupBar1").SelectedItem = 0;
            Add("SimScope", "Heart", "Normal");
            form.Get<ListBox>("lbScenarios").SelectedItem = "Exam";
            // Raised through reflection because a double click cannot be performed on the list
            // box.
            Raise("lbScenarios_DoubleClick", form.Get<ListBox>("lbScenarios"));
            TestProgram.WaitFor(() => form.Get<ToolStripStatusLabel>("tsslStatus").Text == "Custom Scenario Loaded.");
            Assert.Equal(new[] { "SimScope\\Heart:Murmur", "SimScope\\Lung:Clear" }, Panels());

            form.Get<ListBox>("lbScenarios").SelectedItem = "Exam";
            Raise("btnDeleteScenario_Click", form.Get<Button>("btnDeleteScenario"));
            // Deleting also runs in the background and ends the same way saving does.
            TestProgram.WaitFor(() => spd.CustomScenario == null && form.Get<GroupBox>("gbSelection").Enabled);

            Assert.False(File.Exists(dir + Path.Combine("Scenarios", "Exam.xml")));
            Assert.Equal("", form.Get<TextBox>("txtScenario").Text);
            Assert.Empty(form.Get<ListBox>("lbScenarios").Items);
            // Custom.csv keeps no line for the deleted scenario.
            Assert.DoesNotContain("Exam", File.ReadAllText(dir + "Custom.csv"));
        }

        [Fact]
        public void AnEmptyScenarioNameIsRefused()
        {
            Device("SIMSCP", 0);
            Answer<NewScenarioForm>(dialog =>
            {
                // Only spaces, which are expected to count as an empty name.
                dialog.Controls["tbName"].Text = "  ";
                ((Button)dialog.Controls["btnOK"]).PerformClick();
            });

            string refused = TestProgram.AnswerMessageBoxes(() => form.Get<Button>("btnSaveScenario").PerformClick()).Single();

            Assert.Equal("Scenario name is empty", refused);
            Assert.Equal("Operation failed.", form.Get<ToolStripStatusLabel>("tsslStatus").Text);
            // No scenario file named after the empty name is written.
            Assert.False(File.Exists(dir + Path.Combine("Scenarios", ".xml")));
        }

        [Fact]
        public void ANoteGoesToTheSessionLogOnOneLine()
        {
            Answer<Notes>(notes =>
            {
                // Two typed lines, which the log must hold on one line, joined by a space.
                notes.Controls["tbNotes"].Text = "Student missed\r\nthe murmur";
                ((Button)notes.Controls["btnOK"]).PerformClick();
            });
            form.Get<ToolStripButton>("tsbNote").PerformClick();

            Assert.EndsWith(",      0,0,: (Note) Student missed the murmur",
                File.ReadAllLines(Path.Combine(Application.UserAppDataPath, "SessionData.log")).Last());
        }

        [Fact]
        public void SavingOverWiFiLeavesThePlaylistOnTheDevice()
        {
            MakeFolder();
            // Serves the folder made above as a SimScope with hardware SIMSCP and serial 1908888,
            // reached at device.Port.
            DeviceStandIn.Device device = new DeviceStandIn.Device(dir, 0, "SIMSCP", "1908888");
            device.Start();
            StanPatDeviceClass spd = null;
            try
            {
                // Drops any SimScope saved earlier under this serial before saving one at
                // 127.0.0.1.
                StanPatUserConfigSection.DeleteSimScopesSN("1908888");
                StanPatUserConfigSection.SaveSimScopesData(new Collection<SimScope> { new SimScope { Name = "Bench", SerialNumber = "1908888", IPAddress = "127.0.0.1" } });
                StanPatUserConfigSection.AppUserConfigSection.simScopePort = device.Port;
                Form1.MulticastStatusLine("#10", "127.0.0.1");
                TestProgram.WaitFor(() => form.Get<ToolStripComboBox>("cbxSelectedStanPat").Items.OfType<StanPatDeviceClass>().Any(d => d.Name == "Bench"));
                spd = StanPatDevicesClass.WiFiDevices.Single(d => d.Name == "Bench");
                form.Get<ToolStripComboBox>("cbxSelectedStanPat").SelectedItem = spd;
                Add("SimScope", "Heart", "Murmur");
                Add("SimScope", "Lung", "Clear");
                Add("Bionic Hybrid Simulator", "ECG", "Sinus");
                // The first lung site at 100, the second muted; by verification, locked.
                Control[] sites = form.Get<Panel>("pnlScenarioSounds").Controls.Find("SiteUIControl", true);
                // sites[0] is the heart site, so [1] and [2] are the first two lung sites.
                sites[1].Controls.OfType<TrackBar>().Single().Value = 100;
                sites[2].Controls.OfType<CheckBox>().Single().Checked = true;
                form.Get<RadioButton>("rbSoundID").Checked = true;
                form.Get<CheckBox>("cbLockSiteVerification").Checked = true;

                form.Get<Button>("btnSaveSelection").PerformClick();
                // PlayListUpdateDone marks the playlist as sent; the other two conditions are the
                // usual end of a save.
                TestProgram.WaitFor(() => spd.PlayListUpdateDone && form.Get<GroupBox>("gbSelection").Enabled && form.Get<Button>("btnSaveSelection").BackColor == SystemColors.Control);
                form.Get<RadioButton>("rbSiteID").Checked = true;
                form.Get<CheckBox>("cbLockSiteVerification").Checked = false;

                // The entry count, the byte the device reads as '5', then the play mode, each
                // selected sound (sound ID, volume, flag) and the site verification line.
                byte[] expected = new byte[DeviceStandIn.Device.PlayListLength];
                // Eight entries: PLM020 and seven sounds.
                expected[0] = 8;
                expected[1] = (byte)'5';
                // Each entry is six characters: 102621 is sound 102, volume 62, flag 1. The muted
                // 202 carries 63, and 901312 is the verification line with flag 2.
                System.Text.Encoding.ASCII.GetBytes("PLM020" + "102621" + "201621" + "202631" + "203311" + "204311" + "301311" + "901312").CopyTo(expected, 2);
                // Bytes after the entries stay zero up to PlayListLength.
                Assert.Equal(expected, device.PlayList);
            }
            finally
            {
                if (spd != null)
                {
                    // Taking Bench out of the combo box and the Wi-Fi list and closing its
                    // connection keeps it away from later tests.
                    Form1.RemoveFromcbxSelectedStanPat(spd);
                    StanPatDevicesClass.WiFiDevices.Remove(spd);
                    spd.CloseWiFiConnection();
                }
                device.Stop();
            }
        }
    }
}
