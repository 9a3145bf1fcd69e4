namespace PdfSigner
{
    partial class SignPropForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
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
            this.plSignProp = new System.Windows.Forms.Panel();
            this.btnViewCert = new System.Windows.Forms.Button();
            this.tbSignServer = new System.Windows.Forms.TextBox();
            this.lbSignServer = new System.Windows.Forms.Label();
            this.tbSignCovered = new System.Windows.Forms.TextBox();
            this.lbSignCovered = new System.Windows.Forms.Label();
            this.tbSignDate = new System.Windows.Forms.TextBox();
            this.lbSignDate = new System.Windows.Forms.Label();
            this.tbSignerName = new System.Windows.Forms.TextBox();
            this.lbSignerName = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.plSignProp.SuspendLayout();
            this.SuspendLayout();
            // 
            // plSignProp
            // 
            this.plSignProp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.plSignProp.Controls.Add(this.btnViewCert);
            this.plSignProp.Controls.Add(this.tbSignServer);
            this.plSignProp.Controls.Add(this.lbSignServer);
            this.plSignProp.Controls.Add(this.tbSignCovered);
            this.plSignProp.Controls.Add(this.lbSignCovered);
            this.plSignProp.Controls.Add(this.tbSignDate);
            this.plSignProp.Controls.Add(this.lbSignDate);
            this.plSignProp.Controls.Add(this.tbSignerName);
            this.plSignProp.Controls.Add(this.lbSignerName);
            this.plSignProp.Location = new System.Drawing.Point(12, 12);
            this.plSignProp.Name = "plSignProp";
            this.plSignProp.Size = new System.Drawing.Size(300, 130);
            this.plSignProp.TabIndex = 0;
            // 
            // btnViewCert
            // 
            this.btnViewCert.Location = new System.Drawing.Point(209, 6);
            this.btnViewCert.Name = "btnViewCert";
            this.btnViewCert.Size = new System.Drawing.Size(75, 23);
            this.btnViewCert.TabIndex = 8;
            this.btnViewCert.Text = "查看证书";
            this.btnViewCert.UseVisualStyleBackColor = true;
            this.btnViewCert.Click += new System.EventHandler(this.btnViewCert_Click);
            // 
            // tbSignServer
            // 
            this.tbSignServer.Location = new System.Drawing.Point(95, 95);
            this.tbSignServer.Name = "tbSignServer";
            this.tbSignServer.ReadOnly = true;
            this.tbSignServer.Size = new System.Drawing.Size(189, 21);
            this.tbSignServer.TabIndex = 7;
            this.tbSignServer.Text = "www.sealserver.example:8222";
            // 
            // lbSignServer
            // 
            this.lbSignServer.AutoSize = true;
            this.lbSignServer.Location = new System.Drawing.Point(23, 98);
            this.lbSignServer.Name = "lbSignServer";
            this.lbSignServer.Size = new System.Drawing.Size(65, 12);
            this.lbSignServer.TabIndex = 6;
            this.lbSignServer.Text = "签章证书：";
            // 
            // tbSignCovered
            // 
            this.tbSignCovered.Location = new System.Drawing.Point(95, 66);
            this.tbSignCovered.Name = "tbSignCovered";
            this.tbSignCovered.ReadOnly = true;
            this.tbSignCovered.Size = new System.Drawing.Size(189, 21);
            this.tbSignCovered.TabIndex = 5;
            this.tbSignCovered.Text = "对全文有效";
            // 
            // lbSignCovered
            // 
            this.lbSignCovered.AutoSize = true;
            this.lbSignCovered.Location = new System.Drawing.Point(35, 72);
            this.lbSignCovered.Name = "lbSignCovered";
            this.lbSignCovered.Size = new System.Drawing.Size(53, 12);
            this.lbSignCovered.TabIndex = 4;
            this.lbSignCovered.Text = "签名值：";
            // 
            // tbSignDate
            // 
            this.tbSignDate.Location = new System.Drawing.Point(95, 37);
            this.tbSignDate.Name = "tbSignDate";
            this.tbSignDate.ReadOnly = true;
            this.tbSignDate.Size = new System.Drawing.Size(189, 21);
            this.tbSignDate.TabIndex = 3;
            // 
            // lbSignDate
            // 
            this.lbSignDate.AutoSize = true;
            this.lbSignDate.Location = new System.Drawing.Point(24, 42);
            this.lbSignDate.Name = "lbSignDate";
            this.lbSignDate.Size = new System.Drawing.Size(65, 12);
            this.lbSignDate.TabIndex = 2;
            this.lbSignDate.Text = "签章时间：";
            // 
            // tbSignerName
            // 
            this.tbSignerName.Location = new System.Drawing.Point(95, 8);
            this.tbSignerName.Name = "tbSignerName";
            this.tbSignerName.ReadOnly = true;
            this.tbSignerName.Size = new System.Drawing.Size(106, 21);
            this.tbSignerName.TabIndex = 1;
            // 
            // lbSignerName
            // 
            this.lbSignerName.AutoSize = true;
            this.lbSignerName.Location = new System.Drawing.Point(36, 12);
            this.lbSignerName.Name = "lbSignerName";
            this.lbSignerName.Size = new System.Drawing.Size(53, 12);
            this.lbSignerName.TabIndex = 0;
            this.lbSignerName.Text = "签章人：";
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(119, 148);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "关 闭";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // SignPropForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 177);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.plSignProp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SignPropForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "签章信息";
            this.Load += new System.EventHandler(this.SignPropForm_Load);
            this.plSignProp.ResumeLayout(false);
            this.plSignProp.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel plSignProp;
        private System.Windows.Forms.Label lbSignerName;
        private System.Windows.Forms.TextBox tbSignCovered;
        private System.Windows.Forms.Label lbSignCovered;
        private System.Windows.Forms.TextBox tbSignDate;
        private System.Windows.Forms.Label lbSignDate;
        private System.Windows.Forms.TextBox tbSignerName;
        private System.Windows.Forms.TextBox tbSignServer;
        private System.Windows.Forms.Label lbSignServer;
        private System.Windows.Forms.Button btnViewCert;
        private System.Windows.Forms.Button btnClose;
    }
}
