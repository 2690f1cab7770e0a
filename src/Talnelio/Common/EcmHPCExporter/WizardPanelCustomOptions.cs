/*
 * Provides the wizard page where the user enters connection credentials, a server time zone, which
 * data to export and daily auto-pause times. Settings are prefilled either from options passed to
 * the constructor or from HCPOptions.xml in the user's local application data folder, with the
 * stored password decrypted. IsValid checks the credentials and writes the current settings back
 * to that file, with the password encrypted or left out. GetExportParams turns the controls into a
 * CustomOptions and also copies the pause settings into the shared Options object, which
 * SetExportParams and LoadCustomOptions later read back into the pickers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.EcmHCPExporter;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.Common.EcmHPCExporter
{
    public class WizardPanelCustomOptions : CustomOptionsWizardPanel
    {
        public WizardPanelCustomOptions(HCPExporter exporter, CustomOptions options)
        {
            InitializeComponent();

            // Zones are listed by base UTC offset, smallest first, and the first one is
            // preselected so a TimeZoneInfo is chosen even if no saved setting applies.
            comboBoxTimeZones.Items.AddRange(TimeZoneInfo.GetSystemTimeZones().OrderBy(tz => tz.BaseUtcOffset).ToArray());
            comboBoxTimeZones.SelectedItem = comboBoxTimeZones.Items[0];
            // A null options argument means saved settings are read from disk; otherwise the given
            // options are applied and the file is not read.
            if (options == null)
            {
                LoadCustomOptions();
            }
            else
                SetExportParams(options);
        }

        /// <summary>
        /// Any failure, such as an unreadable file or an unknown zone id, is logged and leaves the
        /// controls with whatever was set before the error.
        /// </summary>
        private void LoadCustomOptions()
        {
            try
            {
                XmlSerializer reader = new XmlSerializer(typeof(CustomOptions));
                // IsValid builds the same folder and file name; the two must stay in step, or
                // settings that are saved will not be found when loading.
                string appLocalDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName);
                string myPath = Path.Combine(appLocalDataFolder, "HCPOptions.xml");
                if (File.Exists(myPath))
                {
                    
                    CustomOptions outOptions;
                    using (FileStream file = new FileStream(myPath, FileMode.Open))
                    {
                        outOptions = (CustomOptions) reader.Deserialize(file);
                        // The file holds the password in the form IsValid wrote, encrypted, so it
                        // is decrypted before use.
                        outOptions = (CustomOptions)outOptions.GetPasswordDecryptedCustomOptions();
                        file.Close();
                    }
                    textBoxNamespaceUrl.Text = outOptions.NamespaceUrl;
                    textBoxUsername.Text = outOptions.Username;
                    checkBoxRememberPass.Checked = outOptions.RememberPassword;
                    checkBoxExportACL.Checked = outOptions.ExportACL;
                    checkBoxExportVersions.Checked = outOptions.ExportVersions;
                    checkBoxExportCustomMetadata.Checked = outOptions.ExportCustomMetadata;
                    checkBoxFilterVersions.Checked = outOptions.FilterVersions;
                    // The password box stays empty unless the user chose to remember the password.
                    if (outOptions.RememberPassword)
                    {
                        textBoxPassword.Text = outOptions.Password;
                    }
                    // Files saved without a zone fall back to the machine's local zone.
                    if (String.IsNullOrEmpty(outOptions.TimeZoneInfoId))
                    {
                        outOptions.TimeZoneInfoId = TimeZoneInfo.Local.Id;
                    }
                    SetTimeZoneInfo(outOptions.TimeZoneInfoId);
                }
                else
                {
                    SetTimeZoneInfo(TimeZoneInfo.Local.Id);
                }

                // The auto-pause values come from the shared Options, not from the file.
                pauseTimePicker.Text = Options.OptionExporterOptionPause;
                ResumeTimePicker.Text = Options.OptionExporterOptionResume;
                chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
            }
            catch (Exception ex)
            {
                Log.WriteLine(this, "Failed loading HCP CustomOptions", ex);
            }
        }

        /// <summary>
        /// Releases the designer components, such as the tooltip, before the base panel disposes
        /// the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region implementation

        public override void Start()
        {

        }

        private void ShowWarning(string message)
        {
            MessageBoxManager.Instance.Show(this, message, "HCP Exporter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Rejects a blank or whitespace-only username or password and focuses the first offending
        /// box. Once both are present it returns true even if saving fails, because a save error is
        /// only logged and does not block the wizard.
        /// </summary>
        public override bool IsValid()
        {
            if (textBoxUsername.Text.Trim().Length == 0)
            {
                ShowWarning("You must enter a username");
                textBoxUsername.Focus();
                return false;
            }

            if (textBoxPassword.Text.Trim().Length == 0)
            {
                ShowWarning("You must enter a password");
                textBoxPassword.Focus();
                return false;
            }

            try
            {
                // GetExportParams also pushes the pause settings into Options as a side effect.
                CustomOptions outOptions = (CustomOptions)GetExportParams();
                if (!checkBoxRememberPass.Checked)
                {
                    // With Remember Password off, the password is cleared before saving, so the
                    // file keeps no password and a later load leaves the box empty.
                    outOptions.Password = null;
                }
                XmlSerializer writer = new XmlSerializer(typeof(CustomOptions));
                object passwordEncryptedCustomOptions = outOptions.GetPasswordEncryptedCustomOptions();

                string appLocalDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Branding.Branding.CompanyName);
                string myPath = Path.Combine(appLocalDataFolder, "HCPOptions.xml");
                // The folder has to be created the first time, when the company folder does not
                // yet exist.
                if (!Directory.Exists(Path.GetDirectoryName(myPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(myPath));
                }
                // FileMode.Create replaces any earlier file, so each save holds only the latest
                // settings.
                using (FileStream file = new FileStream(myPath, FileMode.Create))
                {
                    writer.Serialize(file, passwordEncryptedCustomOptions);
                    file.Flush();
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(this, "Failed saving HCP CustomOptions", ex);
            }

            return true;
        }

        /// <summary>
        /// Builds a new CustomOptions from the current control values; the password stays in plain
        /// text here and is encrypted only when IsValid saves. SelectedItem is expected to be a
        /// TimeZoneInfo, which the constructor's preselection provides.
        /// </summary>
        public override object GetExportParams()
        {
            CustomOptions outOptions = new CustomOptions
                {
                    Username = textBoxUsername.Text,
                    Password = textBoxPassword.Text,
                    NamespaceUrl = textBoxNamespaceUrl.Text,
                    RememberPassword = checkBoxRememberPass.Checked,
                    ExportACL = checkBoxExportACL.Checked,
                    ExportVersions = checkBoxExportVersions.Checked,
                    ExportCustomMetadata = checkBoxExportCustomMetadata.Checked,
                    FilterVersions = checkBoxFilterVersions.Checked,
                    TimeZoneInfoId = (comboBoxTimeZones.SelectedItem as TimeZoneInfo).Id,
                };

            // Writes the pause and resume text (HH:mm) and the auto-pause flag into the shared
            // Options, so merely reading the parameters changes those settings.
            Options.OptionExporterOptionPause = pauseTimePicker.Text;
            Options.OptionExporterOptionResume = ResumeTimePicker.Text;
            Options.OptionExportOptionUseAutoPauseAndResume = chkUseAutoPause.Checked;
            return outOptions;
        }

        /// <summary>
        /// Ignores anything that is not a CustomOptions. Unlike LoadCustomOptions, it fills in the
        /// password whatever RememberPassword says, and it ends by syncing the pickers' enabled
        /// state.
        /// </summary>
        public override sealed void SetExportParams(object options)
        {
            var opt = options as CustomOptions;

            if (opt == null)
            {
                return;
            }

            textBoxUsername.Text = opt.Username;

            textBoxPassword.Text = opt.Password;

            textBoxNamespaceUrl.Text = opt.NamespaceUrl;

            checkBoxRememberPass.Checked = opt.RememberPassword;

            checkBoxExportACL.Checked = opt.ExportACL;

            checkBoxExportVersions.Checked = opt.ExportVersions;

            checkBoxExportCustomMetadata.Checked = opt.ExportCustomMetadata;

            checkBoxFilterVersions.Checked = opt.FilterVersions;

            // TimeZoneInfoId must be "UTC" or a known system zone id; otherwise
            // FindSystemTimeZoneById throws from here.
            SetTimeZoneInfo(opt.TimeZoneInfoId);

            pauseTimePicker.Text = Options.OptionExporterOptionPause;
            ResumeTimePicker.Text = Options.OptionExporterOptionResume;
            chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
            CheckAndUnchecked();
        }

        /// <summary>
        /// Selects the combo item by its display text, since the items are TimeZoneInfo objects
        /// shown by their DisplayName. The id "UTC" maps to a fixed label instead of a lookup.
        /// FindString matches the first item whose text starts with the given string and returns -1
        /// when none does, which clears the selection.
        /// </summary>
        private void SetTimeZoneInfo(string timeZoneInfoId)
        {
            if (timeZoneInfoId == "UTC")
            {
                comboBoxTimeZones.SelectedIndex = comboBoxTimeZones.FindString("(UTC) Coordinated Universal Time");
            }
            else
            {
                var info = TimeZoneInfo.FindSystemTimeZoneById(timeZoneInfoId);
                comboBoxTimeZones.SelectedIndex = comboBoxTimeZones.FindString(info.DisplayName);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Designer-created controls for the three tab pages: connection fields, export checkboxes
        /// and auto-pause settings.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageConnection;
        private CheckBox checkBoxRememberPass;
        private Label labelPassword;
        private Label labelUsername;
        private TextBox textBoxPassword;
        private TextBox textBoxUsername;
        private TabControl tabControl;
        private Label labelNamespaceurl;
        private TextBox textBoxNamespaceUrl;
        private TabPage tabPageGeneral;
        private GroupBox groupBoxForExportOptions;
        private CheckBox checkBoxExportVersions;
        private CheckBox checkBoxExportCustomMetadata;
        private CheckBox checkBoxExportACL;
        private ComboBox comboBoxTimeZones;
        private Label lblServerTimeZone;
        private CheckBox checkBoxFilterVersions;
        private GroupBox groupBox1;
        private TabPage tabPage1;
        private GroupBox groupBox5;
        private Label label10;
        private Label label11;
        private DateTimePicker ResumeTimePicker;
        private Label label12;
        private DateTimePicker pauseTimePicker;
        private Label label13;
        private CheckBox chkUseAutoPause;
        private ToolTip toolTip1;

        /// <summary>
        /// Lays out three tabs, Connection, General and Actions, and hooks chkUseAutoPause's
        /// CheckedChanged so the time pickers' enabled state follows the box. The pickers use the
        /// custom format HH:mm with up-down spinners, so their Text is a 24-hour time.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tabPageConnection = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelNamespaceurl = new System.Windows.Forms.Label();
            this.comboBoxTimeZones = new System.Windows.Forms.ComboBox();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.lblServerTimeZone = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.textBoxNamespaceUrl = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.checkBoxRememberPass = new System.Windows.Forms.CheckBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.groupBoxForExportOptions = new System.Windows.Forms.GroupBox();
            this.checkBoxFilterVersions = new System.Windows.Forms.CheckBox();
            this.checkBoxExportVersions = new System.Windows.Forms.CheckBox();
            this.checkBoxExportCustomMetadata = new System.Windows.Forms.CheckBox();
            this.checkBoxExportACL = new System.Windows.Forms.CheckBox();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.ResumeTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label12 = new System.Windows.Forms.Label();
            this.pauseTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label13 = new System.Windows.Forms.Label();
            this.chkUseAutoPause = new System.Windows.Forms.CheckBox();
            this.tabPageConnection.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.groupBoxForExportOptions.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            this.tabPageConnection.Controls.Add(this.groupBox1);
            this.tabPageConnection.Location = new System.Drawing.Point(4, 22);
            this.tabPageConnection.Name = "tabPageConnection";
            this.tabPageConnection.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageConnection.Size = new System.Drawing.Size(480, 199);
            this.tabPageConnection.TabIndex = 0;
            this.tabPageConnection.Text = "Connection";
            this.tabPageConnection.UseVisualStyleBackColor = true;
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.labelNamespaceurl);
            this.groupBox1.Controls.Add(this.comboBoxTimeZones);
            this.groupBox1.Controls.Add(this.textBoxUsername);
            this.groupBox1.Controls.Add(this.lblServerTimeZone);
            this.groupBox1.Controls.Add(this.textBoxPassword);
            this.groupBox1.Controls.Add(this.labelUsername);
            this.groupBox1.Controls.Add(this.textBoxNamespaceUrl);
            this.groupBox1.Controls.Add(this.labelPassword);
            this.groupBox1.Controls.Add(this.checkBoxRememberPass);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(474, 193);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Credential";
            this.labelNamespaceurl.AutoSize = true;
            this.labelNamespaceurl.Location = new System.Drawing.Point(6, 16);
            this.labelNamespaceurl.Name = "labelNamespaceurl";
            this.labelNamespaceurl.Size = new System.Drawing.Size(83, 13);
            this.labelNamespaceurl.TabIndex = 1;
            this.labelNamespaceurl.Text = "Namespace Url:";
            this.comboBoxTimeZones.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTimeZones.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTimeZones.FormattingEnabled = true;
            this.comboBoxTimeZones.Location = new System.Drawing.Point(95, 91);
            this.comboBoxTimeZones.Name = "comboBoxTimeZones";
            this.comboBoxTimeZones.Size = new System.Drawing.Size(307, 21);
            this.comboBoxTimeZones.TabIndex = 1;
            this.textBoxUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxUsername.Location = new System.Drawing.Point(95, 39);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(309, 20);
            this.textBoxUsername.TabIndex = 4;
            this.lblServerTimeZone.AutoSize = true;
            this.lblServerTimeZone.Location = new System.Drawing.Point(6, 94);
            this.lblServerTimeZone.Name = "lblServerTimeZone";
            this.lblServerTimeZone.Size = new System.Drawing.Size(61, 13);
            this.lblServerTimeZone.TabIndex = 0;
            this.lblServerTimeZone.Text = "Time Zone:";
            this.textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPassword.Location = new System.Drawing.Point(95, 65);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(309, 20);
            this.textBoxPassword.TabIndex = 6;
            this.labelUsername.AutoSize = true;
            this.labelUsername.Location = new System.Drawing.Point(6, 42);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(58, 13);
            this.labelUsername.TabIndex = 3;
            this.labelUsername.Text = "Username:";
            this.textBoxNamespaceUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxNamespaceUrl.Location = new System.Drawing.Point(95, 13);
            this.textBoxNamespaceUrl.Name = "textBoxNamespaceUrl";
            this.textBoxNamespaceUrl.Size = new System.Drawing.Size(309, 20);
            this.textBoxNamespaceUrl.TabIndex = 2;
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(6, 68);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 5;
            this.labelPassword.Text = "Password:";
            this.checkBoxRememberPass.AutoSize = true;
            this.checkBoxRememberPass.Location = new System.Drawing.Point(95, 133);
            this.checkBoxRememberPass.Name = "checkBoxRememberPass";
            this.checkBoxRememberPass.Size = new System.Drawing.Size(126, 17);
            this.checkBoxRememberPass.TabIndex = 7;
            this.checkBoxRememberPass.Text = "Remember Password";
            this.checkBoxRememberPass.UseVisualStyleBackColor = true;
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabPageConnection);
            this.tabControl.Controls.Add(this.tabPageGeneral);
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Location = new System.Drawing.Point(3, 3);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(488, 225);
            this.tabControl.TabIndex = 0;
            this.tabPageGeneral.Controls.Add(this.groupBoxForExportOptions);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(480, 199);
            this.tabPageGeneral.TabIndex = 1;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxFilterVersions);
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportVersions);
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportCustomMetadata);
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportACL);
            this.groupBoxForExportOptions.Location = new System.Drawing.Point(6, 6);
            this.groupBoxForExportOptions.Name = "groupBoxForExportOptions";
            this.groupBoxForExportOptions.Size = new System.Drawing.Size(470, 124);
            this.groupBoxForExportOptions.TabIndex = 11;
            this.groupBoxForExportOptions.TabStop = false;
            this.groupBoxForExportOptions.Text = "Export Options";
            this.checkBoxFilterVersions.AutoSize = true;
            this.checkBoxFilterVersions.Location = new System.Drawing.Point(16, 63);
            this.checkBoxFilterVersions.Name = "checkBoxFilterVersions";
            this.checkBoxFilterVersions.Size = new System.Drawing.Size(86, 17);
            this.checkBoxFilterVersions.TabIndex = 14;
            this.checkBoxFilterVersions.Text = "Filter Version";
            this.checkBoxFilterVersions.UseVisualStyleBackColor = true;
            this.checkBoxExportVersions.AutoSize = true;
            this.checkBoxExportVersions.Location = new System.Drawing.Point(16, 42);
            this.checkBoxExportVersions.Name = "checkBoxExportVersions";
            this.checkBoxExportVersions.Size = new System.Drawing.Size(99, 17);
            this.checkBoxExportVersions.TabIndex = 12;
            this.checkBoxExportVersions.Text = "Export Versions";
            this.checkBoxExportVersions.UseVisualStyleBackColor = true;
            this.checkBoxExportCustomMetadata.AutoSize = true;
            this.checkBoxExportCustomMetadata.Location = new System.Drawing.Point(16, 86);
            this.checkBoxExportCustomMetadata.Name = "checkBoxExportCustomMetadata";
            this.checkBoxExportCustomMetadata.Size = new System.Drawing.Size(142, 17);
            this.checkBoxExportCustomMetadata.TabIndex = 13;
            this.checkBoxExportCustomMetadata.Text = "Export Custom Metadata";
            this.checkBoxExportCustomMetadata.UseVisualStyleBackColor = true;
            this.checkBoxExportACL.AutoSize = true;
            this.checkBoxExportACL.Location = new System.Drawing.Point(16, 19);
            this.checkBoxExportACL.Name = "checkBoxExportACL";
            this.checkBoxExportACL.Size = new System.Drawing.Size(97, 17);
            this.checkBoxExportACL.TabIndex = 11;
            this.checkBoxExportACL.Text = "Export Security";
            this.checkBoxExportACL.UseVisualStyleBackColor = true;
            this.tabPage1.Controls.Add(this.groupBox5);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(480, 199);
            this.tabPage1.TabIndex = 2;
            this.tabPage1.Text = "Actions";
            this.tabPage1.UseVisualStyleBackColor = true;
            this.groupBox5.Controls.Add(this.label10);
            this.groupBox5.Controls.Add(this.label11);
            this.groupBox5.Controls.Add(this.ResumeTimePicker);
            this.groupBox5.Controls.Add(this.label12);
            this.groupBox5.Controls.Add(this.pauseTimePicker);
            this.groupBox5.Controls.Add(this.label13);
            this.groupBox5.Controls.Add(this.chkUseAutoPause);
            this.groupBox5.Location = new System.Drawing.Point(1, -2);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(473, 114);
            this.groupBox5.TabIndex = 10;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Auto Pause";
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(272, 63);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(112, 13);
            this.label10.TabIndex = 6;
            this.label10.Text = "(24 Hour Time Format)";
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(272, 37);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(112, 13);
            this.label11.TabIndex = 6;
            this.label11.Text = "(24 Hour Time Format)";
            this.ResumeTimePicker.CustomFormat = "HH:mm";
            this.ResumeTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ResumeTimePicker.Location = new System.Drawing.Point(194, 59);
            this.ResumeTimePicker.Name = "ResumeTimePicker";
            this.ResumeTimePicker.ShowUpDown = true;
            this.ResumeTimePicker.Size = new System.Drawing.Size(69, 20);
            this.ResumeTimePicker.TabIndex = 5;
            this.ResumeTimePicker.Value = new System.DateTime(2023, 2, 21, 17, 0, 0, 0);
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(30, 62);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(142, 13);
            this.label12.TabIndex = 4;
            this.label12.Text = "Resume export everyday at :";
            this.pauseTimePicker.CustomFormat = "HH:mm";
            this.pauseTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.pauseTimePicker.Location = new System.Drawing.Point(194, 34);
            this.pauseTimePicker.Name = "pauseTimePicker";
            this.pauseTimePicker.ShowUpDown = true;
            this.pauseTimePicker.Size = new System.Drawing.Size(69, 20);
            this.pauseTimePicker.TabIndex = 4;
            this.pauseTimePicker.Value = new System.DateTime(2022, 4, 12, 10, 0, 0, 0);
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(30, 39);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(133, 13);
            this.label13.TabIndex = 3;
            this.label13.Text = "Pause export everyday at :";
            this.chkUseAutoPause.AutoSize = true;
            this.chkUseAutoPause.Checked = true;
            this.chkUseAutoPause.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUseAutoPause.Location = new System.Drawing.Point(8, 19);
            this.chkUseAutoPause.Name = "chkUseAutoPause";
            this.chkUseAutoPause.Size = new System.Drawing.Size(103, 17);
            this.chkUseAutoPause.TabIndex = 0;
            this.chkUseAutoPause.Text = "Use Auto Pause";
            this.chkUseAutoPause.UseVisualStyleBackColor = true;
            this.chkUseAutoPause.CheckedChanged += new System.EventHandler(this.chkUseAutoPause_CheckedChanged);
            this.ClientSize = new System.Drawing.Size(486, 229);
            this.Controls.Add(this.tabControl);
            this.Name = "WizardPanelCustomOptions";
            this.tabPageConnection.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.groupBoxForExportOptions.ResumeLayout(false);
            this.groupBoxForExportOptions.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Fires on user clicks and also when code changes Checked, as SetExportParams and
        /// LoadCustomOptions do.
        /// </summary>
        private void chkUseAutoPause_CheckedChanged(object sender, EventArgs e)
        {
            CheckAndUnchecked();
        }

        /// <summary>
        /// Enables both pickers and then disables them again when auto pause is off, so they can be
        /// edited only while the box is checked.
        /// </summary>
        private void CheckAndUnchecked()
        {
            pauseTimePicker.Enabled = true;
            ResumeTimePicker.Enabled = true;
            if (!chkUseAutoPause.Checked)
            {
                pauseTimePicker.Enabled = false;
                ResumeTimePicker.Enabled = false;
            }
        }
    }
}
