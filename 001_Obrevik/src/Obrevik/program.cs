using Obrevik;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Obrevik
{
    /// <summary>
    /// Entry point with a single-instance check. A second start brings the first instance's window
    /// forward and exits.
    /// </summary>
    internal static class Program
    {
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);
        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);
        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr handle);

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_RESTORE = 9;

        [STAThread]
        static void Main(string[] args)
        {

            // The folder under CommonApplicationData is created before logging is configured, so
            // nothing later in Main finds it missing.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obrevik"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obrevik");
            }

            //init log4net
            Utility.ConfigureLog4Net();

            // true means another copy already took the focus. This one then exits with code 0
            // without opening a form.
            if (!SwitchToCurrent())
            {
                Utility.debugWrite("===============================================", Utility.logType.info);
                Utility.debugWrite("Application not already running, run...", Utility.logType.info);
                GC.Collect();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Utility.debugWrite("Open form", Utility.logType.info);
                Application.Run(new frmMain(args));
            }
            else
                Environment.Exit(0);
        }

        /// <summary>
        /// Returns true after activating the first other instance with the same executable path and
        /// a main window. A minimized window is restored first, because SetForegroundWindow alone
        /// would leave it minimized.
        /// </summary>
        private static bool SwitchToCurrent()
        {
            IntPtr hWnd = IntPtr.Zero;
            Process process = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(process.ProcessName);

            foreach (Process _process in processes)
            {                   // Get the first instance that is not this instance, has the
                                // same process name and was started from the same file name
                                // and location. Also check that the process has a valid
                                // window handle in this session to filter out other user's
                                // processes.  
                try
                {
                    if (_process.Id != process.Id &&
                        _process.MainModule.FileName == process.MainModule.FileName &&
                        _process.MainWindowHandle != IntPtr.Zero)
                    {
                        hWnd = _process.MainWindowHandle;
                        if (IsIconic(hWnd))
                        {
                            ShowWindow(hWnd, SW_RESTORE);
                        }
                        SetForegroundWindow(hWnd);
                        Utility.debugWrite("application already running, show window...", Utility.logType.info);
                        return true;
                    }
                }
                catch (Exception err)
                {
                    // another user's or an elevated process: its module cannot be read
                    Utility.debugWrite(err.Message, Utility.logType.info);
                }
            }
            return false;
        }

    }
}
