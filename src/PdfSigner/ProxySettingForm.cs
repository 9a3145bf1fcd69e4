/*
 * Lets the user view and change the process-wide HTTP proxy held in WebRequest.DefaultWebProxy.
 * Load copies the current proxy into the controls, and the checkbox handler enables the host and
 * port boxes only while a proxy is in use. Save validates the input, writes a new WebProxy and
 * closes with OK.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 代理设置：设置本程序所有网络请求使用的HTTP代理(WebRequest.DefaultWebProxy)，在程序运行期间有效
    /// </summary>
    public partial class ProxySettingForm : Form
    {
        public ProxySettingForm()
        {
            InitializeComponent();
        }

        private void ProxySettingForm_Load(object sender, EventArgs e)
        {
            // The "as" cast yields null for any proxy that is not a WebProxy, and a WebProxy with
            // no Address also leaves the box unchecked, so the form opens in the no-proxy state.
            WebProxy proxy = WebRequest.DefaultWebProxy as WebProxy;
            if (proxy != null && proxy.Address != null)
            {
                this.chkUseProxy.Checked = true;
                this.txtProxyHost.Text = proxy.Address.Host;
                this.txtProxyPort.Text = proxy.Address.Port.ToString();
            }
            // Called directly so the boxes' Enabled state matches the checkbox even when Checked
            // was never changed above.
            chkUseProxy_CheckedChanged(sender, e);
        }

        private void chkUseProxy_CheckedChanged(object sender, EventArgs e)
        {
            this.txtProxyHost.Enabled = this.chkUseProxy.Checked;
            this.txtProxyPort.Enabled = this.chkUseProxy.Checked;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (this.chkUseProxy.Checked)
            {
                int iPort;
                // Rejects an empty host or a port outside 1 to 65535. For example, "0" or "70000"
                // shows the prompt and keeps the dialog open.
                if (this.txtProxyHost.Text.Trim().Length == 0 || !int.TryParse(this.txtProxyPort.Text.Trim(), out iPort) || iPort <= 0 || iPort > 65535)
                {
                    MessageBox.Show("请输入代理服务器地址和端口", "提示");
                    return;
                }
                WebRequest.DefaultWebProxy = new WebProxy(this.txtProxyHost.Text.Trim(), iPort);
            }
            else
            {
                // An address-less WebProxy stands for "no proxy", and Load reads it back as
                // unchecked.
                WebRequest.DefaultWebProxy = new WebProxy();
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
