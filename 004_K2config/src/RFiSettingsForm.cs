/*
 * Extends the serial settings dialog with an RFi radio page that holds a radio-settings control
 * and a destination logical address. SetData and GetData run the base versions first, so the
 * inherited pages are filled and written before the radio part. The radio part acts only when
 * Settings is an RFiCommSettings. For any other settings object, or for null, RFiSettings is null
 * and only the base pages are handled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Controls;

namespace K2config
{
    /// <summary>The settings dialog of an RFi connection: the serial port of the radio interface and a radio page.</summary>
    public class RFiSettingsForm : SerialSettingsForm
    {
        private readonly RFiCommSettingsControl rfiControl = new RFiCommSettingsControl { Dock = DockStyle.Top };
        /// <summary>
        /// Capped at 65535 although the setting is a uint, so a stored 70000 is shown as 65535 and
        /// is written back as 65535 on OK.
        /// </summary>
        private readonly NumericUpDown numericDestinationLogicalAddress = new NumericUpDown { Location = new Point(200, 4), Width = 100, Maximum = 65535 };

        public RFiSettingsForm()
        {
            TabPage pageRFi = new TabPage(Strings.Page_RFi) { UseVisualStyleBackColor = true };
            Panel panelDestination = new Panel { Dock = DockStyle.Top, Height = 30 };
            panelDestination.Controls.Add(new Label { Text = Strings.Label_DestinationLogicalAddress, Location = new Point(4, 7), AutoSize = true });
            panelDestination.Controls.Add(this.numericDestinationLogicalAddress);
            pageRFi.Controls.Add(panelDestination);
            pageRFi.Controls.Add(this.rfiControl);
            // The radio page goes before the actions page, as in the RFi Telit dialog.
            this.tabControl.Controls.Remove(this.pageActions);
            // Pages show in the order of the tab control's collection, so removing the actions
            // page and adding it again after the radio page moves it to the end.
            this.tabControl.Controls.Add(pageRFi);
            this.tabControl.Controls.Add(this.pageActions);
            this.Text = Strings.RFiSettingsForm_Text;
        }

        public RFiCommSettings RFiSettings
        {
            get { return Settings as RFiCommSettings; }
        }

        protected override List<ConnectionTemplateRecord> Defaults
        {
            get { return ConnectionTemplateDefaults.RFiDefaults; }
        }

        protected override void SetData()
        {
            base.SetData();
            if (RFiSettings != null)
            {
                this.rfiControl.SetData(RFiSettings);
                // Math.Min keeps the value within Maximum, because assigning a larger value to
                // NumericUpDown.Value throws ArgumentOutOfRangeException.
                this.numericDestinationLogicalAddress.Value = Math.Min(this.numericDestinationLogicalAddress.Maximum, RFiSettings.DestinationLogicalAddress);
            }
        }

        protected override void GetData()
        {
            base.GetData();
            if (RFiSettings != null)
            {
                this.rfiControl.GetData(RFiSettings);
                // The control keeps its default Minimum of 0 and its default of no decimal places,
                // so this converts a whole number from 0 to 65535.
                RFiSettings.DestinationLogicalAddress = Convert.ToUInt32(this.numericDestinationLogicalAddress.Value);
                // The physical address mirrors the logical one, as in the RFi Telit dialog.
                RFiSettings.DestinationPhysicalAddress = RFiSettings.DestinationLogicalAddress;
            }
        }
    }
}
