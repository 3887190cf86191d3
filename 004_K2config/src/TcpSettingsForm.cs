/*
 * Turns the serial settings dialog into a TCP one: the constructor swaps the serial settings
 * control on the port page for a panel with an address box and a port spinner. SetData and GetData
 * extend the base copy by moving the address and port between TcpCommSettings and these controls.
 * CheckData refuses an empty address before the base checks run. Defaults hands the base the TCP
 * presets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Classes;

namespace K2config
{
    /// <summary>The settings dialog of a TCP connection: the device's address and port in place of the serial port.</summary>
    public class TcpSettingsForm : SerialSettingsForm
    {
        private readonly TextBox textboxAddress = new TextBox { Location = new Point(120, 4), Width = 200 };
        /// <summary>
        /// Maximum 65535 is the largest TCP port; Minimum stays at the control's default of 0.
        /// </summary>
        private readonly NumericUpDown numericPort = new NumericUpDown { Location = new Point(120, 30), Width = 100, Maximum = 65535 };

        public TcpSettingsForm()
        {
            Panel panelTcp = new Panel { Dock = DockStyle.Top, Height = 60 };
            panelTcp.Controls.Add(new Label { Text = Strings.Label_Address, Location = new Point(4, 7), AutoSize = true });
            panelTcp.Controls.Add(this.textboxAddress);
            panelTcp.Controls.Add(new Label { Text = Strings.Label_TcpPort, Location = new Point(4, 33), AutoSize = true });
            panelTcp.Controls.Add(this.numericPort);
            // The serial control is taken off the page so only the address and port show in its
            // place.
            this.pagePort.Controls.Remove(this.serialCommSettingsControl);
            this.pagePort.Controls.Add(panelTcp);
            // Below the preset row, above the login.
            this.pagePort.Controls.SetChildIndex(panelTcp, 1);
            this.Text = Strings.TcpSettingsForm_Text;
        }

        public TcpCommSettings TcpSettings
        {
            // Null where Settings is not a TcpCommSettings; SetData and GetData then leave the TCP
            // fields alone.
            get { return Settings as TcpCommSettings; }
        }

        protected override List<ConnectionTemplateRecord> Defaults
        {
            get { return ConnectionTemplateDefaults.TcpDefaults; }
        }

        protected override void SetData()
        {
            base.SetData();
            if (TcpSettings != null)
            {
                this.textboxAddress.Text = TcpSettings.Address;
                // Clamped because NumericUpDown.Value throws outside Minimum..Maximum; a stored
                // port of 70000 shows as 65535.
                this.numericPort.Value = Math.Min(this.numericPort.Maximum, Math.Max(this.numericPort.Minimum, TcpSettings.Port));
            }
        }

        protected override void GetData()
        {
            base.GetData();
            if (TcpSettings != null)
            {
                // Trimmed as CheckData tests it, so " host " is stored as "host".
                TcpSettings.Address = this.textboxAddress.Text.Trim();
                TcpSettings.Port = (int)this.numericPort.Value;
            }
        }

        protected override bool CheckData()
        {
            // An address of only spaces also counts as empty; the base checks are then skipped,
            // and focus moves to the box before the message.
            if (this.textboxAddress.Text.Trim().Length == 0)
            {
                this.textboxAddress.Focus();
                MessageBox.Show(this, Strings.Message_AddressEmpty, Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return base.CheckData();
        }
    }
}
