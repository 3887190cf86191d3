/*
 * Runs the connections window. Each Connection is a root node of the tree; under it, one node per
 * device part the connection's access right shows, and one node per data point of its kept
 * configuration under the Data points node. Connection events arrive on the connection's thread
 * and reach the tree only through BeginInvoke or Invoke. The menus' Opening handlers enable items
 * by the selected connection's right. Clicks build EvrivikActions on SelectedConnection and run
 * them through RunAction, which reports failures and calls back on the window's thread. What the
 * menus of one connection share (the service binaries read or written, the parsed configuration,
 * the SPL sources, the configuration window) sits in its ConnectionUIData in uiData, from Connect
 * to EndConnection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Evrivik;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik.Config5.Templates;
using Evrivik.Devices;
using Evrivik.Encoding;
using Evrivik.Protocols;

namespace K2config
{
    /// <summary>
    /// The logic half of the connections window: one tree node per connection, showing its state
    /// and access right, with one node per device part under it that carries the part's menu; the
    /// hub the documents ask about a connection.
    /// </summary>
    public partial class ActiveConnectionsForm
    {
        /// <summary>A device part: the text of its node, its menu, the menu's Opening handler and the right that shows it (null: any right).</summary>
        private sealed class DevicePart
        {
            public string Text;
            public ContextMenuStrip Menu;
            public CancelEventHandler Opening;
            /// <summary>
            /// Called with the connection's current right; UpdateNode leaves the part out where it
            /// returns false.
            /// </summary>
            public Func<AccessRight, bool> Shown;
        }

        /*
         * Device facts the code does not give, chosen once here:
         * - a command without a value of its own (erase, delete all, change the RFi software) is a
         *   digital 1, as the restart command is;
         * - the service user, manufacturer and server user records are the user id (UInt32) and the
         *   password hashed as a login carries it (PacketL4.EncryptPassword);
         * - the serial numbers list is UInt32 serial numbers one after another;
         * - the data flash statistics are six UInt32: block size, total, reserved, blocks of 20 % and
         *   of 70 % wear, unusable blocks (DataFlashStatisticsDetailsForm.SetData's order).
         */
        private const byte Command = 1;
        /// <summary>
        /// Six 4-byte values, so a reply shorter than 24 bytes is shown as invalid by
        /// menuitemDataflashStatistics_Click.
        /// </summary>
        private const int DataFlashStatisticsCount = 6;

        /// <summary>
        /// Backs Instance; replaced once the window is disposed.
        /// </summary>
        private static ActiveConnectionsForm instance;

        /// <summary>
        /// An entry exists from Connect until EndConnection removes the node, so GetUIData is null
        /// for a connection not in the tree.
        /// </summary>
        private readonly Dictionary<Connection, ConnectionUIData> uiData = new Dictionary<Connection, ConnectionUIData>();
        /// <summary>
        /// The order of this array is the order of the part nodes under each connection.
        /// </summary>
        private readonly DevicePart[] parts;
        /// <summary>
        /// Kept apart from parts so UpdateDataPointNodes can find the Data points node by its Tag.
        /// </summary>
        private readonly DevicePart partDataPoints;

        /// <summary>The one connections window; a new one after the last was disposed.</summary>
        public static ActiveConnectionsForm Instance
        {
            get
            {
                // The window only hides when the user closes it (see FormClosing), so it is
                // disposed only in other ways, such as with its main window.
                if (instance == null || instance.IsDisposed)
                    instance = new ActiveConnectionsForm();
                return instance;
            }
        }

        public ActiveConnectionsForm()
        {
            // Must run first: the menus handed to Part and the menu items filled below are created
            // here.
            InitializeComponent();
            // The menus whose designer wires no Opening handler but hold items above the part's right.
            this.contextmenuMonitoring.Opening += contextmenuMonitoring_Opening;
            this.contextmenuGlobalError.Opening += contextmenuGlobalError_Opening;
            // Created before the array so the same object is both in parts and compared against
            // node Tags.
            this.partDataPoints = Part(Strings.Node_DataPoints, this.contextmenuDatapoints, contextmenuDatapoints_Opening, AccessRightsChecker.HasDatapointSetValue);
            this.parts = new DevicePart[]
            {
                Part(Strings.Node_DateTime, this.contextmenuDateTime, contextmenuDateTime_Opening, null),
                Part(Strings.Node_Software, this.contextmenuSoftware, contextmenuSoftware_Opening, null),
                Part(Strings.Node_Monitoring, this.contextmenuMonitoring, contextmenuMonitoring_Opening, AccessRightsChecker.HasMonitoring),
                Part(Strings.Node_Configuration, this.contextmenuConfiguration, contextmenuConfiguration_Opening, AccessRightsChecker.HasConfigurationEdit),
                Part(Strings.Node_Settings, this.contextmenuSettings, null, AccessRightsChecker.HasConfigurationEdit),
                Part(Strings.Node_Product, this.contextmenuProduct, contextmenuProduct_Opening, null),
                Part(Strings.Node_Users, this.contextmenuUsers, contextmenuUsers_Opening, AccessRightsChecker.HasUsersEdit),
                Part(Strings.Node_Calibration, this.contextmenuCalibration, contextmenuCalibration_Opening, AccessRightsChecker.HasCalibrationEdit),
                Part(Strings.Node_RTU, this.contextmenuRTU, contextmenuRTU_Opening, null),
                this.partDataPoints,
                Part(Strings.Node_Archives, this.contextmenuArchives, contextmenuArchives_Opening, AccessRightsChecker.HasArchives),
                Part(Strings.Node_Mainboard, this.contextmenuMainboard, contextmenuMainboard_Opening, null),
                Part(Strings.Node_RFiSoftware, this.contextmenuRFiSoftware, contextmenuRFiSoftware_Opening, null),
                Part(Strings.Node_EEPROM, this.contextmenuEEPROM, contextmenuEEPROM_Opening, AccessRightsChecker.HasEEPROMEdit),
                Part(Strings.Node_SPLSource, this.contextmenuSPLSource, null, AccessRightsChecker.HasSPLEdit),
                Part(Strings.Node_Dataflash, this.contextmenuDataflash, null, AccessRightsChecker.HasDataFlashRead),
                Part(Strings.Node_SystemLog, this.contextmenuSystemLog, contextmenuSystemLog_Opening, AccessRightsChecker.HasSystemLog),
                Part(Strings.Node_SystemVariables, this.contextmenuSystemVariables, contextmenuSystemVariables_Opening, AccessRightsChecker.HasSystemVariables),
                Part(Strings.Node_GlobalError, this.contextmenuGlobalError, contextmenuGlobalError_Opening, null),
                Part(Strings.Node_UsersSerialNumbersList, this.contextmenuUsersSerialNumbersList, contextmenuUsersSerialNumbersList_Opening, null)
            };
            // The baud rates the device knows; the work modes of the database.
            foreach (Eldarix.Baudrate baudrate in System.Enum.GetValues(typeof(Eldarix.Baudrate)))
                if (baudrate < Eldarix.Baudrate.Auto)
                    this.menuitemConnectionChangeBaudrate.DropDownItems.Add(new ToolStripMenuItem(Description(baudrate), null, menuitemConnectionBaudrate_Click) { Tag = baudrate });
            // The database's WorkMode enum. When it is missing, the work mode menu stays empty,
            // and contextmenuSoftware_Opening keeps it disabled through HasDropDownItems. Its
            // click handler unboxes each Tag as uint. The baud rates above are each member below
            // Auto, named by Description.
            Evrivik.Classes.Enum workModes = Globals.EnumList.GetByName(WorkModeEnumName);
            if (workModes != null)
                foreach (EnumValue value in workModes.Values)
                    this.menuitemSoftwareWorkMode.DropDownItems.Add(new ToolStripMenuItem(value.Caption, null, menuitemSoftwareWorkMode_Click) { Tag = value.UValue });
        }

        /// <summary>The enum of the database that names the device's work modes.</summary>
        public const string WorkModeEnumName = "WorkMode";

        private static DevicePart Part(string text, ContextMenuStrip menu, CancelEventHandler opening, Func<AccessRight, bool> shown)
        {
            // A null shown means every right, though UpdateNode still shows no part at None.
            return new DevicePart { Text = text, Menu = menu, Opening = opening, Shown = shown };
        }

        private static string Description(System.Enum value)
        {
            // The text of the member's DescriptionAttribute, or its name when it has none.
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute));
            return description != null ? description.Description : value.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>The connections in the tree, in its order.</summary>
        public IEnumerable<Connection> Connections
        {
            get
            {
                // Only the root nodes, whose Tag Connect set. The sequence is lazy, so a caller
                // that removes nodes while walking it must copy it first, as FormClosing does.
                foreach (TreeNode node in this.treeviewConnections.Nodes)
                    yield return (Connection)node.Tag;
            }
        }

        /// <summary>The connection of the selected node or of the node it lies under; null when none is selected.</summary>
        public Connection SelectedConnection
        {
            get
            {
                TreeNode node = this.treeviewConnections.SelectedNode;
                // Walks up to the root, so a part or data point node gives the connection it lies
                // under.
                return node != null ? (Connection)ConnectionNode(node).Tag : null;
            }
        }

        /// <summary>What the selected connection's menus share.</summary>
        private ConnectionUIData SelectedUIData
        {
            // Null when nothing is selected. The menu handlers rely on a node being selected,
            // since their menus open on one.
            get { return GetUIData(SelectedConnection); }
        }

        /// <summary>The data point of the selected node; null for any other node.</summary>
        private DeviceDataPoint SelectedDataPoint
        {
            // Only data point nodes carry a DeviceDataPoint Tag; for part and connection nodes,
            // the as cast gives null.
            get { return this.treeviewConnections.SelectedNode != null ? this.treeviewConnections.SelectedNode.Tag as DeviceDataPoint : null; }
        }

        /// <summary>The right the selected connection has now: none until its login is accepted.</summary>
        private AccessRight SelectedAccessRight
        {
            // None when nothing is selected or the connection is not authenticated, so the Opening
            // handlers then disable each item they check.
            get { return GetAccessRight(SelectedConnection).AccessRight; }
        }

        /// <summary>What the menus of a connection share; null for no connection or one not in the tree.</summary>
        public ConnectionUIData GetUIData(Connection connection)
        {
            ConnectionUIData data;
            // TryGetValue gives null, not an exception, for a connection without an entry.
            return connection != null && this.uiData.TryGetValue(connection, out data) ? data : null;
        }

        /// <summary>Adds a node for a new connection and connects it with the given settings.</summary>
        public Connection Connect(SSPCommSettings settings)
        {
            // The data entry and node come before the events are hooked, and the events are hooked
            // before Connect. A state change raised during Connect then finds both, and none is
            // missed.
            Connection connection = new Connection();
            TreeNode node = new TreeNode();
            node.Tag = connection;
            node.ContextMenuStrip = this.contextmenuConnection;
            this.uiData[connection] = new ConnectionUIData(connection);
            this.treeviewConnections.Nodes.Add(node);
            // Selecting the new node makes it the target of the toolbar's Disconnect and Logout.
            this.treeviewConnections.SelectedNode = node;
            connection.StateChanged += ConnectionChanged;
            connection.AccessRightChanged += ConnectionChanged;
            connection.CredentialsNeeded += Connection_CredentialsNeeded;
            connection.Error += Connection_Error;
            connection.Connect(settings);
            // Shows the state after Connect returned. Later changes arrive through
            // ConnectionChanged.
            UpdateNode(node);
            return connection;
        }

        /// <summary>The access right of a connection: none without a connection and until its login is accepted.</summary>
        public ConnectionAccessRight GetAccessRight(Connection connection)
        {
            // A connection that has not logged in counts as None, whatever right it holds.
            return new ConnectionAccessRight(connection != null && connection.IsAuthenticated ? connection.AccessRight : AccessRight.None);
        }

        /// <summary>Reads the device's system variables; completed gets the action with the data.</summary>
        public void ReadSystemVariables(Connection connection, ActionEventHandler completed)
        {
            // completed is attached as given, so it runs where the action completes, not on the
            // window's thread as with RunAction.
            EvrivikAction action = connection.CreateReadSystemVariablesAction();
            action.Completed += completed;
            connection.AddAction(action);
        }

        /// <summary>Erases one system variable of the device; completed gets the action when it ends.</summary>
        public void EraseOneSystemVariable(Connection connection, string caption, uint id, ActionEventHandler completed)
        {
            // The variable's id is the counter value of the erase command. The caption is kept on
            // the action for whoever shows it.
            EvrivikAction action = connection.SetCounterData(true, PacketL7.IOA_EraseOne_SystemVariable, id);
            action.Caption = caption;
            action.Completed += completed;
            connection.AddAction(action);
        }

        private static TreeNode ConnectionNode(TreeNode node)
        {
            // Climbs to the root, the connection's node.
            while (node.Parent != null)
                node = node.Parent;
            return node;
        }

        private TreeNode FindNode(Connection connection)
        {
            // A linear search of the roots. It gives null once EndConnection removed the node,
            // which the delayed event handlers rely on.
            foreach (TreeNode node in this.treeviewConnections.Nodes)
                if (node.Tag == connection)
                    return node;
            return null;
        }

        /// <summary>The connection's text, state and right, and the nodes of the parts that right shows.</summary>
        private void UpdateNode(TreeNode node)
        {
            Connection connection = (Connection)node.Tag;
            // Text, state and right are all formatted into the root node's text.
            AccessRight right = GetAccessRight(connection).AccessRight;
            node.Text = string.Format(Strings.ConnectionNode_Format, connection.Text, connection.State, right);
            List<DevicePart> shown = new List<DevicePart>();
            // At None no parts are shown, so a connection that has not logged in has no children.
            if (right != AccessRight.None)
                foreach (DevicePart part in this.parts)
                    if (part.Shown == null || part.Shown(right))
                        shown.Add(part);
            // Compares the wanted parts with the Tags of the present children. The nodes are
            // rebuilt only when the set or order differs, so a plain state change keeps the
            // children, their expansion and the data point nodes.
            if (!shown.SequenceEqual(node.Nodes.Cast<TreeNode>().Select(n => n.Tag)))
            {
                node.Nodes.Clear();
                foreach (DevicePart part in shown)
                    node.Nodes.Add(new TreeNode(part.Text) { Tag = part, ContextMenuStrip = part.Menu });
                // The rebuild dropped the data point nodes, so they are filled again from the kept
                // configuration.
                UpdateDataPointNodes(this.uiData[connection]);
                node.Expand();
            }
            // Any node update may follow a selection change, so the toolbar is refreshed too.
            UpdateControls();
        }

        /// <summary>One node per data point of the connection's configuration under its Data points node.</summary>
        private void UpdateDataPointNodes(ConnectionUIData data)
        {
            TreeNode node = FindNode(data.Connection);
            // No Data points node exists when the right hides that part, and then there is nothing
            // to fill.
            TreeNode dataPoints = node != null ? node.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag == this.partDataPoints) : null;
            if (dataPoints == null)
                return;
            // Cleared first, so an unparsable or missing configuration leaves the node empty, not
            // stale.
            dataPoints.Nodes.Clear();
            // Where Parse gives no device, the node stays empty.
            IDeviceConfiguration device = Eldarix.Parse(data.Configuration);
            if (device != null)
                foreach (DeviceDataPoint point in device.DataPoints)
                    dataPoints.Nodes.Add(new TreeNode(string.Format(Strings.DataPointNode_Format, point.Caption, point.Id)) { Tag = point, ContextMenuStrip = this.contextmenuDatapoint });
        }

        private void UpdateControls()
        {
            // Disconnect and Logout need a selected node, which may be a part under the
            // connection.
            bool selected = SelectedConnection != null;
            this.toolbuttonDisconnect.Enabled = selected;
            this.buttonLogout.Enabled = selected;
        }

        /// <summary>
        /// A connection's state or access right changed. Connection events come from the connection's thread:
        /// the node is updated on the window's.
        /// </summary>
        private void ConnectionChanged(object sender, EventArgs e)
        {
            Connection connection = (Connection)sender;
            // BeginInvoke needs a window handle; a change raised before the window has one is not
            // shown until a later change.
            if (this.IsHandleCreated)
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    // Looked up inside the delegate because the connection may have ended between
                    // the event and this call.
                    TreeNode node = FindNode(connection);
                    if (node != null)
                        UpdateNode(node);
                }));
        }

        /// <summary>
        /// The device refused the login (or the settings hold none): the user is asked again through the
        /// login fields; on cancel the login stops and the connection ends.
        /// </summary>
        private void Connection_CredentialsNeeded(object sender, ConnectionCredentialsEventArgs e)
        {
            Connection connection = (Connection)sender;
            bool asked = false;
            // Invoke, not BeginInvoke: the user name and password must be in e before this handler
            // returns to the connection, whose thread waits while the dialog is open. Without a
            // handle or node, asked stays false, and the login is cancelled.
            if (this.IsHandleCreated)
                this.Invoke(new MethodInvoker(delegate
                {
                    TreeNode node = FindNode(connection);
                    if (node == null)
                        return;
                    // The node shows the right the refusal left.
                    UpdateNode(node);
                    // The dialog starts with the user name the connection last tried.
                    SSPCommSettings login = new SSPCommSettings { UserName = e.UserName };
                    asked = InputForm.AskLogin(this, string.Format(Strings.LoginForm_Text_Format, connection.Text), login);
                    e.UserName = login.UserName;
                    e.Password = login.Password;
                }));
            if (asked)
                return;
            // Cancel tells the connection to stop the login. The connection is ended only later on
            // the window's thread, after this handler has returned.
            e.Cancel = true;
            if (this.IsHandleCreated)
                this.BeginInvoke(new MethodInvoker(delegate { EndConnection(connection, false); }));
        }

        /// <summary>An error of the connection, on its thread: shown to the user on the window's.</summary>
        private void Connection_Error(object sender, ConnectionErrorEventArgs e)
        {
            Connection connection = (Connection)sender;
            if (this.IsHandleCreated)
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    // Shown from the window's thread, so the message box has the window as owner.
                    MessageBox.Show(this, string.Format(Strings.Message_ConnectionError_Format, connection.Text, e.Message), Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
        }

        /// <summary>Ends the connection and removes its node.</summary>
        private void EndConnection(Connection connection, bool logout)
        {
            TreeNode node = FindNode(connection);
            // A second call for the same connection finds no node and does nothing, such as a
            // cancelled login after Disconnect.
            if (node == null)
                return;
            node.Remove();
            // The handlers are unhooked before Dispose, so events raised late do not reach the
            // window. Logout, when asked, is sent before Dispose.
            this.uiData.Remove(connection);
            connection.StateChanged -= ConnectionChanged;
            connection.AccessRightChanged -= ConnectionChanged;
            connection.CredentialsNeeded -= Connection_CredentialsNeeded;
            connection.Error -= Connection_Error;
            if (logout)
                connection.Logout();
            connection.Dispose();
            UpdateControls();
        }

        private void toolbuttonDisconnect_Click(object sender, EventArgs e)
        {
            // Disconnect ends the connection without logging out; Logout below logs out first.
            if (SelectedConnection != null)
                EndConnection(SelectedConnection, false);
        }

        private void buttonLogout_Click(object sender, EventArgs e)
        {
            if (SelectedConnection != null)
                EndConnection(SelectedConnection, true);
        }

        private void treeviewConnections_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A new selection may change whether the toolbar buttons apply.
            UpdateControls();
        }

        /// <summary>A right click selects the node under the mouse, so its menu acts on it.</summary>
        private void treeviewConnections_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Without this, a right click would open the menu of the clicked node while
                // SelectedConnection and the Opening handlers still see the old selection.
                TreeNode node = this.treeviewConnections.GetNodeAt(e.Location);
                if (node != null)
                    this.treeviewConnections.SelectedNode = node;
            }
        }

        /// <summary>
        /// The window hides when the user closes it (HideOnClose); when the main window closes, the
        /// connections end with it.
        /// </summary>
        private void ActiveConnectionsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // A user close only hides the window, and the connections go on. Any other reason,
                // such as the main window closing, ends them all.
                e.Cancel = true;
                Hide();
                return;
            }
            // Copied first, because EndConnection removes nodes from the collection Connections
            // walks.
            foreach (Connection connection in new List<Connection>(Connections))
                EndConnection(connection, false);
        }

        #region Device actions

        /// <summary>
        /// Adds an action to its connection. It completes on the connection's thread: completed gets it on
        /// the window's thread (while the window has a handle).
        /// </summary>
        public static void RunAction(Control window, EvrivikAction action, MethodInvoker<EvrivikAction> completed)
        {
            action.Completed += delegate(EvrivikAction done)
            {
                // completed is queued to the window's thread with the action as its argument. Once
                // the window has no handle, the completion is dropped.
                if (window.IsHandleCreated)
                    window.BeginInvoke(completed, done);
            };
            // The action runs when the connection gets to it; this call returns at once.
            action.Connection.AddAction(action);
        }

        /// <summary>Runs an action on its connection: done gets it on the window's thread when it succeeded; a failure is shown to the user.</summary>
        private void RunAction(EvrivikAction action, ActionEventHandler done)
        {
            // Captured now because the selection may change before the action completes.
            string caption = SelectedPartText;
            RunAction(this, action, delegate(EvrivikAction completed)
            {
                // Success needs both the CompletedOK state and error code 0; anything else shows
                // the error with the part's text.
                if (completed.State == ActionState.CompletedOK && completed.ErrorCode == 0)
                    done(completed);
                else
                    MessageBox.Show(this, string.Format(Strings.ActionFailed_Format, caption, completed.ErrorMessage), Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            });
        }

        /// <summary>Runs a setting action; its success is shown with the item's text.</summary>
        private void RunSetAction(EvrivikAction action, object item)
        {
            // Captured before the action runs, for the success message.
            string text = ItemText(item);
            RunAction(action, delegate { ShowResult(string.Format(Strings.ActionDone_Format, text)); });
        }

        /// <summary>Reads one value of the device and shows it, formatted.</summary>
        private void ShowValue(uint ioa, Func<PacketL7Data, string> format)
        {
            // The value is the first received data item.
            RunAction(SelectedConnection.CreateGetDataAction(true, ioa), delegate(EvrivikAction action)
            {
                ShowResult(format(action.ReceivedData[0]));
            });
        }

        /// <summary>Asks whether the item is to be done on the selected part.</summary>
        private bool Confirm(object item)
        {
            // The question names the part and the item, such as "Restart..." shown as "Restart".
            return MessageBox.Show(this, string.Format(Strings.Question_Format, SelectedPartText, ItemText(item)), Strings.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>Asks for a text, starting from text; null when the user cancels.</summary>
        private string Ask(object item, string label, string text, bool multiline)
        {
            // text is passed by reference, so on OK it holds what the user typed.
            return InputForm.AskText(this, ItemText(item), label, ref text, multiline) ? text : null;
        }

        /// <summary>Asks for a file to write to the device; its bytes, or null when the user cancels or it cannot be read.</summary>
        private byte[] AskFile(string filter)
        {
            string fileName = AskFileName(filter);
            // Null covers both a cancelled dialog and a file that could not be read.
            return fileName != null ? ReadFile(fileName) : null;
        }

        /// <summary>Asks for a file of the computer; null when the user cancels.</summary>
        private string AskFileName(string filter)
        {
            // The dialog is shared, so each call sets its filter and clears the last name.
            this.dialogOpenFile.Filter = filter;
            this.dialogOpenFile.FileName = string.Empty;
            return this.dialogOpenFile.ShowDialog(this) == DialogResult.OK ? this.dialogOpenFile.FileName : null;
        }

        /// <summary>The bytes of a file to write to the device: a software in Intel HEX is converted; null (and an error shown) when it cannot be read.</summary>
        private byte[] ReadFile(string fileName)
        {
            try
            {
                // A file with the Intel HEX extension, in any case, is converted to its binary;
                // any other file is sent as it is.
                if (HexSoftware.HexFileExtension.Equals(Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase))
                    return HexSoftware.ToBinary(fileName);
                return File.ReadAllBytes(fileName);
            }
            catch (Exception ex)
            {
                // Any failure to read or convert is shown, and null lets the caller stop.
                MessageBox.Show(this, ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        private void ShowResult(string text)
        {
            MessageBox.Show(this, text, SelectedPartText, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowError(string text)
        {
            MessageBox.Show(this, text, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>The text of the selected part's node (the data point's for a data point).</summary>
        private string SelectedPartText
        {
            // The window's own text when no node is selected.
            get { return this.treeviewConnections.SelectedNode != null ? this.treeviewConnections.SelectedNode.Text : this.Text; }
        }

        private static string ItemText(object item)
        {
            // Menu texts that end in dots lose them, so "Write..." becomes "Write".
            return ((ToolStripItem)item).Text.TrimEnd('.');
        }

        /// <summary>Opens a document window beside this one in the main window.</summary>
        private void ShowDocument(Form form)
        {
            ((MainForm)this.MdiParent).ShowDocument(form);
        }

        /// <summary>
        /// Reads a service binary of the device (configuration, users, calibration, EEPROM) and keeps it in
        /// the connection's data, and the configuration with the definition it names; then runs read.
        /// </summary>
        private void ReadServiceBinary(ConnectionUIData data, uint ioa, MethodInvoker read)
        {
            // Each read replaces the kept copy, then read runs. A failed read is reported by
            // RunAction, and read does not run.
            RunAction(data.Connection.CreateReadServiceBinaryAction(ioa, null), delegate(EvrivikAction action)
            {
                KeepServiceBinary(data, ioa, action.Data);
                read();
            });
        }

        /// <summary>Keeps a service binary read from or written to the device; the configuration's gives the data points.</summary>
        public void KeepServiceBinary(Connection connection, uint ioa, byte[] binary)
        {
            ConnectionUIData data = GetUIData(connection);
            // A connection without an entry (not in the tree) is ignored.
            if (data != null)
                KeepServiceBinary(data, ioa, binary);
        }

        private void KeepServiceBinary(ConnectionUIData data, uint ioa, byte[] binary)
        {
            // Kept per IOA, so each of configuration, users, calibration and EEPROM has its own
            // binary.
            data.Binaries[ioa] = binary;
            // Only the configuration is parsed; the others are only kept.
            if (ioa != PacketL7.IOA_Configuration)
                return;
            // The definition is found from the binary itself. Without one, the configuration
            // becomes null, and the data point nodes are emptied.
            ConfDefinition definition = Globals.GetConfDefinition(binary);
            Configuration configuration = null;
            if (definition != null)
            {
                configuration = new Configuration(definition);
                // The whole binary, from offset 0, is the configuration.
                configuration.FromBinary(binary, 0, binary.Length);
            }
            data.Configuration = configuration;
            // Data point nodes follow each new configuration, read or written.
            UpdateDataPointNodes(data);
        }

        /// <summary>Opens the service binary in the configuration window, read from the device first when none is kept.</summary>
        private void EditServiceBinary(uint ioa, bool useTemplates)
        {
            ConnectionUIData data = SelectedUIData;
            byte[] binary;
            // Edits the copy kept from an earlier read or write; only when none is kept is the
            // device read first.
            if (!data.Binaries.TryGetValue(ioa, out binary))
            {
                ReadServiceBinary(data, ioa, delegate { EditServiceBinary(data, ioa, useTemplates); });
                return;
            }
            EditServiceBinary(data, ioa, useTemplates);
        }

        private void EditServiceBinary(ConnectionUIData data, uint ioa, bool useTemplates)
        {
            // Present here: either it was kept already, or ReadServiceBinary has just stored it.
            byte[] binary = data.Binaries[ioa];
            ConfDefinition definition = Globals.GetConfDefinition(binary);
            if (definition == null)
            {
                ShowError(Strings.Message_NoDefinition);
                return;
            }
            ConfigurationForm form = new ConfigurationForm(data.Connection, ioa, definition, binary, useTemplates);
            // Only a configuration window is remembered in the connection's data.
            if (ioa == PacketL7.IOA_Configuration)
                data.ConfigurationForm = form;
            ShowDocument(form);
        }

        /// <summary>Reads a service binary and tells its size.</summary>
        private void ReadServiceBinary(uint ioa, object item)
        {
            ConnectionUIData data = SelectedUIData;
            // Reads even when a copy is kept, replacing it, then tells the byte count.
            ReadServiceBinary(data, ioa, delegate { ShowResult(string.Format(Strings.Message_BinaryRead_Format, data.Binaries[ioa].Length)); });
        }

        /// <summary>Writes a file the user picks as a service binary of the device and keeps it as the device's.</summary>
        private void WriteServiceBinary(uint ioa, object item)
        {
            ConnectionUIData data = SelectedUIData;
            byte[] binary = AskFile(Evrivik.Utils.CreateDialogFilter(Strings.ConfigurationFiles, "*" + ConfigurationForm.FileExtension, true, true));
            // The file is picked before the question; a cancel at either step writes nothing.
            if (binary == null || !Confirm(item))
                return;
            string text = ItemText(item);
            RunAction(data.Connection.CreateWriteServiceBinaryAction(ioa, string.Empty, binary), delegate
            {
                // Kept only after a successful write, so the kept copy matches the device; a
                // written configuration also rebuilds the data point nodes.
                KeepServiceBinary(data, ioa, binary);
                ShowResult(string.Format(Strings.ActionDone_Format, text));
            });
        }

        /// <summary>Asks for a user id and password and writes them as the device's user of that IOA.</summary>
        private void ChangeUser(uint ioa, object item)
        {
            SSPCommSettings login = new SSPCommSettings();
            if (!InputForm.AskLogin(this, ItemText(item), login))
                return;
            uint id;
            // The user name field must hold a decimal user id.
            if (!uint.TryParse(login.UserName, out id))
            {
                ShowError(string.Format(Strings.Message_InvalidValue_Format, login.UserName));
                return;
            }
            // The record is the 4-byte id at offset 0 followed, from offset 4, by the hashed
            // password in the system's default encoding.
            BinaryBuffer record = new BinaryBuffer();
            record.SetUInt32(0, id);
            record.SetBlock(4, Encoding.Default.GetBytes(PacketL4.EncryptPassword(login.Password)));
            RunSetAction(SelectedConnection.SetShortBinaryData(true, ioa, record.ToArray()), item);
        }

        #endregion

        #region Fields (the controls InitializeComponent creates)

        private IContainer components;
        private ToolStrip toolstripMain;
        private ToolStripButton toolbuttonDisconnect;
        private ToolStripSeparator toolseparatorLogout;
        private ToolStripButton buttonLogout;
        private Evrivik.Controls.TreeView treeviewConnections;
        /// <summary>
        /// Shared by every file question through AskFileName.
        /// </summary>
        private OpenFileDialog dialogOpenFile;
        private ContextMenuStrip contextmenuDateTime;
        private ToolStripMenuItem menuitemDateTimeGet;
        private ToolStripSeparator toolseparatorDateTimeSetCurrent;
        private ToolStripMenuItem menuitemDateTimeSetCurrent;
        private ToolStripMenuItem menuitemDateTimeSet;
        private ToolStripSeparator toolseparatorDateTimeRTCSetup;
        private ToolStripMenuItem menuitemRTCSetup;
        private ContextMenuStrip contextmenuSoftware;
        private ToolStripMenuItem menuitemSoftwareVersion;
        private ToolStripSeparator toolseparatorSoftwareWrite;
        private ToolStripMenuItem menuitemSoftwareWrite;
        private ToolStripSeparator toolseparatorRestart;
        private ToolStripMenuItem menuitemRestart;
        private ToolStripMenuItem menuitemSoftwareWorkMode;
        private ContextMenuStrip contextmenuMonitoring;
        private ToolStripMenuItem menuitemMonitoringShow;
        private ToolStripSeparator toolseparatorMonitoringEditTemplate;
        private ToolStripMenuItem menuitemMonitoringEditTemplate;
        private ToolStripMenuItem menuitemMonitoringChangeTemplate;
        private ToolStripMenuItem menuitemMonitoringRemoveTemplate;
        private ToolStripSeparator toolseparatorMonitoringGetData;
        private ToolStripMenuItem menuitemGetData;
        private ContextMenuStrip contextmenuConfiguration;
        private ToolStripMenuItem menuitemConfigurationEdit;
        private ToolStripMenuItem menuitemConfigurationRead;
        private ToolStripMenuItem menuitemConfigurationEditWithoutTemplate;
        private ToolStripSeparator toolseparatorConfigurationServiceUser;
        private ToolStripMenuItem menuitemConfigurationServiceUser;
        private ToolStripMenuItem menuitemConfigurationManufacturer;
        private ToolStripMenuItem menuitemConfigurationServerUser;
        private ToolStripMenuItem menuitemConfigurationWrite;
        private ToolStripMenuItem menuitemConfigurationWriteTemplatesAuto;
        private ToolStripMenuItem menuitemConfigurationWriteTemplatesManual;
        private ContextMenuStrip contextmenuProduct;
        private ToolStripMenuItem menuitemProductGet;
        private ToolStripMenuItem menuitemProductSet;
        private ToolStripSeparator toolseparatorProductSerialNumbersGet;
        private ToolStripMenuItem menuitemProductSerialNumbersGet;
        private ContextMenuStrip contextmenuUsers;
        private ToolStripMenuItem menuitemUsersEdit;
        private ToolStripMenuItem menuitemUsersRead;
        private ToolStripMenuItem menuitemUsersEditWithoutTemplate;
        private ToolStripSeparator toolseparatorUsersServiceUser;
        private ToolStripMenuItem menuitemUsersServiceUser;
        private ToolStripMenuItem menuitemUsersManufacturer;
        private ToolStripMenuItem menuitemUsersServer;
        private ToolStripMenuItem menuitemUsersWrite;
        private ContextMenuStrip contextmenuCalibration;
        private ToolStripMenuItem menuitemCalibrationEdit;
        private ToolStripMenuItem menuitemCalibrationRead;
        private ToolStripMenuItem menuitemCalibrationEditWithoutTemplate;
        private ToolStripSeparator toolseparatorCalibrationWrite;
        private ToolStripMenuItem menuitemCalibrationWrite;
        private ContextMenuStrip contextmenuRTU;
        private ToolStripMenuItem menuitemRTUGetCOA;
        private ToolStripSeparator toolseparatorRTUSetCOA;
        private ToolStripMenuItem menuitemRTUSetCOA;
        private ContextMenuStrip contextmenuDatapoint;
        private ToolStripMenuItem menuitemDataPointSetValue;
        private ToolStripSeparator toolseparatorDataPointDeleteArchive;
        private ToolStripMenuItem menuitemDataPointDeleteArchive;
        private ToolStripMenuItem menuitemDatapointDeleteDefaultValue;
        private ContextMenuStrip contextmenuArchives;
        private ToolStripMenuItem menuitemArchivesViewer;
        private ToolStripSeparator toolseparatorArchivesDeleteAll;
        private ToolStripMenuItem menuitemArchivesDeleteAll;
        private ToolStripMenuItem menuitemArchivesDeleteAllConfigured;
        private ContextMenuStrip contextmenuDatapoints;
        private ToolStripMenuItem menuitemDatapointsDeleteAllArchives;
        private ToolStripMenuItem menuitemDatapointsDeleteAllConfiguredArchives;
        private ToolStripMenuItem menuitemDatapointsDeleteAllDefaultValues;
        private ContextMenuStrip contextmenuConnection;
        private ToolStripMenuItem menuitemConnectionChangeBaudrate;
        private ContextMenuStrip contextmenuMainboard;
        private ToolStripMenuItem menuitemMainboardGet;
        private ToolStripSeparator toolseparatorMainboardSet;
        private ToolStripMenuItem menuitemMainboardSet;
        private ContextMenuStrip contextmenuRFiSoftware;
        private ToolStripMenuItem menuitemRFiSoftwareGet;
        private ToolStripSeparator toolseparatorRFiSoftwareWrite;
        private ToolStripMenuItem menuitemRFiSoftwareChange;
        private ToolStripMenuItem menuitemRFiSoftwareWrite;
        private ContextMenuStrip contextmenuSettings;
        private ToolStripMenuItem menuitemSettingsEditTemplate;
        private ToolStripMenuItem menuitemSettingsChangeTemplate;
        private ToolStripMenuItem menuitemSettingsRemoveTemplate;
        private ContextMenuStrip contextmenuEEPROM;
        private ToolStripMenuItem menuitemEEPROMEdit;
        private ToolStripMenuItem menuitemEEPROMRead;
        private ToolStripMenuItem menuitemEEPROMGetSize;
        private ToolStripSeparator toolseparatorEEPROMWrite;
        private ToolStripMenuItem menuitemEEPROMWrite;
        private ContextMenuStrip contextmenuSPLSource;
        private ToolStripMenuItem menuitemSPLSourceEdit;
        private ToolStripMenuItem menuitemSPLSourceRead;
        private ContextMenuStrip contextmenuDataflash;
        private ToolStripMenuItem menuitemDataflashInformation;
        private ToolStripSeparator toolseparatorDataflashStatistics;
        private ToolStripMenuItem menuitemDataflashStatistics;
        private ContextMenuStrip contextmenuSystemLog;
        private ToolStripMenuItem menuitemSystemLogRead;
        private ToolStripSeparator toolseparatorSystemLogEraseAll;
        private ToolStripMenuItem menuitemSystemLogEraseAll;
        private ContextMenuStrip contextmenuSystemVariables;
        private ToolStripMenuItem menuitemSystemVariablesRead;
        private ToolStripSeparator toolseparatorSystemVariablesEraseAll;
        private ToolStripMenuItem menuitemSystemVariablesEraseAll;
        private ContextMenuStrip contextmenuGlobalError;
        private ToolStripMenuItem menuitemGlobalErrorGet;
        private ToolStripSeparator toolseparatorGlobalErrorSet;
        private ToolStripMenuItem menuitemGlobalErrorSet;
        private ContextMenuStrip contextmenuUsersSerialNumbersList;
        private ToolStripMenuItem menuitemUserSerialNumbersGet;
        private ToolStripMenuItem menuitemUserSerialNumbersEdit;

        #endregion

        #region Device menus

        /// <summary>A double click runs the first item that the node's menu offers at the connection's right.</summary>
        private void treeviewConnections_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Part nodes carry a DevicePart and data point nodes a DeviceDataPoint. A connection
            // node has neither, so a double click on it does nothing.
            DevicePart part = e.Node.Tag as DevicePart;
            ContextMenuStrip menu = part != null ? part.Menu : e.Node.Tag is DeviceDataPoint ? this.contextmenuDatapoint : null;
            if (menu == null)
                return;
            // Selected first, so the Opening handler and the clicked item act on this node.
            this.treeviewConnections.SelectedNode = e.Node;
            // Runs the same Opening handler a right click would, so Enabled reflects the
            // connection's right before an item is chosen.
            CancelEventHandler opening = part != null ? part.Opening : contextmenuDataPoint_Opening;
            if (opening != null)
                opening(menu, new CancelEventArgs());
            // OfType skips separators. Among the menu items, the first that is available and
            // enabled runs; when a part's first item is disabled at this right, the next enabled
            // one runs.
            ToolStripMenuItem item = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Available && i.Enabled);
            if (item != null)
                item.PerformClick();
        }

        /// <summary>A file dropped on a connection: a software file (Intel HEX or binary) is the device's firmware, any other a file of the device.</summary>
        private void treeviewConnections_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode node = DropNode(e);
            if (node == null)
                return;
            // Selected so that SelectedConnection and the captions refer to the connection dropped
            // on.
            this.treeviewConnections.SelectedNode = node;
            foreach (string fileName in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                // Each file is read and HEX converted. An unreadable file was already reported and
                // is skipped, and the rest still go.
                byte[] data = ReadFile(fileName);
                if (data == null)
                    continue;
                string extension = Path.GetExtension(fileName);
                // A HEX or binary software file is firmware: it needs the firmware right and a
                // confirmation per file. Any other file needs the file system right and is written
                // without asking. Without the right, the file is skipped silently.
                if (HexSoftware.HexFileExtension.Equals(extension, StringComparison.OrdinalIgnoreCase) || HexSoftware.BinaryFileExtension.Equals(extension, StringComparison.OrdinalIgnoreCase))
                {
                    if (AccessRightsChecker.HasFirmwareWrite(SelectedAccessRight) && Confirm(this.menuitemSoftwareWrite))
                        RunSetAction(SelectedConnection.CreateSendSoftwareAction(data), this.menuitemSoftwareWrite);
                }
                else if (AccessRightsChecker.HasFileSystemCreate(SelectedAccessRight))
                {
                    // Written to drive 0 under its own name, such as "0:" plus the separator plus
                    // "log.txt".
                    string remote = string.Concat("0:", Eldarix.DirectorySeparator, Path.GetFileName(fileName));
                    RunAction(SelectedConnection.CreateWriteServiceBinaryAction(PacketL7.IOA_FileTransfer, remote, data), delegate
                    {
                        ShowResult(string.Format(Strings.Message_FileWritten_Format, remote));
                    });
                }
            }
        }

        private void treeviewConnections_DragOver(object sender, DragEventArgs e)
        {
            // Copy is offered only over a connection that would accept the drop.
            e.Effect = DropNode(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>The node of a logged-in connection under the dropped files; null when files are not dropped there.</summary>
        private TreeNode DropNode(DragEventArgs e)
        {
            // Only files dragged from the shell are accepted.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return null;
            // The drop point comes in screen coordinates and must be converted to the tree's.
            TreeNode node = this.treeviewConnections.GetNodeAt(this.treeviewConnections.PointToClient(new System.Drawing.Point(e.X, e.Y)));
            if (node == null)
                return null;
            // Any node of a connection counts as the connection.
            node = ConnectionNode(node);
            // A connection that has not logged in takes no files.
            return GetAccessRight((Connection)node.Tag).AccessRight != AccessRight.None ? node : null;
        }

        #region Date and time

        private void contextmenuDateTime_Opening(object sender, CancelEventArgs e)
        {
            // Reading the time needs no right; setting it and the RTC setup each have their own.
            AccessRight right = SelectedAccessRight;
            this.menuitemDateTimeSetCurrent.Enabled = this.menuitemDateTimeSet.Enabled = AccessRightsChecker.HasDateTimeChange(right);
            this.menuitemRTCSetup.Enabled = AccessRightsChecker.HasRTCSetup(right);
        }

        private void menuitemDateTimeGet_Click(object sender, EventArgs e)
        {
            RunAction(SelectedConnection.GetDateTime(), delegate(EvrivikAction action)
            {
                // The counter value is the device's time, converted to a DateTime.
                ShowResult(string.Format(Strings.Message_DateTime_Format, Evrivik.Utils.EvrivikTimeToDateTime(action.ReceivedData[0].CounterValue)));
            });
        }

        private void menuitemDateTimeSetCurrent_Click(object sender, EventArgs e)
        {
            // Sets the computer's current local time.
            RunSetAction(SelectedConnection.CreateSetDateTimeAction(DateTime.Now), sender);
        }

        private void menuitemDateTimeSet_Click(object sender, EventArgs e)
        {
            // Prefilled with now and parsed in the current culture, so the user types the format
            // shown.
            string text = Ask(sender, Strings.Label_DateTime, DateTime.Now.ToString(CultureInfo.CurrentCulture), false);
            DateTime time;
            if (text == null)
                return;
            if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out time))
                ShowError(string.Format(Strings.Message_InvalidValue_Format, text));
            else
                RunSetAction(SelectedConnection.CreateSetDateTimeAction(time), sender);
        }

        /// <summary>Reads the RTC setup into its dialog; OK writes it back.</summary>
        private void menuitemRTCSetup_Click(object sender, EventArgs e)
        {
            // Captured so the write goes to this connection even if the selection changes while
            // the dialog is open.
            Connection connection = SelectedConnection;
            RunAction(connection.CreateGetDataAction(true, PacketL7.IOA_RTCSetup), delegate(EvrivikAction action)
            {
                // The dialog edits the parsed setup in place; a cancel writes nothing.
                Packet_RTCSetup setup = Packet_RTCSetup.ParseFrom(action.ReceivedData[0].Data);
                using (RTCSetupForm form = new RTCSetupForm())
                {
                    form.SetData(setup);
                    if (form.ShowDialog(this) != DialogResult.OK)
                        return;
                    form.GetData(setup);
                }
                // The edited setup goes back to the same IOA it was read from.
                RunSetAction(connection.SetShortBinaryData(true, PacketL7.IOA_RTCSetup, setup.ToShortBinary()), sender);
            });
        }

        #endregion

        #region Software

        private void contextmenuSoftware_Opening(object sender, CancelEventArgs e)
        {
            AccessRight right = SelectedAccessRight;
            this.menuitemSoftwareWrite.Enabled = AccessRightsChecker.HasFirmwareWrite(right);
            // The work mode item also needs at least one mode from the database.
            this.menuitemSoftwareWorkMode.Enabled = AccessRightsChecker.HasWorkModeSet(right) && this.menuitemSoftwareWorkMode.HasDropDownItems;
        }

        private void menuitemSoftwareVersion_Click(object sender, EventArgs e)
        {
            // The counter value is the software version.
            ShowValue(PacketL7.IOA_SWID, value => Evrivik.Utils.VerziaSWToString(value.CounterValue));
        }

        private void menuitemSoftwareWrite_Click(object sender, EventArgs e)
        {
            // HEX and binary software files are offered; AskFile converts a HEX file.
            byte[] software = AskFile(Evrivik.Utils.CreateDialogFilter(Strings.SoftwareFiles, "*" + HexSoftware.HexFileExtension + ";*" + HexSoftware.BinaryFileExtension, true, true));
            if (software != null && Confirm(sender))
                RunSetAction(SelectedConnection.CreateSendSoftwareAction(software), sender);
        }

        private void menuitemRestart_Click(object sender, EventArgs e)
        {
            if (Confirm(sender))
                RunSetAction(SelectedConnection.CreateRestartDeviceAction(), sender);
        }

        /// <summary>One of the work modes the database names.</summary>
        private void menuitemSoftwareWorkMode_Click(object sender, EventArgs e)
        {
            // The clicked item's Tag is the work mode value the constructor stored.
            RunSetAction(SelectedConnection.SetCounterData(true, PacketL7.IOA_WorkMode, (uint)((ToolStripItem)sender).Tag), sender);
        }

        #endregion

        #region Monitoring and settings templates

        private void contextmenuMonitoring_Opening(object sender, CancelEventArgs e)
        {
            // Showing monitoring only needs the part's right; the data form has its own.
            this.menuitemGetData.Enabled = AccessRightsChecker.HasGetDataForm(SelectedAccessRight);
        }

        /// <summary>Runs open with the selected connection's data once its configuration is read (read first where it is not).</summary>
        private void WithConfiguration(MethodInvoker<ConnectionUIData> open)
        {
            ConnectionUIData data = SelectedUIData;
            // Configuration is null when it was never read or its definition is unknown; in both
            // cases it is read again. Even when it is still null after the read, open runs.
            if (data.Configuration != null)
                open(data);
            else
                ReadServiceBinary(data, PacketL7.IOA_Configuration, delegate { open(data); });
        }

        private void menuitemMonitoringShow_Click(object sender, EventArgs e)
        {
            // Monitoring, its templates and the data form all need the connection's parsed
            // configuration.
            WithConfiguration(data => MonitoringForm.Open(this, data));
        }

        private void menuitemMonitoringEditTemplate_Click(object sender, EventArgs e)
        {
            // True selects the monitoring templates; the settings handlers below pass false.
            WithConfiguration(data => Config5TemplatesEditorForm.Open(this, data, true));
        }

        private void menuitemMonitoringChangeTemplate_Click(object sender, EventArgs e)
        {
            WithConfiguration(data => DeviceTemplates.Change(this, data, true));
        }

        private void menuitemMonitoringRemoveTemplate_Click(object sender, EventArgs e)
        {
            WithConfiguration(data => DeviceTemplates.Remove(this, data, true));
        }

        private void menuitemGetData_Click(object sender, EventArgs e)
        {
            WithConfiguration(data => GetDataForm.Open(this, data));
        }

        private void menuitemSettingsEditTemplate_Click(object sender, EventArgs e)
        {
            WithConfiguration(data => Config5TemplatesEditorForm.Open(this, data, false));
        }

        private void menuitemSettingsChangeTemplate_Click(object sender, EventArgs e)
        {
            WithConfiguration(data => DeviceTemplates.Change(this, data, false));
        }

        private void menuitemSettingsRemoveTemplate_Click(object sender, EventArgs e)
        {
            WithConfiguration(data => DeviceTemplates.Remove(this, data, false));
        }

        #endregion

        #region Configuration, users, calibration, EEPROM

        private void contextmenuConfiguration_Opening(object sender, CancelEventArgs e)
        {
            // The service and server users share one right; the three write items share another.
            AccessRight right = SelectedAccessRight;
            this.menuitemConfigurationServiceUser.Enabled = this.menuitemConfigurationServerUser.Enabled = AccessRightsChecker.HasServiceUserChange(right);
            this.menuitemConfigurationManufacturer.Enabled = AccessRightsChecker.HasManufacturerChange(right);
            this.menuitemConfigurationWrite.Enabled = this.menuitemConfigurationWriteTemplatesAuto.Enabled = this.menuitemConfigurationWriteTemplatesManual.Enabled = AccessRightsChecker.HasConfigurationWrite(right);
        }

        private void menuitemConfigurationEdit_Click(object sender, EventArgs e)
        {
            // Edits the kept configuration when there is one; Read below always reads afresh.
            EditServiceBinary(PacketL7.IOA_Configuration, true);
        }

        private void menuitemConfigurationRead_Click(object sender, EventArgs e)
        {
            ReadServiceBinary(PacketL7.IOA_Configuration, sender);
        }

        private void menuitemConfigurationEditWithoutTemplate_Click(object sender, EventArgs e)
        {
            EditServiceBinary(PacketL7.IOA_Configuration, false);
        }

        private void menuitemUsersChangeServiceUser_Click(object sender, EventArgs e)
        {
            // Each user item writes the record at its own IOA; the users menu uses these handlers
            // too.
            ChangeUser(PacketL7.IOA_ServiceUser, sender);
        }

        private void menuitemUsersManufacturer_Click(object sender, EventArgs e)
        {
            ChangeUser(PacketL7.IOA_Manufacturer, sender);
        }

        private void menuitemUsersServer_Click(object sender, EventArgs e)
        {
            ChangeUser(PacketL7.IOA_ServerUser, sender);
        }

        /// <summary>Writes the configuration, users or calibration: the menu the item stands in says which.</summary>
        private void menuitemConfigurationWrite_Click(object sender, EventArgs e)
        {
            // Shared by the write items of three menus; the sender decides the IOA, and any other
            // item writes the configuration.
            uint ioa = sender == this.menuitemUsersWrite ? PacketL7.IOA_Users : sender == this.menuitemCalibrationWrite ? PacketL7.IOA_Calibration : PacketL7.IOA_Configuration;
            WriteServiceBinary(ioa, sender);
        }

        /// <summary>Writes the settings library that the device's configuration names to the device's template file.</summary>
        private void menuitemConfigurationWriteTemplatesAuto_Click(object sender, EventArgs e)
        {
            WithConfiguration(delegate(ConnectionUIData data)
            {
                string fileName;
                // Null when no library is loaded, and then nothing is written.
                ConfigurationTemplateList list = DeviceTemplates.Load(this, data, false, out fileName);
                if (list != null)
                    WriteTemplateFile(data.Connection, list.Guid, fileName, sender);
            });
        }

        /// <summary>Writes a library the user picks to the device's template file.</summary>
        private void menuitemConfigurationWriteTemplatesManual_Click(object sender, EventArgs e)
        {
            string fileName = AskFileName(Evrivik.Utils.CreateDialogFilter(Strings.TemplateLibraries, "*" + ConfigurationTemplatesManager.FileExtension, true, true));
            if (fileName == null)
                return;
            ConfigurationTemplateList list;
            try
            {
                // A library that fails to load is shown, and nothing is written.
                list = ConfigurationTemplatesManager.Load(fileName);
            }
            catch (Exception ex)
            {
                ExceptionForm.Show(this, ex, false);
                return;
            }
            WriteTemplateFile(SelectedConnection, list.Guid, fileName, sender);
        }

        private void WriteTemplateFile(Connection connection, Guid guid, string libraryFile, object item)
        {
            // The template file is built from the library's Guid and file, and sent by file
            // transfer to the device's template path.
            RunSetAction(connection.CreateWriteServiceBinaryAction(PacketL7.IOA_FileTransfer, Eldarix.TemplateBinaryPath, DeviceTemplates.CreateTemplateFile(guid, libraryFile)), item);
        }

        private void contextmenuUsers_Opening(object sender, CancelEventArgs e)
        {
            AccessRight right = SelectedAccessRight;
            // Same rights as in the configuration menu.
            this.menuitemUsersServiceUser.Enabled = this.menuitemUsersServer.Enabled = AccessRightsChecker.HasServiceUserChange(right);
            this.menuitemUsersManufacturer.Enabled = AccessRightsChecker.HasManufacturerChange(right);
            this.menuitemUsersWrite.Enabled = AccessRightsChecker.HasUsersWrite(right);
        }

        private void menuitemUsersEdit_Click(object sender, EventArgs e)
        {
            EditServiceBinary(PacketL7.IOA_Users, true);
        }

        private void menuitemUsersRead_Click(object sender, EventArgs e)
        {
            ReadServiceBinary(PacketL7.IOA_Users, sender);
        }

        private void menuitemUsersEditWithoutTemplate_Click(object sender, EventArgs e)
        {
            EditServiceBinary(PacketL7.IOA_Users, false);
        }

        private void contextmenuCalibration_Opening(object sender, CancelEventArgs e)
        {
            // Reading and editing need only the part's right; writing needs its own.
            this.menuitemCalibrationWrite.Enabled = AccessRightsChecker.HasCalibrationWrite(SelectedAccessRight);
        }

        private void menuitemCalibrationEdit_Click(object sender, EventArgs e)
        {
            EditServiceBinary(PacketL7.IOA_Calibration, true);
        }

        private void menuitemCalibrationRead_Click(object sender, EventArgs e)
        {
            ReadServiceBinary(PacketL7.IOA_Calibration, sender);
        }

        private void menuitemCalibrationEditWithoutTemplate_Click(object sender, EventArgs e)
        {
            EditServiceBinary(PacketL7.IOA_Calibration, false);
        }

        private void contextmenuEEPROM_Opening(object sender, CancelEventArgs e)
        {
            // The node shows only at HasEEPROMEdit; writing takes the same right.
            this.menuitemEEPROMWrite.Enabled = AccessRightsChecker.HasEEPROMEdit(SelectedAccessRight);
        }

        private void menuitemEEPROMEdit_Click(object sender, EventArgs e)
        {
            EditServiceBinary(PacketL7.IOA_EEPROMBinary, true);
        }

        private void menuitemEEPROMRead_Click(object sender, EventArgs e)
        {
            ReadServiceBinary(PacketL7.IOA_EEPROMBinary, sender);
        }

        private void menuitemEEPROMGetSize_Click(object sender, EventArgs e)
        {
            // The counter value is the size.
            ShowValue(PacketL7.IOA_EEPROMSize, value => string.Format(Strings.Message_Size_Format, value.CounterValue));
        }

        private void menuitemEEPROMWrite_Click(object sender, EventArgs e)
        {
            WriteServiceBinary(PacketL7.IOA_EEPROMBinary, sender);
        }

        #endregion

        #region Product, RTU, mainboard, global error, serial numbers

        private void contextmenuProduct_Opening(object sender, CancelEventArgs e)
        {
            // Changing the product takes the serial number right.
            this.menuitemProductSet.Enabled = AccessRightsChecker.HasSerialNumberChange(SelectedAccessRight);
        }

        /// <summary>The product's serial number and object name.</summary>
        private void menuitemProductGet_Click(object sender, EventArgs e)
        {
            Connection connection = SelectedConnection;
            // The object name is read only after the serial read succeeded, and both come from the
            // connection captured here.
            RunAction(connection.CreateGetDataAction(true, PacketL7.IOA_ProductSerialNumber), delegate(EvrivikAction serial)
            {
                RunAction(connection.CreateGetDataAction(true, PacketL7.IOA_ObjectName), delegate(EvrivikAction name)
                {
                    // The object name is text ending at a zero byte.
                    ShowResult(string.Format(Strings.Message_Product_Format, serial.ReceivedData[0].CounterValue, Evrivik.Utils.NullStringToString(name.ReceivedData[0].Data)));
                });
            });
        }

        private void menuitemProductSet_Click(object sender, EventArgs e)
        {
            // Both questions come before anything is written; a cancel or a serial that is not a
            // decimal uint stops without writing.
            string serial = Ask(sender, Strings.Label_ProductSerialNumber, string.Empty, false);
            uint number;
            if (serial == null)
                return;
            if (!uint.TryParse(serial, out number))
            {
                ShowError(string.Format(Strings.Message_InvalidValue_Format, serial));
                return;
            }
            string name = Ask(sender, Strings.Label_ObjectName, string.Empty, false);
            if (name == null)
                return;
            Connection connection = SelectedConnection;
            // The name is written only after the serial number write succeeded. It goes as
            // default-encoded bytes plus a closing zero byte.
            RunAction(connection.SetCounterData(true, PacketL7.IOA_ProductSerialNumber, number), delegate
            {
                RunSetAction(connection.SetShortBinaryData(true, PacketL7.IOA_ObjectName, Encoding.Default.GetBytes(name + '\0')), sender);
            });
        }

        /// <summary>The users' serial numbers list: the product menu and the list's own menu both show it.</summary>
        private void menuitemProductSerialNumbersGet_Click(object sender, EventArgs e)
        {
            RunAction(SelectedConnection.GetLongBinaryData(true, 0, PacketL7.IOA_SerialNumbersList), delegate(EvrivikAction action)
            {
                ShowResult(string.Format(Strings.Message_SerialNumbers_Format, string.Join(Environment.NewLine, SerialNumbers(action.Data))));
            });
        }

        private static IEnumerable<string> SerialNumbers(byte[] list)
        {
            // Four bytes each, read with BitConverter in the computer's byte order. Trailing bytes
            // short of four are ignored, so 10 bytes give two numbers.
            for (int i = 0; i + 4 <= list.Length; i += 4)
                yield return BitConverter.ToUInt32(list, i).ToString(CultureInfo.InvariantCulture);
        }

        private void contextmenuUsersSerialNumbersList_Opening(object sender, CancelEventArgs e)
        {
            // Reading the list needs no right; editing it does.
            this.menuitemUserSerialNumbersEdit.Enabled = AccessRightsChecker.HasSerialsListChange(SelectedAccessRight);
        }

        /// <summary>Reads the list, lets the user edit it one number a line, and writes it back.</summary>
        private void menuitemUserSerialNumbersEdit_Click(object sender, EventArgs e)
        {
            Connection connection = SelectedConnection;
            RunAction(connection.GetLongBinaryData(true, 0, PacketL7.IOA_SerialNumbersList), delegate(EvrivikAction action)
            {
                // The edit starts from the list read from the device, one number a line.
                string text = Ask(sender, Strings.Label_SerialNumbers, string.Join(Environment.NewLine, SerialNumbers(action.Data)), true);
                if (text == null)
                    return;
                BinaryBuffer list = new BinaryBuffer();
                // Blank lines are dropped and each line is trimmed. The first line that is not a
                // decimal uint stops everything, so nothing is written. An empty text writes an
                // empty list.
                foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    uint number;
                    if (!uint.TryParse(line.Trim(), out number))
                    {
                        ShowError(string.Format(Strings.Message_InvalidValue_Format, line));
                        return;
                    }
                    // Each number is appended at the buffer's end, so the numbers keep the text's
                    // order.
                    list.SetUInt32(list.Size, number);
                }
                RunSetAction(connection.CreateWriteServiceBinaryAction(PacketL7.IOA_SerialNumbersList, string.Empty, list.ToArray()), sender);
            });
        }

        private void contextmenuRTU_Opening(object sender, CancelEventArgs e)
        {
            // Setting the COA needs its own right.
            this.menuitemRTUSetCOA.Enabled = AccessRightsChecker.HasCOAChange(SelectedAccessRight);
        }

        private void menuitemRTUGetCOA_Click(object sender, EventArgs e)
        {
            ShowValue(PacketL7.IOA_COA, value => string.Format(Strings.Message_COA_Format, value.CounterValue));
        }

        private void menuitemRTUSetCOA_Click(object sender, EventArgs e)
        {
            // The COA must be a decimal uint.
            string text = Ask(sender, Strings.Label_COA, string.Empty, false);
            uint coa;
            if (text == null)
                return;
            if (!uint.TryParse(text, out coa))
                ShowError(string.Format(Strings.Message_InvalidValue_Format, text));
            else
                RunSetAction(SelectedConnection.SetCounterData(true, PacketL7.IOA_COA, coa), sender);
        }

        private void contextmenuMainboard_Opening(object sender, CancelEventArgs e)
        {
            // Setting the mainboard SUID takes the serial number right.
            this.menuitemMainboardSet.Enabled = AccessRightsChecker.HasSerialNumberChange(SelectedAccessRight);
        }

        private void menuitemMainboardGet_Click(object sender, EventArgs e)
        {
            // The SUID is the first data item's bytes, formatted as text.
            ShowValue(PacketL7.IOA_MainboardSUID, value => string.Format(Strings.Message_SUID_Format, Evrivik.Utils.SUIDToString(value.Data)));
        }

        private void menuitemMainboardSet_Click(object sender, EventArgs e)
        {
            string text = Ask(sender, Strings.Label_SUID, string.Empty, false);
            if (text != null)
                RunSetAction(SelectedConnection.SetShortBinaryData(true, PacketL7.IOA_MainboardSUID, Evrivik.Utils.StringToSUID(text)), sender);
        }

        private void contextmenuGlobalError_Opening(object sender, CancelEventArgs e)
        {
            this.menuitemGlobalErrorSet.Enabled = AccessRightsChecker.HasGlobalErrorSet(SelectedAccessRight);
        }

        private void menuitemGlobalErrorGet_Click(object sender, EventArgs e)
        {
            ShowValue(PacketL7.IOA_GlobalError, value => string.Format(Strings.Message_GlobalError_Format, value.CounterValue));
        }

        /// <summary>Clears the global error.</summary>
        private void menuitemGlobalErrorSet_Click(object sender, EventArgs e)
        {
            // Writing 0 is what clears the error.
            RunSetAction(SelectedConnection.SetCounterData(true, PacketL7.IOA_GlobalError, 0), sender);
        }

        #endregion

        #region Data points and archives

        private void contextmenuDataPoint_Opening(object sender, CancelEventArgs e)
        {
            AccessRight right = SelectedAccessRight;
            // Deleting the archive and the default value share the archive delete right.
            this.menuitemDataPointSetValue.Enabled = AccessRightsChecker.HasDatapointSetValue(right);
            this.menuitemDataPointDeleteArchive.Enabled = this.menuitemDatapointDeleteDefaultValue.Enabled = AccessRightsChecker.HasArchiveDelete(right);
        }

        /// <summary>Sets the data point's value, given as its type reads it.</summary>
        private void menuitemDataPointSetValue_Click(object sender, EventArgs e)
        {
            DeviceDataPoint point = SelectedDataPoint;
            // The prompt names the point and its type, because the type decides how the text is
            // read.
            string text = Ask(sender, string.Format(Strings.Label_Value_Format, point.Caption, point.Type), string.Empty, false);
            if (text == null)
                return;
            Connection connection = SelectedConnection;
            EvrivikAction action;
            try
            {
                // Each type has its own setter and number type, parsed in the current culture. The
                // default case takes analog and any other type as a float.
                switch (point.Type)
                {
                    case DataPointType.Digital:
                        action = connection.SetDigitalData(false, point.Id, byte.Parse(text, CultureInfo.CurrentCulture));
                        break;
                    case DataPointType.DoubleDigital:
                        action = connection.SetDoubleDigitalData(false, point.Id, byte.Parse(text, CultureInfo.CurrentCulture));
                        break;
                    case DataPointType.Counter:
                        action = connection.SetCounterData(false, point.Id, uint.Parse(text, CultureInfo.CurrentCulture));
                        break;
                    case DataPointType.LongCounter:
                        action = connection.SetLongCounterData(false, point.Id, ulong.Parse(text, CultureInfo.CurrentCulture));
                        break;
                    case DataPointType.Integer:
                        action = connection.SetIntegerData(false, point.Id, int.Parse(text, CultureInfo.CurrentCulture));
                        break;
                    default:
                        action = connection.SetAnalogData(false, point.Id, float.Parse(text, CultureInfo.CurrentCulture));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only a text that does not parse or does not fit the type counts as an invalid
                // value; any other exception is thrown on.
                if (!(ex is FormatException || ex is OverflowException))
                    throw;
                ShowError(string.Format(Strings.Message_InvalidValue_Format, text));
                return;
            }
            RunSetAction(action, sender);
        }

        private void menuitemDataPointDeleteArchive_Click(object sender, EventArgs e)
        {
            // The data point's id is the counter value of the delete command.
            if (Confirm(sender))
                RunSetAction(SelectedConnection.SetCounterData(true, PacketL7.IOA_DeleteArchive, SelectedDataPoint.Id), sender);
        }

        private void menuitemDatapointDeleteDefaultValue_Click(object sender, EventArgs e)
        {
            if (Confirm(sender))
                RunSetAction(SelectedConnection.SetCounterData(true, PacketL7.IOA_DeleteDataPointDefaultValue, SelectedDataPoint.Id), sender);
        }

        private void contextmenuArchives_Opening(object sender, CancelEventArgs e)
        {
            this.menuitemArchivesDeleteAll.Enabled = this.menuitemArchivesDeleteAllConfigured.Enabled = AccessRightsChecker.HasArchivesDeleteAll(SelectedAccessRight);
        }

        /// <summary>Reads the archive records of all data points and shows them in a window.</summary>
        private void menuitemArchivesViewer_Click(object sender, EventArgs e)
        {
            ConnectionUIData data = SelectedUIData;
            // Reads all data points over the whole device time range, from the minimum date to the
            // maximum.
            RunAction(data.Connection.CreateGetArchiveDataAction(false, 0, 0, Evrivik.Utils.MinEvrivikDateTime, Evrivik.Utils.MaxEvrivikDateTime), delegate(EvrivikAction action)
            {
                ShowDocument(new ArchivesForm(data, action.ReceivedData));
            });
        }

        /// <summary>Deletes all archives: the archives menu and the data points menu both offer it.</summary>
        private void menuitemArchivesDeleteAll_Click(object sender, EventArgs e)
        {
            // Command is the digital value these one-shot commands carry.
            if (Confirm(sender))
                RunSetAction(SelectedConnection.SetDigitalData(true, PacketL7.IOA_DeleteAllArchives, Command), sender);
        }

        private void menuitemDatapointsDeleteAllConfiguredArchives_Click(object sender, EventArgs e)
        {
            if (Confirm(sender))
                RunSetAction(SelectedConnection.SetDigitalData(true, PacketL7.IOA_DeleteAllConfiguredArchives, Command), sender);
        }

        private void contextmenuDatapoints_Opening(object sender, CancelEventArgs e)
        {
            // The three items of the Data points menu share the delete-all right.
            this.menuitemDatapointsDeleteAllArchives.Enabled = this.menuitemDatapointsDeleteAllConfiguredArchives.Enabled = this.menuitemDatapointsDeleteAllDefaultValues.Enabled = AccessRightsChecker.HasArchivesDeleteAll(SelectedAccessRight);
        }

        private void menuitemDatapointsDeleteAllDefaultValues_Click(object sender, EventArgs e)
        {
            if (Confirm(sender))
                RunSetAction(SelectedConnection.SetDigitalData(true, PacketL7.IOA_DeleteAllDefaultValues, Command), sender);
        }

        #endregion

        #region Connection, RFi software

        private void menuitemConnectionBaudrate_Click(object sender, EventArgs e)
        {
            // The Tag holds the baud rate enum; the action takes its number.
            if (Confirm(sender))
                RunSetAction(SelectedConnection.CreateSetBaudrateAction((int)(Eldarix.Baudrate)((ToolStripItem)sender).Tag), sender);
        }

        private void contextmenuRFiSoftware_Opening(object sender, CancelEventArgs e)
        {
            // Changing and writing RFi software take the firmware right.
            this.menuitemRFiSoftwareChange.Enabled = this.menuitemRFiSoftwareWrite.Enabled = AccessRightsChecker.HasFirmwareWrite(SelectedAccessRight);
        }

        private void menuitemRFiSoftwareGet_Click(object sender, EventArgs e)
        {
            // The counter value is the RFi software version.
            ShowValue(PacketL7.IOA_RFiSoftwareVersion, value => Evrivik.Utils.VerziaSWToString(value.CounterValue));
        }

        /// <summary>The RFi module takes the RFi software written to the device.</summary>
        private void menuitemRFiSoftwareChange_Click(object sender, EventArgs e)
        {
            if (Confirm(sender))
                RunSetAction(SelectedConnection.SetDigitalData(true, PacketL7.IOA_RFiSoftwareChange, Command), sender);
        }

        private void menuitemRFiSoftwareWrite_Click(object sender, EventArgs e)
        {
            byte[] software = AskFile(Evrivik.Utils.CreateDialogFilter(Strings.SoftwareFiles, "*" + HexSoftware.HexFileExtension + ";*" + HexSoftware.BinaryFileExtension, true, true));
            if (software != null && Confirm(sender))
                RunSetAction(SelectedConnection.CreateSendRFiSoftwareAction(software), sender);
        }

        #endregion

        #region SPL source, data flash

        /// <summary>Reads the device's SPL source (the zipped source the SPL compiler makes) into the connection's sources; then runs read with it.</summary>
        private void ReadSPLSource(ConnectionUIData data, MethodInvoker<SPLSourceInformation> read)
        {
            // The main source file is read from the device by file transfer.
            string remote = Eldarix.SPLMainSourcePath;
            RunAction(data.Connection.CreateReadServiceBinaryAction(PacketL7.IOA_FileTransfer, remote), delegate(EvrivikAction action)
            {
                // Each connection's sources are unzipped into a temporary folder of their own.
                string folder = Path.Combine(Path.GetTempPath(), "K2config", data.Connection.Guid.ToString("N"));
                // Merge takes the read file into the connection's sources and gives their
                // information to read.
                read(data.SPLSources.Merge(remote, new BinaryBuffer(action.Data), folder));
            });
        }

        /// <summary>Opens the source in the editor, read from the device first where it has not been.</summary>
        private void menuitemSPLSourceEdit_Click(object sender, EventArgs e)
        {
            ConnectionUIData data = SelectedUIData;
            // Looked up by the main source's file name; when it has not been read yet, it is read
            // first.
            SPLSourceInformation information = data.SPLSources[FileInfo.GetFileName(Eldarix.SPLMainSourcePath)];
            if (information != null)
                ShowDocument(new SPLSourceForm(information));
            else
                ReadSPLSource(data, read => ShowDocument(new SPLSourceForm(read)));
        }

        /// <summary>Reads the source and shows its text.</summary>
        private void menuitemSPLSourceRead_Click(object sender, EventArgs e)
        {
            // Always reads afresh; the window title joins the source name with the connection's
            // text.
            ReadSPLSource(SelectedUIData, read => ShowDocument(new TextForm(string.Format(Strings.FormTextWithConnection, read.Name, SelectedConnection.Text), read.Text)));
        }

        private void menuitemDataflashInformation_Click(object sender, EventArgs e)
        {
            // The counter value is what the data flash has written.
            ShowValue(PacketL7.IOA_DataFlashWriteInfo, value => string.Format(Strings.Message_DataflashWritten_Format, value.CounterValue));
        }

        /// <summary>Reads the data flash statistics into their dialog.</summary>
        private void menuitemDataflashStatistics_Click(object sender, EventArgs e)
        {
            RunAction(SelectedConnection.CreateGetDataAction(true, PacketL7.IOA_DataFlashStatistics), delegate(EvrivikAction action)
            {
                byte[] data = action.ReceivedData[0].Data;
                // Null or shorter than 24 bytes is shown as an invalid value in hex.
                if (data == null || data.Length < 4 * DataFlashStatisticsCount)
                {
                    ShowError(string.Format(Strings.Message_InvalidValue_Format, HexEncoding.ToString(data ?? new byte[0])));
                    return;
                }
                int[] values = new int[DataFlashStatisticsCount];
                // Value i comes from bytes 4i to 4i + 3 in the computer's byte order, so values[2]
                // comes from bytes 8 to 11.
                for (int i = 0; i < values.Length; i++)
                    values[i] = BitConverter.ToInt32(data, 4 * i);
                using (DataFlashStatisticsDetailsForm form = new DataFlashStatisticsDetailsForm())
                {
                    // Passed in the order the comment at the top of the class gives.
                    form.SetData(values[0], values[1], values[2], values[3], values[4], values[5]);
                    form.ShowDialog(this);
                }
            });
        }

        #endregion

        #region System log, system variables

        private void contextmenuSystemLog_Opening(object sender, CancelEventArgs e)
        {
            this.menuitemSystemLogEraseAll.Enabled = AccessRightsChecker.HasEraseSystemLog(SelectedAccessRight);
        }

        /// <summary>Reads the whole system log and shows it, as the device keeps it, in a window.</summary>
        private void menuitemSystemLogRead_Click(object sender, EventArgs e)
        {
            Connection connection = SelectedConnection;
            // The whole device time range; the log is shown raw as a hex dump.
            RunAction(connection.CreateReadSystemLogAction(0, Evrivik.Utils.MinEvrivikDateTime, Evrivik.Utils.MaxEvrivikDateTime), delegate(EvrivikAction action)
            {
                ShowDocument(new TextForm(string.Format(Strings.FormTextWithConnection, Strings.Node_SystemLog, connection.Text), HexDump(action.Data)));
            });
        }

        /// <summary>Sixteen bytes a line, each line after its offset.</summary>
        private static string HexDump(byte[] data)
        {
            StringBuilder text = new StringBuilder();
            // The offset comes first, in 8 hex digits, then up to 16 bytes. With 20 bytes there
            // are two lines, at 00000000 with 16 bytes and at 00000010 with 4 bytes.
            for (int offset = 0; offset < data.Length; offset += 16)
                text.AppendFormat(CultureInfo.InvariantCulture, "{0:X8}  {1}{2}", offset, HexEncoding.ToString(data, offset, Math.Min(16, data.Length - offset), false), Environment.NewLine);
            return text.ToString();
        }

        private void menuitemSystemLogEraseAll_Click(object sender, EventArgs e)
        {
            // Erasing sends the digital command value to the erase IOA.
            if (Confirm(sender))
                RunSetAction(SelectedConnection.SetDigitalData(true, PacketL7.IOA_EraseAll_SystemLog, Command), sender);
        }

        private void contextmenuSystemVariables_Opening(object sender, CancelEventArgs e)
        {
            this.menuitemSystemVariablesEraseAll.Enabled = AccessRightsChecker.HasEraseSystemVariables(SelectedAccessRight);
        }

        /// <summary>Opens the system variables window for the connection, which reads them.</summary>
        private void menuitemSystemVariablesRead_Click(object sender, EventArgs e)
        {
            SystemVariablesForm form = new SystemVariablesForm();
            // The connection is set before the window is shown, and the read starts after it is
            // shown.
            form.Connection = SelectedConnection;
            ShowDocument(form);
            form.ActionRefresh();
        }

        private void menuitemSystemVariablesEraseAll_Click(object sender, EventArgs e)
        {
            if (Confirm(sender))
                RunSetAction(SelectedConnection.SetDigitalData(true, PacketL7.IOA_EraseAll_SystemVariables, Command), sender);
        }

        #endregion

        #endregion
    }
}
