using System;
using System.Collections.Generic;
using System.IO;
using StanPatDevice;
using StanPatDevices;
using t1;
using Xunit;

namespace t1.Tests
{
    [Collection("Program")]
    public class WiFiConfigTests : IDisposable
    {
        private readonly Form1 form = TestProgram.Start();
        private readonly string devicePath = Path.Combine(Path.GetTempPath(), "t1-wifi-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly StanPatDeviceClass spd = new StanPatDeviceClass();
        private WiFiConfigForm dialog;

        public WiFiConfigTests()
        {
            Directory.CreateDirectory(devicePath);
            spd.DevicePath = devicePath;
            spd.Name = "Test device";
            StanPatDevicesClass.SelectedStanPat = spd;
        }

        public void Dispose()
        {
            dialog?.Close();
            StanPatDevicesClass.SelectedStanPat = null;
            Directory.Delete(devicePath, true);
        }

        private string CfgFile => Path.Combine(devicePath, "WiFi.cfg");

        private WiFiConfigForm Open(params string[] lines)
        {
            File.WriteAllLines(CfgFile, lines);
            dialog = new WiFiConfigForm(form);
            dialog.Show();
            return dialog;
        }

        [Fact]
        public void ShowsWiFiCfgAndSavesChangedValueKeepingOtherLines()
        {
            Open("# site network", "SSID=ClinicNet", "PSK=secret123", "Security=3", "Channel=6", "DHCP=1", "Mode=2");

            Assert.Equal("ClinicNet", dialog.txtSSID.Text);
            Assert.Equal("secret123", dialog.txtPSK.Text);
            Assert.Equal(3, dialog.cbSecurity.SelectedIndex);
            Assert.Equal("6", dialog.cbChannel.Text);
            Assert.Equal(1, dialog.cbDHCP.SelectedIndex);
            Assert.Equal("ClinicNet", spd.SDCardSSID);
            Assert.Equal("secret123", spd.SDCardPSK);

            dialog.txtSSID.Text = "WardNet";
            dialog.cbChannel.SelectedIndex = 10;
            dialog.txtGateway.Text = "10.1.1.1";
            dialog.btnSave.PerformClick();

            Assert.Equal(new[] { "# site network", "SSID=WardNet", "PSK=secret123", "Security=3", "Channel=11", "DHCP=1", "Mode=2", "Gateway=10.1.1.1" },
                         File.ReadAllLines(CfgFile));
            Assert.Equal("WardNet", spd.SDCardSSID);
        }

        [Fact]
        public void ValueThatDoesNotParseLeavesFieldUnsetAndLineAsItWas()
        {
            Open("SSID=ClinicNet", "Security=WPA2", "Channel=auto", "DHCP=7");

            Assert.Equal(-1, dialog.cbSecurity.SelectedIndex);
            Assert.Null(dialog.cbSecurity.Tag);
            Assert.Equal(-1, dialog.cbChannel.SelectedIndex);
            Assert.Null(dialog.cbChannel.Tag);
            Assert.Equal(-1, dialog.cbDHCP.SelectedIndex);
            Assert.Null(dialog.cbDHCP.Tag);

            Assert.True(dialog.SaveWiFiConfig());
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
            List<string> messages = new List<string>();
            StanPatDeviceClass.SendMessageDelegate previous = StanPatDeviceClass.SendMessage;
            StanPatDeviceClass.SendMessage = msg => { lock (messages) messages.Add(msg); };
            try
            {
                // Connected over Wi-Fi as the program connects: the files of the card are read into
                // DevicePath, WiFi.cfg among them.
                spd.ControlMode = 0;
                spd.IPAddress = "127.0.0.1";
                spd.IPPortNumber = device.Port;
                spd.UserAppDataPath = devicePath;
                Assert.True(spd.OpenWiFiConnection());
                TestProgram.WaitFor(() => spd.connectCallbackExecuted && spd.LastSentCommand == null);
                Assert.True(spd.WiFiReady);

                dialog = new WiFiConfigForm(form);
                dialog.Show();
                Assert.Equal("ClinicNet", dialog.txtSSID.Text);
                dialog.txtEAPUser.Text = "nurse";
                dialog.txtEAPPassword.Text = "pw";
                dialog.btnStoreEAP.PerformClick();

                TestProgram.WaitFor(() => dialog.lblStatus.Text.StartsWith("Storing the EAP user and password: the device refused"));
                lock (messages)
                {
                    Assert.Contains("Cannot save EAP user and Password when control is over Wi-Fi\r", messages);
                }
                Assert.DoesNotContain("wf", commands.ToString());
            }
            finally
            {
                StanPatDeviceClass.SendMessage = previous;
                spd.CloseWiFiConnection();
                spd.RequestProcessingThread?.Join(2000);
                device.Stop();
            }
        }
    }
}
