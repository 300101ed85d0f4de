/*
 * Tracks stethoscope simulator devices in static collections shared by every instance, watches WMI
 * for device and disk changes, and converts custom scenarios between per-scenario XML files and
 * one Custom.csv on a device. The one-argument constructor resets the shared collections and the
 * selection. MonitorDeviceChanges starts two watchers whose handlers are Module1.HandleSPEvent and
 * Module1.HandleSDMountEvent, then queues an "a" request for each unmounted device; Dispose stops
 * both watchers and disposes the devices. Export maps stethoscope names to IDs through DevID.xml,
 * and import maps them back and looks up each sound in the device's stethoscope catalogue. Most
 * failures are passed to t1.Form1.AppendText instead of being thrown.
 */
using StanPatDevice;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace StanPatDevices
{
    public partial class StanPatDevicesClass : IDisposable
    {
        #region Variables
        /// <summary>
        /// Static, so one watcher is shared by all instances; it stays null until
        /// MonitorDeviceChanges runs, which is why the stop code checks for null.
        /// </summary>
        private static ManagementEventWatcher SPEvent;
        private static ManagementEventWatcher SDMountEvent;
        private ToolStripComboBox _cbxSelectedStanPat;
        /// <summary>
        /// Static list shared by all instances and replaced by each call to the one-argument
        /// constructor; Count and both device loops read it.
        /// </summary>
        public static Collection<StanPatDeviceClass> Device;
        public static Collection<StanPatDeviceClass> WiFiDevices;
        /// <summary>
        /// Export reads DevicePath and CustomScenarios from this selection, so it must be set
        /// before CustomScenariosXMLtoCSV is called; the one-argument constructor clears it.
        /// </summary>
        public static StanPatDeviceClass SelectedStanPat;
        #endregion

        #region IDisposable

        /// <summary>
        /// Stops whichever watchers exist, then disposes each device that implements IDisposable.
        /// Device is iterated without a null check, so it must already be assigned, as the
        /// one-argument constructor does. A failure while stopping is rethrown, and the devices are
        /// then not disposed.
        /// </summary>
        private void StopAndDisposeDevices()
        {
            try
            {

                if (SPEvent != null)
                    SPEvent.Stop();
                if (SDMountEvent != null)
                    SDMountEvent.Stop();
            }

            catch (Exception e)
            {
                throw e;
            }

            foreach (StanPatDeviceClass stanPatDevice in Device)
            {
                if (stanPatDevice is IDisposable)
                {
                    // The empty using block calls Dispose on the device as the block exits, so
                    // each device is disposed here.
                    using ((stanPatDevice as IDisposable))
                    {
                    }
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// WITHIN 1 asks WMI to poll once a second, and __InstanceOperationEvent covers creation,
        /// deletion and modification of Plug and Play entities and logical disks. Handlers are
        /// attached before Start so no event arrives without one. If the second watcher fails with
        /// a ManagementException, the first keeps running, the exception is logged and no "a"
        /// requests are queued. Other exception types propagate.
        /// </summary>
        private static void MonitorDeviceChanges()
        {
            try
            {
                SPEvent = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'"));
                SPEvent.EventArrived += new EventArrivedEventHandler(Module1.HandleSPEvent);

                SPEvent.Start();

                SDMountEvent = new ManagementEventWatcher(new WqlEventQuery( "SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_LogicalDisk'"));
                SDMountEvent.EventArrived += new EventArrivedEventHandler(Module1.HandleSDMountEvent);

                SDMountEvent.Start();

                // Only devices whose Mounted flag is false get the request; an enqueue failure is
                // logged and the loop moves on to the next device.
                foreach (StanPatDeviceClass stanPatDevice in Device)
                {
                    if (!stanPatDevice.Mounted)
                    {
                        try
                        {

                            // Wraps the device's own SendCommand as a delegate together with the
                            // "a" text; this line only enqueues the request, and nothing here
                            // sends it.
                            stanPatDevice.RequestQueue.Enqueue(new SimScopeRequest(new StanPatDevice.StanPatDeviceClass.SendCommandDelegate(stanPatDevice.SendCommand), "a"));
                        }

                        catch (Exception e)
                        {
                            t1.Form1.AppendText($"Sending 'a' comand failed with: {e.Message}\r");
                        }
                    }
                }
            }

            catch (ManagementException e)
            {
                t1.Form1.AppendText($"MonitorDeviceChanges() throws exception: {e.Message}\r");
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Writes one Custom.csv line per scenario file: name,count, then for each stethoscope its
        /// ID, its sound count and four fields per sound (mute, default volume, volume, sound ID).
        /// Example: Heart.xml with one stethoscope whose DevID entry is 3 and two sounds gives
        /// "Heart,1,3,2,0,50,40,S1,1,50,50,S2". Returns true only if the file was written; any
        /// exception is logged and false is returned.
        /// </summary>
        public static bool CustomScenariosXMLtoCSV()
        {
            bool retval = false;
            FileStream f = null;
            FileStream f1 = null;
            int pos = 0;
            StreamWriter _writer = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                // DevID.xml must exist here; if it is missing the open throws and the export
                // fails, whereas import falls back to a default ID.
                f = new FileStream(Path.Combine(SelectedStanPat.DevicePath, "DevID.xml"), FileMode.Open);
                XmlSerializer xmlDevIDSerializer = new XmlSerializer(typeof(Collection<DeviceID>));
                Collection<DeviceID> DeviceIDs = (Collection<DeviceID>)xmlDevIDSerializer.Deserialize(f);
                f.Close();

                var id = "";
                string[] files = SelectedStanPat.CustomScenarios;

                for (int i = 0; i < files.Length; i++)
                {
                    string fileName = files[i];
                    f1 = new FileStream(fileName, FileMode.Open);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(Collection<StethoscopeSelection>));
                    Collection<StethoscopeSelection> stethoscopeSelections = (Collection<StethoscopeSelection>)xmlSerializer.Deserialize(f1);
                    f1.Close();
                    // Drops the last four characters of the file name, which for ".xml" files
                    // leaves the bare scenario name; import appends ".xml" again. A name shorter
                    // than four characters throws.
                    sb.AppendFormat("{0},{1}", Path.GetFileName(fileName).Substring(0, Path.GetFileName(fileName).Length - 4), stethoscopeSelections.Count);
                    foreach (StethoscopeSelection s in stethoscopeSelections)
                    {
                        // "?" is written when no DevID entry has this stethoscope's name, and
                        // import can only match it if DevID.xml also has an ID of "?".
                        id = "?";
                        foreach (DeviceID d in DeviceIDs)
                            if (d.Name == s.Name)
                            {
                                id = d.ID;
                                break;
                            }

                        sb.AppendFormat(",{0},", id);

                        // The position is taken after the comma that follows the ID, so the sound
                        // count can be inserted there once it is known. In the example, pos falls
                        // just after "Heart,1,3," and "2" is inserted before ",0,50,40,S1".
                        pos = sb.ToString().Length;
                        int numberOfSounds = 0;

                        foreach (GroupSet g in s.stanPatSelection.GroupSets)
                        {
                            foreach (SiteSound ss in g.SoundSet.Sites)
                            {
                                object[] parameters = new object[4] { (ss.Mute == true) ? 1 : 0, ss.DefaultVolume, ss.Volume, ss.SoundID };
                                sb.AppendFormat(",{0},{1},{2},{3}", parameters);
                                numberOfSounds++;
                            }
                        }
                        // Inserting at pos, rather than appending, keeps the count ahead of the
                        // sound fields that were already written.
                        sb.Insert(pos, string.Format("{0}", numberOfSounds));
                    }

                    // Ends the scenario's line. WriteLine adds one more line ending at the end, so
                    // the file ends with an empty line, which import skips as "Nothing to parse".
                    sb.Append("\r\n");
                }
                _writer = new StreamWriter(Path.Combine(SelectedStanPat.DevicePath, "Custom.csv"));
                _writer.WriteLine(sb.ToString());

                retval = true;
            }

            catch (Exception e)
            {
                t1.Form1.AppendText($"CustomScenariosXMLtoCSV() throws exception: {e.Message}\r");
            }

            finally
            {
                // f and f1 are closed again here; FileStream.Close on an already closed stream
                // does nothing, so this only matters when an exception left one open.
                if (_writer != null)
                    _writer.Close();
                if (f != null)
                    f.Close();
                if (f1 != null)
                    f1.Close();
            }

            return (retval);
        }

        /// <summary>
        /// Rebuilds the Scenarios folder from Custom.csv, writing one XML file per line that
        /// parses. Returns true whenever no exception escapes, even if some lines were rejected,
        /// and also when Custom.csv is absent, in which case the folder is left empty. A line with
        /// fewer fields than its counts promise makes words[i] throw, which aborts the remaining
        /// lines and returns false.
        /// </summary>
        public static bool CustomScenariosCSVtoXML(StanPatDeviceClass stanPatDevice)
        {
            bool retval = false;
            FileStream f = null;
            StreamReader _reader = null;

            try
            {
                string scenarioPath = Path.Combine(stanPatDevice.DevicePath, "Scenarios");

                if (!Directory.Exists(scenarioPath))
                    Directory.CreateDirectory(scenarioPath);

                else
                {
                    // Existing scenario XML files are deleted before parsing, so a line that fails
                    // leaves no file for that scenario.
                    string[] SSfiles = Directory.GetFiles(Path.Combine(stanPatDevice.DevicePath, "Scenarios"), "*.xml");
                    {
                        for (int i = 0; i < SSfiles.Length; i++)
                        {
                            File.Delete(SSfiles[i]);
                        }
                    }
                }

                var line = "";
                Collection<DeviceID> DeviceIDs = new Collection<DeviceID>();

                if (File.Exists(Path.Combine(stanPatDevice.DevicePath, "DevID.xml")))
                {

                    f = new FileStream(Path.Combine(stanPatDevice.DevicePath, "DevID.xml"), FileMode.Open);
                    XmlSerializer xmlDevIDSerializer = new XmlSerializer(typeof(Collection<DeviceID>));
                    DeviceIDs = (Collection<DeviceID>)xmlDevIDSerializer.Deserialize(f);
                    f.Close();
                }
                else
                {
                    // Without DevID.xml the only known stethoscope is ID "0" named "SimScope", so
                    // a line using any other ID fails.
                    DeviceID deviceID = new DeviceID();
                    deviceID.ID = "0";
                    deviceID.Name = "SimScope";
                    DeviceIDs.Add(deviceID);
                }

                if (File.Exists(Path.Combine(stanPatDevice.DevicePath, "Custom.csv")))
                {
                    _reader = new StreamReader(Path.Combine(stanPatDevice.DevicePath, "Custom.csv"));

                    while ((line = _reader.ReadLine()) != null)
                    {
                        t1.Form1.AppendText($"{line}\r\n");
                        string err = "";
                        string[] words = line.Split(',');

                        // An empty line or a line with one field has nothing after the name and is
                        // skipped.
                        if (words.Length <= 1)
                        {
                            t1.Form1.AppendText($"Nothing to parse\r\n");
                            continue;
                        }

                        string fileName = words[0];
                        int stethoscopeCount;
                        int i;

                        // A count of zero writes no file and logs only a line ending.
                        if (!int.TryParse(words[1], out stethoscopeCount))
                        {
                            err = $"Could not get number of devices [1] = {words[1]}\r\n";
                        }
                        else if (stethoscopeCount != 0)
                        {
                            Collection<StethoscopeSelection> stethoscopeSelections = new Collection<StethoscopeSelection>();

                            // i points at the count field, and each field is read after
                            // incrementing i. In the example line the ID is words[2], the sound
                            // count words[3], and the sounds occupy words[4..7] and words[8..11].
                            i = 1;

                            for (int j = 0; j < stethoscopeCount; j++)  // loop through stethoscopes
                            {
                                StethoscopeSelection stethoscopeSelection = new StethoscopeSelection();
                                stethoscopeSelection.stanPatSelection = new StanPatSelection();
                                stethoscopeSelection.stanPatSelection.GroupSets = new Collection<GroupSet>();
                                stethoscopeSelection.Name = null;

                                i++;
                                string id = words[i];
                                int numberOfSounds;

                                // IDs are compared as exact strings and the first matching entry
                                // wins.
                                foreach (DeviceID d in DeviceIDs)
                                    if (d.ID == id)
                                    {
                                        stethoscopeSelection.Name = d.Name;
                                        break;
                                    }

                                if (stethoscopeSelection.Name == null)
                                {
                                    err = "Could not get device name from DevID.xml\r\n";
                                    break;
                                }
                                i++;

                                if (!int.TryParse(words[i], out numberOfSounds))
                                {
                                    err = $"Could not get number of sounds [{i}] = {words[i]}\r\n";
                                    break;
                                }

                                // A break in this loop leaves only the sound loop; the err check
                                // after it then stops the stethoscope loop as well.
                                for (int k = 0; k < numberOfSounds; k++)
                                {
                                    i++;
                                    int mute;

                                    if (!int.TryParse(words[i], out mute))
                                    {
                                        err = String.Format("Could not get mute [{0}] = {1}\r\n", i, words[i]);
                                        break;
                                    }
                                    i++;
                                    int defaultVolume;

                                    if (!int.TryParse(words[i], out defaultVolume))
                                    {
                                        err = String.Format("Could not get default volume [{0}] = {1}\r\n", i, words[i]);
                                        break;
                                    }
                                    i++;
                                    int volume;

                                    if (!int.TryParse(words[i], out volume))
                                    {
                                        err = String.Format("Could not get default volume [{0}] = {1}\r\n", i, words[i]);
                                        break;
                                    }
                                    i++;
                                    string SoundID = words[i];
                                    SiteSound siteSound = null;
                                    Group foundGroup = null;
                                    Set foundSet = null;

                                    // Only stethoscopes whose name matches the selection are
                                    // searched, and the first sound with this SoundID wins. The
                                    // new SiteSound takes its volumes, mute and ID from the CSV,
                                    // its FileName from the catalogue entry, and a new SiteC built
                                    // from the entry's site name and ID.
                                    foreach (Stethoscope stethoscope in stanPatDevice.Stethoscopes)
                                    {
                                        if (stethoscope.Name == stethoscopeSelection.Name)
                                        {
                                            foreach (Group group in stethoscope.Groups)
                                            {
                                                foreach (Set set in group.Sets)
                                                {
                                                    foreach (SiteSound _siteSound in set.Sites)
                                                        if (_siteSound.SoundID == SoundID)
                                                        {
                                                            siteSound = new SiteSound();
                                                            siteSound.DefaultVolume = defaultVolume;
                                                            siteSound.Volume = volume;
                                                            siteSound.SoundID = SoundID;
                                                            siteSound.Mute = mute == 0 ? false : true;
                                                            siteSound.FileName = _siteSound.FileName;
                                                            siteSound.Site = new SiteC(_siteSound.Site.Name, _siteSound.Site.SiteID);
                                                            foundGroup = group;
                                                            foundSet = set;
                                                            break;
                                                        }

                                                    if (siteSound != null)
                                                        break;
                                                }

                                                if (siteSound != null)
                                                    break;
                                            }
                                        }

                                        if (siteSound != null)
                                            break;
                                    }

                                    // A sound ID not found for this stethoscope is skipped without
                                    // setting err, so the scenario is still written, just without
                                    // that sound.
                                    if (siteSound == null)
                                        continue;

                                    // This search spans every stethoscope regardless of name, so
                                    // LongFileName and MinPeriod come from the first entry with
                                    // this SoundID, which may belong to a different stethoscope
                                    // than the one found above.
                                    bool detailsFound = false;

                                    foreach (Stethoscope s in stanPatDevice.Stethoscopes)
                                    {
                                        foreach (Group g in s.Groups)
                                        {
                                            foreach (Set s1 in g.Sets)
                                            {
                                                foreach (SiteSound ss in s1.Sites)
                                                    if (ss.SoundID == siteSound.SoundID)
                                                    {
                                                        siteSound.LongFileName = ss.LongFileName;
                                                        siteSound.MinPeriod = ss.MinPeriod;
                                                        detailsFound = true;
                                                        break;
                                                    }

                                                if (detailsFound)
                                                    break;
                                            }

                                            if (detailsFound)
                                                break;
                                        }

                                        if (detailsFound)
                                            break;
                                    }

                                    GroupSet existingGroupSet = null;

                                    // Sounds are grouped by group name only: a later sound in the
                                    // same group joins the first GroupSet even if it was found in
                                    // a different set, and that GroupSet keeps the name of the
                                    // first sound's set.
                                    foreach (GroupSet existing in stethoscopeSelection.stanPatSelection.GroupSets)
                                        if (foundGroup.Name == existing.Name)
                                        {
                                            existingGroupSet = existing;
                                            break;
                                        }

                                    if (existingGroupSet != null)
                                    {
                                        existingGroupSet.SoundSet.Sites.Add(siteSound);
                                    }
                                    else
                                    {
                                        Set newSet = new Set();
                                        newSet.Name = foundSet.Name;
                                        newSet.Sites.Add(siteSound);
                                        GroupSet groupSet = new GroupSet();
                                        groupSet.Name = foundGroup.Name;
                                        groupSet.SoundSet = newSet;
                                        stethoscopeSelection.stanPatSelection.GroupSets.Add(groupSet);
                                    }
                                }

                                // A failed sound field leaves the fields after it unread, so
                                // the next stethoscope is not parsed.
                                if (err != "")
                                    break;

                                stethoscopeSelections.Add(stethoscopeSelection);
                            }

                            // err is never cleared inside a line, so any failure above keeps this
                            // scenario file from being written; the error is still reported.
                            if (err != "")
                            {
                                t1.Form1.AppendText($"{err}\r");
                                continue;
                            }

                            // GetFullPath resolves relative segments, so a name such as "..\x"
                            // ends up outside Scenarios. The root gets a trailing separator so
                            // that a sibling folder like "Scenarios2" does not pass the prefix
                            // test.
                            string scenarioFile = Path.GetFullPath(Path.Combine(scenarioPath, $"{fileName}.xml"));
                            string scenarioRoot = Path.GetFullPath(scenarioPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                            if (!scenarioFile.StartsWith(scenarioRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                err = $"Scenario name does not name a file in Scenarios [0] = {fileName}\r\n";
                            }
                            else
                            {
                                // FileMode.Create overwrites, so a later line with the same
                                // scenario name replaces the earlier file.
                                f = new FileStream(scenarioFile, FileMode.Create);
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Collection<StethoscopeSelection>));
                                xmlSerializer.Serialize(f, stethoscopeSelections);
                                f.Close();
                            }
                        }

                        // After a successful write err is still empty, so only a line ending is
                        // logged.
                        t1.Form1.AppendText($"{err}\r");
                    }
                }

                retval = true;
            }

            catch (Exception e)
            {
                t1.Form1.AppendText($"CustomScenariosCSVtoXML() throws exception: {e.Message}\r");
            }

            finally
            {
                if (_reader != null)
                    _reader.Close();
                if (f != null)
                    f.Close();
            }

            return (retval);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads the static list, so it reports the devices of whichever instance last replaced
        /// Device, not of this instance.
        /// </summary>
        public int Count { get { return (Device.Count); } }

        #endregion

        #region Public Functions

        /// <summary>
        /// Only the true path does any work; a call with false stops nothing.
        /// </summary>
        protected virtual void Dispose(bool IsDisposed)
        {
            if (IsDisposed) this.StopAndDisposeDevices();
        }

        #region By design

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released everything, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Replaces both shared collections with new empty ones, so the lists held by earlier
        /// instances are no longer the shared ones. Device is always empty right after that, so the
        /// branch always runs, clearing the selection and the combo box tooltip. Monitoring is not
        /// started here.
        /// </summary>
        public StanPatDevicesClass(ToolStripComboBox cbxSelectedStanPat)
        {
            _cbxSelectedStanPat = cbxSelectedStanPat;
            Device = new Collection<StanPatDeviceClass>();
            WiFiDevices = new Collection<StanPatDeviceClass>();

            if (Device.Count == 0)
            {
                SelectedStanPat = null;
                _cbxSelectedStanPat.ToolTipText = "";
            }
        }

        /// <summary>
        /// Leaves the shared collections and the selection as they are and leaves the combo box
        /// field null.
        /// </summary>
        public StanPatDevicesClass()
        {
        }

        #endregion

    }
}
