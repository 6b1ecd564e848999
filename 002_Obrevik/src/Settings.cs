/*
 * Reads, writes, creates and deletes Windows registry keys and values, and holds the product's
 * fixed names, paths and exit codes. Every helper opens the hive in the 64-bit view on a 64-bit OS
 * and in the 32-bit view otherwise. The read and write helpers work only under HKEY_LOCAL_MACHINE,
 * with paths relative to that hive. The delete helper instead takes a full path with a hive prefix
 * and also handles HKEY_CURRENT_USER. The create and delete helpers report failure as false after
 * logging, rather than throwing.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace Obrevik
{
    class RegistryManagement
    {
        /// <summary>
        /// Opens HKEY_LOCAL_MACHINE in the view matching the OS bitness, so a 32-bit process on
        /// 64-bit Windows still sees the native keys. A null or empty keyPath returns the hive root
        /// itself. A subkey that does not exist makes OpenSubKey return null, which callers must
        /// check.
        /// </summary>
        public static RegistryKey GetRegistryKey(string keyPath, RegistryKeyPermissionCheck permision)
        {
            RegistryKey subKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32); 
            if (!string.IsNullOrEmpty(keyPath)) subKey = subKey.OpenSubKey(keyPath, permision);
            return subKey;
        }

        //defaultVal mean default value if key is not specified 
        public static string GetRegistryValue(string keyPath, string keyName, string defaultVal)
        {
            // Read-only access is enough here.
            RegistryKey subKey = GetRegistryKey(keyPath, RegistryKeyPermissionCheck.ReadSubTree);

            // A missing key gives null, not defaultVal; defaultVal is used only when the key
            // exists but keyName has no value.
            if (subKey != null)
            {
                // Non-string values come back as text, e.g. a DWORD holding 5 returns "5".
                return subKey.GetValue(keyName, defaultVal).ToString();
            }

            return null;

        }

        /// <summary>
        /// Writes defaultVal as a string value; if keyPath does not exist nothing is written and no
        /// key is created, unlike CreateRegistrykey.
        /// </summary>
        public static void SetRegistryValue(string keyPath, string keyName, string  defaultVal)
        {
            using (RegistryKey subKey = GetRegistryKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (subKey != null)
                {
                    subKey.SetValue(keyName, defaultVal);
                }
            }
        }


        //return true for success registrykey
        public static bool CreateRegistrykey(string keyPath, string key, string keyValue, short keyValueDWord) 
        {
            // Returns true when no exception occurs, even if only the key was ensured and no value
            // was written.
            try
            {
                Utility.debugWrite("CreateRegistrykey: Try open Registry subkey", Utility.logType.info);
                using (RegistryKey myRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    RegistryKey subKey = myRegistryKey.OpenSubKey(keyPath, true);
                    if (subKey == null)
                    {
                        Utility.debugWrite("CreateRegistrykey: Registry key not exists, creating", Utility.logType.info);
                        // CreateSubKey also creates any missing parent keys; its handle is closed
                        // and the key reopened writable so both branches end with the same kind of
                        // handle.
                        myRegistryKey.CreateSubKey(keyPath).Close();
                        subKey = myRegistryKey.OpenSubKey(keyPath, true);
                    }
                    // Disposes subKey whether it was found or just created.
                    using (subKey)
                    {
                        // An empty key name only ensures that keyPath exists.
                        if (key != "" && subKey != null)
                        {
                            if (keyValue != "")
                            {
                                // A non-empty keyValue wins, and keyValueDWord is ignored.
                                subKey.SetValue(key, keyValue, RegistryValueKind.String);
                            }
                            else
                            {
                                // An empty keyValue writes keyValueDWord as the DWORD named by key.
                                subKey.SetValue(key, keyValueDWord, RegistryValueKind.DWord);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception, such as missing write rights on HKEY_LOCAL_MACHINE, is logged at
                // info level and turns into false.
                Utility.debugWrite("CreateRegistrykey: " + e.Message, Utility.logType.info);
            }
            return false;

        }

        //return true for deleted registrykey
        public static bool DeleteRegistrykey(string keyPath)
        {
            // keyPath must carry a full hive prefix, e.g. "HKEY_CURRENT_USER\\Software\\Example"
            // deletes "Software\\Example" under the current user's hive.
            try
            {
                string keyName;

                Utility.debugWrite("DeleteRegistrykey: Try open Registry subkey " + keyPath, Utility.logType.info);

                if (keyPath.Contains("HKEY_LOCAL_MACHINE\\"))
                {
                    // Strips the 19-character prefix, e.g. "HKEY_LOCAL_MACHINE\\SOFTWARE\\Example"
                    // becomes "SOFTWARE\\Example".
                    keyName = keyPath.Substring("HKEY_LOCAL_MACHINE\\".Length, keyPath.Length - "HKEY_LOCAL_MACHINE\\".Length);
                    using (RegistryKey myRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                    using (RegistryKey subKey = myRegistryKey.OpenSubKey(keyName, true))
                    {
                        // A missing key returns false at once, before the HKEY_CURRENT_USER check
                        // runs.
                        if (subKey == null)
                        {
                            Utility.debugWrite("DeleteRegistrykey: Registry key not exists... ", Utility.logType.info);
                            return false;
                        }
                        else
                        {
                            Utility.debugWrite("DeleteRegistrykey: Registry key exists, delete ", Utility.logType.info);
                            // Removes the key with all its subkeys and values, called on the hive
                            // root because a key cannot delete itself.
                            myRegistryKey.DeleteSubKeyTree(keyName);
                        }
                    }
                }

                // Both prefix checks run in turn, so a path matching neither deletes nothing and
                // still returns true.
                if (keyPath.Contains("HKEY_CURRENT_USER\\"))
                {
                    // Strips the 18-character prefix the same way as for HKEY_LOCAL_MACHINE.
                    keyName = keyPath.Substring("HKEY_CURRENT_USER\\".Length, keyPath.Length - "HKEY_CURRENT_USER\\".Length);
                    using (RegistryKey myRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                    using (RegistryKey subKey = myRegistryKey.OpenSubKey(keyName, true))
                    {
                        if (subKey == null)
                        {
                            Utility.debugWrite("DeleteRegistrykey: Registry key not exists... ", Utility.logType.info);
                            return false;
                        }
                        else
                        {
                            Utility.debugWrite("DeleteRegistrykey: Registry key exists, delete ", Utility.logType.info);
                            myRegistryKey.DeleteSubKeyTree(keyName);
                        }
                    }
                }

                return true;
            }

            catch (Exception e)
            {
                // Failures are logged at info level and reported as false.
                Utility.debugWrite("CreateRegistrykey: " + e.Message, Utility.logType.info);
            }
            return false;
        }
    }

    /// <summary>
    /// Fixed executable, process and product names, the hosts file location and a process exit code
    /// set.
    /// </summary>
    class Settings
    {
        public const string OBREVIK_SERVICES_NAME = "SolbeRia";
        public const string OBREVIK_SERVICES = "SolbeRia";
        public const string OBREVIK_SERVICES_EXE = "SolbeRia.exe";
        public const string OBREVIK_CLIENT = "Obrevik Security Advanced Pack";
        public const string OBREVIK_CLIENT_PROCESS = "ObrevikSecurityAdvancedPack";
        public const string OBREVIK_CLIENT_EXE = "ObrevikSecurityAdvancedPack.exe";
        public const string OBREVIK_LAUNCHER_SERVICES_EXE = "ObrevikServicesLauncher.exe";
        public const string OBREVIK_DEVICE_CONTROL_EXE = "Obrevik Device Control.exe";

        public const string OBREVIK_ANTISPAM = "Obrevik Outlook Anti-Spam";
        public const string OBREVIK_PRC = "Obrevik Parental Control";

        /// <summary>
        /// Absolute path, so it assumes Windows is installed on drive C.
        /// </summary>
        public const string HOST_FILE = @"C:\Windows\System32\drivers\etc\hosts";
        public const string HOST_FILE_BACKUP_NAME = "bph.bin";

        public const string RUNFROMSERVICE = "silent";
       
        /// <summary>
        /// Success is 0 and the two "already" states are positive, so a caller can treat any value
        /// of 0 or above as a non-failure.
        /// </summary>
        public enum ExitCode : int
        {
            success = 0,
            alreadyStarted = 1,
            alreadyStopped = 2,
            error = -1
        }
    }
 
}
