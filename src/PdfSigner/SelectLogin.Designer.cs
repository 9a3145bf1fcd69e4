namespace PdfSigner
{
    partial class SelectLogin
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectLogin));
            this.UseSoftCertLogin = new System.Windows.Forms.Button();
            this.UseLLUserLogin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // UseSoftCertLogin
            // 
            this.UseSoftCertLogin.Location = new System.Drawing.Point(261, 51);
            this.UseSoftCertLogin.Name = "UseSoftCertLogin";
            this.UseSoftCertLogin.Size = new System.Drawing.Size(127, 23);
            this.UseSoftCertLogin.TabIndex = 0;
            this.UseSoftCertLogin.Text = "移动证书签章";
            this.UseSoftCertLogin.UseVisualStyleBackColor = true;
            this.UseSoftCertLogin.Click += new System.EventHandler(this.UseSoftCertLogin_Click);
            // 
            // UseLLUserLogin
            // 
            this.UseLLUserLogin.Location = new System.Drawing.Point(261, 105);
            this.UseLLUserLogin.Name = "UseLLUserLogin";
            this.UseLLUserLogin.Size = new System.Drawing.Size(127, 23);
            this.UseLLUserLogin.TabIndex = 1;
            this.UseLLUserLogin.Text = "数字证书签章";
            this.UseLLUserLogin.UseVisualStyleBackColor = true;
            this.UseLLUserLogin.Click += new System.EventHandler(this.UseLLUserLogin_Click);
            // 
            // SelectLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(477, 298);
            this.ControlBox = false;
            this.Controls.Add(this.UseLLUserLogin);
            this.Controls.Add(this.UseSoftCertLogin);
            this.Name = "SelectLogin";
            this.Text = "选择签章方式";
            this.Load += new System.EventHandler(this.SelectLogin_Load);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button UseSoftCertLogin;
        private System.Windows.Forms.Button UseLLUserLogin;
    }
}
