/*
 * Edits a real-time clock setup packet in a fixed dialog. SetData copies a packet's values into
 * the controls, and GetData writes the controls back into a packet, so the form keeps no packet of
 * its own between those calls. A time-zone list, built once and shared by every instance, backs
 * the zone combo box. The three checkable group boxes decide which changes GetData flags in the
 * packet. They start unchecked, and SetData does not change them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Protocols;

namespace K2config {
    public class RTCSetupForm : Form {
        /// <summary>
        /// Pairs a zone key with its label, where the key is the offset counted in quarter hours.
        /// </summary>
        private static readonly List<KeyValuePair<sbyte,string>> MTimeZones;

        static RTCSetupForm() {
            MTimeZones=new List<KeyValuePair<sbyte,string>>();
            var timeOffset=TimeSpan.FromHours(-12);
            var finTimeOffset=TimeSpan.FromHours(12);
            var timeOffsetStep=TimeSpan.FromMinutes(15);
            // Runs inclusively from -12:00 to +12:00, which gives 97 entries with keys -48 to 48.
            // For +5:30, 330/15 gives key 22 and the label "+5:30". A zero offset gets a space in
            // place of a sign.
            while(timeOffset<=finTimeOffset) {
                var timeZone=(sbyte)(timeOffset.TotalMinutes/timeOffsetStep.TotalMinutes);
                var timeOffsetDisplay=string.Format("{0}{1}:{2}",timeOffset<TimeSpan.Zero?'-':timeOffset>TimeSpan.Zero?'+':' ',Math.Abs(timeOffset.Hours),Math.Abs(timeOffset.Minutes));
                MTimeZones.Add(new KeyValuePair<sbyte,string>(timeZone,timeOffsetDisplay));
                timeOffset=timeOffset.Add(timeOffsetStep);
            }
        }

        public RTCSetupForm() {
            InitializeComponent();
            // These are set before DataSource so that SelectedValue maps to the sbyte key and the
            // list shows the label.
            comboboxTimeZone.ValueMember="Key";
            comboboxTimeZone.DisplayMember="Value";
            comboboxTimeZone.DataSource=MTimeZones;
        }

        public void SetData(Packet_RTCSetup Packet) {
            if(Packet==null)
                return;
            pickerDate.Value=Packet.DateTime.Date;
            // pickerTime displays only a time, so it takes the full DateTime and GetData later
            // reads back just its TimeOfDay.
            pickerTime.Value=Packet.DateTime;
            comboboxTimeZone.SelectedValue=Packet.TimeZone;
            checkboxActualDateTime.Checked=Packet.UseActualDateTime;
            checkboxDaylightSavingTime.Checked=Packet.IsDaylightSavingTime;
            checkboxAllowSwitchingBetweenTimes.Checked=Packet.IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled;
            checkboxAllowSynchronization.Checked=Packet.IsSynchronizationFromConfigurationEnabled;
            checkboxAllowTimeZone.Checked=Packet.IsTimeZoneFromConfigurationEnabled;
        }

        public void GetData(Packet_RTCSetup Packet) {
            if(Packet==null)
                return;
            // Joins the date part of one picker with the time of day of the other into a single
            // DateTime.
            Packet.DateTime=pickerDate.Value.Date.Add(pickerTime.Value.TimeOfDay);
            // A key that SetData found no match for leaves no zone selected; the packet keeps its own.
            if(comboboxTimeZone.SelectedValue!=null)
                Packet.TimeZone=(sbyte)comboboxTimeZone.SelectedValue;
            Packet.IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled=checkboxAllowSwitchingBetweenTimes.Checked;
            Packet.IsDaylightSavingTime=checkboxDaylightSavingTime.Checked;
            Packet.IsSynchronizationFromConfigurationEnabled=checkboxAllowSynchronization.Checked;
            Packet.IsTimeZoneFromConfigurationEnabled=checkboxAllowTimeZone.Checked;
            // Both switch flags are false while the DST group is unchecked. When that group is
            // checked, the selected radio button sets exactly one of them.
            Packet.SwitchToStandardTime=groupboxDST.Checked && radiobuttonSwitchToST.Checked;
            Packet.SwitchToDaylightSavingTime=groupboxDST.Checked && radiobuttonSwitchToDST.Checked;
            Packet.ChangeTimeZone=groupboxTimeZone.Checked;
            Packet.ChangeDateTime=groupboxDateTime.Checked;
            Packet.UseActualDateTime=checkboxActualDateTime.Checked;
        }

        /// <summary>
        /// This also handles the date-time group's CheckedChanged. As a result, the date and time
        /// pickers are editable only while that group is checked and the actual-time box is not.
        /// </summary>
        private void checkboxActualDateTime_CheckedChanged(object sender,EventArgs e) {
            labelDateTime.Enabled=groupboxDateTime.Checked && !checkboxActualDateTime.Checked;
            pickerDate.Enabled=groupboxDateTime.Checked && !checkboxActualDateTime.Checked;
            pickerTime.Enabled=groupboxDateTime.Checked && !checkboxActualDateTime.Checked;
        }

        protected override void Dispose(bool disposing) {
            if(disposing && (components!=null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and captions come from the form's resources. OK and Cancel carry a DialogResult
        /// and are the form's Accept and Cancel buttons, so Enter and Esc close the dialog with
        /// that result.
        /// </summary>
        private void InitializeComponent() {
            var resources=new ComponentResourceManager(typeof(RTCSetupForm));
            groupboxDateTime=new UIToolbox.CheckGroupBox();
            checkboxAllowSwitchingBetweenTimes=new CheckBox();
            checkboxDaylightSavingTime=new CheckBox();
            pickerTime=new DateTimePicker();
            pickerDate=new DateTimePicker();
            labelDateTime=new Label();
            checkboxActualDateTime=new CheckBox();
            groupboxTimeZone=new UIToolbox.CheckGroupBox();
            comboboxTimeZone=new ComboBox();
            labelTimeZone=new Label();
            groupboxConfiguration=new GroupBox();
            checkboxAllowTimeZone=new CheckBox();
            checkboxAllowSynchronization=new CheckBox();
            groupboxDST=new UIToolbox.CheckGroupBox();
            radiobuttonSwitchToDST=new RadioButton();
            radiobuttonSwitchToST=new RadioButton();
            buttonCancel=new Button();
            buttonOK=new Button();
            groupboxDateTime.SuspendLayout();
            groupboxTimeZone.SuspendLayout();
            groupboxConfiguration.SuspendLayout();
            groupboxDST.SuspendLayout();
            SuspendLayout();
            // groupboxDateTime
            groupboxDateTime.Checked=false;
            groupboxDateTime.CheckState=CheckState.Unchecked;
            groupboxDateTime.Controls.Add(checkboxAllowSwitchingBetweenTimes);
            groupboxDateTime.Controls.Add(checkboxDaylightSavingTime);
            groupboxDateTime.Controls.Add(pickerTime);
            groupboxDateTime.Controls.Add(pickerDate);
            groupboxDateTime.Controls.Add(labelDateTime);
            groupboxDateTime.Controls.Add(checkboxActualDateTime);
            resources.ApplyResources(groupboxDateTime,"groupboxDateTime");
            groupboxDateTime.Name="groupboxDateTime";
            groupboxDateTime.TabStop=false;
            groupboxDateTime.CheckedChanged+=new EventHandler(checkboxActualDateTime_CheckedChanged);
            // checkboxAllowSwitchingBetweenTimes
            resources.ApplyResources(checkboxAllowSwitchingBetweenTimes,"checkboxAllowSwitchingBetweenTimes");
            checkboxAllowSwitchingBetweenTimes.Name="checkboxAllowSwitchingBetweenTimes";
            checkboxAllowSwitchingBetweenTimes.UseVisualStyleBackColor=true;
            // checkboxDaylightSavingTime
            resources.ApplyResources(checkboxDaylightSavingTime,"checkboxDaylightSavingTime");
            checkboxDaylightSavingTime.Name="checkboxDaylightSavingTime";
            checkboxDaylightSavingTime.UseVisualStyleBackColor=true;
            // pickerTime
            pickerTime.Format=DateTimePickerFormat.Time;
            resources.ApplyResources(pickerTime,"pickerTime");
            pickerTime.Name="pickerTime";
            pickerTime.ShowUpDown=true;
            // pickerDate
            resources.ApplyResources(pickerDate,"pickerDate");
            pickerDate.Name="pickerDate";
            // labelDateTime
            resources.ApplyResources(labelDateTime,"labelDateTime");
            labelDateTime.Name="labelDateTime";
            // checkboxActualDateTime
            resources.ApplyResources(checkboxActualDateTime,"checkboxActualDateTime");
            checkboxActualDateTime.Name="checkboxActualDateTime";
            checkboxActualDateTime.UseVisualStyleBackColor=true;
            checkboxActualDateTime.CheckedChanged+=new EventHandler(checkboxActualDateTime_CheckedChanged);
            // groupboxTimeZone
            groupboxTimeZone.Checked=false;
            groupboxTimeZone.CheckState=CheckState.Unchecked;
            groupboxTimeZone.Controls.Add(comboboxTimeZone);
            groupboxTimeZone.Controls.Add(labelTimeZone);
            resources.ApplyResources(groupboxTimeZone,"groupboxTimeZone");
            groupboxTimeZone.Name="groupboxTimeZone";
            groupboxTimeZone.TabStop=false;
            // comboboxTimeZone
            comboboxTimeZone.DropDownStyle=ComboBoxStyle.DropDownList;
            comboboxTimeZone.FormattingEnabled=true;
            resources.ApplyResources(comboboxTimeZone,"comboboxTimeZone");
            comboboxTimeZone.Name="comboboxTimeZone";
            // labelTimeZone
            resources.ApplyResources(labelTimeZone,"labelTimeZone");
            labelTimeZone.Name="labelTimeZone";
            // groupboxConfiguration
            groupboxConfiguration.Controls.Add(checkboxAllowTimeZone);
            groupboxConfiguration.Controls.Add(checkboxAllowSynchronization);
            resources.ApplyResources(groupboxConfiguration,"groupboxConfiguration");
            groupboxConfiguration.Name="groupboxConfiguration";
            groupboxConfiguration.TabStop=false;
            // checkboxAllowTimeZone
            resources.ApplyResources(checkboxAllowTimeZone,"checkboxAllowTimeZone");
            checkboxAllowTimeZone.Name="checkboxAllowTimeZone";
            checkboxAllowTimeZone.UseVisualStyleBackColor=true;
            // checkboxAllowSynchronization
            resources.ApplyResources(checkboxAllowSynchronization,"checkboxAllowSynchronization");
            checkboxAllowSynchronization.Name="checkboxAllowSynchronization";
            checkboxAllowSynchronization.UseVisualStyleBackColor=true;
            // groupboxDST
            groupboxDST.Checked=false;
            groupboxDST.CheckState=CheckState.Unchecked;
            groupboxDST.Controls.Add(radiobuttonSwitchToDST);
            groupboxDST.Controls.Add(radiobuttonSwitchToST);
            resources.ApplyResources(groupboxDST,"groupboxDST");
            groupboxDST.Name="groupboxDST";
            groupboxDST.TabStop=false;
            // radiobuttonSwitchToDST
            resources.ApplyResources(radiobuttonSwitchToDST,"radiobuttonSwitchToDST");
            radiobuttonSwitchToDST.Name="radiobuttonSwitchToDST";
            radiobuttonSwitchToDST.TabStop=true;
            radiobuttonSwitchToDST.UseVisualStyleBackColor=true;
            // radiobuttonSwitchToST
            resources.ApplyResources(radiobuttonSwitchToST,"radiobuttonSwitchToST");
            radiobuttonSwitchToST.Name="radiobuttonSwitchToST";
            radiobuttonSwitchToST.TabStop=true;
            radiobuttonSwitchToST.UseVisualStyleBackColor=true;
            // buttonCancel
            resources.ApplyResources(buttonCancel,"buttonCancel");
            buttonCancel.DialogResult=DialogResult.Cancel;
            buttonCancel.Name="buttonCancel";
            buttonCancel.UseVisualStyleBackColor=true;
            // buttonOK
            resources.ApplyResources(buttonOK,"buttonOK");
            buttonOK.DialogResult=DialogResult.OK;
            buttonOK.Name="buttonOK";
            buttonOK.UseVisualStyleBackColor=true;
            // RTCSetupForm
            AcceptButton=buttonOK;
            resources.ApplyResources(this,"$this");
            AutoScaleMode=AutoScaleMode.Font;
            CancelButton=buttonCancel;
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(groupboxDST);
            Controls.Add(groupboxConfiguration);
            Controls.Add(groupboxTimeZone);
            Controls.Add(groupboxDateTime);
            FormBorderStyle=FormBorderStyle.FixedDialog;
            MaximizeBox=false;
            MinimizeBox=false;
            Name="RTCSetupForm";
            ShowIcon=false;
            ShowInTaskbar=false;
            groupboxDateTime.ResumeLayout(false);
            groupboxDateTime.PerformLayout();
            groupboxTimeZone.ResumeLayout(false);
            groupboxTimeZone.PerformLayout();
            groupboxConfiguration.ResumeLayout(false);
            groupboxConfiguration.PerformLayout();
            groupboxDST.ResumeLayout(false);
            groupboxDST.PerformLayout();
            ResumeLayout(false);
        }

        private UIToolbox.CheckGroupBox groupboxDateTime;
        private UIToolbox.CheckGroupBox groupboxTimeZone;
        private GroupBox groupboxConfiguration;
        private UIToolbox.CheckGroupBox groupboxDST;
        private IContainer components;
        private CheckBox checkboxActualDateTime;
        private CheckBox checkboxDaylightSavingTime;
        private DateTimePicker pickerTime;
        private DateTimePicker pickerDate;
        private Label labelDateTime;
        private ComboBox comboboxTimeZone;
        private Label labelTimeZone;
        private CheckBox checkboxAllowTimeZone;
        private CheckBox checkboxAllowSynchronization;
        private RadioButton radiobuttonSwitchToDST;
        private RadioButton radiobuttonSwitchToST;
        private Button buttonCancel;
        private Button buttonOK;
        private CheckBox checkboxAllowSwitchingBetweenTimes;
    }
}
