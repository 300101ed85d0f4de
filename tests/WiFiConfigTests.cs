using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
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
            spd.ControlMode = 0;
            spd.tcpClient = new TcpClient();
            Open("SSID=ClinicNet");
            dialog.txtEAPUser.Text = "nurse";
            dialog.txtEAPPassword.Text = "pw";
            dialog.btnStoreEAP.PerformClick();

            List<string> messages = new List<string>();
            StanPatDeviceClass.SendMessageDelegate previous = StanPatDeviceClass.SendMessage;
            StanPatDeviceClass.SendMessage = messages.Add;
            try
            {
                // The device's request thread, as it runs the queue (one request a pass, then it
                // ends, the connection being down): the read queued on opening, then the store.
                spd.RequestProcessingThreadProc(null);
                spd.RequestProcessingThreadProc(null);
            }
            finally
            {
                StanPatDeviceClass.SendMessage = previous;
            }

            Assert.Contains("Cannot save EAP user and Password when control is over Wi-Fi\r", messages);
            Assert.Contains("Failed Request: 1\r", messages);
            Assert.Equal(-12, spd.ProcedureStatus);
            Assert.Null(spd.LastSentCommand);
            Assert.StartsWith("Storing the EAP user and password: the device refused", dialog.lblStatus.Text);
        }
    }
}
