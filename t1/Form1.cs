/*
 * Builds a device playlist from XML selection files, a sites file and the sound library, then
 * writes helper.txt and playlist.txt into pathPlayList. CreatePlaylist reads DevID.xml, Sel.xml
 * and SelDev.xml from pathSel and Sites.xml from pathSites, and accumulates every output line in
 * one StringBuilder. It branches on the hwID values "EEEEEE" and "FFFFFF". On any failed check it
 * shows a message box and returns false. ValidateSimScopeHeartLibrary walks a library's heart
 * sites, stores each site's computed minimum period on it and returns the collected problem
 * messages.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using StanPatDevice;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Communication;

namespace t1
{
    public partial class Form1
    {
		/// <summary>
		/// Returns true only after playlist.txt is written. helper.txt is written earlier, so a
		/// later failed check can leave a new helper.txt next to an older or missing playlist.txt.
		/// Exceptions are caught below, reported in a message box and turned into false.
		/// </summary>
		public static bool CreatePlaylist(string pathPlayList, string pathSel, string pathSites, Collection<StethoscopeLibrary> library, bool LockSiteVerification, Int32 PlayMode, string hwID)
		{
			// These hold the last .ecg, .ecp/.pls and .lng library lines seen in the library loop.
			// After that loop they become the fixed E95/E94/E93 or F91 entries at the end of the
			// playlist.
			string heartECG = null;
			string heartECP = null;
			string heartLNG = null;
			StringBuilder sbuilder = new StringBuilder();
			StreamWriter sw = null;

			try
			{
				// The first playlist line is always the play mode, for example "PlayMode=2"
				// followed by CRLF.
				sbuilder.AppendFormat($"PlayMode={PlayMode:0}{"\r\n"}");

				if (pathSel != null)
				{
					Collection<StethoscopeSelection> stethoscopeSelections = null;
					Collection<DeviceID> deviceIDs = new Collection<DeviceID>();
					
					// Without DevID.xml the device list holds one entry named "SimScope" with ID
					// "0", so GetSiteID below always receives a non-empty list.
					if (File.Exists(System.IO.Path.Combine(pathSel, "DevID.xml")))
					{
						using FileStream readerX = new FileStream(System.IO.Path.Combine(pathSel, "DevID.xml"), FileMode.Open);
						XmlSerializer xmlSerializerX = new XmlSerializer(typeof(Collection<DeviceID>));
						deviceIDs = (Collection<DeviceID>)xmlSerializerX.Deserialize(readerX);
						readerX.Close();
					}
					else
					{
						DeviceID deviceID = new DeviceID();
						deviceID.Name = "SimScope";
						deviceID.ID = "0";
						deviceIDs.Add(deviceID);
					}

					string ecgPath = null;

					if (File.Exists(System.IO.Path.Combine(pathSel, "Sel.xml")))
					{
						using FileStream reader = new FileStream(System.IO.Path.Combine(pathSel,"Sel.xml"), FileMode.Open);
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(StanPatSelection));
						StanPatSelection stanPatSelection = (StanPatSelection)xmlSerializer.Deserialize(reader);
						reader.Close();
						// Anything returned here is appended to the playlist as is, before the
						// per-device lines from SelDev.xml.
						StringBuilder result = Module1.GetSiteID(stanPatSelection, "SimScope", deviceIDs, hwID);

						if (result.ToString().Length > 0)
						{
							sbuilder.AppendLine(result.ToString());

							if (hwID == "EEEEEE")
							{
								if (!Module1.FindLungSounds(stanPatSelection))
								{
									MessageBox.Show(string.Format("Please select sounds for all Lung sites"), "SimScope");
									return false;
								}

								string res = result.ToString();

								if (res.Length > 0)
								{
									// 'E' + "94" is char-plus-string concatenation, so this
									// searches for the text "E94". Fewer than 16 characters after
									// the match makes Substring throw, which lands in the outer
									// catch.
									int findPos = res.IndexOf('E' + "94");

									if (findPos >= 0)
									{
										ecgPath = res.Substring(findPos, 16);
										findPos = ecgPath.IndexOf(".ecp");

										if (findPos < 0)
										{
											MessageBox.Show(string.Format($"Could not find ecp extension"), "SimScope");
											return false;
										}

										// Skipping the first 4 characters and taking findPos
										// characters keeps the extension. For "E94,heart1.ecp ..."
										// the ".ecp" is at index 10, and Substring(4, 10) yields
										// "heart1.ecp". findPos is at most 12 in a 16-character
										// string, so the range always fits.
										ecgPath = ecgPath.Substring(4, findPos);
									}
								}
							}
						}
					}

					if (File.Exists(System.IO.Path.Combine(pathSel, "SelDev.xml")))
					{
						using FileStream reader = new FileStream(System.IO.Path.Combine(pathSel, "SelDev.xml"), FileMode.Open);
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(Collection<StethoscopeSelection>));
						stethoscopeSelections = (Collection<StethoscopeSelection>)xmlSerializer.Deserialize(reader);
						reader.Close();

						SiteSound[] aSiteSound = null;
						int i = 0;

						// This hardware needs the heart file name found in Sel.xml. Its minimum
						// period picks which site-95 ECG entry is used for every device line
						// written below.
						if (hwID == "EEEEEE")
						{
							if (ecgPath == null)
							{
								MessageBox.Show(string.Format("Please select Heart Sounds"), "SimScope");
								return false;
							}

							int minPeriod = GetMinPeriodHeartECPFile(System.IO.Path.Combine(pathSel, ecgPath));
							List<SiteSound> siteSounds = new List<SiteSound>();

							// Every site-95 entry across all device selections must carry a
							// positive ECGFileLength. A value of -1 or any other non-positive
							// value aborts the whole playlist.
							foreach (StethoscopeSelection stethoscopeSelection in stethoscopeSelections)
							{
								foreach (GroupSet groupSet in stethoscopeSelection.stanPatSelection.GroupSets)
								{
									foreach (SiteSound siteSound in groupSet.SoundSet.Sites)
									{
										if (siteSound.Site.SiteID == 95)
										{
											if (siteSound.ECGFileLength > 0)
											{
												siteSounds.Add(siteSound);
											}
											else if (siteSound.ECGFileLength == -1)
											{
												MessageBox.Show(string.Format($"Failed parsing ECG file duration"), "SimScope");
												return false;
											}
											else
											{
												MessageBox.Show(string.Format($"Could not find ECG duration"), "SimScope");
												return false;
											}
										}
									}
								}
							}

							if (siteSounds.Count == 0)
							{
								MessageBox.Show(string.Format($"Could not find any ECG duration"), "SimScope");
								return false;
							}

							aSiteSound = siteSounds.ToArray();
							SiteSound siteSoundX = null;
							bool swapped = false;
								
							// Bubble sort by ECGFileLength in descending order. The loop repeats
							// until a full pass makes no swap.
							if (aSiteSound.Length > 1)
							{
								do
								{
									swapped = false;

									for (int j = 0; j < aSiteSound.Length - 1; j++)
									{
										int k = j + 1;

										if (aSiteSound[j].ECGFileLength < aSiteSound[k].ECGFileLength)
										{
											siteSoundX = aSiteSound[j];
											aSiteSound[j] = aSiteSound[k];
											aSiteSound[k] = siteSoundX;
											swapped = true;
										}
									}
								} while (swapped == true);
							}

							i = 0;

							// Stops at the first entry shorter than minPeriod. Because the list is
							// descending, that is the longest one still shorter. Example: lengths
							// 900, 700, 400 with minPeriod 600 give i = 2. If every entry is at
							// least minPeriod, i runs off the end and the playlist is refused.
							while ((i < aSiteSound.Length) && (minPeriod <= aSiteSound[i].ECGFileLength))
							{
								++i;
							}

							if (i == aSiteSound.Length)
							{
								MessageBox.Show(string.Format("Could not find ECG file to work with the selected Heart sound"), "SimScope");
								return false;
							}
						}

						foreach (StethoscopeSelection stethoscopeSelection in stethoscopeSelections)
						{
							StringBuilder siteLines = Module1.GetSiteID(stethoscopeSelection.stanPatSelection, stethoscopeSelection.Name, deviceIDs, hwID);

							if (siteLines.ToString().Length > 0)
							{
								// For this hardware, each device that has site entries gets the
								// one chosen ECG line (E95) instead of its own site text. siteLines is
								// only used to decide whether that line is written.
								if (hwID == "EEEEEE")
								{
									StringBuilder heartSelection = new StringBuilder();
									// Padding is counted from the original FileName, not the .ecg
									// name. A 6-character name gets 6 spaces. A name of 12 or more
									// characters gets none.
									heartSelection.Append($"{"E"}95,{Path.ChangeExtension(aSiteSound[i].FileName, ".ecg")}");

									for (int j = 0; j < (12 - aSiteSound[i].FileName.Length); j++)
									{
										heartSelection.Append(" ");
									}
									
									int volKX1;

									if (aSiteSound[i].Mute == true)
									{
										// Mute is encoded as 63. For Volume 0 to 100 the scaled
										// value stays within 0 to 62, so it never collides with
										// 63.
										volKX1 = 63;
									}
									else
									{
										// Scales a percentage to 0..62, rounding half up through
										// the +50. Example: Volume 50 gives (3100 + 50) / 100 =
										// 31, and Volume 100 gives 62.
										volKX1 = ((aSiteSound[i].Volume * 62) + 50) / 100;
									}

									// The volume is written as two digits, so 5 becomes "05". The
									// trailing field is fixed at 1 here.
									heartSelection.AppendFormat($",{volKX1:00},1");
									sbuilder.AppendLine(heartSelection.ToString());
								}
								else
								{
									sbuilder.AppendLine(siteLines.ToString());
								}
							}
						}
					}
				}

				// A missing Sites.xml leaves this empty, so no site lines are written.
				Collection<SiteSound> sites = new Collection<SiteSound>();

				if (File.Exists(System.IO.Path.Combine(pathSites, "Sites.xml")))
				{
					using FileStream readerX = new FileStream(System.IO.Path.Combine(pathSites, "Sites.xml"), FileMode.Open);
					XmlSerializer xmlSerializerX = new XmlSerializer(typeof(Collection<SiteSound>));
					sites = (Collection<SiteSound>)xmlSerializerX.Deserialize(readerX);
					readerX.Close();
				}

				// Only hardware other than the two special IDs gets these lines. Each line starts
				// with "9" and the two-digit site ID, so SiteID 3 becomes "903,".
				if ((hwID != "EEEEEE") && (hwID != "FFFFFF"))
				{
					foreach (SiteSound siteSound in sites)
					{
						StringBuilder sitem = new StringBuilder();
						sitem.Append($"9{siteSound.Site.SiteID:00},{siteSound.FileName}");

						for (int j = 0; j < (12 - siteSound.FileName.Length); j++)
						{
							sitem.Append(" ");
						}

						int volKX;

						if (siteSound.Mute == true)
						{
							volKX = 63;
						}
						else
						{
							volKX = ((siteSound.Volume * 62) + 50) / 100;
						}

						sitem.AppendFormat($",{volKX:00}");

						// The last field is 1 when site verification is unlocked and 2 when it is
						// locked.
						if (LockSiteVerification == false)
						{
							sitem.AppendFormat($",1");
						}
						else
						{
							sitem.AppendFormat($",2");
						}

						sbuilder.AppendLine(sitem.ToString());
					}
				}

				// helper.txt gets at most one line per library set. The line is built from sites
				// 1–4 or sites 5–8: an 8-character left-aligned short name followed by the four
				// sound IDs.
				StringBuilder helper = new StringBuilder();
				
				foreach (StethoscopeLibrary stethoscopeLibrary in library)
				{
					foreach (Group group in stethoscopeLibrary.groups)
					{
						foreach (Set set in group.Sets)
						{
							StringBuilder u = null;
							helper_t AUX = new helper_t();
							helper_t lungHelper = new helper_t();

							foreach (SiteSound siteSound in set.Sites)
							{
								// The short name comes only from site 1 (or site 5 for the second
								// group). A set without that site therefore shows "????????" even
								// when its other IDs are present.
								if (siteSound.Site.SiteID == 1)
								{
									AUX.ShortfileName = Path.GetFileNameWithoutExtension(siteSound.FileName);
									AUX.SoundID1 = siteSound.SoundID;
								}
								else if (siteSound.Site.SiteID == 2)
								{
									AUX.SoundID2 = siteSound.SoundID;
								}
								else if (siteSound.Site.SiteID == 3)
								{
									AUX.SoundID3 = siteSound.SoundID;
								}
								else if (siteSound.Site.SiteID == 4)
								{
									AUX.SoundID4 = siteSound.SoundID;
								}
								else if (siteSound.Site.SiteID == 5)
								{
									lungHelper.ShortfileName = Path.GetFileNameWithoutExtension(siteSound.FileName);
									lungHelper.SoundID1 = siteSound.SoundID;
								}
								else if (siteSound.Site.SiteID == 6)
								{
									lungHelper.SoundID2 = siteSound.SoundID;
								}
								else if (siteSound.Site.SiteID == 7)
								{
									lungHelper.SoundID3 = siteSound.SoundID;
								}
								else if (siteSound.Site.SiteID == 8)
								{
									lungHelper.SoundID4 = siteSound.SoundID;
								}
							}

							// A line is produced when at least one field of the group is set. Any
							// field that is still null is replaced by question marks, so
							// incomplete sets stay visible in helper.txt.
							if (!(lungHelper.ShortfileName == null
							&& lungHelper.SoundID1 == null
							&& lungHelper.SoundID2 == null
							&& lungHelper.SoundID3 == null
							&& lungHelper.SoundID4 == null))
							{
								if (lungHelper.ShortfileName != null
								&& lungHelper.SoundID1 != null
								&& lungHelper.SoundID2 != null
								&& lungHelper.SoundID3 != null
								&& lungHelper.SoundID4 != null)
								{
									u = new StringBuilder();
									u.Append($"{lungHelper.ShortfileName,-8}{lungHelper.SoundID1}{lungHelper.SoundID2}{lungHelper.SoundID3}{lungHelper.SoundID4}");
								}
								else
								{
									u = new StringBuilder();
									u.Append($"{(lungHelper.ShortfileName != null ? lungHelper.ShortfileName : "????????"),-8}{(lungHelper.SoundID1 != null ? lungHelper.SoundID1 : "???")}{(lungHelper.SoundID2 != null ? lungHelper.SoundID2 : "???")}{(lungHelper.SoundID3 != null ? lungHelper.SoundID3 : "???")}{(lungHelper.SoundID4 != null ? lungHelper.SoundID4 : "???")}");
								}
							}

							// The sites 1–4 group is checked after the sites 5–8 group and
							// overwrites u. A set that has both groups yields only the sites 1–4
							// line.
							if (!(AUX.ShortfileName == null
							&& AUX.SoundID1 == null
							&& AUX.SoundID2 == null
							&& AUX.SoundID3 == null
							&& AUX.SoundID4 == null))
							{
								if (AUX.ShortfileName != null
								&& AUX.SoundID1 != null
								&& AUX.SoundID2 != null
								&& AUX.SoundID3 != null
								&& AUX.SoundID4 != null)
								{
									u = new StringBuilder();
									u.Append($"{AUX.ShortfileName,-8}{AUX.SoundID1}{AUX.SoundID2}{AUX.SoundID3}{AUX.SoundID4}");
								}
								else
								{
									u = new StringBuilder();
									u.Append($"{(AUX.ShortfileName != null ? AUX.ShortfileName : "????????"),-8}{(AUX.SoundID1 != null ? AUX.SoundID1 : "???")}{(AUX.SoundID2 != null ? AUX.SoundID2 : "???")}{(AUX.SoundID3 != null ? AUX.SoundID3 : "???")}{(AUX.SoundID4 != null ? AUX.SoundID4 : "???")}");
								}
							}

							if (u != null)
							{
								helper.AppendLine(u.ToString());
							}
						}
					}
				}

				// StreamWriter(path) overwrites any existing helper.txt.
				sw = new StreamWriter(Path.Combine(pathPlayList, "helper.txt"));
				sw.Write(helper.ToString());
				sw.Close();

				// Every library sound becomes a line "SoundID,FileName" plus padding and volume.
				// The extension is rewritten or the entry skipped depending on hwID, the extension
				// and the site ID.
				foreach (StethoscopeLibrary stethoscopeLibrary in library)
				{
					foreach (Group group in stethoscopeLibrary.groups)
					{
						foreach (Set set in group.Sets)
						{
							foreach (SiteSound siteSound in set.Sites)
							{
								StringBuilder browser = new StringBuilder();
								bool isECG = false;
								bool isECP = false;
								bool isLNG = false;
								string extension = Path.GetExtension(siteSound.LongFileName);

								// The .ecg check uses LongFileName, but the name written is
								// FileName with its extension changed to .ecg.
								if ((hwID == "EEEEEE") && (extension == ".ecg"))
								{
									browser.Append($"{siteSound.SoundID:000},{Path.ChangeExtension(siteSound.FileName, extension)}"); 
									isECG = true;
								}
								else if (extension == ".ecp")
								{
									// Entries whose LongFileName is .ecp are left out for every
									// hardware.
									continue;
								}
								else
								{
									extension = Path.GetExtension(siteSound.FileName);

									// For .wev files on this hardware, sites 1–4 are written as
									// .ecp and sites 5–8 as .lng. Any other site is skipped.
									if ((extension == ".wev") && (hwID == "EEEEEE"))
									{
										if ((siteSound.Site.SiteID != 1) && (siteSound.Site.SiteID != 2) && (siteSound.Site.SiteID != 3) && (siteSound.Site.SiteID != 4))
										{
											if ((siteSound.Site.SiteID != 5) && (siteSound.Site.SiteID != 6) && (siteSound.Site.SiteID != 7) && (siteSound.Site.SiteID != 8))
											{
												continue;
											}

											browser.Append($"{siteSound.SoundID:000},{Path.ChangeExtension(siteSound.FileName, ".lng")}");
											isLNG = true;
										}
										else
										{
											browser.Append($"{siteSound.SoundID:000},{Path.ChangeExtension(siteSound.FileName, ".ecp")}");
											isECP = true;
										}
									}
									else if ((extension == ".wev") && (hwID == "FFFFFF"))
									{
										// On this hardware only sites 1–4 of .wev files are
										// written, renamed to .pls. They are also remembered as
										// heartECP for the F91 line.
										if ((siteSound.Site.SiteID != 1) && (siteSound.Site.SiteID != 2) && (siteSound.Site.SiteID != 3) && (siteSound.Site.SiteID != 4))
										{
											continue;
										}

										browser.Append($"{siteSound.SoundID:000},{Path.ChangeExtension(siteSound.FileName, ".pls")}");
										isECP = true;
									}
									else
									{
										browser.Append($"{siteSound.SoundID:000},{siteSound.FileName}");
									}
								}

								for (int j = 0; j < (12 - siteSound.FileName.Length); j++)
								{
									browser.Append(" ");
								}

								int volK;

								if (siteSound.Mute == true)
								{
									volK = 63;
								}
								else
								{
									volK = ((siteSound.Volume * 62) + 50) / 100;
								}

								browser.AppendFormat($",{volK:00},1");

								// Later matches overwrite earlier ones. The fixed entries written
								// below therefore come from the last matching library sound.
								if (isECG)
								{
									heartECG = browser.ToString();
								}

								if (isECP)
								{
									heartECP = browser.ToString();
								}
								else if (isLNG)
								{
									heartLNG = browser.ToString();
								}

								sbuilder.AppendLine( browser.ToString());
							}
						}
					}
				}

				if (hwID == "EEEEEE")
				{
					if (!string.IsNullOrEmpty(heartECG))
					{
						// Substring(3) drops the leading three characters, the zero-padded SoundID
						// when it has three digits. The rest of the line is reused under the fixed
						// ID E95; E94 and E93 below work the same way.
						sbuilder.AppendLine($"E95" + $"{heartECG.Substring(3)}");
					}
					else
					{
						// All three of ECG, ECP and LNG must exist in the library. The first one
						// missing aborts with no playlist written.
						MessageBox.Show(string.Format("There is no ECG file in library"), "SimScope");
						return false;
					}

					if (!string.IsNullOrEmpty(heartECP))
					{
						sbuilder.AppendLine($"E94" + $"{heartECP.Substring(3)}");
					}
					else
					{
						MessageBox.Show(string.Format("There is no ECP file in library"), "SimScope");
						return false;
					}

					if (!string.IsNullOrEmpty(heartLNG))
					{
						sbuilder.AppendLine($"E93" + $"{heartLNG.Substring(3)}");
					}
					else
					{
						MessageBox.Show(string.Format("There is no LNG file in library"), "SimScope");
						return false;
					}
				}
				else if (hwID == "FFFFFF")
				{
					if (!string.IsNullOrEmpty(heartECP))
					{
						sbuilder.AppendLine($"F91" + $"{heartECP.Substring(3)}");
					}
					else
					{
						MessageBox.Show(string.Format("There is no PLS file in library"), "SimScope");
						return false;
					}

					// These two entries are fixed text with volume 31 and are added after F91.
					sbuilder.AppendLine(string.Format($"F92" + $"{",Default.adj ,31,1"}"));
					sbuilder.AppendLine(string.Format($"F90" + $"{",Default.mhg ,31,1"}"));
				}

				// Reached only when every check has passed, so an existing playlist.txt is
				// replaced only by a complete one.
				sw = new StreamWriter(Path.Combine(pathPlayList, "playlist.txt"));
				sw.Write(sbuilder.ToString());
				sw.Close();
				return true;
			}
			catch (Exception ex)
			{
				// sw is set only for the two output files. FileStreams opened with using are
				// released by their using declarations.
				if (sw != null)
				{
					sw.Close();
				}

				MessageBox.Show(string.Format("'CreatePlaylist()' in 'Form1' throws exception: {0}", ex.Message), "SimScope");
				return false;
			}
		}

		/// <summary>
		/// Returns the collected problem text, or an empty string when nothing was found. It also
		/// writes MinPeriod into each site 1–4 sound of simScopeLibrary.
		/// </summary>
		public static string ValidateSimScopeHeartLibrary(StethoscopeLibrary simScopeLibrary, Collection<StethoscopeLibrary> deviceLibrary)
		{
			StringBuilder validationResultMsg = new StringBuilder();
			string topic = "SimScope";
			string heartPath = null;

			string heartFilePath = null;
			string heartFileName = null;
			string sourceFilePath = null;

			try
			{
				foreach (Group group in simScopeLibrary.groups)
				{
					foreach (Set set in group.Sets)
					{
						foreach (SiteSound siteSound in set.Sites)
						{
							if ((siteSound.Site.SiteID == 1) || (siteSound.Site.SiteID == 2) || (siteSound.Site.SiteID == 3) || (siteSound.Site.SiteID == 4))
							{
								// Heart sounds for sites 1–4 are read from the device's "Source
								// Files" folder under the application documents path, using
								// LongFileName.
								heartPath = Path.Combine(StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath,
														"Devices",
														topic + "_" + "Bionic Hybrid Simulator",
														"Source Files",
														siteSound.LongFileName);

								int minPeriod = GetMinPeriodHeartWAVFile(heartPath);
								// MinPeriod is stored even when it is zero or negative, so a
								// failed calculation stays on the sound.
								siteSound.MinPeriod = minPeriod;

								if (minPeriod > 0)
								{
									// The device-library check runs only when a positive period
									// was found. Its text is appended without an added line break.
									heartFilePath = ValidateSimScopeHeartSound(deviceLibrary, siteSound, set.Name);

									if ((heartFilePath != null) && (heartFilePath.Length > 0))
									{
										validationResultMsg.Append(heartFilePath);
									}
								}
								else
								{
									// AppendLine plus the embedded CRLF leaves an empty line after
									// each message.
									validationResultMsg.AppendLine(string.Format("Could not calculate minimum period in file: {0}" + "\r\n", heartPath));
								}
							}
							else if ((siteSound.Site.SiteID == 19) || (siteSound.Site.SiteID == 20))
							{
								heartFilePath = Path.Combine(StanPatUserConfigSection.AppUserConfigSection.appDocumentsPath,
															"Devices",
															topic + "_" + "Bionic Hybrid Simulator",
															"Source Files");
								sourceFilePath = Path.Combine(heartFilePath, siteSound.LongFileName);

								// A "Phase 0" file implies companions for Phase 1 to Phase 5. Each
								// missing one is reported. Replace changes every "Phase 0" in the
								// full path, including folder names.
								if (sourceFilePath.Contains("Phase 0"))
								{
									for (int i = 1; i < 6; i++)
									{
										heartFileName = sourceFilePath.Replace("Phase 0",
																				string.Format("Phase {0}", i));

										if (!File.Exists(heartFileName))
										{
											validationResultMsg.AppendLine(string.Format("Could not find file: {0}" + "\r\n", heartFileName));
										}
									}
								}

								heartFileName = Path.GetFileNameWithoutExtension(siteSound.FileName);

								// The device file name without its extension must end in "0". For
								// example, "beat0.wav" passes and "beat1.wav" is reported.
								if (!heartFileName.EndsWith("0"))
								{
									validationResultMsg.AppendLine(string.Format("'Device File Name' must end with 0: {0}" + "\r\n", heartFileName));
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// An exception stops the scan. Messages gathered so far are returned together with
				// the exception text.
				validationResultMsg.Append(ex.Message);
			}

			return validationResultMsg.ToString();
		}
	}
}
