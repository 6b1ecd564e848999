using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System;
using System.Management;
using Obrevik;

namespace Obrevik
{
    /// <summary>
    /// Runs one cleaning operation per myPrivacy call. Before any work it raises PassInfoEvent with
    /// that operation. It raises clearSystem.Stop instead when a stop is pending or the user
    /// declines to close a browser. Failures on single items are logged and skipped, so one locked
    /// file does not end the pass.
    /// </summary>
    internal class Privacy
    {
        // REMOVE ITEMS
        const int CLEAR_HISTORY = 1;   // Clear History
        const int CLEAR_COOKIES = 2;   // Delete Cookies
        const int CLEAR_CACHE = 4;   // Delete Temporary Files
        const int CLEAR_CACHE_ALL = 8;   // Delete Offline Content
        const int CLEAR_FORM_DATA = 16;   // Delete Saved Form Information
        const int CLEAR_PASSWORDS = 32;   // Delete Saved Passwords
        const int CLEAR_PHISHING_FILTER = 64;   // Delete ActiveX Filtering and Tracking Protection data
        const int CLEAR_RECOVERY_DATA = 128;   // Delete Website Preservation Data
        const int CLEAR_PRIVACY_ADVISOR = 2048;
        /// <summary>
        /// OR-ed into every request below so the clearing runs without a progress window. For
        /// example, CLEAR_HISTORY | CLEAR_SHOW_NO_GUI is 1 | 256 = 257.
        /// </summary>
        const int CLEAR_SHOW_NO_GUI = 256;

        /// <summary>
        /// pszRootPath is marshaled as UTF-16 to match CharSet.Unicode. The native result comes
        /// back as an HRESULT in the uint, not as an exception.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlags dwFlags);

