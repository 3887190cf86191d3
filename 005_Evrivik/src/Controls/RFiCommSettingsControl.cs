/*
 * User control for editing an RFiCommSettings object: logical address, channel, power level, power
 * amplifier, speed and promiscuous mode. The constructor binds four drop-downs to static key/label
 * lists, using each pair's Key as the value and its text as the label, then loads defaults through
 * SetData(null). SetData copies a settings object into the controls, clamping the address, channel
 * and power level into range. GetData writes the controls back, and the physical address always
 * equals the logical one. Changing the power level or the amplifier recomputes the read-only
 * output power box in dBm and milliwatts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Evrivik.Classes;

namespace Evrivik.Controls
{
    public class RFiCommSettingsControl : UserControl
    {
        public RFiCommSettingsControl()
        {
            InitializeComponent();

            this.comboboxChannel.ValueMember    = "Key";
            this.comboboxChannel.DisplayMember  = "Value";
            this.comboboxChannel.DataSource     = Channels;

            this.comboboxPowerLevel.ValueMember    = "Key";
            this.comboboxPowerLevel.DisplayMember  = "Value";
            this.comboboxPowerLevel.DataSource     = PowerLevels;

            this.comboboxPowerAmplifier.ValueMember    = "Key";
            this.comboboxPowerAmplifier.DisplayMember  = "Value";
            this.comboboxPowerAmplifier.DataSource     = PowerAmplifiers;

            this.comboboxSpeed.ValueMember      = "Key";
            this.comboboxSpeed.DisplayMember    = "Value";
            this.comboboxSpeed.DataSource       = Speeds;

            // SetData selects items by value, which needs ValueMember and the bound lists, so it
            // must come after the bindings above.
            this.SetData(null);
        }

        public virtual void SetData(RFiCommSettings settings)
        {
            if (settings != null)
            {
                // An address of 70000 becomes 65535, the spinner's Maximum; NumericUpDown.Value
                // throws on values outside Minimum..Maximum.
                this.numericLogicalAddress.Value    = Math.Min(this.numericLogicalAddress.Maximum, Math.Max(this.numericLogicalAddress.Minimum, settings.LogicalAddress));
                // Channel and power level are clamped to the first and last keys of their lists,
                // so channel 9 selects 7 and -2 selects 0.
                this.comboboxChannel.SelectedValue  = Math.Min(MaxChannel, Math.Max(MinChannel, settings.Channel));
                this.comboboxPowerLevel.SelectedValue   = Math.Min(MaxPowerLevel, Math.Max(MinPowerLevel, settings.PowerLevel));
                // The amplifier flag and speed are passed through as they are; the speed list only
                // has keys 4 and 7.
                this.comboboxPowerAmplifier.SelectedValue   = settings.PowerAmplifierOn;
                this.comboboxSpeed.SelectedValue            = settings.Speed;
                this.checkboxPromiscuousMode.Checked        = settings.PromiscuousMode;
            }
            else
            {
                // Defaults are the lowest address, channel 0, power level 0, amplifier off, speed
                // key 4 (the first speed entry) and promiscuous mode off.
                this.numericLogicalAddress.Value        = numericLogicalAddress.Minimum;
                this.comboboxChannel.SelectedValue      = MinChannel;
                this.comboboxPowerLevel.SelectedValue   = MinPowerLevel;
                this.comboboxPowerAmplifier.SelectedValue   = false;
                this.comboboxSpeed.SelectedValue        = 4;
                this.checkboxPromiscuousMode.Checked    = false;
            }
        }

        public virtual void GetData(RFiCommSettings settings)
        {
            // A null settings object is ignored and nothing is written.
            if (settings != null)
            {
                settings.LogicalAddress     = Convert.ToUInt32(this.numericLogicalAddress.Value);
                // The physical address is not edited separately: it takes the logical address,
                // matching the read-only box filled by numericLogicalAddress_ValueChanged.
                settings.PhysicalAddress    = settings.LogicalAddress;

                // SelectedValue holds the Key of the chosen pair, so Convert turns it back into
                // the int or bool stored in the lists.
                settings.Channel            = Convert.ToInt32(this.comboboxChannel.SelectedValue);
                settings.PowerLevel         = Convert.ToInt32(this.comboboxPowerLevel.SelectedValue);
                settings.PowerAmplifierOn   = Convert.ToBoolean(this.comboboxPowerAmplifier.SelectedValue);
                settings.Speed              = Convert.ToInt32(this.comboboxSpeed.SelectedValue);
                settings.PromiscuousMode    = this.checkboxPromiscuousMode.Checked;
            }
        }

        /// <summary>
        /// Keys are channel numbers in ascending order. MinChannel and MaxChannel take the first
        /// and last entries, so the list must stay sorted.
        /// </summary>
        private static readonly List<KeyValuePair<Int32, String>> Channels = new List<KeyValuePair<Int32, String>>(new KeyValuePair<Int32, String>[]
        {
            new KeyValuePair<Int32, String>(0, "0 (868.3 MHz)"),
            new KeyValuePair<Int32, String>(1, "1 (868.5 MHz)"),
            new KeyValuePair<Int32, String>(2, "2 (868.7 MHz)"),
            new KeyValuePair<Int32, String>(3, "3 (868.9 MHz)"),
            new KeyValuePair<Int32, String>(4, "4 (869.1 MHz)"),
            new KeyValuePair<Int32, String>(5, "5 (869.3 MHz)"),
            new KeyValuePair<Int32, String>(6, "6 (869.5 MHz)"),
            new KeyValuePair<Int32, String>(7, "7 (869.7 MHz)"),
        });
        /// <summary>
        /// Static fields initialise in textual order, so these must stay below the list they read,
        /// or type initialisation would fail on a null list.
        /// </summary>
        private static readonly Int32 MinChannel = Channels[0].Key;
        private static readonly Int32 MaxChannel = Channels[Channels.Count - 1].Key;

        private static readonly List<KeyValuePair<Int32, String>> PowerLevels = new List<KeyValuePair<Int32, String>>(new KeyValuePair<Int32, String>[]
        {
            new KeyValuePair<Int32, String>(0, "0 (-30 dBm)"),
            new KeyValuePair<Int32, String>(1, "1 (-20 dBm)"),
            new KeyValuePair<Int32, String>(2, "2 (-15 dBm)"),
            new KeyValuePair<Int32, String>(3, "3 (-10 dBm)"),
            new KeyValuePair<Int32, String>(4, "4 ( -5 dBm)"),
            new KeyValuePair<Int32, String>(5, "5 (  0 dBm)"),
            new KeyValuePair<Int32, String>(6, "6 ( +5 dBm)"),
            new KeyValuePair<Int32, String>(7, "7 ( +7 dBm)"),
            new KeyValuePair<Int32, String>(8, "8 (+10 dBm)"),
        });
        /// <summary>
        /// The same ordering rule as for MinChannel and MaxChannel applies here.
        /// </summary>
        private static readonly Int32 MinPowerLevel = PowerLevels[0].Key;
        private static readonly Int32 MaxPowerLevel = PowerLevels[PowerLevels.Count - 1].Key;

        private static readonly List<KeyValuePair<Boolean, String>> PowerAmplifiers = new List<KeyValuePair<Boolean, String>>(new KeyValuePair<Boolean, String>[]
        {
            new KeyValuePair<Boolean, String>(false, "  0 dBm"),
            new KeyValuePair<Boolean, String>(true, "+17 dBm"),
        });

        /// <summary>
        /// Indexed by the power-level drop-down's SelectedIndex, not by key, so its order must
        /// follow PowerLevels entry for entry.
        /// </summary>
        private static readonly List<KeyValuePair<Int32, Int32>> PowerLevelToDBM = new List<KeyValuePair<Int32, Int32>>(new KeyValuePair<Int32, Int32>[]
        {
            new KeyValuePair<Int32, Int32>(0, -30),
            new KeyValuePair<Int32, Int32>(1, -20),
            new KeyValuePair<Int32, Int32>(2, -15),
            new KeyValuePair<Int32, Int32>(3, -10),
            new KeyValuePair<Int32, Int32>(4, -5),
            new KeyValuePair<Int32, Int32>(5, 0),
            new KeyValuePair<Int32, Int32>(6, 5),
            new KeyValuePair<Int32, Int32>(7, 7),
            new KeyValuePair<Int32, Int32>(8, 10),
        });

        /// <summary>
        /// Indexed by the amplifier drop-down's SelectedIndex, so its order must follow
        /// PowerAmplifiers.
        /// </summary>
        private static readonly List<KeyValuePair<Boolean, Int32>> PowerAmplifierToDBM = new List<KeyValuePair<Boolean, Int32>>(new KeyValuePair<Boolean, Int32>[]
        {
            new KeyValuePair<Boolean, Int32>(false, 0),
            new KeyValuePair<Boolean, Int32>(true, 17),
        });

        private static readonly List<KeyValuePair<Int32, String>> Speeds = new List<KeyValuePair<Int32, String>>(new KeyValuePair<Int32, String>[]
        {
            new KeyValuePair<Int32, String>(4, "4800 Bd"),
            new KeyValuePair<Int32, String>(7, "38400 Bd"),
        });

        #region Form Events

        private void numericLogicalAddress_ValueChanged(Object sender, EventArgs e)
        {
            try
            {
                // Mirrors the logical address into the read-only physical address box; if
                // formatting throws, the box is cleared.
                this.textboxPhysicalAddress.Text = this.numericLogicalAddress.Value.ToString();
            }
            catch
            {
                this.textboxPhysicalAddress.Text = String.Empty;
            }
        }

        /// <summary>
        /// Also wired to the amplifier drop-down's SelectedIndexChanged, so either selection
        /// refreshes the output power.
        /// </summary>
        private void comboboxPowerLevel_SelectedIndexChanged(Object sender, EventArgs e)
        {
            this.UpdatePowerOut();
        }

        #endregion

        #region Internals

        private void UpdatePowerOut()
        {
            Int32 powerLevelIndex = this.comboboxPowerLevel.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, as while a list is being bound; the
            // box then keeps its last text.
            if (powerLevelIndex < 0 || powerLevelIndex >= PowerLevelToDBM.Count)
            {
                return;
            }

            Int32 powerAmplifierIndex = this.comboboxPowerAmplifier.SelectedIndex;
            if (powerAmplifierIndex < 0 || powerAmplifierIndex >= PowerAmplifierToDBM.Count)
            {
                return;
            }

            // Level 5 (0 dBm) with the amplifier on (+17) gives 17 dBm, and 10^(17/10) shows as
            // "17 dBm (50.119 mW)". Level 0 with the amplifier off gives -30 dBm, shown as 0.001
            // mW.
            Int32 dBm = PowerLevelToDBM[powerLevelIndex].Value + PowerAmplifierToDBM[powerAmplifierIndex].Value;
            // Dividing by 10.0 keeps the exponent fractional; integer division would turn -5 dBm
            // into 10^0, which is 1 mW.
            Double mW = Math.Pow(10.0, dBm / 10.0);

            this.textboxPowerOut.Text = String.Format("{0} dBm ({1:0.###} mW)", dBm, mW);
        }

        #endregion

        #region Designer support code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RFiCommSettingsControl));
            this.labelPhysicalAddress = new System.Windows.Forms.Label();
            this.labelLogicalAddress = new System.Windows.Forms.Label();
            this.labelChannel = new System.Windows.Forms.Label();
            this.labelPowerLevel = new System.Windows.Forms.Label();
            this.numericLogicalAddress = new System.Windows.Forms.NumericUpDown();
            this.textboxPhysicalAddress = new System.Windows.Forms.TextBox();
            this.checkboxPromiscuousMode = new System.Windows.Forms.CheckBox();
            this.comboboxChannel = new System.Windows.Forms.ComboBox();
            this.comboboxPowerAmplifier = new System.Windows.Forms.ComboBox();
            this.labelPowerAmplifier = new System.Windows.Forms.Label();
            this.comboboxPowerLevel = new System.Windows.Forms.ComboBox();
            this.labelPowerOut = new System.Windows.Forms.Label();
            this.textboxPowerOut = new System.Windows.Forms.TextBox();
            this.labelSpeed = new System.Windows.Forms.Label();
            this.comboboxSpeed = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericLogicalAddress)).BeginInit();
            this.SuspendLayout();
            //
            // labelPhysicalAddress
            //
            resources.ApplyResources(this.labelPhysicalAddress, "labelPhysicalAddress");
            this.labelPhysicalAddress.Name = "labelPhysicalAddress";
            //
            // labelLogicalAddress
            //
            resources.ApplyResources(this.labelLogicalAddress, "labelLogicalAddress");
            this.labelLogicalAddress.Name = "labelLogicalAddress";
            //
            // labelChannel
            //
            resources.ApplyResources(this.labelChannel, "labelChannel");
            this.labelChannel.Name = "labelChannel";
            //
            // labelPowerLevel
            //
            resources.ApplyResources(this.labelPowerLevel, "labelPowerLevel");
            this.labelPowerLevel.Name = "labelPowerLevel";
            //
            // numericLogicalAddress
            //
            resources.ApplyResources(this.numericLogicalAddress, "numericLogicalAddress");
            this.numericLogicalAddress.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericLogicalAddress.Name = "numericLogicalAddress";
            this.numericLogicalAddress.ValueChanged += new System.EventHandler(this.numericLogicalAddress_ValueChanged);
            //
            // textboxPhysicalAddress
            //
            resources.ApplyResources(this.textboxPhysicalAddress, "textboxPhysicalAddress");
            this.textboxPhysicalAddress.Name = "textboxPhysicalAddress";
            this.textboxPhysicalAddress.ReadOnly = true;
            //
            // checkboxPromiscuousMode
            //
            resources.ApplyResources(this.checkboxPromiscuousMode, "checkboxPromiscuousMode");
            this.checkboxPromiscuousMode.Name = "checkboxPromiscuousMode";
            this.checkboxPromiscuousMode.UseVisualStyleBackColor = true;
            //
            // comboboxChannel
            //
            this.comboboxChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboboxChannel.FormattingEnabled = true;
            resources.ApplyResources(this.comboboxChannel, "comboboxChannel");
            this.comboboxChannel.Name = "comboboxChannel";
            //
            // comboboxPowerAmplifier
            //
            this.comboboxPowerAmplifier.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboboxPowerAmplifier.FormattingEnabled = true;
            resources.ApplyResources(this.comboboxPowerAmplifier, "comboboxPowerAmplifier");
            this.comboboxPowerAmplifier.Name = "comboboxPowerAmplifier";
            this.comboboxPowerAmplifier.SelectedIndexChanged += new System.EventHandler(this.comboboxPowerLevel_SelectedIndexChanged);
            //
            // labelPowerAmplifier
            //
            resources.ApplyResources(this.labelPowerAmplifier, "labelPowerAmplifier");
            this.labelPowerAmplifier.Name = "labelPowerAmplifier";
            //
            // comboboxPowerLevel
            //
            this.comboboxPowerLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboboxPowerLevel.FormattingEnabled = true;
            resources.ApplyResources(this.comboboxPowerLevel, "comboboxPowerLevel");
            this.comboboxPowerLevel.Name = "comboboxPowerLevel";
            this.comboboxPowerLevel.SelectedIndexChanged += new System.EventHandler(this.comboboxPowerLevel_SelectedIndexChanged);
            //
            // labelPowerOut
            //
            resources.ApplyResources(this.labelPowerOut, "labelPowerOut");
            this.labelPowerOut.Name = "labelPowerOut";
            //
            // textboxPowerOut
            //
            resources.ApplyResources(this.textboxPowerOut, "textboxPowerOut");
            this.textboxPowerOut.Name = "textboxPowerOut";
            this.textboxPowerOut.ReadOnly = true;
            //
            // labelSpeed
            //
            resources.ApplyResources(this.labelSpeed, "labelSpeed");
            this.labelSpeed.Name = "labelSpeed";
            //
            // comboboxSpeed
            //
            this.comboboxSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboboxSpeed.FormattingEnabled = true;
            resources.ApplyResources(this.comboboxSpeed, "comboboxSpeed");
            this.comboboxSpeed.Name = "comboboxSpeed";
            //
            // RFiCommSettingsControl
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.comboboxSpeed);
            this.Controls.Add(this.labelSpeed);
            this.Controls.Add(this.textboxPowerOut);
            this.Controls.Add(this.labelPowerOut);
            this.Controls.Add(this.comboboxPowerLevel);
            this.Controls.Add(this.labelPowerAmplifier);
            this.Controls.Add(this.comboboxPowerAmplifier);
            this.Controls.Add(this.comboboxChannel);
            this.Controls.Add(this.checkboxPromiscuousMode);
            this.Controls.Add(this.textboxPhysicalAddress);
            this.Controls.Add(this.numericLogicalAddress);
            this.Controls.Add(this.labelPowerLevel);
            this.Controls.Add(this.labelChannel);
            this.Controls.Add(this.labelLogicalAddress);
            this.Controls.Add(this.labelPhysicalAddress);
            this.Name = "RFiCommSettingsControl";
            ((System.ComponentModel.ISupportInitialize)(this.numericLogicalAddress)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelPhysicalAddress;
        private System.Windows.Forms.Label labelLogicalAddress;
        private System.Windows.Forms.Label labelChannel;
        private System.Windows.Forms.Label labelPowerLevel;
        private System.Windows.Forms.NumericUpDown numericLogicalAddress;
        private System.Windows.Forms.TextBox textboxPhysicalAddress;
        private System.Windows.Forms.CheckBox checkboxPromiscuousMode;
        private System.Windows.Forms.ComboBox comboboxChannel;
        private System.Windows.Forms.ComboBox comboboxPowerAmplifier;
        private System.Windows.Forms.Label labelPowerAmplifier;
        private System.Windows.Forms.ComboBox comboboxPowerLevel;
        private System.Windows.Forms.Label labelPowerOut;
        private System.Windows.Forms.TextBox textboxPowerOut;
        private System.Windows.Forms.Label labelSpeed;
        private System.Windows.Forms.ComboBox comboboxSpeed;

        #endregion
    }
}
