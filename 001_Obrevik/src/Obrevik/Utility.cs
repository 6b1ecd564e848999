using System;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Obrevik
{
    /// <summary>
    /// Logging, the hosts backup's line cipher and machine facts, shared by the client and the service.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// The two levels that write() tells apart; any value other than error is written as Info.
        /// </summary>
        public enum logType
        {
            info,
            error,
        }

        /// <summary>
        /// "debug" and "host" are the logger names that ConfigureLog4Net gives a file each; nothing
        /// goes to a file until it has run.
        /// </summary>
        private static ILog debugLog = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "debug");
        private static ILog hostLog = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "host");

        /// <summary>
        /// Logs into CommonApplicationData\Obrevik: this program's log, and the hosts-file log beside it.
        /// </summary>
        public static void ConfigureLog4Net()
        {
            // CommonApplicationData is the same folder for every user, so the client and the
            // service write into one directory.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obrevik\\";
            string name = Assembly.GetExecutingAssembly().GetName().Name;
            // The appenders go on this assembly's repository, the one that debugLog and hostLog
            // were taken from.
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(Assembly.GetExecutingAssembly());
            addAppender(hierarchy, "debug", folder + name + ".log");
            addAppender(hierarchy, "host", folder + name + "_host.log");
            // Without Configured set, the repository counts as unconfigured and the loggers write
            // nothing.
            hierarchy.Configured = true;
        }

        private static void addAppender(Hierarchy hierarchy, string loggerName, string file)
        {
            // The layout has to be activated before the appender takes it.
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();
            FileAppender appender = new FileAppender();
            appender.File = file;
            appender.AppendToFile = true;
            // MinimalLock opens the file only for each write, so more than one process can append
            // to the same log.
            appender.LockingModel = new FileAppender.MinimalLock();
            appender.Layout = layout;
            appender.ActivateOptions();
            Logger logger = (Logger)hierarchy.GetLogger(loggerName);
            // Removing the old appenders first means a second ConfigureLog4Net does not write
            // every line twice.
            logger.RemoveAllAppenders();
            logger.AddAppender(appender);
            // With additivity off, lines do not also reach any appender set on the root logger.
            logger.Additivity = false;
            logger.Level = log4net.Core.Level.All;
        }

        public static void debugWrite(string msg, logType type)
        {
            write(debugLog, msg, type);
        }

        public static void hostWrite(string msg, logType type)
        {
            write(hostLog, msg, type);
        }

        private static void write(ILog log, string msg, logType type)
        {
            if (type == logType.error)
            {
                log.Error(msg);
            }
            else
            {
                log.Info(msg);
            }
        }

        /// <summary>
        /// AES with a key hashed from key; the random IV leads the Base64 line.
        /// </summary>
        public static string EncryptText(string text, string key)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                // The SHA-256 of the key is 32 bytes, so this is AES-256 for any key length, an
                // empty key included.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                // A fresh IV per call, so the same text encrypted twice gives different lines.
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // Example: 5 bytes of text pad to one 16-byte block. With the 16-byte IV that
                    // is 32 bytes, or 44 Base64 characters.
                    byte[] line = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(line, 0);
                    cipher.CopyTo(line, aes.IV.Length);
                    return Convert.ToBase64String(line);
                }
            }
        }

        public static string DecryptText(string text, string key)
        {
            // Throws FormatException when the text is not Base64.
            byte[] line = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                // BlockSize/8 is the 16 bytes that EncryptText put in front. A line shorter than
                // that throws from Array.Copy.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(line, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // A wrong key usually fails the padding check and throws, though that is not
                    // guaranteed.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(line, iv.Length, line.Length - iv.Length));
                }
            }
        }

        /// <summary>
        /// The machine id: the base board's serial number from WMI, else the machine GUID.
        /// </summary>
        public static string getMotherBoard(out string type, string revision, string machineGuid)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_BaseBoard");
                // The first board with a non-blank serial wins. Blank serials and WMI errors fall
                // through to the MachineGuid.
                foreach (ManagementObject board in searcher.Get())
                {
                    string serial = Convert.ToString(board.GetPropertyValue("SerialNumber")).Trim();
                    if (serial != "")
                    {
                        type = "BaseBoard";
                        return serial;
                    }
                }
            }
            catch (Exception ex)
            {
                debugWrite("getMotherBoard: " + ex.Message, logType.error);
            }
            // type is set on every path, so callers can tell which source the id came from.
            type = "MachineGuid";
            return machineGuid;
        }

        /// <summary>
        /// Windows 10 or later. Environment.OSVersion says 6.2 there to a program without a manifest.
        /// </summary>
        public static bool IsWindows10()
        {
            object major = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber", null);
            // The value is a DWORD, which comes back as int. On older Windows it is absent,
            // GetValue returns null, and the result is false.
            return major is int && (int)major >= 10;
        }
    }
}
