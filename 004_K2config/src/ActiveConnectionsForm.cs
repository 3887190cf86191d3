/*
 * Builds the dockable connections panel: a toolbar, a drag-and-drop tree view, and per-category
 * context menus whose items route clicks to form handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

using Evrivik;
using Evrivik.Controls;

namespace K2config
{
    public partial class ActiveConnectionsForm : BaseForm, ISortableConfObjects
    {
        #region Private Methods
        /// <summary>
        /// Several items share handlers; the users, calibration and configuration write items all
        /// call menuitemConfigurationWrite_Click.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ActiveConnectionsForm));
            this.toolstripMain = new System.Windows.Forms.ToolStrip();
            this.toolbuttonDisconnect = new System.Windows.Forms.ToolStripButton();
            this.toolseparatorLogout = new System.Windows.Forms.ToolStripSeparator();
            this.buttonLogout = new System.Windows.Forms.ToolStripButton();
            this.treeviewConnections = new Evrivik.Controls.TreeView();
            this.dialogOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.contextmenuDateTime = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemDateTimeGet = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorDateTimeSetCurrent = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemDateTimeSetCurrent = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemDateTimeSet = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorDateTimeRTCSetup = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemRTCSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuSoftware = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemSoftwareVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorSoftwareWrite = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemSoftwareWrite = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorRestart = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemRestart = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemSoftwareWorkMode = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuMonitoring = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemMonitoringShow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorMonitoringEditTemplate = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemMonitoringEditTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemMonitoringChangeTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemMonitoringRemoveTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorMonitoringGetData = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemGetData = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuConfiguration = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemConfigurationEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemConfigurationRead = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemConfigurationEditWithoutTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorConfigurationServiceUser = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemConfigurationServiceUser = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemConfigurationManufacturer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemConfigurationServerUser = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemConfigurationWrite = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemConfigurationWriteTemplatesAuto = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemConfigurationWriteTemplatesManual = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuProduct = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemProductGet = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemProductSet = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorProductSerialNumbersGet = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemProductSerialNumbersGet = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuUsers = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemUsersEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemUsersRead = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemUsersEditWithoutTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorUsersServiceUser = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemUsersServiceUser = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemUsersManufacturer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemUsersServer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemUsersWrite = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuCalibration = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemCalibrationEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemCalibrationRead = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemCalibrationEditWithoutTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorCalibrationWrite = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemCalibrationWrite = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuRTU = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemRTUGetCOA = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorRTUSetCOA = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemRTUSetCOA = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuDatapoint = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemDataPointSetValue = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorDataPointDeleteArchive = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemDataPointDeleteArchive = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemDatapointDeleteDefaultValue = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuArchives = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemArchivesViewer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorArchivesDeleteAll = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemArchivesDeleteAll = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemArchivesDeleteAllConfigured = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuDatapoints = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemDatapointsDeleteAllArchives = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemDatapointsDeleteAllConfiguredArchives = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemDatapointsDeleteAllDefaultValues = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuConnection = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemConnectionChangeBaudrate = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuMainboard = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemMainboardGet = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorMainboardSet = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemMainboardSet = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuRFiSoftware = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemRFiSoftwareGet = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorRFiSoftwareWrite = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemRFiSoftwareChange = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemRFiSoftwareWrite = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuSettings = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemSettingsEditTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemSettingsChangeTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemSettingsRemoveTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuEEPROM = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemEEPROMEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemEEPROMRead = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemEEPROMGetSize = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorEEPROMWrite = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemEEPROMWrite = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuSPLSource = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemSPLSourceEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemSPLSourceRead = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuDataflash = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemDataflashInformation = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorDataflashStatistics = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemDataflashStatistics = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuSystemLog = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemSystemLogRead = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorSystemLogEraseAll = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemSystemLogEraseAll = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuSystemVariables = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemSystemVariablesRead = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorSystemVariablesEraseAll = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemSystemVariablesEraseAll = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuGlobalError = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemGlobalErrorGet = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorGlobalErrorSet = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemGlobalErrorSet = new System.Windows.Forms.ToolStripMenuItem();
            this.contextmenuUsersSerialNumbersList = new System.Windows.Forms.ContextMenuStrip(components);
            this.menuitemUserSerialNumbersGet = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemUserSerialNumbersEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolstripMain.SuspendLayout();
            this.contextmenuDateTime.SuspendLayout();
            this.contextmenuSoftware.SuspendLayout();
            this.contextmenuMonitoring.SuspendLayout();
            this.contextmenuConfiguration.SuspendLayout();
            this.contextmenuProduct.SuspendLayout();
            this.contextmenuUsers.SuspendLayout();
            this.contextmenuCalibration.SuspendLayout();
            this.contextmenuRTU.SuspendLayout();
            this.contextmenuDatapoint.SuspendLayout();
            this.contextmenuArchives.SuspendLayout();
            this.contextmenuDatapoints.SuspendLayout();
            this.contextmenuConnection.SuspendLayout();
            this.contextmenuMainboard.SuspendLayout();
            this.contextmenuRFiSoftware.SuspendLayout();
            this.contextmenuSettings.SuspendLayout();
            this.contextmenuEEPROM.SuspendLayout();
            this.contextmenuSPLSource.SuspendLayout();
            this.contextmenuDataflash.SuspendLayout();
            this.contextmenuSystemLog.SuspendLayout();
            this.contextmenuSystemVariables.SuspendLayout();
            this.contextmenuGlobalError.SuspendLayout();
            this.contextmenuUsersSerialNumbersList.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolstripMain
            // 
            this.toolstripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolstripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolbuttonDisconnect,
            this.toolseparatorLogout,
            this.buttonLogout});
            resources.ApplyResources(this.toolstripMain, "toolstripMain");
            this.toolstripMain.Name = "toolstripMain";
            // 
            // toolbuttonDisconnect
            // 
            this.toolbuttonDisconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolbuttonDisconnect, "toolbuttonDisconnect");
            this.toolbuttonDisconnect.Image = global::K2config.Properties.Resources.ImageStateStop;
            this.toolbuttonDisconnect.Name = "toolbuttonDisconnect";
            this.toolbuttonDisconnect.Click += new System.EventHandler(this.toolbuttonDisconnect_Click);
            // 
            // toolseparatorLogout
            // 
            this.toolseparatorLogout.Name = "toolseparatorLogout";
            resources.ApplyResources(this.toolseparatorLogout, "toolseparatorLogout");
            // 
            // buttonLogout
            // 
            this.buttonLogout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.buttonLogout, "buttonLogout");
            this.buttonLogout.Image = global::K2config.Properties.Resources.ImageLogout;
            this.buttonLogout.Name = "buttonLogout";
            this.buttonLogout.Click += new System.EventHandler(this.buttonLogout_Click);
            // 
            // treeviewConnections
            // 
            this.treeviewConnections.AllowDrop = true;
            resources.ApplyResources(this.treeviewConnections, "treeviewConnections");
            this.treeviewConnections.Name = "treeviewConnections";
            this.treeviewConnections.RightClickSelects = false;
            this.treeviewConnections.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeviewConnections_AfterSelect);
            this.treeviewConnections.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeviewConnections_NodeMouseDoubleClick);
            this.treeviewConnections.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeviewConnections_DragDrop);
            this.treeviewConnections.DragOver += new System.Windows.Forms.DragEventHandler(this.treeviewConnections_DragOver);
            this.treeviewConnections.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeviewConnections_MouseDown);
            // 
            // contextmenuDateTime
            // 
            this.contextmenuDateTime.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemDateTimeGet,
            this.toolseparatorDateTimeSetCurrent,
            this.menuitemDateTimeSetCurrent,
            this.menuitemDateTimeSet,
            this.toolseparatorDateTimeRTCSetup,
            this.menuitemRTCSetup});
            this.contextmenuDateTime.Name = "contextmenuGetDateTime";
            resources.ApplyResources(this.contextmenuDateTime, "contextmenuDateTime");
            this.contextmenuDateTime.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuDateTime_Opening);
            // 
            // menuitemDateTimeGet
            // 
            resources.ApplyResources(this.menuitemDateTimeGet, "menuitemDateTimeGet");
            this.menuitemDateTimeGet.Name = "menuitemDateTimeGet";
            this.menuitemDateTimeGet.Click += new System.EventHandler(this.menuitemDateTimeGet_Click);
            // 
            // toolseparatorDateTimeSetCurrent
            // 
            this.toolseparatorDateTimeSetCurrent.Name = "toolseparatorDateTimeSetCurrent";
            resources.ApplyResources(this.toolseparatorDateTimeSetCurrent, "toolseparatorDateTimeSetCurrent");
            // 
            // menuitemDateTimeSetCurrent
            // 
            this.menuitemDateTimeSetCurrent.Image = global::K2config.Properties.Resources.ImageDateTime;
            this.menuitemDateTimeSetCurrent.Name = "menuitemDateTimeSetCurrent";
            resources.ApplyResources(this.menuitemDateTimeSetCurrent, "menuitemDateTimeSetCurrent");
            this.menuitemDateTimeSetCurrent.Click += new System.EventHandler(this.menuitemDateTimeSetCurrent_Click);
            // 
            // menuitemDateTimeSet
            // 
            this.menuitemDateTimeSet.Name = "menuitemDateTimeSet";
            resources.ApplyResources(this.menuitemDateTimeSet, "menuitemDateTimeSet");
            this.menuitemDateTimeSet.Click += new System.EventHandler(this.menuitemDateTimeSet_Click);
            // 
            // toolseparatorDateTimeRTCSetup
            // 
            this.toolseparatorDateTimeRTCSetup.Name = "toolseparatorDateTimeRTCSetup";
            resources.ApplyResources(this.toolseparatorDateTimeRTCSetup, "toolseparatorDateTimeRTCSetup");
            // 
            // menuitemRTCSetup
            // 
            this.menuitemRTCSetup.Name = "menuitemRTCSetup";
            resources.ApplyResources(this.menuitemRTCSetup, "menuitemRTCSetup");
            this.menuitemRTCSetup.Click += new System.EventHandler(this.menuitemRTCSetup_Click);
            // 
            // contextmenuSoftware
            // 
            this.contextmenuSoftware.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemSoftwareVersion,
            this.toolseparatorSoftwareWrite,
            this.menuitemSoftwareWrite,
            this.toolseparatorRestart,
            this.menuitemRestart,
            this.menuitemSoftwareWorkMode});
            this.contextmenuSoftware.Name = "contextmenuReadSoftware";
            resources.ApplyResources(this.contextmenuSoftware, "contextmenuSoftware");
            this.contextmenuSoftware.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuSoftware_Opening);
            // 
            // menuitemSoftwareVersion
            // 
            resources.ApplyResources(this.menuitemSoftwareVersion, "menuitemSoftwareVersion");
            this.menuitemSoftwareVersion.Name = "menuitemSoftwareVersion";
            this.menuitemSoftwareVersion.Click += new System.EventHandler(this.menuitemSoftwareVersion_Click);
            // 
            // toolseparatorSoftwareWrite
            // 
            this.toolseparatorSoftwareWrite.Name = "toolseparatorSoftwareWrite";
            resources.ApplyResources(this.toolseparatorSoftwareWrite, "toolseparatorSoftwareWrite");
            // 
            // menuitemSoftwareWrite
            // 
            this.menuitemSoftwareWrite.Image = global::K2config.Properties.Resources.ImageSoftware;
            this.menuitemSoftwareWrite.Name = "menuitemSoftwareWrite";
            resources.ApplyResources(this.menuitemSoftwareWrite, "menuitemSoftwareWrite");
            this.menuitemSoftwareWrite.Click += new System.EventHandler(this.menuitemSoftwareWrite_Click);
            // 
            // toolseparatorRestart
            // 
            this.toolseparatorRestart.Name = "toolseparatorRestart";
            resources.ApplyResources(this.toolseparatorRestart, "toolseparatorRestart");
            // 
            // menuitemRestart
            // 
            this.menuitemRestart.Image = global::K2config.Properties.Resources.ImageRefreshAll;
            this.menuitemRestart.Name = "menuitemRestart";
            resources.ApplyResources(this.menuitemRestart, "menuitemRestart");
            this.menuitemRestart.Click += new System.EventHandler(this.menuitemRestart_Click);
            // 
            // menuitemSoftwareWorkMode
            // 
            this.menuitemSoftwareWorkMode.Image = global::K2config.Properties.Resources.ImageProcess;
            this.menuitemSoftwareWorkMode.Name = "menuitemSoftwareWorkMode";
            resources.ApplyResources(this.menuitemSoftwareWorkMode, "menuitemSoftwareWorkMode");
            // 
            // contextmenuMonitoring
            // 
            this.contextmenuMonitoring.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemMonitoringShow,
            this.toolseparatorMonitoringEditTemplate,
            this.menuitemMonitoringEditTemplate,
            this.menuitemMonitoringChangeTemplate,
            this.menuitemMonitoringRemoveTemplate,
            this.toolseparatorMonitoringGetData,
            this.menuitemGetData});
            this.contextmenuMonitoring.Name = "contextmenuMonitoring";
            resources.ApplyResources(this.contextmenuMonitoring, "contextmenuMonitoring");
            // 
            // menuitemMonitoringShow
            // 
            resources.ApplyResources(this.menuitemMonitoringShow, "menuitemMonitoringShow");
            this.menuitemMonitoringShow.Image = global::K2config.Properties.Resources.ImageStar;
            this.menuitemMonitoringShow.Name = "menuitemMonitoringShow";
            this.menuitemMonitoringShow.Click += new System.EventHandler(this.menuitemMonitoringShow_Click);
            // 
            // toolseparatorMonitoringEditTemplate
            // 
            this.toolseparatorMonitoringEditTemplate.Name = "toolseparatorMonitoringEditTemplate";
            resources.ApplyResources(this.toolseparatorMonitoringEditTemplate, "toolseparatorMonitoringEditTemplate");
            // 
            // menuitemMonitoringEditTemplate
            // 
            this.menuitemMonitoringEditTemplate.Image = global::K2config.Properties.Resources.ImageConfigurationTemplates;
            this.menuitemMonitoringEditTemplate.Name = "menuitemMonitoringEditTemplate";
            resources.ApplyResources(this.menuitemMonitoringEditTemplate, "menuitemMonitoringEditTemplate");
            this.menuitemMonitoringEditTemplate.Click += new System.EventHandler(this.menuitemMonitoringEditTemplate_Click);
            // 
            // menuitemMonitoringChangeTemplate
            // 
            this.menuitemMonitoringChangeTemplate.Name = "menuitemMonitoringChangeTemplate";
            resources.ApplyResources(this.menuitemMonitoringChangeTemplate, "menuitemMonitoringChangeTemplate");
            this.menuitemMonitoringChangeTemplate.Click += new System.EventHandler(this.menuitemMonitoringChangeTemplate_Click);
            // 
            // menuitemMonitoringRemoveTemplate
            // 
            this.menuitemMonitoringRemoveTemplate.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemMonitoringRemoveTemplate.Name = "menuitemMonitoringRemoveTemplate";
            resources.ApplyResources(this.menuitemMonitoringRemoveTemplate, "menuitemMonitoringRemoveTemplate");
            this.menuitemMonitoringRemoveTemplate.Click += new System.EventHandler(this.menuitemMonitoringRemoveTemplate_Click);
            // 
            // toolseparatorMonitoringGetData
            // 
            this.toolseparatorMonitoringGetData.Name = "toolseparatorMonitoringGetData";
            resources.ApplyResources(this.toolseparatorMonitoringGetData, "toolseparatorMonitoringGetData");
            // 
            // menuitemGetData
            // 
            this.menuitemGetData.Name = "menuitemGetData";
            resources.ApplyResources(this.menuitemGetData, "menuitemGetData");
            this.menuitemGetData.Click += new System.EventHandler(this.menuitemGetData_Click);
            // 
            // contextmenuConfiguration
            // 
            this.contextmenuConfiguration.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemConfigurationEdit,
            this.menuitemConfigurationRead,
            this.menuitemConfigurationEditWithoutTemplate,
            this.toolseparatorConfigurationServiceUser,
            this.menuitemConfigurationServiceUser,
            this.menuitemConfigurationManufacturer,
            this.menuitemConfigurationServerUser,
            this.menuitemConfigurationWrite,
            this.menuitemConfigurationWriteTemplatesAuto,
            this.menuitemConfigurationWriteTemplatesManual});
            this.contextmenuConfiguration.Name = "contextmenuMenuConfiguration";
            resources.ApplyResources(this.contextmenuConfiguration, "contextmenuConfiguration");
            this.contextmenuConfiguration.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuConfiguration_Opening);
            // 
            // menuitemConfigurationEdit
            // 
            resources.ApplyResources(this.menuitemConfigurationEdit, "menuitemConfigurationEdit");
            this.menuitemConfigurationEdit.Name = "menuitemConfigurationEdit";
            this.menuitemConfigurationEdit.Click += new System.EventHandler(this.menuitemConfigurationEdit_Click);
            // 
            // menuitemConfigurationRead
            // 
            this.menuitemConfigurationRead.Name = "menuitemConfigurationRead";
            resources.ApplyResources(this.menuitemConfigurationRead, "menuitemConfigurationRead");
            this.menuitemConfigurationRead.Click += new System.EventHandler(this.menuitemConfigurationRead_Click);
            // 
            // menuitemConfigurationEditWithoutTemplate
            // 
            this.menuitemConfigurationEditWithoutTemplate.Name = "menuitemConfigurationEditWithoutTemplate";
            resources.ApplyResources(this.menuitemConfigurationEditWithoutTemplate, "menuitemConfigurationEditWithoutTemplate");
            this.menuitemConfigurationEditWithoutTemplate.Click += new System.EventHandler(this.menuitemConfigurationEditWithoutTemplate_Click);
            // 
            // toolseparatorConfigurationServiceUser
            // 
            this.toolseparatorConfigurationServiceUser.Name = "toolseparatorConfigurationServiceUser";
            resources.ApplyResources(this.toolseparatorConfigurationServiceUser, "toolseparatorConfigurationServiceUser");
            // 
            // menuitemConfigurationServiceUser
            // 
            this.menuitemConfigurationServiceUser.Name = "menuitemConfigurationServiceUser";
            resources.ApplyResources(this.menuitemConfigurationServiceUser, "menuitemConfigurationServiceUser");
            this.menuitemConfigurationServiceUser.Click += new System.EventHandler(this.menuitemUsersChangeServiceUser_Click);
            // 
            // menuitemConfigurationManufacturer
            // 
            this.menuitemConfigurationManufacturer.Name = "menuitemConfigurationManufacturer";
            resources.ApplyResources(this.menuitemConfigurationManufacturer, "menuitemConfigurationManufacturer");
            this.menuitemConfigurationManufacturer.Click += new System.EventHandler(this.menuitemUsersManufacturer_Click);
            // 
            // menuitemConfigurationServerUser
            // 
            this.menuitemConfigurationServerUser.Name = "menuitemConfigurationServerUser";
            resources.ApplyResources(this.menuitemConfigurationServerUser, "menuitemConfigurationServerUser");
            this.menuitemConfigurationServerUser.Click += new System.EventHandler(this.menuitemUsersServer_Click);
            // 
            // menuitemConfigurationWrite
            // 
            this.menuitemConfigurationWrite.Image = global::K2config.Properties.Resources.ImageConfiguration;
            this.menuitemConfigurationWrite.Name = "menuitemConfigurationWrite";
            resources.ApplyResources(this.menuitemConfigurationWrite, "menuitemConfigurationWrite");
            this.menuitemConfigurationWrite.Click += new System.EventHandler(this.menuitemConfigurationWrite_Click);
            // 
            // menuitemConfigurationWriteTemplatesAuto
            // 
            this.menuitemConfigurationWriteTemplatesAuto.Image = global::K2config.Properties.Resources.ImageConfigurationTemplates;
            this.menuitemConfigurationWriteTemplatesAuto.Name = "menuitemConfigurationWriteTemplatesAuto";
            resources.ApplyResources(this.menuitemConfigurationWriteTemplatesAuto, "menuitemConfigurationWriteTemplatesAuto");
            this.menuitemConfigurationWriteTemplatesAuto.Click += new System.EventHandler(this.menuitemConfigurationWriteTemplatesAuto_Click);
            // 
            // menuitemConfigurationWriteTemplatesManual
            // 
            this.menuitemConfigurationWriteTemplatesManual.Image = global::K2config.Properties.Resources.ImageConfigurationTemplates;
            this.menuitemConfigurationWriteTemplatesManual.Name = "menuitemConfigurationWriteTemplatesManual";
            resources.ApplyResources(this.menuitemConfigurationWriteTemplatesManual, "menuitemConfigurationWriteTemplatesManual");
            this.menuitemConfigurationWriteTemplatesManual.Click += new System.EventHandler(this.menuitemConfigurationWriteTemplatesManual_Click);
            // 
            // contextmenuProduct
            // 
            this.contextmenuProduct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemProductGet,
            this.menuitemProductSet,
            this.toolseparatorProductSerialNumbersGet,
            this.menuitemProductSerialNumbersGet});
            this.contextmenuProduct.Name = "contextmenuMenuReadProduct";
            resources.ApplyResources(this.contextmenuProduct, "contextmenuProduct");
            this.contextmenuProduct.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuProduct_Opening);
            // 
            // menuitemProductGet
            // 
            resources.ApplyResources(this.menuitemProductGet, "menuitemProductGet");
            this.menuitemProductGet.Name = "menuitemProductGet";
            this.menuitemProductGet.Click += new System.EventHandler(this.menuitemProductGet_Click);
            // 
            // menuitemProductSet
            // 
            this.menuitemProductSet.Name = "menuitemProductSet";
            resources.ApplyResources(this.menuitemProductSet, "menuitemProductSet");
            this.menuitemProductSet.Click += new System.EventHandler(this.menuitemProductSet_Click);
            // 
            // toolseparatorProductSerialNumbersGet
            // 
            this.toolseparatorProductSerialNumbersGet.Name = "toolseparatorProductSerialNumbersGet";
            resources.ApplyResources(this.toolseparatorProductSerialNumbersGet, "toolseparatorProductSerialNumbersGet");
            // 
            // menuitemProductSerialNumbersGet
            // 
            this.menuitemProductSerialNumbersGet.Name = "menuitemProductSerialNumbersGet";
            resources.ApplyResources(this.menuitemProductSerialNumbersGet, "menuitemProductSerialNumbersGet");
            this.menuitemProductSerialNumbersGet.Click += new System.EventHandler(this.menuitemProductSerialNumbersGet_Click);
            // 
            // contextmenuUsers
            // 
            this.contextmenuUsers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemUsersEdit,
            this.menuitemUsersRead,
            this.menuitemUsersEditWithoutTemplate,
            this.toolseparatorUsersServiceUser,
            this.menuitemUsersServiceUser,
            this.menuitemUsersManufacturer,
            this.menuitemUsersServer,
            this.menuitemUsersWrite});
            this.contextmenuUsers.Name = "contextmenuMenuReadProduct";
            resources.ApplyResources(this.contextmenuUsers, "contextmenuUsers");
            this.contextmenuUsers.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuUsers_Opening);
            // 
            // menuitemUsersEdit
            // 
            resources.ApplyResources(this.menuitemUsersEdit, "menuitemUsersEdit");
            this.menuitemUsersEdit.Name = "menuitemUsersEdit";
            this.menuitemUsersEdit.Click += new System.EventHandler(this.menuitemUsersEdit_Click);
            // 
            // menuitemUsersRead
            // 
            this.menuitemUsersRead.Name = "menuitemUsersRead";
            resources.ApplyResources(this.menuitemUsersRead, "menuitemUsersRead");
            this.menuitemUsersRead.Click += new System.EventHandler(this.menuitemUsersRead_Click);
            // 
            // menuitemUsersEditWithoutTemplate
            // 
            this.menuitemUsersEditWithoutTemplate.Name = "menuitemUsersEditWithoutTemplate";
            resources.ApplyResources(this.menuitemUsersEditWithoutTemplate, "menuitemUsersEditWithoutTemplate");
            this.menuitemUsersEditWithoutTemplate.Click += new System.EventHandler(this.menuitemUsersEditWithoutTemplate_Click);
            // 
            // toolseparatorUsersServiceUser
            // 
            this.toolseparatorUsersServiceUser.Name = "toolseparatorConfigurationServiceUser";
            resources.ApplyResources(this.toolseparatorUsersServiceUser, "toolseparatorUsersServiceUser");
            // 
            // menuitemUsersServiceUser
            // 
            this.menuitemUsersServiceUser.Name = "menuitemUsersServiceUser";
            resources.ApplyResources(this.menuitemUsersServiceUser, "menuitemUsersServiceUser");
            this.menuitemUsersServiceUser.Click += new System.EventHandler(this.menuitemUsersChangeServiceUser_Click);
            // 
            // menuitemUsersManufacturer
            // 
            this.menuitemUsersManufacturer.Name = "menuitemUsersManufacturer";
            resources.ApplyResources(this.menuitemUsersManufacturer, "menuitemUsersManufacturer");
            this.menuitemUsersManufacturer.Click += new System.EventHandler(this.menuitemUsersManufacturer_Click);
            // 
            // menuitemUsersServer
            // 
            this.menuitemUsersServer.Name = "menuitemUsersServer";
            resources.ApplyResources(this.menuitemUsersServer, "menuitemUsersServer");
            this.menuitemUsersServer.Click += new System.EventHandler(this.menuitemUsersServer_Click);
            // 
            // menuitemUsersWrite
            // 
            this.menuitemUsersWrite.Image = global::K2config.Properties.Resources.ImageDeviceUsers;
            this.menuitemUsersWrite.Name = "menuitemUsersWrite";
            resources.ApplyResources(this.menuitemUsersWrite, "menuitemUsersWrite");
            this.menuitemUsersWrite.Click += new System.EventHandler(this.menuitemConfigurationWrite_Click);
            // 
            // contextmenuCalibration
            // 
            this.contextmenuCalibration.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemCalibrationEdit,
            this.menuitemCalibrationRead,
            this.menuitemCalibrationEditWithoutTemplate,
            this.toolseparatorCalibrationWrite,
            this.menuitemCalibrationWrite});
            this.contextmenuCalibration.Name = "contextmenuMenuReadProduct";
            resources.ApplyResources(this.contextmenuCalibration, "contextmenuCalibration");
            this.contextmenuCalibration.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuCalibration_Opening);
            // 
            // menuitemCalibrationEdit
            // 
            resources.ApplyResources(this.menuitemCalibrationEdit, "menuitemCalibrationEdit");
            this.menuitemCalibrationEdit.Name = "menuitemCalibrationEdit";
            this.menuitemCalibrationEdit.Click += new System.EventHandler(this.menuitemCalibrationEdit_Click);
            // 
            // menuitemCalibrationRead
            // 
            this.menuitemCalibrationRead.Name = "menuitemCalibrationRead";
            resources.ApplyResources(this.menuitemCalibrationRead, "menuitemCalibrationRead");
            this.menuitemCalibrationRead.Click += new System.EventHandler(this.menuitemCalibrationRead_Click);
            // 
            // menuitemCalibrationEditWithoutTemplate
            // 
            this.menuitemCalibrationEditWithoutTemplate.Name = "menuitemCalibrationEditWithoutTemplate";
            resources.ApplyResources(this.menuitemCalibrationEditWithoutTemplate, "menuitemCalibrationEditWithoutTemplate");
            this.menuitemCalibrationEditWithoutTemplate.Click += new System.EventHandler(this.menuitemCalibrationEditWithoutTemplate_Click);
            // 
            // toolseparatorCalibrationWrite
            // 
            this.toolseparatorCalibrationWrite.Name = "toolseparatorCalibrationWrite";
            resources.ApplyResources(this.toolseparatorCalibrationWrite, "toolseparatorCalibrationWrite");
            // 
            // menuitemCalibrationWrite
            // 
            this.menuitemCalibrationWrite.Image = global::K2config.Properties.Resources.ImageCalibration;
            this.menuitemCalibrationWrite.Name = "menuitemCalibrationWrite";
            resources.ApplyResources(this.menuitemCalibrationWrite, "menuitemCalibrationWrite");
            this.menuitemCalibrationWrite.Click += new System.EventHandler(this.menuitemConfigurationWrite_Click);
            // 
            // contextmenuRTU
            // 
            this.contextmenuRTU.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemRTUGetCOA,
            this.toolseparatorRTUSetCOA,
            this.menuitemRTUSetCOA});
            this.contextmenuRTU.Name = "contextmenuMenuReadProduct";
            resources.ApplyResources(this.contextmenuRTU, "contextmenuRTU");
            this.contextmenuRTU.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuRTU_Opening);
            // 
            // menuitemRTUGetCOA
            // 
            resources.ApplyResources(this.menuitemRTUGetCOA, "menuitemRTUGetCOA");
            this.menuitemRTUGetCOA.Name = "menuitemRTUGetCOA";
            this.menuitemRTUGetCOA.Click += new System.EventHandler(this.menuitemRTUGetCOA_Click);
            // 
            // toolseparatorRTUSetCOA
            // 
            this.toolseparatorRTUSetCOA.Name = "toolseparatorRTUSetCOA";
            resources.ApplyResources(this.toolseparatorRTUSetCOA, "toolseparatorRTUSetCOA");
            // 
            // menuitemRTUSetCOA
            // 
            this.menuitemRTUSetCOA.Name = "menuitemRTUSetCOA";
            resources.ApplyResources(this.menuitemRTUSetCOA, "menuitemRTUSetCOA");
            this.menuitemRTUSetCOA.Click += new System.EventHandler(this.menuitemRTUSetCOA_Click);
            // 
            // contextmenuDatapoint
            // 
            this.contextmenuDatapoint.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemDataPointSetValue,
            this.toolseparatorDataPointDeleteArchive,
            this.menuitemDataPointDeleteArchive,
            this.menuitemDatapointDeleteDefaultValue});
            this.contextmenuDatapoint.Name = "contextmenuMenuRead";
            resources.ApplyResources(this.contextmenuDatapoint, "contextmenuDatapoint");
            this.contextmenuDatapoint.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuDataPoint_Opening);
            // 
            // menuitemDataPointSetValue
            // 
            resources.ApplyResources(this.menuitemDataPointSetValue, "menuitemDataPointSetValue");
            this.menuitemDataPointSetValue.Image = global::K2config.Properties.Resources.ImageCommands;
            this.menuitemDataPointSetValue.Name = "menuitemDataPointSetValue";
            this.menuitemDataPointSetValue.Click += new System.EventHandler(this.menuitemDataPointSetValue_Click);
            // 
            // toolseparatorDataPointDeleteArchive
            // 
            this.toolseparatorDataPointDeleteArchive.Name = "toolseparatorDataPointDeleteArchive";
            resources.ApplyResources(this.toolseparatorDataPointDeleteArchive, "toolseparatorDataPointDeleteArchive");
            // 
            // menuitemDataPointDeleteArchive
            // 
            this.menuitemDataPointDeleteArchive.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemDataPointDeleteArchive.Name = "menuitemDataPointDeleteArchive";
            resources.ApplyResources(this.menuitemDataPointDeleteArchive, "menuitemDataPointDeleteArchive");
            this.menuitemDataPointDeleteArchive.Click += new System.EventHandler(this.menuitemDataPointDeleteArchive_Click);
            // 
            // menuitemDatapointDeleteDefaultValue
            // 
            this.menuitemDatapointDeleteDefaultValue.Name = "menuitemDatapointDeleteDefaultValue";
            resources.ApplyResources(this.menuitemDatapointDeleteDefaultValue, "menuitemDatapointDeleteDefaultValue");
            this.menuitemDatapointDeleteDefaultValue.Click += new System.EventHandler(this.menuitemDatapointDeleteDefaultValue_Click);
            // 
            // contextmenuArchives
            // 
            this.contextmenuArchives.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemArchivesViewer,
            this.toolseparatorArchivesDeleteAll,
            this.menuitemArchivesDeleteAll,
            this.menuitemArchivesDeleteAllConfigured});
            this.contextmenuArchives.Name = "contextmenuMenuReadArchives";
            resources.ApplyResources(this.contextmenuArchives, "contextmenuArchives");
            this.contextmenuArchives.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuArchives_Opening);
            // 
            // menuitemArchivesViewer
            // 
            resources.ApplyResources(this.menuitemArchivesViewer, "menuitemArchivesViewer");
            this.menuitemArchivesViewer.Image = global::K2config.Properties.Resources.ImageArchive;
            this.menuitemArchivesViewer.Name = "menuitemArchivesViewer";
            this.menuitemArchivesViewer.Click += new System.EventHandler(this.menuitemArchivesViewer_Click);
            // 
            // toolseparatorArchivesDeleteAll
            // 
            this.toolseparatorArchivesDeleteAll.Name = "toolseparatorArchivesDeleteAll";
            resources.ApplyResources(this.toolseparatorArchivesDeleteAll, "toolseparatorArchivesDeleteAll");
            // 
            // menuitemArchivesDeleteAll
            // 
            this.menuitemArchivesDeleteAll.Image = global::K2config.Properties.Resources.ImageCancel;
            this.menuitemArchivesDeleteAll.Name = "menuitemArchivesDeleteAll";
            resources.ApplyResources(this.menuitemArchivesDeleteAll, "menuitemArchivesDeleteAll");
            this.menuitemArchivesDeleteAll.Click += new System.EventHandler(this.menuitemArchivesDeleteAll_Click);
            // 
            // menuitemArchivesDeleteAllConfigured
            // 
            this.menuitemArchivesDeleteAllConfigured.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemArchivesDeleteAllConfigured.Name = "menuitemArchivesDeleteAllConfigured";
            resources.ApplyResources(this.menuitemArchivesDeleteAllConfigured, "menuitemArchivesDeleteAllConfigured");
            this.menuitemArchivesDeleteAllConfigured.Click += new System.EventHandler(this.menuitemDatapointsDeleteAllConfiguredArchives_Click);
            // 
            // contextmenuDatapoints
            // 
            this.contextmenuDatapoints.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemDatapointsDeleteAllArchives,
            this.menuitemDatapointsDeleteAllConfiguredArchives,
            this.menuitemDatapointsDeleteAllDefaultValues});
            this.contextmenuDatapoints.Name = "contextmenuMenuReadArchives";
            resources.ApplyResources(this.contextmenuDatapoints, "contextmenuDatapoints");
            this.contextmenuDatapoints.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuDatapoints_Opening);
            // 
            // menuitemDatapointsDeleteAllArchives
            // 
            this.menuitemDatapointsDeleteAllArchives.Image = global::K2config.Properties.Resources.ImageCancel;
            this.menuitemDatapointsDeleteAllArchives.Name = "menuitemDatapointsDeleteAllArchives";
            resources.ApplyResources(this.menuitemDatapointsDeleteAllArchives, "menuitemDatapointsDeleteAllArchives");
            this.menuitemDatapointsDeleteAllArchives.Click += new System.EventHandler(this.menuitemArchivesDeleteAll_Click);
            // 
            // menuitemDatapointsDeleteAllConfiguredArchives
            // 
            this.menuitemDatapointsDeleteAllConfiguredArchives.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemDatapointsDeleteAllConfiguredArchives.Name = "menuitemDatapointsDeleteAllConfiguredArchives";
            resources.ApplyResources(this.menuitemDatapointsDeleteAllConfiguredArchives, "menuitemDatapointsDeleteAllConfiguredArchives");
            this.menuitemDatapointsDeleteAllConfiguredArchives.Click += new System.EventHandler(this.menuitemDatapointsDeleteAllConfiguredArchives_Click);
            // 
            // menuitemDatapointsDeleteAllDefaultValues
            // 
            this.menuitemDatapointsDeleteAllDefaultValues.Name = "menuitemDatapointsDeleteAllDefaultValues";
            resources.ApplyResources(this.menuitemDatapointsDeleteAllDefaultValues, "menuitemDatapointsDeleteAllDefaultValues");
            this.menuitemDatapointsDeleteAllDefaultValues.Click += new System.EventHandler(this.menuitemDatapointsDeleteAllDefaultValues_Click);
            // 
            // contextmenuConnection
            // 
            this.contextmenuConnection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemConnectionChangeBaudrate});
            this.contextmenuConnection.Name = "contextmenuConnection";
            resources.ApplyResources(this.contextmenuConnection, "contextmenuConnection");
            // 
            // menuitemConnectionChangeBaudrate
            // 
            this.menuitemConnectionChangeBaudrate.Image = global::K2config.Properties.Resources.ImageSerialPort;
            this.menuitemConnectionChangeBaudrate.Name = "menuitemConnectionChangeBaudrate";
            resources.ApplyResources(this.menuitemConnectionChangeBaudrate, "menuitemConnectionChangeBaudrate");
            // 
            // contextmenuMainboard
            // 
            this.contextmenuMainboard.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemMainboardGet,
            this.toolseparatorMainboardSet,
            this.menuitemMainboardSet});
            this.contextmenuMainboard.Name = "contextmenuMenuReadMainboard";
            resources.ApplyResources(this.contextmenuMainboard, "contextmenuMainboard");
            this.contextmenuMainboard.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuMainboard_Opening);
            // 
            // menuitemMainboardGet
            // 
            resources.ApplyResources(this.menuitemMainboardGet, "menuitemMainboardGet");
            this.menuitemMainboardGet.Name = "menuitemMainboardGet";
            this.menuitemMainboardGet.Click += new System.EventHandler(this.menuitemMainboardGet_Click);
            // 
            // toolseparatorMainboardSet
            // 
            this.toolseparatorMainboardSet.Name = "toolseparatorMainboardSet";
            resources.ApplyResources(this.toolseparatorMainboardSet, "toolseparatorMainboardSet");
            // 
            // menuitemMainboardSet
            // 
            this.menuitemMainboardSet.Name = "menuitemMainboardSet";
            resources.ApplyResources(this.menuitemMainboardSet, "menuitemMainboardSet");
            this.menuitemMainboardSet.Click += new System.EventHandler(this.menuitemMainboardSet_Click);
            // 
            // contextmenuRFiSoftware
            // 
            this.contextmenuRFiSoftware.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemRFiSoftwareGet,
            this.toolseparatorRFiSoftwareWrite,
            this.menuitemRFiSoftwareChange,
            this.menuitemRFiSoftwareWrite});
            this.contextmenuRFiSoftware.Name = "contextmenuMenuReadRFiSoftware";
            resources.ApplyResources(this.contextmenuRFiSoftware, "contextmenuRFiSoftware");
            this.contextmenuRFiSoftware.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuRFiSoftware_Opening);
            // 
            // menuitemRFiSoftwareGet
            // 
            resources.ApplyResources(this.menuitemRFiSoftwareGet, "menuitemRFiSoftwareGet");
            this.menuitemRFiSoftwareGet.Name = "menuitemRFiSoftwareGet";
            this.menuitemRFiSoftwareGet.Click += new System.EventHandler(this.menuitemRFiSoftwareGet_Click);
            // 
            // toolseparatorRFiSoftwareWrite
            // 
            this.toolseparatorRFiSoftwareWrite.Name = "toolseparatorRFiSoftwareWrite";
            resources.ApplyResources(this.toolseparatorRFiSoftwareWrite, "toolseparatorRFiSoftwareWrite");
            // 
            // menuitemRFiSoftwareChange
            // 
            this.menuitemRFiSoftwareChange.Name = "menuitemRFiSoftwareChange";
            resources.ApplyResources(this.menuitemRFiSoftwareChange, "menuitemRFiSoftwareChange");
            this.menuitemRFiSoftwareChange.Click += new System.EventHandler(this.menuitemRFiSoftwareChange_Click);
            // 
            // menuitemRFiSoftwareWrite
            // 
            this.menuitemRFiSoftwareWrite.Image = global::K2config.Properties.Resources.ImageRFiSoftware;
            this.menuitemRFiSoftwareWrite.Name = "menuitemRFiSoftwareWrite";
            resources.ApplyResources(this.menuitemRFiSoftwareWrite, "menuitemRFiSoftwareWrite");
            this.menuitemRFiSoftwareWrite.Click += new System.EventHandler(this.menuitemRFiSoftwareWrite_Click);
            // 
            // contextmenuSettings
            // 
            this.contextmenuSettings.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemSettingsEditTemplate,
            this.menuitemSettingsChangeTemplate,
            this.menuitemSettingsRemoveTemplate});
            this.contextmenuSettings.Name = "contextmenuMenuConfiguration";
            resources.ApplyResources(this.contextmenuSettings, "contextmenuSettings");
            // 
            // menuitemSettingsEditTemplate
            // 
            this.menuitemSettingsEditTemplate.Image = global::K2config.Properties.Resources.ImageConfigurationTemplates;
            this.menuitemSettingsEditTemplate.Name = "menuitemSettingsEditTemplate";
            resources.ApplyResources(this.menuitemSettingsEditTemplate, "menuitemSettingsEditTemplate");
            this.menuitemSettingsEditTemplate.Click += new System.EventHandler(this.menuitemSettingsEditTemplate_Click);
            // 
            // menuitemSettingsChangeTemplate
            // 
            this.menuitemSettingsChangeTemplate.Name = "menuitemSettingsChangeTemplate";
            resources.ApplyResources(this.menuitemSettingsChangeTemplate, "menuitemSettingsChangeTemplate");
            this.menuitemSettingsChangeTemplate.Click += new System.EventHandler(this.menuitemSettingsChangeTemplate_Click);
            // 
            // menuitemSettingsRemoveTemplate
            // 
            this.menuitemSettingsRemoveTemplate.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemSettingsRemoveTemplate.Name = "menuitemSettingsRemoveTemplate";
            resources.ApplyResources(this.menuitemSettingsRemoveTemplate, "menuitemSettingsRemoveTemplate");
            this.menuitemSettingsRemoveTemplate.Click += new System.EventHandler(this.menuitemSettingsRemoveTemplate_Click);
            // 
            // contextmenuEEPROM
            // 
            this.contextmenuEEPROM.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemEEPROMEdit,
            this.menuitemEEPROMRead,
            this.menuitemEEPROMGetSize,
            this.toolseparatorEEPROMWrite,
            this.menuitemEEPROMWrite});
            this.contextmenuEEPROM.Name = "contextmenuMenu";
            resources.ApplyResources(this.contextmenuEEPROM, "contextmenuEEPROM");
            this.contextmenuEEPROM.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuEEPROM_Opening);
            // 
            // menuitemEEPROMEdit
            // 
            resources.ApplyResources(this.menuitemEEPROMEdit, "menuitemEEPROMEdit");
            this.menuitemEEPROMEdit.Name = "menuitemEEPROMEdit";
            this.menuitemEEPROMEdit.Click += new System.EventHandler(this.menuitemEEPROMEdit_Click);
            // 
            // menuitemEEPROMRead
            // 
            this.menuitemEEPROMRead.Name = "menuitemEEPROMRead";
            resources.ApplyResources(this.menuitemEEPROMRead, "menuitemEEPROMRead");
            this.menuitemEEPROMRead.Click += new System.EventHandler(this.menuitemEEPROMRead_Click);
            // 
            // menuitemEEPROMGetSize
            // 
            this.menuitemEEPROMGetSize.Name = "menuitemEEPROMGetSize";
            resources.ApplyResources(this.menuitemEEPROMGetSize, "menuitemEEPROMGetSize");
            this.menuitemEEPROMGetSize.Click += new System.EventHandler(this.menuitemEEPROMGetSize_Click);
            // 
            // toolseparatorEEPROMWrite
            // 
            this.toolseparatorEEPROMWrite.Name = "toolseparatorEEPROMWrite";
            resources.ApplyResources(this.toolseparatorEEPROMWrite, "toolseparatorEEPROMWrite");
            // 
            // menuitemEEPROMWrite
            // 
            this.menuitemEEPROMWrite.Image = global::K2config.Properties.Resources.ImageEeprom;
            this.menuitemEEPROMWrite.Name = "menuitemEEPROMWrite";
            resources.ApplyResources(this.menuitemEEPROMWrite, "menuitemEEPROMWrite");
            this.menuitemEEPROMWrite.Click += new System.EventHandler(this.menuitemEEPROMWrite_Click);
            // 
            // contextmenuSPLSource
            // 
            this.contextmenuSPLSource.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemSPLSourceEdit,
            this.menuitemSPLSourceRead});
            this.contextmenuSPLSource.Name = "contextmenuMenu";
            resources.ApplyResources(this.contextmenuSPLSource, "contextmenuSPLSource");
            // 
            // menuitemSPLSourceEdit
            // 
            resources.ApplyResources(this.menuitemSPLSourceEdit, "menuitemSPLSourceEdit");
            this.menuitemSPLSourceEdit.Name = "menuitemSPLSourceEdit";
            this.menuitemSPLSourceEdit.Click += new System.EventHandler(this.menuitemSPLSourceEdit_Click);
            // 
            // menuitemSPLSourceRead
            // 
            this.menuitemSPLSourceRead.Name = "menuitemSPLSourceRead";
            resources.ApplyResources(this.menuitemSPLSourceRead, "menuitemSPLSourceRead");
            this.menuitemSPLSourceRead.Click += new System.EventHandler(this.menuitemSPLSourceRead_Click);
            // 
            // contextmenuDataflash
            // 
            this.contextmenuDataflash.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemDataflashInformation,
            this.toolseparatorDataflashStatistics,
            this.menuitemDataflashStatistics});
            this.contextmenuDataflash.Name = "contextmenuMenu";
            resources.ApplyResources(this.contextmenuDataflash, "contextmenuDataflash");
            // 
            // menuitemDataflashInformation
            // 
            resources.ApplyResources(this.menuitemDataflashInformation, "menuitemDataflashInformation");
            this.menuitemDataflashInformation.Image = global::K2config.Properties.Resources.ImageDataFlash;
            this.menuitemDataflashInformation.Name = "menuitemDataflashInformation";
            this.menuitemDataflashInformation.Click += new System.EventHandler(this.menuitemDataflashInformation_Click);
            // 
            // toolseparatorDataflashStatistics
            // 
            this.toolseparatorDataflashStatistics.Name = "toolseparatorDataflashStatistics";
            resources.ApplyResources(this.toolseparatorDataflashStatistics, "toolseparatorDataflashStatistics");
            // 
            // menuitemDataflashStatistics
            // 
            this.menuitemDataflashStatistics.Image = global::K2config.Properties.Resources.ImageDataFlashStatistics;
            this.menuitemDataflashStatistics.Name = "menuitemDataflashStatistics";
            resources.ApplyResources(this.menuitemDataflashStatistics, "menuitemDataflashStatistics");
            this.menuitemDataflashStatistics.Click += new System.EventHandler(this.menuitemDataflashStatistics_Click);
            // 
            // contextmenuSystemLog
            // 
            this.contextmenuSystemLog.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemSystemLogRead,
            this.toolseparatorSystemLogEraseAll,
            this.menuitemSystemLogEraseAll});
            this.contextmenuSystemLog.Name = "contextmenu";
            resources.ApplyResources(this.contextmenuSystemLog, "contextmenuSystemLog");
            this.contextmenuSystemLog.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuSystemLog_Opening);
            // 
            // menuitemSystemLogRead
            // 
            resources.ApplyResources(this.menuitemSystemLogRead, "menuitemSystemLogRead");
            this.menuitemSystemLogRead.Name = "menuitemSystemLogRead";
            this.menuitemSystemLogRead.Click += new System.EventHandler(this.menuitemSystemLogRead_Click);
            // 
            // toolseparatorSystemLogEraseAll
            // 
            this.toolseparatorSystemLogEraseAll.Name = "toolseparatorSystemLogEraseAll";
            resources.ApplyResources(this.toolseparatorSystemLogEraseAll, "toolseparatorSystemLogEraseAll");
            // 
            // menuitemSystemLogEraseAll
            // 
            this.menuitemSystemLogEraseAll.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemSystemLogEraseAll.Name = "menuitemSystemLogEraseAll";
            resources.ApplyResources(this.menuitemSystemLogEraseAll, "menuitemSystemLogEraseAll");
            this.menuitemSystemLogEraseAll.Click += new System.EventHandler(this.menuitemSystemLogEraseAll_Click);
            // 
            // contextmenuSystemVariables
            // 
            this.contextmenuSystemVariables.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemSystemVariablesRead,
            this.toolseparatorSystemVariablesEraseAll,
            this.menuitemSystemVariablesEraseAll});
            this.contextmenuSystemVariables.Name = "contextmenuMenu";
            resources.ApplyResources(this.contextmenuSystemVariables, "contextmenuSystemVariables");
            this.contextmenuSystemVariables.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuSystemVariables_Opening);
            // 
            // menuitemSystemVariablesRead
            // 
            resources.ApplyResources(this.menuitemSystemVariablesRead, "menuitemSystemVariablesRead");
            this.menuitemSystemVariablesRead.Name = "menuitemSystemVariablesRead";
            this.menuitemSystemVariablesRead.Click += new System.EventHandler(this.menuitemSystemVariablesRead_Click);
            // 
            // toolseparatorSystemVariablesEraseAll
            // 
            this.toolseparatorSystemVariablesEraseAll.Name = "toolseparatorSystemVariablesEraseAll";
            resources.ApplyResources(this.toolseparatorSystemVariablesEraseAll, "toolseparatorSystemVariablesEraseAll");
            // 
            // menuitemSystemVariablesEraseAll
            // 
            this.menuitemSystemVariablesEraseAll.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemSystemVariablesEraseAll.Name = "menuitemSystemVariablesEraseAll";
            resources.ApplyResources(this.menuitemSystemVariablesEraseAll, "menuitemSystemVariablesEraseAll");
            this.menuitemSystemVariablesEraseAll.Click += new System.EventHandler(this.menuitemSystemVariablesEraseAll_Click);
            // 
            // contextmenuGlobalError
            // 
            this.contextmenuGlobalError.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemGlobalErrorGet,
            this.toolseparatorGlobalErrorSet,
            this.menuitemGlobalErrorSet});
            this.contextmenuGlobalError.Name = "contextmenuMenu";
            resources.ApplyResources(this.contextmenuGlobalError, "contextmenuGlobalError");
            // 
            // menuitemGlobalErrorGet
            // 
            resources.ApplyResources(this.menuitemGlobalErrorGet, "menuitemGlobalErrorGet");
            this.menuitemGlobalErrorGet.Name = "menuitemGlobalErrorGet";
            this.menuitemGlobalErrorGet.Click += new System.EventHandler(this.menuitemGlobalErrorGet_Click);
            // 
            // toolseparatorGlobalErrorSet
            // 
            this.toolseparatorGlobalErrorSet.Name = "toolseparatorGlobalErrorSet";
            resources.ApplyResources(this.toolseparatorGlobalErrorSet, "toolseparatorGlobalErrorSet");
            // 
            // menuitemGlobalErrorSet
            // 
            this.menuitemGlobalErrorSet.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemGlobalErrorSet.Name = "menuitemGlobalErrorSet";
            resources.ApplyResources(this.menuitemGlobalErrorSet, "menuitemGlobalErrorSet");
            this.menuitemGlobalErrorSet.Click += new System.EventHandler(this.menuitemGlobalErrorSet_Click);
            // 
            // contextmenuUsersSerialNumbersList
            // 
            this.contextmenuUsersSerialNumbersList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemUserSerialNumbersGet,
            this.menuitemUserSerialNumbersEdit});
            this.contextmenuUsersSerialNumbersList.Name = "contextmenuUsersSerialNumbersList";
            resources.ApplyResources(this.contextmenuUsersSerialNumbersList, "contextmenuUsersSerialNumbersList");
            this.contextmenuUsersSerialNumbersList.Opening += new System.ComponentModel.CancelEventHandler(this.contextmenuUsersSerialNumbersList_Opening);
            // 
            // menuitemUserSerialNumbersGet
            // 
            resources.ApplyResources(this.menuitemUserSerialNumbersGet, "menuitemUserSerialNumbersGet");
            this.menuitemUserSerialNumbersGet.Name = "menuitemUserSerialNumbersGet";
            this.menuitemUserSerialNumbersGet.Click += new System.EventHandler(this.menuitemProductSerialNumbersGet_Click);
            // 
            // menuitemUserSerialNumbersEdit
            // 
            this.menuitemUserSerialNumbersEdit.Name = "menuitemUserSerialNumbersEdit";
            resources.ApplyResources(this.menuitemUserSerialNumbersEdit, "menuitemUserSerialNumbersEdit");
            this.menuitemUserSerialNumbersEdit.Click += new System.EventHandler(this.menuitemUserSerialNumbersEdit_Click);
            // 
            // ActiveConnectionsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeviewConnections);
            this.Controls.Add(this.toolstripMain);
            this.DockAreas = ((WeifenLuo.WinFormsUI.Docking.DockAreas)(((((WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom)));
            this.DoubleBuffered = true;
            this.HideOnClose = true;
            this.Name = "ActiveConnectionsForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ActiveConnectionsForm_FormClosing);
            this.toolstripMain.ResumeLayout(false);
            this.toolstripMain.PerformLayout();
            this.contextmenuDateTime.ResumeLayout(false);
            this.contextmenuSoftware.ResumeLayout(false);
            this.contextmenuMonitoring.ResumeLayout(false);
            this.contextmenuConfiguration.ResumeLayout(false);
            this.contextmenuProduct.ResumeLayout(false);
            this.contextmenuUsers.ResumeLayout(false);
            this.contextmenuCalibration.ResumeLayout(false);
            this.contextmenuRTU.ResumeLayout(false);
            this.contextmenuDatapoint.ResumeLayout(false);
            this.contextmenuArchives.ResumeLayout(false);
            this.contextmenuDatapoints.ResumeLayout(false);
            this.contextmenuConnection.ResumeLayout(false);
            this.contextmenuMainboard.ResumeLayout(false);
            this.contextmenuRFiSoftware.ResumeLayout(false);
            this.contextmenuSettings.ResumeLayout(false);
            this.contextmenuEEPROM.ResumeLayout(false);
            this.contextmenuSPLSource.ResumeLayout(false);
            this.contextmenuDataflash.ResumeLayout(false);
            this.contextmenuSystemLog.ResumeLayout(false);
            this.contextmenuSystemVariables.ResumeLayout(false);
            this.contextmenuGlobalError.ResumeLayout(false);
            this.contextmenuUsersSerialNumbersList.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