        /// <summary>
        /// Dispatches on operation. Every branch except the recycle bin first re-checks
        /// privacyStatus. For any other operation, a pending stop is therefore reported as
        /// clearSystem.Stop and nothing is deleted.
        /// </summary>
        public void myPrivacy(clearSystem operation)
        {
            // With status stop the call returns without raising any event. The caller has to set
            // privacyStatus to another value before any operation runs.
            if (privacyStatus == prvStatus.stop)
            {
                return;
            }

            // The recycle bin runs even while a stop is pending. Only the stop status skips it.
            if (operation == clearSystem.RecycleBin)
            {
                Utility.debugWrite("Clean Recycle Bin...", Utility.logType.info);
                UpdatePassInfo(clearSystem.RecycleBin, 0);
                emptyTrash();
            }
            else
            {
                if (privacyStatus == prvStatus.pendingStop)
                {
                    UpdatePassInfo(clearSystem.Stop, 0);
                    return;
                }

                string _path;

                //TEMPORARY FILES
                if (operation == clearSystem.TemporaryFiles)
                {
                    //TEMP FOLDERS
                    UpdatePassInfo(clearSystem.TemporaryFiles, 0);
                    Utility.debugWrite("Clean Temporary Folders...", Utility.logType.info);

                    _path = Environment.ExpandEnvironmentVariables("%TEMP%");

                    // EmptyFolderContents logs and skips a folder that it cannot list. Every call
                    // here is guarded by Directory.Exists.
                    if (Directory.Exists(_path))
                    {
                        Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                        // An empty extension and an empty prefix mean everything goes: all files
                        // and every subfolder, recursively.
                        EmptyFolderContents(_path, "", "");
                    }

                    // The second folder sits under %SYSTEMROOT%, not the user profile. Files there
                    // that are still in use fail to delete and are only logged.
                    _path = Environment.ExpandEnvironmentVariables("%SYSTEMROOT%") + "\\TEMP";

                    if (Directory.Exists(_path))
                    {
                        Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                        EmptyFolderContents(_path, "", "");
                    }
                }
                else
                {
                    if (privacyStatus == prvStatus.pendingStop)
                    {
                        UpdatePassInfo(clearSystem.Stop, 0);
                        return;
                    }

                    //CLIPBOARD
                    if (operation == clearSystem.Clipboard)
                    {
                        UpdatePassInfo(clearSystem.Clipboard, 0);
                        Utility.debugWrite("Clean Clipboard", Utility.logType.info);
                        ClearClipboard();
                    }
                    else
                    {
                        if (privacyStatus == prvStatus.pendingStop)
                        {
                            UpdatePassInfo(clearSystem.Stop, 0);
                            return;
                        }

                        //MEMORY DUMPS
                        if (operation == clearSystem.MemoryDumps)
                        {
                            UpdatePassInfo(clearSystem.MemoryDumps, 0);
                            Utility.debugWrite("Clean Memory Dumps...", Utility.logType.info);

                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\CrashDumps";

                            if (Directory.Exists(_path))
                            {
                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                EmptyFolderContents(_path, "", "");
                            }
                        }
                        else
                        {
                            if (privacyStatus == prvStatus.pendingStop)
                            {
                                UpdatePassInfo(clearSystem.Stop, 0);
                                return;
                            }

                            //LOG FILE
                            if (operation == clearSystem.LogFile)
                            {
                                UpdatePassInfo(clearSystem.LogFile, 0);
                                Utility.debugWrite("Clean Log files...", Utility.logType.info);

                                List<string> files = new List<string>();
                                // Files are collected first and deleted afterwards. The walk
                                // covers the whole %SYSTEMROOT% tree, and it returns a partial
                                // list if a stop arrives during it.
                                files = GetAllFilesFromFolder(Environment.ExpandEnvironmentVariables("%SYSTEMROOT%"), true, "*.log");

                                // A partial list from an interrupted walk is dropped here instead
                                // of being deleted.
                                if (privacyStatus == prvStatus.pendingStop)
                                {
                                    UpdatePassInfo(clearSystem.Stop, 0);
                                    return;
                                }
                                clearFile(files);
                            }
                            else
                            {
                                if (privacyStatus == prvStatus.pendingStop)
                                {
                                    UpdatePassInfo(clearSystem.Stop, 0);
                                    return;
                                }

                                //WINDOWS ERROR REPORTING
                                if (operation == clearSystem.WindowsErrorReporting)
                                {
                                    UpdatePassInfo(clearSystem.WindowsErrorReporting, 0);
                                    Utility.debugWrite("Clean Windows Error Reporting...", Utility.logType.info);

                                    _path = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + "\\Microsoft\\Windows\\WER\\ReportArchive";

                                    if (Directory.Exists(_path))
                                    {
                                        Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                        EmptyFolderContents(_path, "", "");
                                    }
                                }
                                else
                                {
                                    if (privacyStatus == prvStatus.pendingStop)
                                    {
                                        UpdatePassInfo(clearSystem.Stop, 0);
                                        return;
                                    }


                                    //RECENT
                                    if (operation == clearSystem.Recent)
                                    {
                                        UpdatePassInfo(clearSystem.Recent, 0);
                                        Utility.debugWrite("Clean REcents...", Utility.logType.info);
                                        _path = Environment.ExpandEnvironmentVariables("%USERPROFILE%") + "\\Recent";

                                        if (Directory.Exists(_path))
                                        {
                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                            EmptyFolderContents(_path, "", "");
                                        }

                                        _path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Recent";
                                        if (Directory.Exists(_path))
                                        {
                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                            EmptyFolderContents(_path, "", "");
                                        }
                                    }
                                    else
                                    {
                                        if (privacyStatus == prvStatus.pendingStop)
                                        {
                                            UpdatePassInfo(clearSystem.Stop, 0);
                                            return;
                                        }

                                        //PREFETCH
                                        if (operation == clearSystem.Prefetch)
                                        {
                                            UpdatePassInfo(clearSystem.Prefetch, 0);
                                            Utility.debugWrite("Clean Prefetch...", Utility.logType.info);
                                            _path = Environment.ExpandEnvironmentVariables("%SYSTEMROOT%") + "\\Prefetch";

                                            if (Directory.Exists(_path))
                                            {
                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                EmptyFolderContents(_path, "", "");
                                            }
                                        }
                                        else
                                        {
                                            if (privacyStatus == prvStatus.pendingStop)
                                            {
                                                UpdatePassInfo(clearSystem.Stop, 0);
                                                return;
                                            }

                                            //THUMBNAIL
                                            if (operation == clearSystem.Thumbnail)
                                            {
                                                UpdatePassInfo(clearSystem.Thumbnail, 0);
                                                Utility.debugWrite("Clean Thumbnail...", Utility.logType.info);
                                                _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows\\Explorer";

                                                if (Directory.Exists(_path))
                                                {
                                                    Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                    // With a prefix, only top-level files whose names
                                                    // start with thumbcache_ are deleted. Subfolders and
                                                    // all other files in this folder are left in place.
                                                    EmptyFolderContents(_path, "", "thumbcache_");
                                                }
                                            }
                                            else
                                            {
                                                if (privacyStatus == prvStatus.pendingStop)
                                                {
                                                    UpdatePassInfo(clearSystem.Stop, 0);
                                                    return;
                                                }

                                                // ***************************
                                                //Clear Edge Cache
                                                // ***************************
                                                if (operation == clearSystem.Edge)
                                                {
                                                    // With force false this only asks whether any
                                                    // process of that name exists. It returns at the
                                                    // first match.
                                                    if (IsProcessOpen("microsoftedge", false))
                                                    {
                                                        // Yes kills every matching process and waits up to
                                                        // 10 seconds for each. If one has not exited by
                                                        // then, the deletes still run and locked files are
                                                        // only logged. No reports clearSystem.Stop and
                                                        // leaves this browser's data untouched.
                                                        if (MessageBox.Show("To continue, you must close Edge application. Force the closure now?", "TorviTro", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                                                            IsProcessOpen("microsoftedge", true);
                                                        else
                                                        {
                                                            UpdatePassInfo(clearSystem.Stop, 0);
                                                            return;
                                                        }
                                                    }

                                                    UpdatePassInfo(clearSystem.Edge, 0);
                                                    // The package folder name is used verbatim. Its
                                                    // whole AC subtree is emptied, subfolders included.
                                                    _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\\AC\\";
                                                    if (Directory.Exists(_path))
                                                    {
                                                        Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                        EmptyFolderContents(_path, "", "");
                                                    }
                                                }
                                                else
                                                {
                                                    if (privacyStatus == prvStatus.pendingStop)
                                                    {
                                                        UpdatePassInfo(clearSystem.Stop, 0);
                                                        return;
                                                    }

                                                    // ***************************
                                                    //Clear Internet Explorer Cache
                                                    // ***************************
                                                    if (operation == clearSystem.Explorer)
                                                    {
                                                        if (IsProcessOpen("iexplore", false))
                                                        {
                                                            if (MessageBox.Show("To continue, you must close Internet Explorer application. Force the closure now?", "TorviTro", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                                                                IsProcessOpen("iexplore", true);
                                                            else
                                                            {
                                                                UpdatePassInfo(clearSystem.Stop, 0);
                                                                return;
                                                            }
                                                        }

                                                        UpdatePassInfo(clearSystem.Explorer, 0);
                                                        // One Process object is reused, and each Start
                                                        // launches a new rundll32 with the current
                                                        // Arguments. Start does not wait, so the nine runs
                                                        // may overlap each other and the folder deletes
                                                        // below.
                                                        System.Diagnostics.Process CleartempProcess = new System.Diagnostics.Process();
                                                        CleartempProcess.StartInfo.RedirectStandardOutput = true;
                                                        CleartempProcess.StartInfo.UseShellExecute = false;
                                                        CleartempProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                                                        CleartempProcess.StartInfo.CreateNoWindow = true;
                                                        CleartempProcess.StartInfo.FileName = "rundll32.exe";

                                                        // Each data kind is cleared by its own rundll32 run
                                                        // rather than one combined mask. For example, the
                                                        // cookie run below sends
                                                        // "InetCpl.cpl,ClearMyTracksByProcess 258" (2 |
                                                        // 256).
                                                        int ft32 = CLEAR_HISTORY | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        ft32 = CLEAR_COOKIES | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        ft32 = CLEAR_CACHE | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        ft32 = CLEAR_CACHE_ALL | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        ft32 = CLEAR_FORM_DATA | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        ft32 = CLEAR_PASSWORDS | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        ft32 = CLEAR_PHISHING_FILTER | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        ft32 = CLEAR_RECOVERY_DATA | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        // 2048 | 256 = 2304.
                                                        ft32 = CLEAR_PRIVACY_ADVISOR | CLEAR_SHOW_NO_GUI;
                                                        CleartempProcess.StartInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess " + ft32;
                                                        CleartempProcess.Start();

                                                        // These folders are emptied directly as well,
                                                        // whether or not the rundll32 runs above have
                                                        // finished.
                                                        _path = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                                                        if (Directory.Exists(_path))
                                                        {
                                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                            EmptyFolderContents(_path, "", "");
                                                        }

                                                        _path = Environment.GetFolderPath(Environment.SpecialFolder.History);
                                                        if (Directory.Exists(_path))
                                                        {
                                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                            EmptyFolderContents(_path, "", "");
                                                        }

                                                        _path = Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
                                                        if (Directory.Exists(_path))
                                                        {
                                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                            EmptyFolderContents(_path, "", "");
                                                        }

                                                        _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Internet Explorer\\DOMStore";
                                                        if (Directory.Exists(_path))
                                                        {
                                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                            EmptyFolderContents(_path, "", "");
                                                        }

                                                        _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\windows_ie_ac_001\\AC\\INetCache";
                                                        if (Directory.Exists(_path))
                                                        {
                                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                            EmptyFolderContents(_path, "", "");
                                                        }

                                                        _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Internet Explorer\\Recovery\\Last Active";
                                                        if (Directory.Exists(_path))
                                                        {
                                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                            EmptyFolderContents(_path, "", "");
                                                        }

                                                        _path = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + "\\LocalLow\\Microsoft\\Internet Explorer\\DOMStore";
                                                        if (Directory.Exists(_path))
                                                        {
                                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                            EmptyFolderContents(_path, "", "");
                                                        }

                                                        // There is deliberately no separator before Low. A
                                                        // LocalApplicationData path ending in AppData\Local
                                                        // becomes AppData\LocalLow\Microsoft\Internet
                                                        // Explorer\DOMStore.
                                                        _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low\\Microsoft\\Internet Explorer\\DOMStore";
                                                        if (Directory.Exists(_path))
                                                        {
                                                            Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                            EmptyFolderContents(_path, "", "");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (privacyStatus == prvStatus.pendingStop)
                                                        {
                                                            UpdatePassInfo(clearSystem.Stop, 0);
                                                            return;
                                                        }

                                                        // ***************************
                                                        // Clear Google Chrome Cache
                                                        // ***************************
                                                        if (operation == clearSystem.Chrome)
                                                        {
                                                            if (IsProcessOpen("chrome", false))
                                                            {
                                                                if (MessageBox.Show("To continue, you must close Chrome application. Force the closure now?", "TorviTro", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                                                                    IsProcessOpen("chrome", true);
                                                                else
                                                                {
                                                                    UpdatePassInfo(clearSystem.Stop, 0);
                                                                    return;
                                                                }
                                                            }

                                                            UpdatePassInfo(clearSystem.Chrome, 0);
                                                            // Only the Default profile is cleaned. Other profile
                                                            // folders under User Data are left alone.
                                                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Cache";
                                                            if (Directory.Exists(_path))
                                                            {
                                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                                EmptyFolderContents(_path, "", "");
                                                            }

                                                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Media Cache";
                                                            if (Directory.Exists(_path))
                                                            {
                                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                                EmptyFolderContents(_path, "", "");
                                                            }

                                                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Application Cache";
                                                            if (Directory.Exists(_path))
                                                            {
                                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                                EmptyFolderContents(_path, "", "");
                                                            }

                                                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\File System";
                                                            if (Directory.Exists(_path))
                                                            {
                                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                                EmptyFolderContents(_path, "", "");
                                                            }

                                                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\CacheStorage";
                                                            if (Directory.Exists(_path))
                                                            {
                                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                                EmptyFolderContents(_path, "", "");
                                                            }

                                                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\GPUCache";
                                                            if (Directory.Exists(_path))
                                                            {
                                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                                EmptyFolderContents(_path, "", "");
                                                            }

                                                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\databases";
                                                            if (Directory.Exists(_path))
                                                            {
                                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                                EmptyFolderContents(_path, "", "");
                                                            }

                                                            _path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Sync Data";
                                                            if (Directory.Exists(_path))
                                                            {
                                                                Utility.debugWrite("Clean: " + _path, Utility.logType.info);
                                                                EmptyFolderContents(_path, "", "");
                                                            }

                                                            // Single files are removed through deleteFile, which
                                                            // skips missing ones and never throws, so this chain
                                                            // always runs to the end.
                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Visited Links");
                                                            Utility.debugWrite("Visited Links", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Last Tabs");
                                                            Utility.debugWrite("Last Tabs", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Current Tabs");
                                                            Utility.debugWrite("Current Tabs", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Top Sites");
                                                            Utility.debugWrite("Top Sites", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\History Provider Cache");
                                                            Utility.debugWrite("History Provider Cache", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Network Action Predictor");
                                                            Utility.debugWrite("Network Action Predicator", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\History");
                                                            Utility.debugWrite("History", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Current Session");
                                                            Utility.debugWrite("Current Session", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Login Data");
                                                            Utility.debugWrite("Login Data", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Session Storage");
                                                            Utility.debugWrite("Session Storage", Utility.logType.info);

                                                            deleteFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\User Data\\Default\\Extension State");
                                                            Utility.debugWrite("Extension State", Utility.logType.info);
                                                        }
                                                        else
                                                        {
                                                            // ***************************
                                                            // Clear Firefox Cache
                                                            // ***************************

                                                            if (operation == clearSystem.Firefox)
                                                            {
                                                                if (IsProcessOpen("firefox", false))
                                                                {
                                                                    if (MessageBox.Show("To continue, you must close Firefox application. Force the closure now?", "TorviTro", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                                                                        IsProcessOpen("firefox", true);
                                                                    else
                                                                    {
                                                                        UpdatePassInfo(clearSystem.Stop, 0);
                                                                        return;
                                                                    }
                                                                }

                                                                UpdatePassInfo(clearSystem.Firefox, 0);
                                                                // Each folder under Profiles is treated as one
                                                                // profile, and all of them are cleaned.
                                                                _path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Mozilla\\Firefox\\Profiles\\";
                                                                if (Directory.Exists(_path))
                                                                {
                                                                    var FirefoxProfiles =
                                                                        System.IO.Directory.GetDirectories(_path);
                                                                    foreach (var prof in FirefoxProfiles)
                                                                    {
                                                                        // A stop here returns without raising
                                                                        // clearSystem.Stop, unlike the checks above.
                                                                        if (privacyStatus == prvStatus.pendingStop)
                                                                        {
                                                                            return;
                                                                        }
                                                                        Application.DoEvents();
                                                                        Utility.debugWrite("Clean: " + prof, Utility.logType.info);
                                                                        // Only top-level files whose names start with
                                                                        // places.sqlite are deleted, for example
                                                                        // places.sqlite and places.sqlite-wal. Subfolders
                                                                        // and other files in the profile remain.
                                                                        EmptyFolderContents(prof, "", "places.sqlite");
                                                                    }
                                                                }
                                                                
                                                            }
                                                        }

                                                    }

                                                }

                                            }

                                        }

                                    }

                                }
                            }

                        }

                    }

                }

            }


        }

        /// <summary>
        /// Deletes one file if it is present. Any exception is logged at info level and swallowed,
        /// so callers can chain calls without a try. File.Exists is false for a directory, so a
        /// folder path is skipped silently.
        /// </summary>
        private static void deleteFile(string file)
        {
            Utility.debugWrite("Delete:" + file, Utility.logType.info);
            try
            {
                if (System.IO.File.Exists(file))
                {
                    File.Delete(file);
                    Utility.debugWrite("Deleted", Utility.logType.info);
                }
            }
            catch (Exception ex)
            {
                Utility.debugWrite(ex.Message, Utility.logType.info);
            }
        }
        /// <summary>
        /// A breadth-first walk with a queue instead of recursion, so deep trees cannot overflow
        /// the stack. ext is a search pattern, not a bare extension. A pattern with a three-letter
        /// extension such as *.log also matches longer extensions that start with log, such as
        /// .logx.
        /// </summary>
        public List<string> GetAllFilesFromFolder(string root, bool searchSubfolders, string ext)
        {
            Queue<string> queue = new Queue<string>();
            List<string> files = new List<string>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                string path = queue.Dequeue();
                // Listing files and listing subfolders sit in separate try blocks, so a folder
                // whose files cannot be read still has its subfolders queued. Failures in either
                // are dropped without logging.
                try
                {
                    string[] temp = Directory.GetFiles(path, ext, System.IO.SearchOption.TopDirectoryOnly);
                    files.AddRange(temp);

                    // On a stop the files found so far are returned. The caller must check
                    // privacyStatus before acting on them.
                    if (privacyStatus == prvStatus.pendingStop)
                    {
                        return files;
                    }
                    // Pumping window messages keeps the form responsive and lets a stop request be
                    // recorded during a long walk.
                    Application.DoEvents();

                }
                catch
                {
                }

                try
                {
                    // With searchSubfolders false, only root's own files are returned.
                    if (searchSubfolders)
                    {
                        foreach (string subDir in Directory.GetDirectories(path, "*.*", System.IO.SearchOption.TopDirectoryOnly))
                        {
                            if (privacyStatus == prvStatus.pendingStop)
                            {
                                return files;
                            }
                            Application.DoEvents();
                            queue.Enqueue(subDir);
                        }
                    }
                }
                catch
                {
                }
            }
            return files;
        }

        /// <summary>
        /// Deletes each path in list order. A failure is logged and the loop moves on. A pending
        /// stop ends the loop and keeps the remaining files. File.Delete does not throw for a path
        /// that no longer exists.
        /// </summary>
        void clearFile(List<string> files)
        {
            foreach (string file in files)
            {
                try
                {
                    if (privacyStatus == prvStatus.pendingStop)
                    {
                        return;
                    }
                    Application.DoEvents();
                    System.IO.File.Delete(file);
                    Utility.debugWrite("Deleted: " + file, Utility.logType.info);
                }
                catch (Exception err)
                {
                    Utility.debugWrite(err.Message, Utility.logType.info);
                }
            }
        }
        /// <summary>
        /// Returns at most maxLength leading characters, and "" for null or empty input. A negative
        /// length counts as its absolute value: Left("abcdef", -3) is "abc". int.MinValue has no
        /// positive counterpart, so Math.Abs throws OverflowException for it.
        /// </summary>
        static string Left(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return "";

            maxLength = Math.Abs(maxLength);

            return (value.Length <= maxLength
                   ? value
                   : value.Substring(0, maxLength)
                   );

        }

        /// <summary>
        /// Empties folderName but keeps the folder itself. extension must equal Path.GetExtension
        /// exactly, dot included and case-sensitive: ".log", not "log" or ".LOG". startString is a
        /// case-sensitive prefix of the file name. When both are set, extension wins. Subfolders
        /// are removed only when both filters are empty; with a filter, only top-level files are
        /// considered.
        /// </summary>
        void EmptyFolderContents(string folderName, string extension, string startString)
        {
            // A folder that cannot be listed is logged and skipped, like a file that cannot be
            // deleted.
            string[] subfolders, files;
            try
            {
                subfolders = Directory.GetDirectories(folderName);
                files = Directory.GetFiles(folderName);
            }
            catch (Exception err)
            {
                Utility.debugWrite(err.Message, Utility.logType.error);
                return;
            }
            // Subfolders go first, each in its own try, so one locked subtree does not stop the
            // others. Directory.Delete with true removes the whole subtree.
            if (extension == "" && startString == "")
            {
                foreach (string subfolder in subfolders)
                {
                    if (privacyStatus == prvStatus.pendingStop)
                    {
                        return;
                    }
                    Application.DoEvents();
                    try
                    {
                        Directory.Delete(subfolder, true);
                    }
                    catch (Exception err)
                    {
                        Utility.debugWrite(err.Message, Utility.logType.error);
                    }

                }
            }
            foreach (string file in files)
            {
                // A stop leaves the remaining files in place. Nothing already deleted is restored.
                if (privacyStatus == prvStatus.pendingStop)
                {
                    return;
                }
                Application.DoEvents();
                try
                {
                    if (extension != "")
                    {
                        if (extension == Path.GetExtension(file))
                        {
                            File.Delete(file);
                        }
                    }
                    else
                    {
                        if (startString != "")
                        {
                            Console.Write("\n" + Path.GetFileName(file));
                            // The length check guards Substring, which throws for a name shorter
                            // than the prefix.
                            if (Path.GetFileName(file).Length >= startString.Length && Path.GetFileName(file).Substring(0, startString.Length) == startString)
                            {
                                File.Delete(file);
                            }
                        }
                        else
                        {
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception err)
                {
                    Utility.debugWrite(err.Message, Utility.logType.error);
                }

            }
            return;
        }

        public event PrvInfoEventHandler PassInfoEvent;
        /// <summary>
        /// Raises PassInfoEvent synchronously on the calling thread. At least one handler must be
        /// attached before myPrivacy runs, because Invoke on an event with no subscribers throws
        /// NullReferenceException. Every call in this class passes 0 as totalPasses.
        /// </summary>
        private void UpdatePassInfo(clearSystem currentPass, int totalPasses)
        {
            PassInfoEvent.Invoke(new PrvInfoEventArgs(currentPass, totalPasses));
        }

        /// <summary>
        /// Clipboard.Clear needs an STA thread, and Main is marked STAThread. If another program
        /// holds the clipboard, the call throws; this is logged and reported as false.
        /// </summary>
        static bool ClearClipboard()
        {
            Utility.debugWrite("Clipboard clear...", Utility.logType.info);
            try
            {
                Clipboard.Clear();
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite(ex.Message, Utility.logType.error);
                return false;
            }
        }

        /// <summary>
        /// A null root path empties the recycle bins of all drives, and IntPtr.Zero gives any shell
        /// UI no owner window. The catch sees only errors raised by the call itself. Shell failures
        /// come back as the returned HRESULT instead, which is logged and reported as false.
        /// </summary>
        static bool emptyTrash()
        {

            Utility.debugWrite("Empty trash...", Utility.logType.info);
            Utility.debugWrite("Customer say yes...", Utility.logType.info);
            try
            {
                uint result = SHEmptyRecycleBin(IntPtr.Zero, null, RecycleFlags.SHERB_NOCONFIRMATION);
                if (result != 0)
                {
                    Utility.debugWrite("Empty the Recycle bin failed: 0x" + result.ToString("X8"), Utility.logType.info);
                    return false;
                }
                Utility.debugWrite("Empty the Recycle bin successsfully", Utility.logType.info);
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Empty the Recycle bin failed", Utility.logType.info);
                MessageBox.Show("Empty the Recycle bin failed" + ex.Message, "TorviTro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Application.Exit asks the message loop to close all forms but does not stop this
                // method, which still returns false.
                Application.Exit();
            }
            return false;
        }

        /// <summary>
        /// With force false it returns true at the first process of that name, or false if there is
        /// none. With force true it kills every match, waits up to 10 seconds for each, and always
        /// returns false. name is the process name without ".exe". A process that cannot be killed
        /// or has already exited is logged and skipped.
        /// </summary>
        public bool IsProcessOpen(string name, bool force)
        {
            foreach (System.Diagnostics.Process process in Process.GetProcessesByName(name))
            {
                try
                {
                    Utility.debugWrite("Process running: " + name, Utility.logType.info);
                    if (force == true)
                    {
                        Utility.debugWrite("Process kill: " + name, Utility.logType.info);
                        process.Kill();
                        process.WaitForExit(10000);
                        Utility.debugWrite("Ok", Utility.logType.info);
                    }
                    else
                        return true;
                }
                catch (Exception ex)
                {
                    Utility.debugWrite(ex.Message, Utility.logType.info);
                }
            }
            return false;
        }

        /// <summary>
        /// Starts as stop, which makes myPrivacy do nothing until the value changes. pendingStop is
        /// polled between items, so a request set while a pass runs takes effect at the next check.
        /// </summary>
        public prvStatus privacyStatus = prvStatus.stop;
    }

    /// <summary>
    /// Immutable payload for PassInfoEvent. It carries the operation being started, or
    /// clearSystem.Stop when a pass ends early, plus a pass count that every call in Privacy sets
    /// to 0.
    /// </summary>
    public class PrvInfoEventArgs : EventArgs
    {
        private readonly clearSystem cPass;
        private readonly int tPass;
        public PrvInfoEventArgs(clearSystem currentPass, int totalPasses)
        {
            cPass = currentPass;
            tPass = totalPasses;
        }
        public clearSystem CurrentPass
        {
            get { return cPass; }
        }
        public int TotalPasses
        {
            get { return tPass; }
        }
    }
}
