/*
 * Keeps application settings and device profiles as sections of the per-user roaming-and-local exe
 * configuration, and keeps a list of SimScope units in an XML file beside it.
 * GetUserConfigSections must run first: on a first run it creates the AppUserConfig section and an
 * empty list file, then caches a detached copy of the app settings in a static field and gathers
 * every section whose key starts with UserConfig, creating four default profiles when none exist.
 * The update and delete methods reopen the configuration on each call, change sections in place or
 * add new ones, and save. The SimScope helpers reread the XML file on every call and rewrite it
 * whole.
 */
namespace t1
{
	using System;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Configuration;
	using System.Reflection;
	using System.Xml.Serialization;

	#region AppUserConfig
	/// <summary>
	/// Application-wide settings, stored as attributes of the AppUserConfig element.
	/// </summary>
	[DefaultMember("Item")]
	public class StanPatAppUserConfigSection : ConfigurationSection
	{
		#region StanPatAppUserConfigSection
		/************************************************************************/
		/*                                      Methods														*/
		/************************************************************************/
		public StanPatAppUserConfigSection(StanPatAppUserConfigSection config)
		{
			// Copies each setting through the setters into a new section that belongs to no
			// Configuration object, so edits to the copy reach the file only when it is passed to
			// UpdateAppUserConfigSection. A setting added to the class must also be copied here,
			// or the copy will not carry its stored value.
			this.selectedDevice = config.selectedDevice;
			this.sitesSourceFilesPath = config.sitesSourceFilesPath;
			this.encryptedFilesPath = config.encryptedFilesPath;
			this.appDocumentsPath = config.appDocumentsPath;
			this.sDCardPath = config.sDCardPath;
			this.currentStanPatPath = config.currentStanPatPath;
			this.sDCardDrivePath = config.sDCardDrivePath;
			this.fileDestination = config.fileDestination;
			this.initializationType = config.initializationType;
			this.scenariosForUpload = config.scenariosForUpload;
			this.customScenariosFolder = config.customScenariosFolder;
			this.scenariosListUploadOption = config.scenariosListUploadOption;
			this.applicationRegistrationKey = config.applicationRegistrationKey;
			this.debugEnabled = config.debugEnabled;
			this.simScopeIPAddress = config.simScopeIPAddress;
			this.simScopePort = config.simScopePort;
			this.udpPort = config.udpPort;
			this.multicastIP = config.multicastIP;
			this.lastSSID = config.lastSSID;
			this.lastInterfaceGuid = config.lastInterfaceGuid;
			this.wiFiAutoConnect = config.wiFiAutoConnect;
			this.delayStartMulticast = config.delayStartMulticast;
			this.timeOutMode = config.timeOutMode;
			this.cacheFiles = config.cacheFiles;
		}

		public StanPatAppUserConfigSection()
		{
			// First-run defaults. The configuration system also builds sections through this
			// constructor when it reads the file, and the stored attributes then replace these
			// values. 0x36DE is 14046, one below the default UDPPort of 14047, and 0x28 is 40.
			this.selectedDevice = "SimScope";
			this.sitesSourceFilesPath = "";
			this.appDocumentsPath = "";
			this.encryptedFilesPath = "";
			this.sDCardPath = "";
			this.currentStanPatPath = "";
			this.scenariosForUpload = "";
			this.customScenariosFolder = "";
			this.scenariosListUploadOption = 0;
			this.sDCardDrivePath = "";
			this.fileDestination = 0;
			this.initializationType = 0;
			this.applicationRegistrationKey = "";
			this.debugEnabled = false;
			this.simScopeIPAddress = "192.168.100.77";
			this.simScopePort = 0x36DE;
			this.udpPort = 14047;
			this.multicastIP = "239.0.0.0";
			this.lastSSID = "";
			this.lastInterfaceGuid = Guid.Empty;
			this.wiFiAutoConnect = false;
			this.delayStartMulticast = 0x28;
			this.timeOutMode = 2;
			this.cacheFiles = true;
		}


