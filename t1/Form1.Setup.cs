using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Encryption;
using StanPatDevice;
using StanPatDevices;

namespace t1
{
	/// <summary>
	/// Device set-up from the main window: initialize the selected device (its configuration and
	/// then its files), and update its files from a package.
	/// </summary>
	public partial class Form1
	{
		/// <summary>
		/// Opens the initialization dialog for the selected device. Initialize (OK) writes the
		/// configuration the dialog holds and then prepares the device's files (FinishConfigUpdate);
		/// "Save ADC Zero Pressure" (Yes) writes the device's own configuration with only the zero
		/// pressure calibration moved.
		/// </summary>
		private void tsbInitialize_Click(object sender, EventArgs e)
		{
			StanPatDeviceClass spd = StanPatDevicesClass.SelectedStanPat;

			try
			{
				// The two folders the dialog shows and the files are made in have no default in
				// the settings; they are placed beside the profiles' folders.
				StanPatAppUserConfigSection settings = StanPatUserConfigSection.AppUserConfigSection;
				if (settings.currentStanPatPath == "")
				{
					settings.currentStanPatPath = Path.GetFullPath(Path.Combine(settings.appDocumentsPath, "Current Device"));
				}
				if (settings.encryptedFilesPath == "")
				{
					settings.encryptedFilesPath = Path.GetFullPath(Path.Combine(settings.appDocumentsPath, "Backup"));
				}

				DialogResult result;
				StanPatInitForm stanPatInitForm = new StanPatInitForm(UserSettings, spd, UserSettingsCollection);
				using (stanPatInitForm)
				{
					result = stanPatInitForm.ShowDialog();
					if (result == DialogResult.OK)
					{
						// PrepareFiles reads the choices of the dialog from the settings.
						settings.fileDestination = stanPatInitForm.FileDestination;
						settings.initializationType = stanPatInitForm.InitializationType;
						settings.sDCardDrivePath = stanPatInitForm.SDCardDrive;
						settings.scenariosForUpload = stanPatInitForm.ScenariosForUpload;
						settings.scenariosListUploadOption = stanPatInitForm.ScenariosListUploadOption;
						StanPatUserConfigSection.AppUserConfigSection = new StanPatAppUserConfigSection(settings);
						StanPatAppUserConfigSection.UpdateAppUserConfigSection(StanPatUserConfigSection.AppUserConfigSection);

						SetNewConfig(spd, stanPatInitForm);
					}
					else if (result == DialogResult.Yes)
					{
						SetNewConfigADCPressureZero(spd, stanPatInitForm);
					}
					else
					{
						return;
					}
				}

				spd.startInitialization = DateTime.Now.TimeOfDay;
				UpdateStatus(string.Format("Please Wait. Initializing {0} ...", spd.GetSimDeviceName()));
				EnableProgressBar(true);
				SetLockOnForm(true);

				// The finalizer unlocks the form whatever the outcome.
				spd.RequestQueue.Enqueue(new SimScopeRequest(
					new StanPatDeviceClass.SendFirstCommandDelegate(spd.UpdateConfig),
					new StanPatDeviceClass.SendNextCommandDelegate(spd.UpdateConfigNextRequest),
					result == DialogResult.OK
						? new StanPatDeviceClass.FinalizeJobDelegate(FinishConfigUpdate)
						: new StanPatDeviceClass.FinalizeJobDelegate(FinishADCPressureZeroUpdate),
					1));
			}
			catch (Exception ex)
			{
				EnableProgressBar(false);
				SetLockOnForm(false);

				string str = string.Format("tsbInitialize_Click failed due to exception: {0}\r", ex.Message);
				AppendText(str);
				UpdateStatus(str);
				MessageBox.Show(string.Format("tsbInitialize_Click throws exception: {0}", ex.Message), "SimScope");
			}
		}

