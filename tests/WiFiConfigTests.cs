using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using StanPatDevice;
using StanPatDevices;
using Syncfusion.Windows.Forms.Tools;
using Xunit;

namespace t1.Tests
{
    /// <summary>
    /// Sharing the "Program" collection keeps these tests from running in parallel with other
    /// classes in that collection, which matters because the selected device is static.
    /// </summary>
    [Collection("Program")]
    public class WiFiConfigTests : IDisposable
    {
        private readonly Form1 form = TestProgram.Start();
        /// <summary>
        /// A Guid in "N" format is 32 hex digits, so each test instance gets its own folder. The
        /// path ends with a separator.
        /// </summary>
        private readonly string devicePath = Path.Combine(Path.GetTempPath(), "t1-wifi-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly StanPatDeviceClass spd = new StanPatDeviceClass();
        private WiFiConfigForm dialog;

        public WiFiConfigTests()
        {
            Directory.CreateDirectory(devicePath);
            spd.DevicePath = devicePath;
            spd.Name = "Test device";
            // The selection is static, so Dispose must reset it to null.
            StanPatDevicesClass.SelectedStanPat = spd;
        }

        public void Dispose()
        {
            dialog?.Close();
            StanPatDevicesClass.SelectedStanPat = null;
            Directory.Delete(devicePath, true);
        }

        private string CfgFile => Path.Combine(devicePath, "WiFi.cfg");

        /// <summary>
        /// The field beside the caption, or the button of that text, as the user finds them.
        /// </summary>
        private T Field<T>(string caption) where T : Control
        {
            List<Control> all = All(dialog).ToList();
            // Controls come in depth-first order, so the first T at or after the caption is the
            // field beside it, or the button itself when the caption is a button's text. If no
            // caption matches, FindIndex gives -1, Skip(-1) skips nothing, and the first T in the
            // whole dialog is returned. First throws if none follows.
            return all.Skip(all.FindIndex(c => c.Text == caption)).OfType<T>().First();
        }

        private static IEnumerable<Control> All(Control control)
        {
            // Each control comes before its own children, and siblings keep their order in
            // Controls.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private WiFiConfigForm Open(params string[] lines)
        {
            // The file is written before the dialog is constructed, so its lines are present when
            // the dialog loads them.
            File.WriteAllLines(CfgFile, lines);
            dialog = new WiFiConfigForm(form);
            dialog.Show();
            return dialog;
        }

        [Fact]
        public void ShowsWiFiCfgAndSavesChangedValueKeepingOtherLines()
        {
            Open("# site network", "SSID=ClinicNet", "PSK=secret123", "Security=3", "Channel=6", "DHCP=1", "Mode=2");

            Assert.Equal("ClinicNet", Field<TextBox>("SSID").Text);
            Assert.Equal("secret123", Field<TextBox>("PSK (pass phrase)").Text);
            Assert.Equal(3, Field<ComboBoxAdv>("Security").SelectedIndex);
            // Channel 6 shows as index 5, since channels map to index plus one.
            Assert.Equal(5, Field<ComboBoxAdv>("Channel").SelectedIndex);
            Assert.Equal(1, Field<ComboBoxAdv>("DHCP").SelectedIndex);
            Assert.Equal("ClinicNet", spd.SDCardSSID);
            Assert.Equal("secret123", spd.SDCardPSK);

            Field<TextBox>("SSID").Text = "WardNet";
            Field<ComboBoxAdv>("Channel").SelectedIndex = 10;
            Field<TextBox>("Gateway").Text = "10.1.1.1";
            Field<Button>("Save").PerformClick();

            // Index 10 is saved as Channel=11. Gateway had no line, so it is appended at the end.
            // The comment line and untouched keys stay in place and order.
            Assert.Equal(new[] { "# site network", "SSID=WardNet", "PSK=secret123", "Security=3", "Channel=11", "DHCP=1", "Mode=2", "Gateway=10.1.1.1" },
                         File.ReadAllLines(CfgFile));
            Assert.Equal("WardNet", spd.SDCardSSID);
        }

        [Fact]
        public void ValueThatDoesNotParseLeavesFieldUnsetAndLineAsItWas()
        {
            Open("SSID=ClinicNet", "Security=WPA2", "Channel=auto", "DHCP=7");

            // A value that doesn't parse, or is out of range like DHCP=7, leaves both index and
            // Tag unset. Saving then rewrites each line exactly as read.
            Assert.Equal(-1, Field<ComboBoxAdv>("Security").SelectedIndex);
            Assert.Null(Field<ComboBoxAdv>("Security").Tag);
            Assert.Equal(-1, Field<ComboBoxAdv>("Channel").SelectedIndex);
            Assert.Null(Field<ComboBoxAdv>("Channel").Tag);
            Assert.Equal(-1, Field<ComboBoxAdv>("DHCP").SelectedIndex);
            Assert.Null(Field<ComboBoxAdv>("DHCP").Tag);

            Field<Button>("Save").PerformClick();
            Assert.Equal(new[] { "SSID=ClinicNet", "Security=WPA2", "Channel=auto", "DHCP=7" }, File.ReadAllLines(CfgFile));
        }

        [Fact]
        public void StoringEAPUserPasswordOverWiFiIsRefusedByDevice()
        {
            string card = Path.Combine(devicePath, "card");
            Directory.CreateDirectory(card);
            File.WriteAllLines(Path.Combine(card, "WiFi.cfg"), new[] { "SSID=ClinicNet" });
            DeviceStandIn.Device device = new DeviceStandIn.Device(card, 0);
            StringWriter commands = new StringWriter();
            device.Log = TextWriter.Synchronized(commands);
            device.Start();
            try
            {
                // Connected over Wi-Fi as the program connects: the files of the card are read into
                // DevicePath, WiFi.cfg among them.
                spd.ControlMode = 0;
                spd.IPAddress = "127.0.0.1";
                spd.IPPortNumber = device.Port;
                spd.UserAppDataPath = devicePath;
                Assert.True(spd.OpenWiFiConnection());
                // Waits for the connect callback to finish and for no command to be pending, so
                // the card files are in DevicePath before the dialog opens.
                TestProgram.WaitFor(() => spd.connectCallbackExecuted && spd.LastSentCommand == null);
                Assert.True(spd.WiFiReady);

                dialog = new WiFiConfigForm(form);
                dialog.Show();
                Assert.Equal("ClinicNet", Field<TextBox>("SSID").Text);
                Field<TextBox>("EAP user").Text = "nurse";
                Field<TextBox>("EAP password").Text = "pw";
                Field<Button>("Store in device").PerformClick();

                // The device code's refusal is in the main window's debug text.
                TestProgram.WaitFor(() => form.Get<RichTextBox>("rtbDebug").Text.Contains("Cannot save EAP user and Password when control is over Wi-Fi"));
                Assert.DoesNotContain("wf", commands.ToString());
            }
            finally
            {
                spd.CloseWiFiConnection();
                spd.RequestProcessingThread?.Join(2000);
                device.Stop();
            }
        }
    }
}