		/// <summary>
		/// ************************************************************************
		/// *                                   Functions
		/// ************************************************************************
		/// </summary>
		public static StanPatAppUserConfigSection UpdateAppUserConfigSection(StanPatAppUserConfigSection appUserConfigSection)
		{
			// Writes each property of the argument into the AppUserConfig section of a freshly
			// opened configuration, saves, then reopens the file and returns the section read back
			// from it. The section must already exist, as GetUserConfigSections ensures; otherwise
			// the loop fails. That failure, like any other exception, returns null.
			try
			{
				var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

				// The section GetUserConfigSections made takes the values in place: on Mono,
				// Sections.Add throws after Sections.Remove of the same name.
				var section = (StanPatAppUserConfigSection)config.Sections["AppUserConfig"];
				// Iterating the declared ConfigurationProperty set covers every setting, so a new
				// property needs no change here.
				foreach (ConfigurationProperty property in section.Properties)
				{
					section[property] = appUserConfigSection[property];
				}
				// Full mode writes every property, not only the changed ones, so all the
				// IsRequired attributes are present on the next load.
				config.Save(ConfigurationSaveMode.Full);

				return (StanPatAppUserConfigSection)(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).GetSection("AppUserConfig"));
			}
			catch (Exception)
			{
				return null;
			}
		}
		#endregion
		#region SettingProperty
		/// <summary>
		/// Each property keeps its value in the base element under the quoted key, which is also
		/// the XML attribute name in the saved file. All of them are IsRequired, so a file that
		/// lacks one of these attributes fails to load, and renaming a key breaks files that were
		/// saved earlier.
		/// </summary>
		[UserScopedSetting()]
		[ConfigurationProperty("SelectedDevice", IsRequired = true)]
		public string selectedDevice
		{
			get
			{
				return (string)(base["SelectedDevice"]);
			}
			set
			{
				base["SelectedDevice"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("CacheFiles", IsRequired = true)]
		public bool cacheFiles
		{
			get
			{
				return (bool)(base["CacheFiles"]);
			}
			set
			{
				base["CacheFiles"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("TimeOutMode", IsRequired = true)]
		public int timeOutMode
		{
			get
			{
				return (int)(base["TimeOutMode"]);
			}
			set
			{
				base["TimeOutMode"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("SitesSourceFilesPath", IsRequired = true)]
		public string sitesSourceFilesPath
		{
			get
			{
				return (string)(base["SitesSourceFilesPath"]);
			}
			set
			{
				base["SitesSourceFilesPath"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("WiFiAutoConnect", IsRequired = true)]
		public bool wiFiAutoConnect
		{
			get
			{
				return (bool)(base["WiFiAutoConnect"]);
			}
			set
			{
				base["WiFiAutoConnect"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("DelayStartMulticast", IsRequired = true)]
		public int delayStartMulticast
		{
			get
			{
				return (int)(base["DelayStartMulticast"]);
			}
			set
			{
				base["DelayStartMulticast"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("SimScopePort", IsRequired = true)]
		public int simScopePort
		{
			get
			{
				return (int)(base["SimScopePort"]);
			}
			set
			{
				base["SimScopePort"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("LastSSID", IsRequired = true)]
		public string lastSSID
		{
			get
			{
				return (string)(base["LastSSID"]);
			}
			set
			{
				base["LastSSID"] = value;
			}
		}

		/// <summary>
		/// Defaults to Guid.Empty. The configuration system converts it to text in the file and
		/// parses it back when loading.
		/// </summary>
		[UserScopedSetting()]
		[ConfigurationProperty("LastInterfaceGuid", IsRequired = true)]
		public Guid lastInterfaceGuid
		{
			get
			{
				return (Guid)(base["LastInterfaceGuid"]);
			}
			set
			{
				base["LastInterfaceGuid"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("UDPPort", IsRequired = true)]
		public int udpPort
		{
			get
			{
				return (int)(base["UDPPort"]);
			}
			set
			{
				base["UDPPort"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("SimScopeIPAddress", IsRequired = true)]
		public string simScopeIPAddress
		{
			get
			{
				return (string)(base["SimScopeIPAddress"]);
			}
			set
			{
				base["SimScopeIPAddress"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("MulticastIP", IsRequired = true)]
		public string multicastIP
		{
			get
			{
				return (string)(base["MulticastIP"]);
			}
			set
			{
				base["MulticastIP"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("DebugEnabled", IsRequired = true)]
		public bool debugEnabled
		{
			get
			{
				return (bool)(base["DebugEnabled"]);
			}
			set
			{
				base["DebugEnabled"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("ApplicationRegistrationKey", IsRequired = true)]
		public string applicationRegistrationKey
		{
			get
			{
				return (string)(base["ApplicationRegistrationKey"]);
			}
			set
			{
				base["ApplicationRegistrationKey"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("ScenariosListUploadOption", IsRequired = true)]
		public int scenariosListUploadOption
		{
			get
			{
				return (int)(base["ScenariosListUploadOption"]);
			}
			set
			{
				base["ScenariosListUploadOption"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("InitializationType", IsRequired = true)]
		public int initializationType
		{
			get
			{
				return (int)(base["InitializationType"]);
			}
			set
			{
				base["InitializationType"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("FileDestination", IsRequired = true)]
		public int fileDestination
		{
			get
			{
				return (int)(base["FileDestination"]);
			}
			set
			{
				base["FileDestination"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("SDCardDrivePath", IsRequired = true)]
		public string sDCardDrivePath
		{
			get
			{
				return (string)(base["SDCardDrivePath"]);
			}
			set
			{
				base["SDCardDrivePath"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("EncryptedFilesPath", IsRequired = true)]
		public string encryptedFilesPath
		{
			get
			{
				return (string)(base["EncryptedFilesPath"]);
			}
			set
			{
				base["EncryptedFilesPath"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("AppDocumentsPath", IsRequired = true)]
		public string appDocumentsPath
		{
			get
			{
				return (string)(base["AppDocumentsPath"]);
			}
			set
			{
				base["AppDocumentsPath"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("SDCardPath", IsRequired = true)]
		public string sDCardPath
		{
			get
			{
				return (string)(base["SDCardPath"]);
			}
			set
			{
				base["SDCardPath"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("CurrentStanPatPath", IsRequired = true)]
		public string currentStanPatPath
		{
			get
			{
				return (string)(base["CurrentStanPatPath"]);
			}
			set
			{
				base["CurrentStanPatPath"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("ScenariosForUpload", IsRequired = true)]
		public string scenariosForUpload
		{
			get
			{
				return (string)(base["ScenariosForUpload"]);
			}
			set
			{
				base["ScenariosForUpload"] = value;
			}
		}

		[UserScopedSetting()]
		[ConfigurationProperty("CustomScenariosFolder", IsRequired = true)]
		public string customScenariosFolder
		{
			get
			{
				return (string)(base["CustomScenariosFolder"]);
			}
			set
			{
				base["CustomScenariosFolder"] = value;
			}
		}
		#endregion
	}
	#endregion

	#region UserConfig
	/// <summary>
	/// One device profile. Only name and deviceID are written to the file, and each profile gets
	/// its own unique section key beginning with UserConfig.
	/// </summary>
	[DefaultMember("Item")]
	public class StanPatUserConfigSection : ConfigurationSection
	{
		#region Static
		/************************************************************************/
		/*                                       Static                                          */
		/************************************************************************/
		public static StanPatAppUserConfigSection AppUserConfigSection;
		/// <summary>
		/// This is not a ConfigurationProperty, so it is never saved. GetUserConfigSections sets it
		/// from selectedDevice, and UpdateUserConfigSection copies it from its argument onto the
		/// reloaded instance.
		/// </summary>
		public bool selected;
		/// <summary>
		/// Set to true by the parameterless constructor and by SaveSimScopesData, and set to false
		/// after LoadSimScopesData reads the file. Being static, it is shared by all profiles.
		/// </summary>
		public static bool NewWiFiSimScopeList;
		#endregion
		#region StanPatUserConfigSection
		/************************************************************************/
		/*                                      Methods														*/
		/************************************************************************/
		//---------------------------------------------
		public StanPatUserConfigSection(StanPatUserConfigSection config)
		{
			// Builds a detached profile from another one, copying the unsaved selected flag along
			// with the stored values. GetUserConfigSections derives its default profiles this way.
			this.selected = config.selected;
			this.Name = config.Name;
			this.deviceID = config.deviceID;
		}

		//---------------------------------------------------
		public StanPatUserConfigSection()
		{
			// The default name SimScope matches the default selectedDevice, which is why selected
			// starts as true. Loading a profile section from the file also runs this constructor,
			// so NewWiFiSimScopeList becomes true whenever a profile is created.
			this.Name = "SimScope";
			this.deviceID = "0";
			this.selected = true;
			NewWiFiSimScopeList = true;
		}

		#region SettingProperty
		/// <summary>
		/// The keys are lowercase here. Profiles are matched by this Name in the update, delete and
		/// selection code, using an exact, case-sensitive comparison.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true)]
		[UserScopedSetting()]
		public string Name
		{
			get
			{
				return (string)(base["name"]);
			}
			set
			{
				base["name"] = value;
			}
		}

		[ConfigurationProperty("deviceID", IsRequired = true)]
		[UserScopedSetting()]
		public string deviceID
		{
			get
			{
				return (string)(base["deviceID"]);
			}
			set
			{
				base["deviceID"] = value;
			}
		}


		/// <summary>
		/// Computed on each read and not stored. It needs AppUserConfigSection to be set by
		/// GetUserConfigSections first. For appDocumentsPath D:\Docs and Name SimScope, it gives
		/// D:\Docs\Devices\SimScope\Source Files.
		/// </summary>
		public string sourceFilesPath
		{
			get
			{
				return Path.Combine(StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath, "Devices", this.Name, "Source Files");
			}
		}
		#endregion

		/// <summary>
		/// ************************************************************************
		/// *                                   Functions
		/// ************************************************************************
		/// </summary>
		public static Collection<StanPatUserConfigSection> GetUserConfigSections()
		{
			// The path of this configuration file also decides the folder that holds
			// SimScopesData.xml.
			var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

			// On a first run the app section is created, saved, and an empty SimScope list file is
			// written beside it.
			if (configuration.Sections["AppUserConfig"] == null)
			{
				AppUserConfigSection = new StanPatAppUserConfigSection();
				// The default definition level allows this section only in application-level
				// files; MachineToLocalUser lets it be saved in the per-user file.
				AppUserConfigSection.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
				// ForceSave writes the section even though nothing in it has changed since it was
				// constructed.
				AppUserConfigSection.SectionInformation.ForceSave = true;
				configuration.Sections.Add("AppUserConfig", AppUserConfigSection);
				configuration.Save(ConfigurationSaveMode.Full);
				SaveSimScopesData(new Collection<SimScope>());
			}
			// A detached copy is cached, so changes made through AppUserConfigSection stay in
			// memory until they are passed to UpdateAppUserConfigSection.
			AppUserConfigSection = new StanPatAppUserConfigSection((StanPatAppUserConfigSection)configuration.GetSection("AppUserConfig"));

			//read all sections in config file
			var userConfigSections = new Collection<StanPatUserConfigSection>();
			if (configuration.Sections.Count > 0)
			{
				for (int x = 0; x < configuration.Sections.Count; x++)
				{
					// Profiles are found by their key prefix. Any section whose key starts with
					// UserConfig must be a StanPatUserConfigSection, or the cast throws.
					string baseName = configuration.Sections.Keys[x];
					if (baseName.StartsWith("UserConfig"))
					{
						StanPatUserConfigSection stanPatUserConfigSection = (StanPatUserConfigSection)configuration.Sections[baseName];
						userConfigSections.Add(stanPatUserConfigSection);

						// Every profile whose Name equals selectedDevice is marked as selected,
						// and all others are unmarked. With the defaults, the profile named
						// SimScope is the one selected.
						if (stanPatUserConfigSection.Name == AppUserConfigSection.selectedDevice)
						{
							userConfigSections[userConfigSections.Count - 1].selected = true;
						}
						else
						{
							userConfigSections[userConfigSections.Count - 1].selected = false;
						}
					}
				}
			}

			// With no profiles yet, four defaults are saved: SimScope, which is selected, and
			// three unselected ones with deviceIDs E, D and F. Each list entry is whatever
			// UpdateUserConfigSection returned, so an entry is null if its save failed.
			if (userConfigSections.Count == 0)
			{
				var userConfigSection = new StanPatUserConfigSection();
				userConfigSections.Add(StanPatUserConfigSection.UpdateUserConfigSection(userConfigSection));
				// Each copy starts from the unsaved default and then gets its own name and ID,
				// with selected cleared.
				var bhs = new StanPatUserConfigSection(userConfigSection);
				bhs.Name = "Bionic Hybrid Simulator";
				bhs.deviceID = "E";
				bhs.selected = false;
				userConfigSections.Add(StanPatUserConfigSection.UpdateUserConfigSection(bhs));
				var simScope_BHS = new StanPatUserConfigSection(userConfigSection);
				simScope_BHS.Name = "SimScope_Bionic Hybrid Simulator";
				simScope_BHS.deviceID = "D";
				simScope_BHS.selected = false;
				userConfigSections.Add(StanPatUserConfigSection.UpdateUserConfigSection(simScope_BHS));
				var bps = new StanPatUserConfigSection(userConfigSection);
				bps.Name = "Blood Pressure Simulator";
				bps.deviceID = "F";
				bps.selected = false;
				userConfigSections.Add(StanPatUserConfigSection.UpdateUserConfigSection(bps));
			}

			return userConfigSections;
		}

		//---------------------------------------------
		public static StanPatUserConfigSection UpdateUserConfigSection(StanPatUserConfigSection userConfigSection)
		{
			try
			{
				// Saves a profile. An existing section with the same Name takes its values in place
				// (on Mono, Sections.Add throws after Sections.Remove of the same name). Otherwise a
				// new section name is created.
				userConfigSection.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
				// These two settings matter only when the argument itself is added as a new
				// section below.
				userConfigSection.SectionInformation.ForceSave = true;

				// Find any existing section with the same name as the current configuration.
				string fullName = null;
				bool found = false;
				// A fresh Configuration is opened on each call, so the instances handed out
				// earlier are not the ones edited here.
				var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
				for (int x = 0; x < configuration.Sections.Count; x++)
				{
					fullName = configuration.Sections.Keys[x];
					if (fullName.StartsWith("UserConfig"))
					{
						var stanPatUserConfigSection = (StanPatUserConfigSection)configuration.Sections[fullName];
						// Only the first section with a matching Name is changed.
						if (stanPatUserConfigSection.Name == userConfigSection.Name)
						{
							// Only deviceID is copied, because Name already matches and selected
							// is not stored. Since the loop breaks here, fullName keeps the key of
							// this section for the reload below.
							stanPatUserConfigSection.deviceID = userConfigSection.deviceID;
							found = true;
							break;
						}
					}
				}

				// When nothing matched, the key left over from the loop is replaced before the
				// argument is added.
				if (!found)
				{
					// Create a unique name.
					// For example, "UserConfig" plus a tick count gives a name such as
					// "UserConfig638000000000000000".
					fullName = "UserConfig" + DateTime.UtcNow.Ticks;
					configuration.Sections.Add(fullName, userConfigSection);
				}
				// This save writes every section of the configuration in full, not only this
				// profile.
				configuration.Save(ConfigurationSaveMode.Full);

				// Returns the instance reloaded from disk, not the argument, or null on any
				// failure. selected is not saved, so it is taken from the argument.
				var savedSection = (StanPatUserConfigSection)(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).GetSection(fullName));
				savedSection.selected = userConfigSection.selected;
				return savedSection;
			}
			catch (Exception)
			{
				return null;
			}
		}

		//---------------------------------------------
		public static bool DeleteUserConfigSection(StanPatUserConfigSection userConfigSection)
		{
			// Removes the first profile whose Name equals that of the argument, saves, and
			// refreshes that section in the ConfigurationManager cache so a later GetSection
			// rereads it from disk. It returns true only after a removal, and returns false when
			// nothing matches or any exception occurs.
			try
			{
				userConfigSection.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
				userConfigSection.SectionInformation.ForceSave = true;

				// Remove any existing sections with the same name as the current configuration.
				string fullName = null;
				var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

				for (int x = 0; x < configuration.Sections.Count; x++)
				{
					fullName = configuration.Sections.Keys[x];
					if (fullName.StartsWith("UserConfig"))
					{
						var stanPatUserConfigSection = (StanPatUserConfigSection)configuration.Sections[fullName];
						if (stanPatUserConfigSection.Name == userConfigSection.Name)
						{
							// Returning straight after Remove means the loop never indexes Keys
							// again after the collection has shrunk.
							configuration.Sections.Remove(fullName);
							configuration.Save(ConfigurationSaveMode.Full);
							ConfigurationManager.RefreshSection(fullName);
							return true;
						}
					}
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}
		//---------------------------------------------
		public static void DeleteSimScopesIP(string ip)
		{
			// Rebuilds the list without any entry whose IPAddress equals ip, then rewrites the
			// whole file. When no file exists, an empty list is written, which creates the file.
			// Errors from reading or writing the file propagate to the caller.
			Collection<SimScope> simScopes = StanPatUserConfigSection.LoadSimScopesData();
			Collection<SimScope> newSimScopes = new Collection<SimScope>();
			if (simScopes != null)
			{
				foreach (SimScope simScope in simScopes)
				{
					if (simScope.IPAddress != ip)
					{
						newSimScopes.Add(simScope);
					}
				}
			}
			StanPatUserConfigSection.SaveSimScopesData(newSimScopes);
		}
		//---------------------------------------------
		public static void DeleteSimScopesSN(string sn)
		{
			// Works like DeleteSimScopesIP, but matches on SerialNumber instead.
			Collection<SimScope> simScopes = StanPatUserConfigSection.LoadSimScopesData();
			Collection<SimScope> newSimScopes = new Collection<SimScope>();
			if (simScopes != null)
			{
				foreach (SimScope simScope in simScopes)
				{
					if (simScope.SerialNumber != sn)
					{
						newSimScopes.Add(simScope);
					}
				}
			}
			StanPatUserConfigSection.SaveSimScopesData(newSimScopes);
		}
		//---------------------------------------------
		public static string GetName(string sn)
		{
			// Returns the Name of the first entry with this exact serial number. It returns null
			// when nothing matches or no list file exists. Each call rereads the file.
			Collection<SimScope> simScopes = StanPatUserConfigSection.LoadSimScopesData();

			if (simScopes != null)
			{
				foreach (SimScope simScope in simScopes)
				{
					if (simScope.SerialNumber == sn)
					{
						return simScope.Name;
					}
				}
			}
			return null;
		}
		//---------------------------------------------
		public static bool SNExist(string sn)
		{
			// Returns true when any entry has this exact serial number, and false when none does
			// or no list file exists.
			Collection<SimScope> simScopes = StanPatUserConfigSection.LoadSimScopesData();

			if (simScopes != null)
			{
				foreach (SimScope simScope in simScopes)
				{
					if (simScope.SerialNumber == sn)
					{
						return true;
					}
				}
			}
			return false;
		}
		//---------------------------------------------
		public static bool IPAddressExist(string ip)
		{
			// Returns true when any entry has this exact IP address text, and false when none does
			// or no list file exists.
			Collection<SimScope> simScopes = StanPatUserConfigSection.LoadSimScopesData();

			if (simScopes != null)
			{
				foreach (SimScope simScope in simScopes)
				{
					if (simScope.IPAddress == ip)
					{
						return true;
					}
				}
			}
			return false;
		}
		//---------------------------------------------
		public static Collection<SimScope> LoadSimScopesData()
		{
			// The list lives in the folder of the per-user configuration file, so it follows that
			// file's location.
			var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

			string fileName = Path.Combine(Path.GetDirectoryName(configuration.FilePath), "SimScopesData.xml");
			// A missing file gives null rather than an empty list, and the lookup and delete
			// helpers treat null as having no entries.
			if (File.Exists(fileName))
			{
				using FileStream fs = new FileStream(fileName, FileMode.Open);
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(Collection<SimScope>));
				Collection<SimScope> simScopes = (Collection<SimScope>)xmlSerializer.Deserialize(fs);
				fs.Close();
				// The flag is cleared only after the file has been read without error.
				NewWiFiSimScopeList = false;
				return simScopes;
			}
			else
			{
				return null;
			}
		}
		//---------------------------------------------
		public static bool SaveSimScopesData(Collection<SimScope> simScopes)
		{
			// FileMode.Create replaces any existing file, so the given collection becomes the
			// whole list. The method always returns true when it returns, because failures surface
			// as exceptions instead.
			var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
			string fileName = Path.Combine(Path.GetDirectoryName(configuration.FilePath), "SimScopesData.xml");
			FileStream fs = new FileStream(fileName, FileMode.Create);

			XmlSerializer xmlSerializer = new XmlSerializer(typeof(Collection<SimScope>));
			xmlSerializer.Serialize(fs, simScopes);
			fs.Close();
			// The flag stays true until the next successful LoadSimScopesData.
			NewWiFiSimScopeList = true;
			return true;
		}
		#endregion
	}
	#endregion
}
