internal partial class Module1
{
    /// <summary>
    /// Static, so one value is shared across the program; it starts as true and no method in this
    /// class assigns it.
    /// </summary>
    internal static bool WiFiConfigNotAvailable = true;

    /// <summary>
    /// Validates an in-memory device library through t1.Form1.ValidateLibrary. When the returned
    /// text is non-empty, it is written to DeviceLibrary.Report.txt in path, the report is opened,
    /// and a warning box with the caller's buttons is shown; the button the user clicks is
    /// returned. DialogResult.None comes back only when there is nothing to report, so callers can
    /// tell "no problems" apart from any button choice.
    /// </summary>
    internal static System.Windows.Forms.DialogResult ValidateScenarioList(System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeLibrary> deviceLibrary, System.Windows.Forms.MessageBoxButtons buttons, string path)
    {
        string text = t1.Form1.ValidateLibrary(deviceLibrary);
        if ((text != null) && (text.Length != 0))
        {
            // A StreamWriter on an existing path truncates the file, so each run replaces the
            // previous report instead of appending to it.
            string reportFile = System.IO.Path.Combine(path, "DeviceLibrary.Report.txt");
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(reportFile);
            streamWriter.WriteLine(text);
            streamWriter.Close();
            // Process.Start on a text file path goes through the shell, which opens the file in
            // the program associated with .txt; the message box appears after that program has
            // been started.
            System.Diagnostics.Process.Start(reportFile);
            return System.Windows.Forms.MessageBox.Show(string.Format("Found problems with Device Library and saved them in: {0}", reportFile), "SimScope", buttons, System.Windows.Forms.MessageBoxIcon.Exclamation);
        }
        return System.Windows.Forms.DialogResult.None;
    }

    /// <summary>
    /// Same flow as the library overload, but validation starts from a file name and the report is
    /// written beside that file.
    /// </summary>
    internal static System.Windows.Forms.DialogResult ValidateScenarioList(string fn, System.Windows.Forms.MessageBoxButtons buttons)
    {
        string text = t1.Form1.ValidateLibrary(fn);
        if ((text != null) && (text.Length != 0))
        {
            // The suffix is added to the full name, so a list named scen.xml gets
            // scen.xml.report.txt in the same folder.
            string reportFile = string.Concat(fn, ".report.txt");
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(reportFile);
            streamWriter.WriteLine(text);
            streamWriter.Close();
            System.Diagnostics.Process.Start(reportFile);
            return System.Windows.Forms.MessageBox.Show(string.Format("Found problems with Scenario List and saved them in: {0}", reportFile), "SimScope", buttons, System.Windows.Forms.MessageBoxIcon.Exclamation);
        }
        return System.Windows.Forms.DialogResult.None;
    }

