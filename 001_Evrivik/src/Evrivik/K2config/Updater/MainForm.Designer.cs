namespace Evrivik.K2config.Updater
{
    partial class MainForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelInfo = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonStart = new System.Windows.Forms.Button();
            this.textboxProgress = new System.Windows.Forms.TextBox();
            SuspendLayout();
            // 
            // progressBar
            // 
            progressBar.Location = new System.Drawing.Point( 12, 25 );
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size( 333, 14 );
            progressBar.TabIndex = 0;
            // 
            // labelInfo
            // 
            labelInfo.AutoSize = true;
            labelInfo.Location = new System.Drawing.Point( 12, 9 );
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new System.Drawing.Size( 0, 13 );
            labelInfo.TabIndex = 1;
            // 
            // buttonClose
            // 
            buttonClose.Location = new System.Drawing.Point( 270, 45 );
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size( 75, 23 );
            buttonClose.TabIndex = 2;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += new System.EventHandler( this.buttonClose_Click );
            // 
            // buttonStart
            // 
            buttonStart.Enabled = false;
            buttonStart.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)) );
            buttonStart.Location = new System.Drawing.Point( 158, 45 );
            buttonStart.Name = "buttonStart";
            buttonStart.Size = new System.Drawing.Size( 106, 23 );
            buttonStart.TabIndex = 3;
            buttonStart.Text = "Start K2config";
            buttonStart.UseVisualStyleBackColor = true;
            buttonStart.Visible = false;
            buttonStart.Click += new System.EventHandler( this.buttonStart_Click );
            // 
            // textboxProgress
            // 
            textboxProgress.BackColor = System.Drawing.SystemColors.Window;
            textboxProgress.Location = new System.Drawing.Point( 12, 74 );
            textboxProgress.Multiline = true;
            textboxProgress.Name = "textboxProgress";
            textboxProgress.ReadOnly = true;
            textboxProgress.RightToLeft = System.Windows.Forms.RightToLeft.No;
            textboxProgress.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            textboxProgress.Size = new System.Drawing.Size( 333, 159 );
            textboxProgress.TabIndex = 4;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size( 357, 245 );
            Controls.Add( textboxProgress );
            Controls.Add( buttonStart );
            Controls.Add( buttonClose );
            Controls.Add( labelInfo );
            Controls.Add( progressBar );
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = ((System.Drawing.Icon)(resources.GetObject( "$this.Icon" )));
            MaximizeBox = false;
            Name = "MainForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Updates installer";
            Shown += new System.EventHandler( this.MainForm_Shown );
            FormClosed += new System.Windows.Forms.FormClosedEventHandler( this.MainForm_FormClosed );
            ResumeLayout( false );
            PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.TextBox textboxProgress;


    }
}