		/// <summary>
		/// The configuration the dialog asks for. The public key the device keeps is its private
		/// key enciphered with the factory key: the files are enciphered with the private key and
		/// carry the public key, which is checked against it. Full initialization gives the device a
		/// new random private key; "Keep Private Key" keeps the one in its flash. The measured
		/// battery voltage goes into InternalReference in millivolts.
		/// </summary>
		public static void SetNewConfig(StanPatDeviceClass spd, StanPatInitForm stanPatInitForm)
		{
			int[] privateKey;
			int[] publicKey = new int[4];
			string hwID = spd.GetHardwareID();

			spd.ADCPressureZeroUpdate = false;
			spd.NewConfig.SerialNumber = stanPatInitForm.SerialNumber;
			spd.NewConfig.WiFiEnabled = stanPatInitForm.WiFiEnabled;
			spd.NewConfig.InternalReference = (ushort)Math.Round(stanPatInitForm.VBat * 1000);

			if (stanPatInitForm.InitializationType == 1)
			{
				spd.NewConfig.KeepPrivateKey = true;
				privateKey = spd.FWConfig.PrivateKey;
			}
			else
			{
				spd.NewConfig.KeepPrivateKey = false;
				privateKey = XTEAEncryption.GenerateRandomKey();
				spd.NewConfig.PrivateKey = privateKey;
			}
			new XTEAEncryption(32).EncipherPrivateKey(privateKey, publicKey);
			spd.NewConfig.PublicKey = publicKey;

			// The signatures ConfigSignatureName names: the Bionic Hybrid Simulator's mode is
			// chosen in the dialog, the Blood Pressure Simulator also keeps its pressure
			// calibration in the configuration.
			if (hwID == "EEEEEE")
			{
				spd.NewConfig.Signature = stanPatInitForm.BHSMode;
			}
			else if (hwID == "FFFFFF")
			{
				spd.NewConfig.Signature = 42325;
				spd.NewConfig.StepsToNeedleMin = stanPatInitForm.StepsToNeedleMin;
				spd.NewConfig.StepsToNeedleMax = stanPatInitForm.StepsToNeedleMax;
				spd.NewConfig.ADCZeroPressure = stanPatInitForm.ADCZeroPressure;
				spd.NewConfig.ADCRangePressure = stanPatInitForm.ADCRangePressure;
				spd.NewConfig.ZeroPressure = stanPatInitForm.ZeroPressure;
				spd.NewConfig.RangePressure = (uint)stanPatInitForm.RangePressure;
			}
			else
			{
				spd.NewConfig.Signature = 23125;
			}
		}

		/// <summary>
		/// The device's own configuration (flash, read when it was found), its private key kept,
		/// with only the ADC reading at zero pressure changed: both calibration points move by
		/// the difference between the zero pressure reading in the dialog and the one the
		/// configuration gave, so the slope stays. The configuration is read back at the end
		/// (ADCPressureZeroUpdate).
		/// </summary>
		public static void SetNewConfigADCPressureZero(StanPatDeviceClass spd, StanPatInitForm stanPatInitForm)
		{
			int[] publicKey = new int[4];
			int offset = (int)stanPatInitForm.ADCPressureZero - (int)stanPatInitForm.FWADCPressureZero;

			spd.ADCPressureZeroUpdate = true;
			spd.NewConfig.Signature = spd.FWConfig.Signature;
			spd.NewConfig.SerialNumber = spd.FWConfig.SerialNumber;
			spd.NewConfig.InternalReference = spd.FWConfig.InternalReference;
			spd.NewConfig.KeepPrivateKey = true;
			new XTEAEncryption(32).EncipherPrivateKey(spd.FWConfig.PrivateKey, publicKey);
			spd.NewConfig.PublicKey = publicKey;
			spd.NewConfig.StepsToNeedleMin = spd.FWConfig.StepsToNeedleMin;
			spd.NewConfig.StepsToNeedleMax = spd.FWConfig.StepsToNeedleMax;
			spd.NewConfig.ADCZeroPressure = (uint)(spd.FWConfig.ADCZeroPressure + offset);
			spd.NewConfig.ADCRangePressure = (uint)(spd.FWConfig.ADCRangePressure + offset);
			spd.NewConfig.ZeroPressure = spd.FWConfig.ZeroPressure;
			spd.NewConfig.RangePressure = spd.FWConfig.RangePressure;
		}

