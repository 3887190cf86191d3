using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Protocols;

namespace K2config
{
    /// <summary>
    /// The logic half of the connections window: one tree node per connection, showing its state
    /// and access right, with disconnect and log-out; the hub the documents ask about a connection.
    /// </summary>
    public partial class ActiveConnectionsForm
    {
        private static ActiveConnectionsForm instance;

        /// <summary>The one connections window; a new one after the last was disposed.</summary>
        public static ActiveConnectionsForm Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                    instance = new ActiveConnectionsForm();
                return instance;
            }
        }

        public ActiveConnectionsForm()
        {
            InitializeComponent();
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
                foreach (TreeNode node in this.treeviewConnections.Nodes)
                    yield return (Connection)node.Tag;
            }
        }

        /// <summary>The connection of the selected node; null when none is selected.</summary>
        public Connection SelectedConnection
        {
            get
            {
                TreeNode node = this.treeviewConnections.SelectedNode;
                return node != null ? node.Tag as Connection : null;
            }
        }

        /// <summary>Adds a node for a new connection and connects it with the given settings.</summary>
        public Connection Connect(SSPCommSettings settings)
        {
            Connection connection = new Connection();
            TreeNode node = new TreeNode();
            node.Tag = connection;
            node.ContextMenuStrip = this.contextmenuConnection;
            this.treeviewConnections.Nodes.Add(node);
            this.treeviewConnections.SelectedNode = node;
            connection.StateChanged += ConnectionChanged;
            connection.AccessRightChanged += ConnectionChanged;
            connection.Connect(settings);
            UpdateNode(node);
            return connection;
        }

        /// <summary>The access right of a connection; none without a connection.</summary>
        public ConnectionAccessRight GetAccessRight(Connection connection)
        {
            return new ConnectionAccessRight(connection != null ? connection.AccessRight : AccessRight.None);
        }

        /// <summary>Reads the device's system variables; completed gets the action with the data.</summary>
        public void ReadSystemVariables(Connection connection, ActionEventHandler completed)
        {
            EvrivikAction action = connection.CreateReadSystemVariablesAction();
            action.Completed += completed;
            connection.AddAction(action);
        }

        /// <summary>Erases one system variable of the device; completed gets the action when it ends.</summary>
        public void EraseOneSystemVariable(Connection connection, string caption, uint id, ActionEventHandler completed)
        {
            EvrivikAction action = connection.SetCounterData(true, PacketL7.IOA_EraseOne_SystemVariable, id);
            action.Caption = caption;
            action.Completed += completed;
            connection.AddAction(action);
        }

        private TreeNode FindNode(Connection connection)
        {
            foreach (TreeNode node in this.treeviewConnections.Nodes)
                if (node.Tag == connection)
                    return node;
            return null;
        }

        private void UpdateNode(TreeNode node)
        {
            Connection connection = (Connection)node.Tag;
            node.Text = string.Format(Strings.ConnectionNode_Format, connection.Text, connection.State, connection.AccessRight);
            UpdateControls();
        }

        private void UpdateControls()
        {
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
            if (this.IsHandleCreated)
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    TreeNode node = FindNode(connection);
                    if (node != null)
                        UpdateNode(node);
                }));
        }

        /// <summary>Ends the connection and removes its node.</summary>
        private void EndConnection(Connection connection, bool logout)
        {
            TreeNode node = FindNode(connection);
            if (node != null)
                node.Remove();
            connection.StateChanged -= ConnectionChanged;
            connection.AccessRightChanged -= ConnectionChanged;
            if (logout)
                connection.Logout();
            connection.Dispose();
            UpdateControls();
        }

        private void toolbuttonDisconnect_Click(object sender, EventArgs e)
        {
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
            UpdateControls();
        }

        /// <summary>A right click selects the node under the mouse, so its menu acts on it.</summary>
        private void treeviewConnections_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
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
                e.Cancel = true;
                Hide();
                return;
            }
            foreach (Connection connection in new List<Connection>(Connections))
                EndConnection(connection, false);
        }

        #region Fields (the controls InitializeComponent creates)

        private IContainer components;
        private ToolStrip toolstripMain;
        private ToolStripButton toolbuttonDisconnect;
        private ToolStripSeparator toolseparatorLogout;
        private ToolStripButton buttonLogout;
        private Evrivik.Controls.TreeView treeviewConnections;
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

        #region Device menus (their bodies are a later issue)

        private void treeviewConnections_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e) { }
        private void treeviewConnections_DragDrop(object sender, DragEventArgs e) { }
        private void treeviewConnections_DragOver(object sender, DragEventArgs e) { }
        private void contextmenuDateTime_Opening(object sender, CancelEventArgs e) { }
        private void menuitemDateTimeGet_Click(object sender, EventArgs e) { }
        private void menuitemDateTimeSetCurrent_Click(object sender, EventArgs e) { }
        private void menuitemDateTimeSet_Click(object sender, EventArgs e) { }
        private void menuitemRTCSetup_Click(object sender, EventArgs e) { }
        private void contextmenuSoftware_Opening(object sender, CancelEventArgs e) { }
        private void menuitemSoftwareVersion_Click(object sender, EventArgs e) { }
        private void menuitemSoftwareWrite_Click(object sender, EventArgs e) { }
        private void menuitemRestart_Click(object sender, EventArgs e) { }
        private void menuitemMonitoringShow_Click(object sender, EventArgs e) { }
        private void menuitemMonitoringEditTemplate_Click(object sender, EventArgs e) { }
        private void menuitemMonitoringChangeTemplate_Click(object sender, EventArgs e) { }
        private void menuitemMonitoringRemoveTemplate_Click(object sender, EventArgs e) { }
        private void menuitemGetData_Click(object sender, EventArgs e) { }
        private void contextmenuConfiguration_Opening(object sender, CancelEventArgs e) { }
        private void menuitemConfigurationEdit_Click(object sender, EventArgs e) { }
        private void menuitemConfigurationRead_Click(object sender, EventArgs e) { }
        private void menuitemConfigurationEditWithoutTemplate_Click(object sender, EventArgs e) { }
        private void menuitemUsersChangeServiceUser_Click(object sender, EventArgs e) { }
        private void menuitemUsersManufacturer_Click(object sender, EventArgs e) { }
        private void menuitemUsersServer_Click(object sender, EventArgs e) { }
        private void menuitemConfigurationWrite_Click(object sender, EventArgs e) { }
        private void menuitemConfigurationWriteTemplatesAuto_Click(object sender, EventArgs e) { }
        private void menuitemConfigurationWriteTemplatesManual_Click(object sender, EventArgs e) { }
        private void contextmenuProduct_Opening(object sender, CancelEventArgs e) { }
        private void menuitemProductGet_Click(object sender, EventArgs e) { }
        private void menuitemProductSet_Click(object sender, EventArgs e) { }
        private void menuitemProductSerialNumbersGet_Click(object sender, EventArgs e) { }
        private void contextmenuUsers_Opening(object sender, CancelEventArgs e) { }
        private void menuitemUsersEdit_Click(object sender, EventArgs e) { }
        private void menuitemUsersRead_Click(object sender, EventArgs e) { }
        private void menuitemUsersEditWithoutTemplate_Click(object sender, EventArgs e) { }
        private void contextmenuCalibration_Opening(object sender, CancelEventArgs e) { }
        private void menuitemCalibrationEdit_Click(object sender, EventArgs e) { }
        private void menuitemCalibrationRead_Click(object sender, EventArgs e) { }
        private void menuitemCalibrationEditWithoutTemplate_Click(object sender, EventArgs e) { }
        private void contextmenuRTU_Opening(object sender, CancelEventArgs e) { }
        private void menuitemRTUGetCOA_Click(object sender, EventArgs e) { }
        private void menuitemRTUSetCOA_Click(object sender, EventArgs e) { }
        private void contextmenuDataPoint_Opening(object sender, CancelEventArgs e) { }
        private void menuitemDataPointSetValue_Click(object sender, EventArgs e) { }
        private void menuitemDataPointDeleteArchive_Click(object sender, EventArgs e) { }
        private void menuitemDatapointDeleteDefaultValue_Click(object sender, EventArgs e) { }
        private void contextmenuArchives_Opening(object sender, CancelEventArgs e) { }
        private void menuitemArchivesViewer_Click(object sender, EventArgs e) { }
        private void menuitemArchivesDeleteAll_Click(object sender, EventArgs e) { }
        private void menuitemDatapointsDeleteAllConfiguredArchives_Click(object sender, EventArgs e) { }
        private void contextmenuDatapoints_Opening(object sender, CancelEventArgs e) { }
        private void menuitemDatapointsDeleteAllDefaultValues_Click(object sender, EventArgs e) { }
        private void contextmenuMainboard_Opening(object sender, CancelEventArgs e) { }
        private void menuitemMainboardGet_Click(object sender, EventArgs e) { }
        private void menuitemMainboardSet_Click(object sender, EventArgs e) { }
        private void contextmenuRFiSoftware_Opening(object sender, CancelEventArgs e) { }
        private void menuitemRFiSoftwareGet_Click(object sender, EventArgs e) { }
        private void menuitemRFiSoftwareChange_Click(object sender, EventArgs e) { }
        private void menuitemRFiSoftwareWrite_Click(object sender, EventArgs e) { }
        private void menuitemSettingsEditTemplate_Click(object sender, EventArgs e) { }
        private void menuitemSettingsChangeTemplate_Click(object sender, EventArgs e) { }
        private void menuitemSettingsRemoveTemplate_Click(object sender, EventArgs e) { }
        private void contextmenuEEPROM_Opening(object sender, CancelEventArgs e) { }
        private void menuitemEEPROMEdit_Click(object sender, EventArgs e) { }
        private void menuitemEEPROMRead_Click(object sender, EventArgs e) { }
        private void menuitemEEPROMGetSize_Click(object sender, EventArgs e) { }
        private void menuitemEEPROMWrite_Click(object sender, EventArgs e) { }
        private void menuitemSPLSourceEdit_Click(object sender, EventArgs e) { }
        private void menuitemSPLSourceRead_Click(object sender, EventArgs e) { }
        private void menuitemDataflashInformation_Click(object sender, EventArgs e) { }
        private void menuitemDataflashStatistics_Click(object sender, EventArgs e) { }
        private void contextmenuSystemLog_Opening(object sender, CancelEventArgs e) { }
        private void menuitemSystemLogRead_Click(object sender, EventArgs e) { }
        private void menuitemSystemLogEraseAll_Click(object sender, EventArgs e) { }
        private void contextmenuSystemVariables_Opening(object sender, CancelEventArgs e) { }
        private void menuitemSystemVariablesRead_Click(object sender, EventArgs e) { }
        private void menuitemSystemVariablesEraseAll_Click(object sender, EventArgs e) { }
        private void menuitemGlobalErrorGet_Click(object sender, EventArgs e) { }
        private void menuitemGlobalErrorSet_Click(object sender, EventArgs e) { }
        private void contextmenuUsersSerialNumbersList_Opening(object sender, CancelEventArgs e) { }
        private void menuitemUserSerialNumbersEdit_Click(object sender, EventArgs e) { }

        #endregion
    }
}
