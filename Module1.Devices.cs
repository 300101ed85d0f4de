internal partial class Module1
{
    /// <summary>
    /// After a creation event for a device's SD card: adds the attached device that is not yet in
    /// the device list, or gives null when there is none.
    /// </summary>
    internal static StanPatDevice.StanPatDeviceClass FindNewStanPatDevice()
    {
        try
        {
            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE '%VID_04D8&PID_0057\\\\%'"))
            {
                foreach (System.Management.ManagementBaseObject entity in searcher.Get())
                {
                    StanPatDevice.StanPatDeviceClass spd = StanPatDevices.StanPatDevicesClass.AddUSBDevice(entity.GetPropertyValue("DeviceID").ToString());
                    if (spd != null)
                    {
                        return spd;
                    }
                }
            }
        }
        catch (System.Exception exception)
        {
            t1.Form1.AppendText(string.Format("FindNewStanPatDevice() throws exception: {0}\r", exception.Message));
        }
        return null;
    }

    /// <summary>
    /// WMI event handler for drives: when a drive appears each device is joined to its SD card
    /// drive (FindSDCard), and a device whose drive appears is mounted, one whose drive goes away
    /// is not.
    /// </summary>
    internal static void HandleSDMountEvent(object sender, System.Management.EventArrivedEventArgs e)
    {
        string className = e.NewEvent.ClassPath.ClassName;
        if ((className != "__InstanceCreationEvent") && (className != "__InstanceDeletionEvent"))
        {
            return;
        }
        string drive = ((System.Management.ManagementBaseObject)e.NewEvent.GetPropertyValue("TargetInstance")).GetPropertyValue("DeviceID").ToString() + "\\";
        foreach (StanPatDevice.StanPatDeviceClass spd in StanPatDevices.StanPatDevicesClass.Device)
        {
            if (className == "__InstanceCreationEvent")
            {
                StanPatDevices.StanPatDevicesClass.FindSDCard(spd);
            }
            if (spd.DevicePath == drive)
            {
                spd.Mounted = className == "__InstanceCreationEvent";
                t1.Form1.AppendText(string.Format("{0} : {1} {2}\r", System.DateTime.Now.TimeOfDay, drive, spd.Mounted ? "mounted" : "removed"));
            }
        }
    }
}
