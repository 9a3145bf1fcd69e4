// Stand-in for the vendor's online updater e7update.exe that the Tools menu (在线升级) starts one folder
// above the program: there is no update service here, so it tells the user the program is up to date.
using System.Windows.Forms;

class E7Update
{
    static int Main(string[] args)
    {
        MessageBox.Show("当前已是最新版本，无需升级。", "在线升级");
        return 0;
    }
}
