// Stand-in for the vendor's updatechecker.exe that MainForm_Load starts beside the install: there is
// no update service here, so it reports that the program is up to date (quietly with -silent).
using System;

class UpdateChecker
{
    static int Main(string[] args)
    {
        if (Array.IndexOf(args, "-silent") < 0)
            Console.WriteLine("No update available.");
        return 0;
    }
}
