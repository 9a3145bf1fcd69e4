/*
 * Dialog where each button writes the Ccert app setting to the executable's config file and then
 * closes with OK: 1 for the UseSoftCertLogin button, 0 for the other. Loading the form logs the
 * start time.
 */
using System;
using System.Windows.Forms;
using System.Configuration;

namespace PdfSigner
{
    public partial class SelectLogin : Form
    {
        public SelectLogin()
        {
            InitializeComponent();
            
        }

        private void SelectLogin_Load(object sender, EventArgs e)
        {
            Program.WriteLogFile("start:"+ DateTime.Now.ToString(),Program.LogLevel.SimpleLog);
        }

        private void UseLLUserLogin_Click(object sender, EventArgs e)
        {
            // Parsing the current value throws if Ccert is missing or not an integer, before
            // anything is saved.
            int ccert1 = int.Parse(ConfigurationManager.AppSettings["Ccert"]);
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            cfa.AppSettings.Settings["Ccert"].Value = "0";
            cfa.Save();
            this.DialogResult = DialogResult.OK;
            this.Close();

        }

        private void UseSoftCertLogin_Click(object sender, EventArgs e)
        {
            int ccert1 = int.Parse(ConfigurationManager.AppSettings["Ccert"]);
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            cfa.AppSettings.Settings["Ccert"].Value = "1";
            cfa.Save();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
