namespace PdfSigner
{
    partial class HxPrintDialog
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

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxPrintSettings = new System.Windows.Forms.GroupBox();
            this.lbMaxPrintCopies = new System.Windows.Forms.Label();
            this.nudCopies = new System.Windows.Forms.NumericUpDown();
            this.lbPrintCopies = new System.Windows.Forms.Label();
            this.cmbPrinters = new System.Windows.Forms.ComboBox();
            this.lbPrinterSelect = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBoxPrintSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCopies)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxPrintSettings
            // 
            this.groupBoxPrintSettings.Controls.Add(this.lbMaxPrintCopies);
            this.groupBoxPrintSettings.Controls.Add(this.nudCopies);
            this.groupBoxPrintSettings.Controls.Add(this.lbPrintCopies);
            this.groupBoxPrintSettings.Controls.Add(this.cmbPrinters);
            this.groupBoxPrintSettings.Controls.Add(this.lbPrinterSelect);
            this.groupBoxPrintSettings.Location = new System.Drawing.Point(25, 26);
            this.groupBoxPrintSettings.Name = "groupBoxPrintSettings";
            this.groupBoxPrintSettings.Size = new System.Drawing.Size(619, 127);
            this.groupBoxPrintSettings.TabIndex = 0;
            this.groupBoxPrintSettings.TabStop = false;
            this.groupBoxPrintSettings.Text = "打印设置";
            // 
            // lbMaxPrintCopies
            // 
            this.lbMaxPrintCopies.AutoSize = true;
            this.lbMaxPrintCopies.Location = new System.Drawing.Point(193, 81);
            this.lbMaxPrintCopies.Name = "lbMaxPrintCopies";
            this.lbMaxPrintCopies.Size = new System.Drawing.Size(89, 12);
            this.lbMaxPrintCopies.TabIndex = 4;
            this.lbMaxPrintCopies.Text = "最大可打印份数";
            // 
            // nudCopies
            // 
            this.nudCopies.Location = new System.Drawing.Point(114, 78);
            this.nudCopies.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudCopies.Name = "nudCopies";
            this.nudCopies.Size = new System.Drawing.Size(56, 21);
            this.nudCopies.TabIndex = 3;
            this.nudCopies.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lbPrintCopies
            // 
            this.lbPrintCopies.AutoSize = true;
            this.lbPrintCopies.Location = new System.Drawing.Point(14, 84);
            this.lbPrintCopies.Name = "lbPrintCopies";
            this.lbPrintCopies.Size = new System.Drawing.Size(89, 12);
            this.lbPrintCopies.TabIndex = 2;
            this.lbPrintCopies.Text = "设置打印份数：";
            // 
            // cmbPrinters
            // 
            this.cmbPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinters.FormattingEnabled = true;
            this.cmbPrinters.Location = new System.Drawing.Point(114, 35);
            this.cmbPrinters.Name = "cmbPrinters";
            this.cmbPrinters.Size = new System.Drawing.Size(474, 20);
            this.cmbPrinters.TabIndex = 1;
            // 
            // lbPrinterSelect
            // 
            this.lbPrinterSelect.AutoSize = true;
            this.lbPrinterSelect.Location = new System.Drawing.Point(14, 40);
            this.lbPrinterSelect.Name = "lbPrinterSelect";
            this.lbPrinterSelect.Size = new System.Drawing.Size(89, 12);
            this.lbPrinterSelect.TabIndex = 0;
            this.lbPrinterSelect.Text = "请选择打印机：";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(120, 179);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "确 定";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(429, 179);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取 消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // HxPrintDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(669, 215);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.groupBoxPrintSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "HxPrintDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "打印设置";
            this.Load += new System.EventHandler(this.HxPrintDialog_Load);
            this.groupBoxPrintSettings.ResumeLayout(false);
            this.groupBoxPrintSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCopies)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxPrintSettings;
        private System.Windows.Forms.Label lbMaxPrintCopies;
        private System.Windows.Forms.NumericUpDown nudCopies;
        private System.Windows.Forms.Label lbPrintCopies;
        private System.Windows.Forms.ComboBox cmbPrinters;
        private System.Windows.Forms.Label lbPrinterSelect;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;




    }
}
