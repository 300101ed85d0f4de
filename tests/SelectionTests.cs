using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using GroupSetUI;
using StanPatDevice;
using StanPatDevices;
using t1;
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
        private readonly Form1 form = TestProgram.Start();
        private readonly string dir = Path.Combine(Path.GetTempPath(), "t1-sel-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            StanPatDevicesClass.SelectedStanPat = null;
            Directory.Delete(dir, true);
        }

        private static void Write<T>(string file, T value)
        {
            using (FileStream stream = new FileStream(file, FileMode.Create))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        private static SiteSound Sound(int site, string longFileName, string fileName, string soundID, int volume)
        {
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
            Directory.CreateDirectory(dir);
            Write(dir + "DevID.xml", new Collection<DeviceID>
            {
                new DeviceID { Name = "SimScope", ID = "0" },
                new DeviceID { Name = "Bionic Hybrid Simulator", ID = "1" },
            });
            Write(dir + "SimScope.xml", new Collection<Group>
            {
                Group("Heart",
                    Set("Normal", Sound(1, "Normal.wav", "NORM.wev", "101", 50)),
                    Set("Murmur", Sound(1, "Murmur.wav", "MURM.wev", "102", 100))),
                Group("Lung",
                    Set("Clear", Sound(5, "Clear.wav", "CLEAR.wev", "201", 50), Sound(6, "Clear.wav", "CLEAR.wev", "202", 50),
                        Sound(7, "Clear.wav", "CLEAR.wev", "203", 50), Sound(8, "Clear.wav", "CLEAR.wev", "204", 50))),
            });
            StethoscopeLibrary ecg = new StethoscopeLibrary { Name = "Bionic Hybrid Simulator" };
            ecg.groups.Add(Group("ECG", Set("Sinus", Sound(95, "Sinus.700.ecg", "SINUS.ecg", "301", 50))));
            Write(dir + "Dev.xml", new Collection<StethoscopeLibrary> { ecg });
            Write(dir + "Sites.xml", new Collection<SiteSound> { Sound(1, "Aortic.wav", "AORTIC.wav", "", 50) });
            // The heart beat of MURM: its shortest period, (6000 + 4) / 8 = 750 ms, takes the 700 ms ECG.
            File.WriteAllBytes(dir + "MURM.ecp", new byte[] { 0x70, 0x17, 0x70, 0x17, 0, 0 });

            StanPatDeviceClass spd = new StanPatDeviceClass();
            spd.ControlMode = controlMode;
            spd.DevicePath = dir;
            spd.UserAppDataPath = dir + "cache" + Path.DirectorySeparatorChar;
            spd.FWConfig.SerialNumber = "1234567";
            spd.StanPatFWVersion = "V4.23.180810 " + hardwareID;
            spd.Mounted = true;
            StanPatDevicesClass.LoadStanPatConfiguration(spd);
            StanPatDevicesClass.SelectedStanPat = spd;
            Form1.PopulateTreeView(spd, true);
            return spd;
        }

        /// <summary>
        /// Chooses a set in the library tree, as a click on it does, and presses Add.
        /// </summary>
        private void Add(string stethoscope, string group, string set)
        {
            TreeNode node = form.treeView1.Nodes.Cast<TreeNode>().Single(n => n.Text == stethoscope)
                .Nodes.Cast<TreeNode>().Single(n => n.Text == group)
                .Nodes.Cast<TreeNode>().Single(n => n.Text == set);
            form.treeView1.SelectedNode = node;
            StanPatDevicesClass.SelectedStanPat.SelectedGroupName = node.Parent.FullPath;
            form.btnAdd.PerformClick();
        }

        private string[] Panels()
        {
            return form.pnlScenarioSounds.Controls.Find("GroupSetUIControl", true)
                .Select(c => c.Parent.Parent.Text + "\\" + ((GroupSetUIControl)c).GroupSet.Name + ":" + ((GroupSetUIControl)c).GroupSet.SoundSet.Name)
                .ToArray();
        }

        private string[] Lines(string file)
        {
            return File.ReadAllLines(dir + file);
        }

        private void Save()
        {
            form.btnSaveSelection.PerformClick();
            TestProgram.WaitFor(() => form.gbSelection.Enabled && form.btnSaveSelection.BackColor == SystemColors.Control);
            Assert.Equal("Operation was successful.", form.tsslStatus.Text);
        }

        private void AddScenarioAndSaveOverUSB(string hardwareID)
        {
            Device(hardwareID, 1);
            Add("SimScope", "Heart", "Normal");
            Add("SimScope", "Heart", "Murmur");
            Add("SimScope", "Lung", "Clear");
            Add("Bionic Hybrid Simulator", "ECG", "Sinus");
            Assert.Equal(new[] { "SimScope\\Heart:Murmur", "SimScope\\Lung:Clear", "Bionic Hybrid Simulator\\ECG:Sinus" }, Panels());
            Assert.Equal(Color.Red, form.btnSaveSelection.BackColor);
            Save();

            StanPatSelection sel;
            using (FileStream stream = new FileStream(dir + "Sel.xml", FileMode.Open))
            {
                sel = (StanPatSelection)new XmlSerializer(typeof(StanPatSelection)).Deserialize(stream);
            }
            Assert.Equal(new[] { "Heart:Murmur", "Lung:Clear" }, sel.GroupSets.Select(g => g.Name + ":" + g.SoundSet.Name));
            Assert.Contains("<Name>Bionic Hybrid Simulator</Name>", File.ReadAllText(dir + "SelDev.xml"));
        }

        [Fact]
        public void AddReplacesTheGroupsSetAndSaveWritesTheSimScopePlaylist()
        {
            // By verification, with the site verification locked.
            form.rbSoundID.Checked = true;
            form.cbLockSiteVerification.Checked = true;
            try
            {
                AddScenarioAndSaveOverUSB("SIMSCP");
            }
            finally
            {
                form.rbSiteID.Checked = true;
                form.cbLockSiteVerification.Checked = false;
            }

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
            Assert.Equal(new[] { "NORM    101?????????", "MURM    102?????????", "CLEAR   201202203204" }, Lines("helper.txt"));
        }

        [Fact]
        public void SaveWritesTheBionicHybridSimulatorPlaylist()
        {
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
            Assert.Equal(new[] { "NORM    101?????????", "MURM    102?????????", "CLEAR   201202203204" }, Lines("helper.txt"));
        }

        [Fact]
        public void SaveWritesTheBloodPressureSimulatorPlaylist()
        {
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
            Assert.Equal(new[] { "NORM    101?????????", "MURM    102?????????", "CLEAR   201202203204" }, Lines("helper.txt"));
        }

        [Fact]
        public void RemoveTakesOutTheFocusedGroupSetOnceConfirmed()
        {
            StanPatDeviceClass spd = Device("SIMSCP", 1);
            Add("SimScope", "Heart", "Normal");
            Add("SimScope", "Lung", "Clear");

            // A focused scenario panel names its group so.
            spd.SelectedGroupName = "SimScope\\Lung";
            string asked = TestProgram.AnswerMessageBoxes(() => form.btnRemove.PerformClick()).Single();

            Assert.Contains("Do you want to remove Lung : Clear", asked);
            Assert.Equal(new[] { "SimScope\\Heart:Normal" }, Panels());
            Assert.Equal(new[] { "Heart" }, spd.Stethoscopes[0].Selection.GroupSets.Select(g => g.Name));
        }
    }
}
