/*
 * Tests the sites and sound sets dialogs through the running program. The constructor points the
 * sites folder at a Sites folder holding Aortic (ID 1) and Right Lung (ID 19), gives each user
 * settings folder an empty SimScope.xml and starts a watchdog; Dispose puts the old sites path
 * back. A click that opens a dialog modally does not return until that dialog closes. So each test
 * first queues what to do with OnDialog or OnMessageBox, and those handlers run from a UI timer
 * inside the modal loop. Handler exceptions and forms left open collect in errors, which every
 * test expects empty, and message box texts collect in messages in order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StanPatDevice;
using Xunit;

namespace t1.Tests
{
    /// <summary>
    /// The sites and sound sets dialogs, driven as a user would: a timer fills each dialog as it
    /// opens and clicks its buttons; message boxes are read and closed the same way.
    /// </summary>
    [Collection("Program")]
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// The configured sites path before the test. Dispose restores it because the settings
        /// outlive each test.
        /// </summary>
        private readonly string oldSitesPath;
        /// <summary>
        /// An absolute folder under the working directory, the form the installed setting takes.
        /// Every constructor rewrites its Sites.xml.
        /// </summary>
        private readonly string sitesDir;
        /// <summary>
        /// The text of each message box OnMessageBox answered, in the order shown.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Exceptions thrown inside dialog handlers, plus the watchdog's TimeoutExceptions.
        /// </summary>
        private readonly List<Exception> errors = new List<Exception>();
        private readonly System.Threading.Timer watchdog;

        public LibraryTests()
        {
            // The main form must exist before its settings and dialogs are used.
            TestProgram.Start();
            // Sites.xml is kept in a folder of its own, named by an absolute path as installed.
            oldSitesPath = StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath;
            sitesDir = Path.Combine(Environment.CurrentDirectory, "Sites");
            Directory.CreateDirectory(sitesDir);
            StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath = sitesDir;
            // Right Lung holds site ID 19, which the duplicate-ID test needs. Aortic with ID 1 is
            // the site the sound set tests pick.
            Form1.WriteXml(Path.Combine(sitesDir, "Sites.xml"), new Collection<SiteSound>
            {
                new SiteSound("Aortic", "aortic.wav", "AORTIC.wev", 1, ""),
                new SiteSound("Right Lung", "rlung.wav", "RLUNG.wev", 19, ""),
            });
            // An empty group list in each source folder, so the sound sets tests start with no
            // groups and can expect a single saved one.
            foreach (StanPatUserConfigSection userSettings in Form1.UserSettingsCollection)
            {
                Directory.CreateDirectory(userSettings.sourceFilesPath);
                Form1.WriteXml(Path.Combine(userSettings.sourceFilesPath, "SimScope.xml"), new Collection<Group>());
            }
            // A dialog left open by a failed step is closed, so the test fails instead of hanging.
            // A thread timer: deep in nested dialogs Mono's form timers stop ticking.
            watchdog = new System.Threading.Timer(state =>
            {
                // The callback runs on a pool thread, so each close goes through BeginInvoke.
                // ToList copies OpenForms first because closing a form removes it. The timer first
                // fires after 10 s, then every second, and skips the main form.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                    f.BeginInvoke((Action)(() => { errors.Add(new TimeoutException(f.Text + " left open")); f.Close(); }));
            }, null, 10000, 1000);
        }

        public void Dispose()
        {
            // Stopped first so it cannot close forms belonging to the next test.
            watchdog.Dispose();
            StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath = oldSitesPath;
        }

        /// <summary>
        /// Sites on the toolbar, Add a site "Mitral" (ID 4, MITRAL), then OK.
        /// </summary>
        private void AddMitralInSitesManagement()
        {
            // Queued before the toolbar click that opens SitesManagement. Inside it, the SiteForm
            // handler is queued before btnAdd opens that form, and btnOK closes SitesManagement so
            // the outer click returns.
            OnDialog<SitesManagement>(sites =>
            {
                OnDialog<SiteForm>(site => FillSite(site, "Mitral", "4", "MITRAL"));
                Click(sites, "btnAdd");
                Click(sites, "btnOK");
            });
            Form1.form1.Get<ToolStripButton>("tsbSitesManagement").PerformClick();
        }

        [Fact]
        public void SiteAddedInSitesManagementIsSavedToSitesXml()
        {
            AddMitralInSitesManagement();

            Assert.Empty(errors);
            // Single also fails if Mitral was saved twice.
            SiteSound saved = Form1.ReadXml<Collection<SiteSound>>(Path.Combine(sitesDir, "Sites.xml")).Single(s => s.Site.Name == "Mitral");
            Assert.Equal(4, saved.Site.SiteID);
            // FillSite typed the full path inside the sites folder, but only the file name is
            // expected to be stored; the short name gains .wev.
            Assert.Equal("mitral.wav", saved.LongFileName);
            Assert.Equal("MITRAL.wev", saved.FileName);
            // 60 is the value FillSite types.
            Assert.Equal(60, saved.DefaultVolume);
        }

        [Fact]
        public void SitesSavedWithNoSitesFolderKeepTheirFileNames()
        {
            // With an empty sites path, Sites.xml is read from the working directory, so the file
            // is copied there first.
            StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath = "";
            File.Copy(Path.Combine(sitesDir, "Sites.xml"), "Sites.xml", true);
            AddMitralInSitesManagement();

            Assert.Empty(errors);
            // The two existing sites keep their bare names. With no sites folder set, the new site
            // is expected to keep the full path as typed.
            Assert.Equal(new[] { "aortic.wav", "rlung.wav", Path.Combine(sitesDir, "mitral.wav") }, Form1.ReadXml<Collection<SiteSound>>("Sites.xml").Select(s => s.LongFileName));
        }

        [Fact]
        public void SiteFormRefusesDuplicateSiteID()
        {
            // Shown without a modal loop, so the test carries on; btnAdd still opens SiteForm
            // modally, hence the handler.
            SitesManagement sites = new SitesManagement(Form1.UserSettingsCollection);
            sites.Show();
            OnDialog<SiteForm>(site =>
            {
                // Queued first so the refusal's box gets answered. The first fill uses ID 19,
                // which Right Lung already holds.
                OnMessageBox();
                FillSite(site, "Mitral", "19", "MITRAL");
                // A refused form stays open. If this assert fails, it lands in errors and the form
                // is closed.
                Assert.True(site.Visible);
                // The same site with a free ID passes.
                FillSite(site, "Mitral", "4", "MITRAL");
            });
            Click(sites, "btnAdd");
            // The third node, after the two sites from Sites.xml, is expected to be the one just
            // added.
            string added = Find<TreeView>(sites, "tvSounds").Nodes[2].Text;
            // Cancel leaves Sites.xml unchanged for later tests.
            Click(sites, "btnCancel");

            Assert.Empty(errors);
            Assert.Equal(new[] { "Duplicate 'Site ID'" }, messages);
            Assert.Equal("Mitral", added);
        }

        [Fact]
        public void SiteFormRefusesAShortNameAnotherEcgSiteUses()
        {
            // One existing site, whose short file name is KOROT.ecg. IDs 90 and 86 differ, so only
            // the file name can clash.
            Collection<SiteSound> sites = new Collection<SiteSound> { new SiteSound("Arm", Path.Combine(sitesDir, "korot.ecg"), "KOROT.ecg", 90, "") };
            SiteForm site = new SiteForm(sites, new SiteSound(), false, sitesDir, new Collection<Group>());
            site.Show();
            OnMessageBox();
            // The long name becomes leg.ecg, and with .ecg the short name KOROT would become
            // KOROT.ecg, which is taken.
            FillSite(site, "Leg", "86", "KOROT", ".ecg");

            Assert.Empty(errors);
            Assert.Equal(new[] { "Duplicate 'SimScope File Name'" }, messages);
            FillSite(site, "Leg", "86", "KOROT2", ".ecg");
            // Accepted; the short name takes the long file's extension, .ecg.
            Assert.Equal("KOROT2.ecg", site.NewSite.FileName);
        }

        [Fact]
        public void GroupSetAndSoundAddedInSoundSetsManagementAreSavedToSimScopeXml()
        {
            // The folder the constructor seeded with an empty SimScope.xml.
            string sourceFilesPath = Form1.UserSettings.sourceFilesPath;
            OnDialog<SoundSetsManagement>(sounds =>
            {
                TreeView tree = Find<TreeView>(sounds, "tvSounds");
                // Each TextForm handler is queued just before the Add that opens it. Queued
                // together, both would match the same first visible TextForm.
                OnDialog<TextForm>(text => { Find<TextBox>(text, "tbNew").Text = "Heart"; Click(text, "btnOK"); });
                Click(sounds, "btnAdd");
                // The lookup under Nodes[0] shows the group landing under the root node. Selecting
                // it makes the next Add create a set, and selecting that set makes the third Add
                // open SoundForm.
                tree.SelectedNode = tree.Nodes[0].Nodes["Heart"];
                OnDialog<TextForm>(text => { Find<TextBox>(text, "tbNew").Text = "Normal"; Click(text, "btnOK"); });
                Click(sounds, "btnAdd");
                tree.SelectedNode = tree.Nodes[0].Nodes["Heart"].Nodes["Normal"];
                OnDialog<SoundForm>(sound => FillSound(sound, "Aortic", "1AB", Path.Combine(sourceFilesPath, "s1s2.wav"), "S1S2"));
                Click(sounds, "btnAdd");
                Click(sounds, "btnOK");
            });
            Form1.form1.Get<ToolStripButton>("tsbSoundSetsManagement").PerformClick();

            Assert.Empty(errors);
            Group group = Form1.ReadXml<Collection<Group>>(Path.Combine(sourceFilesPath, "SimScope.xml")).Single();
            Assert.Equal("Heart", group.Name);
            Assert.Equal("Normal", group.Sets.Single().Name);
            SiteSound saved = group.Sets.Single().Sites.Single();
            Assert.Equal("Aortic", saved.Site.Name);
            Assert.Equal(1, saved.Site.SiteID);
            Assert.Equal("1AB", saved.SoundID);
            // Stored relative to the source folder; the short name S1S2 gains .wev.
            Assert.Equal("s1s2.wav", saved.LongFileName);
            Assert.Equal("S1S2.wev", saved.FileName);
        }

        [Fact]
        public void GroupsAddedBeforeSwitchingTheDeviceAreSavedToo()
        {
            string sourceFilesPath = Form1.UserSettings.sourceFilesPath;
            OnDialog<SoundSetsManagement>(sounds =>
            {
                OnDialog<TextForm>(text => { Find<TextBox>(text, "tbNew").Text = "Heart"; Click(text, "btnOK"); });
                Click(sounds, "btnAdd");
                ComboBox device = Find<ComboBox>(sounds, "cbDevice");
                // Moves to the next device, wrapping to the first. The group added before the
                // switch must still reach SimScope.xml.
                device.SelectedIndex = (device.SelectedIndex + 1) % device.Items.Count;
                Click(sounds, "btnOK");
            });
            Form1.form1.Get<ToolStripButton>("tsbSoundSetsManagement").PerformClick();

            Assert.Empty(errors);
            Assert.Equal("Heart", Form1.ReadXml<Collection<Group>>(Path.Combine(sourceFilesPath, "SimScope.xml")).Single().Name);
        }

        [Fact]
        public void SoundFormRefusesShortNameNotEndingInR0ForSite19()
        {
            Collection<SiteSound> sites = Form1.ReadXml<Collection<SiteSound>>(Path.Combine(sitesDir, "Sites.xml"));
            // A new sound for set Normal, with an empty library.
            SoundForm sound = new SoundForm(sites, new Collection<Group>(), new SiteSound(), false, sitesDir, new Set("Normal"), new Collection<SiteSound>());
            sound.Show();
            OnMessageBox();
            // Right Lung has site ID 19, and RL01L0 does not end in R0.
            FillSound(sound, "Right Lung", "2AB", Path.Combine(sitesDir, "rl.wav"), "RL01L0");

            Assert.Empty(errors);
            Assert.Equal(new[] { "Short File Name must end with R0" }, messages);
            // Refused, so the result stays other than OK and the form stays open for the second
            // try.
            Assert.NotEqual(DialogResult.OK, sound.DialogResult);
            FillSound(sound, "Right Lung", "2AB", Path.Combine(sitesDir, "rl.wav"), "RL01R0");
            Assert.Equal(DialogResult.OK, sound.DialogResult);
        }

        [Fact]
        public void SoundFormReportsAnECGSourceFileItCannotRead()
        {
            Collection<SiteSound> sites = new Collection<SiteSound> { new SiteSound("ECG", "ecg.ecg", "ECG.ecg", 95, "") };
            SoundForm sound = new SoundForm(sites, new Collection<Group>(), new SiteSound(), false, sitesDir, new Set("Sinus"), new Collection<SiteSound>());
            sound.Show();
            OnMessageBox();
            // The test never writes sinus.700.ecg, so reading it fails. Assert.Single below also
            // requires exactly one box.
            FillSound(sound, "ECG", "3AB", Path.Combine(sitesDir, "sinus.700.ecg"), "SINUS1");

            Assert.Empty(errors);
            Assert.Contains("failed (-1) for file:", Assert.Single(messages));
        }

        [Fact]
        public void SoundFormEditingASoundDoesNotFindItselfDuplicate()
        {
            Collection<SiteSound> sites = Form1.ReadXml<Collection<SiteSound>>(Path.Combine(sitesDir, "Sites.xml"));
            SiteSound old = new SiteSound("Aortic", "s1s2.wav", "S1S2.wev", 1, "1AB") { DefaultVolume = 40 };
            Collection<SiteSound> library = new Collection<SiteSound> { new SiteSound("Aortic", "s3.wav", "S3.wev", 1, "1AC"), old };
            // Edit mode (true), with old as the edited sound; old also sits in the library next to
            // 1AC.
            SoundForm sound = new SoundForm(sites, new Collection<Group>(), old, true, sitesDir, new Set("Normal"), library);
            sound.Show();
            // No changes and no message box handler. A duplicate box would stay open for the
            // watchdog and end up in errors.
            Click(sound, "btnOK");

            Assert.Empty(errors);
            Assert.Equal(DialogResult.OK, sound.DialogResult);
            Assert.Equal("Aortic", sound.NewSite.Site.Name);
            Assert.Equal("1AB", sound.NewSite.SoundID);
            Assert.Equal("s1s2.wav", sound.NewSite.LongFileName);
            Assert.Equal(40, sound.NewSite.DefaultVolume);
            // NewSite must hold its own site object, not old's.
            Assert.NotSame(old.Site, sound.NewSite.Site);
        }

        [Fact]
        public void SoundFormRefusesASourceFileAnotherSoundUses()
        {
            Collection<SiteSound> sites = Form1.ReadXml<Collection<SiteSound>>(Path.Combine(sitesDir, "Sites.xml"));
            Collection<SiteSound> library = new Collection<SiteSound> { new SiteSound("Aortic", "s1s2.wav", "S1S2.wev", 1, "1AB") };
            SoundForm sound = new SoundForm(sites, new Collection<Group>(), new SiteSound(), false, sitesDir, new Set("Normal"), library);
            sound.Show();
            OnMessageBox();
            // A new sound ID, 1AC, but the same source file as 1AB in the library.
            FillSound(sound, "Aortic", "1AC", Path.Combine(sitesDir, "s1s2.wav"), "S1S2B");
            // A refused form stays open, so it is closed here.
            sound.Close();

            Assert.Empty(errors);
            Assert.Equal(new[] { "Duplicate 'Source File'" }, messages);
            Assert.NotEqual(DialogResult.OK, sound.DialogResult);
        }

        private void FillSite(SiteForm site, string name, string siteID, string shortName, string extension = ".wav")
        {
            Find<TextBox>(site, "tbName").Text = name;
            Find<TextBox>(site, "tbSiteID").Text = siteID;
            // The long name is the lower-cased site name plus the extension, in the sites folder;
            // "Mitral" gives mitral.wav.
            Find<TextBox>(site, "tbLongFileName").Text = Path.Combine(sitesDir, name.ToLower() + extension);
            Find<TextBox>(site, "tbShortFileName").Text = shortName;
            Find<TextBox>(site, "tbDefaultVolume").Text = "60";
            Click(site, "btnOK");
        }

        private static void FillSound(SoundForm sound, string siteName, string soundID, string sourceFile, string shortName)
        {
            ComboBox cbName = Find<ComboBox>(sound, "cbName");
            // Picks by name among the SiteC items. Single throws if the site is missing or listed
            // twice.
            cbName.SelectedItem = cbName.Items.Cast<SiteC>().Single(s => s.Name == siteName);
            Find<TextBox>(sound, "tbSoundID").Text = soundID;
            Find<TextBox>(sound, "tbLongFileName").Text = sourceFile;
            Find<TextBox>(sound, "tbShortFileName").Text = shortName;
            Find<TextBox>(sound, "tbDefaultVolume").Text = "50";
            Click(sound, "btnOK");
        }

        /// <summary>
        /// Runs act on the dialog of type T once it is shown (from inside its modal loop).
        /// </summary>
        private void OnDialog<T>(Action<T> act) where T : Form
        {
            OnForm(f => f is T, f => act((T)f));
        }

        /// <summary>
        /// Records the text of the next message box (Mono shows it as a form) and presses its button.
        /// </summary>
        private void OnMessageBox()
        {
            // Matched by type name and read through its private field msgbox_text. Setting
            // DialogResult closes a modal form.
            OnForm(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                f.DialogResult = DialogResult.OK;
            });
        }

        private void OnForm(Func<Form, bool> match, Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
            // loop the test's click started.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Only visible forms count, so a dialog created but not yet shown is waited for.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null)
                    return;
                // Disposed before act so the handler runs once, even when act opens another modal
                // dialog that keeps messages flowing.
                timer.Dispose();
                try
                {
                    act(form);
                }
                catch (Exception ex)
                {
                    errors.Add(ex);
                    // Closing ends the dialog's modal loop, so the click that opened it returns
                    // and the test can report the error.
                    form.Close();
                }
            };
            timer.Start();
        }

        private static void Click(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches all nested controls. Single throws when no control, or more than one, has
            // the name.
            return (T)form.Controls.Find(name, true).Single();
        }
    }
}
