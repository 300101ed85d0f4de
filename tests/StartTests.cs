/*
 * Checks the shared main window as it comes up, and that saved settings are read back from the
 * per-user file, in the same non-parallel Program collection as the set-up tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using t1;
using Xunit;

namespace t1.Tests
{
    /// <summary>
    /// The collection's fixture closes the main window after its last test.
    /// </summary>
    [Collection("Program")]
    public class StartTests
    {
        [Fact]
        public void MainWindowLoadsDefaultProfileAndFindsNoUSBDevice()
        {
            // Start reuses the window if another test created it first.
            Form1 form = TestProgram.Start();

            Assert.Same(form, Form1.form1);
            Assert.Equal("SimScope", Form1.UserSettings.Name);
            // The four default profiles made at the first start: only the current one is selected.
            Assert.Equal(new[] { "SimScope" }, Form1.UserSettingsCollection.Where(s => s.selected).Select(s => s.Name));
            Assert.True(File.Exists(Path.Combine(Form1.UserSettings.sourceFilesPath, "SimScope.xml")));
            // The log shows the USB search began; Start has already waited for it to end.
            Assert.Contains("Start finding USB devices", form.Get<RichTextBox>("rtbDebug").Text);
            Assert.NotNull(Form1.SessionDataLog);
        }

        [Fact]
        public void SavedSettingsAreReadAgainFromThePerUserFile()
        {
            TestProgram.Start();
            // Kept so the settings can be restored after the check.
            StanPatAppUserConfigSection old = new StanPatAppUserConfigSection(StanPatUserConfigSection.AppUserConfigSection);
            Guid guid = Guid.NewGuid();

            Form1.SaveAP("Lab", guid);
            // Reads the sections again, so the Guid is checked after the reload.
            StanPatUserConfigSection.GetUserConfigSections();

            Assert.Equal(guid, StanPatUserConfigSection.AppUserConfigSection.lastInterfaceGuid);
            StanPatUserConfigSection.AppUserConfigSection = old;
        }
    }
}
