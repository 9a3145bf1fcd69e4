// Stand-in for System.Security.Cryptography.X509Certificates.X509Certificate2UI (the Windows certificate
// selection dialog; Mono's System.Security throws NotImplementedException for it). Only the member the
// program calls: a dialog listing the certificates, returning the ones the user chose (none on cancel).
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            // A null collection gets no argument check here and fails with NullReferenceException
            // in the loop below, and an out-of-range selection flag silently gives single
            // selection; the .NET Framework class throws ArgumentNullException and
            // ArgumentException for these.
            X509Certificate2Collection chosen = new X509Certificate2Collection();
            using (Form dlg = new Form())
            {
                dlg.Text = title;
                dlg.ClientSize = new Size(560, 260);
                dlg.StartPosition = FormStartPosition.CenterScreen;
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                Label lb = new Label() { Text = message, Location = new Point(10, 10), AutoSize = true };
                ListView lv = new ListView() { View = View.Details, FullRowSelect = true, Location = new Point(10, 35), Size = new Size(540, 170) };
                lv.MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection;
                lv.Columns.Add("颁发给", 190);
                lv.Columns.Add("颁发者", 190);
                lv.Columns.Add("截止日期", 140);
                foreach (X509Certificate2 cert in certificates)
                {
                    ListViewItem item = new ListViewItem(new string[] { cert.GetNameInfo(X509NameType.SimpleName, false), cert.GetNameInfo(X509NameType.SimpleName, true), cert.NotAfter.ToString("yyyy-MM-dd") });
                    item.Tag = cert;
                    lv.Items.Add(item);
                }
                if (lv.Items.Count > 0)
                    lv.Items[0].Selected = true;
                Button ok = new Button() { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(370, 220) };
                Button cancel = new Button() { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(465, 220) };
                dlg.Controls.AddRange(new Control[] { lb, lv, ok, cancel });
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    foreach (ListViewItem item in lv.SelectedItems)
                        chosen.Add((X509Certificate2)item.Tag);
                }
            }
            return chosen;
        }
    }
}
