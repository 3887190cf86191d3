/*
 * Builds the configuration form's controls (tree and grid context menus, workspace panel, data
 * grid, tree view, status strip and toolbar), applying localized resources and wiring each
 * control's events to handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using Evrivik.Config5.Templates;

namespace K2config
{
    public partial class ConfigurationForm : BaseForm, ISaveableForm, IDeviceSaveableForm, ISortableConfObjects
    {
        /// <summary>
        /// Layout is suspended on the containers before any property is set and resumed only after
        /// all controls are added.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationForm));
            this.menuConfig = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuitemSeparatorAdd = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemAppendTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemAppend = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemClone = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemExport = new System.Windows.Forms.ToolStripMenuItem();
            this.inporMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemSeparatorDelete = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemSeparatorValidate = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemValidate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemReadDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemActivateTransfer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemCancelTransfer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemEditTransfers = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemConvert = new System.Windows.Forms.ToolStripMenuItem();
            this.activateDeactivateDP = new System.Windows.Forms.ToolStripMenuItem();
            this.menuGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuitemCopySelected = new System.Windows.Forms.ToolStripMenuItem();
            this.convertIPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemCopySelectedHeaders = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dialogOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.tooltipTemplateControls = new System.Windows.Forms.ToolTip(this.components);
            this.panelConfiguration = new System.Windows.Forms.Panel();
            this.panelWorkspace = new Evrivik.Config5.Templates.ConfigurationTemplateWorkspace();
            this.gridData = new System.Windows.Forms.DataGridView();
            this.splitter = new System.Windows.Forms.Splitter();
            this.treeviewConfig = new Evrivik.Controls.TreeView();
            this.statusGlobalStatistics = new System.Windows.Forms.StatusStrip();
            this.statuslabelGlobalTotalName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelGlobalTotal = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelGlobalDisabledName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelGlobalDisabled = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelGlobalObsoletedName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelGlobalObsoleted = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelGlobalUnknownName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelGlobalUnknown = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelSectionTotalName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelSectionTotal = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelSectionDisabledName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelSectionDisabled = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelSectionObsoletedName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statuslabelSectionObsoleted = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolstripMain = new System.Windows.Forms.ToolStrip();
            this.toolbuttonWriteConfiguration = new System.Windows.Forms.ToolStripSplitButton();
            this.toolmenuitemWriteConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.toolmenuitemWriteConfigurationTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonConnectionWrite = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolseparatorConfigurationTemplate = new System.Windows.Forms.ToolStripSeparator();
            this.buttonTemplates = new System.Windows.Forms.ToolStripDropDownButton();
            this.menuitemTemplateNone = new System.Windows.Forms.ToolStripMenuItem();
            this.toolseparatorSystemTemplates = new System.Windows.Forms.ToolStripSeparator();
            this.toolseparatorPersonalTemplates = new System.Windows.Forms.ToolStripSeparator();
            this.toolseparatorShowTree = new System.Windows.Forms.ToolStripSeparator();
            this.toolbuttonShowTree = new System.Windows.Forms.ToolStripButton();
            this.toolbuttonAdd = new System.Windows.Forms.ToolStripButton();
            this.toolseparatorMove = new System.Windows.Forms.ToolStripSeparator();
            this.toolbuttonShowHiddenParameters = new System.Windows.Forms.ToolStripButton();
            this.toolbuttonMoveItemUp = new System.Windows.Forms.ToolStripButton();
            this.toolbuttonMoveItemDown = new System.Windows.Forms.ToolStripButton();
            this.toolbuttonMovePrevious = new System.Windows.Forms.ToolStripButton();
            this.toolbuttonMoveNext = new System.Windows.Forms.ToolStripButton();
            this.toolseparatorSection = new System.Windows.Forms.ToolStripSeparator();
            this.toolbuttonSection = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolbuttonItem = new System.Windows.Forms.ToolStripDropDownButton();
            this.dialogSaveFile = new System.Windows.Forms.SaveFileDialog();
            this.ImportDataPoints_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.menuConfig.SuspendLayout();
            this.menuGrid.SuspendLayout();
            this.panelConfiguration.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridData)).BeginInit();
            this.statusGlobalStatistics.SuspendLayout();
            this.toolstripMain.SuspendLayout();
            this.SuspendLayout();
            //
            // menuConfig
            //
            this.menuConfig.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemSeparatorAdd,
            this.menuitemAdd,
            this.menuitemAppendTemplate,
            this.menuitemAppend,
            this.menuitemClone,
            this.menuitemExport,
            this.inporMenuItem,
            this.menuitemSeparatorDelete,
            this.menuitemDelete,
            this.menuitemSeparatorValidate,
            this.menuitemValidate,
            this.menuitemReadDevice,
            this.menuitemActivateTransfer,
            this.menuitemCancelTransfer,
            this.menuitemEditTransfers,
            this.menuitemConvert,
            this.activateDeactivateDP});
            this.menuConfig.Name = "menuConfig";
            resources.ApplyResources(this.menuConfig, "menuConfig");
            this.menuConfig.Opening += new System.ComponentModel.CancelEventHandler(this.menuConfig_Opening);
            //
            // menuitemSeparatorAdd
            //
            this.menuitemSeparatorAdd.Name = "menuitemSeparatorAdd";
            resources.ApplyResources(this.menuitemSeparatorAdd, "menuitemSeparatorAdd");
            //
            // menuitemAdd
            //
            this.menuitemAdd.Image = global::K2config.Properties.Resources.ImageNew;
            this.menuitemAdd.Name = "menuitemAdd";
            resources.ApplyResources(this.menuitemAdd, "menuitemAdd");
            this.menuitemAdd.Click += new System.EventHandler(this.menuitemAdd_Click);
            //
            // menuitemAppendTemplate
            //
            this.menuitemAppendTemplate.Image = Properties.Resources.ImageConfiguration;
            this.menuitemAppendTemplate.Name = "menuitemAppendTemplate";
            resources.ApplyResources(this.menuitemAppendTemplate, "menuitemAppendTemplate");
            this.menuitemAppendTemplate.Click += new System.EventHandler(this.menuitemAppendTemplate_Click);
            //
            // menuitemAppend
            //
            this.menuitemAppend.Image = global::K2config.Properties.Resources.ImageOpen;
            this.menuitemAppend.Name = "menuitemAppend";
            resources.ApplyResources(this.menuitemAppend, "menuitemAppend");
            this.menuitemAppend.Click += new System.EventHandler(this.menuitemAppend_Click);
            //
            // menuitemClone
            //
            this.menuitemClone.Image = global::K2config.Properties.Resources.ImageCopy;
            this.menuitemClone.Name = "menuitemClone";
            resources.ApplyResources(this.menuitemClone, "menuitemClone");
            this.menuitemClone.Click += new System.EventHandler(this.menuitemClone_Click);
            //
            // menuitemExport
            //
            this.menuitemExport.Image = global::K2config.Properties.Resources.ImageExport;
            this.menuitemExport.Name = "menuitemExport";
            resources.ApplyResources(this.menuitemExport, "menuitemExport");
            this.menuitemExport.Click += new System.EventHandler(this.menuitemExport_Click);
            //
            // inporMenuItem
            //
            this.inporMenuItem.Name = "inporMenuItem";
            resources.ApplyResources(this.inporMenuItem, "inporMenuItem");
            this.inporMenuItem.Click += new System.EventHandler(this.inportToolStripMenuItem_Click);
            //
            // menuitemSeparatorDelete
            //
            this.menuitemSeparatorDelete.Name = "menuitemSeparatorDelete";
            resources.ApplyResources(this.menuitemSeparatorDelete, "menuitemSeparatorDelete");
            //
            // menuitemDelete
            //
            this.menuitemDelete.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemDelete.Name = "menuitemDelete";
            resources.ApplyResources(this.menuitemDelete, "menuitemDelete");
            this.menuitemDelete.Click += new System.EventHandler(this.menuitemDelete_Click);
            //
            // menuitemSeparatorValidate
            //
            this.menuitemSeparatorValidate.Name = "menuitemSeparatorValidate";
            resources.ApplyResources(this.menuitemSeparatorValidate, "menuitemSeparatorValidate");
            //
            // menuitemValidate
            //
            this.menuitemValidate.Image = global::K2config.Properties.Resources.ImageValidate;
            this.menuitemValidate.Name = "menuitemValidate";
            resources.ApplyResources(this.menuitemValidate, "menuitemValidate");
            this.menuitemValidate.Click += new System.EventHandler(this.menuitemValidate_Click);
            //
            // menuitemReadDevice
            //
            this.menuitemReadDevice.Name = "menuitemReadDevice";
            resources.ApplyResources(this.menuitemReadDevice, "menuitemReadDevice");
            this.menuitemReadDevice.Click += new System.EventHandler(this.menuitemReadDevice_Click);
            //
            // menuitemActivateTransfer
            //
            this.menuitemActivateTransfer.Name = "menuitemActivateTransfer";
            resources.ApplyResources(this.menuitemActivateTransfer, "menuitemActivateTransfer");
            this.menuitemActivateTransfer.Click += new System.EventHandler(this.menuitemActivateTransfer_Click);
            //
            // menuitemCancelTransfer
            //
            this.menuitemCancelTransfer.Name = "menuitemCancelTransfer";
            resources.ApplyResources(this.menuitemCancelTransfer, "menuitemCancelTransfer");
            this.menuitemCancelTransfer.Click += new System.EventHandler(this.menuitemCancelTransfer_Click);
            //
            // menuitemEditTransfers
            //
            this.menuitemEditTransfers.Image = global::K2config.Properties.Resources.ImageSettings;
            this.menuitemEditTransfers.Name = "menuitemEditTransfers";
            resources.ApplyResources(this.menuitemEditTransfers, "menuitemEditTransfers");
            this.menuitemEditTransfers.Click += new System.EventHandler(this.menuitemEditTransfers_Click);
            //
            // menuitemConvert
            //
            this.menuitemConvert.Image = global::K2config.Properties.Resources.ImageTools;
            this.menuitemConvert.Name = "menuitemConvert";
            resources.ApplyResources(this.menuitemConvert, "menuitemConvert");
            //
            // activateDeactivateDP
            //
            this.activateDeactivateDP.Name = "activateDeactivateDP";
            resources.ApplyResources(this.activateDeactivateDP, "activateDeactivateDP");
            this.activateDeactivateDP.Click += new System.EventHandler(this.activateDeactivateDP_Click);
            //
            // contextMenuGrid
            //
            this.menuGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemCopySelected,
            this.convertIPToolStripMenuItem,
            this.menuitemCopySelectedHeaders,
            this.toolStripSeparator1,
            this.deleteToolStripMenuItem});
            this.menuGrid.Name = "contextMenuGrid";
            resources.ApplyResources(this.menuGrid, "menuGrid");
            //
            // menuitemCopySelected
            //
            this.menuitemCopySelected.Image = global::K2config.Properties.Resources.ImageCopy;
            this.menuitemCopySelected.Name = "menuitemCopySelected";
            resources.ApplyResources(this.menuitemCopySelected, "menuitemCopySelected");
            this.menuitemCopySelected.Click += new System.EventHandler(this.menuitemCopySelected_Click);
            //
            // convertIPToolStripMenuItem
            //
            this.convertIPToolStripMenuItem.Name = "convertIPToolStripMenuItem";
            resources.ApplyResources(this.convertIPToolStripMenuItem, "convertIPToolStripMenuItem");
            this.convertIPToolStripMenuItem.Click += new System.EventHandler(this.convertIPToolStripMenuItem_Click);
            //
            // menuitemCopySelectedHeaders
            //
            this.menuitemCopySelectedHeaders.Image = global::K2config.Properties.Resources.ImageCopy;
            this.menuitemCopySelectedHeaders.Name = "menuitemCopySelectedHeaders";
            resources.ApplyResources(this.menuitemCopySelectedHeaders, "menuitemCopySelectedHeaders");
            this.menuitemCopySelectedHeaders.Click += new System.EventHandler(this.menuitemCopySelectedHeaders_Click);
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            //
            // deleteToolStripMenuItem
            //
            this.deleteToolStripMenuItem.Image = global::K2config.Properties.Resources.ImageDelete;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.menuitemDeleteCells_Click);
            //
            // dialogOpenFile
            //
            this.dialogOpenFile.Multiselect = true;
            //
            // panelConfiguration
            //
            resources.ApplyResources(this.panelConfiguration, "panelConfiguration");
            this.panelConfiguration.Controls.Add(this.panelWorkspace);
            this.panelConfiguration.Name = "panelConfiguration";
            //
            // panelWorkspace
            //
            this.panelWorkspace.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.panelWorkspace, "panelWorkspace");
            this.panelWorkspace.Name = "panelWorkspace";
            this.panelWorkspace.CustomValueNeeded += new Evrivik.Config5.Templates.CustomValueEventHandler(this.panelWorkspace_CustomValueNeeded);
            this.panelWorkspace.CustomValueEdit += new Evrivik.Config5.Templates.CustomValueEventHandler(this.panelWorkspace_CustomValueEdit);
            this.panelWorkspace.ValueChanged += new Evrivik.Config5.Templates.ConfValueEventHandler(this.panelWorkspace_ValueChanged);
            this.panelWorkspace.ImageNeeded += new System.EventHandler<Evrivik.Config5.Templates.ImageNeededEventArgs>(this.panelWorkspace_ImageNeeded);
            //
            // gridData
            //
            this.gridData.AllowUserToAddRows = false;
            this.gridData.AllowUserToDeleteRows = false;
            this.gridData.AllowUserToResizeRows = false;
            this.gridData.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridData.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gridData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridData.ContextMenuStrip = this.menuGrid;
            resources.ApplyResources(this.gridData, "gridData");
            this.gridData.EnableHeadersVisualStyles = false;
            this.gridData.Name = "gridData";
            this.gridData.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.gridData.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.gridData_CellBeginEdit);
            this.gridData.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridData_CellContentClick);
            this.gridData.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridData_CellDoubleClick);
            this.gridData.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridData_CellEndEdit);
            this.gridData.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridData_CellFormatting);
            this.gridData.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridData_CellMouseClick);
            this.gridData.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridData_CellMouseDown);
            this.gridData.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.gridData_CellPainting);
            this.gridData.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.gridData_ColumnWidthChanged);
            this.gridData.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.gridData_DataError);
            this.gridData.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.gridData_EditingControlShowing);
            //
            // splitter
            //
            resources.ApplyResources(this.splitter, "splitter");
            this.splitter.Name = "splitter";
            this.splitter.TabStop = false;
            //
            // treeviewConfig
            //
            this.treeviewConfig.AllowDrop = true;
            this.treeviewConfig.ContextMenuStrip = this.menuConfig;
            resources.ApplyResources(this.treeviewConfig, "treeviewConfig");
            this.treeviewConfig.HideSelection = false;
            this.treeviewConfig.LabelEdit = true;
            this.treeviewConfig.Name = "treeviewConfig";
            this.treeviewConfig.RightClickSelects = false;
            this.treeviewConfig.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeviewConfig_BeforeLabelEdit);
            this.treeviewConfig.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeviewConfig_AfterLabelEdit);
            this.treeviewConfig.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeviewConfig_ItemDrag);
            this.treeviewConfig.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeviewConfig_AfterSelect);
            this.treeviewConfig.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeviewConfig_DragDrop);
            this.treeviewConfig.DragOver += new System.Windows.Forms.DragEventHandler(this.treeviewConfig_DragOver);
            this.treeviewConfig.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeviewConfig_MouseDoubleClick);
            this.treeviewConfig.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeviewConfig_MouseDown);
            //
            // statusGlobalStatistics
            //
            this.statusGlobalStatistics.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statuslabelGlobalTotalName,
            this.statuslabelGlobalTotal,
            this.statuslabelGlobalDisabledName,
            this.statuslabelGlobalDisabled,
            this.statuslabelGlobalObsoletedName,
            this.statuslabelGlobalObsoleted,
            this.statuslabelGlobalUnknownName,
            this.statuslabelGlobalUnknown,
            this.statuslabelSectionTotalName,
            this.statuslabelSectionTotal,
            this.statuslabelSectionDisabledName,
            this.statuslabelSectionDisabled,
            this.statuslabelSectionObsoletedName,
            this.statuslabelSectionObsoleted});
            resources.ApplyResources(this.statusGlobalStatistics, "statusGlobalStatistics");
            this.statusGlobalStatistics.Name = "statusGlobalStatistics";
            this.statusGlobalStatistics.SizingGrip = false;
            //
            // statuslabelGlobalTotalName
            //
            this.statuslabelGlobalTotalName.Name = "statuslabelGlobalTotalName";
            resources.ApplyResources(this.statuslabelGlobalTotalName, "statuslabelGlobalTotalName");
            //
            // statuslabelGlobalTotal
            //
            this.statuslabelGlobalTotal.Name = "statuslabelGlobalTotal";
            resources.ApplyResources(this.statuslabelGlobalTotal, "statuslabelGlobalTotal");
            //
            // statuslabelGlobalDisabledName
            //
            this.statuslabelGlobalDisabledName.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.statuslabelGlobalDisabledName.Name = "statuslabelGlobalDisabledName";
            resources.ApplyResources(this.statuslabelGlobalDisabledName, "statuslabelGlobalDisabledName");
            //
            // statuslabelGlobalDisabled
            //
            this.statuslabelGlobalDisabled.Name = "statuslabelGlobalDisabled";
            resources.ApplyResources(this.statuslabelGlobalDisabled, "statuslabelGlobalDisabled");
            //
            // statuslabelGlobalObsoletedName
            //
            this.statuslabelGlobalObsoletedName.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.statuslabelGlobalObsoletedName.Name = "statuslabelGlobalObsoletedName";
            resources.ApplyResources(this.statuslabelGlobalObsoletedName, "statuslabelGlobalObsoletedName");
            //
            // statuslabelGlobalObsoleted
            //
            this.statuslabelGlobalObsoleted.Name = "statuslabelGlobalObsoleted";
            resources.ApplyResources(this.statuslabelGlobalObsoleted, "statuslabelGlobalObsoleted");
            //
            // statuslabelGlobalUnknownName
            //
            this.statuslabelGlobalUnknownName.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.statuslabelGlobalUnknownName.Name = "statuslabelGlobalUnknownName";
            resources.ApplyResources(this.statuslabelGlobalUnknownName, "statuslabelGlobalUnknownName");
            //
            // statuslabelGlobalUnknown
            //
            this.statuslabelGlobalUnknown.Name = "statuslabelGlobalUnknown";
            resources.ApplyResources(this.statuslabelGlobalUnknown, "statuslabelGlobalUnknown");
            //
            // statuslabelSectionTotalName
            //
            this.statuslabelSectionTotalName.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.statuslabelSectionTotalName.ForeColor = Color.RoyalBlue;
            this.statuslabelSectionTotalName.Name = "statuslabelSectionTotalName";
            resources.ApplyResources(this.statuslabelSectionTotalName, "statuslabelSectionTotalName");
            //
            // statuslabelSectionTotal
            //
            this.statuslabelSectionTotal.ForeColor = Color.RoyalBlue;
            this.statuslabelSectionTotal.Name = "statuslabelSectionTotal";
            resources.ApplyResources(this.statuslabelSectionTotal, "statuslabelSectionTotal");
            //
            // statuslabelSectionDisabledName
            //
            this.statuslabelSectionDisabledName.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.statuslabelSectionDisabledName.ForeColor = Color.RoyalBlue;
            this.statuslabelSectionDisabledName.Name = "statuslabelSectionDisabledName";
            resources.ApplyResources(this.statuslabelSectionDisabledName, "statuslabelSectionDisabledName");
            //
            // statuslabelSectionDisabled
            //
            this.statuslabelSectionDisabled.ForeColor = Color.RoyalBlue;
            this.statuslabelSectionDisabled.Name = "statuslabelSectionDisabled";
            resources.ApplyResources(this.statuslabelSectionDisabled, "statuslabelSectionDisabled");
            //
            // statuslabelSectionObsoletedName
            //
            this.statuslabelSectionObsoletedName.BorderSides = ToolStripStatusLabelBorderSides.Left;
            this.statuslabelSectionObsoletedName.ForeColor = Color.RoyalBlue;
            this.statuslabelSectionObsoletedName.Name = "statuslabelSectionObsoletedName";
            resources.ApplyResources(this.statuslabelSectionObsoletedName, "statuslabelSectionObsoletedName");
            //
            // statuslabelSectionObsoleted
            //
            this.statuslabelSectionObsoleted.ForeColor = Color.RoyalBlue;
            this.statuslabelSectionObsoleted.Name = "statuslabelSectionObsoleted";
            resources.ApplyResources(this.statuslabelSectionObsoleted, "statuslabelSectionObsoleted");
            //
            // toolstripMain
            //
            this.toolstripMain.GripStyle = ToolStripGripStyle.Hidden;
            this.toolstripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolbuttonWriteConfiguration,
            this.buttonConnectionWrite,
            this.toolseparatorConfigurationTemplate,
            this.buttonTemplates,
            this.toolseparatorShowTree,
            this.toolbuttonShowTree,
            this.toolbuttonAdd,
            this.toolseparatorMove,
            this.toolbuttonShowHiddenParameters,
            this.toolbuttonMoveItemUp,
            this.toolbuttonMoveItemDown,
            this.toolbuttonMovePrevious,
            this.toolbuttonMoveNext,
            this.toolseparatorSection,
            this.toolbuttonSection,
            this.toolbuttonItem});
            resources.ApplyResources(this.toolstripMain, "toolstripMain");
            this.toolstripMain.Name = "toolstripMain";
            //
            // toolbuttonWriteConfiguration
            //
            this.toolbuttonWriteConfiguration.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolmenuitemWriteConfiguration,
            this.toolmenuitemWriteConfigurationTemplate});
            resources.ApplyResources(this.toolbuttonWriteConfiguration, "toolbuttonWriteConfiguration");
            this.toolbuttonWriteConfiguration.Image = global::K2config.Properties.Resources.ImageConfiguration;
            this.toolbuttonWriteConfiguration.Name = "toolbuttonWriteConfiguration";
            this.toolbuttonWriteConfiguration.ButtonClick += new System.EventHandler(this.toolbuttonWriteConfiguration_Click);
            //
            // toolmenuitemWriteConfiguration
            //
            this.toolmenuitemWriteConfiguration.Image = Properties.Resources.ImageConfiguration;
            this.toolmenuitemWriteConfiguration.Name = "toolmenuitemWriteConfiguration";
            resources.ApplyResources(this.toolmenuitemWriteConfiguration, "buttonConfigurationWriteTo");
            this.toolmenuitemWriteConfiguration.Click += new System.EventHandler(this.toolbuttonWriteConfiguration_Click);
            //
            // toolmenuitemWriteConfigurationTemplate
            //
            this.toolmenuitemWriteConfigurationTemplate.Image = Properties.Resources.ImageConfigurationTemplate;
            this.toolmenuitemWriteConfigurationTemplate.Name = "toolmenuitemWriteConfigurationTemplate";
            resources.ApplyResources(this.toolmenuitemWriteConfigurationTemplate, "toolmenuitemWriteConfigurationTemplate");
            this.toolmenuitemWriteConfigurationTemplate.Click += new System.EventHandler(this.toolmenuitemWriteConfigurationTemplate_Click);
            //
            // buttonConnectionWrite
            //
            this.buttonConnectionWrite.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonConnectionWrite.Image = global::K2config.Properties.Resources.ImageConfigurationWriteTo;
            resources.ApplyResources(this.buttonConnectionWrite, "buttonConnectionWrite");
            this.buttonConnectionWrite.Name = "buttonConnectionWrite";
            //
            // toolseparatorConfigurationTemplate
            //
            this.toolseparatorConfigurationTemplate.Name = "toolseparatorConfigurationTemplate";
            resources.ApplyResources(this.toolseparatorConfigurationTemplate, "toolseparatorConfigurationTemplate");
            //
            // buttonTemplates
            //
            this.buttonTemplates.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemTemplateNone,
            this.toolseparatorSystemTemplates,
            this.toolseparatorPersonalTemplates});
            this.buttonTemplates.Image = global::K2config.Properties.Resources.ImageConfigurationTemplates;
            resources.ApplyResources(this.buttonTemplates, "buttonTemplates");
            this.buttonTemplates.Name = "buttonTemplates";
            //
            // menuitemTemplateNone
            //
            this.menuitemTemplateNone.Name = "menuitemTemplateNone";
            resources.ApplyResources(this.menuitemTemplateNone, "menuitemTemplateNone");
            this.menuitemTemplateNone.Click += new System.EventHandler(this.ConfigurationTemplate_Click);
            //
            // toolseparatorSystemTemplates
            //
            this.toolseparatorSystemTemplates.Name = "toolseparatorSystemTemplates";
            resources.ApplyResources(this.toolseparatorSystemTemplates, "toolseparatorSystemTemplates");
            //
            // toolseparatorPersonalTemplates
            //
            this.toolseparatorPersonalTemplates.Name = "toolseparatorPersonalTemplates";
            resources.ApplyResources(this.toolseparatorPersonalTemplates, "toolseparatorPersonalTemplates");
            //
            // toolseparatorShowTree
            //
            this.toolseparatorShowTree.Name = "toolseparatorShowTree";
            resources.ApplyResources(this.toolseparatorShowTree, "toolseparatorShowTree");
            //
            // toolbuttonShowTree
            //
            this.toolbuttonShowTree.Checked = true;
            this.toolbuttonShowTree.CheckOnClick = true;
            this.toolbuttonShowTree.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolbuttonShowTree.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolbuttonShowTree.Image = global::K2config.Properties.Resources.ImageTree;
            this.toolbuttonShowTree.Name = "toolbuttonShowTree";
            resources.ApplyResources(this.toolbuttonShowTree, "toolbuttonShowTree");
            this.toolbuttonShowTree.CheckedChanged += new System.EventHandler(this.toolbuttonShowTree_CheckedChanged);
            //
            // toolbuttonAdd
            //
            this.toolbuttonAdd.Image = global::K2config.Properties.Resources.ImageNew;
            this.toolbuttonAdd.Name = "toolbuttonAdd";
            resources.ApplyResources(this.toolbuttonAdd, "toolbuttonAdd");
            this.toolbuttonAdd.Click += new System.EventHandler(this.menuitemAdd_Click);
            //
            // toolseparatorMove
            //
            this.toolseparatorMove.Name = "toolseparatorMove";
            resources.ApplyResources(this.toolseparatorMove, "toolseparatorMove");
            //
            // toolbuttonShowHiddenParameters
            //
            this.toolbuttonShowHiddenParameters.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolbuttonShowHiddenParameters.Image = global::K2config.Properties.Resources.ImageHiddenParameter;
            resources.ApplyResources(this.toolbuttonShowHiddenParameters, "toolbuttonMoveHiddenParameters");
            this.toolbuttonShowHiddenParameters.Name = "toolbuttonShowHiddenParameters";
            this.toolbuttonShowHiddenParameters.Click += new System.EventHandler(this.toolbuttonShowHiddenParameters_Click);
            //
            // toolbuttonMoveItemUp
            //
            this.toolbuttonMoveItemUp.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolbuttonMoveItemUp.Image = global::K2config.Properties.Resources.ImageMoveUp;
            resources.ApplyResources(this.toolbuttonMoveItemUp, "toolbuttonMoveItemUp");
            this.toolbuttonMoveItemUp.Name = "toolbuttonMoveItemUp";
            this.toolbuttonMoveItemUp.Click += new System.EventHandler(this.toolbuttonMoveItemUp_Click);
            //
            // toolbuttonMoveItemDown
            //
            this.toolbuttonMoveItemDown.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolbuttonMoveItemDown.Image = global::K2config.Properties.Resources.ImageMoveDown;
            resources.ApplyResources(this.toolbuttonMoveItemDown, "toolbuttonMoveItemDown");
            this.toolbuttonMoveItemDown.Name = "toolbuttonMoveItemDown";
            this.toolbuttonMoveItemDown.Click += new System.EventHandler(this.toolbuttonMoveItemDown_Click);
            //
            // toolbuttonMovePrevious
            //
            this.toolbuttonMovePrevious.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolbuttonMovePrevious.Image = global::K2config.Properties.Resources.ImageMovePrevious;
            resources.ApplyResources(this.toolbuttonMovePrevious, "toolbuttonMovePrevious");
            this.toolbuttonMovePrevious.Name = "toolbuttonMovePrevious";
            this.toolbuttonMovePrevious.Click += new System.EventHandler(this.toolbuttonMovePrevious_Click);
            //
            // toolbuttonMoveNext
            //
            this.toolbuttonMoveNext.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolbuttonMoveNext.Image = global::K2config.Properties.Resources.ImageMoveNext;
            resources.ApplyResources(this.toolbuttonMoveNext, "toolbuttonMoveNext");
            this.toolbuttonMoveNext.Name = "toolbuttonMoveNext";
            this.toolbuttonMoveNext.Click += new System.EventHandler(this.toolbuttonMoveNext_Click);
            //
            // toolseparatorSection
            //
            this.toolseparatorSection.Name = "toolseparatorSection";
            resources.ApplyResources(this.toolseparatorSection, "toolseparatorSection");
            //
            // toolbuttonSection
            //
            resources.ApplyResources(this.toolbuttonSection, "toolbuttonSection");
            this.toolbuttonSection.Name = "toolbuttonSection";
            //
            // toolbuttonItem
            //
            resources.ApplyResources(this.toolbuttonItem, "toolbuttonItem");
            this.toolbuttonItem.Name = "toolbuttonItem";
            //
            // ImportDataPoints_OpenFileDialog
            //
            this.ImportDataPoints_OpenFileDialog.FileName = "openFileDialog1";
            //
            // ConfigurationForm
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelConfiguration);
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.treeviewConfig);
            this.Controls.Add(this.statusGlobalStatistics);
            this.Controls.Add(this.toolstripMain);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigurationForm_FormClosing);
            this.Load += new System.EventHandler(this.ConfigurationForm_Load);
            this.Name = "ConfigurationForm";
            this.menuConfig.ResumeLayout(false);
            this.menuGrid.ResumeLayout(false);
            this.panelConfiguration.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridData)).EndInit();
            this.statusGlobalStatistics.ResumeLayout(false);
            this.statusGlobalStatistics.PerformLayout();
            this.toolstripMain.ResumeLayout(false);
            this.toolstripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
