/*
 * Saves the selected device's custom volume and stethoscope group settings, reports the result of
 * a device operation, shortens log lines, and builds and disposes the form. SaveCustomVolume first
 * sends any pending custom volume to the device and clears the pending flag. It then splits the
 * device's stethoscopes into the one named with a "SimScope" prefix and all others, and writes
 * each set as XML under the device path. UpdateCustomVolume does only the volume step. These
 * methods show errors in a message box or a status line and do not rethrow them.
 */
using log4net;
using StanPatDevice;
using StanPatDevices;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Management;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using Timer = System.Timers.Timer;

namespace t1
{
   public partial class Form1 : Form
   {
      public static void SaveCustomVolume()
      {
         try
         {
            // Without both a StanPatInstalled value and a selected device, the method does
            // nothing.
            if (StanPatInstalled != null && StanPatDevicesClass.SelectedStanPat != null)
            {
               if (StanPatDevicesClass.SelectedStanPat.CustomVolumeAvailable == true)
               {
                  StanPatDevicesClass.SelectedStanPat.UpdateCustomVolume();
                  // Clearing the flag after the update means a repeat call does not send the
                  // volume again until something sets the flag back to true.
                  StanPatDevicesClass.SelectedStanPat.CustomVolumeAvailable = false;
               }

               Stethoscope StethoscopeSimSuit = null;
               //02.05.2017  WiFiScope - from previous solution
               Collection<StethoscopeLibrary> StethoscopeDevs = new Collection<StethoscopeLibrary>();
               //02.05.2017  WiFiScope - from previous solution
               StethoscopeLibrary StethoscopeGroupDev;

              foreach (Stethoscope stethoscope in StanPatDevicesClass.SelectedStanPat.Stethoscopes)
               {
                  if(stethoscope.Name.StartsWith("SimScope"))
                  {
                     // If several stethoscopes match, the last match in the collection wins, and
                     // only its groups are written.
                     StethoscopeSimSuit = stethoscope;
                  }
                  else
                  {
                     //02.05.2017  WiFiScope - from previous solution
                     StethoscopeGroupDev = new StethoscopeLibrary();
                     // Each stethoscope without the SimScope prefix becomes a StethoscopeLibrary
                     // entry with its name and groups, so Dev.xml lists all of them together.
                     StethoscopeGroupDev.groups = stethoscope.Groups;
                     StethoscopeGroupDev.Name = stethoscope.Name;
                     StethoscopeDevs.Add(StethoscopeGroupDev);
                     //02.05.2017  WiFiScope - from previous solution
                  }
               }

               if (StethoscopeSimSuit != null)
               {
                  using FileStream fileStreamGroup = new FileStream(StanPatDevicesClass.SelectedStanPat.DevicePath + "SimScope.xml", FileMode.Create);
                  // The file path is joined by plain concatenation, so DevicePath must end with a
                  // separator, and FileMode.Create overwrites any earlier SimScope.xml.
                  XmlSerializer XmlStethoscopeGroup = new XmlSerializer(typeof(Collection<StanPatDevice.Group>));
                  XmlStethoscopeGroup.Serialize(fileStreamGroup, StethoscopeSimSuit.Groups);
                  fileStreamGroup.Close();
               }
               //02.05.2017   WiFiScope
               if (StethoscopeDevs.Count != 0)
               {
                  using FileStream fileStreamGroup = new FileStream(StanPatDevicesClass.SelectedStanPat.DevicePath + "Dev.xml", FileMode.Create);
                  XmlSerializer groupLibrarySerializer = new XmlSerializer(typeof(Collection<StethoscopeLibrary>));
                  groupLibrarySerializer.Serialize(fileStreamGroup, StethoscopeDevs);
                  fileStreamGroup.Close();

                  // ZipOtherFile runs only when Dev.xml was written, so a device with only a
                  // SimScope stethoscope is never zipped here.
                  ZipOtherFile(StanPatDevicesClass.SelectedStanPat.DevicePath);
               }
            }                                                                           
         }
         catch (Exception ex)
         {
            // Any exception, including a file error, ends up here, and files written before the
            // failure stay on disk.
            MessageBox.Show(String.Format("'{0}()' in 'Form1' throws exception: {1}", "SaveCustomVolume", ex.Message), "SimScope");
         }
      }

      public static void UpdateCustomVolume()
      {
         try
         {
            if (StanPatInstalled != null && StanPatDevicesClass.SelectedStanPat != null)
            {
               if (StanPatDevicesClass.SelectedStanPat.CustomVolumeAvailable == true)
               {
                  StanPatDevicesClass.SelectedStanPat.UpdateCustomVolume();
                  StanPatDevicesClass.SelectedStanPat.CustomVolumeAvailable = false;
               }
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show(String.Format("'{0}()' in 'Form1' throws exception: {1}", "UpdateCustomVolume", ex.Message), "SimScope");
         }
      }

      //++++ Device Operation Handling
      //------ StanPat Device
      public static void ReadEAPUserPasswordOperationResult(StanPatDevice.StanPatDeviceClass spd)
      {
         try
         {
            // A ProcedureStatus of 0 counts as success, and any other value is reported as a
            // failure.
            if (spd.ProcedureStatus == 0)
            {
               UpdateDeviceStatus(spd, String.Format("{0} ready.", "SimScope"));
            }
            else
            {
               UpdateDeviceStatus(spd, String.Format("Getting Wi-Fi configuration failed (1)"));
            }
         }
         catch (Exception ex)
         {
            UpdateDeviceStatus(spd, String.Format("ReadEAPUserPasswordOperationResult throws exception: {0}", ex.Message));
         }
         // This runs after the success, failure and exception paths alike, and sets the flag on
         // the shared form1 instance.
         form1.tmrVBatEnabled =1; //06.09.2016 

      }


      public string SessionDataLogFormatLine(string line)
      {
         StringBuilder newLine = new StringBuilder();
         // Removes the text from the first dot up to the next colon. For example, "12:30:45.123:
         // start" has its dot at index 8 and the next colon at 12, which gives "12:30:45: start".
         // The line must contain a colon after that dot. A dot at index 0 leaves the line
         // unchanged.
         int dotPos = line.IndexOf('.');
         if (dotPos > 0)
         {
            newLine.Append(line.Substring(0, dotPos));
            newLine.Append(line.Substring(line.IndexOf(':', dotPos)));
         }
         else
         {
            newLine.Append(line);
         }
         return newLine.ToString();
      }

      #region file management


      public Form1()
      {
         bool bInitialized = false;

         try
         {
            InitializeComponent();
            bInitialized = true;
         }
         finally
         {
            // If InitializeComponent throws, the base form is disposed before the exception
            // propagates.
            if (!bInitialized)
            {
               base.Dispose(true);
            }
         }
      }
      #endregion file management

      #region Dispose

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      private void DisposeComponents()
      {
         // components stays null when the designer created no components, so this check guards the
         // Dispose call.
         if (components != null)
         {
            components.Dispose();
         }
      }
      #endregion
   }
}
