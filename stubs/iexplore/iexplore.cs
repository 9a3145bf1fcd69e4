// Stand-in for Internet Explorer (iexplore.exe), which the account menu (账号管理) starts with the
// account portal's address. Mono starts it from the program's working folder. It hands the address to
// the desktop's browser (xdg-open) when there is one, and otherwise (or when xdg-open finds no browser)
// shows the address to the user.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

class IExplore
{
    static int Main(string[] args)
    {
        string url = string.Join(" ", args);
        foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':'))
        {
            string opener = Path.Combine(dir, "xdg-open");
            if (dir.Length > 0 && File.Exists(opener))
            {
                ProcessStartInfo psi = new ProcessStartInfo(opener) { UseShellExecute = false };
                psi.Arguments = "\"" + url.Replace("\"", "%22") + "\"";
                Process opened = Process.Start(psi);
                opened.WaitForExit();
                if (opened.ExitCode == 0)
                    return 0;
                break;
            }
        }
        Console.WriteLine(url);
        MessageBox.Show("没有可用的浏览器，请打开以下地址：\n" + url, "iexplore");
        return 0;
    }
}
