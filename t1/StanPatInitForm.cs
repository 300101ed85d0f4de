/*
 * Provides a modal dialog that gathers what is needed to initialize a connected device: serial
 * number, measured battery voltage, pressure calibration points, backup and SD card paths, the
 * initialization type and the scenario list to upload. The constructor reads the device's firmware
 * configuration and the static app user configuration into the controls, picks allowed ranges and
 * shows or hides controls by hardware ID. While the dialog is open, the capture buttons copy live
 * readings from the device into the calibration fields. The dialog closes with OK after Initialize
 * passes validation, with Yes from Save ADC Zero Pressure, or with Cancel, and the caller then
 * reads the public properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Encryption;


using System.Xml.Serialization;
using System.Drawing;
using StanPatDevice;
using Syncfusion.Windows.Forms.Tools;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SimSuitUIControl;

namespace t1
{
    public class StanPatInitForm : Form
    {

        #region Fields
        /// <summary>
        /// Settings collection handed to BuySoundsForm when the scenario list is edited.
        /// </summary>
        Collection<StanPatUserConfigSection> _userSettingsCollection;
        /// <summary>
        /// Zero-pressure ADC value derived from the firmware calibration at construction; the Zero
        /// Pressure button changes only the text box, not this field.
        /// </summary>
        public uint FWADCPressureZero;
        /// <summary>
        /// Battery range for the VBat check in btnConfigure_Click; every hardware branch of the
        /// constructor sets it.
        /// </summary>
        public float minAllowedBatteryVoltage;
        private Label lblStepsToNeedleMin;
        private TextBox tbStepsToNeedleMin;
        public float maxAllowedBatteryVoltage;
        /// <summary>
        /// Calibration limits below are set only for hardware ID "FFFFFF"; other devices hide those
        /// fields, so btnConfigure_Click never checks them.
        /// </summary>
        public short minAllowedStepsToNeedleMin;
        public short maxAllowedStepsToNeedleMin;
        public short minAllowedStepsToNeedleMax;
        public short maxAllowedStepsToNeedleMax;
        public int minAllowedZeroPressure;
        public int maxAllowedZeroPressure;
        public int minAllowedRangePressure;
        public int maxAllowedRangePressure;
        /// <summary>
        /// Device whose StepsNA and ADCps readings the capture buttons copy; the parameterless
        /// constructor leaves it null.
        /// </summary>
        public StanPatDevice.StanPatDeviceClass device;
        private Label lblStepsToNeedleMax;
        private TextBox tbStepsToNeedleMax;
        private Label lblADCZeroPressure;
        private TextBox tbADCZeroPressure;
        private Label lblADCRangePressure;
        private Label lblRangePressure;
        private TextBox tbRangePressure;
        private Label lblZeroPressure;
        private TextBox tbZeroPressure;
        private Button btnLow;
        private Button btnHigh;
        private GroupBox gbBHSMode;
        private RadioButton rbBHS_AP;
        private RadioButton rbBHS_SYNC;
        private RadioButton rbBHS;
        private Button btnZeroPressure;
        private Label lblADCPressureZero;
        private TextBox tbADCPressureZero;
        private Button btnSaveADCPressureZero;
        private TextBox tbADCRangePressure;
        private Button btnConfigure;
        private Button btnClose;
        private FolderBrowserDialog folderBrowserDialog;
        private Label lblSerilaNumber;
        private TextBox tbSerialNumber;
        private Label lblVBat;
        private TextBox tbVBat;
        private GroupBox gbSettings;
        private TextBox tbSDCardDrive;
        private Label lblSDCardDrive;
        private GroupBox gbInitializationType;
        private RadioButton rbKeepPrivateKey;
        private RadioButton rbInitializeAll;
        private GroupBox gbFileDestination;
        private RadioButton rbFileDestinationNo;
        private RadioButton rbFileDestinationSDCard;
        private RadioButton rbFileDestinationStanPat;
        private TextBox tbCurrentFolder;
        private Label lblCurrentFolder;
        private TextBox tbBackupFolder;
        private Label lblBackupFolder;
        private TextBox tbCustomScenarioFolder;
        private Label lblCustomScenarioFolder;
        private Button btnSDCard;
        private GroupBox gbScenarioList;
        private Button btnEditScenariosForUpload;
        private TextBox tbScenariosForUpload;
        private RadioButton rbScenariosForUpload;
        private RadioButton rbAllScenarios;
        private CheckBox cbWiFiEnabled;
        private Button btnSelect;
        private System.ComponentModel.Container components = null;
        #endregion

        #region Properties

        /// <summary>
        /// Maps the radio pair to an int: 1 means Keep Private Key and 0 means full initialization;
        /// on set, any value other than 1 selects full initialization.
        /// </summary>
        public int InitializationType
        {
            get { return (rbKeepPrivateKey.Checked == true) ? 1 : 0; }
            set
            {
                if (value == 1) rbKeepPrivateKey.Checked = true;
                else rbInitializeAll.Checked = true;
            }
        }

        /// <summary>
        /// 0 means upload all scenarios and 1 means use the listed file; on set, any nonzero value
        /// selects the listed file.
        /// </summary>
        public int ScenariosListUploadOption
        {
            get { return (rbAllScenarios.Checked == true) ? 0 : 1; }
            set
            {
                if (value == 0) rbAllScenarios.Checked = true;
                else rbScenariosForUpload.Checked = true;
            }
        }
        /// <summary>
        /// 0 is Do Not Save, 1 is SD card, 2 is the device folder; on set, any value other than 1
        /// or 2 falls back to Do Not Save.
        /// </summary>
        public int FileDestination
        {
            get
            {

                if (rbFileDestinationNo.Checked == true) return 0;
                else return (rbFileDestinationSDCard.Checked == true) ? 1 : 2;
            }
            set
            {
                switch (value)
                {
                    case 1:
                        rbFileDestinationSDCard.Checked = true;
                        break;
                    case 2:
                        rbFileDestinationStanPat.Checked = true;
                        break;
                    default:
                        rbFileDestinationNo.Checked = true;
                        break;
                }

            }
        }

        /// <summary>
        /// The text box is read-only, so only the constructor and btnSDCard_Click change this path.
        /// </summary>
        public string SDCardDrive
        {
            get { return tbSDCardDrive.Text; }
            set { tbSDCardDrive.Text = value; }
        }

        /// <summary>
        /// Read-only text box; in this form only the constructor sets it.
        /// </summary>
        public String BackupFolder
        {
            get { return tbBackupFolder.Text; }
            set { tbBackupFolder.Text = value; }
        }

        public String CurrentFolder
        {
            get { return tbCurrentFolder.Text; }
            set { tbCurrentFolder.Text = value; }
        }

        public String SerialNumber
        {
            get { return tbSerialNumber.Text; }
            set { tbSerialNumber.Text = value; }
        }

        /// <summary>
        /// Text that fails to parse as a short reads as 0, so a caller can't tell it from a real 0;
        /// btnConfigure_Click rejects such text first whenever the field is visible.
        /// </summary>
        public short StepsToNeedleMin
        {
            get
            {
                short r;
                if (!short.TryParse(tbStepsToNeedleMin.Text, out r)) return 0;
                return r;
            }
            set
            {
                tbStepsToNeedleMin.Text = value.ToString();
            }
        }

        public short StepsToNeedleMax
        {
            get
            {
                short r;
                if (!short.TryParse(tbStepsToNeedleMax.Text, out r)) return 0;
                return r;
            }
            set
            {
                tbStepsToNeedleMax.Text = value.ToString();
            }
        }

        /// <summary>
        /// ADC reading at the low calibration point, filled by Capture Low; unparsable text reads
        /// as 0.
        /// </summary>
        public uint ADCZeroPressure
        {
            get
            {
                uint r;
                if (!uint.TryParse(tbADCZeroPressure.Text, out r)) return 0;
                return r;
            }
            set
            {
                tbADCZeroPressure.Text = value.ToString();
            }
        }

        /// <summary>
        /// ADC reading at zero pressure, first computed by the constructor and later overwritten by
        /// Zero Pressure.
        /// </summary>
        public uint ADCPressureZero
        {
            get
            {
                uint r;
                if (!uint.TryParse(tbADCPressureZero.Text, out r)) return 0;
                return r;
            }
            set
            {
                tbADCPressureZero.Text = value.ToString();
            }
        }

        public uint ADCRangePressure
        {
            get
            {
                uint r;
                if (!uint.TryParse(tbADCRangePressure.Text, out r)) return 0;
                return r;
            }
            set
            {
                tbADCRangePressure.Text = value.ToString();
            }
        }


        /// <summary>
        /// Low calibration pressure; unparsable text reads as 0.
        /// </summary>
        public int ZeroPressure
        {
            get
            {
                int r;
                if (!int.TryParse(tbZeroPressure.Text, out r)) return 0;
                return r;
            }
            set
            {
                tbZeroPressure.Text = value.ToString();
            }
        }

        /// <summary>
        /// High calibration pressure; unparsable text reads as 0.
        /// </summary>
        public int RangePressure
        {
            get
            {
                int r;
                if (!int.TryParse(tbRangePressure.Text, out r)) return 0;
                return r;
            }
            set
            {
                tbRangePressure.Text = value.ToString();
            }
        }

        public bool WiFiEnabled
        {
            get { return cbWiFiEnabled.Checked; }
            set { cbWiFiEnabled.Checked = value; }
        }

        /// <summary>
        /// Returns one of three fixed codes: rbBHS gives the first, rbBHS_AP the second, and any
        /// other case, meaning BHS Sync is selected, gives the third.
        /// </summary>
        public UInt16 BHSMode
        {
            get
            {
                if (rbBHS.Checked) return 23125;
                else
                    return (UInt16)(rbBHS_AP.Checked ? 43605 : 43610);
            }
            // Assignments are ignored; the code comes only from the radio buttons.
            set { }
        }

        /// <summary>
        /// Unparsable text reads as -1, which lies below every minimum the constructor sets. The
        /// setter writes three decimals, so 0 shows as "0.000".
        /// </summary>
        public float VBat
        {
            get
            {
                float r;
                if (!float.TryParse(tbVBat.Text, out r)) return -1f;
                return r;
            }
            set
            {
                tbVBat.Text = value.ToString("0.000");
            }
        }

        public string CustomScenarioFolder
        {
            get { return tbCustomScenarioFolder.Text; }
            set { tbCustomScenarioFolder.Text = value; }
        }

        public string ScenariosForUpload
        {
            get { return tbScenariosForUpload.Text; }
            set { tbScenariosForUpload.Text = value; }
        }
        #endregion
        /// <summary>
        /// Builds only the designer layout; the device, the allowed ranges and the configured paths
        /// stay unset.
        /// </summary>
        public StanPatInitForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Order matters: InitializeComponent must create the controls before any property setter
        /// writes to them.
        /// </summary>
        public StanPatInitForm(StanPatUserConfigSection currentUserSettings, StanPatDevice.StanPatDeviceClass spd, Collection<StanPatUserConfigSection> userSettingsCollection)
        {
            InitializeComponent();
            device = spd;
            // Removes the radio buttons from the tab order, so Tab moves through the entry fields
            // instead.
            rbFileDestinationStanPat.TabStop = false;
            rbFileDestinationSDCard.TabStop = false;
            rbFileDestinationNo.TabStop = false;

            rbInitializeAll.TabStop = false;
            rbKeepPrivateKey.TabStop = false;
            rbAllScenarios.TabStop = false;
            rbScenariosForUpload.TabStop = false;
            _userSettingsCollection = userSettingsCollection;
            // The designer leaves this button's caption empty; it is set here instead.
            rbFileDestinationStanPat.Text = "Save To " + "SimScope";
            lblCurrentFolder.Text = "Current " + "SimScope" + " Folder:";
            Text = spd.GetSimDeviceName() + " Initialization";

            // If anything below throws, a message is shown and the remaining controls keep their
            // designer defaults; the dialog is still built.
            try
            {

                // "0.000" is below every minimum voltage chosen below, so the user must type the
                // measured voltage before Initialize accepts it.
                VBat = 0;
                SerialNumber = spd.FWConfig.SerialNumber;
                // This hardware gets only a voltage range and the BHS mode group; its calibration
                // controls are hidden by the block at 378.
                if (spd.GetHardwareID() == "EEEEEE")
                {
                    minAllowedBatteryVoltage = 3.0f;
                    maxAllowedBatteryVoltage = 10.0f;
                    gbBHSMode.Visible = true;
                }
                else
                {
                    // Only this hardware loads the calibration points and the limits used when
                    // Initialize validates them.
                    if (spd.GetHardwareID() == "FFFFFF")
                    {
                        StepsToNeedleMin = spd.FWConfig.StepsToNeedleMin;
                        StepsToNeedleMax = spd.FWConfig.StepsToNeedleMax;
                        ADCZeroPressure = spd.FWConfig.ADCZeroPressure;
                        uint offset;
                        // ADC counts between the low and high calibration points, e.g. 3000 - 1000
                        // = 2000.
                        uint adcSpan = spd.FWConfig.ADCRangePressure - spd.FWConfig.ADCZeroPressure;
                        // Converts the calibration line back to the ADC reading at zero pressure:
                        // slope is (ADCRange - ADCZero) ADC counts over (RangePressure -
                        // ZeroPressure) pressure units, and ZeroPressure times that slope is
                        // subtracted from ADCZero. Example: ADCZero 1000, ADCRange 3000,
                        // ZeroPressure 20, RangePressure 300 gives 2000 * 20 / 280 = 142, so
                        // zero-pressure ADC is 858. The arithmetic is unsigned integer, so the
                        // multiply runs before the divide to keep precision. Equal Range and Zero
                        // pressures (an uncalibrated device) give no slope, so no offset.
                        offset = spd.FWConfig.RangePressure == spd.FWConfig.ZeroPressure ? 0 : ((uint)spd.FWConfig.ZeroPressure) * adcSpan / (uint)(spd.FWConfig.RangePressure - spd.FWConfig.ZeroPressure);
                        // With the worked numbers above, 1000 - 142 = 858.
                        ADCPressureZero = spd.FWConfig.ADCZeroPressure - offset;
                        // for initial capture of zero pressure
                        FWADCPressureZero = ADCPressureZero;
                        ADCRangePressure = spd.FWConfig.ADCRangePressure;
                        ZeroPressure = spd.FWConfig.ZeroPressure;
                        RangePressure = (int)spd.FWConfig.RangePressure;
                        // Inclusive limits checked in btnConfigure_Click, for example Zero
                        // Pressure 0 to 120 and Range Pressure 150 to 300.
                        minAllowedBatteryVoltage = 1.6f;
                        maxAllowedBatteryVoltage = 3.8f;
                        minAllowedStepsToNeedleMin = -450;
                        maxAllowedStepsToNeedleMin = 450;
                        minAllowedStepsToNeedleMax = 495;
                        maxAllowedStepsToNeedleMax = 1395;
                        minAllowedZeroPressure = 0;
                        maxAllowedZeroPressure = 120;
                        minAllowedRangePressure = 150;
                        maxAllowedRangePressure = 300;
                    }
                    else
                    {
                        // Any other hardware ID gets a voltage range only and no calibration
                        // limits.
                        minAllowedBatteryVoltage = 0.8f;
                        maxAllowedBatteryVoltage = 1.9f;
                    }
                }
                // Hides every calibration control; btnConfigure_Click decides whether to validate
                // calibration from tbStepsToNeedleMin.Visible, so this hiding also turns that
                // validation off.
                if (spd.GetHardwareID() != "FFFFFF")
                {
                    btnZeroPressure.Visible = false;
                    btnSaveADCPressureZero.Visible = false;
                    tbADCPressureZero.Visible = false;
                    lblADCPressureZero.Visible = false;

                    lblStepsToNeedleMin.Visible = false;
                    tbStepsToNeedleMin.Visible = false;
                    lblStepsToNeedleMax.Visible = false;
                    tbStepsToNeedleMax.Visible = false;
                    lblADCRangePressure.Visible = false;
                    tbADCRangePressure.Visible = false;
                    lblADCZeroPressure.Visible = false;
                    tbADCZeroPressure.Visible = false;
                    lblRangePressure.Visible = false;
                    tbRangePressure.Visible = false;
                    lblZeroPressure.Visible = false;
                    tbZeroPressure.Visible = false;
                    btnLow.Visible = false;
                    btnHigh.Visible = false;
                }
                // Paths and options come from the static AppUserConfigSection, not from the
                // currentUserSettings argument.
                BackupFolder = StanPatUserConfigSection.AppUserConfigSection.encryptedFilesPath;
                CurrentFolder = StanPatUserConfigSection.AppUserConfigSection.currentStanPatPath;
                SDCardDrive = StanPatUserConfigSection.AppUserConfigSection.sDCardDrivePath;
                FileDestination = StanPatUserConfigSection.AppUserConfigSection.fileDestination;
                InitializationType = StanPatUserConfigSection.AppUserConfigSection.initializationType;
                CustomScenarioFolder = StanPatUserConfigSection.AppUserConfigSection.customScenariosFolder;
                ScenariosForUpload = StanPatUserConfigSection.AppUserConfigSection.scenariosForUpload;
                ScenariosListUploadOption = StanPatUserConfigSection.AppUserConfigSection.scenariosListUploadOption;
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("'StanPatInitForm()' in 'StanPatInitForm' throws exception: {0}", e.Message), "SimScope");
            }
        }

        /// <summary>
        /// Disposes the designer container when one exists, then the base form and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        /// <summary>
        /// Designer layout: full initialization, Do Not Save, Upload All Scenarios and BHS are
        /// checked by default, the BHS group starts hidden, and MaxLength allows 7 serial
        /// characters, 5 for VBat, 4 for steps such as "-450" and 3 for calibration pressures.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnConfigure = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.lblSerilaNumber = new System.Windows.Forms.Label();
            this.tbSerialNumber = new System.Windows.Forms.TextBox();
            this.gbSettings = new System.Windows.Forms.GroupBox();
            this.btnSDCard = new System.Windows.Forms.Button();
            this.tbCustomScenarioFolder = new System.Windows.Forms.TextBox();
            this.lblCustomScenarioFolder = new System.Windows.Forms.Label();
            this.tbSDCardDrive = new System.Windows.Forms.TextBox();
            this.lblSDCardDrive = new System.Windows.Forms.Label();
            this.gbInitializationType = new System.Windows.Forms.GroupBox();
            this.rbKeepPrivateKey = new System.Windows.Forms.RadioButton();
            this.rbInitializeAll = new System.Windows.Forms.RadioButton();
            this.gbFileDestination = new System.Windows.Forms.GroupBox();
            this.rbFileDestinationNo = new System.Windows.Forms.RadioButton();
            this.rbFileDestinationSDCard = new System.Windows.Forms.RadioButton();
            this.rbFileDestinationStanPat = new System.Windows.Forms.RadioButton();
            this.tbCurrentFolder = new System.Windows.Forms.TextBox();
            this.lblCurrentFolder = new System.Windows.Forms.Label();
            this.tbBackupFolder = new System.Windows.Forms.TextBox();
            this.lblBackupFolder = new System.Windows.Forms.Label();
            this.tbVBat = new System.Windows.Forms.TextBox();
            this.lblVBat = new System.Windows.Forms.Label();
            this.gbScenarioList = new System.Windows.Forms.GroupBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnEditScenariosForUpload = new System.Windows.Forms.Button();
            this.tbScenariosForUpload = new System.Windows.Forms.TextBox();
            this.rbScenariosForUpload = new System.Windows.Forms.RadioButton();
            this.rbAllScenarios = new System.Windows.Forms.RadioButton();
            this.cbWiFiEnabled = new System.Windows.Forms.CheckBox();
            this.lblStepsToNeedleMin = new System.Windows.Forms.Label();
            this.tbStepsToNeedleMin = new System.Windows.Forms.TextBox();
            this.lblStepsToNeedleMax = new System.Windows.Forms.Label();
            this.tbStepsToNeedleMax = new System.Windows.Forms.TextBox();
            this.lblADCZeroPressure = new System.Windows.Forms.Label();
            this.tbADCZeroPressure = new System.Windows.Forms.TextBox();
            this.lblADCRangePressure = new System.Windows.Forms.Label();
            this.tbADCRangePressure = new System.Windows.Forms.TextBox();
            this.lblRangePressure = new System.Windows.Forms.Label();
            this.tbRangePressure = new System.Windows.Forms.TextBox();
            this.lblZeroPressure = new System.Windows.Forms.Label();
            this.tbZeroPressure = new System.Windows.Forms.TextBox();
            this.btnLow = new System.Windows.Forms.Button();
            this.btnHigh = new System.Windows.Forms.Button();
            this.gbBHSMode = new System.Windows.Forms.GroupBox();
            this.rbBHS_AP = new System.Windows.Forms.RadioButton();
            this.rbBHS_SYNC = new System.Windows.Forms.RadioButton();
            this.rbBHS = new System.Windows.Forms.RadioButton();
            this.btnZeroPressure = new System.Windows.Forms.Button();
            this.lblADCPressureZero = new System.Windows.Forms.Label();
            this.tbADCPressureZero = new System.Windows.Forms.TextBox();
            this.btnSaveADCPressureZero = new System.Windows.Forms.Button();
            this.gbSettings.SuspendLayout();
            this.gbInitializationType.SuspendLayout();
            this.gbFileDestination.SuspendLayout();
            this.gbScenarioList.SuspendLayout();
            this.gbBHSMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnConfigure
            // 
            this.btnConfigure.Location = new System.Drawing.Point(376, 648);
            this.btnConfigure.Name = "btnConfigure";
            this.btnConfigure.Size = new System.Drawing.Size(91, 23);
            this.btnConfigure.TabIndex = 3;
            this.btnConfigure.Text = "Initialize";
            this.btnConfigure.UseVisualStyleBackColor = true;
            this.btnConfigure.Click += new System.EventHandler(this.btnConfigure_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(471, 648);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(91, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.TabStop = false;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblSerilaNumber
            // 
            this.lblSerilaNumber.AutoSize = true;
            this.lblSerilaNumber.Location = new System.Drawing.Point(9, 516);
            this.lblSerilaNumber.Name = "lblSerilaNumber";
            this.lblSerilaNumber.Size = new System.Drawing.Size(76, 13);
            this.lblSerilaNumber.TabIndex = 8;
            this.lblSerilaNumber.Text = "Serial Number:";
            // 
            // tbSerialNumber
            // 
            this.tbSerialNumber.Location = new System.Drawing.Point(12, 532);
            this.tbSerialNumber.MaxLength = 7;
            this.tbSerialNumber.Name = "tbSerialNumber";
            this.tbSerialNumber.Size = new System.Drawing.Size(127, 20);
            this.tbSerialNumber.TabIndex = 0;
            this.tbSerialNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // gbSettings
            // 
            this.gbSettings.Controls.Add(this.btnSDCard);
            this.gbSettings.Controls.Add(this.tbCustomScenarioFolder);
            this.gbSettings.Controls.Add(this.lblCustomScenarioFolder);
            this.gbSettings.Controls.Add(this.tbSDCardDrive);
            this.gbSettings.Controls.Add(this.lblSDCardDrive);
            this.gbSettings.Controls.Add(this.gbInitializationType);
            this.gbSettings.Controls.Add(this.gbFileDestination);
            this.gbSettings.Controls.Add(this.tbCurrentFolder);
            this.gbSettings.Controls.Add(this.lblCurrentFolder);
            this.gbSettings.Controls.Add(this.tbBackupFolder);
            this.gbSettings.Controls.Add(this.lblBackupFolder);
            this.gbSettings.Location = new System.Drawing.Point(12, 12);
            this.gbSettings.Name = "gbSettings";
            this.gbSettings.Size = new System.Drawing.Size(549, 358);
            this.gbSettings.TabIndex = 16;
            this.gbSettings.TabStop = false;
            this.gbSettings.Text = "Settings";
            // 
            // btnSDCard
            // 
            this.btnSDCard.Location = new System.Drawing.Point(495, 156);
            this.btnSDCard.Name = "btnSDCard";
            this.btnSDCard.Size = new System.Drawing.Size(40, 23);
            this.btnSDCard.TabIndex = 52;
            this.btnSDCard.TabStop = false;
            this.btnSDCard.Text = "New";
            this.btnSDCard.UseVisualStyleBackColor = true;
            this.btnSDCard.Click += new System.EventHandler(this.btnSDCard_Click);
            // 
            // tbCustomScenarioFolder
            // 
            this.tbCustomScenarioFolder.Location = new System.Drawing.Point(12, 41);
            this.tbCustomScenarioFolder.Name = "tbCustomScenarioFolder";
            this.tbCustomScenarioFolder.ReadOnly = true;
            this.tbCustomScenarioFolder.Size = new System.Drawing.Size(526, 20);
            this.tbCustomScenarioFolder.TabIndex = 51;
            this.tbCustomScenarioFolder.TabStop = false;
            // 
            // lblCustomScenarioFolder
            // 
            this.lblCustomScenarioFolder.AutoSize = true;
            this.lblCustomScenarioFolder.Location = new System.Drawing.Point(9, 25);
            this.lblCustomScenarioFolder.Name = "lblCustomScenarioFolder";
            this.lblCustomScenarioFolder.Size = new System.Drawing.Size(122, 13);
            this.lblCustomScenarioFolder.TabIndex = 50;
            this.lblCustomScenarioFolder.Text = "Custom Scenario Folder:";
            // 
            // tbSDCardDrive
            // 
            this.tbSDCardDrive.Location = new System.Drawing.Point(12, 158);
            this.tbSDCardDrive.Name = "tbSDCardDrive";
            this.tbSDCardDrive.ReadOnly = true;
            this.tbSDCardDrive.Size = new System.Drawing.Size(477, 20);
            this.tbSDCardDrive.TabIndex = 25;
            this.tbSDCardDrive.TabStop = false;
            // 
            // lblSDCardDrive
            // 
            this.lblSDCardDrive.AutoSize = true;
            this.lblSDCardDrive.Location = new System.Drawing.Point(9, 142);
            this.lblSDCardDrive.Name = "lblSDCardDrive";
            this.lblSDCardDrive.Size = new System.Drawing.Size(75, 13);
            this.lblSDCardDrive.TabIndex = 24;
            this.lblSDCardDrive.Text = "SD Card Path:";
            // 
            // gbInitializationType
            // 
            this.gbInitializationType.Controls.Add(this.rbKeepPrivateKey);
            this.gbInitializationType.Controls.Add(this.rbInitializeAll);
            this.gbInitializationType.Location = new System.Drawing.Point(12, 278);
            this.gbInitializationType.Name = "gbInitializationType";
            this.gbInitializationType.Size = new System.Drawing.Size(523, 65);
            this.gbInitializationType.TabIndex = 23;
            this.gbInitializationType.TabStop = false;
            this.gbInitializationType.Text = "Initialization Type";
            // 
            // rbKeepPrivateKey
            // 
            this.rbKeepPrivateKey.AutoSize = true;
            this.rbKeepPrivateKey.Location = new System.Drawing.Point(12, 42);
            this.rbKeepPrivateKey.Name = "rbKeepPrivateKey";
            this.rbKeepPrivateKey.Size = new System.Drawing.Size(107, 17);
            this.rbKeepPrivateKey.TabIndex = 1;
            this.rbKeepPrivateKey.Text = "Keep Private Key";
            this.rbKeepPrivateKey.UseVisualStyleBackColor = true;
            // 
            // rbInitializeAll
            // 
            this.rbInitializeAll.AutoSize = true;
            this.rbInitializeAll.Checked = true;
            this.rbInitializeAll.Location = new System.Drawing.Point(12, 19);
            this.rbInitializeAll.Name = "rbInitializeAll";
            this.rbInitializeAll.Size = new System.Drawing.Size(98, 17);
            this.rbInitializeAll.TabIndex = 0;
            this.rbInitializeAll.TabStop = true;
            this.rbInitializeAll.Text = "Full Initialization";
            this.rbInitializeAll.UseVisualStyleBackColor = true;
            // 
            // gbFileDestination
            // 
            this.gbFileDestination.Controls.Add(this.rbFileDestinationNo);
            this.gbFileDestination.Controls.Add(this.rbFileDestinationSDCard);
            this.gbFileDestination.Controls.Add(this.rbFileDestinationStanPat);
            this.gbFileDestination.Location = new System.Drawing.Point(12, 184);
            this.gbFileDestination.Name = "gbFileDestination";
            this.gbFileDestination.Size = new System.Drawing.Size(523, 88);
            this.gbFileDestination.TabIndex = 22;
            this.gbFileDestination.TabStop = false;
            this.gbFileDestination.Text = "Other Place To Save File";
            // 
            // rbFileDestinationNo
            // 
            this.rbFileDestinationNo.AutoSize = true;
            this.rbFileDestinationNo.Checked = true;
            this.rbFileDestinationNo.Location = new System.Drawing.Point(12, 65);
            this.rbFileDestinationNo.Name = "rbFileDestinationNo";
            this.rbFileDestinationNo.Size = new System.Drawing.Size(87, 17);
            this.rbFileDestinationNo.TabIndex = 2;
            this.rbFileDestinationNo.TabStop = true;
            this.rbFileDestinationNo.Text = "Do Not Save";
            this.rbFileDestinationNo.UseVisualStyleBackColor = true;
            // 
            // rbFileDestinationSDCard
            // 
            this.rbFileDestinationSDCard.AutoSize = true;
            this.rbFileDestinationSDCard.Location = new System.Drawing.Point(12, 42);
            this.rbFileDestinationSDCard.Name = "rbFileDestinationSDCard";
            this.rbFileDestinationSDCard.Size = new System.Drawing.Size(109, 17);
            this.rbFileDestinationSDCard.TabIndex = 1;
            this.rbFileDestinationSDCard.Text = "Save To SD Card";
            this.rbFileDestinationSDCard.UseVisualStyleBackColor = true;
            // 
            // rbFileDestinationStanPat
            // 
            this.rbFileDestinationStanPat.AutoSize = true;
            this.rbFileDestinationStanPat.Location = new System.Drawing.Point(12, 19);
            this.rbFileDestinationStanPat.Name = "rbFileDestinationStanPat";
            this.rbFileDestinationStanPat.Size = new System.Drawing.Size(14, 13);
            this.rbFileDestinationStanPat.TabIndex = 0;
            this.rbFileDestinationStanPat.UseVisualStyleBackColor = true;
            // 
            // tbCurrentFolder
            // 
            this.tbCurrentFolder.Location = new System.Drawing.Point(12, 119);
            this.tbCurrentFolder.Name = "tbCurrentFolder";
            this.tbCurrentFolder.ReadOnly = true;
            this.tbCurrentFolder.Size = new System.Drawing.Size(523, 20);
            this.tbCurrentFolder.TabIndex = 20;
            this.tbCurrentFolder.TabStop = false;
            // 
            // lblCurrentFolder
            // 
            this.lblCurrentFolder.AutoSize = true;
            this.lblCurrentFolder.Location = new System.Drawing.Point(9, 103);
            this.lblCurrentFolder.Name = "lblCurrentFolder";
            this.lblCurrentFolder.Size = new System.Drawing.Size(113, 13);
            this.lblCurrentFolder.TabIndex = 19;
            this.lblCurrentFolder.Text = "Current Device Folder:";
            // 
            // tbBackupFolder
            // 
            this.tbBackupFolder.Location = new System.Drawing.Point(12, 80);
            this.tbBackupFolder.Name = "tbBackupFolder";
            this.tbBackupFolder.ReadOnly = true;
            this.tbBackupFolder.Size = new System.Drawing.Size(526, 20);
            this.tbBackupFolder.TabIndex = 17;
            this.tbBackupFolder.TabStop = false;
            // 
            // lblBackupFolder
            // 
            this.lblBackupFolder.AutoSize = true;
            this.lblBackupFolder.Location = new System.Drawing.Point(9, 64);
            this.lblBackupFolder.Name = "lblBackupFolder";
            this.lblBackupFolder.Size = new System.Drawing.Size(79, 13);
            this.lblBackupFolder.TabIndex = 16;
            this.lblBackupFolder.Text = "Backup Folder:";
            // 
            // tbVBat
            // 
            this.tbVBat.Location = new System.Drawing.Point(12, 571);
            this.tbVBat.MaxLength = 5;
            this.tbVBat.Name = "tbVBat";
            this.tbVBat.Size = new System.Drawing.Size(127, 20);
            this.tbVBat.TabIndex = 1;
            this.tbVBat.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblVBat
            // 
            this.lblVBat.AutoSize = true;
            this.lblVBat.Location = new System.Drawing.Point(9, 555);
            this.lblVBat.Name = "lblVBat";
            this.lblVBat.Size = new System.Drawing.Size(121, 13);
            this.lblVBat.TabIndex = 18;
            this.lblVBat.Text = "Battery Voltage [x.xxx V]";
            // 
            // gbScenarioList
            // 
            this.gbScenarioList.Controls.Add(this.btnSelect);
            this.gbScenarioList.Controls.Add(this.btnEditScenariosForUpload);
            this.gbScenarioList.Controls.Add(this.tbScenariosForUpload);
            this.gbScenarioList.Controls.Add(this.rbScenariosForUpload);
            this.gbScenarioList.Controls.Add(this.rbAllScenarios);
            this.gbScenarioList.Location = new System.Drawing.Point(12, 376);
            this.gbScenarioList.Name = "gbScenarioList";
            this.gbScenarioList.Size = new System.Drawing.Size(549, 125);
            this.gbScenarioList.TabIndex = 51;
            this.gbScenarioList.TabStop = false;
            this.gbScenarioList.Text = "Scenario List";
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(440, 91);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(49, 23);
            this.btnSelect.TabIndex = 52;
            this.btnSelect.TabStop = false;
            this.btnSelect.Text = "Select";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnEditScenariosForUpload
            // 
            this.btnEditScenariosForUpload.Location = new System.Drawing.Point(495, 91);
            this.btnEditScenariosForUpload.Name = "btnEditScenariosForUpload";
            this.btnEditScenariosForUpload.Size = new System.Drawing.Size(40, 23);
            this.btnEditScenariosForUpload.TabIndex = 51;
            this.btnEditScenariosForUpload.TabStop = false;
            this.btnEditScenariosForUpload.Text = "Edit";
            this.btnEditScenariosForUpload.UseVisualStyleBackColor = true;
            this.btnEditScenariosForUpload.Click += new System.EventHandler(this.btnEditScenariosForUpload_Click);
            // 
            // tbScenariosForUpload
            // 
            this.tbScenariosForUpload.Location = new System.Drawing.Point(12, 65);
            this.tbScenariosForUpload.Name = "tbScenariosForUpload";
            this.tbScenariosForUpload.ReadOnly = true;
            this.tbScenariosForUpload.Size = new System.Drawing.Size(526, 20);
            this.tbScenariosForUpload.TabIndex = 2;
            this.tbScenariosForUpload.TabStop = false;
            // 
            // rbScenariosForUpload
            // 
            this.rbScenariosForUpload.AutoSize = true;
            this.rbScenariosForUpload.Location = new System.Drawing.Point(12, 42);
            this.rbScenariosForUpload.Name = "rbScenariosForUpload";
            this.rbScenariosForUpload.Size = new System.Drawing.Size(173, 17);
            this.rbScenariosForUpload.TabIndex = 1;
            this.rbScenariosForUpload.Text = "Upload Scenarios Listed in File:";
            this.rbScenariosForUpload.UseVisualStyleBackColor = true;
            // 
            // rbAllScenarios
            // 
            this.rbAllScenarios.AutoSize = true;
            this.rbAllScenarios.Checked = true;
            this.rbAllScenarios.Location = new System.Drawing.Point(12, 19);
            this.rbAllScenarios.Name = "rbAllScenarios";
            this.rbAllScenarios.Size = new System.Drawing.Size(123, 17);
            this.rbAllScenarios.TabIndex = 0;
            this.rbAllScenarios.TabStop = true;
            this.rbAllScenarios.Text = "Upload All Scenarios";
            this.rbAllScenarios.UseVisualStyleBackColor = true;
            // 
            // cbWiFiEnabled
            // 
            this.cbWiFiEnabled.AutoSize = true;
            this.cbWiFiEnabled.Location = new System.Drawing.Point(12, 652);
            this.cbWiFiEnabled.Name = "cbWiFiEnabled";
            this.cbWiFiEnabled.Size = new System.Drawing.Size(92, 17);
            this.cbWiFiEnabled.TabIndex = 2;
            this.cbWiFiEnabled.Text = "Wi-Fi Enabled";
            this.cbWiFiEnabled.UseVisualStyleBackColor = true;
            // 
            // lblStepsToNeedleMin
            // 
            this.lblStepsToNeedleMin.AutoSize = true;
            this.lblStepsToNeedleMin.Location = new System.Drawing.Point(142, 515);
            this.lblStepsToNeedleMin.Name = "lblStepsToNeedleMin";
            this.lblStepsToNeedleMin.Size = new System.Drawing.Size(113, 13);
            this.lblStepsToNeedleMin.TabIndex = 53;
            this.lblStepsToNeedleMin.Text = "Steps at Pressure Low";
            // 
            // tbStepsToNeedleMin
            // 
            this.tbStepsToNeedleMin.Location = new System.Drawing.Point(145, 531);
            this.tbStepsToNeedleMin.MaxLength = 4;
            this.tbStepsToNeedleMin.Name = "tbStepsToNeedleMin";
            this.tbStepsToNeedleMin.Size = new System.Drawing.Size(112, 20);
            this.tbStepsToNeedleMin.TabIndex = 52;
            this.tbStepsToNeedleMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblStepsToNeedleMax
            // 
            this.lblStepsToNeedleMax.AutoSize = true;
            this.lblStepsToNeedleMax.Location = new System.Drawing.Point(142, 554);
            this.lblStepsToNeedleMax.Name = "lblStepsToNeedleMax";
            this.lblStepsToNeedleMax.Size = new System.Drawing.Size(115, 13);
            this.lblStepsToNeedleMax.TabIndex = 55;
            this.lblStepsToNeedleMax.Text = "Steps at Pressure High";
            // 
            // tbStepsToNeedleMax
            // 
            this.tbStepsToNeedleMax.Location = new System.Drawing.Point(145, 570);
            this.tbStepsToNeedleMax.MaxLength = 4;
            this.tbStepsToNeedleMax.Name = "tbStepsToNeedleMax";
            this.tbStepsToNeedleMax.Size = new System.Drawing.Size(112, 20);
            this.tbStepsToNeedleMax.TabIndex = 54;
            this.tbStepsToNeedleMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblADCZeroPressure
            // 
            this.lblADCZeroPressure.AutoSize = true;
            this.lblADCZeroPressure.Location = new System.Drawing.Point(261, 515);
            this.lblADCZeroPressure.Name = "lblADCZeroPressure";
            this.lblADCZeroPressure.Size = new System.Drawing.Size(108, 13);
            this.lblADCZeroPressure.TabIndex = 57;
            this.lblADCZeroPressure.Text = "ADC at Pressure Low";
            // 
            // tbADCZeroPressure
            // 
            this.tbADCZeroPressure.Location = new System.Drawing.Point(264, 531);
            this.tbADCZeroPressure.MaxLength = 7;
            this.tbADCZeroPressure.Name = "tbADCZeroPressure";
            this.tbADCZeroPressure.Size = new System.Drawing.Size(105, 20);
            this.tbADCZeroPressure.TabIndex = 56;
            this.tbADCZeroPressure.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblADCRangePressure
            // 
            this.lblADCRangePressure.AutoSize = true;
            this.lblADCRangePressure.Location = new System.Drawing.Point(261, 554);
            this.lblADCRangePressure.Name = "lblADCRangePressure";
            this.lblADCRangePressure.Size = new System.Drawing.Size(110, 13);
            this.lblADCRangePressure.TabIndex = 59;
            this.lblADCRangePressure.Text = "ADC at Pressure High";
            // 
            // tbADCRangePressure
            // 
            this.tbADCRangePressure.Location = new System.Drawing.Point(264, 570);
            this.tbADCRangePressure.MaxLength = 7;
            this.tbADCRangePressure.Name = "tbADCRangePressure";
            this.tbADCRangePressure.Size = new System.Drawing.Size(107, 20);
            this.tbADCRangePressure.TabIndex = 58;
            this.tbADCRangePressure.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblRangePressure
            // 
            this.lblRangePressure.AutoSize = true;
            this.lblRangePressure.Location = new System.Drawing.Point(372, 554);
            this.lblRangePressure.Name = "lblRangePressure";
            this.lblRangePressure.Size = new System.Drawing.Size(94, 13);
            this.lblRangePressure.TabIndex = 63;
            this.lblRangePressure.Text = "Cal. Pressure High";
            // 
            // tbRangePressure
            // 
            this.tbRangePressure.Location = new System.Drawing.Point(375, 570);
            this.tbRangePressure.MaxLength = 3;
            this.tbRangePressure.Name = "tbRangePressure";
            this.tbRangePressure.Size = new System.Drawing.Size(91, 20);
            this.tbRangePressure.TabIndex = 62;
            this.tbRangePressure.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblZeroPressure
            // 
            this.lblZeroPressure.AutoSize = true;
            this.lblZeroPressure.Location = new System.Drawing.Point(372, 515);
            this.lblZeroPressure.Name = "lblZeroPressure";
            this.lblZeroPressure.Size = new System.Drawing.Size(92, 13);
            this.lblZeroPressure.TabIndex = 61;
            this.lblZeroPressure.Text = "Cal. Pressure Low";
            // 
            // tbZeroPressure
            // 
            this.tbZeroPressure.Location = new System.Drawing.Point(375, 531);
            this.tbZeroPressure.MaxLength = 3;
            this.tbZeroPressure.Name = "tbZeroPressure";
            this.tbZeroPressure.Size = new System.Drawing.Size(91, 20);
            this.tbZeroPressure.TabIndex = 60;
            this.tbZeroPressure.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // btnLow
            // 
            this.btnLow.Location = new System.Drawing.Point(470, 528);
            this.btnLow.Name = "btnLow";
            this.btnLow.Size = new System.Drawing.Size(91, 23);
            this.btnLow.TabIndex = 64;
            this.btnLow.TabStop = false;
            this.btnLow.Text = "Capture Low";
            this.btnLow.UseVisualStyleBackColor = true;
            this.btnLow.Click += new System.EventHandler(this.btnLow_Click);
            // 
            // btnHigh
            // 
            this.btnHigh.Location = new System.Drawing.Point(470, 567);
            this.btnHigh.Name = "btnHigh";
            this.btnHigh.Size = new System.Drawing.Size(91, 23);
            this.btnHigh.TabIndex = 65;
            this.btnHigh.TabStop = false;
            this.btnHigh.Text = "Capture High";
            this.btnHigh.UseVisualStyleBackColor = true;
            this.btnHigh.Click += new System.EventHandler(this.btnHigh_Click);
            // 
            // gbBHSMode
            // 
            this.gbBHSMode.Controls.Add(this.rbBHS_AP);
            this.gbBHSMode.Controls.Add(this.rbBHS_SYNC);
            this.gbBHSMode.Controls.Add(this.rbBHS);
            this.gbBHSMode.Location = new System.Drawing.Point(145, 508);
            this.gbBHSMode.Name = "gbBHSMode";
            this.gbBHSMode.Size = new System.Drawing.Size(226, 113);
            this.gbBHSMode.TabIndex = 67;
            this.gbBHSMode.TabStop = false;
            this.gbBHSMode.Text = "BHS Mode";
            this.gbBHSMode.Visible = false;
            // 
            // rbBHS_AP
            // 
            this.rbBHS_AP.AutoSize = true;
            this.rbBHS_AP.Location = new System.Drawing.Point(6, 92);
            this.rbBHS_AP.Name = "rbBHS_AP";
            this.rbBHS_AP.Size = new System.Drawing.Size(112, 17);
            this.rbBHS_AP.TabIndex = 2;
            this.rbBHS_AP.Text = "BHS Access Point";
            this.rbBHS_AP.UseVisualStyleBackColor = true;
            // 
            // rbBHS_SYNC
            // 
            this.rbBHS_SYNC.AutoSize = true;
            this.rbBHS_SYNC.Location = new System.Drawing.Point(6, 59);
            this.rbBHS_SYNC.Name = "rbBHS_SYNC";
            this.rbBHS_SYNC.Size = new System.Drawing.Size(74, 17);
            this.rbBHS_SYNC.TabIndex = 1;
            this.rbBHS_SYNC.Text = "BHS Sync";
            this.rbBHS_SYNC.UseVisualStyleBackColor = true;
            // 
            // rbBHS
            // 
            this.rbBHS.AutoSize = true;
            this.rbBHS.Checked = true;
            this.rbBHS.Location = new System.Drawing.Point(6, 27);
            this.rbBHS.Name = "rbBHS";
            this.rbBHS.Size = new System.Drawing.Size(47, 17);
            this.rbBHS.TabIndex = 0;
            this.rbBHS.TabStop = true;
            this.rbBHS.Text = "BHS";
            this.rbBHS.UseVisualStyleBackColor = true;
            // 
            // btnZeroPressure
            // 
            this.btnZeroPressure.Location = new System.Drawing.Point(470, 606);
            this.btnZeroPressure.Name = "btnZeroPressure";
            this.btnZeroPressure.Size = new System.Drawing.Size(91, 23);
            this.btnZeroPressure.TabIndex = 68;
            this.btnZeroPressure.Text = "Zero Pressure";
            this.btnZeroPressure.UseVisualStyleBackColor = true;
            this.btnZeroPressure.Click += new System.EventHandler(this.btnZeroPressure_Click);
            // 
            // lblADCPressureZero
            // 
            this.lblADCPressureZero.AutoSize = true;
            this.lblADCPressureZero.Location = new System.Drawing.Point(263, 590);
            this.lblADCPressureZero.Name = "lblADCPressureZero";
            this.lblADCPressureZero.Size = new System.Drawing.Size(110, 13);
            this.lblADCPressureZero.TabIndex = 69;
            this.lblADCPressureZero.Text = "ADC at Zero Pressure";
            // 
            // tbADCPressureZero
            // 
            this.tbADCPressureZero.Location = new System.Drawing.Point(266, 606);
            this.tbADCPressureZero.MaxLength = 7;
            this.tbADCPressureZero.Name = "tbADCPressureZero";
            this.tbADCPressureZero.Size = new System.Drawing.Size(105, 20);
            this.tbADCPressureZero.TabIndex = 70;
            this.tbADCPressureZero.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // btnSaveADCPressureZero
            // 
            this.btnSaveADCPressureZero.Location = new System.Drawing.Point(145, 648);
            this.btnSaveADCPressureZero.Name = "btnSaveADCPressureZero";
            this.btnSaveADCPressureZero.Size = new System.Drawing.Size(140, 23);
            this.btnSaveADCPressureZero.TabIndex = 71;
            this.btnSaveADCPressureZero.Text = "Save ADC Zero Pressure";
            this.btnSaveADCPressureZero.UseVisualStyleBackColor = true;
            this.btnSaveADCPressureZero.Click += new System.EventHandler(this.btnSaveADCPressureZero_Click);
            // 
            // StanPatInitForm
            // 
            this.AcceptButton = this.btnConfigure;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(574, 683);
            this.Controls.Add(this.btnSaveADCPressureZero);
            this.Controls.Add(this.lblADCPressureZero);
            this.Controls.Add(this.btnZeroPressure);
            this.Controls.Add(this.gbBHSMode);
            this.Controls.Add(this.btnHigh);
            this.Controls.Add(this.btnLow);
            this.Controls.Add(this.lblRangePressure);
            this.Controls.Add(this.tbRangePressure);
            this.Controls.Add(this.lblZeroPressure);
            this.Controls.Add(this.tbZeroPressure);
            this.Controls.Add(this.lblADCRangePressure);
            this.Controls.Add(this.tbADCRangePressure);
            this.Controls.Add(this.lblADCZeroPressure);
            this.Controls.Add(this.tbADCZeroPressure);
            this.Controls.Add(this.tbADCPressureZero);
            this.Controls.Add(this.lblStepsToNeedleMax);
            this.Controls.Add(this.tbStepsToNeedleMax);
            this.Controls.Add(this.lblStepsToNeedleMin);
            this.Controls.Add(this.tbStepsToNeedleMin);
            this.Controls.Add(this.cbWiFiEnabled);
            this.Controls.Add(this.gbScenarioList);
            this.Controls.Add(this.lblVBat);
            this.Controls.Add(this.tbVBat);
            this.Controls.Add(this.gbSettings);
            this.Controls.Add(this.tbSerialNumber);
            this.Controls.Add(this.lblSerilaNumber);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnConfigure);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StanPatInitForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.gbSettings.ResumeLayout(false);
            this.gbSettings.PerformLayout();
            this.gbInitializationType.ResumeLayout(false);
            this.gbInitializationType.PerformLayout();
            this.gbFileDestination.ResumeLayout(false);
            this.gbFileDestination.PerformLayout();
            this.gbScenarioList.ResumeLayout(false);
            this.gbScenarioList.PerformLayout();
            this.gbBHSMode.ResumeLayout(false);
            this.gbBHSMode.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Initialize runs its checks in order and stops at the first failure with a warning,
        /// leaving the dialog open. Only when all checks pass does it return OK.
        /// </summary>
        private void btnConfigure_Click(object sender, EventArgs e)
        {
            // Requires exactly 7 characters; the length test alone already rejects the empty
            // string.
            if (SerialNumber != "" && SerialNumber.Length == 7)
            {
                float f;
                // Inclusive range check: for hardware "FFFFFF" the range is 1.6 to 3.8, so "3.800"
                // passes and "3.801" fails.
                if (float.TryParse(tbVBat.Text, out f) && (f >= minAllowedBatteryVoltage) && (f <= maxAllowedBatteryVoltage))
                {
                    // Visible only for hardware "FFFFFF", so other devices skip all calibration
                    // checks.
                    if (tbStepsToNeedleMin.Visible == true)
                    {
                        short s;
                        // Steps at the low point must lie in -450 to 450 and steps at the high
                        // point in 495 to 1395.
                        if (!short.TryParse(tbStepsToNeedleMin.Text, out s) || s < minAllowedStepsToNeedleMin || s > maxAllowedStepsToNeedleMin)
                        {
                            MessageBox.Show(string.Format("Please enter a valid number between {0} and {1} for Steps to 20 mmHg ",
                                minAllowedStepsToNeedleMin, maxAllowedStepsToNeedleMin), "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                        if (!short.TryParse(tbStepsToNeedleMax.Text, out s) || s < minAllowedStepsToNeedleMax || s > maxAllowedStepsToNeedleMax)
                        {
                            MessageBox.Show(string.Format("Please enter a valid number between {0} and {1} for Steps to 300 mmHg ",
                                minAllowedStepsToNeedleMax, maxAllowedStepsToNeedleMax), "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                        // ADC values only have to parse as unsigned integers; there is no range,
                        // but negative text fails the parse.
                        uint i;
                        if (!uint.TryParse(tbADCZeroPressure.Text, out i))
                        {
                            MessageBox.Show(string.Format("Please enter a valid number for ADC Zero Pressure ",
                                 ""), "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                        if (!uint.TryParse(tbADCRangePressure.Text, out i))
                        {
                            MessageBox.Show(string.Format("Please enter a valid number for ADC Range Pressure ",
                                 ""), "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                        int l;
                        // Both calibration pressures are checked as ints against the limits set in
                        // the constructor.
                        if (!int.TryParse(tbZeroPressure.Text, out l) || l < minAllowedZeroPressure || l > maxAllowedZeroPressure)
                        {
                            MessageBox.Show(string.Format("Please enter a valid number between {0} and {1} for Zero Pressure ",
                                minAllowedZeroPressure, maxAllowedZeroPressure), "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                        if (!int.TryParse(tbRangePressure.Text, out l) || l < minAllowedRangePressure || l > maxAllowedRangePressure)
                        {
                            MessageBox.Show(string.Format("Please enter a valid number between {0} and {1} for Range Pressure ",
                                minAllowedRangePressure, maxAllowedRangePressure), "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                    }
                    // Closing with OK tells the caller to read the properties and initialize the
                    // device.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    MessageBox.Show(String.Format("Please measure battery voltage and enter a valid number between {0:0.000} and {1:0.000} for VBat",
                        minAllowedBatteryVoltage, maxAllowedBatteryVoltage), "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            else
            {
                MessageBox.Show("Please enter a serial number which has 7 characters.", "SimScope", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Duplicates the designer's DialogResult.Cancel on this button and closes explicitly.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Opens the folder browser at the current SD card path; cancelling leaves the path as it
        /// was.
        /// </summary>
        private void btnSDCard_Click(object sender, EventArgs e)
        {
            folderBrowserDialog.SelectedPath = SDCardDrive;
            DialogResult r = folderBrowserDialog.ShowDialog();
            if (r == DialogResult.OK)
            {
                SDCardDrive = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Loads the scenario list file as a collection of StethoscopeLibrary, lets the user edit
        /// it in BuySoundsForm, rewrites the file on OK and validates it. An empty or missing path
        /// throws and ends in the outer message box.
        /// </summary>
        private void btnEditScenariosForUpload_Click(object sender, EventArgs e)
        {
            BuySoundsForm b = new BuySoundsForm();
            try
            {
                using FileStream fs = new FileStream(ScenariosForUpload, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(Collection<StanPatDevice.StethoscopeLibrary>));
                Collection<StanPatDevice.StethoscopeLibrary> tempList = (Collection<StanPatDevice.StethoscopeLibrary>)serializer.Deserialize(fs);
                // Closes the read stream before the same file is reopened for writing; the default
                // FileStream sharing would otherwise refuse the second open.
                fs.Close();
                BuySoundsForm form = new BuySoundsForm(_userSettingsCollection, tempList, null);
                form.Text = string.Format("Managed scenarios found in: {0}", ScenariosForUpload);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // FileMode.Create truncates the file, so its old contents are replaced by the
                    // groups selected in the form.
                    FileStream fs2 = new FileStream(ScenariosForUpload, FileMode.Create);
                    serializer = new XmlSerializer(typeof(Collection<StanPatDevice.StethoscopeLibrary>));
                    try
                    {
                        serializer.Serialize(fs2, form.SelectedGroups.stethoscopeLibrary);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(string.Format("btnEditScenariosForUpload_Click throws exception: {0}", exc.Message), "SimScope");
                    }
                    finally
                    {
                        fs2.Close();
                    }
                    // Checks the rewritten list, reporting through a dialog with an OK button.
                    Module1.ValidateScenarioList(ScenariosForUpload, MessageBoxButtons.OK);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(string.Format("btnEditScenariosForUpload_Click throws exception: {0}", exc.Message), "SimScope");
            }
        }

        /// <summary>
        /// Lets the user choose an XML scenario list, accepts it only if it deserializes as a
        /// StethoscopeLibrary collection, then validates the current list path.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialogScenarios = new OpenFileDialog();
                openFileDialogScenarios.InitialDirectory = CustomScenarioFolder;
                openFileDialogScenarios.Filter = "xml files (*.xml)|*.xml";
                DialogResult r = openFileDialogScenarios.ShowDialog();
                if (r == DialogResult.OK)
                {
                    FileStream fs = new FileStream(openFileDialogScenarios.FileName, FileMode.Open);
                    XmlSerializer serializer = new XmlSerializer(typeof(Collection<StanPatDevice.StethoscopeLibrary>));
                    try
                    {
                        Collection<StanPatDevice.StethoscopeLibrary> tempList = (Collection<StanPatDevice.StethoscopeLibrary>)serializer.Deserialize(fs);
                        // The path is taken only after a successful parse, so an invalid file
                        // leaves the previous selection in place.
                        tbScenariosForUpload.Text = openFileDialogScenarios.FileName;
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(string.Format("File is not a valid 'Scenario List' file",
                            ""), "SimScope");
                    }
                    finally
                    {
                        fs.Close();
                    }
                    // Runs whether or not the parse succeeded, so after a failure it checks the
                    // previous path.
                    Module1.ValidateScenarioList(tbScenariosForUpload.Text, MessageBoxButtons.OK);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(string.Format("'btnSelect_Click()' in 'StanPatInitForm' throws exception: {0}", exc.Message), "SimScope");
            }
        }

        /// <summary>
        /// Captures the low calibration point from the live readings; StepsNA is narrowed to short.
        /// </summary>
        private void btnLow_Click(object sender, EventArgs e)
        {
            StepsToNeedleMin = (short)device.StepsNA;
            ADCZeroPressure = device.ADCps;
        }

        /// <summary>
        /// Captures the high calibration point from the live readings in the same way.
        /// </summary>
        private void btnHigh_Click(object sender, EventArgs e)
        {
            StepsToNeedleMax = (short)device.StepsNA;
            ADCRangePressure = device.ADCps;
        }

        /// <summary>
        /// Copies the live ADC reading into the zero-pressure field.
        /// </summary>
        private void btnZeroPressure_Click(object sender, EventArgs e)
        {
            ADCPressureZero = device.ADCps;
        }

        /// <summary>
        /// Closes with Yes and without validation, so the caller can tell this action apart from
        /// Initialize (OK) and Close (Cancel).
        /// </summary>
        private void btnSaveADCPressureZero_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }
        #endregion
    }
}
