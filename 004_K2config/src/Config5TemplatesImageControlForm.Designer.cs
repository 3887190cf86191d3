using System;
namespace K2config {
    partial class Config5TemplatesImageControlForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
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
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.labelImageName = new System.Windows.Forms.Label();
            this.textboxImageName = new System.Windows.Forms.TextBox();
            this.buttonImageList = new System.Windows.Forms.Button();
            this.groupboxLocation.SuspendLayout();
            this.groupboxSize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericWidth)).BeginInit();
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
            this.buttonCancel.Location = new System.Drawing.Point(227, 222);
            this.buttonCancel.TabIndex = 9;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(146, 221);
            this.buttonOK.TabIndex = 8;
            // 
            // groupboxLocation
            // 
            this.groupboxLocation.Size = new System.Drawing.Size(290, 53);
            // 
            // groupboxSize
            // 
            this.groupboxSize.Size = new System.Drawing.Size(290, 53);
            // 
            // labelImageName
            // 
            this.labelImageName.AutoSize = true;
            this.labelImageName.Location = new System.Drawing.Point(12, 188);
            this.labelImageName.Name = "labelImageName";
            this.labelImageName.Size = new System.Drawing.Size(39, 13);
            this.labelImageName.TabIndex = 5;
            this.labelImageName.Text = "Image:";
            // 
            // textboxImageName
            // 
            this.textboxImageName.Location = new System.Drawing.Point(57, 185);
            this.textboxImageName.Name = "textboxImageName";
            this.textboxImageName.ReadOnly = true;
            this.textboxImageName.Size = new System.Drawing.Size(164, 20);
            this.textboxImageName.TabIndex = 6;
            // 
            // buttonImageList
            // 
            this.buttonImageList.Location = new System.Drawing.Point(227, 183);
            this.buttonImageList.Name = "buttonImageList";
            this.buttonImageList.Size = new System.Drawing.Size(75, 23);
            this.buttonImageList.TabIndex = 7;
            this.buttonImageList.Text = "Image List...";
            this.buttonImageList.UseVisualStyleBackColor = true;
            this.buttonImageList.Click += new System.EventHandler(this.buttonImageList_Click);
            // 
            // Config5TemplatesImageControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 257);
            this.Controls.Add(this.labelImageName);
            this.Controls.Add(this.textboxImageName);
            this.Controls.Add(this.buttonImageList);
            this.Name = "Config5TemplatesImageControlForm";
            this.Text = "Image Control Properties";
            this.Controls.SetChildIndex(this.buttonCancel, 0);
            this.Controls.SetChildIndex(this.buttonOK, 0);
            this.Controls.SetChildIndex(this.buttonImageList, 0);
            this.Controls.SetChildIndex(this.buttonColor, 0);
            this.Controls.SetChildIndex(this.textboxImageName, 0);
            this.Controls.SetChildIndex(this.labelImageName, 0);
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
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelImageName;
        private System.Windows.Forms.TextBox textboxImageName;
        private System.Windows.Forms.Button buttonImageList;
    }
}
