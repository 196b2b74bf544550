namespace GalleDex.UC
{
    partial class NORVIDOR_UC_Updater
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.pbFile = new System.Windows.Forms.ProgressBar();
            this.pbTotal = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(20, 220);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(510, 20);
            this.lblStatus.TabIndex = 0;
            // 
            // pbFile
            // 
            this.pbFile.Location = new System.Drawing.Point(20, 245);
            this.pbFile.Name = "pbFile";
            this.pbFile.Size = new System.Drawing.Size(510, 20);
            this.pbFile.TabIndex = 1;
            // 
            // pbTotal
            // 
            this.pbTotal.Location = new System.Drawing.Point(20, 275);
            this.pbTotal.Name = "pbTotal";
            this.pbTotal.Size = new System.Drawing.Size(510, 20);
            this.pbTotal.TabIndex = 2;
            // 
            // NORVIDOR_UC_Updater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pbFile);
            this.Controls.Add(this.pbTotal);
            this.Name = "NORVIDOR_UC_Updater";
            this.Size = new System.Drawing.Size(550, 330);
            this.Load += new System.EventHandler(this.NORVIDOR_UC_Updater_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ProgressBar pbFile;
        private System.Windows.Forms.ProgressBar pbTotal;
    }
}
