/*
 * Edits the settings of a Telit RFi connection on top of the shared serial settings form, adding
 * basic and advanced RFi tabs and a destination address group. SetData fills the controls from the
 * settings object. CheckData checks the basic RFi values before the base checks. GetData writes
 * the controls back into the same object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Evrivik;
using Evrivik.Classes;

namespace K2config
{
    public partial class RFiTelitSettingsForm : SerialSettingsForm
    {
        public RFiTelitSettingsForm()
        {
            InitializeComponent();
            // Removing and re-adding the actions page moves it to the end of the tab collection,
            // after the RFi pages the designer added.
            tabControl.Controls.Remove(pageActions);
            tabControl.Controls.Add(pageActions);
            rfiBasicControl.EnumMode = Globals.EnumList.GetByName("TelitRFi.Mode");
            rfiBasicControl.EnumSubband = Globals.EnumList.GetByName("TelitRFi.Subband");
            rfiBasicControl.EnumSpeed = Globals.EnumList.GetByName("TelitRFi.Speed");
            rfiBasicControl.EnumPower = Globals.EnumList.GetByName("TelitRFi.Power");
            rfiAdvancedControl.EnumLBT = Globals.EnumList.GetByName("TelitRFi.LBT");
            rfiAdvancedControl.EnumLPMode = Globals.EnumList.GetByName("TelitRFi.LPMode");
        }

        public RFiTelitCommSettings RFiSettings
        {
            // Yields null when Settings is not an RFiTelitCommSettings, which SetData and GetData
            // guard against.
            get { return Settings as RFiTelitCommSettings; }
            set { Settings = value; }
        }

        protected override void SetData()
        {
            base.SetData();
            rfiBasicControl.SetData(RFiSettings);
            rfiAdvancedControl.SetData(RFiSettings);

            if (RFiSettings != null)
            {
                // Clamps the stored address into the control's range so setting Value cannot
                // throw; with the designer maximum of 65535, a stored 70000 shows as 65535.
                numericDestinationLogicalAddress.Value = Math.Min(numericDestinationLogicalAddress.Maximum, Math.Max(numericDestinationLogicalAddress.Minimum, RFiSettings.DestinationLogicalAddress));
            }
            else
            {
                numericDestinationLogicalAddress.Value = numericDestinationLogicalAddress.Minimum;
            }
        }

        protected override void GetData()
        {
            base.GetData();
            rfiBasicControl.GetData(RFiSettings);
            rfiAdvancedControl.GetData(RFiSettings);
            if (RFiSettings != null)
            {
                RFiSettings.DestinationLogicalAddress = Convert.ToUInt32(numericDestinationLogicalAddress.Value);
                // The physical address is always made equal to the logical one, as the read-only
                // text box shows.
                RFiSettings.DestinationPhysicalAddress = RFiSettings.DestinationLogicalAddress;
            }
        }

        protected override bool CheckData()
        {
            Control errorControl;
            // Only the basic RFi control is checked here; on an error, the control it reports gets
            // focus and saving stops.
            string error = rfiBasicControl.CheckData(out errorControl);
            if (!String.IsNullOrEmpty(error))
            {
                errorControl.Focus();
                MessageBox.Show(this, error, Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return base.CheckData();
        }

        #region Events
        private void numericDestinationLogicalAddress_ValueChanged(object sender, EventArgs e)
        {
            // Display only; the stored physical address is set in GetData.
            textboxDestinationPhysicalAddress.Text = numericDestinationLogicalAddress.Value.ToString();
        }
        #endregion

        protected override List<ConnectionTemplateRecord> Defaults
        {
            get { return ConnectionTemplateDefaults.RFiTelitDefaults; }
        }
    }
}
