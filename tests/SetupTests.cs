using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Encryption;
using StanPatDevice;
using StanPatDevices;
using Xunit;

namespace t1.Tests
{
    /// <summary>
    /// Device set-up: the initialization dialog from the toolbar against the device stand-in, and
    /// the device files PrepareFiles makes.
    /// </summary>
    [Collection("Program")]
    public class SetupTests : IDisposable
    {
        /// <summary>
        /// A Guid in the name keeps every test instance's files apart; the folder is only created
        /// by the helpers and tests that write into it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "t1-setup-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The application settings are one shared section for the whole run, so saved holds it as
        /// it was before the changes below, and Dispose makes it current again.
        /// </summary>
        readonly StanPatAppUserConfigSection saved;
        /// <summary>
        /// Both stay null unless SelectDevice runs, which is why Dispose checks them.
        /// </summary>
        DeviceStandIn.Device device;
        StanPatDeviceClass spd;

        public SetupTests()
        {
            // Start creates and shows the main window only on its first call, so later tests reuse
            // it.
            TestProgram.Start();
            // This must come before the assignments that follow, or Dispose would restore the
            // redirected paths.
            saved = new StanPatAppUserConfigSection(StanPatUserConfigSection.AppUserConfigSection);
            StanPatAppUserConfigSection settings = StanPatUserConfigSection.AppUserConfigSection;
            settings.appDocumentsPath = dir;
            settings.sitesSourceFilesPath = dir;
            // The backup folder is where the first test and the bad-header test look for
            // 1907777.zip and the report.
            settings.currentStanPatPath = Path.Combine(dir, "current");
            settings.encryptedFilesPath = Path.Combine(dir, "backup");
            // The scenario-list test sets this to 1 along with the list path.
            settings.scenariosListUploadOption = 0;
        }

        public void Dispose()
        {
            if (spd != null)
            {
                Form1.RemoveFromcbxSelectedStanPat(spd);
                spd.CloseWiFiConnection();
            }
            if (device != null)
                device.Stop();
            StanPatUserConfigSection.AppUserConfigSection = saved;
        }

