using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Config5.Templates;
using Evrivik.Devices;
using Evrivik.Protocols;
using WeifenLuo.WinFormsUI.Docking;

namespace K2config
{
    /// <summary>
    /// The monitoring view of a device: a template of its monitoring library in a workspace whose data-point panels
    /// show the device's actual data, then its spontaneous data; a check box panel's command goes to the device.
    /// </summary>
    public class MonitoringForm : BaseForm
    {
        private readonly ToolStrip toolstrip = new ToolStrip();
        private readonly Panel panelWorkspace = new Panel();
        private readonly ConfigurationTemplateWorkspace workspace = new ConfigurationTemplateWorkspace();
        private readonly StatusStrip statusstrip = new StatusStrip();
        private readonly ToolStripStatusLabel labelStatus = new ToolStripStatusLabel();
        private ConnectionUIData data;

        public MonitoringForm()
        {
            this.DockAreas = DockAreas.Document;
            this.Size = new Size(700, 500);
            this.panelWorkspace.Dock = DockStyle.Fill;
            this.panelWorkspace.AutoScroll = true;
            this.workspace.Parent = this.panelWorkspace;
            this.statusstrip.Items.Add(this.labelStatus);
            this.Controls.AddRange(new Control[] { this.panelWorkspace, this.toolstrip, this.statusstrip });
        }

        /// <summary>The view of the device whose configuration names the library; it shows the library's first template.</summary>
        public MonitoringForm(ConnectionUIData data, ConfigurationTemplateList list)
            : this()
        {
            this.data = data;
            this.Text = string.Format(Strings.FormTextWithConnection, Strings.MonitoringForm_Text, data.Connection.Text);
            this.workspace.SetDeviceConfiguration(Eldarix.Parse(data.Configuration));
            this.workspace.TechnologyCommandRequest += workspace_TechnologyCommandRequest;
            this.toolstrip.Items.Add(DeviceTemplates.CreateTemplateChooser(list, ShowTemplate));
            data.Connection.PacketL7Spontaneous += Connection_PacketL7Spontaneous;
        }

        /// <summary>Monitoring > Show: the view of the library the device uses, in the owner's main window.</summary>
        public static void Open(Form owner, ConnectionUIData data)
        {
            string fileName;
            ConfigurationTemplateList list = DeviceTemplates.Load(owner, data, true, out fileName);
            if (list != null)
                DeviceTemplates.ShowDocument(owner, new MonitoringForm(data, list));
        }

        /// <summary>Nothing is restored at the next start: the view needs its connection.</summary>
        public override bool LoadSettings(Settings settings)
        {
            return false;
        }

        /// <summary>Turns the device's spontaneous mode on (where the right allows), then reads its actual data.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (AccessRightsChecker.HasSpontaneousMode(ActiveConnectionsForm.Instance.GetAccessRight(this.data.Connection).AccessRight))
                Run(this.data.Connection.SetDigitalData(true, PacketL7.IOA_SpontaneousMode, 1), null, null);
            ReadActualData();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.data != null)
                this.data.Connection.PacketL7Spontaneous -= Connection_PacketL7Spontaneous;
            base.Dispose(disposing);
        }

        private void ShowTemplate(ConfigurationTemplate template)
        {
            this.workspace.SetTemplate(template);
            if (this.Visible)
                ReadActualData();
        }

        private void ReadActualData()
        {
            EvrivikAction action = this.data.Connection.CreateGetActualDataAction(false);
            Run(action, null, delegate
            {
                foreach (PacketL7Data value in action.ReceivedData)
                    ShowValue(value);
            });
        }

        private void ShowValue(PacketL7Data value)
        {
            this.workspace.SetDataPointValue(value.IOA, null, value.Value, Evrivik.Utils.EvrivikTimeToDateTime(value.Time), value.State);
        }

        /// <summary>Runs the action; when it ends, the window says how (done is shown on success) and runs completed.</summary>
        private void Run(EvrivikAction action, string done, MethodInvoker completed)
        {
            ActiveConnectionsForm.RunAction(this, action, delegate(EvrivikAction ended)
            {
                bool ok = ended.State == ActionState.CompletedOK;
                this.labelStatus.Text = ok ? done : ended.ErrorMessage;
                if (ok && completed != null)
                    completed();
            });
        }

        /// <summary>Spontaneous data come on the connection's thread; the panels take them on the window's.</summary>
        private void Connection_PacketL7Spontaneous(object sender, PacketL7 packet)
        {
            if (this.IsHandleCreated)
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    foreach (PacketL7Data value in packet.Data)
                        ShowValue(value);
                }));
        }

        /// <summary>A check box panel asks for a command: its value goes to the data point as the point's type wants it.</summary>
        private void workspace_TechnologyCommandRequest(object sender, TechnologyCommandRequestEventArgs e)
        {
            if (!AccessRightsChecker.HasDatapointSetValue(ActiveConnectionsForm.Instance.GetAccessRight(this.data.Connection).AccessRight))
            {
                this.labelStatus.Text = Strings.Message_AccessDenied;
                return;
            }
            IDeviceDataPoint point = this.workspace.DeviceConfiguration.DataPoints.FindDataPoint(e.IOA);
            DataPointType type = e.DataPointType ?? (point != null ? point.Type : DataPointType.None);
            EvrivikAction action = null;
            try
            {
                action = CreateCommand(e.IOA, type, e.Value);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
            }
            if (action == null)
                this.labelStatus.Text = string.Format(Strings.Message_CommandInvalid_Format, e.Value, type);
            else
                Run(action, Strings.Message_CommandSent, null);
        }

        /// <summary>The action that sets the data point to the value; null for a type that takes no command.</summary>
        private EvrivikAction CreateCommand(uint ioa, DataPointType type, object value)
        {
            Connection connection = this.data.Connection;
            CultureInfo culture = CultureInfo.InvariantCulture;
            switch (type)
            {
                case DataPointType.Digital:
                    return connection.SetDigitalData(false, ioa, Convert.ToByte(value, culture));
                case DataPointType.DoubleDigital:
                    return connection.SetDoubleDigitalData(false, ioa, Convert.ToByte(value, culture));
                case DataPointType.Analog:
                    return connection.SetAnalogData(false, ioa, Convert.ToSingle(value, culture));
                case DataPointType.Counter:
                    return connection.SetCounterData(false, ioa, Convert.ToUInt32(value, culture));
                case DataPointType.LongCounter:
                    return connection.SetLongCounterData(false, ioa, Convert.ToUInt64(value, culture));
                case DataPointType.Integer:
                    return connection.SetIntegerData(false, ioa, Convert.ToInt32(value, culture));
                default:
                    return null;
            }
        }
    }
}
