namespace K2config {
    partial class Config5TemplatesTextControlForm {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.textboxText = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolstrip = new System.Windows.Forms.ToolStrip();
            this.buttonFont = new System.Windows.Forms.ToolStripButton();
            this.toolseparatorAlignLeft = new System.Windows.Forms.ToolStripSeparator();
            this.buttonAlignLeft = new System.Windows.Forms.ToolStripButton();
            this.buttonAlignCenter = new System.Windows.Forms.ToolStripButton();
            this.buttonAlignRight = new System.Windows.Forms.ToolStripButton();
            this.dialogFont = new System.Windows.Forms.FontDialog();
            this.buttonForeColor = new System.Windows.Forms.ToolStripButton();
            this.groupboxLocation.SuspendLayout();
            this.groupboxSize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWidth)).BeginInit();
            this.panel1.SuspendLayout();
            this.toolstrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // textboxName
            // 
            this.textboxName.Size = new System.Drawing.Size(246, 20);
            // 
            // buttonColor
            // 
            this.buttonColor.Location = new System.Drawing.Point(227, 38);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(227, 284);
            this.buttonCancel.TabIndex = 7;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(146, 284);
            this.buttonOK.TabIndex = 6;
            // 
            // groupboxLocation
            // 
            this.groupboxLocation.Size = new System.Drawing.Size(290, 53);
            // 
            // groupboxSize
            // 
            this.groupboxSize.Size = new System.Drawing.Size(290, 53);
            // 
            // textboxText
            // 
            this.textboxText.Location = new System.Drawing.Point(12, 216);
            this.textboxText.Multiline = true;
            this.textboxText.Name = "textboxText";
            this.textboxText.Size = new System.Drawing.Size(290, 62);
            this.textboxText.TabIndex = 5;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.toolstrip);
            this.panel1.Location = new System.Drawing.Point(12, 185);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(290, 25);
            this.panel1.TabIndex = 8;
            // 
            // toolstrip
            // 
            this.toolstrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonFont,
            this.buttonForeColor,
            this.toolseparatorAlignLeft,
            this.buttonAlignLeft,
            this.buttonAlignCenter,
            this.buttonAlignRight});
            this.toolstrip.Location = new System.Drawing.Point(0, 0);
            this.toolstrip.Name = "toolstrip";
            this.toolstrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolstrip.Size = new System.Drawing.Size(290, 25);
            this.toolstrip.TabIndex = 0;
            // 
            // buttonFont
            // 
            this.buttonFont.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonFont.Image = global::K2config.Properties.Resources.ImageFont;
            this.buttonFont.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonFont.Name = "buttonFont";
            this.buttonFont.Size = new System.Drawing.Size(23, 22);
            this.buttonFont.Text = "Change font";
            this.buttonFont.Click += new System.EventHandler(this.buttonFont_Click);
            // 
            // toolseparatorAlignLeft
            // 
            this.toolseparatorAlignLeft.Name = "toolseparatorAlignLeft";
            this.toolseparatorAlignLeft.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonAlignLeft
            // 
            this.buttonAlignLeft.CheckOnClick = true;
            this.buttonAlignLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonAlignLeft.Image = global::K2config.Properties.Resources.ImageAlignLeft;
            this.buttonAlignLeft.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonAlignLeft.Name = "buttonAlignLeft";
            this.buttonAlignLeft.Size = new System.Drawing.Size(23, 22);
            this.buttonAlignLeft.Text = "Align left";
            this.buttonAlignLeft.Click += new System.EventHandler(this.buttonAlignLeft_Click);
            // 
            // buttonAlignCenter
            // 
            this.buttonAlignCenter.Checked = true;
            this.buttonAlignCenter.CheckOnClick = true;
            this.buttonAlignCenter.CheckState = System.Windows.Forms.CheckState.Checked;
            this.buttonAlignCenter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonAlignCenter.Image = global::K2config.Properties.Resources.ImageAlignCenter;
            this.buttonAlignCenter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonAlignCenter.Name = "buttonAlignCenter";
            this.buttonAlignCenter.Size = new System.Drawing.Size(23, 22);
            this.buttonAlignCenter.Text = "Align center";
            this.buttonAlignCenter.Click += new System.EventHandler(this.buttonAlignCenter_Click);
            // 
            // buttonAlignRight
            // 
            this.buttonAlignRight.CheckOnClick = true;
            this.buttonAlignRight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonAlignRight.Image = global::K2config.Properties.Resources.ImageAlignRight;
            this.buttonAlignRight.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonAlignRight.Name = "buttonAlignRight";
            this.buttonAlignRight.Size = new System.Drawing.Size(23, 22);
            this.buttonAlignRight.Text = "Align right";
            this.buttonAlignRight.Click += new System.EventHandler(this.buttonAlignRight_Click);
            // 
            // buttonForeColor
            // 
            this.buttonForeColor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonForeColor.Image = global::K2config.Properties.Resources.ImageForeColor;
            this.buttonForeColor.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonForeColor.Name = "buttonForeColor";
            this.buttonForeColor.Size = new System.Drawing.Size(23, 22);
            this.buttonForeColor.Text = "Text Color";
            this.buttonForeColor.Click += new System.EventHandler(this.buttonForeColor_Click);
            // 
            // Config5TemplatesTextControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 319);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.textboxText);
            this.Name = "Config5TemplatesTextControlForm";
            this.Text = "Text Control Properties";
            this.Controls.SetChildIndex(this.buttonCancel, 0);
            this.Controls.SetChildIndex(this.textboxText, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.buttonOK, 0);
            this.Controls.SetChildIndex(this.buttonColor, 0);
            this.Controls.SetChildIndex(this.labelName, 0);
            this.Controls.SetChildIndex(this.textboxName, 0);
            this.Controls.SetChildIndex(this.groupboxSize, 0);
            this.Controls.SetChildIndex(this.groupboxLocation, 0);
            this.groupboxLocation.ResumeLayout(false);
            this.groupboxLocation.PerformLayout();
            this.groupboxSize.ResumeLayout(false);
            this.groupboxSize.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWidth)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolstrip.ResumeLayout(false);
            this.toolstrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected System.Windows.Forms.TextBox textboxText;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStrip toolstrip;
        private System.Windows.Forms.ToolStripButton buttonFont;
        private System.Windows.Forms.ToolStripSeparator toolseparatorAlignLeft;
        private System.Windows.Forms.ToolStripButton buttonAlignLeft;
        private System.Windows.Forms.ToolStripButton buttonAlignCenter;
        private System.Windows.Forms.ToolStripButton buttonAlignRight;
        private System.Windows.Forms.FontDialog dialogFont;
        private System.Windows.Forms.ToolStripButton buttonForeColor;
    }
}