        // 16-bit stereo wave with the plain 44-byte header.
        string Wave(string folder, string name, bool badHeader = false)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is 36 + 64 = 100, the 108-byte file less the 8 bytes of the tag
                // and this field; the chars are written one byte each.
                bw.Write("RIFF".ToCharArray()); bw.Write(36 + 64); bw.Write("WAVEfmt ".ToCharArray());
                // The fmt chunk is 16 bytes: format 1 (PCM), 2 channels, 44100 samples a second,
                // and a byte rate of 44100 × 4 = 176400, because a frame is 2 channels of 2 bytes.
                bw.Write(16); bw.Write((short)1); bw.Write((short)2); bw.Write(44100); bw.Write(44100 * 4);
                // Block align 4 and 16 bits; with badHeader the chunk after fmt is named LIST
                // instead of data, which the last test expects PrepareFiles to report as a bad
                // header.
                bw.Write((short)4); bw.Write((short)16); bw.Write((badHeader ? "LIST" : "data").ToCharArray()); bw.Write(64);
                // 32 shorts fill the 64 data bytes declared above: 16 stereo frames, running from
                // -1000 up by 97 to 2007.
                for (int i = 0; i < 32; i++) bw.Write((short)(i * 97 - 1000));
            }
            return path;
        }

        /// <summary>
        /// The library folder under dir where the tests put source sounds and SimScope.xml for
        /// PrepareFiles and the dialogs to read.
        /// </summary>
        string SourceFiles(string library) => Path.Combine(dir, "Devices", library, "Source Files");

        /// <summary>
        /// One group Heart, one set Normal, one sound at site Aortic whose source is normal.wav and
        /// whose name in the device folder is fileName, such as NORMA1.wev.
        /// </summary>
        static Group Heart(string fileName) =>
            new Group("Heart", new Collection<Set> { new Set("Normal", new Collection<SiteSound> { new SiteSound("Aortic", "normal.wav", fileName, 1, "101") }) });

        /// <summary>
        /// The private key is run through EncipherPrivateKey of an XTEAEncryption(32); tests pair
        /// the result with its private key for XTEAEncryption(8, ...) or compare it with
        /// NewConfig.PublicKey.
        /// </summary>
        static int[] PublicKeyOf(int[] privateKey)
        {
            int[] publicKey = new int[4];
            new XTEAEncryption(32).EncipherPrivateKey(privateKey, publicKey);
            return publicKey;
        }

        // A device on the stand-in, connected over Wi-Fi as the program connects, listed and selected.
        StanPatDeviceClass SelectDevice(string hardwareID)
        {
            string card = Path.Combine(dir, "card");
            Directory.CreateDirectory(card);
            device = new DeviceStandIn.Device(card, 0, hardwareID, "1901234");
            device.Start();
            // Connect returns only once the connect callback has run and no command is pending, so
            // the dialog's first command is not refused.
            spd = TestProgram.Connect(device, Path.Combine(dir, "app"));
            Assert.True(spd.WiFiReady);
            // Listing and selecting the device in cbxSelectedStanPat is how a user picks it before
            // using the toolbar; spd is already stored, so Dispose unlists it.
            Form1.AddTocbxSelectedStanPat(spd);
            Form1.form1.Get<ToolStripComboBox>("cbxSelectedStanPat").SelectedItem = spd;
            return spd;
        }

        // Clicks a toolbar button whose dialog a timer fills in and closes.
        static void OnInitDialog(ToolStripButton button, Action<StanPatInitForm> fill)
        {
            // This timer ticks on this thread, so the tick that finds the dialog can only come
            // while messages are pumped during PerformClick; it has to start before the click.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                // Polls every 100 ms until the dialog is among the open forms.
                StanPatInitForm init = Application.OpenForms.OfType<StanPatInitForm>().FirstOrDefault();
                if (init != null)
                {
                    // Stopped before fill runs, because fill clicks buttons while a later tick
                    // could otherwise fill the dialog a second time.
                    timer.Stop();
                    fill(init);
                }
            };
            timer.Start();
            button.PerformClick();
            // Stops the timer if the click returned without the dialog ever being found.
            timer.Stop();
        }

        [Fact]
        public void InitializeWritesTheNewSerialNumberAndKeyAndPreparesTheFilesInTheDeviceFolder()
        {
            Form1 form = Form1.form1;
            // The source sound and a library whose one sound goes to the device as NORMA1.wev.
            Wave(SourceFiles(Form1.UserSettings.Name), "normal.wav");
            Form1.WriteXml(Path.Combine(SourceFiles(Form1.UserSettings.Name), "SimScope.xml"), new Collection<Group> { Heart("NORMA1.wev") });
            SelectDevice("SIMSCP");
            // Cloned so the last comparison uses the key as it was before initialization, even if
            // the array is changed in place.
            int[] oldKey = (int[])spd.FWConfig.PrivateKey.Clone();

            OnInitDialog(form.Get<ToolStripButton>("tsbInitialize"), init =>
            {
                init.SerialNumber = "1907777";
                init.VBat = 1.2f;
                // Type 0 asks for a new random private key, as the key test shows; type 1 would
                // keep the old one.
                init.InitializationType = 0;
                init.FileDestination = 2;
                init.AcceptButton.PerformClick();
            });
            TestProgram.WaitFor(() => spd.FWConfig.SerialNumber == "1907777" && form.Get<ToolStrip>("toolStrip1").Enabled);

            Assert.Equal("1907777", device.SerialNumber);
            // Each listed file must be in the device folder; the zip is named after the new
            // serial.
            foreach (string name in new[] { "NORMA1.wev", "SimScope.xml", "Sel.xml", "SelDev.xml", "cue.xml", "DevID.xml", "1907777.zip" })
                Assert.True(File.Exists(Path.Combine(spd.DevicePath, name)), name);
            Assert.True(File.Exists(Path.Combine(dir, "backup", "1907777.zip")));
            Assert.Equal("0", Form1.ReadXml<Collection<DeviceID>>(Path.Combine(spd.DevicePath, "DevID.xml")).Single(d => d.Name == "SimScope").ID);

            // The files carry the new private key the device was given, and decipher with it.
            int[] privateKey = new int[4], publicKey = new int[4];
            XTEAEncryption.GetPrivateKeyFromWEVFile(Path.Combine(spd.DevicePath, "NORMA1.wev"), ref privateKey, ref publicKey);
            Assert.Equal(spd.RAMConfig.PrivateKey, privateKey);
            Assert.NotEqual(oldKey, privateKey);
            // Deciphering with the pair read from the file must give back the source wave byte for
            // byte.
            string back = Path.Combine(dir, "back.wav");
            Assert.True(new XTEAEncryption(8, privateKey, publicKey).DecipherFile(Path.Combine(spd.DevicePath, "NORMA1.wev"), back));
            Assert.Equal(File.ReadAllBytes(Path.Combine(SourceFiles(Form1.UserSettings.Name), "normal.wav")), File.ReadAllBytes(back));
            // The main window's tree now shows the library's Heart group.
            Assert.Equal("Heart", form.Get<TreeView>("treeView1").Nodes[0].Nodes[0].Text);
        }

        [Fact]
        public void SaveADCZeroPressureMovesBothCalibrationPointsOnTheDevice()
        {
            Form1 form = Form1.form1;
            SelectDevice("FFFFFF");
            // The stand-in's calibration: ADC 1000 at 20, 3000 at 300, so 858 at zero pressure.
            Assert.Equal(1000u, spd.FWConfig.ADCZeroPressure);

            // zero receives what the dialog showed before it is overwritten.
            uint zero = 0;
            OnInitDialog(form.Get<ToolStripButton>("tsbInitialize"), init =>
            {
                zero = init.ADCPressureZero;
                // 868 is 10 above the 858 shown, so both stored points move by 10: 1000 to 1010
                // and 3000 to 3010, while the zero pressure of 20 and the serial stay.
                init.ADCPressureZero = 868;
                ((Button)init.Controls.Find("btnSaveADCPressureZero", true).Single()).PerformClick();
            });
            TestProgram.WaitFor(() => spd.FWConfig.ADCZeroPressure != 1000 && form.Get<ToolStrip>("toolStrip1").Enabled);

            Assert.Equal(858u, zero);
            Assert.Equal(0, spd.ProcedureStatus);
            Assert.Equal(1010u, spd.FWConfig.ADCZeroPressure);
            Assert.Equal(3010u, spd.FWConfig.ADCRangePressure);
            Assert.Equal("1901234", spd.FWConfig.SerialNumber);
            Assert.Equal(20, spd.FWConfig.ZeroPressure);
        }

        [Fact]
        public void EqualCalibrationPressuresStillFillTheSetUpDialog()
        {
            SelectDevice("FFFFFF");
            // Both calibration points now have the pressure 20, so a slope between them would
            // divide by zero.
            spd.FWConfig.RangePressure = (ushort)spd.FWConfig.ZeroPressure;
            StanPatInitForm init = null;

            // Constructing the dialog reads the device; the timer answers any message box, and
            // none may appear.
            var texts = TestProgram.AnswerMessageBoxes(() => init = new StanPatInitForm(Form1.UserSettings, spd, Form1.UserSettingsCollection));

            Assert.Empty(texts);
            // The dialog shows 1000, the ADC of the zero point itself, rather than the 858 the
            // other test gets.
            Assert.Equal(1000u, init.ADCPressureZero);
            // The backup folder comes from encryptedFilesPath set in the constructor.
            Assert.Equal(Path.Combine(dir, "backup"), init.BackupFolder);
            init.Dispose();
        }

        [Fact]
        public void ASerialNumberThatIsNotSevenCharactersIsRefused()
        {
            // No connection is needed for this check.
            StanPatInitForm init = new StanPatInitForm(Form1.UserSettings, new StanPatDeviceClass(), Form1.UserSettingsCollection);
            init.Show();
            // Six characters, one short of the seven required.
            init.SerialNumber = "190777";
            init.VBat = 1.2f;

            var texts = TestProgram.AnswerMessageBoxes(() => init.AcceptButton.PerformClick());

            Assert.Equal(new[] { "Please enter a serial number which has 7 characters." }, texts);
            // DialogResult None means the dialog stays open for another try.
            Assert.Equal(DialogResult.None, init.DialogResult);
            init.Dispose();
        }

        [Fact]
        public void AKeptPrivateKeyGetsItsOwnPublicKeyAndANewOneIsRandom()
        {
            StanPatDeviceClass unit = new StanPatDeviceClass();
            unit.FWConfig.PrivateKey = new[] { 1, 2, 3, 4 };
            StanPatInitForm init = new StanPatInitForm(Form1.UserSettings, unit, Form1.UserSettingsCollection);

            // Type 1 keeps the device's private key {1, 2, 3, 4} and pairs it with PublicKeyOf of
            // that key.
            init.InitializationType = 1;
            Form1.SetNewConfig(unit, init);
            Assert.True(unit.NewConfig.KeepPrivateKey);
            Assert.Equal(PublicKeyOf(new[] { 1, 2, 3, 4 }), unit.NewConfig.PublicKey);

            // Type 0 draws a new private key, and its public key must still match it.
            init.InitializationType = 0;
            Form1.SetNewConfig(unit, init);
            Assert.False(unit.NewConfig.KeepPrivateKey);
            Assert.NotEqual(new[] { 1, 2, 3, 4 }, unit.NewConfig.PrivateKey);
            Assert.Equal(PublicKeyOf(unit.NewConfig.PrivateKey), unit.NewConfig.PublicKey);
            init.Dispose();
        }

        [Fact]
        public void AScenarioListGoesToTheSDCardFolderInPlaceOfItsOldSoundFiles()
        {
            Wave(SourceFiles("SimScope"), "normal.wav");
            Directory.CreateDirectory(SourceFiles("Blood Pressure Simulator"));
            File.WriteAllText(Path.Combine(SourceFiles("Blood Pressure Simulator"), "korot.ecg"), "ecg");
            // Both sets name the same source korot.ecg as KOROT.ecg, and only one KOROT.ecg ends
            // up on the card.
            Group pressure = new Group("Pressure", new Collection<Set>
            {
                new Set("Low", new Collection<SiteSound> { new SiteSound("Arm", "korot.ecg", "KOROT.ecg", 90, "201") }),
                new Set("High", new Collection<SiteSound> { new SiteSound("Arm", "korot.ecg", "KOROT.ecg", 90, "202") }),
            });
            string list = Path.Combine(dir, "list.xml");
            // The list holds two libraries: SimScope with the Heart group and Blood Pressure
            // Simulator with the Pressure group.
            Form1.WriteXml(Path.Combine(dir, "list.xml"), new Collection<StethoscopeLibrary>
            {
                new StethoscopeLibrary { Name = "SimScope", groups = new Collection<Group> { Heart("NORMA1.wev") } },
                new StethoscopeLibrary { Name = "Blood Pressure Simulator", groups = new Collection<Group> { pressure } },
            });
            string card = Path.Combine(dir, "sd");
            Directory.CreateDirectory(card);
            // OLD.wev must be gone afterwards, while notes.txt, not a sound file, is kept.
            File.WriteAllText(Path.Combine(card, "OLD.wev"), "old");
            File.WriteAllText(Path.Combine(card, "notes.txt"), "kept");
            StanPatAppUserConfigSection settings = StanPatUserConfigSection.AppUserConfigSection;
            // Upload option 1 with a list file and destination 1 send the files to
            // sDCardDrivePath.
            settings.scenariosListUploadOption = 1;
            settings.scenariosForUpload = list;
            settings.fileDestination = 1;
            settings.sDCardDrivePath = card;
            int[] key = XTEAEncryption.GenerateDebugKey();

            // PrepareFiles gets serial 1907777, an unconnected device and hardware ID SIMSCP.
            Assert.True(Form1.PrepareFiles(new XTEAEncryption(8, key, PublicKeyOf(key)), "1907777", new StanPatDeviceClass(), "SIMSCP"));

            // Ordinal order puts upper-case names before notes.txt; OLD.wev is absent.
            Assert.Equal(new[] { "1907777.zip", "Dev.xml", "Dev.zip", "DevID.xml", "KOROT.ecg", "NORMA1.wev", "Sel.xml", "SelDev.xml", "SimScope.xml", "cue.xml", "notes.txt" },
                Directory.GetFiles(card).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("Heart", Form1.ReadXml<Collection<Group>>(Path.Combine(card, "SimScope.xml")).Single().Name);
            // Dev.xml holds the Blood Pressure Simulator library alone, while SimScope's group
            // goes to SimScope.xml.
            Assert.Equal("Blood Pressure Simulator", Form1.ReadXml<Collection<StethoscopeLibrary>>(Path.Combine(card, "Dev.xml")).Single().Name);
            // The libraries get IDs 0 and F in list order.
            Assert.Equal(new[] { "SimScope:0", "Blood Pressure Simulator:F" },
                Form1.ReadXml<Collection<DeviceID>>(Path.Combine(card, "DevID.xml")).Select(d => d.Name + ":" + d.ID));
        }

        [Fact]
        public void RemovingAGroupFromTheSelectedScenariosAsksForAScenario()
        {
            Directory.CreateDirectory(SourceFiles(Form1.UserSettings.Name));
            // The library's own file has no groups; the group exists only in the selected
            // scenarios passed in.
            Form1.WriteXml(Path.Combine(SourceFiles(Form1.UserSettings.Name), "SimScope.xml"), new Collection<Group>());
            var selected = new Collection<StethoscopeLibrary> { new StethoscopeLibrary { Name = "SimScope", groups = new Collection<Group> { Heart("NORMA1.wev") } } };
            BuySoundsForm form = new BuySoundsForm(new Collection<StanPatUserConfigSection> { Form1.UserSettings }, selected, null);
            form.Show();
            TreeView tree = form.Get<TreeView>("tvSelectedScenarios");
            // Selects the Heart group node under the SimScope node, not one of its sets.
            tree.SelectedNode = tree.Nodes[0].Nodes[0];

            var texts = TestProgram.AnswerMessageBoxes(() => form.Get<Button>("btnRemove").PerformClick());

            Assert.Equal(new[] { "Please select a Scenario in Selected Scenarios panel which you want to add to Selected Scenarios panel" }, texts);
            // Nothing was removed: the Normal set still sits under the group.
            Assert.Equal("Normal", tree.Nodes[0].Nodes[0].Nodes[0].Text);
            form.Dispose();
        }

        [Fact]
        public void ASoundWithABadHeaderFailsAndTheReportIsShown()
        {
            Wave(SourceFiles(Form1.UserSettings.Name), "normal.wav", badHeader: true);
            Form1.WriteXml(Path.Combine(SourceFiles(Form1.UserSettings.Name), "SimScope.xml"), new Collection<Group> { Heart("NORMA1.wev") });
            StanPatUserConfigSection.AppUserConfigSection.fileDestination = 0;
            int[] key = XTEAEncryption.GenerateDebugKey();
            // Starts true so the assertion shows that PrepareFiles returned false.
            bool result = true;

            var texts = TestProgram.AnswerMessageBoxes(() =>
                result = Form1.PrepareFiles(new XTEAEncryption(8, key, PublicKeyOf(key)), "1907777", new StanPatDeviceClass(), "SIMSCP"));

            Assert.False(result);
            // The report goes to the backup folder and is named after the serial.
            string report = Path.Combine(dir, "backup", "1907777.Report.txt");
            Assert.Equal(new[] { "Could not prepare the device files. The report is saved in: " + report }, texts);
            Assert.Contains("bad header", File.ReadAllText(report));
            // No zip is left in the backup folder on failure.
            Assert.False(File.Exists(Path.Combine(dir, "backup", "1907777.zip")));
        }
    }
}
