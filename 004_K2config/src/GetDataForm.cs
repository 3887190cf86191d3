using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Devices;
using Evrivik.Protocols;
using WeifenLuo.WinFormsUI.Docking;

namespace K2config
{
    /// <summary>
    /// The get-data form: the device's data points, each with a check box; Read asks the device for the value of each
    /// checked one and shows it, or why it could not be read, in its row.
    /// </summary>
    public class GetDataForm : BaseForm
    {
        private const int ColumnValue = 2;
        private const int ColumnTime = 3;

        private readonly ToolStrip toolstrip = new ToolStrip();
        private readonly ToolStripButton buttonRead = new ToolStripButton(Strings.GetData_Read, Properties.Resources.ImageRefresh);
        private readonly ListView listviewDataPoints = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
        private ConnectionUIData data;

        public GetDataForm()
        {
            this.DockAreas = DockAreas.Document;
            this.Size = new Size(600, 400);
            this.buttonRead.Click += buttonRead_Click;
            this.toolstrip.Items.Add(this.buttonRead);
            this.listviewDataPoints.Columns.Add(Strings.Column_DataPoint, 200);
            this.listviewDataPoints.Columns.Add(Strings.Column_IOA, 60);
            this.listviewDataPoints.Columns.Add(Strings.Column_Value, 140);
            this.listviewDataPoints.Columns.Add(Strings.Column_Time, 140);
            this.Controls.AddRange(new Control[] { this.listviewDataPoints, this.toolstrip });
        }

        /// <summary>The form of the data points of the device's configuration.</summary>
        public GetDataForm(ConnectionUIData data)
            : this()
        {
            this.data = data;
            this.Text = string.Format(Strings.FormTextWithConnection, Strings.GetDataForm_Text, data.Connection.Text);
            foreach (DeviceDataPoint point in Eldarix.Parse(data.Configuration).DataPoints)
                this.listviewDataPoints.Items.Add(new ListViewItem(new[] { point.Caption, point.Address.ToString(CultureInfo.CurrentCulture), string.Empty, string.Empty }) { Tag = point });
        }

        /// <summary>Monitoring > Get data: the form, where the user's right allows it, in the owner's main window.</summary>
        public static void Open(Form owner, ConnectionUIData data)
        {
            if (DeviceTemplates.CanUse(owner, data, AccessRightsChecker.HasGetDataForm(ActiveConnectionsForm.Instance.GetAccessRight(data.Connection).AccessRight)))
                DeviceTemplates.ShowDocument(owner, new GetDataForm(data));
        }

        /// <summary>Nothing is restored at the next start: the form needs its connection.</summary>
        public override bool LoadSettings(Settings settings)
        {
            return false;
        }

        private void buttonRead_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.listviewDataPoints.CheckedItems)
                Read(item);
        }

        /// <summary>Reads the row's data point; the answer comes on the connection's thread and is shown on the window's.</summary>
        private void Read(ListViewItem item)
        {
            DeviceDataPoint point = (DeviceDataPoint)item.Tag;
            item.SubItems[ColumnValue].Text = item.SubItems[ColumnTime].Text = string.Empty;
            EvrivikAction action = this.data.Connection.CreateGetDataAction(false, point.Address);
            ActiveConnectionsForm.RunAction(this, action, completed => ShowValue(item, point, completed));
        }

        private void ShowValue(ListViewItem item, DeviceDataPoint point, EvrivikAction action)
        {
            PacketL7Data value = action.State == ActionState.CompletedOK ? action.ReceivedData.Find(d => d.IOA == point.Address) : null;
            if (value == null)
            {
                item.SubItems[ColumnValue].Text = action.ErrorMessage;
                return;
            }
            DateTime time = Evrivik.Utils.EvrivikTimeToDateTime(value.Time);
            item.SubItems[ColumnValue].Text = (point.ValueToString(value.Value, time, null) + " " + point.Unit).Trim();
            item.SubItems[ColumnTime].Text = time.ToString(CultureInfo.CurrentCulture);
        }
    }
}
