using System;
using System.Windows.Forms;

namespace PdfSigner
{
    public partial class MultiPageConfigFrm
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
            this.lblTotalPage = new System.Windows.Forms.Label();
            this.lblStartPage = new System.Windows.Forms.Label();
            this.nudStartPage = new System.Windows.Forms.NumericUpDown();
            this.lblEndPage = new System.Windows.Forms.Label();
            this.nudEndPage = new System.Windows.Forms.NumericUpDown();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartPage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudEndPage)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTotalPage
            // 
            this.lblTotalPage.AutoSize = true;
            this.lblTotalPage.Location = new System.Drawing.Point(20, 16);
            this.lblTotalPage.Name = "lblTotalPage";
            this.lblTotalPage.Size = new System.Drawing.Size(77, 12);
            this.lblTotalPage.TabIndex = 0;
            this.lblTotalPage.Text = "文档共 1 页";
            // 
            // lblStartPage
            // 
            this.lblStartPage.AutoSize = true;
            this.lblStartPage.Location = new System.Drawing.Point(20, 46);
            this.lblStartPage.Name = "lblStartPage";
            this.lblStartPage.Size = new System.Drawing.Size(53, 12);
            this.lblStartPage.TabIndex = 1;
            this.lblStartPage.Text = "起始页：";
            // 
            // nudStartPage
            // 
            this.nudStartPage.Location = new System.Drawing.Point(80, 42);
            this.nudStartPage.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudStartPage.Name = "nudStartPage";
            this.nudStartPage.Size = new System.Drawing.Size(80, 21);
            this.nudStartPage.TabIndex = 2;
            this.nudStartPage.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // lblEndPage
            // 
            this.lblEndPage.AutoSize = true;
            this.lblEndPage.Location = new System.Drawing.Point(170, 46);
            this.lblEndPage.Name = "lblEndPage";
            this.lblEndPage.Size = new System.Drawing.Size(53, 12);
            this.lblEndPage.TabIndex = 3;
            this.lblEndPage.Text = "结束页：";
            // 
            // nudEndPage
            // 
            this.nudEndPage.Location = new System.Drawing.Point(230, 42);
            this.nudEndPage.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudEndPage.Name = "nudEndPage";
            this.nudEndPage.Size = new System.Drawing.Size(80, 21);
            this.nudEndPage.TabIndex = 4;
            this.nudEndPage.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(72, 82);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(188, 82);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // MultiPageConfigFrm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(334, 120);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.nudEndPage);
            this.Controls.Add(this.lblEndPage);
            this.Controls.Add(this.nudStartPage);
            this.Controls.Add(this.lblStartPage);
            this.Controls.Add(this.lblTotalPage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MultiPageConfigFrm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "多页签章页码范围";
            this.Load += new System.EventHandler(this.MultiPageConfigFrm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudStartPage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudEndPage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label lblTotalPage;
        private Label lblStartPage;
        private NumericUpDown nudStartPage;
        private Label lblEndPage;
        private NumericUpDown nudEndPage;
        private Button btnOK;
        private Button btnCancel;
    }
}
