namespace PdfSigner
{
    partial class ProgressForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lbProgressMsg = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lbProgressMsg
            // 
            this.lbProgressMsg.AutoSize = true;
            this.lbProgressMsg.Location = new System.Drawing.Point(12, 9);
            this.lbProgressMsg.Name = "lbProgressMsg";
            this.lbProgressMsg.Size = new System.Drawing.Size(35, 12);
            this.lbProgressMsg.TabIndex = 0;
            this.lbProgressMsg.Text = "ddddd";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(14, 33);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(558, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 1;
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 74);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lbProgressMsg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultBounds;
            this.Text = "ProgressForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ProgressForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbProgressMsg;
        private System.Windows.Forms.ProgressBar progressBar;
    }
}
