/*
 * Lets a caller set MaxCopies, Copies and PrinterName before showing the form, then read back the
 * chosen printer and copy count. On load it lists the installed printers, preselects PrinterName
 * and caps the copies spinner at MaxCopies. OK checks both inputs, stores them and closes with
 * DialogResult.OK; Cancel closes with DialogResult.Cancel.
 */
using System;
using System.Windows.Forms;


namespace PdfSigner
{
    public partial class HxPrintDialog : Form
    {
        private int _MaxCopies;
        public int MaxCopies
        {
            get { return _MaxCopies; }
            set { _MaxCopies = value; }
        }
        private int _Copies = 1;
        public int Copies
        {
            get { return _Copies; }
            set { _Copies = value; }
        }
        private string _PrinterName;
        public string PrinterName
        {
            get { return _PrinterName; }
            set { _PrinterName = value; }
        }

        public HxPrintDialog()
        {
            InitializeComponent();

        }


        private void HxPrintDialog_Load(object sender, EventArgs e)
        {
            this.cmbPrinters.Items.Clear();
            for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
            {
                this.cmbPrinters.Items.Add(System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]);
            }

            // If PrinterName is null or not an installed printer, nothing is selected and OK then
            // asks for a printer.
            this.cmbPrinters.SelectedItem = PrinterName;

            // Maximum is set before Value because NumericUpDown throws on a Value outside its
            // range, so Copies must lie between 1 and MaxCopies before loading.
            this.nudCopies.Maximum = this.MaxCopies;
            this.nudCopies.Value = Copies;
            this.lbMaxPrintCopies.Text = "最大可打印份数为：" + MaxCopies.ToString();

        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Copies = (int)this.nudCopies.Value;
            // When either check fails the dialog stays open, but Copies already holds the spinner
            // value.
            if (this.Copies > MaxCopies)
            {
                System.Windows.Forms.MessageBox.Show("对不起，您设置的打印份数超出许可范围，请重新设置，或申请更多打印份数");
                return;
            }
            if (this.cmbPrinters.SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show("请选择打印机");
                return;
            }

            this.PrinterName = this.cmbPrinters.SelectedItem.ToString();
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
