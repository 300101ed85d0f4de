/*
 * Drives one simulator device over either a serial port (ControlMode 1) or a TCP connection
 * (ControlMode 0), and runs multi-step command exchanges with it as queued jobs. Callers put
 * SimScopeRequest items on RequestQueue. A worker thread for each link starts one job at a time by
 * calling the job's first-command delegate. After that, each completed reply (from
 * DataReceivedHandler on serial, WiFiReadCallBack on TCP) and each time-out (from OnTimedEvent)
 * reaches the job's next-step method through CallSendNextCommand. Each next-step method is a small
 * state machine keyed on ProcedureStatus, where -2 means a time-out, and it clears LastSentCommand
 * before sending the next command because SendCommand refuses while one is outstanding. Around
 * this sit helpers that parse status strings and battery readings, build checksummed configuration
 * and play-list payloads, compare file hashes to refresh a local cache, and validate sound
 * selections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;

namespace StanPatDevice
{
    [Serializable]
    public partial class StanPatDeviceClass : IDisposable
    {
        /// <summary>
        /// Firmware version reply to the "f" command. Its first 12 characters are compared as a
        /// version, and everything from the fourteenth character on is what GetHardwareID returns.
        /// </summary>
        private string _stanPatFWVersion;
        /// <summary>
        /// Folder holding the device's files. On TCP links StanPatInfoNextRequest replaces it with
        /// UserAppDataPath plus the serial number and a backslash. Several reads append file names
        /// to it by plain concatenation, so it is expected to end with a separator.
        /// </summary>
        private string _devicePath;
        private string _userAppDataPath;
        private string _portName;
        private string _deviceIDSerialPort;
        private string _deviceIDHdd;
        private string _deviceIDCompositeDevice;
        private string _selectedGroupName;
        private bool _mounted;
        private bool _cacheFiles;
        private string _lastSentCommand;
        private string _lastReceivedResponse;
        /// <summary>
        /// When set, BuildToolTip appends a notice telling the user to replug the USB cable.
        /// </summary>
        private bool _cOMPortException;
        private bool _listed;
        private bool _loadConfigPass;
        /// <summary>
        /// One-shot command time-out, 10 s by default. SendCommand starts it and the reply handlers
        /// stop it once a reply is recognised; on expiry OnTimedEvent drives the current job with
        /// ProcedureStatus -2.
        /// </summary>
        private System.Timers.Timer _tmrTimeOut;
        /// <summary>
        /// Repeating 1 s tick that runs ShutDownTimedEvent, which queues a "t" command at most once
        /// every 85 s. It is created disabled and switched by StartShutDownTimer and
        /// StopShutDownTimer.
        /// </summary>
        private System.Timers.Timer _tmrShutDown;
        /// <summary>
        /// Battery voltage in millivolts as shown by ParseAndUpdateStatus. The LastVBat setter
        /// moves it only when a reading differs from it by 50 or more.
        /// </summary>
        private UInt16 _vBat;
        /// <summary>
        /// Smoothed battery percentage, updated from the history window in the LastVBat setter.
        /// </summary>
        private UInt16 _percentVBat;
        private UInt16 _lastVBat;
        /// <summary>
        /// Three-byte value taken from a "#3" status string, zero-extended to 32 bits.
        /// </summary>
        private UInt32 _adcps;
        private bool _production;
        /// <summary>
        /// Both step counts are signed 12-bit values from "#3" status strings, sign-extended into
        /// 16 bits by ParseStatus.
        /// </summary>
        private Int16 _steps;
        private Int16 _stepsNA;
        private Int16 _pressure;
        private UInt16 _systolicPressure;
        private UInt16 _diastolicPressure;
        private string _iPAddress;
        private int _iPPortNumber;
        /// <summary>
        /// Both hold -1 until a status string has been parsed, then the single hex digit read from
        /// it.
        /// </summary>
        private int _wiFiLockStatus;
        private int _uSBStatus;
        private int _simScopeVolume;
        /// <summary>
        /// True while no job is running. The worker thread only dequeues a new request when it is
        /// set, which keeps jobs strictly one after another.
        /// </summary>
        private bool _jobDone;
        private string _comboBoxName;
        /// <summary>
        /// Job currently being run. Its delegates are called from the reply and time-out handlers;
        /// EndJob does not clear it.
        /// </summary>
        private SimScopeRequest SimScopeJob;
        /// <summary>
        /// Index into wiFiFilesToLoad of the file being fetched during StanPatInfoNextRequest.
        /// </summary>
        private int nextFile;
        /// <summary>
        /// Count of serialized configuration characters still to send while UpdateConfigNextRequest
        /// runs. The commit command is sent once it reaches zero.
        /// </summary>
        private Int16 DataCounter;
        /// <summary>
        /// Receive buffer for TCP replies, sized per command by SendCommand: exactly the expected
        /// length for "rf " and "rh" transfers, 2048 bytes for line replies.
        /// </summary>
        private byte[] WiFiBuffer;
        /// <summary>
        /// Bytes received so far into WiFiBuffer for an "rf " or "rh" transfer. The transfer is
        /// complete when this equals WiFiFileLength.
        /// </summary>
        private UInt32 ixWiFiBuffer;
        /// <summary>
        /// Expected byte count of the current "rf " or "rh" transfer. For "rf " it comes from the
        /// preceding "rd " reply; for "rh" SendCommand computes it.
        /// </summary>
        private int WiFiFileLength;
        /// <summary>
        /// Pending BeginRead on tcpStream, or null. New reads are only posted when it is null or
        /// completed, so at most one read is outstanding on the stream.
        /// </summary>
        private IAsyncResult WiFiIAsyncResult;
        /// <summary>
        /// Working list of file names to fetch. Only the first lastWiFiFilesToLoad entries are
        /// live, and StanPatInfoNextRequest compacts the files that need a download to the front.
        /// </summary>
        private string[] wiFiFilesToLoad;
        /// <summary>
        /// Full list of files the cache tracks, shared by all instances. Its order is also the
        /// order in which names are sent in the "rh" request and in which hashes are read back from
        /// the reply.
        /// </summary>
        public static string[] newWiFiFilesToLoad =
        {
      "SimScope.xml",
      "Sel.xml",
      "Sites.xml",
      "WiFi.cfg",
      "Dev.xml",
      "SelDev.xml",
      "DevID.xml",
      "Custom.csv",
      "cue.xml",
    };
        /// <summary>
        /// Count of live entries in wiFiFilesToLoad. It also sizes the "rh" reply buffer at 32 hash
        /// bytes per file.
        /// </summary>
        public int lastWiFiFilesToLoad;
        public TimeSpan startInitialization;
        public TimeSpan endInitialization;
        public object simDeviceUI;
        public ConditionSite conditionSite;
        public string certificateFile;
        /// <summary>
        /// Certificate bytes sent in 60-byte chunks by SetCertificateNextRequest; an empty array
        /// when certificateFile is null.
        /// </summary>
        public byte[] certificateData;
        /// <summary>
        /// Sent as three decimal digits in the "wc" header.
        /// </summary>
        public byte certificateType;
        /// <summary>
        /// Offset of the next certificate byte to send. As a UInt16 it covers the 12280-byte limit
        /// SetCertificate enforces.
        /// </summary>
        public UInt16 ixCertificate;
        /// <summary>
        /// Worker started by OpenSerialPort or ConnectCallback. It runs RequestProcessingThreadProc
        /// until the link drops or the application closes.
        /// </summary>
        public System.Threading.Thread RequestProcessingThread;
        /// <summary>
        /// 1 selects the serial port path and 0 the TCP path. Most methods test it to choose
        /// commands, transport and time-outs.
        /// </summary>
        public int ControlMode;
        public Collection<DeviceID> devIDs;
        public bool CustomVolumeAvailable;
        public TcpClient tcpClient;
        /// <summary>
        /// Set once ConnectCallback has finished, whether the connect failed, the link dropped or
        /// start-up completed, so a poller can tell the attempt is over.
        /// </summary>
        public bool connectCallbackExecuted;
        public NetworkStream tcpStream;
        /// <summary>
        /// The message and status sinks are static, so one assignment serves every device instance.
        /// SendMessageNL and the Update...Msg helpers check for null first; other call sites invoke
        /// the delegates directly, so those sinks must be set before a link is used.
        /// </summary>
        public static SendSPMessageDelegate SendSPMessage;
        public static SendMessageDelegate SendMessage;
        public static SendUpdateStatusDelegate SendUpdateStatus;
        public static SendUpdateDeviceStatusDelegate SendUpdateDeviceStatus;
        public static SendUpdateBatteryVoltageDelegate SendUpdateBatteryVoltage;
        public static SendUpdateDeviceBatteryVoltageDelegate SendUpdateDeviceBatteryVoltage;
        /// <summary>
        /// Filled by ParseNetworkParameter from "Rn" or "w" replies. GetMAC reads its six MAC
        /// bytes.
        /// </summary>
        public SimScopeNetworkParameters NetworkParameters;
        /// <summary>
        /// FWConfig holds the configuration read from the device. RAMConfig is the working copy
        /// that UpdateConfigNextRequest merges and serializes. NewConfig holds the values to be
        /// written.
        /// </summary>
        public StanPatFWConfiguration FWConfig;
        public StanPatFWConfiguration RAMConfig;
        public StanPatFWConfiguration NewConfig;
        /// <summary>
        /// Command awaiting a reply, or null when the link is free. SendCommand sets it and refuses
        /// a new command while it is set. The reply handlers match replies against it, and each
        /// next-step method clears it before sending the following command or finishing.
        /// </summary>
        public string LastSentCommand;
        /// <summary>
        /// When set, UpdateConfigNextRequest reads the configuration back with "rc" after the
        /// commit and the "a" command.
        /// </summary>
        public bool ADCPressureZeroUpdate;
        /// <summary>
        /// Step counter of the running job's state machine. First-command methods set it to 1 and
        /// each next-step method increments it on entry. -2 marks a time-out, several jobs set 0 on
        /// success, and values from -3 down to -12 are error codes set in this class.
        /// </summary>
        public int ProcedureStatus;
        public bool PlayListUpdateDone;
        /// <summary>
        /// Reset to 0 before the first SendNextBytes call of a configuration write.
        /// </summary>
        public Int16 Address;
        public string LastVolumeRequest;
        /// <summary>
        /// Time of the last "t" command sent or queued for the shutdown timer. ShutDownTimedEvent
        /// waits 85 s from it.
        /// </summary>
        public DateTime LastReloadTimeOut;
        /// <summary>
        /// Counter read by ShutDownTimedEvent. -2 forces an immediate "t", -1 lets timeOutMode
        /// decide how many more to send, and positive values count down.
        /// </summary>
        public int TimeOutRepeat;
        /// <summary>
        /// Policy for ShutDownTimedEvent. 1 sends nothing, 0 sends every 85 s, 2 sends one more
        /// after a -1 reset, and any other value sends two.
        /// </summary>
        public int timeOutMode;
        /// <summary>
        /// Accumulates reply text for the outstanding command. SendCommand replaces it with a new
        /// builder for each command.
        /// </summary>
        public StringBuilder SPBuffer;
        /// <summary>
        /// Set when the TCP start-up sequence reaches its last step. ConnectCallback stops
        /// re-queuing the start-up job once it is true.
        /// </summary>
        public bool WiFiReady;
        public bool TCPServerReady;
        /// <summary>
        /// Starts at 3 and is reset to 3 by each completed TCP read. It drops by one on each
        /// command time-out, down to 0, and is set to 0 when a read throws.
        /// </summary>
        public int RemoveWiFiSimScopeCounter;
        public bool USBStatusDontAsk;
        /// <summary>
        /// Jobs waiting to run. Producers enqueue from any thread, and the worker thread dequeues
        /// one only when the previous job has ended.
        /// </summary>
        public ConcurrentQueue<SimScopeRequest> RequestQueue;
        /// <summary>
        /// Static flag checked by the worker loops and by ConnectCallback to stop them.
        /// </summary>
        public static bool ApplicationIsClosing;
        /// <summary>
        /// Number of RequestProcessingThreadProc loops running across all instances, kept with
        /// Interlocked.
        /// </summary>
        public static int ThreadCounter;
        /// <summary>
        /// Latest status string per IP address, shared by all instances. ParseStatus,
        /// GetStanPatDeviceTypeFromStatus and GetTCPServerStatus read it; its indexer throws
        /// KeyNotFoundException for an address with no entry.
        /// </summary>
        public static ConcurrentDictionary<string, LastStatusClass> LastStatus = new ConcurrentDictionary<string, LastStatusClass>();
        public string Name;
        /// <summary>
        /// Set by OpenWiFiConnection once a connect has been started.
        /// </summary>
        public bool WiFiSelected;
        public bool WiFiDeleted;

        /// <summary>
        /// Creates the configuration holders, play-list buffer, request queue and both timers. The
        /// timers start disabled, so no time-out and no periodic "t" happens until SendCommand or
        /// StartShutDownTimer enables one.
        /// </summary>
        public StanPatDeviceClass()
        {
            // Sixty slots cover the larger battery window, the one used on TCP links.
            _historyPercentVBat = new ushort[60];
            CurrentPlayList = new byte[397];
            Stethoscopes = new Collection<Stethoscope>();
            FWConfig = new StanPatFWConfiguration();
            RAMConfig = new StanPatFWConfiguration();
            NewConfig = new StanPatFWConfiguration();
            // The port is given this instance. The static DataReceivedHandler later casts the
            // port's Parent back to the device.
            COMPort = new SerialPortEx(this);
            stanPatConfigParameter = new StanPatConfigParameter();
            _mounted = false;
            _listed = false;
            _cOMPortException = false;
            // Serial control is the default until a caller sets ControlMode.
            ControlMode = 1;
            WiFiIAsyncResult = null;
            CurrentPlayList = new byte[397];
            CustomVolumeAvailable = false;
            // -1 marks lock and USB status as not yet known.
            _wiFiLockStatus = -1;
            _uSBStatus = -1;
            USBStatusDontAsk = false;
            RequestQueue = new ConcurrentQueue<SimScopeRequest>();
            SimScopeJob = null;
            // No job is running at first, so the worker's first poll can start the first queued
            // request.
            _jobDone = true;
            // Three time-outs without a completed TCP read bring the counter to 0.
            RemoveWiFiSimScopeCounter = 3;
            NetworkParameters = new SimScopeNetworkParameters();
            _vBat = 0;
            int k;
            // The index starts outside the 30-slot serial window. The LastVBat setter wraps it to
            // 0 before using it.
            _historyIndex = 59;
            k = 0;
            do
            {
                _historyPercentVBat[k] = 0;
                ++k;
            }
            while (k < 60);
            // The first battery reading fills the whole window instead of one slot; see the
            // LastVBat setter.
            _firstHistoryPercentVBat = true;
            // Sized to hold every tracked file; StanPatInfoNextRequest copies the full list in
            // before each start-up fetch.
            this.wiFiFilesToLoad = new string[StanPatDeviceClass.newWiFiFilesToLoad.Length];
            PlayListUpdateDone = false;
            this._production = false;
            // Default command time-out of 10 s. It is one-shot, so it fires once per command, and
            // StartTimeoutTimer can change its interval per command.
            System.Timers.Timer timer1 = new System.Timers.Timer(10000.0);
            this._tmrTimeOut = timer1;
            timer1.AutoReset = false;
            this._tmrTimeOut.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            GC.KeepAlive(this._tmrTimeOut);
            // A 1 s repeating tick for ShutDownTimedEvent, which enforces its own 85 s spacing.
            System.Timers.Timer timer2 = new System.Timers.Timer(1000.0);
            this._tmrShutDown = timer2;
            timer2.AutoReset = true;
            this._tmrShutDown.Elapsed += new ElapsedEventHandler(ShutDownTimedEvent);
            GC.KeepAlive(this._tmrShutDown);
        }

        /// <summary>
        /// Reports whether no job is running. The worker thread reads _jobDone directly for the
        /// same test.
        /// </summary>
        private bool ReadyForNextJob()
        {
            return this._jobDone;
        }

        /// <summary>
        /// Makes a request the current job and marks the link busy. The worker thread calls it just
        /// before the job's first command is sent, so replies that arrive afterwards find the job's
        /// delegates.
        /// </summary>
        private void StartNewJob(SimScopeRequest ssRequest)
        {
            this.SimScopeJob = ssRequest;
            // Start and end times are stamped on the request object itself.
            this.SimScopeJob.StartJob = DateTime.Now;
            this._jobDone = false;
        }

        /// <summary>
        /// Marks the link free for the next queued request. The job stays in SimScopeJob, so a
        /// reply arriving after this still reaches its delegates.
        /// </summary>
        private void EndJob()
        {
            // With no job current, only the link is freed.
            if (this.SimScopeJob != null)
                this.SimScopeJob.EndJob = DateTime.Now;
            this._jobDone = true;
        }

        /// <summary>
        /// Runs the job's optional finalizer with this device, then ends the job either way, and
        /// returns whether a finalizer ran. Next-step methods call it as their last act, so the
        /// finalizer sees the job's final ProcedureStatus.
        /// </summary>
        private bool CallFinalizeJob()
        {
            SimScopeRequest job = this.SimScopeJob;
            if (job != null && job.FinalizeJob != null)
            {
                ((StanPatDeviceClass.FinalizeJobDelegate)job.FinalizeJob)(this);
                this.EndJob();
                return true;
            }
            this.EndJob();
            return false;
        }

        /// <summary>
        /// Called from the reply handlers and from the time-out handler. It passes control to the
        /// job's next-step method, which reads either the reply or the -2 time-out marker. With no
        /// job or no next-step method, the reply simply frees the link and finishes the job.
        /// </summary>
        private bool CallSendNextCommand()
        {
            SimScopeRequest job = this.SimScopeJob;
            if (job != null && job.SendNextCommand != null)
            {
                ((StanPatDeviceClass.SendNextCommandDelegate)job.SendNextCommand)(this);
                // A next-step method that handled a time-out leaves ProcedureStatus at -1 after
                // its increment (-2 + 1); the job is ended here in that case too.
                if (this.ProcedureStatus == -1)
                    this.EndJob();
                return true;
            }
            // Clearing here frees the link even when no job is current, as with an unexpected
            // reply.
            this.LastSentCommand = null;
            this.CallFinalizeJob();
            return false;
        }

        /// <summary>
        /// Runs every second while the shutdown timer is on and, at most once per 85 s, queues a
        /// "t" command; TimeOutRepeat and timeOutMode decide how many. With timeOutMode 3 and
        /// TimeOutRepeat -1, the first pass sets the counter to 1 and queues, the next sets it to 0
        /// and queues, and later passes return without queuing, so two go out. With mode 2 the
        /// counter goes from -1 to 0 and only one goes out.
        /// </summary>
        private void ShutDownTimedEvent(object source, ElapsedEventArgs e)
        {
            TimeSpan reloadInterval = TimeSpan.FromSeconds(85.0);
            // A TimeOutRepeat of -2 bypasses the 85 s spacing.
            if (DateTime.Now - this.LastReloadTimeOut < reloadInterval && this.TimeOutRepeat != -2)
                return;
            // The stamp is taken before the mode check, so even mode 1, which sends nothing,
            // restarts the 85 s wait.
            this.LastReloadTimeOut = DateTime.Now;
            int repeat = this.TimeOutRepeat;
            if (repeat == -2)
            {
                // A forced send rearms the counter to -1, so the next pass follows the mode rules
                // again.
                this.TimeOutRepeat = -1;
            }
            else
            {
                switch (this.timeOutMode)
                {
                    case 1:
                        return;
                    case 0:
                        if (repeat > 0)
                            this.TimeOutRepeat = repeat - 1;
                        break;
                    default:
                        if (repeat > 0)
                            this.TimeOutRepeat = repeat - 1;
                        else if (repeat != -1)
                            return;
                        else if (this.timeOutMode == 2)
                            this.TimeOutRepeat = 0;
                        else
                            this.TimeOutRepeat = 1;
                        break;
                }
            }
            // The command is queued rather than sent directly, so it waits for any running job to
            // end instead of being refused by SendCommand while that job's command is outstanding.
            this.RequestQueue.Enqueue(new SimScopeRequest(new StanPatDeviceClass.SendCommandDelegate(this.SendCommand), "t"));
        }

        /// <summary>
        /// Handles a command that got no recognised reply in time. It logs the command with its
        /// port or IP address, sets ProcedureStatus to -2 and calls the job's next-step method,
        /// which takes its time-out branch. For example, if a step sends "rc" and 10 s pass, this
        /// sets -2, StanPatInfoNextRequest computes -2 + 2 = 0, logs the time-out and finalizes,
        /// and ProcedureStatus ends at -1.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            this._tmrTimeOut.Enabled = false;
            string target;
            if (this.ControlMode == 1)
                target = this._portName;
            else
                target = this._iPAddress;
            this.SendMessageNL(string.Format("{0} : {2} : {1} : command timed out", e.SignalTime.TimeOfDay, this.LastSentCommand, target));
            StanPatDeviceClass.SendSPMessage(string.Format("\r{0} : {2} : {1} : command timed out\r", e.SignalTime.TimeOfDay, this.LastSentCommand, target));
            // Every next-step method here treats -2 as a time-out; their switch on status + 2 maps
            // it to case 0.
            this.ProcedureStatus = -2;
            this.CallSendNextCommand();
            this.UpdateBatteryVoltageMsg("");
            // Counts consecutive time-outs down from 3; WiFiReadCallBack resets it whenever data
            // arrives.
            if (this.RemoveWiFiSimScopeCounter != 0)
                --this.RemoveWiFiSimScopeCounter;
            // Every time-out branch, and CallSendNextCommand without a job, clears
            // LastSentCommand, so a non-null value here is logged.
            if (this.LastSentCommand != null)
                this.SendMessageNL("'Time out. LastSentCommand != nullptr' This should not happen\r");
        }

        /// <summary>
        /// Accepts any firmware on the two hardware IDs that GetSimDeviceName names specially;
        /// otherwise it requires version V4.23.180810 or later. The ordinal comparison over the
        /// first 12 characters orders versions correctly because each field has a fixed width:
        /// "V4.30.100000" passes, and "V4.22.990000" fails at the fifth character ('2' against
        /// '3'). StanPatFWVersion must be set, since with no version the Substring call throws.
        /// </summary>
        public bool ValidFWVersion()
        {
            if (this.GetHardwareID() != "EEEEEE" && this.GetHardwareID() != "FFFFFF")
                return string.Compare(this._stanPatFWVersion.Substring(0, "V4.23.180810".Length), 0, "V4.23.180810", 0, "V4.23.180810".Length, StringComparison.Ordinal) >= 0;
            return true;
        }

        /// <summary>
        /// Linear search for an exact Name match over Stethoscopes; false for an empty collection.
        /// </summary>
        public bool HasSelectedDevice(string selectedDevice)
        {
            using (IEnumerator<Stethoscope> enumerator = this.Stethoscopes.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Name == selectedDevice)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads Sites.xml from the device folder on every call and returns the name of the first
        /// site with the given ID, or "Unknown". FileMode.Open throws if the file is absent, and
        /// nothing here catches it.
        /// </summary>
        public string GetSiteName(int siteID)
        {
            using FileStream fileStream = new FileStream(Path.Combine(this._devicePath, "Sites.xml"), FileMode.Open);
            Collection<SiteSound> collection = (Collection<SiteSound>)new XmlSerializer(typeof(Collection<SiteSound>)).Deserialize(fileStream);
            fileStream.Close();
            using (IEnumerator<SiteSound> enumerator = collection.GetEnumerator())
            {
                SiteSound current;
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (current.Site.SiteID == siteID) return current.Site.Name;
                }
            }
            return "Unknown";
        }

        /// <summary>
        /// Finds which set a sound file belongs to by matching fn against each site's file name
        /// with its extension removed. SimScope.xml is searched first (groups, then sets, then
        /// sites) and the first match wins. Only if nothing matches there is Dev.xml searched
        /// through each library's groups. With no match, or with neither file present, the result
        /// keeps "File Not Found" and SiteID 0.
        /// </summary>
        public ConditionSite GetCondition(string fn)
        {
            ConditionSite conditionSite = new ConditionSite();
            conditionSite.Name = "File Not Found";
            conditionSite.SiteID = 0U;
            Collection<Group> collection1 = new Collection<Group>();
            if (File.Exists(Path.Combine(this._devicePath, "SimScope.xml")))
            {
                using FileStream fileStream = new FileStream(this._devicePath + "SimScope.xml", FileMode.Open);
                collection1 = (Collection<Group>)new XmlSerializer(collection1.GetType()).Deserialize(fileStream);
                fileStream.Close();
                using (IEnumerator<Group> enumerator1 = collection1.GetEnumerator())
                {
                    while (enumerator1.MoveNext())
                    {
                        using (IEnumerator<Set> enumerator2 = enumerator1.Current.Sets.GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                Set current1 = enumerator2.Current;
                                using (IEnumerator<SiteSound> enumerator3 = current1.Sites.GetEnumerator())
                                {
                                    while (enumerator3.MoveNext())
                                    {
                                        SiteSound current2 = enumerator3.Current;
                                        // fn must be the bare name: for a site file "abc.wav",
                                        // "abc" matches and "abc.wav" does not.
                                        if (Path.GetFileNameWithoutExtension(current2.FileName) == fn)
                                        {
                                            conditionSite.Name = current1.Name;
                                            conditionSite.SiteName = current2.Site.Name;
                                            conditionSite.SiteID = (uint)current2.Site.SiteID;
                                            return conditionSite;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (File.Exists(Path.Combine(this._devicePath, "Dev.xml")))
            {
                using FileStream fileStream = new FileStream(_devicePath + "Dev.xml", FileMode.Open);
                Collection<StethoscopeLibrary> collection2 = (Collection<StethoscopeLibrary>)new XmlSerializer(typeof(Collection<StethoscopeLibrary>)).Deserialize(fileStream);
                fileStream.Close();
                using (IEnumerator<StethoscopeLibrary> enumerator1 = collection2.GetEnumerator())
                {
                    while (enumerator1.MoveNext())
                    {
                        using (IEnumerator<Group> enumerator2 = enumerator1.Current.groups.GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                using (IEnumerator<Set> enumerator3 = enumerator2.Current.Sets.GetEnumerator())
                                {
                                    while (enumerator3.MoveNext())
                                    {
                                        Set current1 = enumerator3.Current;
                                        using (IEnumerator<SiteSound> enumerator4 = current1.Sites.GetEnumerator())
                                        {
                                            while (enumerator4.MoveNext())
                                            {
                                                SiteSound current2 = enumerator4.Current;
                                                if (Path.GetFileNameWithoutExtension(current2.FileName) == fn)
                                                {
                                                    // Matches from Dev.xml fill the set name and site ID
                                                    // but leave SiteName unset.
                                                    conditionSite.Name = current1.Name;
                                                    conditionSite.SiteID = (uint)current2.Site.SiteID;
                                                    return conditionSite;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return conditionSite;
        }

        /// <summary>
        /// Maps the hardware ID to a display name. Any ID other than the three listed is shown as
        /// "SimScope".
        /// </summary>
        public string GetSimDeviceName()
        {
            string hardwareId = this.GetHardwareID();
            if (hardwareId == "EEEEEE") return "Bionic Hybrid Simulator";
            if (hardwareId == "FFFFFF") return "Blood Pressure Simulator";
            if (hardwareId == "UNKNOWN") return "UNKNOWN";
            return "SimScope";
        }

        /// <summary>
        /// Returns everything after the first 13 characters of the firmware version reply, that is,
        /// after the 12-character version field and one more character. Returns "UNKNOWN" before
        /// the version is known. A reply shorter than 13 characters makes Substring throw.
        /// </summary>
        public string GetHardwareID()
        {
            if (this._stanPatFWVersion != null)
                return this._stanPatFWVersion.Substring(13);
            return "UNKNOWN";
        }

        /// <summary>
        /// Returns 2 for the two special hardware IDs and for firmware V4.00.160201 or later, using
        /// the same 12-character ordinal comparison as ValidFWVersion; returns 1 for older
        /// firmware.
        /// </summary>
        public int GetWiFiModuleType()
        {
            if (this.GetHardwareID() != "EEEEEE" && this.GetHardwareID() != "FFFFFF")
                return string.Compare(this._stanPatFWVersion.Substring(0, "V4.00.160201".Length), 0, "V4.00.160201", 0, "V4.00.160201".Length, StringComparison.Ordinal) >= 0 ? 2 : 1;
            return 2;
        }

        /// <summary>
        /// Worker loop, run on its own thread for each open link. Every 5 ms it checks whether the
        /// previous job has ended and, if so, dequeues the next request, makes it the current job
        /// and sends its first command; replies and time-outs then move the job on from other
        /// threads. It exits when the serial port closes (ControlMode 1), the TCP client
        /// disconnects, the application closes or any exception escapes, and it keeps ThreadCounter
        /// in step on entry and exit.
        /// </summary>
        public void RequestProcessingThreadProc(object obj)
        {
            SimScopeRequest result = null;
            SimScopeRequest item = null;
            Interlocked.Increment(ref StanPatDeviceClass.ThreadCounter);
            try
            {
                do
                {
                    bool jobDone = this._jobDone;
                    if (jobDone && this.RequestQueue.Count != 0)
                    {
                        result = null;
                        item = null;
                        if (this.RequestQueue.TryDequeue(out result))
                        {
                            int combined = 0;
                            switch (result.RequestType)
                            {
                                case 3:
                                case 4:
                                    // Requests of types 3 and 4 that sit next to each other in the
                                    // queue are collapsed so only the newest runs. For example,
                                    // with 4, 4, 4, 1 queued, the first 4 is dequeued, two more
                                    // are taken here, the third 4 runs, and the 1 stays queued.
                                    while (this.RequestQueue.TryPeek(out item) && item.RequestType == result.RequestType && this.RequestQueue.TryDequeue(out item))
                                    {
                                        ++combined;
                                        result = item;
                                    }
                                    // The loop counted only the extra requests; this increment
                                    // adds the first one, so the example above logs "Combined 3".
                                    if (combined != 0)
                                    {
                                        ++combined;
                                        this.SendMessageNL(string.Format("Combined {0} commands of type: {1}", combined, result.RequestType));
                                    }
                                    break;
                            }
                            // The job is marked current before its first command goes out, so a
                            // fast reply already finds the job's next-step delegate.
                            this.StartNewJob(result);
                            switch (result.RequestType)
                            {
                                // Types 1 and 4 hold a SendFirstCommandDelegate, which takes no
                                // argument. Every other type holds a SendCommandDelegate called
                                // with ParamFirstCommand. A stored delegate of the other kind
                                // makes the cast throw, which ends this loop.
                                case 1:
                                case 4:
                                    if (!((StanPatDeviceClass.SendFirstCommandDelegate)result.SendFirstCommand)())
                                    {
                                        this.SendMessageNL(string.Format("Failed Request: {0}", result.RequestType));
                                        // -12 marks a request whose first command could not be
                                        // sent. The job is ended at once so the next request can
                                        // start.
                                        this.ProcedureStatus = -12;
                                        this.EndJob();
                                    }
                                    break;
                                default:
                                    string para1 = result.ParamFirstCommand;
                                    SendCommandDelegate fn = (StanPatDeviceClass.SendCommandDelegate)result.SendFirstCommand;
                                    if (!fn(para1))
                                    {
                                        this.SendMessageNL(string.Format("Failed Request: {0} : Parameter : {1}", result.RequestType, para1));
                                        this.ProcedureStatus = -12;
                                        this.EndJob();
                                    }
                                    break;
                            }
                        }
                    }
                    // The 5 ms sleep sets how often the queue and the link state are polled.
                    System.Threading.Thread.Sleep(5);
                    if (this.ControlMode == 1)
                    {
                        // A closed port ends the worker on serial links; a dropped client ends it
                        // on TCP links.
                        if (!this.COMPort.IsOpen)
                            break;
                    }
                    else if (!this.tcpClient.Connected)
                        break;
                } while (!StanPatDeviceClass.ApplicationIsClosing);
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("RequestProcessingThreadProc() throws exception: {0}", ex.Message));
            }
            // Decremented after the catch, so the count drops even when the loop ended with an
            // exception.
            Interlocked.Decrement(ref StanPatDeviceClass.ThreadCounter);
        }

        /// <summary>
        /// Builds the hover text. Serial links show the device folder and port name, TCP links the
        /// IP address and port number. The serial number, firmware version, device name from
        /// GetSimDeviceName and MAC address from GetMAC are also included.
        /// </summary>
        public string BuildToolTip()
        {
            string arg1;
            if (this.ControlMode == 1)
                arg1 = this._devicePath;
            else
                arg1 = this._iPAddress;
            object arg2;
            if (this.ControlMode == 1)
                arg2 = this._portName;
            else
                arg2 = this._iPPortNumber.ToString();
            string arg3 = !this._cOMPortException ? "" : " NOT RESPONDING. PLEASE UNPLUG USB AND PLUG IT BACK.";
            string stanPatFwVersion = this._stanPatFWVersion;
            string arg4 = string.Format("SN:{0}_{1} ", this.FWConfig.SerialNumber, stanPatFwVersion);
            string arg5 = this.GetSimDeviceName();
            string arg6 = this.GetMAC();
            // Placeholders are used out of order: {4} device name, {3} serial number and version,
            // {5} MAC, then {0} path or address, and {1}{2} the port plus the optional
            // not-responding notice.
            return string.Format("{4}: {3}(MAC:{5});(Device Path: {0});(Port Name: {1}{2})", new object[] { arg1, arg2, arg3, arg4, arg5, arg6 });
        }

        /// <summary>
        /// Formats the six MAC bytes as two upper-case hex digits each, each followed by a dot, so
        /// the text ends with a dot. Bytes 10 and 27 start it as "0A.1B.", and the whole is 18
        /// characters.
        /// </summary>
        public string GetMAC()
        {
            StringBuilder stringBuilder = new StringBuilder("");
            int index = 0;
            do
            {
                stringBuilder.Append(string.Format("{0:X2}.", this.NetworkParameters.MACAddress[index]));
                ++index;
            }
            while (index < 6);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Starts an asynchronous connect to the stored address and port and returns at once.
        /// ConnectCallback completes it, starts the worker thread and runs the start-up job. A
        /// false return only means BeginConnect itself threw; a connect that fails later shows as
        /// ConnectCallback setting tcpClient to null.
        /// </summary>
        public bool OpenWiFiConnection()
        {
            this.tcpClient = new TcpClient();
            this.connectCallbackExecuted = false;
            try
            {
                this.tcpClient.BeginConnect(this._iPAddress, this._iPPortNumber, new AsyncCallback(StanPatDeviceClass.ConnectCallback), this);
                this.SendMessageNL(string.Format("\r{2}: BeginConnect connect to: {0} : {1}", this._iPAddress, this._iPPortNumber, DateTime.Now.TimeOfDay));
                // BeginConnectRetry counts attempts; the status message shows the value from
                // before this attempt was added.
                int retry = this.BeginConnectRetry;
                this.BeginConnectRetry = retry + 1;
                StanPatDeviceClass.SendUpdateDeviceStatus(this, string.Format("Begin connect to ({2}): {0} : {1}\r", this._iPAddress, this._iPPortNumber, retry));
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("OpenWiFiConnection() throws exception: {0}", ex.Message));
                this.tcpClient = null;
                return false;
            }
            // Marks this device as chosen for TCP control once a connect has been started.
            this.WiFiSelected = true;
            return true;
        }

        /// <summary>
        /// Closes the stream (when connected) and the client, and returns false only if closing
        /// threw. A null client is left alone and counts as success. tcpClient is not set to null
        /// here.
        /// </summary>
        public bool CloseWiFiConnection()
        {
            try
            {
                TcpClient tcpClient = this.tcpClient;
                if (tcpClient != null)
                {
                    if (this.tcpClient.Connected)
                    {
                        if (this.tcpStream != null)
                            this.tcpStream.Close();
                        this.tcpClient.Close();
                    }
                    else
                        this.tcpClient.Close();
                }
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("CloseWiFiConnection() throws exception: {0}", ex.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The runtime properties below carry [XmlIgnore], so XmlSerializer leaves them out when a
        /// device object is serialized. Public fields without the attribute, such as Stethoscopes
        /// and CurrentPlayList, still take part.
        /// </summary>
        [XmlIgnore]
        public string ComboBoxName
        {
            get
            {
                return this._comboBoxName;
            }
            set
            {
                this._comboBoxName = value;
            }
        }

        [XmlIgnore]
        public int SimScopeVolume
        {
            get
            {
                return this._simScopeVolume;
            }
            set
            {
                this._simScopeVolume = value;
            }
        }

        [XmlIgnore]
        public int USBStatus
        {
            get
            {
                return this._uSBStatus;
            }
            set
            {
                this._uSBStatus = value;
            }
        }

        [XmlIgnore]
        public int WiFiLockStatus
        {
            get
            {
                return this._wiFiLockStatus;
            }
            set
            {
                this._wiFiLockStatus = value;
            }
        }

        [XmlIgnore]
        public UInt16 VBat
        {
            get
            {
                return this._vBat;
            }
            set
            {
                this._vBat = value;
            }
        }

        [XmlIgnore]
        public UInt16 PercentVBat
        {
            get
            {
                return this._percentVBat;
            }
            set
            {
                this._percentVBat = value;
            }
        }

        /// <summary>
        /// Converts one cell voltage, in volts, to a charge percentage. It scans a table ordered
        /// from high voltage to low and returns the percentage of the first entry whose threshold
        /// the voltage meets. For example, 3.70 V gives 57; 3.652 V fails 3.653 and passes 3.651,
        /// giving 39; 3.963 V or more gives 100; and anything below 3.498 V matches no entry and
        /// gets the default. The table is rebuilt on every call.
        /// </summary>
        public int Bat1CellLookUpTable(float voltage)
        {
            BatteryLookUpTable[] numArray = new BatteryLookUpTable[100];
            numArray[0] = new BatteryLookUpTable(3.963f, 100);
            numArray[1] = new BatteryLookUpTable(3.957f, 99);
            numArray[2] = new BatteryLookUpTable(3.951f, 98);
            numArray[3] = new BatteryLookUpTable(3.945f, 97);
            numArray[4] = new BatteryLookUpTable(3.936f, 96);
            numArray[5] = new BatteryLookUpTable(3.93f, 95);
            numArray[6] = new BatteryLookUpTable(3.923f, 94);
            numArray[7] = new BatteryLookUpTable(3.914f, 93);
            numArray[8] = new BatteryLookUpTable(3.908f, 92);
            numArray[9] = new BatteryLookUpTable(3.901f, 91);
            numArray[10] = new BatteryLookUpTable(3.895f, 90);
            numArray[11] = new BatteryLookUpTable(3.886f, 89);
            numArray[12] = new BatteryLookUpTable(3.88f, 88);
            numArray[13] = new BatteryLookUpTable(3.874f, 87);
            numArray[14] = new BatteryLookUpTable(3.865f, 86);
            numArray[15] = new BatteryLookUpTable(3.86f, 85);
            numArray[16] = new BatteryLookUpTable(3.854f, 84);
            numArray[17] = new BatteryLookUpTable(3.849f, 83);
            numArray[18] = new BatteryLookUpTable(3.841f, 82);
            numArray[19] = new BatteryLookUpTable(3.835f, 81);
            numArray[20] = new BatteryLookUpTable(3.831f, 80);
            numArray[21] = new BatteryLookUpTable(3.823f, 79);
            numArray[22] = new BatteryLookUpTable(3.818f, 78);
            numArray[23] = new BatteryLookUpTable(3.813f, 77);
            numArray[24] = new BatteryLookUpTable(3.808f, 76);
            numArray[25] = new BatteryLookUpTable(3.8f, 75);
            numArray[26] = new BatteryLookUpTable(3.795f, 74);
            numArray[27] = new BatteryLookUpTable(3.79f, 73);
            numArray[28] = new BatteryLookUpTable(3.781f, 72);
            numArray[29] = new BatteryLookUpTable(3.776f, 71);
            numArray[30] = new BatteryLookUpTable(3.77f, 70);
            numArray[31] = new BatteryLookUpTable(3.763f, 69);
            numArray[32] = new BatteryLookUpTable(3.755f, 68);
            numArray[33] = new BatteryLookUpTable(3.749f, 67);
            numArray[34] = new BatteryLookUpTable(3.743f, 66);
            numArray[35] = new BatteryLookUpTable(3.735f, 65);
            numArray[36] = new BatteryLookUpTable(3.73f, 64);
            numArray[37] = new BatteryLookUpTable(3.725f, 63);
            numArray[38] = new BatteryLookUpTable(3.721f, 62);
            numArray[39] = new BatteryLookUpTable(3.715f, 61);
            numArray[40] = new BatteryLookUpTable(3.711f, 60);
            numArray[41] = new BatteryLookUpTable(3.708f, 59);
            numArray[42] = new BatteryLookUpTable(3.703f, 58);
            numArray[43] = new BatteryLookUpTable(3.7f, 57);
            numArray[44] = new BatteryLookUpTable(3.697f, 56);
            numArray[45] = new BatteryLookUpTable(3.694f, 55);
            numArray[46] = new BatteryLookUpTable(3.69f, 54);
            numArray[47] = new BatteryLookUpTable(3.688f, 53);
            numArray[48] = new BatteryLookUpTable(3.684f, 52);
            numArray[49] = new BatteryLookUpTable(3.681f, 51);
            numArray[50] = new BatteryLookUpTable(3.678f, 50);
            numArray[51] = new BatteryLookUpTable(3.676f, 49);
            numArray[52] = new BatteryLookUpTable(3.673f, 48);
            numArray[53] = new BatteryLookUpTable(3.67f, 47);
            numArray[54] = new BatteryLookUpTable(3.667f, 46);
            numArray[55] = new BatteryLookUpTable(3.665f, 45);
            numArray[56] = new BatteryLookUpTable(3.663f, 44);
            numArray[57] = new BatteryLookUpTable(3.66f, 43);
            numArray[58] = new BatteryLookUpTable(3.658f, 42);
            numArray[59] = new BatteryLookUpTable(3.656f, 41);
            numArray[60] = new BatteryLookUpTable(3.653f, 40);
            numArray[61] = new BatteryLookUpTable(3.651f, 39);
            numArray[62] = new BatteryLookUpTable(3.648f, 38);
            numArray[63] = new BatteryLookUpTable(3.647f, 37);
            numArray[64] = new BatteryLookUpTable(3.643f, 36);
            numArray[65] = new BatteryLookUpTable(3.642f, 35);
            numArray[66] = new BatteryLookUpTable(3.64f, 34);
            numArray[67] = new BatteryLookUpTable(3.638f, 33);
            numArray[68] = new BatteryLookUpTable(3.636f, 32);
            numArray[69] = new BatteryLookUpTable(3.635f, 31);
            numArray[70] = new BatteryLookUpTable(3.633f, 30);
            numArray[71] = new BatteryLookUpTable(3.631f, 29);
            numArray[72] = new BatteryLookUpTable(3.629f, 28);
            numArray[73] = new BatteryLookUpTable(3.627f, 27);
            numArray[74] = new BatteryLookUpTable(3.624f, 26);
            numArray[75] = new BatteryLookUpTable(3.622f, 25);
            numArray[76] = new BatteryLookUpTable(3.619f, 24);
            numArray[77] = new BatteryLookUpTable(3.617f, 23);
            numArray[78] = new BatteryLookUpTable(3.612f, 22);
            numArray[79] = new BatteryLookUpTable(3.609f, 21);
            numArray[80] = new BatteryLookUpTable(3.606f, 20);
            numArray[81] = new BatteryLookUpTable(3.599f, 19);
            numArray[82] = new BatteryLookUpTable(3.595f, 18);
            numArray[83] = new BatteryLookUpTable(3.589f, 17);
            numArray[84] = new BatteryLookUpTable(3.584f, 16);
            numArray[85] = new BatteryLookUpTable(3.575f, 15);
            numArray[86] = new BatteryLookUpTable(3.569f, 14);
            numArray[87] = new BatteryLookUpTable(3.562f, 13);
            numArray[88] = new BatteryLookUpTable(3.555f, 12);
            numArray[89] = new BatteryLookUpTable(3.552f, 11);
            numArray[90] = new BatteryLookUpTable(3.551f, 10);
            numArray[91] = new BatteryLookUpTable(3.55f, 9);
            numArray[92] = new BatteryLookUpTable(3.547f, 8);
            numArray[93] = new BatteryLookUpTable(3.545f, 7);
            numArray[94] = new BatteryLookUpTable(3.541f, 6);
            numArray[95] = new BatteryLookUpTable(3.537f, 5);
            numArray[96] = new BatteryLookUpTable(3.534f, 4);
            numArray[97] = new BatteryLookUpTable(3.528f, 3);
            numArray[98] = new BatteryLookUpTable(3.518f, 2);
            numArray[99] = new BatteryLookUpTable(3.498f, 1);
            int index;
            // Starts at 1 so a voltage below every threshold reports 1 rather than 0.
            int percent = 1;
            index = 0;
            do
            {
                if ((double)voltage >= (double)numArray[index].voltage)
                {
                    percent = numArray[index].percent;
                    break;
                }
                ++index;
            }
            while (index < 100);
            return percent;
        }

        /// <summary>
        /// Setting this feeds a new battery reading, in millivolts, into one of two smoothers. For
        /// hardware ID EEEEEE whose serial number does not start with "18", readings become
        /// percentages in a window of 30 slots (serial) or 60 slots (TCP). Once per full window,
        /// the largest percentage in it updates PercentVBat: at once if it is lower than the
        /// current value, and otherwise only if it is at least 3 points higher. All other devices
        /// update VBat only when the reading moves by 50 mV or more. For EEEEEE,
        /// FWConfig.SerialNumber must be set.
        /// </summary>
        [XmlIgnore]
        public UInt16 LastVBat
        {
            get
            {
                return this._lastVBat;
            }
            set
            {
                this._lastVBat = value;
                if (this.GetHardwareID() == "EEEEEE" && !this.FWConfig.SerialNumber.StartsWith("18"))
                {
                    int historyLength;
                    if (this.ControlMode != 1)
                        historyLength = 60;
                    else
                        historyLength = 30;
                    // The constructor leaves the index at 59, outside the 30-slot window; this
                    // wrap brings it back to 0 before it is used.
                    if (this._historyIndex >= historyLength)
                        this._historyIndex = 0;
                    // On the first reading every slot gets the same percentage, so a maximum can
                    // be taken right away instead of after a full window of readings.
                    if (this._firstHistoryPercentVBat)
                    {
                        int index = 0;
                        if (0 < historyLength)
                        {
                            do
                            {
                                // Dividing by 1000.0 turns millivolts into volts: 3700 becomes
                                // 3.7, which maps to 57 percent.
                                this._historyPercentVBat[index] = (UInt16)this.Bat1CellLookUpTable((float)(this._lastVBat / 1000.0));
                                ++index;
                            }
                            while (index < historyLength);
                        }
                    }
                    else
                    {
                        this._historyPercentVBat[this._historyIndex] = (UInt16)this.Bat1CellLookUpTable((float)(this._lastVBat / 1000.0));
                    }
                    ++this._historyIndex;
                    // The maximum is recomputed only when the window wraps or on the first
                    // reading, so PercentVBat changes at most once per window.
                    if (this._historyIndex >= historyLength || this._firstHistoryPercentVBat)
                    {
                        this._firstHistoryPercentVBat = false;
                        this._historyIndex = 0;
                        UInt16[] historyPercentVbat = this._historyPercentVBat;
                        UInt16 maxPercent = historyPercentVbat[0];
                        int index = 1;
                        if (1 < historyLength)
                        {
                            do
                            {
                                if (historyPercentVbat[index] > maxPercent)
                                    maxPercent = historyPercentVbat[index];
                                ++index;
                            }
                            while (index < historyLength);
                        }
                        // With PercentVBat at 50, a window maximum of 48 sets 48, a maximum of 52
                        // leaves 50, and a maximum of 53 sets 53. The shown value falls freely but
                        // rises only by steps of 3 or more.
                        if (maxPercent < this._percentVBat)
                            this._percentVBat = maxPercent;
                        else if (maxPercent >= this._percentVBat + 3)
                            this._percentVBat = maxPercent;
                    }
                }
                else
                {
                    // The ushort operands widen to int before subtracting, so the difference is
                    // signed. With 3700 stored, a reading of 3720 leaves 3700 and a reading of
                    // 3760 replaces it. _lastVBat itself is always updated.
                    if (Math.Abs(this._vBat - value) >= 50)
                        this._vBat = value;
                }
            }
        }

        [XmlIgnore]
        public UInt32 ADCps
        {
            get
            {
                return this._adcps;
            }
            set
            {
                this._adcps = value;
            }
        }

        [XmlIgnore]
        public bool Production
        {
            get
            {
                return this._production;
            }
            set
            {
                this._production = value;
            }
        }

        /// <summary>
        /// The cast keeps the low 16 bits, so a set value of 40000 reads back as -25536.
        /// </summary>
        [XmlIgnore]
        public int Steps
        {
            get
            {
                return this._steps;
            }
            set
            {
                this._steps = (Int16)value;
            }
        }

        /// <summary>
        /// Truncated to 16 bits in the same way as Steps.
        /// </summary>
        [XmlIgnore]
        public int StepsNA
        {
            get
            {
                return this._stepsNA;
            }
            set
            {
                this._stepsNA = (Int16)value;
            }
        }

        [XmlIgnore]
        public Int16 Pressure
        {
            get
            {
                return this._pressure;
            }
            set
            {
                this._pressure = value;
            }
        }

        [XmlIgnore]
        public UInt16 DiastolicPressure
        {
            get
            {
                return this._diastolicPressure;
            }
            set
            {
                this._diastolicPressure = value;
            }
        }

        [XmlIgnore]
        public UInt16 SystolicPressure
        {
            get
            {
                return this._systolicPressure;
            }
            set
            {
                this._systolicPressure = value;
            }
        }

        /// <summary>
        /// GetHardwareID also reads this, so setting it changes the device name, the version checks
        /// and which status layouts apply.
        /// </summary>
        [XmlIgnore]
        public string StanPatFWVersion
        {
            get
            {
                return this._stanPatFWVersion;
            }
            set
            {
                this._stanPatFWVersion = value;
            }
        }

        [XmlIgnore]
        public string DevicePath
        {
            get
            {
                return this._devicePath;
            }
            set
            {
                this._devicePath = value;
            }
        }

        [XmlIgnore]
        public string UserAppDataPath
        {
            get
            {
                return this._userAppDataPath;
            }
            set
            {
                this._userAppDataPath = value;
            }
        }

        [XmlIgnore]
        public string SelectedGroupName
        {
            get
            {
                return this._selectedGroupName;
            }
            set
            {
                this._selectedGroupName = value;
            }
        }

        [XmlIgnore]
        public string PortName
        {
            get
            {
                return this._portName;
            }
            set
            {
                this._portName = value;
            }
        }

        [XmlIgnore]
        public string DeviceIDSerialPort
        {
            get
            {
                return this._deviceIDSerialPort;
            }
            set
            {
                this._deviceIDSerialPort = value;
            }
        }

        [XmlIgnore]
        public string DeviceIDHdd
        {
            get
            {
                return this._deviceIDHdd;
            }
            set
            {
                this._deviceIDHdd = value;
            }
        }

        [XmlIgnore]
        public string DeviceIDCompositeDevice
        {
            get
            {
                return this._deviceIDCompositeDevice;
            }
            set
            {
                this._deviceIDCompositeDevice = value;
            }
        }

        [XmlIgnore]
        public bool Mounted
        {
            get
            {
                return this._mounted;
            }
            set
            {
                this._mounted = value;
            }
        }

        [XmlIgnore]
        public bool CacheFiles
        {
            get
            {
                return this._cacheFiles;
            }
            set
            {
                this._cacheFiles = value;
            }
        }

        [XmlIgnore]
        public bool COMPortException
        {
            get
            {
                return this._cOMPortException;
            }
            set
            {
                this._cOMPortException = value;
            }
        }

        [XmlIgnore]
        public bool LoadConfigPass
        {
            get
            {
                return this._loadConfigPass;
            }
            set
            {
                this._loadConfigPass = value;
            }
        }

        [XmlIgnore]
        public bool Listed
        {
            get
            {
                return this._listed;
            }
            set
            {
                this._listed = value;
            }
        }

        [XmlIgnore]
        public string LastReceivedResponse
        {
            get
            {
                return this._lastReceivedResponse;
            }
            set
            {
                this._lastReceivedResponse = value;
            }
        }

        [XmlIgnore]
        public string IPAddress
        {
            get
            {
                return this._iPAddress;
            }
            set
            {
                this._iPAddress = value;
            }
        }

        [XmlIgnore]
        public int IPPortNumber
        {
            get
            {
                return this._iPPortNumber;
            }
            set
            {
                this._iPPortNumber = value;
            }
        }

        /// <summary>
        /// Last status string handed to ParseStatus; it is kept after parsing.
        /// </summary>
        public string Status;
        /// <summary>
        /// Battery percentage window for the LastVBat smoother. It has 60 slots, and only the first
        /// 30 are used on serial links.
        /// </summary>
        public ushort[] _historyPercentVBat;
        /// <summary>
        /// Next slot to write in that window.
        /// </summary>
        public ushort _historyIndex;
        /// <summary>
        /// True until the first reading has filled the window.
        /// </summary>
        public bool _firstHistoryPercentVBat;

        /// <summary>
        /// Serial port whose Parent is this device; DataReceivedHandler handles its DataReceived
        /// event.
        /// </summary>
        [XmlIgnore]
        public SerialPortEx COMPort;
        /// <summary>
        /// Number of connect attempts started by OpenWiFiConnection.
        /// </summary>
        [XmlIgnore]
        public int BeginConnectRetry;
        [XmlIgnore]
        public StanPatConfigParameter stanPatConfigParameter;
        [XmlIgnore]
        public Collection<CueSound> cueSounds;
        /// <summary>
        /// Each entry holds a working Selection, the SDCardSelection read from the device and an
        /// optional WiFiSelection. The comparison and play-list methods move data between them.
        /// </summary>
        public Collection<Stethoscope> Stethoscopes;
        public string[] CustomScenarios;
        public string CustomScenario;
        public bool CustomScenarioDeleteOperation;
        public int attemptTCPServerReset;
        /// <summary>
        /// 397-byte play-list image. It is filled from the "Rl" reply during start-up and sent
        /// back, with a checksum, by WiFiUpdatePlayList.
        /// </summary>
        public byte[] CurrentPlayList;
        public string EAP_User;
        public string EAP_Password;
        /// <summary>
        /// realSSID and realPSK are filled by ReadEAPUserPasswordNextRequest from the "rf2" and
        /// "rf3" replies, and hold "?" while each read is pending.
        /// </summary>
        public string realPSK;
        public string realSSID;
        public string SDCardSSID;
        public string SDCardPSK;
        public bool RunWiFiTest;

        /// <summary>
        /// Tells whether every device's working Selection matches its SDCardSelection. The two must
        /// hold the same number of group sets; each group set of the selection needs a same-named
        /// one on the card; and each of its sites needs a card site with equal FileName and Volume.
        /// Card sites with no counterpart in the selection are not searched for. Any exception,
        /// such as a null selection, is logged and reported as false. With no devices the result is
        /// true.
        /// </summary>
        public bool SelectionIdentical()
        {
            try
            {
                DateTime now = DateTime.Now;
                this.SendMessageNL(string.Format("{0} : Call SelectionIdentical()", now.TimeOfDay));
                bool identical = true;
                using (IEnumerator<Stethoscope> enumerator1 = this.Stethoscopes.GetEnumerator())
                {
                    while (identical && enumerator1.MoveNext())
                    {
                        Stethoscope current1 = enumerator1.Current;
                        StanPatSelection selection = current1.Selection;
                        StanPatSelection sdCardSelection = current1.SDCardSelection;
                        // A count mismatch decides the result at once, and the outer loop stops.
                        if (selection.GroupSets.Count != sdCardSelection.GroupSets.Count)
                        {
                            identical = false;
                            break;
                        }
                        using (IEnumerator<GroupSet> enumerator2 = selection.GroupSets.GetEnumerator())
                        {
                            while (identical && enumerator2.MoveNext())
                            {
                                GroupSet current2 = enumerator2.Current;
                                bool groupFound = false;
                                using (IEnumerator<GroupSet> enumerator3 = sdCardSelection.GroupSets.GetEnumerator())
                                {
                                    while (enumerator3.MoveNext())
                                    {
                                        GroupSet current3 = enumerator3.Current;
                                        if (current2.Name == current3.Name)
                                        {
                                            groupFound = true;
                                            using (IEnumerator<SiteSound> enumerator4 = current2.SoundSet.Sites.GetEnumerator())
                                            {
                                                while (enumerator4.MoveNext())
                                                {
                                                    SiteSound current4 = enumerator4.Current;
                                                    bool soundFound = false;
                                                    using (IEnumerator<SiteSound> enumerator5 = current3.SoundSet.Sites.GetEnumerator())
                                                    {
                                                        while (enumerator5.MoveNext())
                                                        {
                                                            SiteSound current5 = enumerator5.Current;
                                                            if (current4.FileName == current5.FileName && current4.Volume == current5.Volume)
                                                            {
                                                                soundFound = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (!soundFound)
                                                    {
                                                        identical = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            // Once the same-named group set has been found and
                                            // checked, the search for it stops. A missing site has
                                            // already cleared identical, which ends the outer
                                            // scans.
                                            break;
                                        }
                                    }
                                }
                                if (!groupFound)
                                    identical = false;
                            }
                        }
                    }
                }
                return identical;
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("CheckSelection() throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Configures the port for 9600 baud, 8 data bits, no parity, one stop bit and 1 s read and
        /// write time-outs, with carriage return as the line ending so WriteLine ends each command
        /// with "\r". It then opens the port and starts the worker thread. Failures are rethrown to
        /// the caller.
        /// </summary>
        public void OpenSerialPort()
        {
            try
            {
                this.COMPort.PortName = _portName;
                this.COMPort.BaudRate = 9600;
                this.COMPort.Parity = Parity.None;
                this.COMPort.DataBits = 8;
                this.COMPort.StopBits = StopBits.One;
                this.COMPort.ReadTimeout = 1000;
                this.COMPort.WriteTimeout = 1000;
                this.COMPort.ReadBufferSize = 4096;
                this.COMPort.NewLine = "\r";
                this.COMPort.DataReceived += new SerialDataReceivedEventHandler(StanPatDeviceClass.DataReceivedHandler);
                this.COMPort.Open();
                // The worker is started only after Open succeeds, because its loop ends as soon as
                // it sees the port closed.
                ParameterizedThreadStart parameterizedThreadStart = new ParameterizedThreadStart(this.RequestProcessingThreadProc);
                System.Threading.Thread thread = new System.Threading.Thread(parameterizedThreadStart);
                this.RequestProcessingThread = thread;
                thread.Start(null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes the port if it is open, and logs rather than throws any failure. Once the port is
        /// closed, the worker thread's loop ends at its next IsOpen check.
        /// </summary>
        public void CloseSerialPort()
        {
            try
            {
                if (!this.COMPort.IsOpen)
                    return;
                try
                {
                    this.COMPort.Close();
                }
                catch (Exception ex)
                {
                    this.SendMessageNL(string.Format("CloseSerialPort() at COMPort->Close() throws exception: {0}", ex.Message));
                }
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("CloseSerialPort() throws exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Serial receive path, run on the port's event thread. Each chunk is echoed to the
        /// SendSPMessage sink and appended to SPBuffer. A reply is complete when the buffer ends
        /// with a carriage return, starts with the command just sent, and is longer than that
        /// command plus one character. The text between the echoed command (plus one character) and
        /// the final carriage return becomes LastReceivedResponse; then the time-out timer is
        /// stopped and the job's next-step method runs on this thread.
        /// </summary>
        private static void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPortEx serialPortEx = (SerialPortEx)sender;
            StanPatDeviceClass stanPatDeviceClass = (StanPatDeviceClass)serialPortEx.Parent;
            Exception exception = (Exception)null;
            string response = (string)null;
            try
            {
                // ReadExisting returns whatever has arrived, so a reply may be split across
                // several events; SPBuffer assembles it.
                string received = serialPortEx.ReadExisting();
                if ((MulticastDelegate)StanPatDeviceClass.SendSPMessage != (MulticastDelegate)null)
                    StanPatDeviceClass.SendSPMessage(received);
                stanPatDeviceClass.SPBuffer.Append(received);
                // The chunk is already in SPBuffer. With no command outstanding it is only logged,
                // and the new buffer created by the next SendCommand drops it.
                if (stanPatDeviceClass.LastSentCommand != null)
                {
                    // Requiring the echoed command at the start keeps a partial or unrelated chunk
                    // from completing the command early.
                    if (stanPatDeviceClass.SPBuffer.ToString().EndsWith("\r") && (stanPatDeviceClass.SPBuffer.ToString().StartsWith(stanPatDeviceClass.LastSentCommand) && stanPatDeviceClass.SPBuffer.ToString().Length > stanPatDeviceClass.LastSentCommand.Length + 1))
                    {
                        stanPatDeviceClass.StopTimeoutTimer();
                        // For command "rc" (2 characters) and a 10-character buffer, the reply
                        // starts at index 3 and is 10 - 2 - 2 = 6 characters long. This leaves out
                        // the echoed command, the character after it and the trailing carriage
                        // return.
                        int num = -2 - stanPatDeviceClass.LastSentCommand.Length;
                        response = stanPatDeviceClass.SPBuffer.ToString(stanPatDeviceClass.LastSentCommand.Length + 1, stanPatDeviceClass.SPBuffer.Length + num);
                        stanPatDeviceClass._lastReceivedResponse = response;
                        stanPatDeviceClass.CallSendNextCommand();
                    }
                }
                else
                    stanPatDeviceClass.SendMessageNL(string.Format("DataReceivedHandler() unexected result. Data received without sending a request: {0}", (object)received));
            }
            catch (Exception ex)
            {
                exception = ex;
                stanPatDeviceClass.SendMessageNL(string.Format("DataReceivedHandler() throws exception: {0}", (object)exception.Message));
            }
        }

        /// <summary>
        /// Sends one command and arms its time-out. It refuses to start while LastSentCommand is
        /// still set, and returns false if the command was refused or could not be sent. On TCP
        /// (ControlMode 0) it writes the command plus "\r" and posts an asynchronous read sized for
        /// the expected reply. On serial it writes the line and lets DataReceivedHandler assemble
        /// the reply. Exceptions are logged and reported as false.
        /// </summary>
        public bool SendCommand(string data)
        {
            if (this.ControlMode == 0)
            {
                try
                {
                    if (this.LastSentCommand == null)
                    {
                        // A new buffer for each command drops any text left over from earlier
                        // replies or unsolicited data.
                        this.SPBuffer = new StringBuilder();
                        this.LastSentCommand = data;
                        if (data.StartsWith("rh"))
                        {
                            object[] objArray = new object[4]
              {
                DateTime.Now.TimeOfDay,
                this._iPAddress,
                this.LastSentCommand,
                (this.WiFiIAsyncResult == null ? 0 : 1)
              };
                            StanPatDeviceClass.SendSPMessage(string.Format("{0} : {1} : Send command({3}): {2}", objArray));
                            StanPatDeviceClass.SendSPMessage("\r");
                        }
                        else
                        {
                            object[] objArray = new object[4]
              {
                DateTime.Now.TimeOfDay,
                this._iPAddress,
                this.LastSentCommand,
                (this.WiFiIAsyncResult == null ? 0 : 1)
              };
                            StanPatDeviceClass.SendSPMessage(string.Format("{0} : {1} : Send command({3}): {2}\r", objArray));
                        }
                        // The time-out runs from before the write, as on the serial port, so a
                        // reply handled at once or a write that fails still ends the command.
                        if (data.StartsWith("rh"))
                            this.StartTimeoutTimer(20000);
                        else
                            this.StartTimeoutTimer();
                        if (this.WiFiSendData(data + "\r"))
                        {
                            // A read is posted only when none is pending, which keeps one
                            // outstanding read on the stream.
                            if (this.WiFiIAsyncResult == null || this.WiFiIAsyncResult.IsCompleted)
                            {
                                // An "rf " transfer needs the length reported by the preceding "rd
                                // " reply. With no length known, the command is reported as
                                // failed.
                                if (data.StartsWith("rf "))
                                {
                                    int wiFiFileLength = this.WiFiFileLength;
                                    if (wiFiFileLength == 0)
                                    {
                                        this.SendMessageNL(string.Format("Sending WiFiSendData('{0}') command failed because file length is zero.", data));
                                        return false;
                                    }
                                    this.ixWiFiBuffer = 0U;
                                    this.WiFiBuffer = new byte[wiFiFileLength];
                                }
                                else if (data.StartsWith("rh"))
                                {
                                    // The "rh" reply holds each requested name with its zero
                                    // terminator, followed by that file's 32-byte hash. The
                                    // command minus its two-letter prefix is exactly the names and
                                    // terminators, so the total is data.Length - 2 plus 32 per
                                    // file. For example, nine names of 60 characters in all give
                                    // 60 + 9 + 288 = 357 bytes.
                                    int length = this.lastWiFiFilesToLoad * 32 + data.Length - 2;
                                    this.WiFiFileLength = length;
                                    this.ixWiFiBuffer = 0U;
                                    this.WiFiBuffer = new byte[length];
                                }
                                else
                                    this.WiFiBuffer = new byte[2048];
                                // Line replies use a 2048-byte buffer and are recognised by their
                                // carriage return in WiFiReadCallBack; all reads start at offset 0
                                // of the fresh buffer.
                                this.WiFiIAsyncResult = this.tcpStream.BeginRead(this.WiFiBuffer, 0, this.WiFiBuffer.Length, new AsyncCallback(StanPatDeviceClass.WiFiReadCallBack), this);
                            }
                            return true;
                        }
                        this.SendMessageNL(string.Format("Sending WiFiSendData('{0}') command failed", data));
                        return false;
                    }
                    this.SendMessageNL(string.Format("Command: '{1}' lost because last command: '{0}' haven't received response", this.LastSentCommand, data));
                    return false;
                }
                catch (Exception ex)
                {
                    this.SendMessageNL(string.Format("Sending '{0}' command failed with: {1}", data, ex.Message));
                    return false;
                }
            }
            else
            {
                try
                {
                    if (!this.COMPort.IsOpen)
                    {
                        this.SendMessageNL("Serial Port is closed");
                        return false;
                    }
                    if (this.LastSentCommand == null)
                    {
                        this.SPBuffer = new StringBuilder();
                        this.LastSentCommand = data;
                        if (data.Equals("w"))
                            this.StartTimeoutTimer(40000);
                        else
                            this.StartTimeoutTimer();
                        // WriteLine appends the port's NewLine, set to "\r" in OpenSerialPort.
                        this.COMPort.WriteLine(data);
                        return true;
                    }
                    this.SendMessageNL(string.Format("Command: '{1}' lost because last command: '{0}' haven't received response", this.LastSentCommand, data));
                    return false;
                }
                catch (Exception ex)
                {
                    this.SendMessageNL(string.Format("Sending '{0}' command failed with: {1}", data, ex.Message));
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the ASCII bytes synchronously with a 500 ms write time-out. Returns false when
        /// the stream cannot write or the write throws. Encoding.ASCII sends '?' for any character
        /// outside ASCII.
        /// </summary>
        private bool WiFiSendData(string data)
        {
            if (this.tcpStream.CanWrite)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(data);
                this.tcpStream.WriteTimeout = 500;
                try
                {
                    this.tcpStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// These setters replace a shared static sink, so the last caller wins for every device
        /// instance.
        /// </summary>
        public void SetUpdateDeviceBatteryVoltageDelegate(SendUpdateDeviceBatteryVoltageDelegate sendUpdateDeviceBatteryVoltageDelegate)
        {
            StanPatDeviceClass.SendUpdateDeviceBatteryVoltage = sendUpdateDeviceBatteryVoltageDelegate;
        }

        public void UpdateDeviceBatteryVoltageMsg(StanPatDeviceClass spd, string msg)
        {
            if (StanPatDeviceClass.SendUpdateDeviceBatteryVoltage != null)
                StanPatDeviceClass.SendUpdateDeviceBatteryVoltage(spd, msg);
        }

        public void SetUpdateBatteryVoltageDelegate(SendUpdateBatteryVoltageDelegate sendUpdateBatteryVoltageDelegate)
        {
            StanPatDeviceClass.SendUpdateBatteryVoltage = sendUpdateBatteryVoltageDelegate;
        }

        public void UpdateBatteryVoltageMsg(string msg)
        {
            if (StanPatDeviceClass.SendUpdateBatteryVoltage != null)
                StanPatDeviceClass.SendUpdateBatteryVoltage(msg);
        }

        public void SetUpdateStatusDelegate(SendUpdateStatusDelegate sendUpdateStatusDelegate)
        {
            StanPatDeviceClass.SendUpdateStatus = sendUpdateStatusDelegate;
        }

        public void SetUpdateDeviceStatusDelegate(SendUpdateDeviceStatusDelegate sendUpdateDeviceStatusDelegate)
        {
            StanPatDeviceClass.SendUpdateDeviceStatus = sendUpdateDeviceStatusDelegate;
        }

        public void SetSendMessageDelegate(SendMessageDelegate sendMessageDelegate)
        {
            StanPatDeviceClass.SendMessage = sendMessageDelegate;
        }

        public void SetSendSPMessageDelegate(SendSPMessageDelegate sendSPMessageDelegate)
        {
            StanPatDeviceClass.SendSPMessage = sendSPMessageDelegate;
        }

        /// <summary>
        /// Appends a carriage return and forwards the text to the SendMessage sink; does nothing
        /// when no sink is set.
        /// </summary>
        public void SendMessageNL(string msg)
        {
            if (StanPatDeviceClass.SendMessage != null)
                StanPatDeviceClass.SendMessage(msg + "\r");
        }

        /// <summary>
        /// Reports every pair of groups that share a name, numbering groups from 1. Groups 1 and 3
        /// both named X give the line "Group 1 and Group 3 have identical name: X", and a name
        /// shared by three groups gives three lines, one per pair. An empty string means no
        /// duplicates.
        /// </summary>
        public string SoundSetsValidation(Collection<Group> groups)
        {
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                int count = groups.Count;
                int index = 0;
                while (index < count - 1)
                {
                    string name = groups[index].Name;
                    int otherIndex = index + 1;
                    while (otherIndex < count)
                    {
                        if (groups[otherIndex].Name == name)
                            stringBuilder.AppendFormat("Group {0} and Group {1} have identical name: {2}\r\n\r\n", index + 1, otherIndex + 1, name);
                        ++otherIndex;
                    }
                    ++index;
                }
                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                return stringBuilder.AppendFormat("SoundSetsValidation Throwed Exception:\r\n{0}\r\n", ex.Message.ToString()).ToString();
            }
        }

        /// <summary>
        /// Returns an empty string for a usable selection, and otherwise the problems found. It
        /// returns "Empty Selection" when there are no group sets and "No sites found" when they
        /// contain no sites; otherwise it lists one line for each site whose file name has the
        /// wrong length. Site numbers in the report restart at 1 for each group set.
        /// </summary>
        public string ValidSelection(StanPatSelection selection)
        {
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                if (selection.GroupSets.Count == 0)
                    return "Empty Selection";
                Collection<SiteSound> siteSoundList = new Collection<SiteSound>();
                using (IEnumerator<GroupSet> enumerator = selection.GroupSets.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        int index1 = 1;
                        using (IEnumerator<SiteSound> enumerator2 = enumerator.Current.SoundSet.Sites.GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                SiteSound current = enumerator2.Current;
                                siteSoundList.Add(current);
                                // The limits apply to the whole name including its extension:
                                // "a.wav" (5 characters) passes, while "ab.c" (4) and any name of
                                // 13 or more characters are reported.
                                if (current.FileName.Length < 5 || current.FileName.Length > 12)
                                    stringBuilder.AppendFormat("Site {0} has a bad file name format: {1}\r\n\r\n", index1, current.FileName);
                                ++index1;
                            }
                        }
                    }
                }
                if (siteSoundList.Count <= 1 && siteSoundList.Count == 0)
                    return "No sites found";
                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                return stringBuilder.AppendFormat("ValidSelection Throwed Exception:\r\n{0}\r\n", ex.Message.ToString()).ToString();
            }
        }

        /// <summary>
        /// Compares every pair of sites and reports any shared SiteID, Name, FileName or
        /// LongFileName, one line per matching field, numbering sites from 1. An empty string means
        /// none. It has no exception handler, so a null Site throws to the caller.
        /// </summary>
        public string SitesNameSoundValidation(Collection<SiteSound> sitesNameSound)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int count = sitesNameSound.Count;
            for (int index1 = 0; index1 < count - 1; ++index1)
            {
                int siteId = sitesNameSound[index1].Site.SiteID;
                string name = sitesNameSound[index1].Site.Name;
                string fileName = sitesNameSound[index1].FileName;
                string longFileName = sitesNameSound[index1].LongFileName;
                int index2 = index1 + 1;
                while (index2 < count)
                {
                    if (siteId == sitesNameSound[index2].Site.SiteID)
                        stringBuilder.AppendFormat("Site {0} and Site {1} have identical SiteID: {2}\r\n\r\n", (index1 + 1), (index2 + 1), siteId);
                    if (name == sitesNameSound[index2].Site.Name)
                        stringBuilder.AppendFormat("Site {0} and Site {1} have identical Name: {2}\r\n\r\n", (index1 + 1), (index2 + 1), name);
                    if (fileName == sitesNameSound[index2].FileName)
                        stringBuilder.AppendFormat("Site {0} and Site {1} have identical FileName: {2}\r\n\r\n", (index1 + 1), (index2 + 1), fileName);
                    if (longFileName == sitesNameSound[index2].LongFileName)
                        stringBuilder.AppendFormat("Site {0} and Site {1} have identical LongFileName: {2}\r\n\r\n", (index1 + 1), (index2 + 1), longFileName);
                    ++index2;
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Renders a configuration as the hex string the device expects and computes its checksum.
        /// Fields go out in a fixed order: signature; seven serial-number characters followed by
        /// the bytes 0x0D, 0x00, 0x00; four private-key words; four public-key words; the internal
        /// reference; and, for signature 42325 (named "BPS" by ConfigSignatureName), six pressure
        /// and stepper fields. Every byte is added into Checksum, starting from checksumInit, and
        /// the final Checksum is its two's complement appended as two hex digits, so all bytes plus
        /// the checksum sum to 0 modulo 256. If anything throws, for example on a serial number
        /// shorter than seven characters, it returns false and SerializedStanPat is left unchanged.
        /// </summary>
        public static bool SerializeStanPatConfiguration(StanPatFWConfiguration config, byte checksumInit)
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                config.Checksum = checksumInit;
                // BitConverter gives bytes in machine order (low byte first on little-endian
                // hardware), and they are written in that order.
                byte[] bytes1 = BitConverter.GetBytes(config.Signature);
                config.Checksum = (byte)(bytes1[0] + (config.Checksum + bytes1[1]));
                stringBuilder.AppendFormat("{0:X2}{1:X2}", bytes1[0], bytes1[1]);
                char[] charArray1 = config.SerialNumber.ToCharArray();
                // The 13 added here is the 0x0D byte written after the serial number; the two zero
                // bytes add nothing.
                config.Checksum = (byte)(charArray1[1] + config.Checksum + (charArray1[6] + charArray1[5] + charArray1[4] + charArray1[3] + charArray1[2]) + charArray1[0] + 13);
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}0d0000", (byte)charArray1[0], (byte)charArray1[1], (byte)charArray1[2], (byte)charArray1[3], (byte)charArray1[4], (byte)charArray1[5], (byte)charArray1[6]);
                byte[] bytes2 = BitConverter.GetBytes(config.PrivateKey[0]);
                config.Checksum = (byte)(bytes2[0] + (bytes2[1] + config.Checksum + (bytes2[3] + bytes2[2])));
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes2[0], bytes2[1], bytes2[2], bytes2[3]);
                byte[] bytes3 = BitConverter.GetBytes(config.PrivateKey[1]);
                config.Checksum = (byte)(bytes3[0] + (bytes3[1] + config.Checksum + (bytes3[3] + bytes3[2])));
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes3[0], bytes3[1], bytes3[2], bytes3[3]);
                byte[] bytes4 = BitConverter.GetBytes(config.PrivateKey[2]);
                config.Checksum = (byte)(bytes4[0] + (bytes4[1] + config.Checksum + (bytes4[3] + bytes4[2])));
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes4[0], bytes4[1], bytes4[2], bytes4[3]);
                byte[] bytes5 = BitConverter.GetBytes(config.PrivateKey[3]);
                config.Checksum = (byte)(bytes5[0] + (bytes5[1] + config.Checksum + (bytes5[3] + bytes5[2])));
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes5[0], bytes5[1], bytes5[2], bytes5[3]);
                byte[] bytes6 = BitConverter.GetBytes(config.PublicKey[0]);
                config.Checksum = (byte)(bytes6[0] + (bytes6[1] + config.Checksum + (bytes6[3] + bytes6[2])));
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes6[0], bytes6[1], bytes6[2], bytes6[3]);
                byte[] bytes7 = BitConverter.GetBytes(config.PublicKey[1]);
                config.Checksum = (byte)(bytes7[0] + (bytes7[1] + config.Checksum + (bytes7[3] + bytes7[2])));
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes7[0], bytes7[1], bytes7[2], bytes7[3]);
                byte[] bytes8 = BitConverter.GetBytes(config.PublicKey[2]);
                config.Checksum = (byte)(bytes8[0] + (bytes8[1] + config.Checksum + (bytes8[3] + bytes8[2])));
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes8[0], bytes8[1], bytes8[2], bytes8[3]);
                byte[] bytes9 = BitConverter.GetBytes(config.PublicKey[3]);
                config.Checksum = (byte)(bytes9[0] + (bytes9[1] + config.Checksum + (bytes9[3] + bytes9[2])));
                stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes9[0], bytes9[1], bytes9[2], bytes9[3]);
                byte[] bytes10 = BitConverter.GetBytes(config.InternalReference);
                config.Checksum = (byte)(bytes10[0] + (config.Checksum + bytes10[1]));
                stringBuilder.AppendFormat("{0:X2}{1:X2}", bytes10[0], bytes10[1]);
                if (config.Signature == 42325)
                {
                    byte[] bytes11 = BitConverter.GetBytes(config.StepsToNeedleMin);
                    config.Checksum = (byte)(bytes11[0] + (config.Checksum + bytes11[1]));
                    stringBuilder.AppendFormat("{0:X2}{1:X2}", bytes11[0], bytes11[1]);
                    byte[] bytes12 = BitConverter.GetBytes(config.StepsToNeedleMax);
                    config.Checksum = (byte)(bytes12[0] + (config.Checksum + bytes12[1]));
                    stringBuilder.AppendFormat("{0:X2}{1:X2}", bytes12[0], bytes12[1]);
                    byte[] bytes13 = BitConverter.GetBytes(config.ADCZeroPressure);
                    config.Checksum = (byte)(bytes13[0] + (bytes13[1] + config.Checksum + (bytes13[3] + bytes13[2])));
                    stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes13[0], bytes13[1], bytes13[2], bytes13[3]);
                    byte[] bytes14 = BitConverter.GetBytes(config.ADCRangePressure);
                    config.Checksum = (byte)(bytes14[0] + (bytes14[1] + config.Checksum + (bytes14[3] + bytes14[2])));
                    stringBuilder.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}", bytes14[0], bytes14[1], bytes14[2], bytes14[3]);
                    byte[] bytes15 = BitConverter.GetBytes(config.ZeroPressure);
                    config.Checksum = (byte)(bytes15[0] + (config.Checksum + bytes15[1]));
                    stringBuilder.AppendFormat("{0:X2}{1:X2}", bytes15[0], bytes15[1]);
                    byte[] bytes16 = BitConverter.GetBytes(config.RangePressure);
                    config.Checksum = (byte)(bytes16[0] + (config.Checksum + bytes16[1]));
                    stringBuilder.AppendFormat("{0:X2}{1:X2}", bytes16[0], bytes16[1]);
                }
                // For example, a running sum of 0x37 gives ~0x37 + 1 = 0xC9, and 0x37 + 0xC9 =
                // 0x100, which is 0 as a byte.
                config.Checksum = (byte)(~(uint)config.Checksum + 1U);
                stringBuilder.AppendFormat("{0:X2}", BitConverter.GetBytes((int)config.Checksum)[0]);
                config.SerializedStanPat = stringBuilder.ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Decodes the first 36 hex characters of a reply: characters 0 to 11 are the 6 MAC bytes,
        /// then 12 to 19, 20 to 27 and 28 to 35 are 4 bytes each of IP address, subnet and gateway.
        /// Returns false if the reply is too short or not hex; arrays filled before the failure
        /// keep their new values.
        /// </summary>
        public static bool ParseNetworkParameter(string response, SimScopeNetworkParameters simScopeNetworkParameters)
        {
            try
            {
                int index1;
                for (index1 = 0; index1 < 12; index1 += 2)
                    simScopeNetworkParameters.MACAddress[index1 / 2] = Convert.ToByte(response.Substring(index1, 2), 16);
                // index2 steps by 2 alongside index1, so index2 / 2 counts 0 to 3 for the four
                // address bytes; the two loops below do the same.
                int index2 = 0;
                while (index1 < 20)
                {
                    simScopeNetworkParameters.IPAddress[index2 / 2] = Convert.ToByte(response.Substring(index1, 2), 16);
                    index1 += 2;
                    index2 += 2;
                }
                int index3 = 0;
                while (index1 < 28)
                {
                    simScopeNetworkParameters.SubnetAddr[index3 / 2] = Convert.ToByte(response.Substring(index1, 2), 16);
                    index1 += 2;
                    index3 += 2;
                }
                int index4 = 0;
                while (index1 < 36)
                {
                    simScopeNetworkParameters.GatewayAddr[index4 / 2] = Convert.ToByte(response.Substring(index1, 2), 16);
                    index1 += 2;
                    index4 += 2;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists a configuration's fields one per line, with keys and checksums in hex, and adds
        /// the pressure and stepper fields only for signature 42325. If it fails part-way, the
        /// error is appended to whatever was already listed.
        /// </summary>
        public static string PrintConfig(StanPatFWConfiguration Config)
        {
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                stringBuilder.AppendLine(string.Format("Signature = {0:X} -> {1}", Config.Signature, StanPatDeviceClass.ConfigSignatureName(Config.Signature)));
                stringBuilder.AppendLine(string.Format("SerialNumber = {0}", Config.SerialNumber));
                int index1 = 0;
                do
                {
                    stringBuilder.AppendLine(string.Format("PublicKey[{0}] = 0x{1:X}", index1, Config.PublicKey[index1]));
                    ++index1;
                }
                while (index1 < 4);
                int index2 = 0;
                do
                {
                    stringBuilder.AppendLine(string.Format("PrivateKey[{0}] = 0x{1:X}", index2, Config.PrivateKey[index2]));
                    ++index2;
                }
                while (index2 < 4);
                stringBuilder.AppendLine(string.Format("InternalReference = {0}", Config.InternalReference));
                if (Config.Signature == 42325)
                {
                    stringBuilder.AppendLine(string.Format("StepsToNeedleMin = {0}", Config.StepsToNeedleMin));
                    stringBuilder.AppendLine(string.Format("StepsToNeedleMax = {0}", Config.StepsToNeedleMax));
                    stringBuilder.AppendLine(string.Format("ADCZeroPressure = {0}", Config.ADCZeroPressure));
                    stringBuilder.AppendLine(string.Format("ADCRangePressure = {0}", Config.ADCRangePressure));
                    stringBuilder.AppendLine(string.Format("ZeroPressure = {0}", Config.ZeroPressure));
                    stringBuilder.AppendLine(string.Format("RangePressure = {0}", Config.RangePressure));
                }
                stringBuilder.AppendLine(string.Format("Checksum = 0x{0:X}", Config.Checksum));
                stringBuilder.AppendLine(string.Format("PrivateKeyChecksum = 0x{0:X}", Config.PrivateKeyChecksum));
                return stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                return stringBuilder.AppendLine(string.Format("PrintConfig failed with: {0}\r\n", ex.Message)).ToString();
            }
        }

        /// <summary>
        /// Names the known signature values; any other value reads "Unknown signature".
        /// </summary>
        public static string ConfigSignatureName(ushort signature)
        {
            switch (signature)
            {
                case 23125:
                    return "SimScope or BHS";
                case 42325:
                    return "BPS";
                case 43605:
                    return "BHS_AP";
                case 43610:
                    return "BHS_SYNC";
                default:
                    return "Unknown signature";
            }
        }

        /// <summary>
        /// First command of the start-up job. It sets the step counter to 1 and sends "l" over TCP
        /// or "a" over serial; the reply enters StanPatInfoNextRequest at its first step. It
        /// returns true whatever SendCommand reports.
        /// </summary>
        public bool GetStanPatInfo()
        {
            this.ProcedureStatus = 1;
            if (this.ControlMode == 0)
                this.SendCommand("l");
            else
                this.SendCommand("a");
            return true;
        }

        /// <summary>
        /// Start-up sequence run after a link opens, handling one reply per call and usually
        /// sending the next command. On TCP the commands run "l", "f" (firmware version), "t", "rc"
        /// (configuration), "Rn" (network parameters), "rh" (file hashes), then "rd " and "rf " for
        /// each file to refresh, then "Rl" (play list), "s" and "t", after which WiFiReady is set.
        /// On serial the job ends after the configuration or network step. The flags declared first
        /// let several cases share the tail that sends "rh", "rd " or "Rl", or finishes the job.
        /// </summary>
        public void StanPatInfoNextRequest(StanPatDeviceClass spd)
        {
            bool advanceFile = false;
            bool reportNetworkParameters = false;
            bool requestFiles = false;
            bool readFileList = false;
            bool readFile = false;
            bool finalizeJob = false;
            // The case is ProcedureStatus + 2, read before the increment: -2 goes to 0 (time-out),
            // 1 to 3, 2 to 4, 3 to 5, 4 to 6, 5 to 7, 6 to 8, 7 to 9, 8 to 10, 9 to 11 and 12 to
            // 14. Cases set ProcedureStatus explicitly wherever the next reply must land somewhere
            // other than the following case.
            switch (spd.ProcedureStatus++ + 2)
            {
                case 0:
                    spd.SendMessageNL("StanPatInfoNextRequest() timed out.");
                    finalizeJob = true;
                    break;
                // Reply to the opening command. The file list is reset to every tracked file
                // before the firmware version is asked for.
                case 3:
                    // nextFile and lastWiFiFilesToLoad are reset here, so a re-queued start-up
                    // begins again with the full list.
                    spd.nextFile = 0;
                    Array.Copy(StanPatDeviceClass.newWiFiFilesToLoad, spd.wiFiFilesToLoad, StanPatDeviceClass.newWiFiFilesToLoad.Length);
                    spd.lastWiFiFilesToLoad = StanPatDeviceClass.newWiFiFilesToLoad.Length;
                    // Cleared before each command throughout this method, since SendCommand
                    // refuses to send while it is set.
                    spd.LastSentCommand = null;
                    spd.SendCommand("f");
                    return;
                case 4:
                    // A version reply must start with "V". Otherwise -11 ends the job, and
                    // ConnectCallback logs it as an error and queues the start-up job again.
                    if (!spd._lastReceivedResponse.StartsWith("V"))
                    {
                        spd.ProcedureStatus = -11;
                        spd.SendMessageNL(string.Format("StanPatInfoNextRequest(). Received bad firmware version: {0}", spd._lastReceivedResponse));
                        finalizeJob = true;
                        break;
                    }
                    spd._stanPatFWVersion = spd._lastReceivedResponse;
                    spd.LastSentCommand = null;
                    // Jumps to 8 so that the "t" reply lands in case 10, which then asks for the
                    // configuration.
                    spd.ProcedureStatus = 8;
                    spd.SendCommand("t");
                    spd.LastReloadTimeOut = DateTime.Now;
                    return;
                case 5:
                    // The parse result only chooses the log heading; the sequence continues either
                    // way.
                    spd.SendMessageNL(StanPatDeviceClass.ParseStanPatConfiguration(spd._lastReceivedResponse, spd.FWConfig, false) ? "Good FW configuration:" : "Bad Firmware configuration:");
                    spd.SendMessageNL(StanPatDeviceClass.PrintConfig(spd.FWConfig));
                    StanPatDeviceClass.SerializeStanPatConfiguration(spd.FWConfig, 0);
                    spd.SendMessageNL(spd._lastReceivedResponse);
                    spd.SendMessageNL(spd.FWConfig.SerializedStanPat);
                    spd.SendMessageNL(string.Format("UserAppDataPath:\r\n{0}", spd._userAppDataPath));
                    // On TCP the device folder becomes a cache folder for this serial number under
                    // the user data path, ending with a backslash, and it is created if missing.
                    if (spd.ControlMode == 0)
                    {
                        string cachePath = spd._userAppDataPath + spd.FWConfig.SerialNumber + "\\";
                        spd._devicePath = cachePath;
                        if (!Directory.Exists(cachePath))
                            Directory.CreateDirectory(spd._devicePath);
                    }
                    if (spd.ControlMode == 1)
                    {
                        string minVersion = "V4.00.160216";
                        // On serial links with CacheFiles set, the tracked files are copied from
                        // the device folder into the cache folder. This happens when the hardware
                        // ID is EEEEEE or FFFFFF or the firmware is V4.00.160216 or later.
                        if (spd._cacheFiles && (spd.GetHardwareID() == "EEEEEE" || spd.GetHardwareID() != "EEEEEE" && string.Compare(spd._stanPatFWVersion, 0, minVersion, 0, minVersion.Length, StringComparison.Ordinal) >= 0 || spd.GetHardwareID() == "FFFFFF"))
                        {
                            string cachePath = spd._userAppDataPath + spd.FWConfig.SerialNumber + "\\";
                            if (!Directory.Exists(cachePath))
                                Directory.CreateDirectory(cachePath);
                            string[] strArray = StanPatDeviceClass.newWiFiFilesToLoad;
                            int index = 0;
                            if (0 < strArray.Length)
                            {
                                do
                                {
                                    string fileName = strArray[index];
                                    if (File.Exists(Path.Combine(spd._devicePath, fileName)))
                                        File.Copy(Path.Combine(spd._devicePath, fileName), Path.Combine(cachePath, fileName), true);
                                    ++index;
                                }
                                while (index < strArray.Length);
                            }
                        }
                    }
                    spd.LastSentCommand = null;
                    // Network parameters are requested on hardware EEEEEE or firmware V2.00.130705
                    // or later; setting 9 routes the reply to case 11. Otherwise TCP links go
                    // straight to the file check and serial links finish.
                    if (spd.GetHardwareID() == "EEEEEE" || string.Compare(spd._stanPatFWVersion, 0, "V2.00.130705", 0, "V2.00.130705".Length, StringComparison.Ordinal) >= 0)
                    {
                        spd.ProcedureStatus = 9;
                        spd.SendCommand("Rn");
                        return;
                    }
                    if (spd.ControlMode != 1)
                        requestFiles = true;
                    else
                        finalizeJob = true;
                    break;
                case 6:
                    // Case 6 handles two kinds of reply. After "rd ", the reply gives the file's
                    // length: zero skips the file, and anything else sends "rf " to fetch it, with
                    // the counter (now 5) routing the data to case 7.
                    if (spd.LastSentCommand.StartsWith("rd "))
                    {
                        uint fileLength = Module1.GetFileLength(spd);
                        spd.WiFiFileLength = (int)fileLength;
                        spd.LastSentCommand = null;
                        if (fileLength == 0U)
                        {
                            // Skipping a zero-length file takes the counter to 6, the same value a
                            // finished file leaves, so the shared tail can move on to the next
                            // file or to "Rl".
                            ++spd.ProcedureStatus;
                            advanceFile = true;
                            break;
                        }
                        spd.SendCommand("rf " + spd.wiFiFilesToLoad[spd.nextFile]);
                        return;
                    }
                    // Otherwise this is the "rh" reply. Until all WiFiFileLength bytes are in, the
                    // counter is stepped back so the next chunk returns here, a read is posted for
                    // the rest of the buffer unless one is pending, and the time-out is rearmed.
                    if (spd.WiFiFileLength != (int)spd.ixWiFiBuffer)
                    {
                        --spd.ProcedureStatus;
                        if (spd.WiFiIAsyncResult == null)
                        {
                            byte[] wiFiBuffer = spd.WiFiBuffer;
                            uint ixWiFiBuffer = spd.ixWiFiBuffer;
                            spd.WiFiIAsyncResult = spd.tcpStream.BeginRead(wiFiBuffer, (int)ixWiFiBuffer, wiFiBuffer.Length - (int)ixWiFiBuffer, new AsyncCallback(StanPatDeviceClass.WiFiReadCallBack), spd);
                        }
                        spd.StartTimeoutTimer();
                        return;
                    }
                    // Logs each name in the reply together with its 32-byte hash in hex. A zero
                    // byte ends each name, and the hash follows directly.
                    ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                    int startIndex = 0;
                    int index1 = 0;
                    if (0 < spd.WiFiBuffer.Length)
                    {
                        do
                        {
                            if (spd.WiFiBuffer[index1] == 0)
                            {
                                StringBuilder stringBuilder = new StringBuilder();
                                string fileName = asciiEncoding.GetString(spd.WiFiBuffer, startIndex, index1 - startIndex);
                                stringBuilder.AppendFormat("{0}\r\n", fileName);
                                startIndex = index1 + 1;
                                uint byteCount = 32;
                                do
                                {
                                    stringBuilder.AppendFormat("{0:X2}", spd.WiFiBuffer[startIndex]);
                                    ++startIndex;
                                    --byteCount;
                                }
                                while (byteCount > 0U);
                                index1 += 33;
                                spd.SendMessageNL(stringBuilder.ToString());
                            }
                            ++index1;
                        }
                        while (index1 < spd.WiFiBuffer.Length);
                    }
                    // Checks each requested file against its hash. Offsets advance by the name
                    // length plus its terminator and then by 32, so the reply must list files in
                    // the order requested. For the first name, SimScope.xml, the hash occupies
                    // bytes 13 to 44 and the next name starts at 45.
                    int loadCount = 0;
                    int hashOffset = 0;
                    string[] filesToCheck = spd.wiFiFilesToLoad;
                    int index3 = 0;
                    if (0 < filesToCheck.Length)
                    {
                        do
                        {
                            string fileName = filesToCheck[index3];
                            // A local copy whose SHA-256 differs from the device's hash is deleted
                            // and queued for download; a missing file is always queued. Queued
                            // names are written back into the same array at or before the read
                            // position, so no unread name is overwritten.
                            if (File.Exists(Path.Combine(spd._devicePath, fileName)))
                            {
                                using SHA256 shA256 = SHA256.Create();
                                using FileStream fileStream = new FileInfo(Path.Combine(spd._devicePath, fileName)).Open(FileMode.Open);
                                byte[] hash = shA256.ComputeHash(fileStream);
                                fileStream.Close();
                                int zeroCount = 0;
                                hashOffset = fileName.Length + hashOffset + 1;
                                byte[] wiFiBuffer = spd.WiFiBuffer;
                                // An all-zero hash from the device is logged and then compared
                                // like any other.
                                while (wiFiBuffer[zeroCount + hashOffset] == 0)
                                {
                                    ++zeroCount;
                                    if (zeroCount >= 32)
                                        break;
                                }
                                if (zeroCount == 32)
                                    spd.SendMessageNL(string.Format("Hash is zero for file\r\n{0}\r\n", fileName));
                                int index4 = 0;
                                while (index4 < 32 && wiFiBuffer[index4 + hashOffset] == hash[index4])
                                    ++index4;
                                hashOffset += 32;
                                if (index4 < 32)
                                {
                                    File.Delete(Path.Combine(spd._devicePath, fileName));
                                    spd.wiFiFilesToLoad[loadCount] = fileName;
                                    ++loadCount;
                                }
                            }
                            else
                            {
                                hashOffset = fileName.Length + hashOffset + 1;
                                hashOffset += 32;
                                spd.wiFiFilesToLoad[loadCount] = fileName;
                                ++loadCount;
                            }
                        }
                        while (++index3 < filesToCheck.Length);
                    }
                    // If files need fetching, the per-file loop restarts at index 0 with status 4;
                    // if none do, the play list is requested next.
                    if (loadCount != 0)
                    {
                        spd.nextFile = 0;
                        spd.lastWiFiFilesToLoad = loadCount;
                        spd.ProcedureStatus = 4;
                        readFile = true;
                    }
                    else
                    {
                        // Status 6 routes the "Rl" reply to case 8.
                        spd.ProcedureStatus = 6;
                        readFileList = true;
                    }
                    break;
                case 7:
                    // Receives an "rf " file body. As in case 6, it steps back and reads again
                    // until WiFiFileLength bytes have arrived, then writes the buffer over the
                    // cached file and moves on.
                    if (spd.WiFiFileLength != (int)spd.ixWiFiBuffer)
                    {
                        --spd.ProcedureStatus;
                        if (spd.WiFiIAsyncResult == null)
                        {
                            byte[] wiFiBuffer = spd.WiFiBuffer;
                            uint ixWiFiBuffer = spd.ixWiFiBuffer;
                            spd.WiFiIAsyncResult = spd.tcpStream.BeginRead(wiFiBuffer, (int)ixWiFiBuffer, wiFiBuffer.Length - (int)ixWiFiBuffer, new AsyncCallback(StanPatDeviceClass.WiFiReadCallBack), spd);
                        }
                        spd.StartTimeoutTimer();
                        return;
                    }
                    // The path is built by concatenation, so it relies on _devicePath ending with
                    // a separator, as the TCP cache folder set in case 5 does.
                    FileStream fileStream1 = new FileStream(spd._devicePath + spd.wiFiFilesToLoad[spd.nextFile], FileMode.Create);
                    byte[] numArray1 = spd.WiFiBuffer;
                    fileStream1.Write(numArray1, 0, numArray1.Length);
                    fileStream1.Close();
                    advanceFile = true;
                    break;
                case 8:
                    // Copies the first 397 bytes of the "Rl" reply buffer into CurrentPlayList.
                    // The reply arrives in the 2048-byte line buffer, so the copy takes raw bytes
                    // rather than the text up to the carriage return.
                    int index5 = 0;
                    do
                    {
                        spd.CurrentPlayList[index5] = spd.WiFiBuffer[index5];
                        ++index5;
                    }
                    while (index5 < spd.CurrentPlayList.Length);
                    spd.LastSentCommand = null;
                    spd.SendCommand("s");
                    return;
                // Reply to "s". It sends "t" and jumps to 12 so that reply reaches case 14;
                // TimeOutRepeat -1 lets the shutdown timer apply its mode from now on.
                case 9:
                    spd.LastSentCommand = null;
                    spd.ProcedureStatus = 12;
                    spd.SendCommand("t");
                    spd.LastReloadTimeOut = DateTime.Now;
                    spd.TimeOutRepeat = -1;
                    return;
                // Reply to the first "t". It asks for the configuration with "rc" and sets 3 so
                // the reply reaches case 5.
                case 10:
                    spd.LastSentCommand = null;
                    spd.ProcedureStatus = 3;
                    spd.SendCommand("rc");
                    return;
                case 11:
                    reportNetworkParameters = true;
                    break;
                // Reply to the final "t". TCP start-up is complete, and ConnectCallback stops
                // waiting once WiFiReady is set.
                case 14:
                    spd.WiFiReady = true;
                    finalizeJob = true;
                    break;
                // Any other step clears the outstanding command without finishing the job.
                default:
                    spd.LastSentCommand = null;
                    return;
            }
            // Moves to the next queued file. After the last one the play list is requested;
            // otherwise the counter returns to 4 so the next "rd " reply lands in case 6.
            if (advanceFile)
            {
                ++spd.nextFile;
                if (spd.nextFile == spd.lastWiFiFilesToLoad)
                {
                    readFileList = true;
                }
                else
                {
                    spd.ProcedureStatus = 4;
                    readFile = true;
                }
            }
            // Network parameters from the "Rn" reply are decoded and logged as decimal bytes, each
            // followed by a dot. Serial links finish here, and TCP links go on to the file check.
            if (reportNetworkParameters)
            {
                StanPatDeviceClass.ParseNetworkParameter(spd._lastReceivedResponse, spd.NetworkParameters);
                StringBuilder stringBuilder1 = new StringBuilder("\r");
                stringBuilder1.Append(spd._lastReceivedResponse);
                stringBuilder1.Append("\rMAC address = ");
                int index6 = 0;
                do
                {
                    stringBuilder1.Append(string.Format("{0}.", spd.NetworkParameters.MACAddress[index6]));
                    ++index6;
                }
                while (index6 < 6);
                stringBuilder1.Append("\rIP address = ");
                int index7 = 0;
                do
                {
                    stringBuilder1.Append(string.Format("{0}.", spd.NetworkParameters.IPAddress[index7]));
                    ++index7;
                }
                while (index7 < 4);
                stringBuilder1.Append("\rSubnet address = ");
                int index8 = 0;
                do
                {
                    stringBuilder1.Append(string.Format("{0}.", spd.NetworkParameters.SubnetAddr[index8]));
                    ++index8;
                }
                while (index8 < 4);
                stringBuilder1.Append("\rGateway address = ");
                int index9 = 0;
                do
                {
                    stringBuilder1.Append(string.Format("{0}.", spd.NetworkParameters.GatewayAddr[index9]));
                    ++index9;
                }
                while (index9 < 4);
                stringBuilder1.Append("\r");
                spd.SendMessageNL(stringBuilder1.ToString());
                spd.LastSentCommand = null;
                if (spd.ControlMode == 1)
                    finalizeJob = true;
                else
                    requestFiles = true;
            }
            // Sets status 4 so the next reply lands in case 6, then chooses how to refresh the
            // cache. Hardware EEEEEE and firmware V4.00.160216 or later get one "rh" request
            // naming every file, each name followed by a zero character, and the returned hashes
            // decide what to fetch.
            if (requestFiles)
            {
                spd.ProcedureStatus = 4;
                if (spd.GetHardwareID() == "EEEEEE" || string.Compare(spd._stanPatFWVersion, 0, "V4.00.160216", 0, "V4.00.160216".Length, StringComparison.Ordinal) >= 0)
                {
                    spd.LastSentCommand = null;
                    int index1 = 0;
                    StringBuilder stringBuilder2 = new StringBuilder("rh");
                    if (0 < spd.lastWiFiFilesToLoad)
                    {
                        do
                        {
                            stringBuilder2.Append(spd.wiFiFilesToLoad[index1]);
                            stringBuilder2.Append("\0");
                            ++index1;
                        }
                        while (index1 < spd.lastWiFiFilesToLoad);
                    }
                    spd.SendCommand(stringBuilder2.ToString());
                    return;
                }
                // With CacheFiles set, only files missing locally are fetched; when none are
                // missing, the play list is requested straight away.
                if (spd._cacheFiles)
                {
                    int loadCount = 0;
                    string[] strArray = StanPatDeviceClass.newWiFiFilesToLoad;
                    int index1 = 0;
                    if (0 < strArray.Length)
                    {
                        do
                        {
                            string fileName = strArray[index1];
                            if (!File.Exists(Path.Combine(spd._devicePath, fileName)))
                            {
                                spd.wiFiFilesToLoad[loadCount] = fileName;
                                ++loadCount;
                            }
                            ++index1;
                        }
                        while (index1 < strArray.Length);
                    }
                    if (loadCount != 0)
                    {
                        spd.lastWiFiFilesToLoad = loadCount;
                        readFile = true;
                    }
                    else
                    {
                        spd.ProcedureStatus = 6;
                        readFileList = true;
                    }
                }
                else
                {
                    // Without caching, every tracked file is deleted locally and all of them are
                    // fetched again, using the full list copied in case 3.
                    string[] strArray = spd.wiFiFilesToLoad;
                    int index1 = 0;
                    if (0 < strArray.Length)
                    {
                        do
                        {
                            string fileName = strArray[index1];
                            if (File.Exists(Path.Combine(spd._devicePath, fileName)))
                                File.Delete(Path.Combine(spd._devicePath, fileName));
                            ++index1;
                        }
                        while (index1 < strArray.Length);
                    }
                    readFile = true;
                }
            }
            // Only one command is sent per call, and a play-list request takes precedence over a
            // file request.
            if (readFileList)
            {
                spd.LastSentCommand = null;
                spd.SendCommand("Rl");
                return;
            }
            if (readFile)
            {
                spd.LastSentCommand = null;
                spd.SendCommand("rd " + spd.wiFiFilesToLoad[spd.nextFile]);
                return;
            }
            // Finishing runs the job's finalizer and frees the link.
            if (finalizeJob)
            {
                spd.CallFinalizeJob();
                spd.LastSentCommand = null;
            }
        }

        /// <summary>
        /// First command of a configuration write. It sets the step counter to 1 and sends "cc";
        /// UpdateConfigNextRequest then reads the RAM copy back, merges NewConfig into it and sends
        /// it down.
        /// </summary>
        public bool UpdateConfig()
        {
            try
            {
                this.ProcedureStatus = 1;
                this.SendCommand("cc");
                return true;
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("UpdateConfig() throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Configuration write sequence, handling one reply per call. "cc" must be answered with
        /// OK; "Rc" returns the configuration held in RAM; the merged configuration is sent in
        /// pieces by SendNextBytes while DataCounter is non-zero; "wp" or "wn" with the checksum
        /// commits it; "a" follows; and "rc" can read the result into FWConfig. Failures set
        /// distinct codes: -6 for a reply other than OK, -5 when SendNextBytes fails, -4 when
        /// serialization fails, -3 when the commit is refused, -7 on an exception and -8 for an
        /// unexpected step.
        /// </summary>
        public void UpdateConfigNextRequest(StanPatDeviceClass spd)
        {
            try
            {
                switch (spd.ProcedureStatus++ + 2)
                {
                    case 0:
                        spd.SendMessageNL("UpdateConfigNextRequest() timed out.");
                        break;
                    // The device must answer "cc" with OK before its RAM copy is read back with
                    // "Rc".
                    case 3:
                        if (spd._lastReceivedResponse != "OK")
                        {
                            spd.LastSentCommand = null;
                            spd.SendMessageNL("UpdateConfigNextRequest() RX not OK 1.");
                            spd.ProcedureStatus = -6;
                            break;
                        }
                        spd.LastSentCommand = null;
                        spd.SendCommand("Rc");
                        return;
                    // The RAM configuration is parsed with the flag set to true, unlike the reads
                    // into FWConfig.
                    case 4:
                        spd.SendMessageNL("RAMConfig read back ready to be writen to FLASH.");
                        spd.SendMessageNL(StanPatDeviceClass.ParseStanPatConfiguration(spd._lastReceivedResponse, spd.RAMConfig, true) ? "Good FW configuration:" : "Bad Firmware configuration:");
                        spd.SendMessageNL(StanPatDeviceClass.PrintConfig(spd.RAMConfig));
                        // Signature, serial number, public key and internal reference always come
                        // from NewConfig, while the pressure and stepper fields come from it only
                        // for signature 42325. PublicKey is assigned as a whole, not copied
                        // element by element.
                        spd.RAMConfig.Signature = spd.NewConfig.Signature;
                        spd.RAMConfig.SerialNumber = spd.NewConfig.SerialNumber;
                        spd.RAMConfig.PublicKey = spd.NewConfig.PublicKey;
                        spd.RAMConfig.InternalReference = spd.NewConfig.InternalReference;
                        if (spd.NewConfig.Signature == 42325)
                        {
                            spd.RAMConfig.StepsToNeedleMin = spd.NewConfig.StepsToNeedleMin;
                            spd.RAMConfig.StepsToNeedleMax = spd.NewConfig.StepsToNeedleMax;
                            spd.RAMConfig.ADCZeroPressure = spd.NewConfig.ADCZeroPressure;
                            spd.RAMConfig.ADCRangePressure = spd.NewConfig.ADCRangePressure;
                            spd.RAMConfig.ZeroPressure = spd.NewConfig.ZeroPressure;
                            spd.RAMConfig.RangePressure = spd.NewConfig.RangePressure;
                        }
                        // With KeepPrivateKey set, the private key goes out as zeros, the checksum
                        // is seeded with the RAM copy's PrivateKeyChecksum instead of 0, and the
                        // commit uses "wp" rather than "wn".
                        if (spd.NewConfig.KeepPrivateKey == true)
                        {
                            spd.RAMConfig.PrivateKey[0] = 0;
                            spd.RAMConfig.PrivateKey[1] = 0;
                            spd.RAMConfig.PrivateKey[2] = 0;
                            spd.RAMConfig.PrivateKey[3] = 0;
                        }
                        else
                        {
                            spd.RAMConfig.PrivateKey[0] = spd.NewConfig.PrivateKey[0];
                            spd.RAMConfig.PrivateKey[1] = spd.NewConfig.PrivateKey[1];
                            spd.RAMConfig.PrivateKey[2] = spd.NewConfig.PrivateKey[2];
                            spd.RAMConfig.PrivateKey[3] = spd.NewConfig.PrivateKey[3];
                        }
                        spd.LastSentCommand = null;
                        int checksumInit;
                        if (spd.NewConfig.KeepPrivateKey == true)
                            checksumInit = spd.RAMConfig.PrivateKeyChecksum;
                        else
                            checksumInit = 0;
                        if (StanPatDeviceClass.SerializeStanPatConfiguration(spd.RAMConfig, (byte)checksumInit))
                        {
                            spd.NewConfig.Checksum = spd.RAMConfig.Checksum;
                            spd.NewConfig.PrivateKeyChecksum = spd.RAMConfig.PrivateKeyChecksum;
                            // DataCounter starts at the full length of the hex string, and Address
                            // starts at 0 for the first piece.
                            spd.DataCounter = (short)spd.RAMConfig.SerializedStanPat.Length;
                            spd.Address = 0;
                            if (spd.SendNextBytes(spd))
                                return;
                            spd.SendMessageNL("UpdateConfigNextRequest() failed at SendNextBytes call 1.");
                            spd.ProcedureStatus = -5;
                            break;
                        }
                        spd.SendMessageNL("UpdateConfigNextRequest() failed at SerializeStanPatConfiguration call.");
                        spd.ProcedureStatus = -4;
                        break;
                    case 5:
                        spd.LastSentCommand = null;
                        if (spd._lastReceivedResponse != "OK")
                        {
                            spd.SendMessageNL("UpdateConfigNextRequest() RX not OK 2.");
                            spd.ProcedureStatus = -6;
                            break;
                        }
                        // With nothing left to send, the commit goes out with the checksum as two
                        // hex digits, for example "wpC9". Otherwise the counter is stepped back so
                        // the next OK returns here.
                        if (spd.DataCounter == 0)
                        {
                            if (spd.NewConfig.KeepPrivateKey)
                                spd.SendCommand(string.Format("wp{0:X2}", spd.RAMConfig.Checksum));
                            else
                                spd.SendCommand(string.Format("wn{0:X2}", spd.RAMConfig.Checksum));
                            return;
                        }
                        --spd.ProcedureStatus;
                        if (spd.SendNextBytes(spd))
                            return;
                        spd.ProcedureStatus = -5;
                        spd.SendMessageNL("UpdateConfigNextRequest() failed at SendNextBytes call 2.");
                        break;
                    case 6:
                        spd.LastSentCommand = null;
                        if (spd._lastReceivedResponse != "OK")
                        {
                            spd.SendMessageNL("UpdateConfigNextRequest() RX not OK 3.");
                            spd.ProcedureStatus = -3;
                            break;
                        }
                        spd.SendCommand("a");
                        return;
                    case 7:
                        spd.LastSentCommand = null;
                        // Without a pressure-zero update the job succeeds here with status 0.
                        if (!spd.ADCPressureZeroUpdate)
                        {
                            spd.ProcedureStatus = 0;
                            break;
                        }
                        spd.SendCommand("rc");
                        spd.SendMessageNL("Read back configuration.");
                        return;
                    // Reply to "rc" after a pressure-zero update. The configuration is parsed into
                    // FWConfig and logged both as received and as re-serialized with a zero seed,
                    // and the job succeeds.
                    case 8:
                        spd.LastSentCommand = null;
                        spd.SendMessageNL(StanPatDeviceClass.ParseStanPatConfiguration(spd._lastReceivedResponse, spd.FWConfig, false) ? "Good FW configuration:" : "Bad Firmware configuration:");
                        spd.SendMessageNL(StanPatDeviceClass.PrintConfig(spd.FWConfig));
                        StanPatDeviceClass.SerializeStanPatConfiguration(spd.FWConfig, 0);
                        spd.SendMessageNL(spd._lastReceivedResponse);
                        spd.SendMessageNL(spd.FWConfig.SerializedStanPat);
                        spd.ProcedureStatus = 0;
                        break;
                    default:
                        spd.ProcedureStatus = -8;
                        spd.SendMessageNL("UpdateConfigNextRequest() unexpected result");
                        spd.LastSentCommand = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                spd.ProcedureStatus = -7;
                spd.SendMessageNL(string.Format("UpdateConfigNextRequest() throws exception: {0}", ex.Message));
            }
            // Only paths that end the job reach the finalizer and the clearing of LastSentCommand;
            // every step that sends a command returns before them.
            spd.CallFinalizeJob();
            spd.LastSentCommand = null;
        }

        /// <summary>
        /// Asks for a battery reading: "Ri" over TCP, "#" on hardware FFFFFF over serial, and "b"
        /// otherwise.
        /// </summary>
        public bool ReadBatteryVoltage()
        {
            try
            {
                this.ProcedureStatus = 1;
                if (this.ControlMode == 0)
                    this.SendCommand("Ri");
                else if (this.GetHardwareID() == "FFFFFF")
                    this.SendCommand("#");
                else
                    this.SendCommand("b");
                return true;
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("ReadBatteryVoltage() throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Sends CurrentPlayList to the device as one command: a two-letter prefix, the whole
        /// 397-byte image as text and a two-hex-digit checksum. Hardware EEEEEE uses "Wl" and
        /// writes 53 into byte 0; other hardware uses "WL" and writes 53 into byte 1. The checksum
        /// covers the bytes from that index to the end. WiFiUpdatePlayListNextRequest handles the
        /// reply.
        /// </summary>
        public bool WiFiUpdatePlayList()
        {
            try
            {
                DateTime now = DateTime.Now;
                this.SendMessageNL(string.Format("{0} : {1} Start updating Scenario. Listed = {2}", now.TimeOfDay, this.Name, this._listed));
                this.ProcedureStatus = 1;
                byte sum = 0;
                StringBuilder stringBuilder = new StringBuilder();
                int index;
                if (this.GetHardwareID() == "EEEEEE")
                {
                    stringBuilder = new StringBuilder("Wl");
                    this.CurrentPlayList[0] = 53;
                    index = 0;
                }
                else
                {
                    stringBuilder = new StringBuilder("WL");
                    this.CurrentPlayList[1] = 53;
                    index = 1;
                }
                byte[] currentPlayList1 = this.CurrentPlayList;
                while (index < currentPlayList1.Length)
                {
                    sum = (byte)(currentPlayList1[index] + sum);
                    ++index;
                }
                // Two's complement of the byte sum, so the summed bytes plus the checksum give 0
                // modulo 256; a sum of 0xFF yields 0x01.
                byte checksum = (byte)(~(uint)sum + 1U);
                byte[] currentPlayList2 = this.CurrentPlayList;
                // All bytes are sent, including byte 0 when the checksum starts at byte 1.
                // Encoding.ASCII passes values 0 to 127 unchanged and sends '?' for higher ones.
                stringBuilder.Append(Encoding.ASCII.GetString(currentPlayList2, 0, currentPlayList2.Length));
                stringBuilder.AppendFormat("{0:X2}", checksum);
                if (this.SendCommand(stringBuilder.ToString()))
                    return true;
                this.SendMessageNL("WiFiUpdatePlayList() failed SendCommand() call");
                return false;
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("WiFiUpdatePlayList() throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Handles the single reply to a play-list update. A time-out, or any reply other than
        /// "OK", is reported to the device status sink. OK sets status 0 and copies each device's
        /// WiFiSelection into both its SDCardSelection and its Selection. PlayListUpdateDone is set
        /// after every outcome, including exceptions.
        /// </summary>
        public void WiFiUpdatePlayListNextRequest(StanPatDeviceClass spd)
        {
            try
            {
                int procedureStatus = this.ProcedureStatus;
                this.ProcedureStatus = procedureStatus + 1;
                if (procedureStatus == -2)
                {
                    DateTime now = DateTime.Now;
                    this.SendMessageNL(string.Format("{1} : {0} Scenario update timed out.", this.Name, now.TimeOfDay));
                    StanPatDeviceClass.SendUpdateDeviceStatus(this, "Scenario update timed out.");
                }
                else if (this._lastReceivedResponse != "OK")
                {
                    // -10 marks a refused or failed update.
                    this.ProcedureStatus = -10;
                    DateTime now = DateTime.Now;
                    this.SendMessageNL(string.Format("{1} : {0} Scenario update failed.", this.Name, now.TimeOfDay));
                    StanPatDeviceClass.SendUpdateDeviceStatus(this, "Scenario update failed(0).");
                }
                else
                {
                    this.ProcedureStatus = 0;
                    DateTime now = DateTime.Now;
                    this.SendMessageNL(string.Format("{1} : {0} Scenario update OK.", this.Name, now.TimeOfDay));
                    StanPatDeviceClass.SendUpdateDeviceStatus(this, "Scenario update OK.");
                    using (IEnumerator<Stethoscope> enumerator = spd.Stethoscopes.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Stethoscope stethoscope = enumerator.Current;
                            StanPatSelection wiFiSelection = stethoscope.WiFiSelection;
                            if (wiFiSelection != null)
                            {
                                stethoscope.SDCardSelection.Copy(wiFiSelection);
                                stethoscope.Selection.Copy(stethoscope.WiFiSelection);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastSentCommand = null;
                this.ProcedureStatus = -10;
                this.SendMessageNL(string.Format("WiFiUpdatePlayListNextRequest() throws exception: {0}", ex.Message));
                StanPatDeviceClass.SendUpdateDeviceStatus(this, "Scenario update failed(1).");
            }
            this.CallFinalizeJob();
            this.LastSentCommand = null;
            this.PlayListUpdateDone = true;
        }

        /// <summary>
        /// Serial only. Opens a certificate transfer with "wc" followed by the type as three digits
        /// and the byte count as five; type 2 with 1500 bytes gives "wc00201500". With no
        /// certificate file the count is 0 and nothing more is sent. A file over 12280 bytes is
        /// refused before any command goes out.
        /// </summary>
        public bool SetCertificate()
        {
            try
            {
                this.ProcedureStatus = 1;
                if (this.ControlMode == 0)
                {
                    this.SendMessageNL("Cannot send certificate when control is over Wi-Fi");
                    return false;
                }
                else
                {
                    StringBuilder stringBuilder = new StringBuilder("wc");
                    if (this.certificateFile == null)
                    {
                        this.certificateData = new byte[0];
                    }
                    else
                    {
                        byte[] fileData = File.ReadAllBytes(this.certificateFile);
                        this.certificateData = fileData;
                        this.ixCertificate = 0;
                        // ixCertificate is reset to 0 as soon as the file is read, before the size
                        // check.
                        if (fileData.Length > 12280)
                        {
                            this.SendMessageNL("Certificate file too long");
                            return false;
                        }
                    }
                    stringBuilder.AppendFormat("{0:000}{1:00000}", this.certificateType, this.certificateData.Length);
                    this.SendCommand(stringBuilder.ToString());
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("SetCertificate() throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Each OK reply releases the next chunk: "wC" plus up to 60 certificate bytes, one
        /// character per byte, with the step counter stepped back so the next reply returns here.
        /// For example, 1500 bytes go out as 25 chunks, and the OK to the last one sets status 0
        /// and ends the job. A time-out, an unexpected step (-8) or a reply other than OK (-6) ends
        /// it early.
        /// </summary>
        public void SetCertificateNextRequest(StanPatDeviceClass spd)
        {
            try
            {
                int procedureStatus = spd.ProcedureStatus;
                spd.ProcedureStatus = procedureStatus + 1;
                if (procedureStatus == -2)
                {
                    spd.SendMessageNL("SetCertificateNextRequest() timed out.");
                }
                else if (procedureStatus != 1)
                {
                    spd.ProcedureStatus = -8;
                    spd.SendMessageNL("SetCertificateNextRequest() unexpected result");
                    spd.LastSentCommand = null;
                }
                else if (spd._lastReceivedResponse != "OK")
                {
                    spd.LastSentCommand = null;
                    spd.SendMessageNL("SetCertificateNextRequest() RX not OK 1.");
                    spd.ProcedureStatus = -6;
                }
                else
                {
                    if (spd.certificateFile != null)
                    {
                        spd.LastSentCommand = null;
                        // While bytes remain a chunk goes out; once ixCertificate reaches the data
                        // length, the job falls through to status 0.
                        if (spd.ixCertificate < spd.certificateData.Length)
                        {
                            StringBuilder stringBuilder = new StringBuilder("wC");
                            int index = 0;
                            do
                            {
                                byte[] data = spd.certificateData;
                                UInt16 index1 = spd.ixCertificate;
                                if (index1 < data.Length)
                                {
                                    stringBuilder.Append(char.ToString((char)data[index1]));
                                    ++index;
                                    ++spd.ixCertificate;
                                }
                                else
                                    break;
                            }
                            while (index < 60);
                            spd.SendCommand(stringBuilder.ToString());
                            --spd.ProcedureStatus;
                            return;
                        }
                    }
                    spd.LastSentCommand = null;
                    spd.ProcedureStatus = 0;
                }
            }
            catch (Exception ex)
            {
                spd.ProcedureStatus = -7;
                spd.SendMessageNL(string.Format("SetCertificateNextRequest() throws exception: {0}", ex.Message));
            }
            spd.LastSentCommand = null;
            spd.CallFinalizeJob();
        }

        /// <summary>
        /// Serial only. Sends the user name as "wf0" plus the name and a zero character; the OK
        /// reply lets SetEAPUserPasswordNextRequest send the password the same way under "wf1".
        /// </summary>
        public bool SetEAPUserPassword()
        {
            try
            {
                this.ProcedureStatus = 1;
                if (this.ControlMode == 0)
                {
                    this.SendMessageNL("Cannot save EAP user and Password when control is over Wi-Fi");
                    return false;
                }
                else
                {
                    StringBuilder stringBuilder = new StringBuilder("wf");
                    stringBuilder.AppendFormat("0{0}\0", this.EAP_User);
                    this.SendCommand(stringBuilder.ToString());
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("SetEAPUserPassword() throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Step 1 checks the OK for the user name and sends "wf1" with the password. Step 2 checks
        /// the OK for the password and ends with status 0. A reply other than OK gives -6, a
        /// time-out is only logged, and any other step gives -8.
        /// </summary>
        public void SetEAPUserPasswordNextRequest(StanPatDeviceClass spd)
        {
            try
            {
                int procedureStatus = spd.ProcedureStatus;
                spd.ProcedureStatus = procedureStatus + 1;
                if (procedureStatus != -2)
                {
                    switch (procedureStatus)
                    {
                        case 1:
                            if (spd._lastReceivedResponse != "OK")
                            {
                                spd.LastSentCommand = null;
                                spd.SendMessageNL("SetEAPUserPasswordNextRequest() RX not OK 1.");
                                spd.ProcedureStatus = -6;
                                break;
                            }
                            spd.LastSentCommand = null;
                            StringBuilder stringBuilder = new StringBuilder("wf");
                            stringBuilder.AppendFormat("1{0}\0", this.EAP_Password);
                            this.SendCommand(stringBuilder.ToString());
                            return;
                        case 2:
                            if (spd._lastReceivedResponse != "OK")
                            {
                                spd.LastSentCommand = null;
                                spd.SendMessageNL("SetEAPUserPasswordNextRequest() RX not OK 2.");
                                spd.ProcedureStatus = -6;
                                break;
                            }
                            spd.LastSentCommand = null;
                            spd.ProcedureStatus = 0;
                            break;
                        default:
                            spd.ProcedureStatus = -8;
                            spd.SendMessageNL("SetEAPUserPasswordNextRequest() unexpected result 2");
                            spd.LastSentCommand = null;
                            break;
                    }
                }
                else
                    spd.SendMessageNL("SetEAPUserPasswordNextRequest() timed out.");
            }
            catch (Exception ex)
            {
                spd.ProcedureStatus = -7;
                spd.SendMessageNL(string.Format("SetEAPUserPasswordNextRequest() throws exception: {0}", ex.Message));
            }
            spd.LastSentCommand = null;
            spd.CallFinalizeJob();
        }

        /// <summary>
        /// Serial only. Starts a four-read sequence with "rf0". These commands differ from the TCP
        /// file read "rf " by a digit in place of the space.
        /// </summary>
        public bool ReadEAPUserPassword()
        {
            try
            {
                this.ProcedureStatus = 1;
                if (this.ControlMode == 0)
                {
                    this.SendMessageNL("Cannot read EAP user and Password when control is over Wi-Fi");
                    return false;
                }
                else
                {
                    this.SendCommand("rf0");
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("ReadEAPUserPassword() throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Stores each reply in turn: "rf0" gives EAP_User, "rf1" EAP_Password, "rf2" realSSID and
        /// "rf3" realPSK; then status 0 ends the job. The SSID is logged in clear and the PSK
        /// masked. realSSID and realPSK hold "?" while their reads are outstanding, so a time-out
        /// leaves that marker.
        /// </summary>
        public void ReadEAPUserPasswordNextRequest(StanPatDeviceClass spd)
        {
            try
            {
                int procedureStatus = spd.ProcedureStatus;
                spd.ProcedureStatus = procedureStatus + 1;
                switch (procedureStatus + 2)
                {
                    case 0:
                        spd.SendMessageNL("ReadEAPUserPasswordNextRequest() timed out.");
                        break;
                    case 3:
                        spd.EAP_User = spd._lastReceivedResponse;
                        spd.LastSentCommand = null;
                        this.SendCommand("rf1");
                        return;
                    case 4:
                        spd.EAP_Password = spd._lastReceivedResponse;
                        spd.LastSentCommand = null;
                        spd.realSSID = "?";
                        this.SendCommand("rf2");
                        return;
                    case 5:
                        spd.realSSID = spd._lastReceivedResponse;
                        spd.SendMessageNL(string.Format("Overwrite SSID: {0}", spd._lastReceivedResponse));
                        spd.LastSentCommand = null;
                        spd.realPSK = "?";
                        this.SendCommand("rf3");
                        return;
                    case 6:
                        spd.realPSK = spd._lastReceivedResponse;
                        spd.SendMessageNL("Overwrite PSK: ********");
                        spd.LastSentCommand = null;
                        spd.ProcedureStatus = 0;
                        break;
                    default:
                        spd.ProcedureStatus = -8;
                        spd.SendMessageNL("ReadEAPUserPasswordNextRequest() unexpected result 2");
                        spd.LastSentCommand = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                spd.ProcedureStatus = -7;
                spd.SendMessageNL(string.Format("ReadEAPUserPasswordNextRequest() throws exception: {0}", ex.Message));
            }
            spd.LastSentCommand = null;
            spd.CallFinalizeJob();
        }

        /// <summary>
        /// Sends "w", which on serial links gets a 40 s time-out instead of 10 s.
        /// </summary>
        public bool TestWiFiConfiguration()
        {
            try
            {
                this.ProcedureStatus = 1;
                this.SendCommand("w");
                return true;
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("TestWiFiConfiguration() throws exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Accepts a reply of exactly 38 characters other than "UK", decodes its first 36
        /// characters as network parameters, logs them and ends with status 0. Any other reply
        /// gives -6.
        /// </summary>
        public void TestWiFiConfigurationNextRequest(StanPatDeviceClass spd)
        {
            try
            {
                int procedureStatus = spd.ProcedureStatus;
                spd.ProcedureStatus = procedureStatus + 1;
                if (procedureStatus != -2)
                {
                    if (procedureStatus != 1)
                    {
                        spd.ProcedureStatus = -8;
                        spd.SendMessageNL("TestWiFiConfigurationNextRequest() unexpected result 2");
                        spd.LastSentCommand = null;
                    }
                    else if (!(spd._lastReceivedResponse == "UK") && spd._lastReceivedResponse.Length == 38)
                    {
                        StanPatDeviceClass.ParseNetworkParameter(spd._lastReceivedResponse, spd.NetworkParameters);
                        StringBuilder stringBuilder = new StringBuilder("\r");
                        stringBuilder.Append(spd._lastReceivedResponse);
                        stringBuilder.Append("\rMAC address = ");
                        int index1 = 0;
                        do
                        {
                            stringBuilder.Append(string.Format("{0}.", spd.NetworkParameters.MACAddress[index1]));
                            ++index1;
                        }
                        while (index1 < 6);
                        stringBuilder.Append("\rIP address = ");
                        int index2 = 0;
                        do
                        {
                            stringBuilder.Append(string.Format("{0}.", spd.NetworkParameters.IPAddress[index2]));
                            ++index2;
                        }
                        while (index2 < 4);
                        stringBuilder.Append("\rSubnet address = ");
                        int index3 = 0;
                        do
                        {
                            stringBuilder.Append(string.Format("{0}.", spd.NetworkParameters.SubnetAddr[index3]));
                            ++index3;
                        }
                        while (index3 < 4);
                        stringBuilder.Append("\rGateway address = ");
                        int index4 = 0;
                        do
                        {
                            stringBuilder.Append(string.Format("{0}.", spd.NetworkParameters.GatewayAddr[index4]));
                            ++index4;
                        }
                        while (index4 < 4);
                        stringBuilder.Append("\r");
                        spd.SendMessageNL(stringBuilder.ToString());
                        spd.LastSentCommand = null;
                        spd.ProcedureStatus = 0;
                    }
                    else
                    {
                        spd.LastSentCommand = null;
                        spd.SendMessageNL("TestWiFiConfigurationNextRequest() RX not OK 1.");
                        spd.ProcedureStatus = -6;
                    }
                }
                else
                    spd.SendMessageNL("TestWiFiConfigurationNextRequest() timed out.");
            }
            catch (Exception ex)
            {
                spd.ProcedureStatus = -7;
                spd.SendMessageNL(string.Format("TestWiFiConfigurationNextRequest() throws exception: {0}", ex.Message));
            }
            spd.LastSentCommand = null;
            spd.CallFinalizeJob();
        }

        /// <summary>
        /// Decodes a status string into volume, USB and Wi-Fi lock status and the battery reading,
        /// plus, for "#3" strings, pressures, an ADC value and step counts. The string is either
        /// the last command reply or the latest status stored in LastStatus for this IP address
        /// (TCP only). The layout depends on the two-character type and the version digit after it,
        /// and numbers are hex pairs in BitConverter byte order. Returns true only when a known
        /// type and version was decoded; a string too short for its layout throws, the error is
        /// logged, and fields set before the failure stay changed.
        /// </summary>
        public bool ParseStatus(bool useLastReceivedResponse)
        {
            bool result = false;
            if (useLastReceivedResponse)
            {
                this.Status = this._lastReceivedResponse;
            }
            else
            {
                // Stored statuses exist only for TCP devices, so serial links return false here.
                if (this.ControlMode != 0)
                    return false;
                try
                {
                    // The indexer throws for an address with no stored status; that is caught and
                    // reported as false.
                    this.Status = StanPatDeviceClass.LastStatus[this._iPAddress].data;
                }
                catch (Exception ex)
                {
                    this.SendMessageNL(string.Format("ParseStatus() throws exception: {0}", ex.Message));
                    return false;
                }
            }
            try
            {
                // Scratch bytes for BitConverter. "#3" strings need four of them, which any string
                // long enough for that layout provides.
                byte[] numArray = new byte[this.Status.Length / 2];
                if (this.Status.Substring(0, 2) == "#1")
                {
                    // Versions 0 and 1 of "#1" share a layout: Wi-Fi lock digit at 11, battery as
                    // hex pairs at 12 and 14, USB digit at 16, volume pair at 17.
                    if (this.Status.Substring(2, 1) == "0")
                    {
                        this._simScopeVolume = Convert.ToByte(this.Status.Substring(17, 2), 16);
                        this._uSBStatus = Convert.ToByte(this.Status.Substring(16, 1), 16);
                        this._wiFiLockStatus = Convert.ToByte(this.Status.Substring(11, 1), 16);
                        numArray[0] = Convert.ToByte(this.Status.Substring(12, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(14, 2), 16);
                        // Battery readings go through the LastVBat setter, so they are smoothed
                        // rather than stored directly.
                        this.LastVBat = BitConverter.ToUInt16(numArray, 0);
                        result = true;
                    }
                    else if (this.Status.Substring(2, 1) == "1")
                    {
                        this._simScopeVolume = Convert.ToByte(this.Status.Substring(17, 2), 16);
                        this._uSBStatus = Convert.ToByte(this.Status.Substring(16, 1), 16);
                        this._wiFiLockStatus = Convert.ToByte(this.Status.Substring(11, 1), 16);
                        numArray[0] = Convert.ToByte(this.Status.Substring(12, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(14, 2), 16);
                        this.LastVBat = BitConverter.ToUInt16(numArray, 0);
                        result = true;
                    }
                }
                else if (this.Status.Substring(0, 2) == "#3")
                {
                    if (this.Status.Substring(2, 1) == "1")
                    {
                        // Layout of a "#3" version 1 string: pressure at 4, systolic at 8,
                        // diastolic at 12, Wi-Fi lock digit at 16, battery at 17, a three-byte ADC
                        // value at 21, step counts at 27 and 30, USB digit at 33.
                        this._uSBStatus = Convert.ToByte(this.Status.Substring(33, 1), 16);
                        this._wiFiLockStatus = Convert.ToByte(this.Status.Substring(16, 1), 16);
                        numArray[0] = Convert.ToByte(this.Status.Substring(4, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(6, 2), 16);
                        this._pressure = BitConverter.ToInt16(numArray, 0);
                        numArray[0] = Convert.ToByte(this.Status.Substring(8, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(10, 2), 16);
                        this._systolicPressure = BitConverter.ToUInt16(numArray, 0);
                        numArray[0] = Convert.ToByte(this.Status.Substring(12, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(14, 2), 16);
                        this._diastolicPressure = BitConverter.ToUInt16(numArray, 0);
                        numArray[0] = Convert.ToByte(this.Status.Substring(17, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(19, 2), 16);
                        this.LastVBat = BitConverter.ToUInt16(numArray, 0);
                        numArray[0] = Convert.ToByte(this.Status.Substring(21, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(23, 2), 16);
                        numArray[2] = Convert.ToByte(this.Status.Substring(25, 2), 16);
                        numArray[3] = 0;
                        // The fourth byte is zeroed so the three-byte ADC value reads as an
                        // unsigned 32-bit number.
                        this._adcps = BitConverter.ToUInt32(numArray, 0);
                        numArray[0] = Convert.ToByte(this.Status.Substring(27, 2), 16);
                        // Step counts are 12-bit values: a hex pair plus one digit. When bit 3 of
                        // that digit is set, the high nibble is filled with ones to sign-extend,
                        // so "FF","F" gives 0xFFFF = -1 and "00","8" gives 0xF800 = -2048.
                        numArray[1] = Convert.ToByte(this.Status.Substring(29, 1), 16);
                        if ((numArray[1] & 8) != 0)
                            numArray[1] = (byte)(numArray[1] | 240);
                        this._stepsNA = BitConverter.ToInt16(numArray, 0);
                        numArray[0] = Convert.ToByte(this.Status.Substring(30, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(32, 1), 16);
                        if ((numArray[1] & 8) != 0)
                            numArray[1] = (byte)(numArray[1] | 240);
                        this._steps = BitConverter.ToInt16(numArray, 0);
                        result = true;
                    }
                }
                else if (this.Status.Substring(0, 2) == "#2")
                {
                    // "#2" versions put the battery pair at 20 and 22 (version 0) or at 11 and 13
                    // (version 1).
                    if (this.Status.Substring(2, 1) == "0")
                    {
                        numArray[0] = Convert.ToByte(this.Status.Substring(20, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(22, 2), 16);
                        this.LastVBat = BitConverter.ToUInt16(numArray, 0);
                        result = true;
                    }
                    else if (this.Status.Substring(2, 1) == "1")
                    {
                        numArray[0] = Convert.ToByte(this.Status.Substring(11, 2), 16);
                        numArray[1] = Convert.ToByte(this.Status.Substring(13, 2), 16);
                        this.LastVBat = BitConverter.ToUInt16(numArray, 0);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("ParseStatus() throws exception: {0}", ex.Message));
            }
            return result;
        }

        /// <summary>
        /// Parses the stored TCP status and shows the battery level. Hardware EEEEEE gets a
        /// percentage unless its serial number starts with "18". Every other case gets volts with
        /// two decimals from VBat in millivolts: 3712 shows "3.71 V" and 3050 shows "3.05 V", the
        /// hundredths being truncated.
        /// </summary>
        public void ParseAndUpdateStatus()
        {
            try
            {
                if (!this.ParseStatus(false)) return;
                if (this.GetHardwareID() == "EEEEEE")
                {
                    if (this.FWConfig.SerialNumber.StartsWith("18"))
                    {
                        UInt16 milliVolts = this._vBat;
                        this.UpdateDeviceBatteryVoltageMsg(this, string.Format("Battery Voltage: {0}.{1:D2} V", Math.Floor((double)milliVolts / 1000), milliVolts % 1000 / 10));
                    }
                    else
                    {
                        this.UpdateDeviceBatteryVoltageMsg(this, string.Format("Battery: {0}%", this._percentVBat));
                    }
                }
                else
                {
                    UInt16 milliVolts = this._vBat;
                    this.UpdateDeviceBatteryVoltageMsg(this, string.Format("Battery Voltage: {0}.{1:D2} V", Math.Floor((double)milliVolts / 1000), milliVolts % 1000 / 10));
                }
            }
            catch (Exception ex)
            {
                this.SendMessageNL(string.Format("ParseAndUpdateStatus() throw: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Classifies a device by the first two characters of its stored status: "#1", "#2" and
        /// "#3" give the three known types, and anything else gives UNKNOWN. Throws if no status is
        /// stored for the address or the status is shorter than two characters.
        /// </summary>
        public static StanPatDeviceClass.StanPatDeviceTypes GetStanPatDeviceTypeFromStatus(string IPAddress)
        {
            StanPatDeviceClass.StanPatDeviceTypes patDeviceTypes = StanPatDeviceClass.StanPatDeviceTypes.STAN_PAT_DEVICE_TYPE_UNKNOWN;
            string status = StanPatDeviceClass.LastStatus[IPAddress].data;
            if (status.Substring(0, 2) == "#1")
                patDeviceTypes = StanPatDeviceClass.StanPatDeviceTypes.STAN_PAT_DEVICE_TYPE_SIMSCOPE;
            else if (status.Substring(0, 2) == "#2")
                patDeviceTypes = StanPatDeviceClass.StanPatDeviceTypes.STAN_PAT_DEVICE_TYPE_SIMSUIT;
            else
                patDeviceTypes = !(status.Substring(0, 2) == "#3") ? patDeviceTypes : StanPatDeviceClass.StanPatDeviceTypes.STAN_PAT_DEVICE_TYPE_BPS;
            return patDeviceTypes;
        }

        /// <summary>
        /// Reads the server-state digit from the stored status of an address. "*r" means an echo.
        /// For "#1", "#2" and "#3" strings the digit sits at a fixed position that depends on type
        /// and version (index 46 for "#1" version 1, for example), where 0 maps to available, 1 to
        /// busy and 2 to closing. Unknown types, versions or digits give UNKNOWN, and a string too
        /// short for its position throws.
        /// </summary>
        public static StanPatDeviceClass.TCPServerStatus GetTCPServerStatus(string IPAddress)
        {
            string response = StanPatDeviceClass.LastStatus[IPAddress].data;
            string prefix = response.Substring(0, 2);
            string version = response.Substring(2, 1);
            if (prefix == "*r")
                return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_ECHO;
            if (prefix == "#1")
            {
                if (version == "0")
                {
                    string serverStatus = response.Substring(32, 1);
                    if (serverStatus == "0")
                        return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_AVAILABLE;
                    if (serverStatus == "1")
                        return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_BUSY;
                    return serverStatus == "2" ? StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_TRYING_CLOSE_GRACEFULLY : StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_UNKNOWN;
                }
                if (version == "1")
                {
                    string serverStatus = response.Substring(46, 1);
                    if (serverStatus == "0")
                        return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_AVAILABLE;
                    if (serverStatus == "1")
                        return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_BUSY;
                    return serverStatus == "2" ? StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_TRYING_CLOSE_GRACEFULLY : StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_UNKNOWN;
                }
            }
            if (prefix == "#2")
            {
                if (version == "0")
                {
                    string serverStatus = response.Substring(48, 1);
                    if (serverStatus == "0")
                        return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_AVAILABLE;
                    if (serverStatus == "1")
                        return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_BUSY;
                    return serverStatus == "2" ? StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_TRYING_CLOSE_GRACEFULLY : StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_UNKNOWN;
                }
                if (version == "1")
                {
                    string serverStatus = response.Substring(85, 1);
                    if (serverStatus == "0")
                        return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_AVAILABLE;
                    if (serverStatus == "1")
                        return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_BUSY;
                    return serverStatus == "2" ? StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_TRYING_CLOSE_GRACEFULLY : StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_UNKNOWN;
                }
            }
            if (!(prefix == "#3"))
                return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_UNKNOWN;
            if (version == "1")
            {
                string serverStatus = response.Substring(47, 1);
                if (serverStatus == "0")
                    return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_AVAILABLE;
                if (serverStatus == "1")
                    return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_BUSY;
                return serverStatus == "2" ? StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_TRYING_CLOSE_GRACEFULLY : StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_UNKNOWN;
            }
            return StanPatDeviceClass.TCPServerStatus.TCP_SERVER_STATUS_UNKNOWN;
        }

        /// <summary>
        /// Copies volumes from each device's current selection into its sound library. For each
        /// group, the same-named group set in the selection names a set, and every site in that set
        /// takes the volume of the selected site with the same SoundID. Groups without a selected
        /// group set, and sites without a match, keep their volumes.
        /// </summary>
        public void UpdateCustomVolume()
        {
            foreach (Stethoscope stethoscope in this.Stethoscopes)
            {
                foreach (Group group in stethoscope.Groups)
                {
                    GroupSet selectedGroupSet = null;
                    StanPatSelection selection = stethoscope.Selection;
                    if (selection != null)
                    {
                        foreach (GroupSet groupSet in selection.GroupSets)
                        {
                            if (groupSet.Name == group.Name)
                            {
                                selectedGroupSet = groupSet;
                                break;
                            }
                        }
                    }
                    if (selectedGroupSet != null)
                    {
                        foreach (Set set in group.Sets)
                        {
                            if (set.Name == selectedGroupSet.SoundSet.Name)
                            {
                                foreach (SiteSound site in set.Sites)
                                {
                                    foreach (SiteSound selectedSite in selectedGroupSet.SoundSet.Sites)
                                    {
                                        if (selectedSite.SoundID == site.SoundID)
                                        {
                                            site.Volume = selectedSite.Volume;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completion of OpenWiFiConnection's BeginConnect, run on a pool thread. On failure it
        /// clears tcpClient and returns. On success it opens the stream, starts the worker thread
        /// and then stays in this callback: it queues the start-up job and polls every 100 ms until
        /// WiFiReady is set, the link drops or the application closes. A start-up job that ends in
        /// a time-out or an error code is queued again. connectCallbackExecuted is set on every
        /// exit.
        /// </summary>
        public static void ConnectCallback(IAsyncResult ar)
        {
            StanPatDeviceClass spd = (StanPatDeviceClass)ar.AsyncState;
            int retries = 1;
            try
            {
                spd.tcpClient.EndConnect(ar);
            }
            catch (Exception ex)
            {
                spd.tcpClient = null;
                spd.connectCallbackExecuted = true;
                spd.SendMessageNL(string.Format("ConnectCallback throws exception: {0}\r", ex.Message));
                return;
            }
            // The worker is started only after the stream exists, because SendCommand writes to
            // tcpStream.
            spd.tcpStream = spd.tcpClient.GetStream();
            System.Threading.Thread thread = new System.Threading.Thread(new ParameterizedThreadStart(spd.RequestProcessingThreadProc));
            spd.RequestProcessingThread = thread;
            thread.Start(null);
            spd.SendMessageNL(string.Format("{2}: Connected to: {0}:{1}\r", spd._iPAddress, spd._iPPortNumber, DateTime.Now.TimeOfDay));
            StanPatDeviceClass.SendUpdateDeviceStatus(spd, string.Format("Connected to: {0}. Please wait downloading data ...\r", spd._iPAddress));
            bool disconnected = false;
            while (true)
            {
                // Request type 1 makes the worker call GetStanPatInfo with no parameter, and
                // StanPatInfoNextRequest handles each reply.
                spd.RequestQueue.Enqueue(new SimScopeRequest(new StanPatDeviceClass.SendFirstCommandDelegate(spd.GetStanPatInfo), new StanPatDeviceClass.SendNextCommandDelegate(spd.StanPatInfoNextRequest), null, 1));
                // The inner loop ends on disconnect, on WiFiReady, on shutdown, or once the job
                // has left ProcedureStatus at -1 or below.
                int status = 0;
                do
                {
                    System.Threading.Thread.Sleep(100);
                    if (!spd.tcpClient.Connected || spd.WiFiReady || StanPatDeviceClass.ApplicationIsClosing)
                        break;
                    status = spd.ProcedureStatus;
                }
                while (status > -1);
                if (!spd.tcpClient.Connected)
                {
                    disconnected = true;
                    break;
                }
                int procedureStatus = spd.ProcedureStatus;
                // -1 is a time-out seen by the start-up job (-2 plus its increment). The counter
                // is reset to 0 and the job queued again.
                if (procedureStatus == -1)
                {
                    spd.ProcedureStatus = 0;
                    spd.SendMessageNL(string.Format("GetStanPatInfo() over WiFi timed out. RequestQueue has: {0}\r", spd.RequestQueue.Count));
                }
                else if (procedureStatus >= -1)
                {
                    // A value of 0 or more means the inner loop ended because WiFiReady was set or
                    // the application is closing, so start-up is over.
                    break;
                }
                else
                {
                    // Error codes below -1 are logged, shown to the user with a retry count, and
                    // the job is queued again.
                    spd.SendMessageNL(string.Format("GetStanPatInfo() over WiFi returned error: {0}\r", procedureStatus));
                    int retry = retries;
                    ++retries;
                    StanPatDeviceClass.SendUpdateDeviceStatus(spd, string.Format("Connected to: {0}. Please wait downloading data ... (Retries: {2}. Error: {1})\r", spd._iPAddress, spd.ProcedureStatus, retry));
                    spd.ProcedureStatus = 0;
                }
                if (StanPatDeviceClass.ApplicationIsClosing)
                    break;
            }
            // Only a dropped link closes and clears the client here; after a successful start-up
            // the connection stays open for later jobs.
            if (disconnected)
            {
                spd.SendMessageNL(string.Format("{0}: {1} @ {2} disconnected\r", "SimScope", spd.Name, spd._iPAddress));
                spd.tcpStream.Close();
                spd.tcpClient.Close();
                spd.tcpClient = null;
            }
            spd.connectCallbackExecuted = true;
        }

        /// <summary>
        /// Arms the one-shot time-out for the given number of milliseconds. Setting Interval on a
        /// running timer restarts its count, so each call gives a full new interval.
        /// </summary>
        public void StartTimeoutTimer(int timeout)
        {
            this._tmrTimeOut.Interval = timeout;
            this._tmrTimeOut.Enabled = true;
        }

        public void StartTimeoutTimer()
        {
            this._tmrTimeOut.Interval = 10000.0;
            this._tmrTimeOut.Enabled = true;
        }

        /// <summary>
        /// The reply handlers call this as soon as a complete reply is recognised, before the
        /// next-step method runs.
        /// </summary>
        public void StopTimeoutTimer()
        {
            this._tmrTimeOut.Enabled = false;
        }

        /// <summary>
        /// Turns on the 1 s tick; ShutDownTimedEvent itself enforces the 85 s spacing between "t"
        /// commands.
        /// </summary>
        public void StartShutDownTimer()
        {
            this._tmrShutDown.Interval = 1000.0;
            this._tmrShutDown.Enabled = true;
        }

        public void StopShutDownTimer()
        {
            this._tmrShutDown.Enabled = false;
        }

        /// <summary>
        /// Completion of each asynchronous read on the TCP stream. For line commands it looks for a
        /// carriage return in the bytes just read; the text up to it, without the carriage return,
        /// becomes LastReceivedResponse, and the job's next-step method runs. For the binary "rf "
        /// and "rh" transfers it adds the byte count to ixWiFiBuffer and hands each chunk to the
        /// next-step method, which posts further reads until the buffer is full. It never posts a
        /// read itself.
        /// </summary>
        public static void WiFiReadCallBack(IAsyncResult ar)
        {
            StanPatDeviceClass spd = (StanPatDeviceClass)ar.AsyncState;
            int bytesRead = 0;
            try
            {
                if (ar.IsCompleted)
                {
                    bytesRead = spd.tcpStream.EndRead(ar);
                    // Cleared before the next-step method runs, so that method, or the next
                    // SendCommand, can post a new read.
                    spd.WiFiIAsyncResult = null;
                }
                else
                    StanPatDeviceClass.SendSPMessage(string.Format("{1} : {0} : ar->IsCompleted is false\r", spd._iPAddress, DateTime.Now.TimeOfDay));
                // Any completed read resets the consecutive time-out counter.
                spd.RemoveWiFiSimScopeCounter = 3;
                StanPatDeviceClass.SendSPMessage(string.Format("{2} : {1} : Received: {0} bytes\r", bytesRead, spd._iPAddress, DateTime.Now.TimeOfDay));
                if (spd.LastSentCommand != null)
                {
                    if (!spd.LastSentCommand.StartsWith("rf ") && !spd.LastSentCommand.StartsWith("rh"))
                    {
                        int index = 0;
                        // Line replies always start at offset 0 of a fresh buffer, so only the
                        // first bytesRead bytes are scanned; text after the first carriage return
                        // in this chunk is not kept.
                        while (index < bytesRead)
                        {
                            if (spd.WiFiBuffer[index] == 13)
                            {
                                spd.StopTimeoutTimer();
                                spd.SPBuffer.Append(Encoding.ASCII.GetString(spd.WiFiBuffer, 0, index + 1));
                                if (StanPatDeviceClass.SendSPMessage != null)
                                {
                                    // A reply whose first character is zero is logged as a bare
                                    // carriage return.
                                    string response = spd.SPBuffer[0] != 0 ? spd.SPBuffer.ToString() : "\r";
                                    StanPatDeviceClass.SendSPMessage(string.Format("{3} : {2} : {0} : {1}", spd.LastSentCommand, response, spd._iPAddress, DateTime.Now.TimeOfDay));
                                }
                                spd._lastReceivedResponse = spd.SPBuffer.ToString(0, spd.SPBuffer.Length - 1);
                                spd.CallSendNextCommand();
                                break;
                            }
                            ++index;
                        }
                        // With no carriage return in this chunk, the bytes are logged in decimal
                        // and the running time-out's interval is cut to 1 ms. OnTimedEvent then
                        // fires almost at once, and the job takes its time-out path instead of
                        // waiting for more data.
                        if (index == bytesRead)
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.AppendFormat("{0} : {1} : Not a response: {2} : ", DateTime.Now.TimeOfDay, spd._iPAddress, spd.LastSentCommand);
                            int index1 = 0;
                            while (index1 < bytesRead)
                            {
                                stringBuilder.AppendFormat("{0},", spd.WiFiBuffer[index1]);
                                ++index1;
                            }
                            StanPatDeviceClass.SendSPMessage(string.Format("{0}\r", stringBuilder.ToString()));
                            spd._tmrTimeOut.Interval = 1.0;
                        }
                    }
                    else
                    {
                        spd.StopTimeoutTimer();
                        // Each read was posted at offset ixWiFiBuffer, so adding bytesRead gives
                        // the fill level. A 500-byte file arriving as 300 and then 200 bytes calls
                        // the next-step method twice, and only the second call sees ixWiFiBuffer
                        // equal to WiFiFileLength.
                        spd.ixWiFiBuffer = (uint)bytesRead + spd.ixWiFiBuffer;
                        if (spd.WiFiFileLength == (int)spd.ixWiFiBuffer)
                        {
                            if (spd.LastSentCommand.StartsWith("rh"))
                            {
                                StanPatDeviceClass.SendSPMessage(string.Format("{0} : {1} : {2}", DateTime.Now.TimeOfDay, spd._iPAddress, spd.LastSentCommand));
                                StanPatDeviceClass.SendSPMessage(string.Format(" : Received a total of {0} bytes\r", spd.ixWiFiBuffer));
                            }
                            else
                            {
                                StanPatDeviceClass.SendSPMessage(string.Format("{3} : {2} : {0} : Received a total of {1} bytes\r", spd.LastSentCommand, spd.ixWiFiBuffer, spd._iPAddress, DateTime.Now.TimeOfDay));
                            }
                        }
                        spd.CallSendNextCommand();
                    }
                }
                else
                    spd.SendMessageNL("WiFiReadCallBack() unexected result. Data received without sending a request.");
            }
            catch (Exception ex)
            {
                spd.SendMessageNL(string.Format("WiFiReadCallBack() throws exception: {0}", ex.Message));
                // A failed read drops the counter to 0 at once.
                spd.RemoveWiFiSimScopeCounter = 0;
            }
        }

        /// <summary>
        /// When called from Dispose(), closes the serial port and the TCP connection and disposes
        /// both timers; with disposing false it does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CloseSerialPort();
                this.CloseWiFiConnection();
                this._tmrTimeOut.Dispose();
                this._tmrShutDown.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Device families, told apart by status-string prefix in GetStanPatDeviceTypeFromStatus.
        /// </summary>
        public enum StanPatDeviceTypes
        {
            STAN_PAT_DEVICE_TYPE_UNKNOWN,
            STAN_PAT_DEVICE_TYPE_SIMSCOPE,
            STAN_PAT_DEVICE_TYPE_SIMSUIT,
            STAN_PAT_DEVICE_TYPE_BPS,
        }

        /// <summary>
        /// Server state decoded by GetTCPServerStatus; ECHO marks a "*r" status string.
        /// </summary>
        public enum TCPServerStatus
        {
            TCP_SERVER_STATUS_AVAILABLE,
            TCP_SERVER_STATUS_BUSY,
            TCP_SERVER_STATUS_TRYING_CLOSE_GRACEFULLY,
            TCP_SERVER_STATUS_UNKNOWN,
            TCP_SERVER_STATUS_ECHO,
        }

        /// <summary>
        /// Sinks for the raw traffic echo and the log text, set through the Set...Delegate methods.
        /// </summary>
        public delegate void SendSPMessageDelegate(string msg);

        public delegate void SendMessageDelegate(string msg);

        public delegate void SendUpdateStatusDelegate(string msg);

        public delegate void SendUpdateDeviceStatusDelegate(StanPatDeviceClass spd, string msg);

        public delegate void SendUpdateBatteryVoltageDelegate(string msg);

        public delegate void SendUpdateDeviceBatteryVoltageDelegate(StanPatDeviceClass spd, string msg);

        /// <summary>
        /// Next-step method of a job. It receives the device, so one method can serve any instance.
        /// </summary>
        public delegate void SendNextCommandDelegate(StanPatDeviceClass spd);

        /// <summary>
        /// Called once by CallFinalizeJob when a job ends.
        /// </summary>
        public delegate void FinalizeJobDelegate(StanPatDeviceClass spd);

        /// <summary>
        /// First-command form used by request types 1 and 4, such as GetStanPatInfo.
        /// </summary>
        public delegate bool SendFirstCommandDelegate();

        /// <summary>
        /// First-command form for all other request types, called with the request's
        /// ParamFirstCommand; SendCommand has this shape.
        /// </summary>
        public delegate bool SendCommandDelegate(string cmd);
    }
}
