using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Management;
using System.Windows.Forms;
using StanPatDevice;

namespace StanPatDevices
{
    public partial class StanPatDevicesClass
    {
        /// <summary>
        /// Lists every device attached over USB: its composite USB device, the serial port and
        /// the SD card drive it brings, each opened and asked for its information, then watches
        /// for devices plugged in or out. A failure, such as no WMI, is reported in the debug text.
        /// </summary>
        public static void FindStanPatDevices()
        {
            try
            {
                foreach (string compositeID in QueryDeviceIDs("SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE '%VID_04D8&PID_0057\\\\%'"))
                {
                    AddUSBDevice(compositeID);
                }
            }
            catch (Exception e)
            {
                t1.Form1.AppendText($"FindStanPatDevices() throws exception: {e.Message}\r");
            }

            try
            {
                MonitorDeviceChanges();
            }
            catch (Exception e)
            {
                t1.Form1.AppendText($"MonitorDeviceChanges() throws exception: {e.Message}\r");
            }
        }

        private static List<string> QueryDeviceIDs(string query)
        {
            List<string> ids = new List<string>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementBaseObject entity in searcher.Get())
                {
                    ids.Add(entity.GetPropertyValue("DeviceID").ToString());
                }
            }
            return ids;
        }

        /// <summary>
        /// Makes a device in USB mode for a composite USB device not yet in Device, with the serial
        /// port and SD card drive of the same device, opens it and queues the request for its
        /// information; the device is listed when that request ends. Null when it is already known
        /// or has no serial port.
        /// </summary>
        public static StanPatDeviceClass AddUSBDevice(string compositeID)
        {
            foreach (StanPatDeviceClass known in Device)
            {
                if (known.DeviceIDCompositeDevice == compositeID)
                {
                    return null;
                }
            }

            // The device's interfaces share the serial number, the last part of its composite ID.
            string serial = compositeID.Substring(compositeID.LastIndexOf('\\') + 1);
            string portName = null;
            string portID = null;
            using (ManagementObjectSearcher ports = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort WHERE PNPDeviceID LIKE '%VID_04D8&PID_0057%'"))
            {
                foreach (ManagementBaseObject port in ports.Get())
                {
                    if (portName == null || port.GetPropertyValue("PNPDeviceID").ToString().Contains(serial))
                    {
                        portName = port.GetPropertyValue("DeviceID").ToString();
                        portID = port.GetPropertyValue("PNPDeviceID").ToString();
                    }
                }
            }
            if (portName == null)
            {
                return null;
            }

            StanPatDeviceClass spd = new StanPatDeviceClass();
            spd.ControlMode = 1;
            spd.DeviceIDCompositeDevice = compositeID;
            spd.PortName = portName;
            spd.DeviceIDSerialPort = portID;
            spd.UserAppDataPath = Application.UserAppDataPath + "\\";
            spd.CacheFiles = t1.StanPatUserConfigSection.AppUserConfigSection.cacheFiles;
            FindSDCard(spd);

            spd.OpenSerialPort();
            Device.Add(spd);
            spd.RequestQueue.Enqueue(new SimScopeRequest(
                new StanPatDeviceClass.SendFirstCommandDelegate(spd.GetStanPatInfo),
                new StanPatDeviceClass.SendNextCommandDelegate(spd.StanPatInfoNextRequest),
                new StanPatDeviceClass.FinalizeJobDelegate(FinishGetStanPatInfo),
                1));
            return spd;
        }

        /// <summary>
        /// Joins the device to the drive of its SD card ("DISK&VEN_MICROCHP&PROD_MASS_STORAGE") when
        /// the card is shown.
        /// </summary>
        internal static void FindSDCard(StanPatDeviceClass spd)
        {
            using (ManagementObjectSearcher disks = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE PNPDeviceID LIKE '%DISK&VEN_MICROCHP&PROD_MASS_STORAGE%'"))
            {
                foreach (ManagementObject disk in disks.Get())
                {
                    foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
                    {
                        foreach (ManagementObject logicalDisk in partition.GetRelated("Win32_LogicalDisk"))
                        {
                            JoinSDCard(spd, disk.GetPropertyValue("PNPDeviceID").ToString(), logicalDisk.GetPropertyValue("DeviceID").ToString() + "\\");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A drive whose disk ID holds the device's serial number (the last part of its composite
        /// ID) is the device's SD card: it sets DeviceIDHdd, DevicePath and Mounted, and a listed
        /// device that had no DevicePath is loaded from it (an unlisted one is loaded when listed).
        /// </summary>
        public static void JoinSDCard(StanPatDeviceClass spd, string diskID, string drive)
        {
            if (!diskID.Contains(spd.DeviceIDCompositeDevice.Substring(spd.DeviceIDCompositeDevice.LastIndexOf('\\') + 1)))
            {
                return;
            }
            bool load = spd.DevicePath == null && spd.Listed;
            spd.DeviceIDHdd = diskID;
            spd.DevicePath = drive;
            spd.Mounted = true;
            if (load)
            {
                LoadStanPatConfiguration(spd);
            }
        }

        /// <summary>
        /// Ends the information request of a USB device: a device that answered is loaded from its
        /// SD card and listed in the device combo box.
        /// </summary>
        public static void FinishGetStanPatInfo(StanPatDeviceClass spd)
        {
            if (spd.ProcedureStatus < 0)
            {
                t1.Form1.AppendText($"{DateTime.Now.TimeOfDay} : {spd.PortName} did not answer ({spd.ProcedureStatus})\r");
                return;
            }
            if (spd.DevicePath != null)
            {
                LoadStanPatConfiguration(spd);
            }
            t1.Form1.AddTocbxSelectedStanPat(spd);
        }

        /// <summary>
        /// Reads the device folder into the device: SimScope.xml is the "SimScope" stethoscope with
        /// its selection from Sel.xml, each library of Dev.xml a stethoscope with its selection from
        /// SelDev.xml (a missing selection is empty), Sites.xml their site names, and DevID.xml,
        /// cue.xml and the custom scenarios in Scenarios.
        /// </summary>
        public static void LoadStanPatConfiguration(StanPatDeviceClass spd)
        {
            try
            {
                Collection<SiteSound> sites = Read<Collection<SiteSound>>(spd, "Sites.xml") ?? new Collection<SiteSound>();
                Collection<Group> simScope = Read<Collection<Group>>(spd, "SimScope.xml");
                if (simScope != null)
                {
                    StanPatSelection selection = Read<StanPatSelection>(spd, "Sel.xml") ?? new StanPatSelection();
                    spd.Stethoscopes.Add(new Stethoscope("SimScope", simScope, selection, sites));
                }
                Collection<StethoscopeLibrary> libraries = Read<Collection<StethoscopeLibrary>>(spd, "Dev.xml") ?? new Collection<StethoscopeLibrary>();
                Collection<StethoscopeSelection> selections = Read<Collection<StethoscopeSelection>>(spd, "SelDev.xml") ?? new Collection<StethoscopeSelection>();
                foreach (StethoscopeLibrary library in libraries)
                {
                    StanPatSelection selection = new StanPatSelection();
                    foreach (StethoscopeSelection stethoscopeSelection in selections)
                    {
                        if (stethoscopeSelection.Name == library.Name)
                        {
                            selection = stethoscopeSelection.stanPatSelection;
                        }
                    }
                    spd.Stethoscopes.Add(new Stethoscope(library.Name, library.groups, selection, sites));
                }
                spd.devIDs = Read<Collection<DeviceID>>(spd, "DevID.xml") ?? new Collection<DeviceID>();
                spd.cueSounds = Read<Collection<CueSound>>(spd, "cue.xml") ?? new Collection<CueSound>();
                CustomScenariosCSVtoXML(spd);
                string scenarios = Path.Combine(spd.DevicePath, "Scenarios");
                spd.CustomScenarios = Directory.Exists(scenarios) ? Directory.GetFiles(scenarios, "*.xml") : new string[0];
            }
            catch (Exception e)
            {
                t1.Form1.AppendText($"LoadStanPatConfiguration() throws exception: {e.Message}\r");
            }
        }

        private static T Read<T>(StanPatDeviceClass spd, string file) where T : class
        {
            string path = Path.Combine(spd.DevicePath, file);
            return File.Exists(path) ? t1.Form1.ReadXml<T>(path) : null;
        }
    }
}
