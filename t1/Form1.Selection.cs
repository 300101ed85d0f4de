using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using StanPatDevice;
using StanPatDevices;

namespace t1
{
	/// <summary>
	/// Scenario selection: the sound sets chosen from the library tree, their removal, and the
	/// save of the selection to the device or as a custom scenario.
	/// </summary>
	public partial class Form1
	{
		/// <summary>
		/// The set chosen in the library tree becomes the group set of its group in its
		/// stethoscope's selection; a set already selected for that group is replaced.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			StanPatDeviceClass spd = StanPatDevicesClass.SelectedStanPat;
			TreeNode node = treeView1.SelectedNode;
			if (spd == null)
			{
				return;
			}
			// Only a set node (stethoscope > group > set) can be added.
			if (node == null || node.Level != 2)
			{
				MessageBox.Show("Please select a Sound Set from the Library", "SimScope");
				return;
			}

			Stethoscope stethoscope = spd.Stethoscopes[node.Parent.Parent.Index];
			Group group = stethoscope.Groups[node.Parent.Index];
			Set set = group.Sets[node.Index];

			// The selection gets its own copy of the set's sounds: their volume and mute change in
			// the scenario panels and reach the library only through UpdateCustomVolume.
			Set soundSet = new Set(set.Name);
			foreach (SiteSound siteSound in set.Sites)
			{
				soundSet.Sites.Add(new SiteSound(siteSound));
			}
			GroupSet groupSet = new GroupSet(group.Name, soundSet);

			Collection<GroupSet> groupSets = stethoscope.Selection.GroupSets;
			int index = -1;
			for (int i = 0; i < groupSets.Count; i++)
			{
				if (groupSets[i].Name == group.Name)
				{
					index = i;
					break;
				}
			}
			if (index >= 0)
			{
				groupSets[index] = groupSet;
			}
			else
			{
				groupSets.Add(groupSet);
			}

			ShowSelection(this, spd);
		}

