/*
 * Borderless prompt form; its only control, a small image button, closes it with a Cancel result.
 */
using System;
using System.Timers;
using System.Windows.Forms;

namespace PdfSigner
{
    public partial class RepeatPrompt : Form
    {
        public RepeatPrompt( )
        {
            InitializeComponent();
        }

        public RepeatPrompt(string strLabe)
        {
            InitializeComponent();
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Cancel is the only result this form sets for itself.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
