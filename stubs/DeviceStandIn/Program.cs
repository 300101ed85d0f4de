// Stands in for the device (SimScope, Bionic Hybrid Simulator, Blood Pressure Simulator) on its Wi-Fi link:
// starts the TCP server of Device.cs on 127.0.0.1 with a folder as its SD card, until the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        private const string Usage =
            "usage: mono DeviceStandIn.exe <sd-card-folder> [port (14046)] [--hardware-id SIMSCP|EEEEEE|FFFFFF]";

        public static int Main(string[] args)
        {
            string folder = null;
            int port = 14046;
            string hardwareID = "SIMSCP";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--hardware-id" && i + 1 < args.Length)
                    hardwareID = args[++i];
                else if (folder == null && !args[i].StartsWith("--"))
                    folder = args[i];
                else if (!int.TryParse(args[i], out port))
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            if (folder == null || !Directory.Exists(folder))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Device device = new Device(Path.GetFullPath(folder), port, hardwareID);
            device.Log = Console.Out;
            device.Start();
            Console.WriteLine("Device stand-in {0}, serial number {1}, listening on 127.0.0.1:{2}, SD card {3}. Ctrl+C stops it.",
                              hardwareID, device.SerialNumber, device.Port, Path.GetFullPath(folder));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
