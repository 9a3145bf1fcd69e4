using System;
using System.Windows.Forms;

namespace PdfSigner
{
    public partial class SysConfigFrm
    {
        /// <summary>
        /// 设计器变量。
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

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStamperWidth = new System.Windows.Forms.Label();
            this.txtStamperWidth = new System.Windows.Forms.TextBox();
            this.lblStamperHeight = new System.Windows.Forms.Label();
            this.txtStamperHeight = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblStamperWidth
            // 
            this.lblStamperWidth.AutoSize = true;
            this.lblStamperWidth.Location = new System.Drawing.Point(20, 22);
            this.lblStamperWidth.Name = "lblStamperWidth";
            this.lblStamperWidth.Size = new System.Drawing.Size(65, 12);
            this.lblStamperWidth.TabIndex = 0;
            this.lblStamperWidth.Text = "印章宽度：";
            // 
            // txtStamperWidth
            // 
            this.txtStamperWidth.Location = new System.Drawing.Point(92, 18);
            this.txtStamperWidth.Name = "txtStamperWidth";
            this.txtStamperWidth.Size = new System.Drawing.Size(80, 21);
            this.txtStamperWidth.TabIndex = 1;
            // 
            // lblStamperHeight
            // 
            this.lblStamperHeight.AutoSize = true;
            this.lblStamperHeight.Location = new System.Drawing.Point(190, 22);
            this.lblStamperHeight.Name = "lblStamperHeight";
            this.lblStamperHeight.Size = new System.Drawing.Size(65, 12);
            this.lblStamperHeight.TabIndex = 2;
            this.lblStamperHeight.Text = "印章高度：";
            // 
            // txtStamperHeight
            // 
            this.txtStamperHeight.Location = new System.Drawing.Point(262, 18);
            this.txtStamperHeight.Name = "txtStamperHeight";
            this.txtStamperHeight.Size = new System.Drawing.Size(80, 21);
            this.txtStamperHeight.TabIndex = 3;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(90, 58);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = "保存设置";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(200, 58);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SysConfigFrm
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(364, 98);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.txtStamperHeight);
            this.Controls.Add(this.lblStamperHeight);
            this.Controls.Add(this.txtStamperWidth);
            this.Controls.Add(this.lblStamperWidth);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SysConfigFrm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "自定义印章大小";
            this.Load += new System.EventHandler(this.SysConfigFrm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label lblStamperWidth;
        private TextBox txtStamperWidth;
        private Label lblStamperHeight;
        private TextBox txtStamperHeight;
        private Button btnSave;
        private Button btnCancel;
    }
}
