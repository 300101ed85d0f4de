using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using StanPatDevice;
using StanPatDevices;

namespace t1
{
	/// <summary>
	/// Library management from the main window: the sites (Sites.xml) and the sound sets
	/// (SimScope.xml of each profile).
	/// </summary>
	public partial class Form1
	{
		private void tsbSitesManagement_Click(object sender, EventArgs e)
		{
			try
			{
				using (SitesManagement sitesManagement = new SitesManagement(UserSettingsCollection))
				{
					sitesManagement.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("'tsbSitesManagement_Click()' throws exception: {0}", ex.Message), "SimScope");
				return;
			}
			ShowLibraryAgain();
		}

		private void tsbSoundSetsManagement_Click(object sender, EventArgs e)
		{
			try
			{
				using (SoundSetsManagement soundSetsManagement = new SoundSetsManagement(UserSettingsCollection))
				{
					soundSetsManagement.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("'tsbSoundSetsManagement_Click()' throws exception: {0}", ex.Message), "SimScope");
				return;
			}
			ShowLibraryAgain();
		}

		/// <summary>
		/// The files the dialogs read, made empty where they are missing: Sites.xml and the
		/// SimScope.xml of each profile's source files.
		/// </summary>
		private static void CreateLibraryFiles()
		{
			string sites = Path.Combine(StanPatUserConfigSection.AppUserConfigSection.sitesSourceFilesPath, "Sites.xml");
			if (!File.Exists(sites))
			{
				WriteXml(sites, new Collection<SiteSound>());
			}
			foreach (StanPatUserConfigSection userSettings in UserSettingsCollection)
			{
				string groups = Path.Combine(userSettings.sourceFilesPath, "SimScope.xml");
				if (!File.Exists(groups))
				{
					Directory.CreateDirectory(userSettings.sourceFilesPath);
					WriteXml(groups, new Collection<Group>());
				}
			}
		}

		/// <summary>
		/// Shows the library tree of the selected device again. The dialogs close with the same
		/// result after OK and Cancel, and Apply saves before either, so this runs after every close.
		/// </summary>
		private static void ShowLibraryAgain()
		{
			if (StanPatDevicesClass.SelectedStanPat != null)
			{
				PopulateTreeView(StanPatDevicesClass.SelectedStanPat, true);
			}
		}
	}
}
