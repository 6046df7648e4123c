namespace cyvivan.Connect.Configuration
{
    partial class Main
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
                appHost.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.grpReports = new System.Windows.Forms.GroupBox();
            this.lstReports = new System.Windows.Forms.ListBox();
            this.reportFilterBuilder = new cyvivan.Connect.Configuration.ReportFilterBuilder();
            this.btnDesigner = new System.Windows.Forms.Button();
            this.pnlBottom.SuspendLayout();
            this.grpReports.SuspendLayout();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(784, 521);
            this.propertyGrid.TabIndex = 0;
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.lblStatus);
            this.pnlBottom.Controls.Add(this.btnSave);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 521);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(784, 40);
            this.pnlBottom.TabIndex = 1;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 13);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(640, 15);
            this.lblStatus.TabIndex = 1;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(672, 8);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 25);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Speichern";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // grpReports
            // 
            this.grpReports.Controls.Add(this.reportFilterBuilder);
            this.grpReports.Controls.Add(this.btnDesigner);
            this.grpReports.Controls.Add(this.lstReports);
            this.grpReports.Dock = System.Windows.Forms.DockStyle.Right;
            this.grpReports.Location = new System.Drawing.Point(784, 0);
            this.grpReports.Name = "grpReports";
            this.grpReports.Size = new System.Drawing.Size(400, 521);
            this.grpReports.TabIndex = 2;
            this.grpReports.TabStop = false;
            this.grpReports.Text = "Berichte";
            // 
            // lstReports
            // 
            this.lstReports.DisplayMember = "Name";
            this.lstReports.Dock = System.Windows.Forms.DockStyle.Top;
            this.lstReports.IntegralHeight = false;
            this.lstReports.Name = "lstReports";
            this.lstReports.Size = new System.Drawing.Size(394, 180);
            this.lstReports.TabIndex = 0;
            this.lstReports.SelectedIndexChanged += new System.EventHandler(this.lstReports_SelectedIndexChanged);
            // 
            // reportFilterBuilder
            // 
            this.reportFilterBuilder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportFilterBuilder.Name = "reportFilterBuilder";
            this.reportFilterBuilder.TabIndex = 1;
            // 
            // btnDesigner
            // 
            this.btnDesigner.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnDesigner.Name = "btnDesigner";
            this.btnDesigner.Size = new System.Drawing.Size(394, 25);
            this.btnDesigner.TabIndex = 2;
            this.btnDesigner.Text = "Im Designer öffnen";
            this.btnDesigner.UseVisualStyleBackColor = true;
            this.btnDesigner.Click += new System.EventHandler(this.btnDesigner_Click);
            // 
            // Main
            // 
            // No font scaling: Mono scales the property grid's inner view a second time.
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1184, 561);
            this.Controls.Add(this.propertyGrid);
            this.Controls.Add(this.grpReports);
            this.Controls.Add(this.pnlBottom);
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "cyvivan.Connect Konfiguration";
            this.Load += new System.EventHandler(this.Main_Load);
            this.pnlBottom.ResumeLayout(false);
            this.grpReports.ResumeLayout(false);
            this.grpReports.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PropertyGrid propertyGrid;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox grpReports;
        private System.Windows.Forms.ListBox lstReports;
        private ReportFilterBuilder reportFilterBuilder;
        private System.Windows.Forms.Button btnDesigner;
    }
}