		/// <summary>
		/// Removes from the selection the group set named by SelectedGroupName (the focused
		/// scenario panel, or the group of the set chosen in the tree), after the user confirms.
		/// With Tag false (Replace, btnReplace_Click) it removes without asking and says nothing when
		/// the group is not selected.
		/// </summary>
		private void btnRemove_Click(object sender, EventArgs e)
		{
			bool ask = !(btnRemove.Tag is bool && (bool)btnRemove.Tag == false);
			btnRemove.Tag = null;

			StanPatDeviceClass spd = StanPatDevicesClass.SelectedStanPat;
			if (spd == null)
			{
				return;
			}

			// SelectedGroupName reads "<stethoscope>\<group>".
			string selectedGroupName = spd.SelectedGroupName;
			int separator = selectedGroupName == null ? -1 : selectedGroupName.LastIndexOf('\\');
			GroupSet groupSet = null;
			Stethoscope stethoscope = null;
			if (separator > 0)
			{
				string stethoscopeName = selectedGroupName.Substring(0, separator);
				string groupName = selectedGroupName.Substring(separator + 1);
				foreach (Stethoscope s in spd.Stethoscopes)
				{
					if (s.Name == stethoscopeName)
					{
						foreach (GroupSet g in s.Selection.GroupSets)
						{
							if (g.Name == groupName)
							{
								stethoscope = s;
								groupSet = g;
								break;
							}
						}
					}
				}
			}

			if (groupSet == null)
			{
				if (ask)
				{
					MessageBox.Show("Please select a Sound Set from the Scenario", "SimScope");
				}
				return;
			}
			if (ask && MessageBox.Show(string.Format("Do you want to remove {0} : {1} from the scenario?", groupSet.Name, groupSet.SoundSet.Name),
				"SimScope",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}

			stethoscope.Selection.GroupSets.Remove(groupSet);
			spd.SelectedGroupName = null;
			ShowSelection(this, spd);
		}

		/// <summary>
		/// With CustomScenario set (btnSaveScenario, btnDeleteScenario) saves or deletes that
		/// custom scenario; otherwise saves the selection to the device: over USB into its SD card
		/// once the card is mounted, over Wi-Fi as a playlist sent to it.
		/// </summary>
		private void btnSaveSelection_Click(object sender, EventArgs e)
		{
			StanPatDeviceClass spd = StanPatDevicesClass.SelectedStanPat;
			if (spd == null)
			{
				return;
			}

			if (spd.CustomScenario != null)
			{
				if (spd.ControlMode == 1)
				{
					UpdateStatus("Please Wait. Saving Custom Scenario ...");
					EnableProgressBar(true);
					SetLockOnForm(true);
					spd.RequestQueue.Enqueue(new SimScopeRequest(new StanPatDeviceClass.SendCommandDelegate(spd.SendCommand), "a"));
					// The scenario branch of the thread proc reads CustomScenario; it is cleared
					// afterwards so the next Save saves the selection again.
					Thread thd = new Thread(() =>
					{
						WaitSDCardMountSaveSelectionThreadProc(null);
						spd.CustomScenario = null;
					});
					thd.Start();
				}
				else
				{
					// The scenario files of a Wi-Fi device are kept in its local folder, which
					// needs no mounting.
					if (SavePlaylist(null))
					{
						UpdateCustomScenario(spd.CustomScenarioDeleteOperation ? null : spd.CustomScenario);
						StanPatDevicesClass.CustomScenariosXMLtoCSV();
						UpdateStatus("Operation was successful.");
					}
					else
					{
						UpdateStatus("Operation failed.");
					}
					spd.CustomScenario = null;
				}
				return;
			}

			if (spd.ControlMode == 1)
			{
				StanPatConfigParameter stanPatConfigParameter = new StanPatConfigParameter(
					cbLockSiteVerification.Checked,
					(int)(rbSiteID.Checked ? PlayModeEnum.bySiteID : PlayModeEnum.byVerification));
				UpdateStatus("Please Wait. Saving Scenario ...");
				EnableProgressBar(true);
				SetLockOnForm(true);
				// Enqueue request to unlock SD card.
				spd.RequestQueue.Enqueue(new SimScopeRequest(new StanPatDeviceClass.SendCommandDelegate(spd.SendCommand), "a"));
				Thread thd = new Thread(WaitSDCardMountSaveSelectionThreadProc);
				thd.Start(stanPatConfigParameter);
			}
			else
			{
				TXWiFiSelection(spd, spd);
			}
		}

		/// <summary>
		/// Shows the current custom scenario (null clears it) and the selected device's custom
		/// scenarios.
		/// </summary>
		public static void UpdateCustomScenario(string scenario)
		{
			OnForm(f =>
			{
				f.txtScenario.Text = scenario ?? "";
				f.lbScenarios.Items.Clear();
				StanPatDeviceClass spd = StanPatDevicesClass.SelectedStanPat;
				if (spd != null && spd.CustomScenarios != null)
				{
					foreach (string file in spd.CustomScenarios)
					{
						f.lbScenarios.Items.Add(Path.GetFileNameWithoutExtension(file));
					}
				}
			});
		}

		/// <summary>
		/// Fills CurrentPlayList with what the save that just wrote playlist.txt chose: byte 0 the
		/// number of entries, then 6-byte entries of a code (3 characters), a volume (2 digits,
		/// 63 = mute) and a flag (1 character). The first entry is the play mode of playlist.txt
		/// ("PLM", the mode, "0"); then each selected sound with the volume or mute the selection
		/// holds (its sound ID, which the device has on its card, and "1"); then the site
		/// verification lines of playlist.txt ("9" and the site ID, the flag 2 when locked). This
		/// layout is the program's own choice. False when there is no playlist or the entries do
		/// not fit in the 397 bytes.
		/// </summary>
		public static bool CreateWiFiPlaylist(StanPatDeviceClass spd)
		{
			try
			{
				string[] lines = File.ReadAllLines(Path.Combine(spd.DevicePath, "playlist.txt"));
				List<string> entries = new List<string>();
				entries.Add(string.Format("PLM{0:00}0", int.Parse(lines[0].Substring("PlayMode=".Length))));
				foreach (Stethoscope stethoscope in spd.Stethoscopes)
				{
					if (stethoscope.Selection == null)
					{
						continue;
					}
					foreach (GroupSet groupSet in stethoscope.Selection.GroupSets)
					{
						foreach (SiteSound siteSound in groupSet.SoundSet.Sites)
						{
							entries.Add(string.Format("{0}{1:00}1", siteSound.SoundID, siteSound.Mute ? 63 : ((siteSound.Volume * 62) + 50) / 100));
						}
					}
				}
				// The site verification lines read "9<site ID>,<file name>,<volume>,<flag>".
				foreach (string line in lines)
				{
					string[] fields = line.Split(',');
					if (fields.Length == 4 && spd.Stethoscopes.Any(s => s.SitesNameSound.Any(site => fields[0] == string.Format("9{0:00}", site.Site.SiteID) && fields[1].Trim() == site.FileName)))
					{
						entries.Add(fields[0] + fields[2] + fields[3]);
					}
				}

				// TXWiFiSelection shortens the array when it sends the playlist.
				spd.CurrentPlayList = new byte[397];
				spd.CurrentPlayList[0] = (byte)entries.Count;
				for (int i = 0; i < entries.Count; i++)
				{
					Encoding.ASCII.GetBytes(entries[i], 0, 6, spd.CurrentPlayList, 1 + i * 6);
				}
				return true;
			}
			catch (Exception ex)
			{
				AppendText(string.Format("CreateWiFiPlaylist() throws exception: {0}\r\n", ex.Message));
				return false;
			}
		}
	}
}
