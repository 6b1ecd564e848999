using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Obrevik;

namespace Obrevik.Tests
{
    /// <summary>
    /// SolbeRia.exe from bin/, run by mono-service as the README starts it, and its log.
    /// </summary>
    class ServiceHost : IDisposable
    {
        public static readonly string Log = Scratch.ProgramData + "SolbeRia.log";
        public static readonly string Backup = Scratch.ProgramData + Settings.HOST_FILE_BACKUP_NAME;
        public readonly string WorkDir = Path.Combine(Scratch.Root, "service");
        public readonly string HostsFile;
        public string StartLog;
        int pid;

        public ServiceHost()
        {
            Directory.CreateDirectory(WorkDir);
            HostsFile = Path.Combine(WorkDir, Settings.HOST_FILE);
            File.WriteAllText(HostsFile, "127.0.0.1 localhost\n::1 localhost\n");
            Start();
        }

        public void Start()
        {
            long mark = Mark();
            // A new lock file per start, so the pid read below belongs to this start, not a stale
            // one.
            string lockFile = Path.Combine(Scratch.Root, "service" + DateTime.Now.Ticks + ".lock");
            // mono-service returns once the service has gone to the background; the service keeps
            // running.
            Process.Start("mono-service", "-l:" + lockFile + " -d:" + WorkDir + " " + Path.Combine(Scratch.Repo, "bin", "SolbeRia.exe")).WaitForExit();
            StartLog = WaitLog(mark, "Start loop ms");
            // Read only after the start line, when the lock file holds the pid.
            pid = int.Parse(File.ReadAllText(lockFile).Trim());
        }

        public void Stop()
        {
            // Plain kill sends SIGTERM; the service is gone when its /proc entry is.
            Process.Start("kill", pid.ToString()).WaitForExit();
            Scratch.WaitUntil(() => !Directory.Exists("/proc/" + pid), "the service to stop");
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// For a first start: no settings (and never a licence).
        /// </summary>
        public static void ClearSettings()
        {
            // Mono keeps the registry as folders under MONO_REGISTRY_PATH; removing this one
            // removes every setting.
            string settings = Path.Combine(Scratch.Root, "reg", "LocalMachine", "software", "obrevik");
            if (Directory.Exists(settings))
            {
                Directory.Delete(settings, true);
            }
        }

        public static long Mark()
        {
            // Returns 0 when there is no log yet, so the whole log counts.
            return File.Exists(Log) ? new FileInfo(Log).Length : 0;
        }

        public static string Since(long mark)
        {
            // ReadWrite sharing, since the service keeps the log open for writing.
            using (FileStream log = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(mark, SeekOrigin.Begin);
                return new StreamReader(log).ReadToEnd();
            }
        }

        /// <summary>
        /// Waits for a line that matches the pattern.
        /// </summary>
        public static string WaitLog(long mark, string pattern)
        {
            // The pattern is a regular expression, so "." matches any character.
            Scratch.WaitUntil(() => File.Exists(Log) && Regex.IsMatch(Since(mark), pattern), "\"" + pattern + "\" in the service's log");
            return Since(mark);
        }

        /// <summary>
        /// Sends a client message and waits for the service's log line that ends its handling.
        /// </summary>
        public static string Command(string message, string done)
        {
            long mark = Mark();
            // Throws at once, so a missing service fails here rather than after the 20 s wait.
            if (!new PipeInvio().Send(message, "Obrevik_Service_Security_Suite", 1000))
            {
                throw new IOException("the service did not take " + message);
            }
            return WaitLog(mark, done);
        }

        public const string USBSTOR = "SYSTEM\\CurrentControlSet\\Services\\USBSTOR";

        /// <summary>
        /// Makes the USB storage driver's key with Start = 3 (enabled).
        /// </summary>
        public static void CreateUsbstor()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(USBSTOR))
            {
                key.SetValue("Start", 3, RegistryValueKind.DWord);
                key.Flush();
            }
        }

        public static object UsbstorStart()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(USBSTOR))
            {
                return key.GetValue("Start");
            }
        }

        public static string Setting(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obrevik\\SolbeRia"))
            {
                // Null before the service has written settings; the cast throws for a value that
                // is not a string.
                return key == null ? null : (string)key.GetValue(name);
            }
        }

        /// <summary>
        /// Writes a setting for the service's next DoUpdateRegistry.
        /// </summary>
        public static void SetSetting(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obrevik\\SolbeRia", true))
            {
                key.SetValue(name, value);
                key.Flush();
            }
        }
    }
}
