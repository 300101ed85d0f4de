/*
 * Checks SimScope stethoscope libraries, saves device selections and restores device files for the
 * main form. A heart sound is measured by converting its WAV into a temp.ecp file in the same
 * folder and taking the smallest 16-bit value, divided by 8 with rounding, as its minimum period.
 * Validation then requires each ECG set of the Bionic Hybrid Simulator library to hold an ECG file
 * shorter than that period. SavePlaylist either rewrites Sel.xml and SelDev.xml, keeping the
 * previous copies as .bck, or saves and deletes custom scenarios under Scenarios; in the first
 * case it then loads Dev.xml and SimScope.xml to build the playlist. A worker thread waits for the
 * selected device to mount and then restores a fixed set of files from a zip whose name starts
 * with the device serial number.
 */
#pragma warning disable 1591

namespace t1
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.Packaging;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Encryption;
    using Microsoft.Win32;
    using SimpleWifi;
    using StanPatDevice;
    using StanPatDevices;

    /// <summary>
    /// Main form of the application.
    /// </summary>
    public partial class Form1 : System.Windows.Forms.Form
    {
        /*******************************************************************************/
        /// <summary>
        /// Add minimum sound period to Heartsounds in the SimScope Library passed as parameter.
        /// </summary>
        /// <param name="deviceLibrary">the library to be written</param>
        /// <returns>error/warning of success</returns>
        public static string AddMinPeriodToHeartLibrary(Collection<StethoscopeLibrary> deviceLibrary)
        {
            // Collects one line for each sound whose period could not be measured. If an exception
            // occurs, these lines are returned with the exception message added after them.
            StringBuilder sb = new StringBuilder();

            try
            {
                foreach (StethoscopeLibrary library in deviceLibrary)
                {
                    // Only the first library whose name starts with SimScope is processed. The
                    // method returns inside this branch, so any later SimScope libraries are never
                    // visited.
                    if (library.Name.StartsWith("SimScope"))
                    {
                        foreach (Group group in library.groups)
                        {
                            foreach (Set set in group.Sets)
                            {
                                foreach (SiteSound ss in set.Sites)
                                {
                                    // Only sites 1 to 4 get a minimum period. Sounds at every
                                    // other site keep whatever MinPeriod they already had.
                                    if ((ss.Site.SiteID == 1) || (ss.Site.SiteID == 2) || (ss.Site.SiteID == 3) || (ss.Site.SiteID == 4)) 
                                    {
                                        // The WAV is always looked up in the SimScope_Bionic
                                        // Hybrid Simulator source folder under the documents path,
                                        // whatever the library's full name is.
                                        string fn = Path.Combine(StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath,
                                            @"Devices",
                                            string.Format("{0}_{1}", "SimScope", "Bionic Hybrid Simulator"),
                                            "Source Files",
                                            ss.LongFileName
                                        );

                                        // Negative results are codes from the helpers below: -1
                                        // when reading the converted file fails, -2 when it holds
                                        // no values, -3 when the conversion fails.
                                        int minPeriod = GetMinPeriodHeartWAVFile(fn);

                                        // The value is stored even when it is an error code, so a
                                        // sound that failed ends up with a negative MinPeriod.
                                        ss.MinPeriod = minPeriod;

                                        // Zero also counts as a failure here. Zero comes from a
                                        // smallest stored value between -11 and 3, because (value
                                        // + 4) / 8 truncates toward zero.
                                        if (minPeriod < 1)
                                            sb.AppendLine(string.Format("Could not calculate minimum period in file: {0}\r\n", fn));

                                    }
                                
                                } // end for (each site)

                            } // end for (each set)

                        } // end for (each group)

                        // An empty string means every sound at sites 1 to 4 in that library was
                        // measured.
                        return sb.ToString();

                    } // end if (library is a SimScope)

                } // end for (each library)

                // Reached only when no library name starts with SimScope, which includes an empty
                // collection.
                return string.Format("Could not find SimScope library\r\n", new object[0]);
            }
            catch (System.Exception ex)
            {
                // The exception message is added as it is; braces in it are not format items.
                sb.Append(ex.Message);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Validates Library passed as parameter for compliance with SimScope's validation requirements
        /// </summary>
        /// <param name="deviceLibrary">The Library to be validated</param>
        /// <returns>error/warning messages on the Library</returns>
        public static string ValidateLibrary(Collection<StethoscopeLibrary> deviceLibrary)
        {
            try
            {
                // Libraries are matched by exact name. If a name occurs twice, the later library
                // replaces the earlier one.
                StethoscopeLibrary bionicHybridSimulatorLibrary = null;
                StethoscopeLibrary simScopeLibrary = null;
                StringBuilder stethLibStateMessage = new StringBuilder();
                string stethLibMessage = null;

                foreach (StethoscopeLibrary library in deviceLibrary)
                {
                    if (library.Name == "SimScope_Bionic Hybrid Simulator")
                    {
                        simScopeLibrary = library;
                    }
                    else if (library.Name == "Bionic Hybrid Simulator")
                    {
                        bionicHybridSimulatorLibrary = library;
                    }
                }

                // Both libraries must be present before anything is validated. If only one is
                // present, the result names the missing one. If neither is present, an empty
                // string comes back, which reads as no messages.
                if (bionicHybridSimulatorLibrary != null)
                {
                    if (simScopeLibrary == null)
                    {
                        return string.Format("Could not find SimScope_Bionic Hybrid Simulator library\r\n", new object[0]);
                    }
                }
                else if (simScopeLibrary != null)
                {
                    return string.Format("Could not find Bionic Hybrid Simulator library\r\n", new object[0]);
                }
                else
                {
                    return stethLibStateMessage.ToString();
                }

                // Lung sounds are checked first and heart sounds second. Each non-empty result
                // becomes its own block of lines in the output.
                stethLibMessage = Module1.ValidateSimScopeLungLibrary(simScopeLibrary);

                if (stethLibMessage.Length > 0)
                    stethLibStateMessage.AppendLine(stethLibMessage);

                stethLibMessage = ValidateSimScopeHeartLibrary(simScopeLibrary, deviceLibrary);

                if (stethLibMessage.Length > 0)
                    stethLibStateMessage.AppendLine(stethLibMessage);

                return stethLibStateMessage.ToString();
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from the validators, replaces all messages gathered
                // so far with its own text.
                return ex.Message;
            }
        }

        /// <summary>
        /// Validates Library located at path passed as parameter for compliance with SimScope's validation requirements
        /// </summary>
        /// <param name="pathLibrary">the path of the Library to be validated</param>
        /// <returns>error/warning messages on the Library</returns>
        public static string ValidateLibrary(string pathLibrary)
        {
            try
            {
                if (File.Exists(pathLibrary))
                {
                    using FileStream stream = new FileStream(pathLibrary, FileMode.Open);
                    // The file must hold an XML-serialized Collection<StethoscopeLibrary>.
                    // Malformed content throws, and the exception message is returned as the
                    // result.
                    Collection<StethoscopeLibrary> deviceLibrary = (Collection<StethoscopeLibrary>)new XmlSerializer(typeof(Collection<StethoscopeLibrary>)).Deserialize(stream);
                    stream.Close();
                    return ValidateLibrary(deviceLibrary);
                }
                // A missing file is reported as a message rather than an exception, so callers
                // always get a string back.
                return string.Format("Could not find Library: {0}\r\n", new object[] { pathLibrary });
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Validate a HeartSound regarding minimum period and compatible ECG
        /// </summary>
        /// <param name="deviceLibrary">the library containing the HeartSound</param>
        /// <param name="siteSound">the HeartSound</param>
        /// <param name="heartCondition">A comment to include in the messages</param>
        /// <returns>error/warning messages about the HeartSound</returns>
        public static string ValidateSimScopeHeartSound(Collection<StethoscopeLibrary> deviceLibrary, SiteSound siteSound, string heartCondition)
        {
            StringBuilder sb = new StringBuilder();

            // Uses the same SimScope_Bionic Hybrid Simulator source folder as
            // AddMinPeriodToHeartLibrary.
            string fn = Path.Combine(StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath,
                @"Devices",
                string.Format("{0}_{1}", "SimScope", "Bionic Hybrid Simulator"),
                "Source Files",
                siteSound.LongFileName
            );

            // The sound is compared with ECG files only when its minimum period is positive.
            // Otherwise a single message names the file.
            int periodMin = GetMinPeriodHeartWAVFile(fn) ;

            if (periodMin > 0)
            {
                StethoscopeLibrary library = null;

                try
                {
                    // The first library named exactly Bionic Hybrid Simulator is the one checked.
                    foreach (StethoscopeLibrary library2 in deviceLibrary)
                    {
                        if (library2.Name == "Bionic Hybrid Simulator")
                        {
                            library = library2;
                            break;
                        }
                    }

                    if (library == null)
                    {
                        sb.AppendLine(string.Format("Could not find {0} data\r\n",
                            "Bionic Hybrid Simulator"
                        ));
                        return sb.ToString();
                    }

                    // Every group other than ECG gets a warning line. ECG groups skip that line
                    // through the continue at the end of their branch.
                    foreach (Group group in library.groups)
                    {
                        if (group.Name == "ECG")
                        {
                            foreach (Set set in group.Sets)
                            {
                                // A set passes when at least one of its site-95 entries has a
                                // positive ECG length shorter than the period. Example: with a
                                // period of 800, ECG lengths 900 and 750 pass because of 750.
                                // Lengths 900 and 800 fail, since an equal length is not shorter.
                                bool found = false;

                                foreach (SiteSound ss in set.Sites)
                                {
                                    // Each entry at a site other than 95 is reported once. It does
                                    // not stop the set from passing through another entry.
                                    if (ss.Site.SiteID != 95)
                                    {
                                        sb.AppendLine(string.Format(
                                            "Found for {1} other sites than ECG (95) in Dev.xml: {0}\r\n",
                                             ss.Site.SiteID,
                                            "Bionic Hybrid Simulator"
                                        ));
                                    }
                                    else if (ss.ECGFileLength > 0)
                                    {
                                        if (ss.ECGFileLength < periodMin)
                                            found = true;
                                    }
                                }
                                // Adds one message for each failing set, naming the condition, the
                                // sound's site, the set and the period.
                                if (!found)
                                {
                                    sb.AppendLine(string.Format(
                                        "Could not find appropriate ECG file (Length < {3} ms) for: {0} @ {1} site\r\nFor ECG condition: {2}\r\n",
                                         heartCondition,
                                         siteSound.Site.Name,
                                         set.Name,
                                         periodMin
                                    ));
                                }
                            }
                            // Skips the non-ECG warning below, which is meant only for other
                            // groups.
                            continue;
                        }

                        sb.AppendLine(string.Format(
                            "Found for {1} other group than ECG: {0}\r\n",
                             group.Name,
                             "Bionic Hybrid Simulator"
                        ));
                    }
                }
                catch (System.Exception exc)
                {
                    // An exception keeps the messages gathered so far and adds its own text.
                    sb.Append(exc.Message);
                    return sb.ToString();
                }
            }
            else
                sb.AppendLine(string.Format(
                    "Could not calculate minimum period in file: {0}\r\n",
                    fn
                ));

            return sb.ToString();
        }

        /// <summary>
        /// Returns the smallest signed 16-bit value in the file divided by 8, rounded half up for
        /// positive values. It returns -2 if no value was read and -1 on any error. Example: a
        /// smallest value of 1003 gives (1003 + 4) / 8 = 125, and 1004 gives 126.
        /// </summary>
        public static int GetMinPeriodHeartECPFile(string fn)
        {
            try
            {
                // Int32.MaxValue marks that no value has been read yet. No Int16 can reach it, so
                // it cannot be confused with real data.
                int periodMin = System.Int32.MaxValue;

                using BinaryReader fileStream = new BinaryReader(File.Open(fn, FileMode.Open));

                // Values are read two bytes at a time until two bytes remain, so the last two
                // bytes never count. A 2-byte file reads nothing and gives -2. A file of odd
                // length, or shorter than 2 bytes, never reaches the stop position; the read past
                // the end throws and the method returns -1.
                while (fileStream.BaseStream.Position != fileStream.BaseStream.Length - 2)
                {
                    int temp = fileStream.ReadInt16();

                    periodMin = (temp < periodMin ? temp : periodMin);
                }

                fileStream.Close();

                // -2 tells an empty read apart from -1, which means an I/O failure.
                return (periodMin == Int32.MaxValue) ? -2 : (periodMin + 4) / 8;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        public static int GetMinPeriodHeartWAVFile(string fn)
        {
            // Every sound in a folder is converted to the same temp.ecp name next to it.
            string ecpFileName = Path.Combine(Path.GetDirectoryName(fn), "temp.ecp");

            // A null result from the conversion is taken as success, and only then is temp.ecp
            // measured. Any other result gives -3.
            if (XTEAEncryption.CreatePLSAndECPFiles(fn, ecpFileName) == null)
                return GetMinPeriodHeartECPFile(ecpFileName);
            else
                return -3;
        }

        /************************************************************************************/
        /// <summary>
        /// PlayList stored in WiFi module for automatic update of SimScope
        /// </summary>
        /// <param name="path">Not used</param>
        /// <returns>valid/invalid result</returns>
        public static bool CreateWiFiPlaylist(string path)
        {
            // The path argument is ignored. The playlist is built for the currently selected
            // device.
            return CreateWiFiPlaylist(StanPatDevices.StanPatDevicesClass.SelectedStanPat);
        }

        /// <summary>
        /// Builds a one-line summary of the selected group and sound-set names from the device
        /// files in path and stores it in Form1.form1.SessionDataLogPlayList. On any error it shows
        /// a message box and returns false.
        /// </summary>
        public static bool CreateSessionDataLogPlaylist(string path)
        {
            FileStream fileStream = null;
            try
            {
                // Sel.xml is required. Opening it throws when the file is missing, which ends in
                // the catch block.
                fileStream = new FileStream(Path.Combine(path, "Sel.xml"), FileMode.Open);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(StanPatDevice.StanPatSelection));
                StanPatDevice.StanPatSelection stanPatSelection = (StanPatDevice.StanPatSelection)xmlSerializer.Deserialize(fileStream);
                fileStream.Close();
                Collection<StanPatDevice.StethoscopeSelection> selection = new Collection<StanPatDevice.StethoscopeSelection>();
                // SelDev.xml is optional. Without it, only the SimScope entry is listed.
                if (File.Exists(Path.Combine(path, "SelDev.xml")))
                {
                    fileStream = new FileStream(Path.Combine(path, "SelDev.xml"), FileMode.Open);
                    xmlSerializer = new XmlSerializer(typeof(Collection<StethoscopeSelection>));
                    selection = (Collection<StanPatDevice.StethoscopeSelection>)xmlSerializer.Deserialize(fileStream);
                    fileStream.Close();
                }
                // The text starts with a space, and every pair ends with " ; ". Example: groups A
                // and C with sets B and D give " A : B ; C : D ; ".
                StringBuilder sbPlayList = new StringBuilder(" ");
                StethoscopeSelection stethoscopeSelection = new StethoscopeSelection();
                stethoscopeSelection.stanPatSelection = stanPatSelection;
                stethoscopeSelection.Name = "SimScope";
                // The SimScope selection from Sel.xml is added last, so it is listed after the
                // entries read from SelDev.xml.
                selection.Add(stethoscopeSelection);
                Collection<DeviceID> deviceIDs = new Collection<DeviceID>();
                // DevID.xml has to exist because the open fails otherwise, but the device IDs
                // it holds are not used to build the playlist.
                fileStream = new FileStream(Path.Combine(path, @"DevID.xml"), FileMode.Open);
                xmlSerializer = new XmlSerializer(typeof(Collection<DeviceID>));
                deviceIDs = (Collection<DeviceID>)xmlSerializer.Deserialize(fileStream);
                fileStream.Close();
                foreach (StethoscopeSelection steth in selection)
                {
                    foreach (GroupSet group in steth.stanPatSelection.GroupSets)
                    {
                        sbPlayList.Append(string.Format("{0} : {1} ; ", group.Name, group.SoundSet.Name));
                    }
                }
            
                // Only a run that reaches this line changes the stored playlist text. A failure
                // leaves the previous value in place.
                Form1.form1.SessionDataLogPlayList = sbPlayList.ToString();
            }
            catch (System.Exception ex)
            {
                // Closes whichever file was open when the exception happened.
                fileStream?.Close();
                MessageBox.Show(string.Format("'CreateSessionDataLogPlaylist()' in 'Form1' throws exception: {0}", ex.Message), "SimScope");
                return false;
            }

            return true;
        }

        /*************************************************************************************/
        /// <summary>
        /// Save the selection of the given StanPatDevice (using the path that it contains) and the latest playlist to the file system. When the config parameter is NULL the selection is saved (or deleted) as a custom scenario.
        /// </summary>
        /// <param name="sp">original StanPatDevice</param>
        /// <param name="stanPatConfigParameter">StanPatConfigParameter containing desired playlist</param>
        /// <returns>valid/invalid flag</returns>
        public static bool SavePlaylist(StanPatDevice.StanPatDeviceClass sp, StanPatDevice.StanPatConfigParameter stanPatConfigParameter)
        {
            // Stays true unless CreatePlaylist reports a failure. Every other failure returns
            // false directly.
            bool _result =  true;
            string customScenarioPath = null;

            try
            {
                // A null config means custom-scenario mode: the named scenario file is either
                // deleted or saved below. In this mode Sel.xml and SelDev.xml are left untouched.
                if (stanPatConfigParameter == null)
                {
                    if (sp.CustomScenarioDeleteOperation == true)
                    {
                        customScenarioPath = Path.Combine(sp.DevicePath, @"Scenarios", sp.CustomScenario + ".xml");

                        if (File.Exists(customScenarioPath) == false)
                        {
                            MessageBox.Show("A Scenario with this name doesn't exist.",
                                "SimScope",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);

                            return false;
                        }

                        File.Delete(customScenarioPath);

                        // Refreshes the scenario list from the folder so the deleted scenario
                        // disappears. Nothing else is written in delete mode.
                        sp.CustomScenarios = Directory.GetFiles(Path.Combine(sp.DevicePath, @"Scenarios"), "*.xml");

                        return true;
                    }
                    else
                    {
                        // An empty or null scenario name stops the save with a message. Otherwise
                        // the Scenarios folder is created on demand, so the first save works.
                        if ((sp.CustomScenario != null) && (sp.CustomScenario != ""))
                        {
                            customScenarioPath = Path.Combine(sp.DevicePath, @"Scenarios");
                            if (!Directory.Exists(customScenarioPath))
                            {
                                Directory.CreateDirectory(customScenarioPath);
                            }
                            customScenarioPath = Path.Combine(customScenarioPath, sp.CustomScenario + ".xml");

                            // Asks before overwriting, with No as the default button. An existing
                            // scenario is kept unless the user picks Yes.
                            if ((File.Exists(customScenarioPath) == true) &&
                                (MessageBox.Show("A Scenario with this name already exist. Do you want to overwrite it?",
                                    "SimScope",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question,
                                    MessageBoxDefaultButton.Button2) == DialogResult.No)
                            )
                            {
                                return false;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Scenario name is empty",
                                "SimScope",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);

                            return false;
                        }
                    }
                }

                string stethLibStateMessage = new StringBuilder().ToString();

                StanPatDevice.StanPatSelection simScopeSelection = new StanPatDevice.StanPatSelection();
                Collection<StanPatDevice.StethoscopeSelection> noSimScopeSel = new Collection<StanPatDevice.StethoscopeSelection>();
                Collection<StanPatDevice.StethoscopeSelection> allSel = new Collection<StanPatDevice.StethoscopeSelection>();

                // Every stethoscope goes into allSel. A stethoscope whose name starts with
                // SimScope sets simScopeSelection, and if several do, the last one wins. All
                // others go into noSimScopeSel.
                foreach (StanPatDevice.Stethoscope steth in sp.Stethoscopes)
                {
                    StanPatDevice.StethoscopeSelection stethSel = new StanPatDevice.StethoscopeSelection();

                    stethSel.Name = steth.Name;
                    stethSel.stanPatSelection = steth.Selection;

                    allSel.Add(stethSel);

                    if (steth.Name.StartsWith("SimScope") == true)
                    {
                        simScopeSelection = steth.Selection;
                    }
                    else
                    {
                        noSimScopeSel.Add(stethSel);
                    }
                }

                if (stethLibStateMessage.Length != 0)
                {
                    UpdateStatus(string.Format("Old selection was not replaced by new selection because:{0}", stethLibStateMessage.ToString()));
                    return false;
                }

                XmlSerializer xmlSerializer;
                FileStream fileStream;

                // Writing Sel.xml happens only when a config is given. A null config writes only
                // the scenario file further down.
                if ((simScopeSelection != null) && (stanPatConfigParameter != null))
                {
                    #region Save SimScopeSelection //------------------------------
                    // The old .bck is deleted first because File.Copy without overwrite throws
                    // when the target exists. The current Sel.xml then becomes the new .bck before
                    // it is rewritten.
                    string OldSelFile = Path.ChangeExtension(Path.Combine(sp.DevicePath, "Sel.xml"), "bck");
                    if (File.Exists(OldSelFile))
                    {
                        File.Delete(OldSelFile);
                    }
                    OldSelFile = Path.Combine(sp.DevicePath, "Sel.xml");
                    if (File.Exists(OldSelFile))
                    {
                        File.Copy(OldSelFile, Path.ChangeExtension(OldSelFile, "bck"));
                    }

                    // FileMode.Create truncates any existing file before the selection is
                    // serialized into it.
                    fileStream = new FileStream(Path.Combine(sp.DevicePath, "Sel.xml"), FileMode.Create);
                    xmlSerializer = new XmlSerializer(typeof(StanPatDevice.StanPatSelection));
                    xmlSerializer.Serialize(fileStream, simScopeSelection);

                    fileStream.Close();
                    #endregion ------------------------------------------------------------
                }
                // noSimScopeSel is created above and never set to null. When a config is given,
                // SelDev.xml is therefore written even if no other stethoscope exists.
                if ((noSimScopeSel != null) && (stanPatConfigParameter != null))
                {
                    #region Save DevSelection
                    // Same backup order as for Sel.xml: delete the old .bck, copy the current file
                    // to .bck, then rewrite it.
                    string OldSelFile = Path.ChangeExtension(Path.Combine(sp.DevicePath, "SelDev.xml"), "bck");
                    if (File.Exists(OldSelFile))
                    {
                        File.Delete(OldSelFile);
                    }
                    OldSelFile = Path.Combine(sp.DevicePath, "SelDev.xml");
                    if (File.Exists(OldSelFile))
                    {
                        File.Copy(OldSelFile, Path.ChangeExtension(OldSelFile, "bck"));
                    }

                    fileStream = new FileStream(Path.Combine(sp.DevicePath, "SelDev.xml"), FileMode.Create);
                    xmlSerializer = new XmlSerializer(typeof(Collection<StanPatDevice.StethoscopeSelection>));
                    xmlSerializer.Serialize(fileStream, noSimScopeSel);

                    fileStream.Close();

                    #endregion ------------------------------------------------------------
                }
                // customScenarioPath is already set here, because a null config reaches this point
                // only after the save branch has passed its name and overwrite checks.
                if (stanPatConfigParameter == null)
                {
                    #region Save sp.Stethoscopes
                    // The scenario file holds every stethoscope's selection, SimScope included, in
                    // the same format used for SelDev.xml.
                    fileStream = new FileStream(customScenarioPath, FileMode.Create);
                    xmlSerializer = new XmlSerializer(typeof(Collection<StanPatDevice.StethoscopeSelection>));
                    xmlSerializer.Serialize(fileStream, allSel);
                    fileStream.Close();
                    #endregion ------------------------------------------------------------
                }

                #region Get Library
                // The library starts empty, so a missing Dev.xml still lets the playlist be built
                // from SimScope.xml alone.
                Collection<StanPatDevice.StethoscopeLibrary> deviceLibrary = new Collection<StanPatDevice.StethoscopeLibrary>();
                StanPatDevice.StethoscopeLibrary SimScopeDevice = null;

                if (File.Exists(Path.Combine(sp.DevicePath, "Dev.xml")))
                {
                    fileStream = new FileStream(Path.Combine(sp.DevicePath, "Dev.xml"), FileMode.Open);
                    xmlSerializer = new XmlSerializer(typeof(Collection<StanPatDevice.StethoscopeLibrary>));
                    deviceLibrary = (Collection<StanPatDevice.StethoscopeLibrary>)xmlSerializer.Deserialize(fileStream);
                    fileStream.Close();
                }

                // SimScope.xml holds only groups. They are wrapped in a library named SimScope and
                // added after the Dev.xml libraries.
                if (File.Exists(Path.Combine(sp.DevicePath, "SimScope.xml")))
                {
                    SimScopeDevice = new StanPatDevice.StethoscopeLibrary();
                    SimScopeDevice.Name = "SimScope";
                    fileStream = new FileStream(Path.Combine(sp.DevicePath, "SimScope.xml"), FileMode.Open);
                    xmlSerializer = new XmlSerializer(typeof(Collection<StanPatDevice.Group>));
                    SimScopeDevice.groups = (Collection<StanPatDevice.Group>)xmlSerializer.Deserialize(fileStream);
                    fileStream.Close();

                    deviceLibrary.Add(SimScopeDevice);
                }

                #endregion ------------------------------------------------------------

                if (stanPatConfigParameter != null)
                {
                    // In WiFi mode no playlist is built here and _result stays true. Custom
                    // volumes are saved in either mode.
                    if (stanPatConfigParameter.WiFiMode == false)
                    {
                        // The device path is passed for all three path arguments, together with
                        // the device hardware ID.
                        _result = CreatePlaylist(sp.DevicePath,
                                            sp.DevicePath,
                                            sp.DevicePath,
                                            deviceLibrary,
                                            stanPatConfigParameter.LockSiteVerification,
                                            stanPatConfigParameter.PlayMode,
                                            sp.GetHardwareID());
                    }

                    SaveCustomVolume();
                }
                else
                {
                    // Refreshes the scenario list so a newly saved scenario appears.
                    sp.CustomScenarios = Directory.GetFiles(Path.Combine(sp.DevicePath, @"Scenarios"), "*.xml");
                }

                return _result;
            }
            catch (System.Exception ex)
            {
                // Any exception ends with a status line and false. Files written before the
                // exception stay as they were written.
                UpdateStatus(string.Format("SavePlaylist(,) throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Save the validated selection as a playlist for the selected SimScope
        /// </summary>
        /// <param name="stanPatConfigParameter">selection</param>
        /// <returns>valid/invalid flag</returns>
        public static bool SavePlaylist(StanPatDevice.StanPatConfigParameter stanPatConfigParameter)
        {
            // Works on the currently selected device.
            return SavePlaylist(StanPatDevices.StanPatDevicesClass.SelectedStanPat, stanPatConfigParameter);
        }
        /************************************************************************************/

        /// <summary>
        /// Create the source files folder and its library management file
        /// </summary>
        public void CreateDefaultFoldersAndFiles()
        {
            // Stays null unless the source folder had to be created.
            Collection<StanPatDevice.Group> emptyGroups = null;

            try
            {
                FileStream fileStream;
                XmlSerializer serializer;

                // Creation happens only when the folder is missing. If the folder exists but
                // SimScope.xml is gone, no file is made.
                if (Directory.Exists(Form1.UserSettings.sourceFilesPath) == false)
                {
                    Directory.CreateDirectory(Form1.UserSettings.sourceFilesPath);

                    emptyGroups = new Collection<StanPatDevice.Group>();

                    fileStream = new FileStream(Path.Combine(Form1.UserSettings.sourceFilesPath, "SimScope.xml"), FileMode.Create);
                    serializer = new XmlSerializer(typeof(Collection<StanPatDevice.Group>));

                    // The file holds an empty group collection, the same type SavePlaylist reads
                    // from SimScope.xml.
                    serializer.Serialize(fileStream, emptyGroups);
                    fileStream.Close();
                }
            }
            catch (System.Exception exc)
            {
                // The error is only shown to the user; the method has no return value to report
                // it.
                MessageBox.Show(string.Format("CreateDefaultFoldersAndFiles throws exception: {0}", exc.Message), "SimScope");
            }
        }

        /*************************************************************************************/
        /// <summary>
        /// Thread proc to restore files from the device zip file that may be shipped in an SD Card root folder
        /// </summary>
        public static void WaitSDCardMountRestoreFilesThreadProc()
        {
            string[] fs = null;
            string sZip = null;
            Package p = null;
            PackagePartCollection pc = null;
            Stream s = null;
            string fn = null;
            byte[] content = null;

            try
            {
                // The thread sleeps before each check, so at least 500 ms pass. The loop ends only
                // when the selected device reports Mounted.
                do
                {
                    Thread.Sleep(500);
                } while (StanPatDevices.StanPatDevicesClass.SelectedStanPat.Mounted == false);

                // Only zip files directly inside the device folder are considered.
                fs = Directory.GetFiles(StanPatDevices.StanPatDevicesClass.SelectedStanPat.DevicePath, "*.zip");

                // The first zip whose file name starts with the device serial number is chosen.
                // sZip is reset after each file that does not match, so it is null when none
                // matches.
                foreach (string f in fs)
                {
                    sZip = f;

                    if (Path.GetFileName(sZip).StartsWith(StanPatDevices.StanPatDevicesClass.SelectedStanPat.FWConfig.SerialNumber))
                    {
                        break;
                    }
                    sZip = null;
                }

                if (sZip == null)
                {
                    MessageBox.Show(string.Format("Could not find device zip file on SD Card"));
                    return;
                }

                // Nothing is restored unless the user presses OK.
                if (MessageBox.Show(string.Format("Found {0}. Do you want to restore it?", Path.GetFileName(sZip)), "SimScope", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                        AppendText("Recoverying Files From zip file\r");
                        UpdateStatus("Recoverying Files From zip file\r");
                        // The package is closed in the finally block below.
                        p = Package.Open(sZip, FileMode.Open, FileAccess.Read);
                        pc = p.GetParts();

                        foreach (PackagePart part in pc)
                        {
                            s = part.GetStream();
                            // Part URIs start with a slash, which is removed here. A part inside a
                            // folder keeps a slash in its name and so matches none of the names
                            // below.
                            fn = part.Uri.OriginalString.Substring(1);

                            // Only these configuration files are restored. Each one overwrites the
                            // file of the same name in the device folder.
                            if ((((((((((fn == "Sites.xml") || (fn == "SimScope.xml")) || (fn == "Sel.xml")) || (fn == "playlist.txt")) || (fn == "Dev.xml")) || (fn == "Dev.zip")) || (fn == "SelDev.xml")) || (fn == "DevID.xml")) || (fn == "cue.xml")) || (fn == "WiFi.cfg"))
                            {
                                UpdateStatus(string.Format("Recovering Files. Copy: {0}\r", fn));

                                // The buffer is sized to the whole part before it is filled.
                                content = new byte[s.Length];

                                // A Read may return fewer bytes than asked, so the part is
                                // copied until it ends.
                                s.CopyTo(new MemoryStream(content));

                                File.WriteAllBytes(Path.Combine(StanPatDevices.StanPatDevicesClass.SelectedStanPat.DevicePath, fn), content);
                            }
                        }

                    // The stethoscope list is replaced with an empty one before the configuration
                    // is reloaded from the restored files and the tree view is rebuilt.
                    StanPatDevices.StanPatDevicesClass.SelectedStanPat.Stethoscopes = new Collection<StanPatDevice.Stethoscope>();
                    StanPatDevices.StanPatDevicesClass.LoadStanPatConfiguration(StanPatDevices.StanPatDevicesClass.SelectedStanPat);
                    PopulateTreeView(StanPatDevices.StanPatDevicesClass.SelectedStanPat, true);

                    AppendText(string.Format("{0} Files Recovered Successfully\r", "SimScope"));
                    UpdateStatus(string.Format("{0} Files Recovered Successfully\r", "SimScope"));
                }
            }
            catch (System.Exception exc)
            {
                // Errors are reported in the status bar only; the finally block still unlocks the
                // form.
                UpdateStatus(string.Format("WaitSDCardMountRestoreFilesThreadProc failed due to exception: '{0}'", exc.Message));
            }
            finally
            {
                // Runs on every exit path, including the early return when no zip is found, so the
                // package is closed and the form is always unlocked again.
                p?.Close();
                EnableProgressBar(false);
                SetLockOnForm(false);
            }
        }
    }
}
