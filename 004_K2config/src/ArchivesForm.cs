/*
 * Fills a read-only grid of three columns with one row per archive record. The connection's
 * configuration text is parsed once, and each record's IOA is looked up among its data points to
 * name the point and format the value. Where parsing gives null or no point matches, the row shows
 * the bare IOA and the record's own text.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Devices;
using Evrivik.Protocols;

namespace K2config
{
    /// <summary>
    /// The archives viewer: a window in the main window listing the archive records read from a
    /// device, each with its time, its data point (by the connection's configuration) and its value.
    /// </summary>
    public class ArchivesForm : Form
    {
        private readonly DataGridView gridData = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public ArchivesForm(ConnectionUIData data, List<PacketL7Data> records)
        {
            this.gridData.Columns.Add("columnDateTime", Strings.Column_DateTime);
            this.gridData.Columns.Add("columnDataPoint", Strings.Column_DataPoint);
            this.gridData.Columns.Add("columnValue", Strings.Column_Value);
            this.Controls.Add(this.gridData);
            this.Text = string.Format(Strings.FormTextWithConnection, Strings.Node_Archives, data.Connection.Text);
            this.Size = new Size(640, 400);

            IDeviceConfiguration device = Eldarix.Parse(data.Configuration);
            foreach (PacketL7Data record in records)
            {
                // A null device or an IOA that matches no point leads to the fallback texts below.
                DeviceDataPoint point = device != null ? device.DataPoints.FindObjectId(record.IOA) : null;
                System.DateTime time = Evrivik.Utils.EvrivikTimeToDateTime(record.Time);
                // The converted time fills the first column and is also passed to ValueToString.
                this.gridData.Rows.Add(time, point != null ? string.Format(Strings.DataPointNode_Format, point.Caption, point.Id) : record.IOA.ToString(), point != null ? point.ValueToString(record.Value, time, null) : record.ToString());
            }
        }
    }
}
