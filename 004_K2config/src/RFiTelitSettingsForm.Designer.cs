namespace K2config
{
    partial class RFiTelitSettingsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RFiTelitSettingsForm));
            this.pageRFiBasic = new System.Windows.Forms.TabPage();
            this.groupboxRFi = new System.Windows.Forms.GroupBox();
            this.rfiBasicControl = new Evrivik.Controls.RFiTelitCommSettingsBasicControl();
            this.groupboxDestination = new System.Windows.Forms.GroupBox();
            this.textboxDestinationPhysicalAddress = new System.Windows.Forms.TextBox();
            this.labelDestinationPhysicalAddress = new System.Windows.Forms.Label();
            this.labelDestinationLogicalAddress = new System.Windows.Forms.Label();
            this.numericDestinationLogicalAddress = new System.Windows.Forms.NumericUpDown();
            this.pageRFiAdvanced = new System.Windows.Forms.TabPage();
            this.rfiAdvancedControl = new Evrivik.Controls.RFiTelitCommSettingsAdvancedControl();
            this.tabControl.SuspendLayout();
            this.pagePort.SuspendLayout();
            this.pageLayers.SuspendLayout();
            this.pageRFiBasic.SuspendLayout();
            this.groupboxRFi.SuspendLayout();
            this.groupboxDestination.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDestinationLogicalAddress)).BeginInit();
            this.pageRFiAdvanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // serialCommSettingsControl
            // 
            resources.ApplyResources(this.serialCommSettingsControl, "serialCommSettingsControl");
            // 
            // loginControl
            // 
            resources.ApplyResources(this.loginControl, "loginControl");
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.pageRFiBasic);
            this.tabControl.Controls.Add(this.pageRFiAdvanced);
            this.tabControl.Controls.SetChildIndex(this.pageRFiAdvanced, 0);
            this.tabControl.Controls.SetChildIndex(this.pageRFiBasic, 0);
            this.tabControl.Controls.SetChildIndex(this.pageActions, 0);
            this.tabControl.Controls.SetChildIndex(this.pageLayers, 0);
            this.tabControl.Controls.SetChildIndex(this.pagePort, 0);
            // 
            // pagePort
            // 
            resources.ApplyResources(this.pagePort, "pagePort");
            // 
            // pageLayers
            // 
            resources.ApplyResources(this.pageLayers, "pageLayers");
            // 
            // sspCommSettingsControl
            // 
            resources.ApplyResources(this.sspCommSettingsControl, "sspCommSettingsControl");
            // 
            // pageActions
            // 
            resources.ApplyResources(this.pageActions, "pageActions");
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            // 
            // pageRFiBasic
            // 
            this.pageRFiBasic.Controls.Add(this.groupboxRFi);
            this.pageRFiBasic.Controls.Add(this.groupboxDestination);
            resources.ApplyResources(this.pageRFiBasic, "pageRFiBasic");
            this.pageRFiBasic.Name = "pageRFiBasic";
            this.pageRFiBasic.UseVisualStyleBackColor = true;
            // 
            // groupboxRFi
            // 
            this.groupboxRFi.Controls.Add(this.rfiBasicControl);
            resources.ApplyResources(this.groupboxRFi, "groupboxRFi");
            this.groupboxRFi.Name = "groupboxRFi";
            this.groupboxRFi.TabStop = false;
            // 
            // rfiBasicControl
            // 
            resources.ApplyResources(this.rfiBasicControl, "rfiBasicControl");
            this.rfiBasicControl.Name = "rfiBasicControl";
            // 
            // groupboxDestination
            // 
            this.groupboxDestination.Controls.Add(this.textboxDestinationPhysicalAddress);
            this.groupboxDestination.Controls.Add(this.labelDestinationPhysicalAddress);
            this.groupboxDestination.Controls.Add(this.labelDestinationLogicalAddress);
            this.groupboxDestination.Controls.Add(this.numericDestinationLogicalAddress);
            resources.ApplyResources(this.groupboxDestination, "groupboxDestination");
            this.groupboxDestination.Name = "groupboxDestination";
            this.groupboxDestination.TabStop = false;
            // 
            // textboxDestinationPhysicalAddress
            // 
            resources.ApplyResources(this.textboxDestinationPhysicalAddress, "textboxDestinationPhysicalAddress");
            this.textboxDestinationPhysicalAddress.Name = "textboxDestinationPhysicalAddress";
            this.textboxDestinationPhysicalAddress.ReadOnly = true;
            // 
            // labelDestinationPhysicalAddress
            // 
            resources.ApplyResources(this.labelDestinationPhysicalAddress, "labelDestinationPhysicalAddress");
            this.labelDestinationPhysicalAddress.Name = "labelDestinationPhysicalAddress";
            // 
            // labelDestinationLogicalAddress
            // 
            resources.ApplyResources(this.labelDestinationLogicalAddress, "labelDestinationLogicalAddress");
            this.labelDestinationLogicalAddress.Name = "labelDestinationLogicalAddress";
            // 
            // numericDestinationLogicalAddress
            // 
            resources.ApplyResources(this.numericDestinationLogicalAddress, "numericDestinationLogicalAddress");
            this.numericDestinationLogicalAddress.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericDestinationLogicalAddress.Name = "numericDestinationLogicalAddress";
            this.numericDestinationLogicalAddress.ValueChanged += new System.EventHandler(this.numericDestinationLogicalAddress_ValueChanged);
            // 
            // pageRFiAdvanced
            // 
            resources.ApplyResources(this.pageRFiAdvanced, "pageRFiAdvanced");
            this.pageRFiAdvanced.Controls.Add(this.rfiAdvancedControl);
            this.pageRFiAdvanced.Name = "pageRFiAdvanced";
            this.pageRFiAdvanced.UseVisualStyleBackColor = true;
            // 
            // rfiAdvancedControl
            // 
            resources.ApplyResources(this.rfiAdvancedControl, "rfiAdvancedControl");
            this.rfiAdvancedControl.Name = "rfiAdvancedControl";
            // 
            // RFiTelitSettingsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RFiTelitSettingsForm";
            this.tabControl.ResumeLayout(false);
            this.pagePort.ResumeLayout(false);
            this.pagePort.PerformLayout();
            this.pageLayers.ResumeLayout(false);
            this.pageRFiBasic.ResumeLayout(false);
            this.groupboxRFi.ResumeLayout(false);
            this.groupboxDestination.ResumeLayout(false);
            this.groupboxDestination.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDestinationLogicalAddress)).EndInit();
            this.pageRFiAdvanced.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabPage pageRFiBasic;
        private System.Windows.Forms.TabPage pageRFiAdvanced;
        private System.Windows.Forms.GroupBox groupboxDestination;
        private System.Windows.Forms.TextBox textboxDestinationPhysicalAddress;
        private System.Windows.Forms.Label labelDestinationPhysicalAddress;
        private System.Windows.Forms.Label labelDestinationLogicalAddress;
        private System.Windows.Forms.NumericUpDown numericDestinationLogicalAddress;
        private System.Windows.Forms.GroupBox groupboxRFi;
        private Evrivik.Controls.RFiTelitCommSettingsBasicControl rfiBasicControl;
        private Evrivik.Controls.RFiTelitCommSettingsAdvancedControl rfiAdvancedControl;
    }
}
