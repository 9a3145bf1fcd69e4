/*
 * Lets the user edit the StamperWidth and StamperHeight entries in the executable's appSettings.
 * Load reads both keys straight from the config file into the text boxes. Save accepts only
 * positive integers, then updates or adds each key and writes the file. It then refreshes the
 * cached appSettings section so that later ConfigurationManager.AppSettings reads see the new
 * values.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 自定义印章大小：修改配置项 StamperWidth/StamperHeight(印章宽高，单位为PDF点)
    /// </summary>
    public partial class SysConfigFrm : Form
    {
        public SysConfigFrm()
        {
            InitializeComponent();
        }

        private void SysConfigFrm_Load(object sender, EventArgs e)
        {
            // 从配置文件读取：Mono 下 Save 之后 ConfigurationManager.AppSettings 仍是旧值
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // A missing key yields null here, which leaves the box empty instead of throwing.
            this.txtStamperWidth.Text = config.AppSettings.Settings["StamperWidth"]?.Value;
            this.txtStamperHeight.Text = config.AppSettings.Settings["StamperHeight"]?.Value;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Both fields must parse after trimming; for example "0", "-5" or "12.5" shows the
            // warning and keeps the dialog open with nothing saved.
            int iWidth, iHeight;
            // 启动时以 Convert.ToInt32 读取，必须是正整数
            if (!int.TryParse(this.txtStamperWidth.Text.Trim(), out iWidth) || iWidth <= 0
                || !int.TryParse(this.txtStamperHeight.Text.Trim(), out iHeight) || iHeight <= 0)
            {
                MessageBox.Show("印章宽度和高度必须是正整数", "提示");
                return;
            }

            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The indexer returns null for a missing key, so the key has to be added; setting
            // Value on null would throw.
            if (config.AppSettings.Settings["StamperWidth"] != null)
                config.AppSettings.Settings["StamperWidth"].Value = iWidth.ToString();
            else
                config.AppSettings.Settings.Add("StamperWidth", iWidth.ToString());
            if (config.AppSettings.Settings["StamperHeight"] != null)
                config.AppSettings.Settings["StamperHeight"].Value = iHeight.ToString();
            else
                config.AppSettings.Settings.Add("StamperHeight", iHeight.ToString());
            config.Save();
            // Without this refresh, the process would keep serving the cached old values from
            // AppSettings.
            ConfigurationManager.RefreshSection("appSettings");

            this.DialogResult = DialogResult.OK;
            MessageBox.Show("印章大小已经保存", "提示");
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
