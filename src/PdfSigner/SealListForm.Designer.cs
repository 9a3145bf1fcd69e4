using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PdfSigner
{
    public partial class SealListForm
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

        /// <summary>
        /// 设计器所需的方法 - 不要修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.pbSealImg = new System.Windows.Forms.PictureBox();
            this.dgvSealInfo = new System.Windows.Forms.DataGridView();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbTipMsg = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbSealImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSealInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbSealImg
            // 
            this.pbSealImg.BackColor = System.Drawing.SystemColors.Control;
            this.pbSealImg.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pbSealImg.Location = new System.Drawing.Point(4, 3);
            this.pbSealImg.Name = "pbSealImg";
            this.pbSealImg.Size = new System.Drawing.Size(188, 200);
            this.pbSealImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbSealImg.TabIndex = 0;
            this.pbSealImg.TabStop = false;
            // 
            // dgvSealInfo
            // 
            this.dgvSealInfo.AllowUserToAddRows = false;
            this.dgvSealInfo.AllowUserToDeleteRows = false;
            this.dgvSealInfo.AllowUserToResizeRows = false;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.dgvSealInfo.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvSealInfo.BackgroundColor = System.Drawing.SystemColors.ButtonHighlight;
            this.dgvSealInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("SimSun", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvSealInfo.DefaultCellStyle = dataGridViewCellStyle1;
            this.dgvSealInfo.Location = new System.Drawing.Point(200, 3);
            this.dgvSealInfo.MultiSelect = false;
            this.dgvSealInfo.Name = "dgvSealInfo";
            this.dgvSealInfo.ReadOnly = true;
            this.dgvSealInfo.RowTemplate.Height = 23;
            this.dgvSealInfo.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvSealInfo.Size = new System.Drawing.Size(603, 200);
            this.dgvSealInfo.TabIndex = 2;
            this.dgvSealInfo.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSealInfo_CellClick);
            this.dgvSealInfo.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSealInfo_CellContentClick);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(524, 220);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "确 定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(715, 220);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "取 消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lbTipMsg
            // 
            this.lbTipMsg.AutoSize = true;
            this.lbTipMsg.Location = new System.Drawing.Point(12, 220);
            this.lbTipMsg.Name = "lbTipMsg";
            this.lbTipMsg.Size = new System.Drawing.Size(65, 12);
            this.lbTipMsg.TabIndex = 5;
            this.lbTipMsg.Text = "请选择印章";
            // 
            // SealListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(812, 247);
            this.Controls.Add(this.lbTipMsg);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.dgvSealInfo);
            this.Controls.Add(this.pbSealImg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SealListForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "印章列表";
            this.Load += new System.EventHandler(this.SealListForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbSealImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSealInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private PictureBox pbSealImg;
        /// <summary>
        /// MultiSelect is false with full-row selection, so btnOK_Click finds at most one selected
        /// row.
        /// </summary>
        private DataGridView dgvSealInfo;
        private Button btnOK;
        private Button btnCancel;
        private Label lbTipMsg;
    }
}
