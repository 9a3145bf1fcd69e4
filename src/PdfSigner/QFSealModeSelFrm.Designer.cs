using System;
using System.Windows.Forms;

namespace PdfSigner
{
    public partial class QFSealModeSelFrm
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
            this.gbMode = new System.Windows.Forms.GroupBox();
            this.rbAllPages = new System.Windows.Forms.RadioButton();
            this.rbOddPages = new System.Windows.Forms.RadioButton();
            this.rbEvenPages = new System.Windows.Forms.RadioButton();
            this.gbPosition = new System.Windows.Forms.GroupBox();
            this.rbPosTop = new System.Windows.Forms.RadioButton();
            this.rbPosMiddle = new System.Windows.Forms.RadioButton();
            this.rbPosBottom = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // gbMode
            // 
            this.gbMode.Controls.Add(this.rbEvenPages);
            this.gbMode.Controls.Add(this.rbOddPages);
            this.gbMode.Controls.Add(this.rbAllPages);
            this.gbMode.Location = new System.Drawing.Point(12, 10);
            this.gbMode.Name = "gbMode";
            this.gbMode.Size = new System.Drawing.Size(300, 52);
            this.gbMode.TabIndex = 0;
            this.gbMode.TabStop = false;
            this.gbMode.Text = "骑缝章页面";
            // 
            // rbAllPages
            // 
            this.rbAllPages.AutoSize = true;
            this.rbAllPages.Checked = true;
            this.rbAllPages.Location = new System.Drawing.Point(16, 22);
            this.rbAllPages.Name = "rbAllPages";
            this.rbAllPages.Size = new System.Drawing.Size(71, 16);
            this.rbAllPages.TabIndex = 0;
            this.rbAllPages.TabStop = true;
            this.rbAllPages.Text = "全部页面";
            this.rbAllPages.UseVisualStyleBackColor = true;
            // 
            // rbOddPages
            // 
            this.rbOddPages.AutoSize = true;
            this.rbOddPages.Location = new System.Drawing.Point(110, 22);
            this.rbOddPages.Name = "rbOddPages";
            this.rbOddPages.Size = new System.Drawing.Size(71, 16);
            this.rbOddPages.TabIndex = 1;
            this.rbOddPages.Text = "奇数页";
            this.rbOddPages.UseVisualStyleBackColor = true;
            // 
            // rbEvenPages
            // 
            this.rbEvenPages.AutoSize = true;
            this.rbEvenPages.Location = new System.Drawing.Point(204, 22);
            this.rbEvenPages.Name = "rbEvenPages";
            this.rbEvenPages.Size = new System.Drawing.Size(71, 16);
            this.rbEvenPages.TabIndex = 2;
            this.rbEvenPages.Text = "偶数页";
            this.rbEvenPages.UseVisualStyleBackColor = true;
            // 
            // gbPosition
            // 
            this.gbPosition.Controls.Add(this.rbPosBottom);
            this.gbPosition.Controls.Add(this.rbPosMiddle);
            this.gbPosition.Controls.Add(this.rbPosTop);
            this.gbPosition.Location = new System.Drawing.Point(12, 70);
            this.gbPosition.Name = "gbPosition";
            this.gbPosition.Size = new System.Drawing.Size(300, 52);
            this.gbPosition.TabIndex = 1;
            this.gbPosition.TabStop = false;
            this.gbPosition.Text = "印章位置";
            // 
            // rbPosTop
            // 
            this.rbPosTop.AutoSize = true;
            this.rbPosTop.Location = new System.Drawing.Point(16, 22);
            this.rbPosTop.Name = "rbPosTop";
            this.rbPosTop.Size = new System.Drawing.Size(71, 16);
            this.rbPosTop.TabIndex = 0;
            this.rbPosTop.Text = "上部";
            this.rbPosTop.UseVisualStyleBackColor = true;
            // 
            // rbPosMiddle
            // 
            this.rbPosMiddle.AutoSize = true;
            this.rbPosMiddle.Checked = true;
            this.rbPosMiddle.Location = new System.Drawing.Point(110, 22);
            this.rbPosMiddle.Name = "rbPosMiddle";
            this.rbPosMiddle.Size = new System.Drawing.Size(71, 16);
            this.rbPosMiddle.TabIndex = 1;
            this.rbPosMiddle.TabStop = true;
            this.rbPosMiddle.Text = "中部";
            this.rbPosMiddle.UseVisualStyleBackColor = true;
            // 
            // rbPosBottom
            // 
            this.rbPosBottom.AutoSize = true;
            this.rbPosBottom.Location = new System.Drawing.Point(204, 22);
            this.rbPosBottom.Name = "rbPosBottom";
            this.rbPosBottom.Size = new System.Drawing.Size(71, 16);
            this.rbPosBottom.TabIndex = 2;
            this.rbPosBottom.Text = "下部";
            this.rbPosBottom.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(70, 134);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(186, 134);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // QFSealModeSelFrm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(324, 172);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gbPosition);
            this.Controls.Add(this.gbMode);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QFSealModeSelFrm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "骑缝章模式选择";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private GroupBox gbMode;
        private RadioButton rbAllPages;
        private RadioButton rbOddPages;
        private RadioButton rbEvenPages;
        private GroupBox gbPosition;
        private RadioButton rbPosTop;
        private RadioButton rbPosMiddle;
        private RadioButton rbPosBottom;
        private Button btnOK;
        private Button btnCancel;
    }
}
