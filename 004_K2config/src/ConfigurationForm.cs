using System;
using System.ComponentModel;
using System.Windows.Forms;
using Evrivik.Config5;
using Evrivik.Config5.Templates;
using Evrivik.Protocols;

namespace K2config
{
    /// <summary>
    /// The logic half of the configuration window: a configuration read from a device or a file,
    /// its tree of sections and items, the grid of their parameters and the template workspace.
    /// </summary>
    public partial class ConfigurationForm
    {
        private Connection connection;
        private uint ioa;
        private ConfDefinition definition;
        private byte[] binary;
        private bool useTemplates;

        public ConfigurationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A configuration read from the device: ioa names its service binary (configuration, users,
        /// calibration or EEPROM), which is where it is written back; the definition is the one the
        /// binary names.
        /// </summary>
        public ConfigurationForm(Connection connection, uint ioa, ConfDefinition definition, byte[] binary, bool useTemplates)
            : this()
        {
            this.connection = connection;
            this.ioa = ioa;
            this.definition = definition;
            this.binary = binary;
            this.useTemplates = useTemplates;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region ISaveableForm, IDeviceSaveableForm

        public string FileName { get; private set; }

        public bool IsModified { get; private set; }

        public bool AlwaysAllowSave
        {
            get { return false; }
        }

        public void Save()
        {
        }

        public void SaveAs(string filename)
        {
        }

        public void SetSaveDialog(SaveFileDialog dialog)
        {
        }

        public bool IsDeviceSaveable
        {
            get { return false; }
        }

        public void DeviceSave()
        {
        }

        #endregion

        #region Handlers (their bodies are a later issue)

        private void menuConfig_Opening(object sender, CancelEventArgs e) { }
        private void menuitemAdd_Click(object sender, EventArgs e) { }
        private void menuitemAppendTemplate_Click(object sender, EventArgs e) { }
        private void menuitemAppend_Click(object sender, EventArgs e) { }
        private void menuitemClone_Click(object sender, EventArgs e) { }
        private void menuitemExport_Click(object sender, EventArgs e) { }
        private void inportToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void menuitemDelete_Click(object sender, EventArgs e) { }
        private void menuitemValidate_Click(object sender, EventArgs e) { }
        private void menuitemReadDevice_Click(object sender, EventArgs e) { }
        private void menuitemActivateTransfer_Click(object sender, EventArgs e) { }
        private void menuitemCancelTransfer_Click(object sender, EventArgs e) { }
        private void menuitemEditTransfers_Click(object sender, EventArgs e) { }
        private void activateDeactivateDP_Click(object sender, EventArgs e) { }
        private void menuitemCopySelected_Click(object sender, EventArgs e) { }
        private void convertIPToolStripMenuItem_Click(object sender, EventArgs e) { }
        private void menuitemCopySelectedHeaders_Click(object sender, EventArgs e) { }
        private void menuitemDeleteCells_Click(object sender, EventArgs e) { }
        private void panelWorkspace_CustomValueNeeded(object sender, CustomValueEventArgs e) { }
        private void panelWorkspace_CustomValueEdit(object sender, CustomValueEventArgs e) { }
        private void panelWorkspace_ValueChanged(object sender, ConfValueEventArgs e) { }
        private void panelWorkspace_ImageNeeded(object sender, ImageNeededEventArgs e) { }
        private void gridData_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e) { }
        private void gridData_CellContentClick(object sender, DataGridViewCellEventArgs e) { }
        private void gridData_CellDoubleClick(object sender, DataGridViewCellEventArgs e) { }
        private void gridData_CellEndEdit(object sender, DataGridViewCellEventArgs e) { }
        private void gridData_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) { }
        private void gridData_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e) { }
        private void gridData_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e) { }
        private void gridData_CellPainting(object sender, DataGridViewCellPaintingEventArgs e) { }
        private void gridData_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e) { }
        private void gridData_DataError(object sender, DataGridViewDataErrorEventArgs e) { }
        private void gridData_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) { }
        private void treeviewConfig_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e) { }
        private void treeviewConfig_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) { }
        private void treeviewConfig_ItemDrag(object sender, ItemDragEventArgs e) { }
        private void treeviewConfig_AfterSelect(object sender, TreeViewEventArgs e) { }
        private void treeviewConfig_DragDrop(object sender, DragEventArgs e) { }
        private void treeviewConfig_DragOver(object sender, DragEventArgs e) { }
        private void treeviewConfig_MouseDoubleClick(object sender, MouseEventArgs e) { }
        private void treeviewConfig_MouseDown(object sender, MouseEventArgs e) { }
        private void toolbuttonWriteConfiguration_Click(object sender, EventArgs e) { }
        private void toolmenuitemWriteConfigurationTemplate_Click(object sender, EventArgs e) { }
        private void ConfigurationTemplate_Click(object sender, EventArgs e) { }
        private void toolbuttonShowTree_CheckedChanged(object sender, EventArgs e) { }
        private void toolbuttonShowHiddenParameters_Click(object sender, EventArgs e) { }
        private void toolbuttonMoveItemUp_Click(object sender, EventArgs e) { }
        private void toolbuttonMoveItemDown_Click(object sender, EventArgs e) { }
        private void toolbuttonMovePrevious_Click(object sender, EventArgs e) { }
        private void toolbuttonMoveNext_Click(object sender, EventArgs e) { }
        private void ConfigurationForm_FormClosing(object sender, FormClosingEventArgs e) { }
        private void ConfigurationForm_Load(object sender, EventArgs e) { }

        #endregion

        #region Fields (the controls InitializeComponent creates)

        private IContainer components;
        private ContextMenuStrip menuConfig;
        private ToolStripSeparator menuitemSeparatorAdd;
        private ToolStripMenuItem menuitemAdd;
        private ToolStripMenuItem menuitemAppendTemplate;
        private ToolStripMenuItem menuitemAppend;
        private ToolStripMenuItem menuitemClone;
        private ToolStripMenuItem menuitemExport;
        private ToolStripMenuItem inporMenuItem;
        private ToolStripSeparator menuitemSeparatorDelete;
        private ToolStripMenuItem menuitemDelete;
        private ToolStripSeparator menuitemSeparatorValidate;
        private ToolStripMenuItem menuitemValidate;
        private ToolStripMenuItem menuitemReadDevice;
        private ToolStripMenuItem menuitemActivateTransfer;
        private ToolStripMenuItem menuitemCancelTransfer;
        private ToolStripMenuItem menuitemEditTransfers;
        private ToolStripMenuItem menuitemConvert;
        private ToolStripMenuItem activateDeactivateDP;
        private ContextMenuStrip menuGrid;
        private ToolStripMenuItem menuitemCopySelected;
        private ToolStripMenuItem convertIPToolStripMenuItem;
        private ToolStripMenuItem menuitemCopySelectedHeaders;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private OpenFileDialog dialogOpenFile;
        private ToolTip tooltipTemplateControls;
        private Panel panelConfiguration;
        private Evrivik.Config5.Templates.ConfigurationTemplateWorkspace panelWorkspace;
        private DataGridView gridData;
        private Splitter splitter;
        private Evrivik.Controls.TreeView treeviewConfig;
        private StatusStrip statusGlobalStatistics;
        private ToolStripStatusLabel statuslabelGlobalTotalName;
        private ToolStripStatusLabel statuslabelGlobalTotal;
        private ToolStripStatusLabel statuslabelGlobalDisabledName;
        private ToolStripStatusLabel statuslabelGlobalDisabled;
        private ToolStripStatusLabel statuslabelGlobalObsoletedName;
        private ToolStripStatusLabel statuslabelGlobalObsoleted;
        private ToolStripStatusLabel statuslabelGlobalUnknownName;
        private ToolStripStatusLabel statuslabelGlobalUnknown;
        private ToolStripStatusLabel statuslabelSectionTotalName;
        private ToolStripStatusLabel statuslabelSectionTotal;
        private ToolStripStatusLabel statuslabelSectionDisabledName;
        private ToolStripStatusLabel statuslabelSectionDisabled;
        private ToolStripStatusLabel statuslabelSectionObsoletedName;
        private ToolStripStatusLabel statuslabelSectionObsoleted;
        private ToolStrip toolstripMain;
        private ToolStripSplitButton toolbuttonWriteConfiguration;
        private ToolStripMenuItem toolmenuitemWriteConfiguration;
        private ToolStripMenuItem toolmenuitemWriteConfigurationTemplate;
        private ToolStripDropDownButton buttonConnectionWrite;
        private ToolStripSeparator toolseparatorConfigurationTemplate;
        private ToolStripDropDownButton buttonTemplates;
        private ToolStripMenuItem menuitemTemplateNone;
        private ToolStripSeparator toolseparatorSystemTemplates;
        private ToolStripSeparator toolseparatorPersonalTemplates;
        private ToolStripSeparator toolseparatorShowTree;
        private ToolStripButton toolbuttonShowTree;
        private ToolStripButton toolbuttonAdd;
        private ToolStripSeparator toolseparatorMove;
        private ToolStripButton toolbuttonShowHiddenParameters;
        private ToolStripButton toolbuttonMoveItemUp;
        private ToolStripButton toolbuttonMoveItemDown;
        private ToolStripButton toolbuttonMovePrevious;
        private ToolStripButton toolbuttonMoveNext;
        private ToolStripSeparator toolseparatorSection;
        private ToolStripDropDownButton toolbuttonSection;
        private ToolStripDropDownButton toolbuttonItem;
        private SaveFileDialog dialogSaveFile;
        private OpenFileDialog ImportDataPoints_OpenFileDialog;

        #endregion
    }
}