    /// <summary>
    /// Checks an ECG site sound before it joins a set, and returns the first problem as text, or
    /// null when all checks pass. The long file name carries the segment length as a second
    /// extension: for a name such as abc.100.ecg, baseName is abc and lengthText is .100. That
    /// number must equal what GetMaxECGSegmentLength computes from the source file, and the new
    /// sound must agree with every sound already in the set.
    /// </summary>
    internal static string ValidateECGFileName(StanPatDevice.SiteSound newsite, StanPatDevice.Set selset)
    {
        string baseName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(newsite.LongFileName));
        string lengthText = System.IO.Path.GetExtension(System.IO.Path.GetFileNameWithoutExtension(newsite.LongFileName));
        // The source file is looked up under the documents path in Devices\Bionic Hybrid
        // Simulator\Source Files, using the long name unchanged.
        string sourcePath = System.IO.Path.Combine(new string[] { t1.StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath, "Devices", "Bionic Hybrid Simulator", "Source Files", newsite.LongFileName });
        // A long name with only one extension, such as abc.ecg, yields an empty lengthText and
        // fails here before the file is opened.
        if (lengthText.Length == 0)
        {
            return string.Format("Could not find Length in file: {0}", sourcePath);
        }
        // The file is parsed before the number in the name is checked, so an unreadable file is
        // reported even when the name is also malformed.
        int maxECGSegmentLength = GetMaxECGSegmentLength(sourcePath);
        if (maxECGSegmentLength < 0)
        {
            // The code in brackets is the negative result: -1 when the file could not be opened or
            // read, and -2 when the longest run is not a multiple of 4.
            return string.Format("Trying to get length of the longest segment failed ({1}) for file: {0}", sourcePath, maxECGSegmentLength);
        }
        // Drops the leading dot, so .100 becomes 100 for parsing.
        lengthText = lengthText.Substring(1);
        int result = 0;
        if (!int.TryParse(lengthText, out result))
        {
            return "Length is not a number or is too big";
        }
        // Example: a file whose longest run is 40 bytes gives 100, so abc.100.ecg passes and
        // abc.120.ecg is rejected.
        if (result != maxECGSegmentLength)
        {
            return string.Format("Length in file name ({0}) is not the same with length found by parsing the file ({1}) for file: {2}", result, maxECGSegmentLength, sourcePath);
        }
        // This name is compared below without its last character, so names such as HRT01 and HRT02
        // share the stem HRT0 and may sit in the same set.
        string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(newsite.FileName);
        foreach (StanPatDevice.SiteSound sound in selset.Sites)
        {
            // string.Compare here is case-sensitive and culture-aware; an exact repeat of a long
            // name already in the set is refused.
            if (string.Compare(newsite.LongFileName, sound.LongFileName) == 0)
            {
                return string.Format("{0} already selected with this ECG condition", sourcePath);
            }
            string otherFileName = System.IO.Path.GetFileNameWithoutExtension(sound.FileName);
            // Existing sounds are checked in turn, and the first mismatch ends the loop with its
            // message; an empty set passes all checks and returns null.
            if (string.Compare(fileNameWithoutExtension.Substring(0, fileNameWithoutExtension.Length - 1), otherFileName.Substring(0, otherFileName.Length - 1)) != 0)
            {
                return string.Format("First characters ({0}) of the new New File Name different than the first characters {1} of the File Name of the other files assoicated with this ECG condition", fileNameWithoutExtension.Substring(0, fileNameWithoutExtension.Length - 1), otherFileName.Substring(0, otherFileName.Length - 1));
            }
            // The same double extension stripping as for baseName, so only the stem before the
            // length part must match: ABC.100.ecg and ABC.200.ecg agree here.
            string otherBaseName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(sound.LongFileName));
            if (string.Compare(baseName, otherBaseName) != 0)
            {
                return string.Format("New Long File Name ({0}) different than Long File Name ({1}) of the other files assoicated with this ECG condition", baseName, otherBaseName);
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the source path for a lung sound in the SimScope_Bionic Hybrid Simulator source
    /// folder and passes it, with an output path named temp in that same folder, to
    /// Encryption.XTEAEncryption.CreateLNGFileTemp. The string that call returns is the result;
    /// ValidateSimScopeLungLibrary treats any non-empty value as a problem.
    /// </summary>
    internal static string ValidateSimScopeLungSound(StanPatDevice.SiteSound siteSound)
    {
        string path = System.IO.Path.Combine(new string[] { t1.StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath, "Devices", "SimScope_" + "Bionic Hybrid Simulator", "Source Files", siteSound.LongFileName });
        string outputFileName = System.IO.Path.Combine(new string[] { t1.StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath, "Devices", "SimScope_" + "Bionic Hybrid Simulator", "Source Files", "temp" });
        return Encryption.XTEAEncryption.CreateLNGFileTemp(path, outputFileName);
    }

    /// <summary>
    /// Runs ValidateSimScopeLungSound on each lung-site sound (site IDs 5 to 8) of the library and
    /// gathers the problems into one text. Each problem is followed by a line naming the set and
    /// site, then a blank line. An empty string means nothing was found.
    /// </summary>
    internal static string ValidateSimScopeLungLibrary(StanPatDevice.StethoscopeLibrary simScopeLibrary)
    {
        string problem;
        StanPatDevice.Set set;
        string str = null;
        problem = null;
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        try
        {
            foreach (StanPatDevice.Group group in simScopeLibrary.groups)
            {
                foreach (StanPatDevice.Set set2 in group.Sets)
                {
                    set = set2;
                    foreach (StanPatDevice.SiteSound sound in set2.Sites)
                    {
                        // The name test sits inside the innermost loop, so a library with any
                        // other name is walked completely but adds nothing.
                        if (simScopeLibrary.Name != ("SimScope_" + "Bionic Hybrid Simulator"))
                        {
                            continue;
                        }
                        // Heart sites and all other IDs are skipped; only the four lung sites are
                        // checked.
                        if ((sound.Site.SiteID != 5) && (sound.Site.SiteID != 6) && (sound.Site.SiteID != 7) && (sound.Site.SiteID != 8))
                        {
                            continue;
                        }
                        str = System.IO.Path.Combine(new string[] { t1.StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath, "Devices", "SimScope_" + "Bionic Hybrid Simulator", "Source Files", sound.LongFileName });
                        problem = ValidateSimScopeLungSound(sound);
                        if ((problem != null) && (problem.Length != 0))
                        {
                            builder.AppendLine(problem);
                            builder.AppendFormat("Condition: {0} @ {1} Site\r\n\r\n", set.Name, sound.Site.Name);
                        }
                    }
                }
            }
        }
        catch (System.Exception exception)
        {
            // An exception stops the walk at that point; its message is appended after the
            // problems collected so far.
            builder.Append(exception.Message);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Scans a binary ECG file byte by byte and measures the longest run of counted bytes between
    /// separators. Byte 1 is skipped. Byte 0 closes a run, keeping it if it is the longest so far,
    /// and starts a new one. Bytes 10 to 254 add one to the current run, and bytes 2 to 9 are
    /// ignored. The longest run is then turned into longestRun / 4 * 10.
    /// </summary>
    internal static int GetMaxECGSegmentLength(string fn)
    {
        int run;
        int longestRun = 0;
        // A file that is missing or locked fails inside the try block, so it returns -1.
        System.IO.BinaryReader reader = null;
        try
        {
            reader = new System.IO.BinaryReader(System.IO.File.Open(fn, System.IO.FileMode.Open));
            run = 0;
            while (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                byte value = reader.ReadByte();
                if (value == 1)
                {
                    continue;
                }
                // A 0xff byte ends the scan only when the open run is longer than the best so far;
                // otherwise it is passed over like byte 1, and the current run is neither kept nor
                // reset.
                if (value == 0xff)
                {
                    if (run > longestRun)
                    {
                        longestRun = run;
                        break;
                    }
                    continue;
                }
                if (value == 0)
                {
                    if (run > longestRun)
                    {
                        longestRun = run;
                    }
                    run = 0;
                }
                else if ((byte)(value + 0xf6) <= 0xf4)
                {
                    // Counted because the test above wraps in byte arithmetic: for value 10 the
                    // sum is 256, stored as 0, and for 254 it is 244, so 10 to 254 pass, while 2
                    // to 9 give 248 to 255 and fail.
                    run++;
                }
            }
            // On the normal path the reader is closed here; the catch closes it when an exception
            // occurred after the open.
            reader.Close();
        }
        catch (System.Exception)
        {
            if (reader != null)
            {
                reader.Close();
            }
            return -1;
        }
        // Example: a longest run of 40 gives 40 / 4 * 10 = 100, while a run of 42 is not a
        // multiple of 4 and yields -2. An empty file, or one with no counted bytes, gives 0.
        if ((longestRun % 4) == 0)
        {
            return ((longestRun / 4) * 10);
        }
        return -2;
    }

    /// <summary>
    /// Handles WMI instance events. A creation event for a device whose DeviceID contains the first
    /// fixed fragment is logged and followed by a call to FindNewStanPatDevice, and a null result
    /// is logged too. A deletion event whose DeviceID contains the second fixed fragment looks in
    /// StanPatDevices.StanPatDevicesClass.Device for the device with that exact composite ID and
    /// removes it.
    /// </summary>
    internal static void HandleSPEvent(object sender, System.Management.EventArrivedEventArgs e)
    {
        if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
        {
            System.Management.ManagementBaseObject propertyValue = (System.Management.ManagementBaseObject)e.NewEvent.GetPropertyValue("TargetInstance");
            if (propertyValue.GetPropertyValue("DeviceID").ToString().Contains("DISK&VEN_MICROCHP&PROD_MASS_STORAGE"))
            {
                t1.Form1.AppendText(string.Format("{0} : Creation Event\r", System.DateTime.Now.TimeOfDay));
                StanPatDevice.StanPatDeviceClass spd = FindNewStanPatDevice();
                if (spd == null)
                {
                    t1.Form1.AppendText(string.Format("{1} : No {0} found after a Creation Event\r", "SimScope", System.DateTime.Now.TimeOfDay));
                }
            }
        }
        else if ((e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent") && ((System.Management.ManagementBaseObject)e.NewEvent.GetPropertyValue("TargetInstance")).GetPropertyValue("DeviceID").ToString().Contains("VID_04D8&PID_0057\\"))
        {
            t1.Form1.AppendText(string.Format("{0} : Deletion Event for a StanPat\r", System.DateTime.Now.TimeOfDay));
            foreach (StanPatDevice.StanPatDeviceClass spd in StanPatDevices.StanPatDevicesClass.Device)
            {
                // The substring test above selects the kind of device; this comparison needs the
                // full DeviceID to equal the one stored for the device.
                if (spd.DeviceIDCompositeDevice == ((System.Management.ManagementBaseObject)e.NewEvent.GetPropertyValue("TargetInstance")).GetPropertyValue("DeviceID").ToString())
                {
                    // The port is closed before the device leaves the list and before the combo
                    // box is updated.
                    spd.CloseSerialPort();
                    StanPatDevices.StanPatDevicesClass.Device.Remove(spd);
                    // Waits on the event thread in 100 ms steps until spd.Listed becomes true; if
                    // it never does, the handler does not return.
                    while (!spd.Listed)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    t1.Form1.RemoveFromcbxSelectedStanPat(spd);
                    // Returning right after Remove keeps the foreach from advancing over the
                    // changed list.
                    return;
                }
            }
            // Reached only when no listed device had a matching composite ID.
            t1.Form1.AppendText(string.Format("{1} : {0} not found in the list after a Deletion Event\r", "SimScope", System.DateTime.Now.TimeOfDay));
        }
    }

    [System.STAThread]
    internal static int Main(string[] args)
    {
        int i;
        // Allows one running copy. The current process matches its own name once, so a second
        // match means another copy is running, and Main returns 0 without showing a form. Contains
        // also counts any process whose name merely includes this one.
        string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        int count = 0;
        System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
        for (i = 0; i < processes.Length; i++)
        {
            if (processes[i].ProcessName.Contains(processName))
            {
                count++;
                if (count > 1)
                {
                    return 0;
                }
            }
        }
        // Visual styles and the text rendering default are set before the first form is created,
        // which is why they come before new t1.Form1().
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        // Run blocks until the main form closes; the exit code is 0 either way.
        System.Windows.Forms.Application.Run(new t1.Form1());
        return 0;
    }

    /// <summary>
    /// Depth-first search of the control tree for a window handle; the control found is given
    /// back in fcntrl. Reading Handle creates the handle for any control that does not have one
    /// yet.
    /// </summary>
    internal static bool FoundHandleRecursive(System.Windows.Forms.Control control, System.IntPtr hnd, ref System.Windows.Forms.Control fcntrl)
    {
        foreach (System.Windows.Forms.Control child in control.Controls)
        {
            System.IntPtr handle = child.Handle;
            if (handle == hnd)
            {
                fcntrl = child;
                return true;
            }
            // HasChildren is checked first, so leaf controls are not recursed into; a hit deep in
            // the tree returns true through every level and leaves fcntrl set.
            if (child.HasChildren && FoundHandleRecursive(child, hnd, ref fcntrl))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds one text line per site sound in the selection: prefix, two-digit site ID, comma, file
    /// name, padding, comma, two-digit volume code and ",1". Example: prefix A, site 5 and
    /// HRT01.wav at volume 50 give "A05,HRT01.wav   ,31,1". Lines are joined with CRLF, and no
    /// trailing CRLF is left.
    /// </summary>
    internal static System.Text.StringBuilder GetSiteID(StanPatDevice.StanPatSelection ss, string name, System.Collections.ObjectModel.Collection<StanPatDevice.DeviceID> devIDs, string hwID)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        string prefix = null;
        // The whole list is scanned, so when several entries share the name, the last one supplies
        // the prefix; with no match, prefix stays null and formats as nothing.
        foreach (StanPatDevice.DeviceID d in devIDs)
        {
            if (d.Name == name)
            {
                prefix = d.ID;
            }
        }
        bool separatorNeeded = false;
        foreach (StanPatDevice.GroupSet set in ss.GroupSets)
        {
            foreach (StanPatDevice.SiteSound sound in set.SoundSet.Sites)
            {
                // The separator is written before each entry, not after it. Entries that get
                // skipped reset separatorNeeded so that no empty line is left behind.
                if (separatorNeeded)
                {
                    builder.Append("\r\n");
                }
                string extension = System.IO.Path.GetExtension(sound.LongFileName);
                separatorNeeded = true;
                if ((extension != ".ecg") && (extension != ".ecp"))
                {
                    // For this hardware ID, non-ECG sounds are written only for site 1, as E94
                    // with an .ecp name, and for site 5, as E93 with an .lng name; every other
                    // site is dropped. Sounds with .ecg or .ecp long names take the general branch
                    // below instead.
                    if (hwID == "EEEEEE")
                    {
                        if (sound.Site.SiteID == 1)
                        {
                            // The text is fully built by string.Format first, so AppendFormat
                            // receives it as a format string with no arguments.
                            builder.AppendFormat(string.Format("{0}94,{1}", "E", System.IO.Path.ChangeExtension(sound.FileName, ".ecp")), new object[0]);
                        }
                        else if (sound.Site.SiteID == 5)
                        {
                            builder.AppendFormat(string.Format("{0}93,{1}", "E", System.IO.Path.ChangeExtension(sound.FileName, ".lng")), new object[0]);
                        }
                        else
                        {
                            separatorNeeded = false;
                            continue;
                        }
                    }
                    else
                    {
                        // Example: SiteID 5, FileName HRT01.wav and prefix A give A05,HRT01.wav;
                        // IDs of 100 or more print all their digits.
                        builder.AppendFormat("{2:0}{0:00},{1}", sound.Site.SiteID, sound.FileName, prefix);
                    }
                }
                else
                {
                    // ChangeExtension with the long name's extension makes the written name end in
                    // .ecg or .ecp, whatever extension FileName carries.
                    builder.AppendFormat("{2:0}{0:00},{1}", sound.Site.SiteID, System.IO.Path.ChangeExtension(sound.FileName, extension), prefix);
                }
                // Pads to 12 columns, measured on FileName and not on the name actually written; a
                // 9-character name gets 3 spaces, and a name of 12 or more characters gets none.
                for (int i = 0; i < (12 - sound.FileName.Length); i++)
                {
                    builder.Append(" ");
                }
                int volumeCode = 0;
                if (sound.Mute)
                {
                    volumeCode = 0x3f;
                }
                else
                {
                    // Volume maps onto 0 to 62 with rounding: (50 * 62 + 50) / 100 = 31 and (100 *
                    // 62 + 50) / 100 = 62, so for volumes from 0 to 100 the mute code is the only
                    // 63.
                    volumeCode = ((sound.Volume * 0x3e) + 50) / 100;
                }
                builder.AppendFormat(",{0:00},1", volumeCode);
            }
        }
        // Needed when the last sound was skipped, because the separator before it was already
        // written.
        if ((builder.Length > 2) && (builder.ToString().Substring(builder.Length - 2, 2) == "\r\n"))
        {
            builder.Remove(builder.Length - 2, 2);
        }
        return builder;
    }

    /// <summary>
    /// Returns true once the selection holds sounds for all four lung sites, IDs 5, 6, 7 and 8, in
    /// any order and across any of its group sets. It stops at the first sound that completes the
    /// four; an empty selection returns false.
    /// </summary>
    internal static bool FindLungSounds(StanPatDevice.StanPatSelection selection)
    {
        bool site5Found = false;
        bool site6Found = false;
        bool site7Found = false;
        bool site8Found = false;
        foreach (StanPatDevice.GroupSet set in selection.GroupSets)
        {
            foreach (StanPatDevice.SiteSound sound in set.SoundSet.Sites)
            {
                if (sound.Site.SiteID == 5)
                {
                    site5Found = true;
                }
                else if (sound.Site.SiteID == 6)
                {
                    site6Found = true;
                }
                else if (sound.Site.SiteID == 7)
                {
                    site7Found = true;
                }
                else if (sound.Site.SiteID == 8)
                {
                    site8Found = true;
                }
                // The two tests together just require all four flags; checking site 5 first only
                // skips the longer test.
                if (!site5Found)
                {
                    continue;
                }
                if (site6Found && site7Found && site8Found)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same check as the single-selection overload, but the flags build up over all stethoscope
    /// selections, so the four lung sites may come from different selections.
    /// </summary>
    internal static bool FindLungSounds(System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeSelection> other)
    {
        bool site5Found = false;
        bool site6Found = false;
        bool site7Found = false;
        bool site8Found = false;
        foreach (StanPatDevice.StethoscopeSelection selection in other)
        {
            foreach (StanPatDevice.GroupSet set in selection.stanPatSelection.GroupSets)
            {
                foreach (StanPatDevice.SiteSound sound in set.SoundSet.Sites)
                {
                    if (sound.Site.SiteID == 5)
                    {
                        site5Found = true;
                    }
                    else if (sound.Site.SiteID == 6)
                    {
                        site6Found = true;
                    }
                    else if (sound.Site.SiteID == 7)
                    {
                        site7Found = true;
                    }
                    else if (sound.Site.SiteID == 8)
                    {
                        site8Found = true;
                    }
                    if (!site5Found)
                    {
                        continue;
                    }
                    if (site6Found && site7Found && site8Found)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Writes cue.xml to the current working directory as an XML-serialized Collection of CueSound,
    /// listing five cue sounds that each pair a long wave file name with a short one.
    /// </summary>
    internal static void CreateCueFile()
    {
        System.Collections.ObjectModel.Collection<StanPatDevice.CueSound> cueSounds = new System.Collections.ObjectModel.Collection<StanPatDevice.CueSound>();
        cueSounds.Add(new StanPatDevice.CueSound("File Could Not Be Open.wav", "FCNBO.wav"));
        cueSounds.Add(new StanPatDevice.CueSound("File Not Found.wav", "FNF.wav"));
        cueSounds.Add(new StanPatDevice.CueSound("Mode 1.wav", "MODE1.wav"));
        cueSounds.Add(new StanPatDevice.CueSound("Mode 2.wav", "MODE2.wav"));
        cueSounds.Add(new StanPatDevice.CueSound("Verification Mode.wav", "VERMODE.wav"));
        // FileMode.Create replaces an older file. The open is outside the try, so a failure to
        // create the file goes to the caller instead of to the message box.
        System.IO.FileStream stream = new System.IO.FileStream("cue.xml", System.IO.FileMode.Create);
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ObjectModel.Collection<StanPatDevice.CueSound>));
        try
        {
            serializer.Serialize(stream, cueSounds);
        }
        catch (System.Exception exception)
        {
            System.Windows.Forms.MessageBox.Show(string.Format("CreateCueFile throws exception: {0}", exception.Message), "SimScope");
        }
        finally
        {
            // The finally closes the stream whether or not serialization succeeded.
            stream.Close();
        }
    }

    /// <summary>
    /// Reads a Collection of StethoscopeSelection from the XML file and gives each stethoscope of
    /// the currently selected device the entry whose Name matches its own, then rebuilds the tree
    /// view. Stethoscopes with no matching entry keep their current selection; when several entries
    /// share a name, the last one wins.
    /// </summary>
    internal static void LoadCustomSelection(string file)
    {
        using System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open);
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeSelection>));
        // If Deserialize throws, the stream is closed and the exception leaves this method.
        System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeSelection> selection = (System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeSelection>)serializer.Deserialize(stream);
        // Both this Close and the using declaration close the stream; closing a FileStream a
        // second time has no further effect.
        stream.Close();
        foreach (StanPatDevice.StethoscopeSelection selection2 in selection)
        {
            // StanPatDevices.StanPatDevicesClass.SelectedStanPat must be set before this runs,
            // because its Stethoscopes are read for every loaded entry.
            foreach (StanPatDevice.Stethoscope stethoscope in StanPatDevices.StanPatDevicesClass.SelectedStanPat.Stethoscopes)
            {
                if (stethoscope.Name == selection2.Name)
                {
                    stethoscope.Selection = selection2.stanPatSelection;
                }
            }
        }
        t1.Form1.PopulateTreeView(StanPatDevices.StanPatDevicesClass.SelectedStanPat, true);
    }

    /// <summary>
    /// Builds default selections and writes them to Sel.xml and SelDev.xml in OutputFolder.
    /// Libraries are searched only for hardware ID EEEEEE: the SimScope library supplies a heart
    /// set and a lung set for Sel.xml, and the Bionic Hybrid Simulator and Blood Pressure Simulator
    /// libraries each supply their first set holding site 0x5f or 0x5a. Those sets are stored in
    /// SelDev.xml under the library's name. For any other ID, both files get empty objects. On
    /// failure, report holds the reason and false is returned.
    /// </summary>
    internal static bool SelectDefaultSounds(System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeLibrary> deviceLibrary, string OutputFolder, ref string report, string hwID)
    {
        try
        {
            bool flag;
            bool flag2;
            bool flag3;
            report = "";
            StanPatDevice.StanPatSelection graph = new StanPatDevice.StanPatSelection();
            System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeSelection> collection = new System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeSelection>();
            if (hwID == "EEEEEE")
            {
                flag = false;
                flag2 = false;
                flag3 = false;
                foreach (StanPatDevice.StethoscopeLibrary library in deviceLibrary)
                {
                    // A SimScope_ library name does not start with Bionic Hybrid Simulator, so it
                    // is counted only by the second test.
                    if (library.Name.StartsWith("Bionic Hybrid Simulator"))
                    {
                        flag = true;
                    }
                    else if (library.Name.StartsWith("SimScope_" + "Bionic Hybrid Simulator"))
                    {
                        flag2 = true;
                    }
                }
                // Having exactly one of the two fails here. When neither is present, the search is
                // skipped, empty defaults are written and true is returned.
                if (flag != flag2)
                {
                    report = "Could not create Sel.xml and SelDev.xml with default scenario for heart, lung and ecg because SimScope_Bionic Hybrid Simulator or Bionic Hybrid Simulator library is missing";
                    return false;
                }
                if (flag && flag2)
                {
                    // The flags are reused: from here on, flag, flag2 and flag3 mark the Bionic,
                    // SimScope and Blood Pressure libraries already handled, and scanning stops
                    // once all three are done.
                    flag = false;
                    flag2 = false;
                    foreach (StanPatDevice.StethoscopeLibrary library2 in deviceLibrary)
                    {
                        if (library2.Name.StartsWith("Bionic Hybrid Simulator"))
                        {
                            bool found = false;
                            foreach (StanPatDevice.Group group in library2.groups)
                            {
                                foreach (StanPatDevice.Set set in group.Sets)
                                {
                                    foreach (StanPatDevice.SiteSound sound in set.Sites)
                                    {
                                        // Only the first set in the library that contains a sound
                                        // for site 0x5f is taken; found breaks out of the sound,
                                        // set and group loops in turn.
                                        if (sound.Site.SiteID != 0x5f)
                                        {
                                            continue;
                                        }
                                        StanPatDevice.StethoscopeSelection item = new StanPatDevice.StethoscopeSelection();
                                        item.Name = library2.Name;
                                        StanPatDevice.StanPatSelection selection2 = new StanPatDevice.StanPatSelection();
                                        StanPatDevice.GroupSet set2 = new StanPatDevice.GroupSet();
                                        set2.Name = group.Name;
                                        set2.SoundSet = set;
                                        selection2.GroupSets.Add(set2);
                                        item.stanPatSelection = selection2;
                                        collection.Add(item);
                                        found = true;
                                        break;
                                    }
                                    if (found)
                                    {
                                        break;
                                    }
                                }
                                if (found)
                                {
                                    break;
                                }
                            }
                            // Set even when no matching set was found, so the library still counts
                            // as handled.
                            flag = true;
                            // Library scanning stops as soon as all three kinds have been seen;
                            // until then, another library with the same prefix would add its own
                            // entry.
                            if (flag2 && flag3)
                            {
                                break;
                            }
                        }
                        else if (library2.Name.StartsWith("Blood Pressure Simulator"))
                        {
                            bool found = false;
                            foreach (StanPatDevice.Group group2 in library2.groups)
                            {
                                foreach (StanPatDevice.Set set3 in group2.Sets)
                                {
                                    foreach (StanPatDevice.SiteSound sound2 in set3.Sites)
                                    {
                                        // Same pattern as the Bionic library, looking for site
                                        // 0x5a instead.
                                        if (sound2.Site.SiteID != 0x5a)
                                        {
                                            continue;
                                        }
                                        StanPatDevice.StethoscopeSelection selection3 = new StanPatDevice.StethoscopeSelection();
                                        selection3.Name = library2.Name;
                                        StanPatDevice.StanPatSelection selection4 = new StanPatDevice.StanPatSelection();
                                        StanPatDevice.GroupSet set4 = new StanPatDevice.GroupSet();
                                        set4.Name = group2.Name;
                                        set4.SoundSet = set3;
                                        selection4.GroupSets.Add(set4);
                                        selection3.stanPatSelection = selection4;
                                        collection.Add(selection3);
                                        found = true;
                                        break;
                                    }
                                    if (found)
                                    {
                                        break;
                                    }
                                }
                                if (found)
                                {
                                    break;
                                }
                            }
                            flag3 = true;
                            if (flag2 && flag)
                            {
                                break;
                            }
                        }
                        else if (library2.Name.StartsWith("SimScope_" + "Bionic Hybrid Simulator"))
                        {
                            // heartSetFound and lungSetFound track which of the two sets graph
                            // already has; done ends the search in this library, and nextGroup
                            // leaves the current group early.
                            bool heartSetFound = false;
                            bool lungSetFound = false;
                            bool done = false;
                            foreach (StanPatDevice.Group group3 in library2.groups)
                            {
                                bool nextGroup = false;
                                foreach (StanPatDevice.Set set5 in group3.Sets)
                                {
                                    foreach (StanPatDevice.SiteSound sound3 in set5.Sites)
                                    {
                                        // The first sound at a heart site, IDs 1 to 4, adds its
                                        // whole set to graph, and the remaining sounds of that set
                                        // are not scanned by the outer loop.
                                        if (!heartSetFound && ((sound3.Site.SiteID == 1) || (sound3.Site.SiteID == 2) || (sound3.Site.SiteID == 3) || (sound3.Site.SiteID == 4)))
                                        {
                                            StanPatDevice.GroupSet set6 = new StanPatDevice.GroupSet();
                                            set6.Name = group3.Name;
                                            set6.SoundSet = set5;
                                            graph.GroupSets.Add(set6);
                                            heartSetFound = true;
                                            if (lungSetFound)
                                            {
                                                done = true;
                                                break;
                                            }
                                            // If the same set also holds a lung site, it serves
                                            // for both and the search ends; otherwise nextGroup
                                            // skips the remaining sets of this group. Example:
                                            // G1's S1 has sites 1 and 2 only, so S1 is added and
                                            // G1 is left; G2's S2 with sites 5 to 8 is added next,
                                            // and done is set.
                                            foreach (StanPatDevice.SiteSound current in set5.Sites)
                                            {
                                                if ((current.Site.SiteID == 5) || (current.Site.SiteID == 6) || (current.Site.SiteID == 7) || (current.Site.SiteID == 8))
                                                {
                                                    done = true;
                                                    break;
                                                }
                                            }
                                            if (!done)
                                            {
                                                nextGroup = true;
                                            }
                                            break;
                                        }
                                        // A lung site found first adds its set, and the scan goes
                                        // on through the rest of that set's sounds, where a later
                                        // heart site takes the heart branch above.
                                        if (!lungSetFound && ((sound3.Site.SiteID == 5) || (sound3.Site.SiteID == 6) || (sound3.Site.SiteID == 7) || (sound3.Site.SiteID == 8)))
                                        {
                                            StanPatDevice.GroupSet set7 = new StanPatDevice.GroupSet();
                                            set7.Name = group3.Name;
                                            set7.SoundSet = set5;
                                            graph.GroupSets.Add(set7);
                                            lungSetFound = true;
                                            if (heartSetFound)
                                            {
                                                done = true;
                                                break;
                                            }
                                        }
                                    }
                                    // Breaking the set loop here, and the group loop below on
                                    // done, lets done stop every level.
                                    if (done || nextGroup)
                                    {
                                        break;
                                    }
                                }
                                if (done)
                                {
                                    break;
                                }
                            }
                            // Marked handled even if one or both sets were not found; graph then
                            // holds only what was found.
                            flag2 = true;
                            if (flag && flag3)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // FileMode.Create truncates any older file. If serialization throws, the stream is
            // closed and the catch below reports the error.
            using System.IO.FileStream stream = new System.IO.FileStream(System.IO.Path.Combine(OutputFolder, "Sel.xml"), System.IO.FileMode.Create);
            // graph holds the heart and lung group sets picked from the SimScope library.
            new System.Xml.Serialization.XmlSerializer(typeof(StanPatDevice.StanPatSelection)).Serialize(stream, graph);
            stream.Close();
            using System.IO.FileStream stream2 = new System.IO.FileStream(System.IO.Path.Combine(OutputFolder, "SelDev.xml"), System.IO.FileMode.Create);
            // SelDev.xml gets one StethoscopeSelection per library match, each with a single group
            // set.
            new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeSelection>)).Serialize(stream2, collection);
            stream2.Close();
            return true;
        }
        catch (System.Exception exception)
        {
            // Any exception, including one from the file writes, lands here; report is set and a
            // message box is shown before false is returned.
            string text = string.Format("'SelectDefaultSounds()' in 'Form1' throws exception: {0}", exception.Message);
            report = text;
            System.Windows.Forms.MessageBox.Show(text, "SimScope");
            return false;
        }
    }

    /// <summary>
    /// Deletes every file in path that matches *.ext and appends a log to report: a Delete file
    /// line for each file, plus the message of any exception. Returns false after the first
    /// failure, and files after it are left in place.
    /// </summary>
    internal static bool DeleteFileType(string path, string ext, ref string report)
    {
        System.Text.StringBuilder builder;
        bool deleted = true;
        builder = new System.Text.StringBuilder();
        try
        {
            string[] files = System.IO.Directory.GetFiles(path, "*." + ext);
            int index = 0;
            while (index < files.Length)
            {
                string str = files[index];
                // Logged before the delete, so the failing file is the last one named before the
                // error text.
                builder.AppendFormat("Delete file: {0}\r\n", str);
                System.IO.File.Delete(str);
                index++;
            }
        }
        catch (System.Exception exception)
        {
            string message = string.Format("'DeleteFileType()' in 'Form1' throws exception: {0}\r\n", exception.Message);
            builder.Append(message);
            System.Windows.Forms.MessageBox.Show(message, "SimScope");
            deleted = false;
        }
        // Appends instead of replacing, so the caller's earlier report text is kept.
        report += builder;
        return deleted;
    }

    /// <summary>
    /// Picks the ECG sound to use with the selected heart sound. ECG sounds (site 0x5f) with a
    /// positive ECGFileLength are gathered from all selections, and the site 1 sound gives
    /// minPeriod. The result is the longest ECG sound whose length is strictly below minPeriod;
    /// each failure shows a message box and returns null.
    /// </summary>
    internal static StanPatDevice.SiteSound FindECGFile(System.Collections.ObjectModel.Collection<StanPatDevice.StethoscopeSelection> other, System.Collections.ObjectModel.Collection<StanPatDevice.DeviceID> devIDs, string pathSel)
    {
        StanPatDevice.SiteSound item;
        StanPatDevice.SiteSound[] soundArray;
        int i;
        int minPeriod = 0;
        int index = 0;
        string heartFileName = null;
        System.Collections.Generic.List<StanPatDevice.SiteSound> list = new System.Collections.Generic.List<StanPatDevice.SiteSound>();
        foreach (StanPatDevice.StethoscopeSelection selection in other)
        {
            foreach (StanPatDevice.GroupSet set in selection.stanPatSelection.GroupSets)
            {
                foreach (StanPatDevice.SiteSound sound2 in set.SoundSet.Sites)
                {
                    // An ECG length of -1, or any other non-positive value, ends the whole search
                    // at once instead of skipping that sound.
                    if (sound2.Site.SiteID == 0x5f)
                    {
                        if (sound2.ECGFileLength > 0)
                        {
                            list.Add(sound2);
                        }
                        else if (sound2.ECGFileLength == -1)
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Failed parsing ECG file duration", new object[0]), "SimScope");
                            return null;
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Could not find ECG duration", new object[0]), "SimScope");
                            return null;
                        }
                        continue;
                    }
                    if (sound2.Site.SiteID == 1)
                    {
                        // With several site 1 sounds, each one is checked, and the last one's
                        // minPeriod and file name are used.
                        minPeriod = sound2.MinPeriod;
                        if (minPeriod == 0)
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format(string.Format("Could not find minimum period for selected Heart Sound ({0})\r\n", System.IO.Path.GetFileName(sound2.LongFileName)), new object[0]), "SimScope");
                            return null;
                        }
                        heartFileName = sound2.FileName;
                        // minPeriod must lie between 100 and 10000 (0x2710) inclusive; zero was
                        // already rejected with its own message.
                        if ((minPeriod < 100) || (minPeriod > 0x2710))
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format(string.Format("Invalid minimum period ({1}) for selected Heart Sound ({0})\r\n", System.IO.Path.GetFileName(sound2.LongFileName), minPeriod), new object[0]), "SimScope");
                            return null;
                        }
                    }
                }
            }
        }
        // Still zero means no site 1 sound was in any selection.
        if (minPeriod == 0)
        {
            System.Windows.Forms.MessageBox.Show(string.Format("Please select a Heart Scenario\r\n", new object[0]), "SimScope");
            return null;
        }
        if (list.Count == 0)
        {
            System.Windows.Forms.MessageBox.Show(string.Format("Could not find any ECG duration", new object[0]), "SimScope");
            return null;
        }
        // A bubble sort orders the sounds from longest to shortest ECG length, repeating passes
        // until one makes no swap.
        soundArray = list.ToArray();
        if (soundArray.Length > 1)
        {
            bool swapped;
            do
            {
                swapped = false;
                for (i = 0; i < (soundArray.Length - 1); i++)
                {
                    if (soundArray[i].ECGFileLength < soundArray[i + 1].ECGFileLength)
                    {
                        item = soundArray[i];
                        soundArray[i] = soundArray[i + 1];
                        soundArray[i + 1] = item;
                        swapped = true;
                    }
                }
            }
            while (swapped);
        }
        // The first length below minPeriod in this order is the largest one that fits. Example:
        // lengths 300, 200 and 100 with minPeriod 250 give 200; with minPeriod 100, no length
        // fits, and index ends at the array length.
        for (index = 0; index < soundArray.Length; index++)
        {
            if (minPeriod > soundArray[index].ECGFileLength)
            {
                break;
            }
        }
        if (index == soundArray.Length)
        {
            System.Windows.Forms.MessageBox.Show(string.Format("Could not find ECG file to work with the selected Heart sound ({0})", minPeriod), "SimScope");
            return null;
        }
        // {3} is the heart file name and {2} the minimum period, matching the order of the
        // argument array.
        t1.Form1.AppendText(string.Format("\nSelected ECG file: {0}\nWhich has a length of: {1}\nFor heart sound {3}\nWhich has a minimum period of: {2}\n", new object[] { soundArray[index].FileName, soundArray[index].ECGFileLength, minPeriod, heartFileName }));
        return soundArray[index];
    }

    /// <summary>
    /// Walks the whole control tree and gives each ComboBoxAdv a fixed, larger text box height and
    /// list item height. The type test is exact, so controls of classes derived from ComboBoxAdv
    /// are left unchanged, though their children are still searched.
    /// </summary>
    internal static void AdjustComboBoxForTouchRecursive(System.Windows.Forms.Control.ControlCollection controls)
    {
        foreach (System.Windows.Forms.Control control in controls)
        {
            if (control.GetType() == typeof(Syncfusion.Windows.Forms.Tools.ComboBoxAdv))
            {
                ((Syncfusion.Windows.Forms.Tools.ComboBoxAdv)control).TextBoxHeight = 0x37;
                ((Syncfusion.Windows.Forms.Tools.ComboBoxAdv)control).ListBox.ItemHeight = 0x37;
            }
            if (control.HasChildren)
            {
                AdjustComboBoxForTouchRecursive(control.Controls);
            }
        }
    }

    /// <summary>
    /// Handles one line of name=value settings text: if the line starts with name, the text after
    /// the first '=' goes into the box and is also kept in Tag, and true is returned. StartsWith is
    /// a prefix test, so a name of Port also matches Port2=5. With no '=', IndexOf gives -1 and the
    /// whole line is used. A null line or name throws inside the try and gives false.
    /// </summary>
    internal static bool txtFill(string name, TextBoxTouchControl.TextBoxTouch txt, string line)
    {
        try
        {
            if (line.StartsWith(name))
            {
                txt.Text = line.Substring(line.IndexOf('=') + 1);
                // Tag holds the value as loaded, apart from any later edit to Text.
                txt.Tag = txt.Text;
                return true;
            }
            return false;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Works like txtFill, but stores the parsed integer in the combo box's Tag. Tag is cleared
    /// first, so a matching line with a non-numeric value returns true with Tag null; a false
    /// result means the line did not match.
    /// </summary>
    internal static bool cbGetValue(string name, Syncfusion.Windows.Forms.Tools.ComboBoxAdv cb, string line)
    {
        try
        {
            if (line.StartsWith(name))
            {
                cb.Tag = null;
                int result = 0;
                if (int.TryParse(line.Substring(line.IndexOf('=') + 1), out result))
                {
                    cb.Tag = result;
                }
                return true;
            }
            return false;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Works like cbGetValue and also selects the parsed index in the combo box. If setting
    /// SelectedIndex throws, the catch returns false and Tag stays null; a non-numeric value
    /// returns true without changing the selection.
    /// </summary>
    internal static bool cbSelection(string name, Syncfusion.Windows.Forms.Tools.ComboBoxAdv cb, string line)
    {
        try
        {
            if (line.StartsWith(name))
            {
                cb.Tag = null;
                int index = 0;
                if (int.TryParse(line.Substring(line.IndexOf('=') + 1), out index))
                {
                    ((Syncfusion.Windows.Forms.Tools.ComboBoxBaseDataBound)cb).SelectedIndex = index;
                    cb.Tag = index;
                }
                return true;
            }
            return false;
        }
        catch (System.Exception)
        {
            return false;
        }
    }
}
