/*
 * A WinForms user control that edits the advanced transmit and low-power fields of an
 * RFiTelitCommSettings object, plus a show-initialization-progress flag. The constructor builds
 * the controls, binds the two combo boxes to key/caption lists and loads the values of a new
 * settings object. SetData copies a settings object into the controls, clamping each value into
 * the control's range, and GetData writes the controls back. Assigning EnumLBT or EnumLPMode
 * rebinds a combo box to a caller-supplied list, falling back to the built-in list when given
 * null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Evrivik.Classes;
using Enum = Evrivik.Classes.Enum;

namespace Evrivik.Controls {
    public class RFiTelitCommSettingsAdvancedControl : System.Windows.Forms.UserControl {
        /// <summary>
        /// Keys must stay in ascending order, because SetValidValue(ComboBox) treats the first key
        /// as the minimum and the last key as the maximum.
        /// </summary>
        private static readonly List<KeyValuePair<int, string>> LBTs = new List<KeyValuePair<int, string>> (
            new KeyValuePair<int, string>[] {
                new KeyValuePair<int, string>(0, "0 - Off"), 
                new KeyValuePair<int, string>(1, "1 - High sensitivity (>-90dBm)"), 
                new KeyValuePair<int, string>(2, "2 - Medium sensitivity (>-80dBm)"), 
                new KeyValuePair<int, string>(3, "3 - Low sensitivity (>-70dBm)")
            }
        );
        private static readonly List<KeyValuePair<int, string>> LPModes = new List<KeyValuePair<int, string>>(
            new KeyValuePair<int, string>[] {
                new KeyValuePair<int, string>(0, "0 - nothing"),
                new KeyValuePair<int, string>(1, "1 - on demand (DTR)"),
                new KeyValuePair<int, string>(5, "5 - cyclic wake on radio (WOR+DTR)"),
                new KeyValuePair<int, string>(13, "13 - cyclic wake on radio (WOR+DTR EVRIVIK)"),
            }
        );

        /// <summary>
        /// Null means the combo box uses the built-in LBTs list.
        /// </summary>
        private Enum enumLBT;
        private Enum enumLPMode;

        #region Designer

        private IContainer components;
        private GroupBox groupboxTX;
        private CheckBox checkboxRandomTime;
        private NumericUpDown numericTimeout;
        private ComboBox comboboxLBT;
        private NumericUpDown numericRetries;
        private Label labelTimeout;
        private Label labelLBT;
        private Label labelRetries;
        private GroupBox groupboxLP;
        private ComboBox comboboxLPMode;
        private Label labelWORTxDelay;
        private Label labelPLShort;
        private Label labelPLLong;
        private Label labelWORDuration;
        private Label labelWORPeriod;
        private Label labelLPMode;
        private NumericUpDown numericWORTxDelay;
        private NumericUpDown numericPLShort;
        private NumericUpDown numericPLLong;
        private NumericUpDown numericWORDuration;
        private NumericUpDown numericWORPeriod;
        private Label labelWORTxDelayMSec;
        private Label labelWORDurationMSec;
        private Label labelWORPeriodMSec;
        private Label labelTXTimeoutMSec;
        private CheckBox checkboxShowInitializationProgress;
        #endregion

        public RFiTelitCommSettingsAdvancedControl () {
            InitializeComponent();
            // The combo boxes are bound before SetData runs, because SetValidValue(ComboBox) casts
            // DataSource to a list and indexes it.
            SetEnum(comboboxLBT, LBTs);
            SetEnum(comboboxLPMode, LPModes);
            SetData(new RFiTelitCommSettings());
        }

        /// <summary>
        /// Clamps into [Minimum, Maximum] so that out-of-range stored values do not throw. Example:
        /// WORPeriod 50 against the designer minimum of 100 becomes 100.
        /// </summary>
        private void SetValidValue(NumericUpDown numeric, decimal value) {
            numeric.Value = Math.Min(numeric.Maximum, Math.Max(numeric.Minimum, value));
        }

        /// <summary>
        /// Clamps only to the first and last keys of the bound list, so gaps between keys are not
        /// filled. Example: LPMode 20 with the built-in list becomes 13, and -1 becomes 0.
        /// </summary>
        private void SetValidValue(ComboBox combobox, int value) {
            List<KeyValuePair<int, string>> list = (List<KeyValuePair<int, string>>) combobox.DataSource;
            
            combobox.SelectedValue = Math.Min(list [list.Count - 1].Key, Math.Max(list [0].Key, value));
        }

        /// <summary>
        /// A null settings object leaves every control unchanged.
        /// </summary>
        public virtual void SetData (RFiTelitCommSettings settings) {
            if (settings != null) {
                SetValidValue(numericRetries, settings.TXNumRetries);
                // Any non-zero TXRndTime checks the box, and GetData writes it back as 1.
                checkboxRandomTime.Checked = (settings.TXRndTime != 0);
                SetValidValue(comboboxLBT, settings.TXLBT);
                SetValidValue(numericTimeout, settings.TXTimeout);

                SetValidValue(comboboxLPMode, settings.LPMode);
                SetValidValue(numericWORPeriod, settings.WORPeriod);
                SetValidValue(numericWORDuration, settings.WORDuration);
                SetValidValue(numericPLLong, settings.PLLong);
                SetValidValue(numericPLShort, settings.PLShort);
                SetValidValue(numericWORTxDelay, settings.WORTxDelay);

                checkboxShowInitializationProgress.Checked = settings.ShowInitializationProgress;
            }
        }

        /// <summary>
        /// The settings object must not be null, because it is written without a check.
        /// Convert.ToInt32 turns a null SelectedValue into 0.
        /// </summary>
        public virtual void GetData (RFiTelitCommSettings settings) {
            settings.TXNumRetries = Convert.ToInt32(numericRetries.Value);
            settings.TXRndTime = (checkboxRandomTime.Checked ? 1 : 0);
            settings.TXLBT = Convert.ToInt32(comboboxLBT.SelectedValue);
            settings.TXTimeout = Convert.ToInt32(numericTimeout.Value);

            settings.LPMode = Convert.ToInt32(comboboxLPMode.SelectedValue);
            settings.WORPeriod = Convert.ToInt32(numericWORPeriod.Value);
            settings.WORDuration = Convert.ToInt32(numericWORDuration.Value);
            settings.PLLong = Convert.ToInt32(numericPLLong.Value);
            settings.PLShort = Convert.ToInt32(numericPLShort.Value);
            settings.WORTxDelay = Convert.ToInt32(numericWORTxDelay.Value);

            settings.ShowInitializationProgress = checkboxShowInitializationProgress.Checked;
        }

        /// <summary>
        /// The value and display members are set before DataSource, so the items bind to Key and
        /// Value. The drop-down width is then sized to the new captions.
        /// </summary>
        private void SetEnum(ComboBox combobox, List<KeyValuePair<int, string>> enumerator) {
            combobox.ValueMember = "Key";
            combobox.DisplayMember = "Value";
            combobox.DataSource = enumerator;
            combobox.DropDownWidth = Utils.ComboBox.GetMinDropDownWidth(combobox);
        }

        /// <summary>
        /// Maps each EnumValue to a (Value, Caption) pair in enumeration order. That order decides
        /// which keys SetValidValue(ComboBox) treats as the bounds.
        /// </summary>
        private List<KeyValuePair<int, string>> CreateEnum (Enum enumerator, List<KeyValuePair<int, string>> defaultValue) {
            if (enumerator == null) {
                return defaultValue;
            }
            else {
                List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();

                foreach (EnumValue item in enumerator.Values) {
                    list.Add(new KeyValuePair<int,string>(item.Value, item.Caption));
                }
                return list;
            }
        }

        public Enum EnumLBT {
            get { return enumLBT; }
            // Rebinding replaces the list, and this setter does not restore the previous
            // selection. Call SetData afterwards to reapply a stored value.
            set { enumLBT = value; SetEnum(comboboxLBT, CreateEnum(enumLBT, LBTs)); }
        }

        public Enum EnumLPMode {
            get { return enumLPMode; }
            set { enumLPMode = value; SetEnum(comboboxLPMode, CreateEnum(enumLPMode, LPModes)); }
        }

        /// <summary>
        /// Disposes the designer component container when disposing explicitly, then defers to the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and applies their layout from resources. It also sets the numeric
        /// ranges SetValidValue clamps against: timeout from 2, retries 0–255, WOR period
        /// 100–65535, WOR duration 1–255, the long PL field 4–65535 and the short one 0–255.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RFiTelitCommSettingsAdvancedControl));
            this.groupboxTX = new System.Windows.Forms.GroupBox();
            this.labelTXTimeoutMSec = new System.Windows.Forms.Label();
            this.checkboxRandomTime = new System.Windows.Forms.CheckBox();
            this.numericTimeout = new System.Windows.Forms.NumericUpDown();
            this.comboboxLBT = new System.Windows.Forms.ComboBox();
            this.numericRetries = new System.Windows.Forms.NumericUpDown();
            this.labelTimeout = new System.Windows.Forms.Label();
            this.labelLBT = new System.Windows.Forms.Label();
            this.labelRetries = new System.Windows.Forms.Label();
            this.groupboxLP = new System.Windows.Forms.GroupBox();
            this.labelWORTxDelayMSec = new System.Windows.Forms.Label();
            this.labelWORDurationMSec = new System.Windows.Forms.Label();
            this.labelWORPeriodMSec = new System.Windows.Forms.Label();
            this.numericPLShort = new System.Windows.Forms.NumericUpDown();
            this.numericPLLong = new System.Windows.Forms.NumericUpDown();
            this.numericWORDuration = new System.Windows.Forms.NumericUpDown();
            this.numericWORPeriod = new System.Windows.Forms.NumericUpDown();
            this.numericWORTxDelay = new System.Windows.Forms.NumericUpDown();
            this.comboboxLPMode = new System.Windows.Forms.ComboBox();
            this.labelWORTxDelay = new System.Windows.Forms.Label();
            this.labelPLShort = new System.Windows.Forms.Label();
            this.labelPLLong = new System.Windows.Forms.Label();
            this.labelWORDuration = new System.Windows.Forms.Label();
            this.labelWORPeriod = new System.Windows.Forms.Label();
            this.labelLPMode = new System.Windows.Forms.Label();
            this.checkboxShowInitializationProgress = new System.Windows.Forms.CheckBox();
            this.groupboxTX.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericRetries)).BeginInit();
            this.groupboxLP.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericPLShort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPLLong)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWORDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWORPeriod)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWORTxDelay)).BeginInit();
            this.SuspendLayout();
            // 
            // groupboxTX
            // 
            this.groupboxTX.Controls.Add(this.labelTXTimeoutMSec);
            this.groupboxTX.Controls.Add(this.checkboxRandomTime);
            this.groupboxTX.Controls.Add(this.numericTimeout);
            this.groupboxTX.Controls.Add(this.comboboxLBT);
            this.groupboxTX.Controls.Add(this.numericRetries);
            this.groupboxTX.Controls.Add(this.labelTimeout);
            this.groupboxTX.Controls.Add(this.labelLBT);
            this.groupboxTX.Controls.Add(this.labelRetries);
            resources.ApplyResources(this.groupboxTX, "groupboxTX");
            this.groupboxTX.Name = "groupboxTX";
            this.groupboxTX.TabStop = false;
            // 
            // labelTXTimeoutMSec
            // 
            resources.ApplyResources(this.labelTXTimeoutMSec, "labelTXTimeoutMSec");
            this.labelTXTimeoutMSec.Name = "labelTXTimeoutMSec";
            // 
            // checkboxRandomTime
            // 
            resources.ApplyResources(this.checkboxRandomTime, "checkboxRandomTime");
            this.checkboxRandomTime.Name = "checkboxRandomTime";
            this.checkboxRandomTime.UseVisualStyleBackColor = true;
            // 
            // numericTimeout
            // 
            resources.ApplyResources(this.numericTimeout, "numericTimeout");
            this.numericTimeout.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numericTimeout.Name = "numericTimeout";
            this.numericTimeout.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // comboboxLBT
            // 
            this.comboboxLBT.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboboxLBT.FormattingEnabled = true;
            resources.ApplyResources(this.comboboxLBT, "comboboxLBT");
            this.comboboxLBT.Name = "comboboxLBT";
            // 
            // numericRetries
            // 
            resources.ApplyResources(this.numericRetries, "numericRetries");
            this.numericRetries.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericRetries.Name = "numericRetries";
            // 
            // labelTimeout
            // 
            resources.ApplyResources(this.labelTimeout, "labelTimeout");
            this.labelTimeout.Name = "labelTimeout";
            // 
            // labelLBT
            // 
            resources.ApplyResources(this.labelLBT, "labelLBT");
            this.labelLBT.Name = "labelLBT";
            // 
            // labelRetries
            // 
            resources.ApplyResources(this.labelRetries, "labelRetries");
            this.labelRetries.Name = "labelRetries";
            // 
            // groupboxLP
            // 
            this.groupboxLP.Controls.Add(this.labelWORTxDelayMSec);
            this.groupboxLP.Controls.Add(this.labelWORDurationMSec);
            this.groupboxLP.Controls.Add(this.labelWORPeriodMSec);
            this.groupboxLP.Controls.Add(this.numericPLShort);
            this.groupboxLP.Controls.Add(this.numericPLLong);
            this.groupboxLP.Controls.Add(this.numericWORDuration);
            this.groupboxLP.Controls.Add(this.numericWORPeriod);
            this.groupboxLP.Controls.Add(this.numericWORTxDelay);
            this.groupboxLP.Controls.Add(this.comboboxLPMode);
            this.groupboxLP.Controls.Add(this.labelWORTxDelay);
            this.groupboxLP.Controls.Add(this.labelPLShort);
            this.groupboxLP.Controls.Add(this.labelPLLong);
            this.groupboxLP.Controls.Add(this.labelWORDuration);
            this.groupboxLP.Controls.Add(this.labelWORPeriod);
            this.groupboxLP.Controls.Add(this.labelLPMode);
            resources.ApplyResources(this.groupboxLP, "groupboxLP");
            this.groupboxLP.Name = "groupboxLP";
            this.groupboxLP.TabStop = false;
            // 
            // labelWORTxDelayMSec
            // 
            resources.ApplyResources(this.labelWORTxDelayMSec, "labelWORTxDelayMSec");
            this.labelWORTxDelayMSec.Name = "labelWORTxDelayMSec";
            // 
            // labelWORDurationMSec
            // 
            resources.ApplyResources(this.labelWORDurationMSec, "labelWORDurationMSec");
            this.labelWORDurationMSec.Name = "labelWORDurationMSec";
            // 
            // labelWORPeriodMSec
            // 
            resources.ApplyResources(this.labelWORPeriodMSec, "labelWORPeriodMSec");
            this.labelWORPeriodMSec.Name = "labelWORPeriodMSec";
            // 
            // numericPLShort
            // 
            resources.ApplyResources(this.numericPLShort, "numericPLShort");
            this.numericPLShort.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericPLShort.Name = "numericPLShort";
            // 
            // numericPLLong
            // 
            resources.ApplyResources(this.numericPLLong, "numericPLLong");
            this.numericPLLong.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericPLLong.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericPLLong.Name = "numericPLLong";
            this.numericPLLong.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            // 
            // numericWORDuration
            // 
            resources.ApplyResources(this.numericWORDuration, "numericWORDuration");
            this.numericWORDuration.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericWORDuration.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericWORDuration.Name = "numericWORDuration";
            this.numericWORDuration.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numericWORPeriod
            // 
            resources.ApplyResources(this.numericWORPeriod, "numericWORPeriod");
            this.numericWORPeriod.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericWORPeriod.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numericWORPeriod.Name = "numericWORPeriod";
            this.numericWORPeriod.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // numericWORTxDelay
            // 
            resources.ApplyResources(this.numericWORTxDelay, "numericWORTxDelay");
            this.numericWORTxDelay.Name = "numericWORTxDelay";
            // 
            // comboboxLPMode
            // 
            this.comboboxLPMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboboxLPMode.FormattingEnabled = true;
            resources.ApplyResources(this.comboboxLPMode, "comboboxLPMode");
            this.comboboxLPMode.Name = "comboboxLPMode";
            // 
            // labelWORTxDelay
            // 
            resources.ApplyResources(this.labelWORTxDelay, "labelWORTxDelay");
            this.labelWORTxDelay.Name = "labelWORTxDelay";
            // 
            // labelPLShort
            // 
            resources.ApplyResources(this.labelPLShort, "labelPLShort");
            this.labelPLShort.Name = "labelPLShort";
            // 
            // labelPLLong
            // 
            resources.ApplyResources(this.labelPLLong, "labelPLLong");
            this.labelPLLong.Name = "labelPLLong";
            // 
            // labelWORDuration
            // 
            resources.ApplyResources(this.labelWORDuration, "labelWORDuration");
            this.labelWORDuration.Name = "labelWORDuration";
            // 
            // labelWORPeriod
            // 
            resources.ApplyResources(this.labelWORPeriod, "labelWORPeriod");
            this.labelWORPeriod.Name = "labelWORPeriod";
            // 
            // labelLPMode
            // 
            resources.ApplyResources(this.labelLPMode, "labelLPMode");
            this.labelLPMode.Name = "labelLPMode";
            // 
            // checkboxShowInitializationProgress
            // 
            resources.ApplyResources(this.checkboxShowInitializationProgress, "checkboxShowInitializationProgress");
            this.checkboxShowInitializationProgress.Name = "checkboxShowInitializationProgress";
            this.checkboxShowInitializationProgress.UseVisualStyleBackColor = true;
            // 
            // RFiTelitCommSettingsAdvancedControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkboxShowInitializationProgress);
            this.Controls.Add(this.groupboxLP);
            this.Controls.Add(this.groupboxTX);
            this.Name = "RFiTelitCommSettingsAdvancedControl";
            this.groupboxTX.ResumeLayout(false);
            this.groupboxTX.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericRetries)).EndInit();
            this.groupboxLP.ResumeLayout(false);
            this.groupboxLP.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericPLShort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPLLong)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWORDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWORPeriod)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWORTxDelay)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
