namespace K2config
{
    partial class SystemVariablesForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemVariablesForm));
            this.gridData = new System.Windows.Forms.DataGridView();
            this.columnDateTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnIcon = new System.Windows.Forms.DataGridViewImageColumn();
            this.columnText = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextmenuGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuitemCopySelected = new System.Windows.Forms.ToolStripMenuItem();
            this.menuitemCopySelectedHeaders = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemDeleteOneVariable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolstripMain = new System.Windows.Forms.ToolStrip();
            this.buttonDeleteOneVariable = new System.Windows.Forms.ToolStripButton();
            this.separatorRefresh = new System.Windows.Forms.ToolStripSeparator();
            this.buttonRefresh = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.gridData)).BeginInit();
            this.contextmenuGrid.SuspendLayout();
            this.toolstripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridData
            // 
            this.gridData.AllowUserToAddRows = false;
            this.gridData.AllowUserToDeleteRows = false;
            this.gridData.AllowUserToResizeRows = false;
            this.gridData.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnDateTime,
            this.columnIcon,
            this.columnText,
            this.columnValue});
            this.gridData.ContextMenuStrip = this.contextmenuGrid;
            resources.ApplyResources(this.gridData, "gridData");
            this.gridData.Name = "gridData";
            this.gridData.ReadOnly = true;
            this.gridData.RowHeadersVisible = false;
            // 
            // columnDateTime
            // 
            resources.ApplyResources(this.columnDateTime, "columnDateTime");
            this.columnDateTime.Name = "columnDateTime";
            this.columnDateTime.ReadOnly = true;
            // 
            // columnIcon
            // 
            resources.ApplyResources(this.columnIcon, "columnIcon");
            this.columnIcon.Name = "columnIcon";
            this.columnIcon.ReadOnly = true;
            // 
            // columnText
            // 
            resources.ApplyResources(this.columnText, "columnText");
            this.columnText.Name = "columnText";
            this.columnText.ReadOnly = true;
            // 
            // columnValue
            // 
            resources.ApplyResources(this.columnValue, "columnValue");
            this.columnValue.Name = "columnValue";
            this.columnValue.ReadOnly = true;
            // 
            // contextmenuGrid
            // 
            this.contextmenuGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemCopySelected,
            this.menuitemCopySelectedHeaders,
            this.toolStripSeparator2,
            this.menuitemDeleteOneVariable});
            this.contextmenuGrid.Name = "contextMenu";
            resources.ApplyResources(this.contextmenuGrid, "contextmenuGrid");
            // 
            // menuitemCopySelected
            // 
            this.menuitemCopySelected.Image = global::K2config.Properties.Resources.ImageCopy;
            this.menuitemCopySelected.Name = "menuitemCopySelected";
            resources.ApplyResources(this.menuitemCopySelected, "menuitemCopySelected");
            this.menuitemCopySelected.Click += new System.EventHandler(this.menuitemCopySelected_Click);
            // 
            // menuitemCopySelectedHeaders
            // 
            this.menuitemCopySelectedHeaders.Image = global::K2config.Properties.Resources.ImageCopy;
            this.menuitemCopySelectedHeaders.Name = "menuitemCopySelectedHeaders";
            resources.ApplyResources(this.menuitemCopySelectedHeaders, "menuitemCopySelectedHeaders");
            this.menuitemCopySelectedHeaders.Click += new System.EventHandler(this.menuitemCopySelectedHeaders_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // menuitemDeleteOneVariable
            // 
            this.menuitemDeleteOneVariable.Image = global::K2config.Properties.Resources.ImageDelete;
            this.menuitemDeleteOneVariable.Name = "menuitemDeleteOneVariable";
            resources.ApplyResources(this.menuitemDeleteOneVariable, "menuitemDeleteOneVariable");
            this.menuitemDeleteOneVariable.Click += new System.EventHandler(this.buttonDeleteOneVariable_Click);
            // 
            // toolstripMain
            // 
            this.toolstripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolstripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonDeleteOneVariable,
            this.separatorRefresh,
            this.buttonRefresh});
            resources.ApplyResources(this.toolstripMain, "toolstripMain");
            this.toolstripMain.Name = "toolstripMain";
            // 
            // buttonDeleteOneVariable
            // 
            this.buttonDeleteOneVariable.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonDeleteOneVariable.Image = global::K2config.Properties.Resources.ImageDelete;
            resources.ApplyResources(this.buttonDeleteOneVariable, "buttonDeleteOneVariable");
            this.buttonDeleteOneVariable.Name = "buttonDeleteOneVariable";
            this.buttonDeleteOneVariable.Click += new System.EventHandler(this.buttonDeleteOneVariable_Click);
            // 
            // separatorRefresh
            // 
            this.separatorRefresh.Name = "separatorRefresh";
            resources.ApplyResources(this.separatorRefresh, "separatorRefresh");
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonRefresh.Image = global::K2config.Properties.Resources.ImageRefresh;
            resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // SystemVariablesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.toolstripMain);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SystemValiablesForm";
            ((System.ComponentModel.ISupportInitialize)(this.gridData)).EndInit();
            this.contextmenuGrid.ResumeLayout(false);
            this.toolstripMain.ResumeLayout(false);
            this.toolstripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView gridData;
        private System.Windows.Forms.ContextMenuStrip contextmenuGrid;
        private System.Windows.Forms.ToolStripMenuItem menuitemCopySelected;
        private System.Windows.Forms.ToolStripMenuItem menuitemCopySelectedHeaders;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDateTime;
        private System.Windows.Forms.DataGridViewImageColumn columnIcon;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnText;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnValue;
        private System.Windows.Forms.ToolStrip toolstripMain;
        private System.Windows.Forms.ToolStripButton buttonRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem menuitemDeleteOneVariable;
        private System.Windows.Forms.ToolStripButton buttonDeleteOneVariable;
        private System.Windows.Forms.ToolStripSeparator separatorRefresh;

    }
}
