/*
 * Builds a column of editors, one for each SSPCommSettings value, from getter and setter lambdas,
 * and keeps one Row per editor so that SetData and GetData only walk the list. Each AddNumber or
 * AddCheck call places its editor below the previous one, because the position comes from the
 * number of rows added so far. The order of calls in the constructor is therefore the order on
 * screen. Both data methods do nothing for null settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Classes;

namespace K2config
{
    /// <summary>Edits the protocol layers' settings of an SSPCommSettings: layer 2, layer 4 and layer 7.</summary>
    public class SSPCommSettingsControl : UserControl
    {
        /// <summary>One edited value: how its editor is filled from the settings and written back to them.</summary>
        private class Row
        {
            /// <summary>
            /// Copies the setting into its editor, and GetData copies it back the other way. Both
            /// close over the editor they were made for, so a Row needs no reference to its
            /// control.
            /// </summary>
            public Action<SSPCommSettings> SetData;
            public Action<SSPCommSettings> GetData;
        }

        private readonly List<Row> rows = new List<Row>();

        public SSPCommSettingsControl()
        {
            this.AutoScroll = true;
            AddCheck(Strings.SSP_Layer2UsePreamble, s => s.Layer2UsePreamble, (s, v) => s.Layer2UsePreamble = v);
            AddNumber(Strings.SSP_Layer2PreambleLength, 255, s => s.Layer2PreambleLength, (s, v) => s.Layer2PreambleLength = (uint)v);
            AddNumber(Strings.SSP_Layer2PreambleByte, 255, s => s.Layer2PreambleByte, (s, v) => s.Layer2PreambleByte = (byte)v);
            AddNumber(Strings.SSP_Layer2MaxLenSize, 4, s => s.Layer2MaxLenSize, (s, v) => s.Layer2MaxLenSize = (uint)v);
            AddNumber(Strings.SSP_Layer4MaxSentPackets, 255, s => s.Layer4MaxSentPackets, (s, v) => s.Layer4MaxSentPackets = (uint)v);
            AddNumber(Strings.SSP_Layer4MaxReceivedPackets, 255, s => s.Layer4MaxReceivedPackets, (s, v) => s.Layer4MaxReceivedPackets = (uint)v);
            AddNumber(Strings.SSP_Layer4MaxErrorCount, 255, s => s.Layer4MaxErrorCount, (s, v) => s.Layer4MaxErrorCount = (uint)v);
            // Timeouts allow up to 600000, while the counts stop at 255. Each setter lambda casts
            // the decimal back, here to long and elsewhere to uint, byte or int.
            AddNumber(Strings.SSP_Layer4Timeout, 600000, s => s.Layer4Timeout, (s, v) => s.Layer4Timeout = (long)v);
            AddNumber(Strings.SSP_Layer4RetryTimeout, 600000, s => s.Layer4RetryTimeout, (s, v) => s.Layer4RetryTimeout = (long)v);
            AddNumber(Strings.SSP_Layer4RetryCount, 255, s => s.Layer4RetryCount, (s, v) => s.Layer4RetryCount = (uint)v);
            AddNumber(Strings.SSP_Layer4DestMaxReceivedPackets, 255, s => s.Layer4DestMaxReceivedPackets, (s, v) => s.Layer4DestMaxReceivedPackets = (uint)v);
            AddNumber(Strings.SSP_Layer4DestTimeout, 600000, s => s.Layer4DestTimeout, (s, v) => s.Layer4DestTimeout = (long)v);
            AddCheck(Strings.SSP_Layer4WaitInitACK, s => s.Layer4WaitInitACK, (s, v) => s.Layer4WaitInitACK = v);
            AddNumber(Strings.SSP_Layer7MaxDataSegmentLength, 65535, s => s.Layer7MaxDataSegmentLength, (s, v) => s.Layer7MaxDataSegmentLength = (uint)v);
            AddNumber(Strings.SSP_Layer7IOASize, 4, s => s.Layer7IOASize, (s, v) => s.Layer7IOASize = (int)v);
        }

        private Point NextLocation
        {
            // Rows are 26 pixels apart below a 4-pixel top margin. The fourth editor added has
            // three rows before it, so it sits at y = 4 + 26 × 3 = 82.
            get { return new Point(200, 4 + 26 * this.rows.Count); }
        }

        private void AddNumber(string caption, decimal maximum, Func<SSPCommSettings, decimal> get, Action<SSPCommSettings, decimal> set)
        {
            NumericUpDown numeric = new NumericUpDown { Maximum = maximum, Location = NextLocation, Width = 100 };
            // The label sits 2 pixels below its box's top. It is not added as a row, so
            // NextLocation does not advance for it.
            Controls.Add(new Label { Text = caption, Location = new Point(4, numeric.Top + 2), AutoSize = true });
            // Math.Min clamps a stored value above the editor's maximum, because
            // NumericUpDown.Value throws for a value out of range.
            Add(numeric, s => numeric.Value = Math.Min(maximum, get(s)), s => set(s, numeric.Value));
        }

        private void AddCheck(string caption, Func<SSPCommSettings, bool> get, Action<SSPCommSettings, bool> set)
        {
            // A check box takes the row's y but the label column's x, since its caption is its own
            // text.
            CheckBox check = new CheckBox { Text = caption, Location = new Point(4, NextLocation.Y), AutoSize = true };
            Add(check, s => check.Checked = get(s), s => set(s, check.Checked));
        }

        private void Add(Control editor, Action<SSPCommSettings> setData, Action<SSPCommSettings> getData)
        {
            Controls.Add(editor);
            this.rows.Add(new Row { SetData = setData, GetData = getData });
        }

        public void SetData(SSPCommSettings settings)
        {
            if (settings != null)
                foreach (Row row in this.rows)
                    row.SetData(settings);
        }

        public void GetData(SSPCommSettings settings)
        {
            // Every row is written, so values the user did not touch go back as shown, including
            // any that SetData clamped.
            if (settings != null)
                foreach (Row row in this.rows)
                    row.GetData(settings);
        }
    }
}
