/*
 * Modal notice with one OK button: clicking it closes the form with DialogResult.OK, which the
 * caller's ShowDialog then returns.
 */
using System;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 打开文件时不能更换证书，提示先保存并关闭文件
    /// </summary>
    public partial class HintUserSaveFile : Form
    {
        public HintUserSaveFile()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
