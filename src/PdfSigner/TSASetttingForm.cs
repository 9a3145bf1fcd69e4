/*
 * Edits the time-stamp server address ("tsa") and its on/off flag ("tsaenable") in the
 * application's appSettings. Load fills the text box and check box from the cached settings; Save
 * refuses a blank address, writes both keys to the exe configuration file and refreshes the cached
 * section so later reads in this process see the new values.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace PdfSigner
{
    public partial class TSASetttingForm : Form
    {
        public TSASetttingForm()
        {
            InitializeComponent();
        }

        private void TSASetttingForm_Load(object sender, EventArgs e)
        {
            // A missing key shows an empty address.
            if(ConfigurationManager.AppSettings["tsa"] != null)
                this.txtTSASvr.Text = ConfigurationManager.AppSettings["tsa"];
            else
                this.txtTSASvr.Text = "";

            // Checked only when the value is exactly "1"; a missing key or any other value leaves
            // it unchecked.
            this.chkEnableTSA.Checked = (ConfigurationManager.AppSettings["tsaenable"] == "1");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as blank, and the form stays open.
            if (this.txtTSASvr.Text.Trim().Length == 0)
                MessageBox.Show("时间戳服务器地址不能为空");
            else
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                // Whether the key already exists decides between updating it and adding it;
                // Settings[key] on the opened file would not supply a value to set for a missing
                // key.
                if(ConfigurationManager.AppSettings["tsa"] != null)
                    config.AppSettings.Settings["tsa"].Value = this.txtTSASvr.Text.Trim();
                else
                    config.AppSettings.Settings.Add("tsa", this.txtTSASvr.Text.Trim());

                if(ConfigurationManager.AppSettings["tsaenable"] != null)
                    config.AppSettings.Settings["tsaenable"].Value = this.chkEnableTSA.Checked ? "1" : "0";
                else
                    config.AppSettings.Settings.Add("tsaenable", this.chkEnableTSA.Checked ? "1" : "0");

                // Save writes the file, and RefreshSection drops the cached copy; without the
                // refresh, ConfigurationManager.AppSettings would keep returning the old values in
                // this process.
                config.Save();

                ConfigurationManager.RefreshSection("appSettings");

                // The result is set before the message box; Close then ends the dialog with OK.
                this.DialogResult = DialogResult.OK;

                MessageBox.Show("时间戳服务信息已经保存");

                this.Close();
            }
        }
    }
}
