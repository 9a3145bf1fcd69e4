/*
 * Entry point of the signing application. Main first prunes old log files according to the
 * LogClear setting, then looks for another process running the same executable. If one exists it
 * brings that window forward; otherwise it runs MainForm with the command-line arguments.
 * WriteLogFile appends level-filtered lines to per-day, per-thread files under LOG_PATH, and
 * CheckRegisteredOcx tests for a registry key under HKEY_CLASSES_ROOT.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Configuration;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace PdfSigner
{
    static class Program
    {
        public const string MSGBOX_TITLE = "慧印PDF签章";
        private static MessageFilter msgFilter = new MessageFilter();
        #region imports

        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref int lParam);

        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion

        #region commands

        public const int SW_HIDE = 0;
        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOWMAXIMIZED = 3;

        #endregion

        /// <summary>
        /// Fixed when the class is first used, as the log subfolder beside the executable.
        /// </summary>
        public static string LOG_PATH = System.Windows.Forms.Application.StartupPath + @"\log";

        public enum LogLevel
        {
            NoLog = 0,      //没有日志
            SimpleLog = 1,  //简单日志，用异常处理输出基本日志
            DetailLog = 2,  //详细日志， 用到重要处输出基本日志
            MoreDetailLog = 3,  //非常详细的日志
        }

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
       [STAThread]
       static void Main(string[] args)
        {
            try
            {                               
                // A missing LogClear setting converts to 0, so nothing is deleted; a non-numeric
                // one throws and lands in the catch below, skipping the rest of startup.
                int iClearMode = Convert.ToInt32(ConfigurationManager.AppSettings["LogClear"]);
                //0为不进行清理操作。1为每次运行后清理，清理后进程出错。2为超过7天记录会被清理。3为超过30天记录会被清理
                // The logs are WriteLogFile's dated per-thread files in LOG_PATH, each cleared by itself.
                string[] strFileNames = Directory.Exists(LOG_PATH) ? Directory.GetFiles(LOG_PATH, "LogFile-*.txt") : new string[0];
                foreach (string strFileName in strFileNames)
                {
                    // Any mode other than 1, 2 or 3 deletes nothing; modes 2 and 3 compare
                    // creation time, so under mode 2 a file created eight days ago is removed and
                    // one created six days ago is kept.
                    switch (iClearMode)
                    {
                        case 0:
                            break;
                        case 1:
                            // Runs before this start writes its first line, so the start entry
                            // below lands in a fresh file.
                            File.Delete(strFileName);
                            break;
                        case 2://7天  
                            if ((File.Exists(strFileName)))
                            {
                                if (File.GetCreationTime(strFileName) < (DateTime.Now.AddDays(-7)))
                                {
                                    File.Delete(strFileName);
                                }
                            }
                            break;
                        case 3://30天  
                            if ((File.Exists(strFileName)))
                            {                            
                                if (File.GetCreationTime(strFileName) < (DateTime.Now.AddDays(-30)))
                                {
                                    File.Delete(strFileName);
                                }
                            }
                            break;                    
                    }
                }
                WriteLogFile("start" + DateTime.Now.ToString(), LogLevel.SimpleLog);
                // Runs after cleanup, so even a second launch that only activates the first window
                // still prunes logs.
                Process runningInstance = RunningInstance();
                WriteLogFile("RunningInstance finish....", LogLevel.SimpleLog);
                if (runningInstance == null)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    WriteLogFile("before Run new MainForm" + DateTime.Now.ToString(), LogLevel.SimpleLog);
                    Application.Run(new MainForm(args));
                    WriteLogFile("end" + DateTime.Now.ToString(), LogLevel.SimpleLog);
                }
                else
                {
                    HandleRunningInstance(runningInstance);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("主程序捕获异常：" + ex.Message, MSGBOX_TITLE);
                WriteLogFile("主程序捕获异常：" + ex.Message, LogLevel.SimpleLog);
            }

            // Reached both after a normal run and after a caught exception, so the exit code is 0
            // either way.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// 查找OCX是否已注册
        /// </summary>
        /// <param name="sClSID"></param>
        /// <returns></returns>
        public static Boolean CheckRegisteredOcx(String sClSID)
        {
            Microsoft.Win32.RegistryKey regKeyOcx = Microsoft.Win32.Registry.ClassesRoot;

            // Returns true when the named subkey of HKEY_CLASSES_ROOT opens, closing it straight
            // away; the key name is used as given.
            Microsoft.Win32.RegistryKey subKey = regKeyOcx.OpenSubKey(sClSID);
            if (subKey != null)
            {
                subKey.Close();
                return true;
            }
            else
            {
                return false;
            }
        }
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //遍历正在有相同名字运行的例程     
            foreach (Process process in processes)
            {
                if (process.Id != current.Id)
                {
                    //忽略现有的例程     

                    //确保打开的和运行的例程是同一个文件. 
                    if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == process.MainModule.FileName)
                    {
                        return process;

                    }
                }
            }

            return null;
        }

        public static void HandleRunningInstance(Process instance)
        {
            // Maximizes the other instance's main window (SW_SHOWMAXIMIZED is 3) and then asks
            // Windows to make it the foreground window.
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWMAXIMIZED);
            SetForegroundWindow(instance.MainWindowHandle);

        }

        public static void WriteLogFile(string p_strLogMsg, LogLevel p_LogLevel)
        {
            // The threshold is read from configuration on every call; a missing LogLevel converts
            // to 0 (NoLog), so every message at SimpleLog or above is dropped. With LogLevel 2,
            // SimpleLog and DetailLog lines are written and MoreDetailLog lines are not.
            LogLevel thisLevel = (LogLevel)Convert.ToInt32(ConfigurationManager.AppSettings["LogLevel"]);  //获取日志的运行级别
            if (thisLevel < p_LogLevel) return;                                                             //输出日志级别大于当前级别不输出
            StackTrace tr = new StackTrace();
            // Frame 1 is the method that called WriteLogFile; its name goes into each line's
            // prefix.
            StackFrame frame = tr.GetFrame(1);
            System.Reflection.MethodBase method = frame.GetMethod();

            if (!Directory.Exists(LOG_PATH)) Directory.CreateDirectory(LOG_PATH);
            int nThreadID = Thread.CurrentThread.GetHashCode();
            string strPoolThread = Thread.CurrentThread.IsThreadPoolThread ? "poolthread" : "";
            // One file per day per thread, named LogFile-yyyy-MM-dd-<thread hash>.txt with
            // poolthread appended for pool threads; this is the pattern Main's cleanup searches
            // for.
            string strFilePath = LOG_PATH + @"\LogFile-" + DateTime.Now.ToString("yyyy-MM-dd") + "-" + nThreadID.ToString() + strPoolThread + ".txt";
            string strTime = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + "]" + "[" + method.Name + "] ";        //生成前缀
            File.AppendAllText(strFilePath, strTime + p_strLogMsg + Environment.NewLine);
        }
    }
}
