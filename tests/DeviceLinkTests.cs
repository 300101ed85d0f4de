using System;
using System.IO;
using System.Linq;
using System.Threading;
using StanPatDevice;
using Xunit;

namespace t1.Tests
{
    /// <summary>
    /// StanPatDeviceClass over Wi-Fi (TCP) as the program drives it, against the device stand-in
    /// (stubs/DeviceStandIn) on 127.0.0.1 with a temporary folder as its SD card.
    /// </summary>
    [Collection("Program")]
    public class DeviceLinkTests : IDisposable
    {
        private readonly string _folder;
        private readonly string _card;
        private readonly DeviceStandIn.Device _device;
        private StanPatDeviceClass _spd;

        public DeviceLinkTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "DeviceLinkTests." + Guid.NewGuid().ToString("N"));
            _card = Path.Combine(_folder, "card");
            Directory.CreateDirectory(_card);
            File.WriteAllText(Path.Combine(_card, "SimScope.xml"), "<?xml version=\"1.0\"?>\r\n<ArrayOfGroup />\r\n");
            File.WriteAllText(Path.Combine(_card, "Custom.csv"), "Scenario 1,1,2\r\n");
            // Port 0: the stand-in binds a free port.
            _device = new DeviceStandIn.Device(_card, 0, "SIMSCP", "1901234");
            _device.Start();
            // Wired as Form1's Load wires them.
            StanPatDeviceClass.SendSPMessage = Form1.AppendText;
            StanPatDeviceClass.SendMessage = Form1.AppendText;
            StanPatDeviceClass.SendUpdateStatus = Form1.UpdateStatus;
            StanPatDeviceClass.SendUpdateDeviceStatus = Form1.UpdateDeviceStatus;
            StanPatDeviceClass.SendUpdateBatteryVoltage = Form1.UpdateStatus;
            StanPatDeviceClass.SendUpdateDeviceBatteryVoltage = Form1.UpdateDeviceBatteryVoltage;
        }

        public void Dispose()
        {
            if (_spd != null)
            {
                _spd.CloseWiFiConnection();
                if (_spd.RequestProcessingThread != null)
                    _spd.RequestProcessingThread.Join(2000);
            }
            _device.Stop();
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        // Connects as the program does: OpenWiFiConnection, whose ConnectCallback starts the request
        // thread and runs GetStanPatInfo until the device is ready.
        private StanPatDeviceClass Connect()
        {
            _spd = TestProgram.Connect(_device, Path.Combine(_folder, "app"));
            return _spd;
        }

        private static void Run(StanPatDeviceClass spd, StanPatDeviceClass.SendFirstCommandDelegate first,
                                StanPatDeviceClass.SendNextCommandDelegate next)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            spd.RequestQueue.Enqueue(new SimScopeRequest(first, next, s => done.Set(), 1));
            Assert.True(done.Wait(15000));
        }

        [Fact]
        public void GetStanPatInfoReadsVersionConfigurationNetworkAndFiles()
        {
            StanPatDeviceClass spd = Connect();

            Assert.True(spd.WiFiReady);
            Assert.Equal("V4.23.180810 SIMSCP", spd.StanPatFWVersion);
            Assert.Equal("SIMSCP", spd.GetHardwareID());
            Assert.Equal("1901234", spd.FWConfig.SerialNumber);
            Assert.Equal(23125, spd.FWConfig.Signature);
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, spd.NetworkParameters.IPAddress);
            Assert.Equal(new byte[] { 255, 0, 0, 0 }, spd.NetworkParameters.SubnetAddr);
            Assert.Equal("00.04.A3.00.00.01.", spd.GetMAC());
            // The files the card holds are cached in DevicePath; the program writes them there by
            // appending the name to DevicePath.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_card, "SimScope.xml")), File.ReadAllBytes(spd.DevicePath + "SimScope.xml"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(_card, "Custom.csv")), File.ReadAllBytes(spd.DevicePath + "Custom.csv"));
            Assert.False(File.Exists(spd.DevicePath + "Sites.xml"));
        }

        [Fact]
        public void UpdateConfigWritesANewSerialNumberAndKeepsThePrivateKey()
        {
            StanPatDeviceClass spd = Connect();
            int[] privateKey = (int[])spd.FWConfig.PrivateKey.Clone();
            spd.NewConfig.Signature = spd.FWConfig.Signature;
            spd.NewConfig.SerialNumber = "1907777";
            spd.NewConfig.PublicKey = spd.FWConfig.PublicKey;
            spd.NewConfig.InternalReference = spd.FWConfig.InternalReference;
            // KeepPrivateKey is on by default. With ADCPressureZeroUpdate the procedure reads the
            // flash configuration back into FWConfig at its end.
            spd.ADCPressureZeroUpdate = true;

            Run(spd, spd.UpdateConfig, spd.UpdateConfigNextRequest);

            Assert.Equal(0, spd.ProcedureStatus);
            Assert.Equal("1907777", spd.FWConfig.SerialNumber);
            Assert.Equal(privateKey, spd.FWConfig.PrivateKey);
            Assert.Equal("1907777", _device.SerialNumber);
        }

        [Fact]
        public void ACommandWhoseWriteFailsTimesOutSoTheDeviceIsReadOnceItIsBack()
        {
            StanPatDeviceClass spd = Connect();
            _device.Stop();
            // Keep-alives, as the shut-down timer queues them, until one cannot be written and the
            // request thread ends with the link.
            TestProgram.WaitFor(() =>
            {
                if (spd.RequestQueue.IsEmpty)
                    spd.RequestQueue.Enqueue(new SimScopeRequest(new StanPatDeviceClass.SendCommandDelegate(spd.SendCommand), "t"));
                return !spd.RequestProcessingThread.IsAlive;
            });
            _device.Start();
            Assert.True(spd.OpenWiFiConnection());
            TestProgram.WaitFor(() => spd.connectCallbackExecuted);

            Run(spd, spd.ReadBatteryVoltage, null);

            Assert.StartsWith("#1", spd.LastReceivedResponse);
        }

        [Fact]
        public void WiFiUpdatePlayListLeavesThePlayListOnTheDevice()
        {
            StanPatDeviceClass spd = Connect();
            // As Form1 lays it out for the device: entry count, one byte, then 6 bytes an entry.
            spd.CurrentPlayList = new byte[] { 2, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };

            Run(spd, spd.WiFiUpdatePlayList, spd.WiFiUpdatePlayListNextRequest);

            // The stand-in keeps a playlist only when its checksum holds, and then answers OK.
            Assert.Equal(0, spd.ProcedureStatus);
            Assert.Equal(spd.CurrentPlayList, _device.PlayList.Take(spd.CurrentPlayList.Length));
        }

        [Fact]
        public void WiFiUpdatePlayListRefusedByTheDeviceEndsWithMinus10()
        {
            StanPatDeviceClass spd = Connect();
            // 66 entries, the most Form1's 397-byte playlist holds, give 398 bytes with the 2-byte
            // header: one more than the device's playlist, so it does not answer OK.
            spd.CurrentPlayList = new byte[66 * 6 + 2];
            spd.CurrentPlayList[0] = 66;

            Run(spd, spd.WiFiUpdatePlayList, spd.WiFiUpdatePlayListNextRequest);

            Assert.Equal(-10, spd.ProcedureStatus);
            Assert.Equal(new byte[DeviceStandIn.Device.PlayListLength], _device.PlayList);
        }
    }
}