		/// <summary>
		/// Updates the selected device's files from a package (the zip PrepareFiles leaves in the
		/// backup folder): the SD card is asked for, then WaitSDCardMountUpgradeScenariosThreadProc
		/// copies the package onto it.
		/// </summary>
		private void tsbUpdateFiles_Click(object sender, EventArgs e)
		{
			Thread thd = null;

			try
			{
				OpenFileDialog openFileDialogPackage = new OpenFileDialog();
				openFileDialogPackage.InitialDirectory = StanPatUserConfigSection.AppUserConfigSection.encryptedFilesPath;
				openFileDialogPackage.Filter = "zip files (*.zip)|*.zip";
				if (openFileDialogPackage.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				// Enqueue request to unlock SD card.
				SimScopeRequest simScopeRequest = new SimScopeRequest(
					new StanPatDeviceClass.SendCommandDelegate(StanPatDevicesClass.SelectedStanPat.SendCommand), "a");
				StanPatDevicesClass.SelectedStanPat.RequestQueue.Enqueue(simScopeRequest);

				EnableProgressBar(true);
				SetLockOnForm(true);

				// Create thread to handle the update.
				thd = new Thread(WaitSDCardMountUpgradeScenariosThreadProc);
				thd.Start(openFileDialogPackage.FileName);
			}
			catch (Exception ex)
			{
				EnableProgressBar(false);
				SetLockOnForm(false);

				string str = string.Format("tsbUpdateFiles_Click failed due to exception: {0}\r", ex.Message);
				AppendText(str);
				UpdateStatus(str);
				MessageBox.Show(string.Format("tsbUpdateFiles_Click throws exception: {0}", ex.Message), "SimScope");
			}
		}

		/// <summary>
		/// Makes the device's files in the current device folder (currentStanPatPath), from the
		/// current profile's library or from the scenario list file the dialog chose: the default
		/// selection (Sel.xml, SelDev.xml), the library (SimScope.xml, Dev.xml and Dev.zip), the
		/// sites (Sites.xml), the sound files enciphered with xtea, cue.xml and DevID.xml. A package
		/// of them all, "serialNumber.zip", goes to the backup folder (encryptedFilesPath), and the
		/// files and the package are copied to the SD card folder or the device folder when the
		/// dialog chose one. The report is saved beside the package as "serialNumber.Report.txt"
		/// and shown when something failed.
		/// </summary>
		public static bool PrepareFiles(XTEAEncryption xtea, string serialNumber, StanPatDeviceClass spd, string hwID)
		{
			StringBuilder report = new StringBuilder();
			bool result = false;
			string reportFile = null;

			try
			{
				AppendText(string.Format("{0} : Start preparing files\r", DateTime.Now.TimeOfDay));
				UpdateStatus("Please Wait. Preparing files ...");
				result = MakeDeviceFiles(xtea, serialNumber, spd, hwID, report);
			}
			catch (Exception e)
			{
				report.AppendFormat("PrepareFiles() throws exception: {0}\r\n", e.Message);
			}

			try
			{
				reportFile = Path.Combine(StanPatUserConfigSection.AppUserConfigSection.encryptedFilesPath, serialNumber + ".Report.txt");
				StreamWriter streamWriter = new StreamWriter(reportFile);
				streamWriter.WriteLine(report.ToString());
				streamWriter.Close();
			}
			catch (Exception e)
			{
				report.AppendFormat("Could not save the report: {0}\r\n", e.Message);
				reportFile = null;
			}
			AppendText(report.ToString());

			if (result == false)
			{
				UpdateStatus(string.Format("{0} Initialization failed. Could not prepare the files.", "SimScope"));
				if (reportFile != null)
				{
					try
					{
						Process.Start(reportFile);
					}
					catch (Exception)
					{
						// No program opens text files here; the message names the file.
					}
					MessageBox.Show(string.Format("Could not prepare the device files. The report is saved in: {0}", reportFile), "SimScope");
				}
				else
				{
					MessageBox.Show(string.Format("Could not prepare the device files:\r\n{0}", report), "SimScope");
				}
			}
			return result;
		}

		private static bool MakeDeviceFiles(XTEAEncryption xtea, string serialNumber, StanPatDeviceClass spd, string hwID, StringBuilder report)
		{
			StanPatAppUserConfigSection settings = StanPatUserConfigSection.AppUserConfigSection;
			string currentFolder = settings.currentStanPatPath;
			string text = null;

			Directory.CreateDirectory(currentFolder);
			Directory.CreateDirectory(settings.encryptedFilesPath);
			CleanUpCurrentStanPatFolder();

			Collection<StethoscopeLibrary> deviceLibrary = GetDeviceLibrary(settings);

			if (Module1.SelectDefaultSounds(deviceLibrary, currentFolder, ref text, hwID) == false)
			{
				report.AppendLine(text);
				return false;
			}

			// The minimum heart periods are those of the Bionic Hybrid Simulator's heart sounds.
			if (hwID == "EEEEEE")
			{
				report.Append(AddMinPeriodToHeartLibrary(deviceLibrary));
			}

			// The validation report (if any) is opened by the validation itself; Cancel stops here.
			if (Module1.ValidateScenarioList(deviceLibrary, MessageBoxButtons.OKCancel, settings.encryptedFilesPath) == DialogResult.Cancel)
			{
				report.AppendLine("Stopped because of the problems found in the device library.");
				return false;
			}

			WriteDeviceLibrary(deviceLibrary, currentFolder);

			Collection<SiteSound> sites = new Collection<SiteSound>();
			string sitesFile = Path.Combine(settings.sitesSourceFilesPath, "Sites.xml");
			if (File.Exists(sitesFile))
			{
				File.Copy(sitesFile, Path.Combine(currentFolder, "Sites.xml"), true);
				sites = ReadXml<Collection<SiteSound>>(sitesFile);
			}

			if (xtea.EncipherFiles(SoundFiles(deviceLibrary, sites, settings), currentFolder, ref text) == false)
			{
				report.Append(text);
				return false;
			}
			report.Append(text);

			// cue.xml is written into the current directory.
			Module1.CreateCueFile();
			string cueFile = Path.Combine(currentFolder, "cue.xml");
			if (Path.GetFullPath("cue.xml") != Path.GetFullPath(cueFile))
			{
				File.Delete(cueFile);
				File.Move("cue.xml", cueFile);
			}

			WriteXml(Path.Combine(currentFolder, "DevID.xml"), DeviceIDs(deviceLibrary));

			string package = Path.Combine(settings.encryptedFilesPath, serialNumber + ".zip");
			if (File.Exists(package))
			{
				File.Delete(package);
			}
			Package zip = Package.Open(package, FileMode.CreateNew, FileAccess.ReadWrite);
			try
			{
				foreach (string file in Directory.GetFiles(currentFolder))
				{
					AddToZip(zip, file);
				}
			}
			finally
			{
				zip.Close();
			}
			report.AppendFormat("Package:\r\n{0}\r\n\r\n", package);

			// 0: the files stay in the current device folder and the package in the backup
			// folder; 1: also to the SD card folder; 2: also to the device.
			string destination = null;
			if (settings.fileDestination == 1)
			{
				destination = settings.sDCardDrivePath;
			}
			else if (settings.fileDestination == 2)
			{
				destination = spd.DevicePath;
			}
			if (destination != null)
			{
				// Sound files of an earlier initialization are enciphered with another key.
				text = "";
				foreach (string ext in new string[] { "wev", "ecg", "ecp", "lng" })
				{
					if (Module1.DeleteFileType(destination, ext, ref text) == false)
					{
						report.Append(text);
						return false;
					}
				}
				report.Append(text);
				report.AppendFormat("Copy files to:\r\n{0}\r\n", destination);
				foreach (string file in Directory.GetFiles(currentFolder))
				{
					File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
				}
				File.Copy(package, Path.Combine(destination, Path.GetFileName(package)), true);
			}
			return true;
		}

		/// <summary>
		/// All scenarios: the library of the current profile, named after it. Otherwise the
		/// libraries of the scenario list file.
		/// </summary>
		private static Collection<StethoscopeLibrary> GetDeviceLibrary(StanPatAppUserConfigSection settings)
		{
			if (settings.scenariosListUploadOption == 0)
			{
				StethoscopeLibrary library = new StethoscopeLibrary();
				library.Name = UserSettings.Name;
				library.groups = ReadXml<Collection<Group>>(Path.Combine(UserSettings.sourceFilesPath, "SimScope.xml"));
				return new Collection<StethoscopeLibrary> { library };
			}
			return ReadXml<Collection<StethoscopeLibrary>>(settings.scenariosForUpload);
		}

		/// <summary>
		/// As the device keeps its library: the "SimScope" library in SimScope.xml, the others in
		/// Dev.xml, zipped into Dev.zip.
		/// </summary>
		private static void WriteDeviceLibrary(Collection<StethoscopeLibrary> deviceLibrary, string outputFolder)
		{
			StethoscopeLibrary simScopeLibrary = null;
			Collection<StethoscopeLibrary> otherLibraries = new Collection<StethoscopeLibrary>();

			foreach (StethoscopeLibrary library in deviceLibrary)
			{
				if (library.Name.StartsWith("SimScope"))
				{
					simScopeLibrary = library;
				}
				else
				{
					otherLibraries.Add(library);
				}
			}
			if (simScopeLibrary != null)
			{
				WriteXml(Path.Combine(outputFolder, "SimScope.xml"), simScopeLibrary.groups);
			}
			if (otherLibraries.Count != 0)
			{
				WriteXml(Path.Combine(outputFolder, "Dev.xml"), otherLibraries);
				ZipOtherFile(outputFolder);
			}
		}

		/// <summary>
		/// The sound files of the library (in the Source Files folder of the profile named like the
		/// library) and of the sites, each once, under its device file name. The heart sounds of the
		/// "SimScope_Bionic Hybrid Simulator" library also get their pulses (.ecp) and its lung
		/// sounds their breathing periods, which the play list names for site 5 (.lng).
		/// </summary>
		private static Collection<SourceAndDestination> SoundFiles(Collection<StethoscopeLibrary> deviceLibrary, Collection<SiteSound> sites, StanPatAppUserConfigSection settings)
		{
			Collection<SourceAndDestination> files = new Collection<SourceAndDestination>();
			Dictionary<string, bool> added = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

			foreach (StethoscopeLibrary library in deviceLibrary)
			{
				bool bionicHybridSimulator = library.Name == "SimScope_Bionic Hybrid Simulator";
				string sourceFolder = Path.Combine(settings.appDocumentsPath, "Devices", library.Name, "Source Files");

				foreach (Group group in library.groups)
				{
					foreach (Set set in group.Sets)
					{
						foreach (SiteSound ss in set.Sites)
						{
							if (added.ContainsKey(ss.FileName))
							{
								continue;
							}
							added[ss.FileName] = true;

							SourceAndDestination file = new SourceAndDestination();
							file.SourceFile = Path.Combine(sourceFolder, ss.LongFileName);
							file.DestinationFile = ss.FileName;
							file.saveWEV = true;
							if (bionicHybridSimulator)
							{
								file.generatePulse = ss.Site.SiteID >= 1 && ss.Site.SiteID <= 4;
								file.generateLung = ss.Site.SiteID >= 5 && ss.Site.SiteID <= 8;
								file.keepLung = ss.Site.SiteID == 5;
							}
							files.Add(file);
						}
					}
				}
			}

			foreach (SiteSound ss in sites)
			{
				if (added.ContainsKey(ss.FileName))
				{
					continue;
				}
				added[ss.FileName] = true;

				SourceAndDestination file = new SourceAndDestination();
				file.SourceFile = Path.Combine(settings.sitesSourceFilesPath, ss.LongFileName);
				file.DestinationFile = ss.FileName;
				file.saveWEV = true;
				files.Add(file);
			}
			return files;
		}

		/// <summary>
		/// The ID of each library's profile, under the name the device's play list and scenarios
		/// give its stethoscope ("SimScope" for the library in SimScope.xml).
		/// </summary>
		private static Collection<DeviceID> DeviceIDs(Collection<StethoscopeLibrary> deviceLibrary)
		{
			Collection<DeviceID> deviceIDs = new Collection<DeviceID>();

			foreach (StethoscopeLibrary library in deviceLibrary)
			{
				foreach (StanPatUserConfigSection userSettings in UserSettingsCollection)
				{
					if (userSettings != null && userSettings.Name == library.Name)
					{
						DeviceID deviceID = new DeviceID();
						deviceID.Name = library.Name.StartsWith("SimScope") ? "SimScope" : library.Name;
						deviceID.ID = userSettings.deviceID;
						deviceIDs.Add(deviceID);
						break;
					}
				}
			}
			return deviceIDs;
		}
	}
}
