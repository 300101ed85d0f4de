/*
 * Runs the form's long device jobs off the UI thread. Some jobs wait for the selected card to
 * mount and then save the selection, load a custom selection or unpack an update package onto it.
 * Others push a playlist to a device over Wi-Fi, finish a configuration update, clean the current
 * folder or zip a file. The jobs share static state: StanPatDevicesClass.SelectedStanPat, the
 * StanPatDevicesToUpdateOverWiFi collection, and the form lock and progress bar. TXWiFiSelection
 * starts WaitFinishWiFiUpdatePlayListThreadProc as a second thread, which polls the queued devices
 * and does the final unlock and selection refresh for that path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO.Packaging;
using log4net;
using System.IO;
using System.Management;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security;
using StanPatDevice;
using StanPatDevices;
using Communication;
using Syncfusion.Windows.Forms.Tools;
using Encryption;

namespace t1
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Thread body that waits for the selected card to mount, writes the playlist and then
        /// reconciles the card files, the cache folder and the save button colour. A null argument
        /// marks a custom scenario save; a StanPatConfigParameter marks a selection save.
        /// </summary>
        public static void WaitSDCardMountSaveSelectionThreadProc(object stanPatConfigParameter)
        {
            string file, backup;
            string downLoadDevicePath = null;

            try
            {
                do // Wait Till StanPat card is mounted (inserted) 
                {
                    // Polls every 500 ms with no time limit, so the thread stays here until
                    // SelectedStanPat reports Mounted.
                    Thread.Sleep(500);
                } while (StanPatDevicesClass.SelectedStanPat.Mounted == false);
                AppendText(StanPatDevicesClass.SelectedStanPat.DevicePath + " Was Mounted (WaitSDCardMountSaveSelectionThreadProc)\r\n");

                // A null object casts to a null StanPatConfigParameter without error, so the
                // custom scenario case reaches SavePlaylist too.
                bool saved = SavePlaylist((StanPatConfigParameter)stanPatConfigParameter);
                if (saved == false) // Save Play List to StanPat device failed
                {
                    // Both files sit at the card root, and each backup has the same name with the
                    // extension changed to .bck.
                    file = Path.Combine(StanPatDevicesClass.SelectedStanPat.DevicePath, "Sel.xml");
                    backup = Path.ChangeExtension(file, "bck");
                    // The backup is restored only after a selection save (a custom scenario save
                    // writes neither file) and when both the file and its .bck copy exist.
                    // Otherwise the card is left as the failed save wrote it. The delete comes
                    // before the copy because File.Copy without overwrite throws if the target
                    // exists.
                    if (stanPatConfigParameter != null && File.Exists(file) && File.Exists(backup))
                    {
                        File.Delete(file);
                        File.Copy(backup, file);
                    }
                    file = Path.Combine(StanPatDevicesClass.SelectedStanPat.DevicePath, "SelDev.xml");
                    backup = Path.ChangeExtension(file, "bck");
                    if (stanPatConfigParameter != null && File.Exists(file) && File.Exists(backup))
                    {
                        File.Delete(file);
                        File.Copy(backup, file);
                    }
                    UpdateStatus("Operation failed.");
                    MessageBox.Show("Operation Failed.", "SimScope");
                }
                else
                {
                    if (stanPatConfigParameter == null)
                    {
                        // On a successful custom scenario save, null is passed when the device
                        // flags a delete; otherwise the device's current CustomScenario is passed.
                        // The CSV export then runs in both cases.
                        if (StanPatDevicesClass.SelectedStanPat.CustomScenarioDeleteOperation == true)
                        {
                            UpdateCustomScenario(null);
                        }
                        else
                        {
                            UpdateCustomScenario(StanPatDevicesClass.SelectedStanPat.CustomScenario);
                        }
                        StanPatDevicesClass.CustomScenariosXMLtoCSV();
                    }
                    UpdateStatus("Operation was successful.");
                }

                // Caching runs whether the save succeeded or failed.
                if (StanPatUserConfigSection.AppUserConfigSection.cacheFiles == true)
                {
                    // Built by plain concatenation, so UserAppDataPath must already end with a
                    // separator. For example, "C:\Data\" and serial 1234 give "C:\Data\1234\".
                    downLoadDevicePath = StanPatDevicesClass.SelectedStanPat.UserAppDataPath + StanPatDevicesClass.SelectedStanPat.FWConfig.SerialNumber + "\\";
                    if (!Directory.Exists(downLoadDevicePath))
                    {
                        Directory.CreateDirectory(downLoadDevicePath);
                    }

                    // Every cached copy is deleted first, so a file that is no longer on the card
                    // does not leave a stale copy behind.
                    foreach (var fName in StanPatDeviceClass.newWiFiFilesToLoad)
                    {
                        var cachedFile = Path.Combine(downLoadDevicePath, fName);
                        if (File.Exists(cachedFile))
                        {
                            File.Delete(cachedFile);
                        }
                    }

                    // Only the files present on the card are copied, and an existing target is
                    // overwritten.
                    foreach (var fName in StanPatDeviceClass.newWiFiFilesToLoad)
                    {
                        var deviceFile = Path.Combine(StanPatDevicesClass.SelectedStanPat.DevicePath, fName);
                        if (File.Exists(deviceFile))
                        {
                            File.Copy(deviceFile, Path.Combine(downLoadDevicePath, fName), true);
                        }
                    }
                }

                // The form is unlocked before the selection comparison, on both the success and
                // the failure path.
                EnableProgressBar(false);
                SetLockOnForm(false);
                file = null;

                // Update Selection
                foreach (Stethoscope selectionData in StanPatDevicesClass.SelectedStanPat.Stethoscopes)
                {
                    // After a successful selection save the card-side selection mirrors the
                    // in-memory selection; a failed save, or a custom scenario save, leaves it as
                    // the card has it. The button then turns red only if SelectionIdentical still
                    // reports a difference.
                    if (saved && stanPatConfigParameter != null)
                    {
                        selectionData.SDCardSelection.Copy(selectionData.Selection);
                    }
                }

                // SelectionIdentical compares the in-memory selection with the card-side copy
                // updated above. A difference leaves the save button red.
                if (StanPatDevicesClass.SelectedStanPat.SelectionIdentical())
                {
                    UpdatebtnSaveSelectionBackColor(SystemColors.Control);
                }
                else
                {
                    UpdatebtnSaveSelectionBackColor(Color.Red);
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one from the restore or the cache copy, ends here. The
                // form is unlocked and only the status line is set, and the save button colour is
                // left unchanged.
                EnableProgressBar(false);
                SetLockOnForm(false);
                UpdateStatus(string.Format("WaitSDCardMountSaveSelectionThreadProc throws exception: {0}", exception.Message));
            }
        }

        /// <summary>
        /// Waiter thread started by TXWiFiSelection. It polls StanPatDevicesToUpdateOverWiFi until
        /// every device has finished or been removed, reports failures, and then unlocks the form
        /// and refreshes the selection state.
        /// </summary>
        public static void WaitFinishWiFiUpdatePlayListThreadProc()
        {
            // Holds true. A device counts as finished when its PlayListUpdateDone flag equals this
            // value.
            bool allDone = true;
            int completed;
            int result;

            try
            {
                bool allAccountedFor = false;

                // Both counters restart at zero on each 300 ms pass, because the device flags
                // change while the requests run.
                do
                {
                    Thread.Sleep(300);
                    completed = 0;
                    result = 0;
                    foreach (var spd in StanPatDevicesToUpdateOverWiFi)
                    {
                        // A device marked WiFiDeleted counts as completed but never adds to
                        // result, so it falls in the failure count below.
                        if (spd.WiFiDeleted)
                        {
                            completed++;
                        }
                        else if (spd.PlayListUpdateDone == allDone)
                        {
                            completed++;
                            if (spd.ProcedureStatus == 0)
                            {
                                result++;
                            }
                        }
                    }
                    // An empty collection satisfies this on the first pass (0 == 0), and then
                    // result also equals Count, so no message is shown.
                    if (completed == StanPatDevicesToUpdateOverWiFi.Count)
                    {
                        allAccountedFor = true;
                        break;
                    }
                } while (allAccountedFor == false && ApplicationIsClosing == false);

                // On shutdown the thread returns at once and skips the unlock and the selection
                // refresh below.
                if (ApplicationIsClosing)
                {
                    return;
                }

                if (result != StanPatDevicesToUpdateOverWiFi.Count)
                {
                    // For example, 3 devices with 2 at ProcedureStatus 0 show "failed on 1
                    // device(s)".
                    MessageBox.Show(string.Format("Scenario update failed on {0} device(s)", StanPatDevicesToUpdateOverWiFi.Count - result), "SimScope");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("WaitFinishWiFiUpdatePlayListThreadProc() throws exception: {0}", e.Message), "SimScope");
                AppendText(string.Format("WaitFinishWiFiUpdatePlayListThreadProc() throws exception:\r\n {0}\r\n", e.Message));
            }

            // Runs after a normal finish and after a caught exception.
            SetLockOnForm(false);
            EnableProgressBar(false);

            // Update Selection
            foreach (Stethoscope selectionData in StanPatDevicesClass.SelectedStanPat.Stethoscopes)
            {
                // The card-side selection of SelectedStanPat is overwritten on every run, even
                // when some devices failed.
                selectionData.SDCardSelection.Copy(selectionData.Selection);
            }
            if (StanPatDevicesClass.SelectedStanPat.SelectionIdentical())
            {
                UpdatebtnSaveSelectionBackColor(SystemColors.Control);
            }
            else
            {
                UpdatebtnSaveSelectionBackColor(Color.Red);
            }


        }

        /// <summary>
        /// Saves spdSource's selection, builds its Wi-Fi playlist, copies the playlist and
        /// per-stethoscope selections into spdDestination, and queues a Wi-Fi update on it. On
        /// success the method returns at once and the waiter thread finishes the job; every other
        /// path cleans up at the end of this method.
        /// </summary>
        public static void TXWiFiSelection(StanPatDeviceClass spdSource, StanPatDeviceClass spdDestination)
        {
            // Holds true. It serves as the expected result of CreateWiFiPlaylist and
            // PrepareFiles-style checks below and picks the play mode, and the save flag its name
            // suggests is not what it controls.
            bool saveCurrentSelectionToSDCardSelection = true;
            string file, backup;
            IEnumerator<Stethoscope> SE = null;
            Thread waitFinishWiFiUpdatePlayListThread;

            try
            {
                EnableProgressBar(true);
                SetLockOnForm(true);

                // The radio button picks the mode: rbSiteID checked gives PlayModeEnum.bySiteID,
                // otherwise byVerification. The value is passed as an int, and only the site
                // numbers are saved.
                if (SavePlaylist(spdSource, new StanPatConfigParameter(form1.cbLockSiteVerification.Checked, (int)(form1.rbSiteID.Checked == saveCurrentSelectionToSDCardSelection ? PlayModeEnum.bySiteID : PlayModeEnum.byVerification),saveSitesNumberOnly: true)))
                {
                    if (CreateWiFiPlaylist(spdSource) == saveCurrentSelectionToSDCardSelection)
                    {
                        // Set Stethoscope Selection
                        byte[] wiFiSelection = new byte[397];
                        // CopyTo throws if CurrentPlayList is longer than the 397-byte buffer; the
                        // catch below would then report it.
                        spdSource.CurrentPlayList.CopyTo(wiFiSelection, 0);
                        // A new collection replaces the old one, so the waiter thread tracks only
                        // this destination.
                        StanPatDevicesToUpdateOverWiFi = new Collection<StanPatDeviceClass>();

                        // The test is true for every hardware ID except "EEEEEE", "FFFFFF"
                        // included. Only those devices get their CurrentPlayList rebuilt here.
                        if (spdDestination.GetHardwareID() == "FFFFFF" || spdDestination.GetHardwareID() != "EEEEEE")
                        {
                            // An unlisted destination returns after unlocking the form.
                            // PlayListUpdateDone and the selection refresh at the end are then
                            // left untouched.
                            if (spdDestination.Listed == false)
                            {
                                EnableProgressBar(false);
                                SetLockOnForm(false);
                                return;
                            }
                            // Byte 0 of the source is a record count followed by 6-byte records.
                            // For count 3 the destination becomes 20 bytes: source bytes 1..18 go
                            // to 2..19, byte 0 becomes 3, and byte 1 is not written here.
                            Array.Resize(ref spdDestination.CurrentPlayList, wiFiSelection[0] * 6 + 2);
                            Array.ConstrainedCopy(wiFiSelection, 1, spdDestination.CurrentPlayList, 2, wiFiSelection[0] * 6);
                            spdDestination.CurrentPlayList[0] = wiFiSelection[0];
                        }

                        // load current SE array and stethy names into wifi SE array and stethy names
                        SE = spdSource.Stethoscopes.GetEnumerator();
                        // Stethoscopes are paired by Name, and the first match in the destination
                        // takes a deep copy of the source Selection. A source stethoscope with no
                        // match is skipped.
                        while (SE.MoveNext())
                        {
                            var stethoscope = SE.Current;
                            IEnumerator<Stethoscope> WSE1 = spdDestination.Stethoscopes.GetEnumerator();
                            while (WSE1.MoveNext())
                            {
                                Stethoscope WSE = WSE1.Current;
                                if (WSE.Name == stethoscope.Name)
                                {
                                    WSE.WiFiSelection = stethoscope.Selection.DeepCopy();
                                    break;
                                }
                            }
                        }

                        StanPatDevicesToUpdateOverWiFi.Add(spdDestination); // added here, after filling up the playlist we dont care about currentplaylist at this point
                        UpdateDeviceStatus(spdDestination, string.Format("Please Wait. Updating Scenario ...", 0));

                        // Set before the request is queued and before the waiter starts. Otherwise
                        // the waiter could count a true value left over from an earlier update as
                        // finished.
                        spdDestination.PlayListUpdateDone = false; // true is the beginning, false at start of connection initiation, true when connection ends

                        // The session log line is written only when the log playlist could be
                        // built for the destination path.
                        if (CreateSessionDataLogPlaylist(spdDestination.DevicePath) == true)
                            SessionDataLog.Info(string.Format("{0},{1,7},0,: Update {2} {3} : {4}", DateTime.Now.TimeOfDay, spdDestination.FWConfig.SerialNumber, spdDestination.GetSimDeviceName(), spdDestination.Name, form1.SessionDataLogPlayList));

                        // The update runs through the destination's request queue.
                        // WiFiUpdatePlayList sends the first command and
                        // WiFiUpdatePlayListNextRequest handles the ones after it.
                        spdDestination.RequestQueue.Enqueue(new SimScopeRequest(
                            new StanPatDeviceClass.SendFirstCommandDelegate(spdDestination.WiFiUpdatePlayList),
                            new StanPatDeviceClass.SendNextCommandDelegate(spdDestination.WiFiUpdatePlayListNextRequest),
                            null,
                            1
                            ));

                        waitFinishWiFiUpdatePlayListThread = new Thread(new ThreadStart(WaitFinishWiFiUpdatePlayListThreadProc));
                        waitFinishWiFiUpdatePlayListThread.Start();
                        // Returning here skips the cleanup after the try block; the waiter thread
                        // does the unlock and the selection refresh instead.
                        return;
                    }
                    else
                    {
                        // If the Wi-Fi playlist cannot be built, Sel.xml and SelDev.xml on the
                        // source card are restored from their .bck copies when both files exist.
                        file = Path.Combine(spdSource.DevicePath, "Sel.xml");
                        backup = Path.ChangeExtension(file, "bck");
                        if (File.Exists(file) && File.Exists(backup))
                        {
                            File.Delete(file);
                            File.Copy(backup, file);
                        }
                        file = Path.Combine(spdSource.DevicePath, "SelDev.xml");
                        backup = Path.ChangeExtension(file, "bck");
                        if (File.Exists(file) && File.Exists(backup))
                        {
                            File.Delete(file);
                            File.Copy(backup, file);
                        }
                        MessageBox.Show(string.Format("Could not create WiFi play list."), "SimScope");
                        UpdateDeviceStatus(spdSource, string.Format("Could not create WiFi play list."));
                    }
                }
                else
                {
                    // restore old selection? no, it is what is intended here, there is just a problem
                    MessageBox.Show(string.Format("Could not save new selection."), "SimScope");
                    UpdateDeviceStatus(spdSource, string.Format("Could not save new selection."));
                }
            }
            catch (Exception e)
            {
                // Exceptions are written to the debug box and the device status, and no message
                // box is shown.
                form1.rtbDebug.AppendText(e.Message);
                UpdateDeviceStatus(spdSource, string.Format("Exception: {0}", e.Message));
            }

            // Reached on every path except the two returns above. It marks the destination
            // finished so that a later waiter does not wait on it.
            spdDestination.PlayListUpdateDone = true;
            EnableProgressBar(false);
            SetLockOnForm(false);

            // Update Selection
            foreach (Stethoscope selectionData in spdSource.Stethoscopes)
            {
                // The source's card-side selection is set to its current selection even after a
                // failure, so the button usually turns back to its normal colour.
                selectionData.SDCardSelection.Copy(selectionData.Selection);
            }

            if (spdSource.SelectionIdentical())
            {
                UpdatebtnSaveSelectionBackColor(SystemColors.Control);
            }
            else
            {
                UpdatebtnSaveSelectionBackColor(Color.Red);
            }
        }

        /// <summary>
        /// Its signature matches a System.Timers.Timer Elapsed handler; it only shows the warning
        /// and reads neither argument.
        /// </summary>
        public static void MulticastTimeOut(object source, ElapsedEventArgs e)
        {
            MessageBox.Show(string.Format("No multicast traffic received from Bionic Hybrid Simulator.  Try close application and cycle power on Bionic Hybrid Simulator."), "SimScope");
        }

        public static void USBDevicesThreadProc(object obj)
        {
            try
            {
                // Replaces the static StanPatInstalled and binds it to the device combo box before
                // the search runs, with a timestamp logged before and after.
                StanPatInstalled = new StanPatDevices.StanPatDevicesClass(form1.cbxSelectedStanPat);
                AppendText(string.Format("{0} : Start finding USB devices\r\n", DateTime.Now.TimeOfDay));

                StanPatDevicesClass.FindStanPatDevices();
                AppendText(string.Format("{0} : End finding USB devices\r\n", DateTime.Now.TimeOfDay));
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("'USBDevicesThreadProc()' in 'Form1' throws exception: {0}", e.Message), "SimScope");
            }
        }

        /// <summary>
        /// Adds one file to an open package as a root-level part named after the file, with spaces
        /// turned into underscores. The bytes are still read from the original path.
        /// </summary>
        public static void AddToZip(Package zip, string fileName)
        {
            byte[] newFileByteArray;

            string file = fileName.Replace(" ", "_");
            Uri partUri = new Uri("/" + Path.GetFileName(file), UriKind.Relative);
            string contentType = @"application/zip";
            // CreatePart throws if a part with the same URI already exists, so two file names that
            // differ only by space versus underscore cannot both be added.
            PackagePart newPart = zip.CreatePart(partUri, contentType, CompressionOption.Normal);
            newFileByteArray = File.ReadAllBytes(fileName);
            newPart.GetStream().Write(newFileByteArray, 0, newFileByteArray.Length);
        }

        /// <summary>
        /// Packs Dev.xml from the folder into Dev.zip beside it, and does nothing when Dev.xml is
        /// missing.
        /// </summary>
        public static void ZipOtherFile(string OutputFolder)
        {
            string otherFile = Path.Combine(OutputFolder, "Dev.xml");
            if (File.Exists(otherFile))
            {
                if (File.Exists(Path.Combine(OutputFolder, "Dev.zip")))
                {
                    // The old archive is deleted first because FileMode.CreateNew throws if the
                    // file exists.
                    File.Delete(Path.Combine(OutputFolder, "Dev.zip"));
                }
                using Package zip = Package.Open(Path.Combine(OutputFolder, "Dev.zip"), FileMode.CreateNew, FileAccess.ReadWrite);
                AddToZip(zip, otherFile);
                zip.Close();
            }
        }

        /// <summary>
        /// Deletes every file under the configured current folder, asking the user what to do after
        /// each failed delete. Subfolders themselves are kept.
        /// </summary>
        public static bool CleanUpCurrentStanPatFolder()
        {
            // This is never set to true here, so the method returns false on every path.
            bool retValue = false; // false is OK
            bool abortOperation = false;
            string[] files;
            string exceptionMessage = null;
            TimeSpan ts;
            TimeSpan startProcess;
            TimeSpan finishProcess;
            TimeSpan elapsedProcess = new TimeSpan(0);

            startProcess = DateTime.Now.TimeOfDay;
            try
            {
                // If the folder is missing or cannot be listed, the exception goes to the outer
                // catch and no file is deleted.
                files = Directory.GetFiles(StanPatUserConfigSection.AppUserConfigSection.currentStanPatPath, "*.*", SearchOption.AllDirectories);
                exceptionMessage = null;
                AppendText(string.Format("{0} : Start clean up Current Stethoscope folder\r\r", startProcess));
                foreach (var file in files)
                {
                    // Retry loop for one file. Each attempt clears exceptionMessage, so only a
                    // delete that throws raises the dialog.
                    do
                    {
                        try
                        {
                            exceptionMessage = "";
                            AppendText(string.Format("Delete file:\r{0}\r", file));
                            UpdateStatus(string.Format("Delete file:{0}", file));
                            File.Delete(file);
                            AppendText(string.Format("Done\r", 0));
                            UpdateStatus(string.Format("Done\r", 0));
                        }
                        catch (Exception deleteMaintEx)
                        {
                            exceptionMessage = deleteMaintEx.Message;
                        }
                        if (exceptionMessage != "")
                        {
                            switch (MessageBox.Show(string.Format("Deleting file: '{0}' throws exception: '{1}'. Press 'Ignore' to skip this step, press 'Abort' to abort this operation or fix the problem and press 'Retry' to try again", file,
                            exceptionMessage), "SimScope", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question))
                            {
                                case DialogResult.Retry:
                                    // Inside do-while(true), continue jumps to the always-true
                                    // condition and tries the same file again.
                                    continue;
                                case DialogResult.Abort:
                                    // After the switch, the break below leaves the retry loop and
                                    // the flag then stops the loop over the files.
                                    abortOperation = true;
                                    break;
                            }
                        }
                        // Reached after a successful delete, after Ignore (no matching case) and
                        // after Abort, so the loop moves to the next file or stops.
                        break;
                    } while (true);

                    if (abortOperation)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("'CleanUpCurrentStanPatFolder()' in 'Form1' throws exception: {0}", e.Message), "SimScope");
            }
            // Both elapsed values come from the same two TimeOfDay readings and are equal.
            finishProcess = DateTime.Now.TimeOfDay;
            elapsedProcess = finishProcess - startProcess;
            AppendText(string.Format("{0} : Finished clean up Current Stethoscope folder ({1})\r\r", finishProcess, elapsedProcess));
            ts = finishProcess - startProcess;
            UpdateStatus(string.Format("Finished clean up Current Stethoscope folder ({0})\r\r", ts));

            return retValue;
        }

        /// <summary>
        /// Waits for the selected card to mount, then writes the parts of the package at fName onto
        /// the card and reloads the device configuration and tree view. The finally block unlocks
        /// the form whatever happens.
        /// </summary>
        public static void WaitSDCardMountUpgradeScenariosThreadProc(object fName)
        {
            string file;
            IEnumerator<PackagePart> PartCollections = null;
            Stream stream = null;
            byte[] bytes = null;
            PackagePart part = null;
            PackagePartCollection pl = null;

            try
            {
                do // Wait Till StanPat card is mounted (inserted)
                {
                    // Polls every 500 ms with no time limit.
                    Thread.Sleep(500);
                } while (StanPatDevicesClass.SelectedStanPat.Mounted == false);
                AppendText("Updating SimScope\r");
                UpdateStatus("Updating SimScope\r");
                using Package zfile = Package.Open((string)fName, FileMode.Open, FileAccess.Read);
                pl = zfile.GetParts();
                PartCollections = pl.GetEnumerator();
                while (PartCollections.MoveNext())
                {
                    part = PartCollections.Current;
                    stream = part.GetStream();
                    // Part URIs start with "/", which is stripped, so "/Sites.xml" becomes the
                    // card-relative name "Sites.xml".
                    file = part.Uri.OriginalString.Substring(1);
                    string targetPath = Path.Combine(StanPatDevicesClass.SelectedStanPat.DevicePath, file);
                    // A part whose name resolves outside the card folder, for example one with
                    // "..", is logged and skipped.
                    if (!IsPathInsideFolder(StanPatDevicesClass.SelectedStanPat.DevicePath, targetPath))
                    {
                        AppendText(string.Format("Updating SimScope. Skipped: {0}\r", file));
                        continue;
                    }
                    // The named configuration files are always overwritten. Any other part is
                    // written only when the card has no file of that name, so existing files on
                    // the card are kept.
                    if (file == "Sites.xml" || file == "SimScope.xml" || file == "Sel.xml" || file == "playlist.txt" || file == "Dev.xml" || file == "Dev.zip"
                        || file == "SelDev.xml" || file == "DevID.xml" || file == "WiFi.cfg" || file == "helper.txt" || !File.Exists(targetPath))
                    {
                        UpdateStatus(string.Format("Updating SimScope. Copy: {0}\r", file));
                        bytes = new byte[stream.Length];
                        // A Read may return fewer bytes than asked for, so it is repeated until the
                        // part is read in full.
                        int read = 0, count;
                        while (read < bytes.Length && (count = stream.Read(bytes, read, bytes.Length - read)) > 0)
                        {
                            read += count;
                        }
                        // A part in a subfolder that does not exist on the card makes this throw,
                        // and the catch then ends the whole update.
                        File.WriteAllBytes(targetPath, bytes);
                    }
                }
                zfile.Close();
                // The stethoscope list is emptied before the configuration is reloaded from the
                // updated card, and then the tree is rebuilt.
                StanPatDevicesClass.SelectedStanPat.Stethoscopes = new Collection<Stethoscope>();
                StanPatDevicesClass.LoadStanPatConfiguration(StanPatDevicesClass.SelectedStanPat);
                PopulateTreeView(StanPatDevicesClass.SelectedStanPat, true);
                AppendText(string.Format("Update Done Successfully\r", 0));
                UpdateStatus(string.Format("Update Done Successfully\r", 0));
                MessageBox.Show(string.Format("Update Done Successfully. Please verify Wi-Fi Configuration\r"), "SimScope");
            }
            catch (Exception e)
            {
                // A failure updates only the status line; files written before the exception stay
                // on the card.
                UpdateStatus(String.Format("{1} Update Failed due to exception: '{0}'", e.Message, "SimScope"));
            }
            finally
            {
                EnableProgressBar(false);
                SetLockOnForm(false);
            }
        }

        /// <summary>
        /// Tells whether path resolves inside baseFolder, after both are turned into full paths. An
        /// empty or null base means the current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator stops a sibling from matching by prefix: base "E:\Card"
            // becomes "E:\Card\", so "E:\Card2\x" is rejected.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case. The base folder itself, without a trailing separator,
            // does not count as inside.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Polls every 100 ms until the selected card mounts, then loads the custom selection from
        /// the given file path. The form is unlocked on both success and failure.
        /// </summary>
        public static void WaitSDCardMountLoadCustomSelectionThreadProc(object file)
        {
            try
            {
                do // Wait Till StanPat card is mounted (inserted) 
                {
                    Thread.Sleep(100);
                } while (StanPatDevicesClass.SelectedStanPat.Mounted == false);
                AppendText(StanPatDevicesClass.SelectedStanPat.DevicePath + " Was Mounted (WaitSDCardMountLoadCustomSelectionThreadProc)\r\n");
                Module1.LoadCustomSelection((string)file);

                EnableProgressBar(false);
                SetLockOnForm(false);
                UpdateStatus("Custom Scenario Loaded.");
            }
            catch (Exception e)
            {
                EnableProgressBar(false);
                SetLockOnForm(false);
                UpdateStatus(string.Format("WaitSDCardMountLoadCustomSelectionThreadProc throws exception: {0}", e.Message));
            }
        }

        /// <summary>
        /// Reports how a configuration update ended, based on spd.ProcedureStatus. On success it
        /// relabels the card volume, prepares the encrypted files and reloads the device; the form
        /// is unlocked at the end in all cases.
        /// </summary>
        public static void FinishConfigUpdate(StanPatDeviceClass spd)
        {
            bool keepPrivateKey = true;
            DriveInfo[] drives = null;
            TimeSpan ts;

            try
            {
                // -3 means failed, -1 means timed out, any other non-zero value is reported with
                // its number, and 0 is success.
                int procedureStatus = spd.ProcedureStatus;
                switch (procedureStatus)
                {
                    case -3:
                        MessageBox.Show("Configuration update failed.", "SimScope");
                        AppendText("Configuration update failed.");
                        UpdateStatus(string.Format("{0} Initialization failed.", "SimScope"));
                        break;
                    case -1:
                        MessageBox.Show("Configuration update timed out.", "SimScope");
                        AppendText("Configuration update timed out.");
                        UpdateStatus(string.Format("{0} Initialization timed out.", "SimScope"));
                        break;
                    default:
                        if (procedureStatus != 0)
                        {
                            MessageBox.Show(string.Format("Configuration update ended with error: {0}", procedureStatus), "SimScope");
                            AppendText(string.Format("Configuration update ended with error: {0}", spd.ProcedureStatus));
                            UpdateStatus(string.Format("{1} Initialization failed. Configuration update ended with error: {0}", spd.ProcedureStatus, "SimScope"));
                        }
                        else
                        {
                            // Only for ControlMode 1, the first ready removable drive whose root
                            // name starts with DevicePath is relabelled, and the loop stops there.
                            if (spd.ControlMode == 1)
                            {
                                drives = DriveInfo.GetDrives();
                                foreach (var devicedrive in drives)
                                {
                                    if (devicedrive.IsReady == true && devicedrive.DriveType == DriveType.Removable && devicedrive.Name.StartsWith(spd.DevicePath))
                                    {
                                        // Hardware "EEEEEE" gets "SIMHUB" for either of the two
                                        // signature values and "BHS" for any other; "FFFFFF" gets
                                        // "SIMBP"; everything else gets "SimScope". A label write
                                        // that throws goes to the catch.
                                        if (spd.GetHardwareID() == "EEEEEE")
                                        {
                                            if (spd.RAMConfig.Signature == 43605)
                                            {
                                                devicedrive.VolumeLabel = "SIMHUB";
                                            }
                                            else if (spd.RAMConfig.Signature == 43610)
                                            {
                                                devicedrive.VolumeLabel = "SIMHUB";
                                            }
                                            else
                                            {
                                                devicedrive.VolumeLabel = "BHS";
                                            }
                                        }
                                        else if (spd.GetHardwareID() == "FFFFFF")
                                        {
                                            devicedrive.VolumeLabel = "SIMBP";
                                        }
                                        else
                                        {
                                            devicedrive.VolumeLabel = "SimScope";
                                        }
                                        break;
                                    }
                                }
                            }

                            // keepPrivateKey is true, so when the new config asks to keep the key,
                            // all four words of the firmware private key are put back into
                            // RAMConfig before the cipher is built from it.
                            if (spd.NewConfig.KeepPrivateKey == keepPrivateKey)
                            {
                                spd.RAMConfig.PrivateKey[0] = spd.FWConfig.PrivateKey[0];
                                spd.RAMConfig.PrivateKey[1] = spd.FWConfig.PrivateKey[1];
                                spd.RAMConfig.PrivateKey[2] = spd.FWConfig.PrivateKey[2];
                                spd.RAMConfig.PrivateKey[3] = spd.FWConfig.PrivateKey[3];
                            }
                            // The files are prepared with the RAM serial number and keys. Only a
                            // true result logs success and refreshes the device.
                            if (PrepareFiles(new XTEAEncryption(8, spd.RAMConfig.PrivateKey, spd.RAMConfig.PublicKey),
                                        spd.RAMConfig.SerialNumber, spd, spd.GetHardwareID()) == keepPrivateKey)
                            {
                                StanPatDevicesClass.SelectedStanPat.endInitialization = DateTime.Now.TimeOfDay;
                                // The timing uses SelectedStanPat's start and end marks, not
                                // spd's.
                                TimeSpan elapsed = StanPatDevicesClass.SelectedStanPat.endInitialization - StanPatDevicesClass.SelectedStanPat.startInitialization;
                                AppendText(string.Format("{0} : Initialization Done Successfully ({1})\r", StanPatDevicesClass.SelectedStanPat.endInitialization, elapsed));
                                ts = StanPatDevicesClass.SelectedStanPat.endInitialization - StanPatDevicesClass.SelectedStanPat.startInitialization;
                                UpdateStatus(string.Format("Initialization Done Successfully ({0})\r", ts));

                                // This code is to write the device assigned serial number into combo box selection item
                                UpdateSerialNumberOncbxSelectedStanPat(spd);

                                // Update current playlist
                                spd.FWConfig.SerialNumber = spd.RAMConfig.SerialNumber;
                                // FWConfig takes the serial, signature and internal reference
                                // written to RAM, before the configuration is reloaded.
                                spd.FWConfig.Signature = spd.RAMConfig.Signature;
                                spd.FWConfig.InternalReference = spd.RAMConfig.InternalReference;
                                StanPatDevicesClass.SelectedStanPat.Stethoscopes = new Collection<Stethoscope>();
                                StanPatDevicesClass.LoadStanPatConfiguration(StanPatDevicesClass.SelectedStanPat);
                                PopulateTreeView(StanPatDevicesClass.SelectedStanPat, true);
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("FinishConfigUpdate() throws exception: {0}", e.Message), "SimScope");
                AppendText(string.Format("FinishConfigUpdate() throws exception:\r\n {0}\r\n", e.Message));
                UpdateStatus(string.Format("{1} Initialization failed. FinishConfigUpdate() throws exception: {0}", e.Message, "SimScope"));
            }

            // Runs after every outcome, including exceptions.
            form1.scrollToCaret = true;
            SetLockOnForm(false);
            EnableProgressBar(false);
        }

        /// <summary>
        /// Only unlocks the form and stops the progress bar, and does not read spd.
        /// </summary>
        public static void FinishADCPressureZeroUpdate(StanPatDeviceClass spd)
        {
            SetLockOnForm(false);
            EnableProgressBar(false);
        }

    }

}
