using System;
using System.Runtime.InteropServices;

namespace Obrevik
{
    /// <summary>
    /// Starts a program from the service in the active console user's session, with that user's token.
    /// </summary>
    public class ApplicationLoader
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        const uint MAXIMUM_ALLOWED = 0x2000000;
        const int SecurityIdentification = 1;
        const int TokenPrimary = 1;
        const uint NORMAL_PRIORITY_CLASS = 0x20;
        const uint CREATE_NEW_CONSOLE = 0x10;
        const uint CREATE_UNICODE_ENVIRONMENT = 0x400;

        [DllImport("kernel32.dll")]
        static extern uint WTSGetActiveConsoleSessionId();
        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, IntPtr lpTokenAttributes, int ImpersonationLevel, int TokenType, out IntPtr phNewToken);
        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);
        [DllImport("userenv.dll")]
        static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);
        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// True when the command line was started on the user's desktop.
        /// </summary>
        public static bool StartProcessAndBypassUAC(string commandLine, out PROCESS_INFORMATION procInfo)
        {
            procInfo = new PROCESS_INFORMATION();
            IntPtr userToken, primaryToken, environment;
            // With no session on the console the id is 0xFFFFFFFF, and WTSQueryUserToken fails.
            uint sessionId = WTSGetActiveConsoleSessionId();
            // WTSQueryUserToken only works in a process running as LocalSystem, such as the
            // service.
            if (!WTSQueryUserToken(sessionId, out userToken))
            {
                Utility.debugWrite("WTSQueryUserToken error " + Marshal.GetLastWin32Error(), Utility.logType.error);
                return false;
            }
            bool duplicated = DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityIdentification, TokenPrimary, out primaryToken);
            // The session token is closed whether or not the duplicate succeeded; only
            // primaryToken is used from here on.
            CloseHandle(userToken);
            if (!duplicated)
            {
                Utility.debugWrite("DuplicateTokenEx error " + Marshal.GetLastWin32Error(), Utility.logType.error);
                return false;
            }
            if (!CreateEnvironmentBlock(out environment, primaryToken, false))
            {
                // With a null block, the child gets this process's environment instead of the
                // user's.
                environment = IntPtr.Zero;
            }
            STARTUPINFO si = new STARTUPINFO();
            si.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            // The interactive desktop, so the window appears for the logged-on user.
            si.lpDesktop = "winsta0\\default";
            bool result = CreateProcessAsUser(primaryToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                NORMAL_PRIORITY_CLASS | CREATE_NEW_CONSOLE | CREATE_UNICODE_ENVIRONMENT, environment, null, ref si, out procInfo);
            if (!result)
            {
                Utility.debugWrite("CreateProcessAsUser error " + Marshal.GetLastWin32Error(), Utility.logType.error);
            }
            if (environment != IntPtr.Zero)
            {
                // Freed after CreateProcessAsUser, which has already copied the block into the
                // child.
                DestroyEnvironmentBlock(environment);
            }
            CloseHandle(primaryToken);
            // On success, procInfo holds process and thread handles that the caller owns and has
            // to close.
            return result;
        }
    }
}
