/*
 * Runs a Windows service that guards the system hosts file and enforces camera and USB storage
 * settings, talking to a desktop client over named pipes. OnStart loads settings and arms a
 * one-shot timer. Its callback opens the pipe server and checks the license; when licensed and
 * enabled, it compares the hosts file with an encrypted backup and starts a FileSystemWatcher;
 * then it starts a repeating loop timer. Watcher events only record a change kind, which the loop
 * acts on by restoring the file or notifying the client; the loop also rechecks the license and
 * device states. Client commands reach parsingPipe through pipesMessageHandler, and all of this
 * shares static state across timer, watcher and pipe threads.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Timers;

namespace Obrevik
{
    /// <summary>
    /// Nearly every member is static, so the timer, watcher and pipe callbacks share one set of
    /// state; the instance itself holds only the version string, the captured async exception and
    /// the designer container.
    /// </summary>
    public class SolbeRia : ServiceBase
    {
        /// <summary>
        /// Settings object filled by IniManagement.getData and written by IniManagement.setData;
        /// its string fields such as HIP_Enabled and HIP_AllowWithWarning are compared against "0"
        /// and "1" throughout.
        /// </summary>
        static IniManagement iniManagement = new IniManagement();
        static RegistryManagement regManagement = new RegistryManagement();
        /// <summary>
        /// License record filled in place by License.getMicrosoftCryptography and
        /// License.getLicenseData during each license check.
        /// </summary>
        static License license = new License();
        /// <summary>
        /// Feature flags filled by License.setLicense after a successful check; the loop and
        /// several handlers gate hosts, USB and camera enforcement on them, and two client commands
        /// clear flags in memory.
        /// </summary>
        static License.licEnable licenable = new License.licEnable();
        /// <summary>
        /// Current hosts-file watcher, created in startWatch and disposed in stopWatch, so it is
        /// only valid while watchHostFile is true.
        /// </summary>
        static FileSystemWatcher m_Watcher;
        /// <summary>
        /// Hardware identifier computed during checkLicense and compared with the PID stored in the
        /// license.
        /// </summary>
        static string PID;
        /// <summary>
        /// True while a watcher is active; startWatch and stopWatch test it so repeated calls do
        /// nothing.
        /// </summary>
        static bool watchHostFile = false;
        /// <summary>
        /// Holds a changed value as an int: the watcher handlers set it only when it is none, and
        /// the loop acts on it and resets it to none.
        /// </summary>
        static int hostChanged;
        /// <summary>
        /// Edge flag for camera enforcement: Disable means the next enabled camera will be handled,
        /// Enable means it has already been handled.
        /// </summary>
        static int cameraChanged;
        /// <summary>
        /// Edge flag for USB storage enforcement, armed while it equals UsbEnabled and set to
        /// UsbDisabled once the loop has reacted.
        /// </summary>
        static int usbDriveChanged;
        /// <summary>
        /// le starts true and becomes false only when checkLicense finds readable data of an
        /// accepted type with a matching PID and not expired; every failing path sets it back to
        /// true.
        /// </summary>
        static bool le = true;
        /// <summary>
        /// Set on every failing license check and cleared by the loop after a later valid check
        /// restarts watching, so recovery from an invalid license happens once.
        /// </summary>
        static bool wasExpired = false;
        /// <summary>
        /// Raised while a client command is being handled so loop ticks return at once instead of
        /// running alongside parsingPipe.
        /// </summary>
        static bool receivingPipe = false;
        /// <summary>
        /// Tracks whether fileLock currently holds the hosts file open.
        /// </summary>
        static bool hostLocked = false;
        /// <summary>
        /// Write handle on the hosts file opened with FileShare.Read; while it is open other
        /// processes can read the file but cannot open it for writing.
        /// </summary>
        static FileStream fileLock;
        static double nStartDelay = 2000;          // ms before the first start
        /// <summary>
        /// With the default 500 ms loop delay the check runs on the 3601st counted tick, about
        /// every 30 minutes; ticks skipped by the guards in loopTimerCallback are not counted.
        /// </summary>
        static double nCheckLicenseDelay = 3600;   // loop ticks between license checks
        static double nCheckLicenseDelayCounter = 0;
        /// <summary>
        /// Repeating timer created once by setLoopTimer; its Elapsed handler runs on thread-pool
        /// threads and can overlap, hence the Monitor guard in loopTimerCallback.
        /// </summary>
        static System.Timers.Timer aLoopTimer;
        /// <summary>
        /// One-shot timer that moves the main start-up work out of OnStart.
        /// </summary>
        static System.Timers.Timer aStartTimer;
        /// <summary>
        /// Lock object for loopTimerCallback, created in setLoopTimer just before the loop timer so
        /// it exists before any tick runs.
        /// </summary>
        static object syncObject;
        /// <summary>
        /// Outgoing pipe client, recreated for each message in sendPipe.
        /// </summary>
        static PipeInvio _pipeClient;
        /// <summary>
        /// Incoming pipe server created in startPipe; its PipeMessage event feeds
        /// pipesMessageHandler.
        /// </summary>
        static PipeRicezione _pipeServer;
        /// <summary>
        /// File version of the executable, read in the constructor and written to the event log at
        /// start.
        /// </summary>
        string version;
        /// <summary>
        /// Lines of the live hosts file from the last readHost; backupHost encrypts exactly these
        /// lines.
        /// </summary>
        static List<string> hostFileArray= new List<string>();
        /// <summary>
        /// Decrypted lines of the backup from the last readBackupHost; restoreHost writes exactly
        /// these lines back.
        /// </summary>
        static List<string> hostBackupArray = new List<string>();
        /// <summary>
        /// Live file text rebuilt by putting a newline character before each line (lines a and b
        /// give newline, a, newline, b), so only line contents count: files that differ just in
        /// CRLF versus LF or in a final line break build the same string.
        /// </summary>
        static string hostFile = "";
        /// <summary>
        /// Backup text built the same way from the decrypted lines, so it can be compared directly
        /// with hostFile.
        /// </summary>
        static string hostBackupFile = "";
        public delegate void NewMessageDelegate(string NewMessage);
        /// <summary>
        /// Kinds of hosts-file event, stored in hostChanged as an int and matched in the loop
        /// switch, where none means nothing is pending.
        /// </summary>
        private enum changed
        {
            none,
            Changed,
            Created,
            Deleted,
            Renamed            
        }
        /// <summary>
        /// Exception captured by UnhandledExceptionHandler and rethrown from OnStop wrapped in
        /// InvalidOperationException.
        /// </summary>
        Exception _asyncException;
        
        /// <summary>
        /// Entry point of SolbeRia.exe.
        /// </summary>
        static void Main()
        {
            // Utility.ConfigureLog4Net runs before ServiceBase.Run, which blocks for the life of
            // the service, so it happens before any callback writes to the log.
            Utility.ConfigureLog4Net();
            ServiceBase.Run(new SolbeRia());
        }
        /// <summary>
        /// Service.
        /// </summary>
        public SolbeRia()
        {
            //necessario per Visual Studio.NET.
            InitializeComponent();
            //necessario per poter generare eccezioni all'interno del servizio.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
            //azzeramento variabili
            watchHostFile = false;
            // The constructor resets the shared static fields, since they belong to the class and
            // not to this instance.
            hostChanged = (int)changed.none;
            // Camera handling starts armed (Disable), so the first tick that sees an enabled
            // camera with the setting on will try to disable it.
            cameraChanged = (int)USB_Camera.cameraStatus.Disable;
            // USB storage handling starts armed (UsbEnabled) in the same way.
            usbDriveChanged = (int)USB_Storage.USBSTORStatus.UsbEnabled;
            // version
            System.Diagnostics.FileVersionInfo FVI = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // FileVersion comes from the version resource of the executing assembly's file and is
            // null when that file carries none.
            version = FVI.FileVersion;
        }
        /// <summary>
        /// On Async exception.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">event args.</param>
        void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            //cattura delle eccezioni della thread pool.
            _asyncException = e.ExceptionObject as Exception;
            // Stop goes through the normal service stop path, which runs OnStop, where the
            // captured exception is rethrown so the failure is reported.
            Utility.debugWrite("Error, stop service", Utility.logType.error);
            Stop();
        }
        /// <summary>
        /// Stop pipes.
        /// </summary>
        static void stopPipe()
        {
            // Drops both pipe objects and unsubscribes the handler, then ends the process with
            // exit code 1; _pipeServer must already exist, so this is only valid after startPipe
            // has run.
            Utility.debugWrite("Stop Pipe", Utility.logType.info);
            //stop mPipeClient
            _pipeClient = null;
            //stop mPipeServer
            _pipeServer.PipeMessage -= pipesMessageHandler;
            _pipeServer = null;
            Utility.debugWrite("Restart service", Utility.logType.info);
            // Environment.Exit does not return, so nothing after a failing sendPipe runs in any
            // caller.
            System.Environment.Exit(1);
        }
        /// <summary>
        /// Start pipes
        /// </summary>
        static void startPipe()
        {
            // The handler is attached before Listen, so it is in place from the moment listening
            // starts.
            Utility.debugWrite("Start Pipe", Utility.logType.info);
            //mPipeServer
            _pipeServer = new PipeRicezione();
            _pipeServer.PipeMessage += (pipesMessageHandler);
            try
            {
                Utility.debugWrite("Start listening", Utility.logType.info);
                // A failure to listen is only logged, and start-up continues with the license
                // check.
                _pipeServer.Listen("Obrevik_Service_Security_Suite");
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error listening:" + ex.Message, Utility.logType.error);
            }
        }
        /// <summary>
        /// Set default ini.
        /// </summary>
        static void setDefault()
        {
            // Defaults leave hosts protection off, file locking on once it is enabled, a 500 ms
            // loop, and both camera and USB enforcement off; they are saved at once so the stored
            // settings can be loaded next time.
            Utility.debugWrite("Set Default", Utility.logType.info);
            iniManagement.HIP_Enabled = "0";
            iniManagement.HIP_AllowWithWarning = "0";
            iniManagement.HIP_WarningEdit = "1";
            iniManagement.HIP_LoopDelay = "500";
            iniManagement.DC_CAMERA_DISABLE = "0";
            iniManagement.DC_USB_DRIVER_DISABLE = "0";            
            saveINI();
        }
        /// <summary>
        /// Save ini.
        /// </summary>
        static void saveINI()
        {
            Utility.debugWrite("Save ini", Utility.logType.info);
            // setData reports failure by returning false; the caller is not told, so the in-memory
            // values stay in force even when saving failed.
            if (!IniManagement.setData(iniManagement))
            {
                Utility.debugWrite("Error in save ini", Utility.logType.info);
                return;
            }
            Utility.debugWrite("Saved", Utility.logType.info);
        }
        /// <summary>
        /// Set start timer.
        /// </summary>
        static void setStartTimer()
        {   
            // Fires once after nStartDelay ms (2000) because AutoReset is false.
            aStartTimer = new System.Timers.Timer(nStartDelay);
            aStartTimer.Elapsed += new ElapsedEventHandler(startTimerCallback);
            aStartTimer.AutoReset = false;
            aStartTimer.Enabled = true;
        }
        /// <summary>
        /// Set Loop timer, once; a later call only sets its delay again.
        /// </summary>
        static void setLoopTimer()
        {
            // A second call, as from startWatch, only picks up a changed HIP_LoopDelay; the timer
            // and syncObject are never recreated, so every tick locks the same object.
            if (aLoopTimer != null)
            {
                aLoopTimer.Interval = Convert.ToDouble(iniManagement.HIP_LoopDelay);
                return;
            }
            syncObject = new Object();
            aLoopTimer = new System.Timers.Timer(Convert.ToDouble(iniManagement.HIP_LoopDelay));
            aLoopTimer.Elapsed += new ElapsedEventHandler(loopTimerCallback);
            // AutoReset true makes the timer fire every interval whether or not the previous
            // callback has finished.
            aLoopTimer.AutoReset = true;
            aLoopTimer.Enabled = true;
        }
        /// <summary>
        /// Start timer run once.
        /// </summary>
        /// <param name="source">source.</param>
        /// <param name="e">elapsed.</param>
        static void startTimerCallback(Object source, ElapsedEventArgs e)
        {
            //Stop and dispose timer
            aStartTimer.Stop();
            // The start timer is disposed right away because it is never reused; setStartTimer
            // always builds a new one.
            aStartTimer.Dispose();
            // start pipe
            startPipe();            
            // check license
            checkLicense();            
            // Watching starts only when the license check passed and hosts protection is enabled
            // in settings; with an invalid license the client is sent RefreshLicense instead.
            if (!le)
            {
                // check if enable
                if (iniManagement.HIP_Enabled != "1")
                {
                    Utility.debugWrite("Watching not enabled", Utility.logType.info);
                }
                else
                {
                    Utility.debugWrite("Watching is enabled", Utility.logType.info);
                    // check host file
                    checkWatching();
                }
            }
            else
            {
                Utility.debugWrite("Send  license refresh", Utility.logType.info);
                // sendPipe launches the client first when it is not running, so this step can
                // start the client.
                sendPipe(Pipe.pipeMsgFromService.RefreshLicense.ToString());
            }
            Utility.debugWrite(String.Format("Start loop ms {0}", iniManagement.HIP_LoopDelay), Utility.logType.info);
            // The loop timer starts in every case, so the periodic license check and the device
            // checks still run when the license is invalid or watching is off.
            setLoopTimer();
        }        
        /// <summary>
        /// Check if Lock mode.
        /// </summary>
        void checkIfLock()
        {
            // Locks the hosts file only when editing is not allowed (exactly "0"), the license
            // permits hosts watching and protection is enabled; otherwise the lock state is left
            // as it is.
            Utility.debugWrite("Lock Host...?", Utility.logType.info);
            // check if AL is 0 then try to lock hosts
            if ( iniManagement.HIP_AllowWithWarning == "0" && licenable.enWatchHostFile && iniManagement.HIP_Enabled == "1")
            {
                // lock
                Utility.debugWrite("Lock", Utility.logType.info);
                lockHost();
            }
            else
            {
                Utility.debugWrite("No lock", Utility.logType.info);
            }
        }
        /// <summary>
        /// On start service.
        /// </summary>
        /// <param name="args">No args.</param>
        protected override void OnStart(string[] args)
        {
            // event log
            EventLog.WriteEntry("Obrevik Host Intrusion Prevention is starting... (" +version +")", EventLogEntryType.Information);            
            Utility.debugWrite("===============================================", Utility.logType.info);
            Utility.debugWrite("Obrevik Host Intrusion Prevention is starting...", Utility.logType.info);
            Utility.debugWrite("ver." + version, Utility.logType.info);
            Utility.debugWrite("WIN Major:" + Environment.OSVersion.Version.Major.ToString(), Utility.logType.info);            
            // Settings are loaded synchronously here, and on failure defaults are applied and
            // saved; the real start-up work waits for the start timer so OnStart returns to the
            // service control manager quickly.
            Utility.debugWrite("Load registry...", Utility.logType.info);
            // ini
            if (!IniManagement.getData(iniManagement))
            {
                Utility.debugWrite("Error in load registry", Utility.logType.info);
                setDefault();
            }
            else
            {
                Utility.debugWrite("Loaded", Utility.logType.info);
            }
            Utility.debugWrite(String.Format("Start start timer " + nStartDelay.ToString() + " ms"), Utility.logType.info);
            setStartTimer();
        }
        /// <summary>
        /// On stop service.
        /// </summary>
        protected override void OnStop()
        {
            // Rethrowing here surfaces an exception captured by UnhandledExceptionHandler as the
            // stop failure.
            Utility.debugWrite("Stop Services", Utility.logType.info);
            EventLog.WriteEntry("Obrevik Host Intrusion Prevention is stoping...", EventLogEntryType.Information);            
            //generazione dell'eccezione se presente
            if (_asyncException != null)
            {
                throw new InvalidOperationException("Unhandled exception in service", _asyncException);
            }
        }
        /// <summary>
        /// Check license.
        /// </summary>
        static void checkLicense()
        {
            // Runs the full license validation and leaves its result in le, wasExpired and
            // licenable; it is called once at start and then by the loop every nCheckLicenseDelay
            // counted ticks.
            Utility.debugWrite("Check MachineGUID...", Utility.logType.info);
            // If the machine GUID cannot be read, the field is cleared before the PID calculation
            // below uses it.
            if (!License.getMicrosoftCryptography(license))
            {
                Utility.debugWrite(license.license_machine_guid, Utility.logType.error);
                license.license_machine_guid = "";
            }
            else
            {
                Utility.debugWrite(license.license_machine_guid, Utility.logType.info);
            }
            Utility.debugWrite("Check license...", Utility.logType.info);
            // The checks run in a fixed order: data readable, type accepted, PID match, then
            // expiry. The first failure sets le and wasExpired and skips the rest, including
            // License.setLicense, so licenable keeps its earlier values.
            if (License.getLicenseData(license))
            {
                Utility.debugWrite("Read", Utility.logType.info);
                Utility.debugWrite("Expiration " + license.license_expiration_date, Utility.logType.info);
                Utility.debugWrite("Username " + license.license_username, Utility.logType.info);
                Utility.debugWrite("Status " + license.license_expired, Utility.logType.info);
                Utility.debugWrite("Type " + license.license_type, Utility.logType.info);
                // only license types 12 and 13 are accepted for this product
                if (license.license_type != "13" && license.license_type != "12")
                {
                    Utility.debugWrite("License not valid. A Security Suite or Network Security license was expected.", Utility.logType.info);
                    le = true;
                    wasExpired = true;
                    return;
                }
                Utility.debugWrite("PID revision: " + license.license_pid_revision, Utility.logType.info);
                // The PID is recomputed on this machine from the revision and machine GUID stored
                // with the license, then compared as an exact string with the stored license_pid.
                string curr_pid_type = "";
                // ckeck PID
                PID = Utility.getMotherBoard(out curr_pid_type, license.license_pid_revision, license.license_machine_guid);
                Utility.debugWrite("PID:" + PID + " - Type:" + curr_pid_type, Utility.logType.info);
                // confronto
                if (license.license_pid != PID)
                {
                    Utility.debugWrite("License not valid, PID error. Reinstall application. r:" + license.license_pid + " l:" + PID, Utility.logType.info);
                    le = true;
                    wasExpired = true;
                    return;
                }
                // lic presente e valida
                if (license.license_expired == "false")
                {
                    // Expiry is decided only by the stored license_expired string: exactly "false"
                    // is valid and any other value counts as expired.
                    Utility.debugWrite("License OK", Utility.logType.info);
                    Utility.debugWrite("Expiration " + license.license_expiration_date, Utility.logType.info);
                    Utility.debugWrite("Username " + license.license_username, Utility.logType.info);
                    Utility.debugWrite("Status " + license.license_expired, Utility.logType.info);
                    Utility.debugWrite("Type " + license.license_type, Utility.logType.info);
                    // Success clears le but not wasExpired; the loop clears wasExpired after it
                    // has restarted watching.
                    le = false;
                    // get license enable
                    License.setLicense(license.license_type, licenable);
                    Utility.debugWrite("enWatchHostFile ->" + licenable.enWatchHostFile.ToString(), Utility.logType.info);
                    Utility.debugWrite("enWatchUDBDrive ->" + licenable.enWatchUDBDrive.ToString(), Utility.logType.info);
                    Utility.debugWrite("enWatchHostFile ->" + licenable.enWatchHostFile.ToString(), Utility.logType.info);
                    Utility.debugWrite("enWatchWEBcam ->" + licenable.enWatchWEBcam.ToString(), Utility.logType.info);
                    Utility.debugWrite("enPrivacy ->" + licenable.enPrivacy.ToString(), Utility.logType.info);
                    Utility.debugWrite("enShredder ->" + licenable.enShredder.ToString(), Utility.logType.info);
                    // After the flags are logged, the license can veto hosts protection:
                    // HIP_Enabled is forced to "0" in memory only and reaches the stored settings
                    // only if a later saveINI runs.
                    Utility.debugWrite("enAntiSpam ->" + licenable.enAntiSpam.ToString(), Utility.logType.info);
                    // watch
                    if (!licenable.enWatchHostFile)
                    {
                        // disable dal lic
                        iniManagement.HIP_Enabled = "0";
                    }
                }
                // scaduta
                else
                {
                    // Watching is not stopped here; the loop stops it after it sees le set.
                    Utility.debugWrite("The license has expired...", Utility.logType.info);
                    le = true;
                    wasExpired = true;
                }
            }
            // non presente
            else
            {
                // Unreadable license data is treated like an expired license.
                Utility.debugWrite("Error reading license data, reinstall the application.", Utility.logType.info);
                le = true;
                wasExpired = true;
            }
        }
        /// <summary>
        /// Get license Data.
        /// </summary>
        /// <returns></returns>
        static int getLicenseData()
        {
            // machine guid
            Utility.debugWrite("Check MachineGUID...", Utility.logType.info);
            // Returns a three-way status from the same reads as checkLicense: 0 when readable and
            // not expired, 1 when expired, -1 when the data cannot be read; type and PID are not
            // checked and only the license record changes.
            if (!License.getMicrosoftCryptography(license))
            {
                // impossible to read MachineGUID  
                Utility.debugWrite(license.license_machine_guid, Utility.logType.error);
                license.license_machine_guid = "";
            }
            // Reading license
            Utility.debugWrite("Read WIN Registry License data...", Utility.logType.info);
            if (License.getLicenseData(license))
            {
                Utility.debugWrite("Read", Utility.logType.info);
                if (license.license_expired == "false")
                {
                    return (int)0;
                }
                // scaduta
                else
                {                    
                    return (int)1;
                }
            }
            // non presente
            Utility.debugWrite("Error in reading", Utility.logType.info);
            return (int)-1;
        }
        /// <summary>
        /// Check watching.
        /// </summary>
        static void checkWatching()
        {
            // Decides how watching starts from the live file and the encrypted backup. With no
            // usable backup, the live file becomes the new baseline; with a matching backup,
            // watching starts clean; with a differing backup, a change is already pending so the
            // first loop tick handles it.
            bool noban = true;
            bool go = true;
            // init is passed to startWatch, which copies it into hostChanged.
            changed init = changed.none;
            // read host
            if (!checkHost())
            {
                // When the hosts file is missing, nothing is backed up or watched; the client is
                // told and the caller gets no result.
                sendPipe(Pipe.pipeMsgFromService.HostFileNotFound.ToString());
                return;
            }
            if (!readHost())
            {
                sendPipe(Pipe.pipeMsgFromService.HostFileNotBeRead.ToString());
                return;
            }
            // check backup
            if (checkBackupHost() && readBackupHost())
            {
                // compare 
                if (!compareHost())
                {
                    // backup on the file
                    if (iniManagement.HIP_AllowWithWarning == "1" && licenable.enWatchHostFile)
                    {
                        // A differing backup marks a pending change both here and through init, so
                        // startWatch keeps it pending; the existing backup stays the reference for
                        // restoring.
                        hostChanged = (int)changed.Changed;
                        init = changed.Changed;
                        Utility.debugWrite("File changed", Utility.logType.info);
                        Utility.hostWrite("File changed", Utility.logType.info);
                        noban = false;
                        go = true;
                    }
                    else
                    {
                        hostChanged = (int)changed.Changed;
                        init = changed.Changed;
                        Utility.debugWrite("File changed", Utility.logType.info);
                        Utility.hostWrite("File changed", Utility.logType.info);
                        noban = false;
                        go = true;
                    }
                }
                else
                {
                    // Equal contents keep the existing backup, so it is not rewritten.
                    noban = false;
                }
            }
            // noban is still true only when the backup file is missing or could not be read or
            // decrypted, and the current file then replaces it. Example: on a first run there is
            // no backup, so the hosts file as read above becomes the baseline.
            if (noban)
            {
                // fa il backup di default
                backupHost();
            }
            // go is never cleared in this method, so every path that gets past the two reads
            // starts watching.
            if (go)
            {
                // start watching
                startWatch(init);
                return;
            }
        }
        /// <summary>
        /// Check host file.
        /// </summary>
        /// <returns></returns>
        static bool checkHost()
        {
            Utility.debugWrite("Check file Host...", Utility.logType.info);
            // The hosts path is the fixed literal C:\Windows\System32\drivers\etc\hosts, repeated
            // in every method that touches the file.
            if (File.Exists(@"C:\Windows\System32\drivers\etc\hosts"))
            {
                Utility.debugWrite("File Host exist", Utility.logType.info);
                return true;
            }
            // file host non trovato
            Utility.debugWrite(@"The Host file could not be found in the path: C:\Windows\System32\drivers\etc\hosts", Utility.logType.error);
            return false;
        }
        /// <summary>
        /// Lock host.
        /// </summary>
        static bool lockHost()
        {
            Utility.debugWrite("File Host lock...", Utility.logType.info);
            // A second lock while the handle is open returns true without opening another stream.
            if (hostLocked)
            {
                Utility.debugWrite("File already lock", Utility.logType.info);
                return true;
            }
            try
            {
                // Opening fails with an IOException if another handle holds the file in a
                // conflicting mode; once it is open, other processes can still read the file but
                // any open asking for write access fails.
                fileLock = new FileStream(@"C:\Windows\System32\drivers\etc\hosts", FileMode.Open, FileAccess.Write, FileShare.Read);
                Utility.debugWrite("File locked", Utility.logType.info);
                hostLocked = true;
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error:" + ex.Message, Utility.logType.error);
                Utility.debugWrite(@"Impossible lock the Host file: C:\Windows\System32\drivers\etc\hosts", Utility.logType.error);
                hostLocked = false;
                return false;
            }
        }
        /// <summary>
        /// UnLock host.
        /// </summary>
        static bool unLockHost()
        {
            Utility.debugWrite("File Host unlock...", Utility.logType.info);
            // Unlocking when not locked reports success, so callers can unlock unconditionally
            // before reading or writing.
            if (!hostLocked)
            {
                Utility.debugWrite("File already unlock", Utility.logType.info);
                return true;
            }
            try
            {
                // hostLocked ends false whether or not Close succeeds, so the next lockHost tries
                // to open a fresh handle.
                fileLock.Close();
                Utility.debugWrite("File unlocked", Utility.logType.info);
                hostLocked = false;
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error:" + ex.Message, Utility.logType.error);
                Utility.debugWrite(@"Impossible unlock the Host file: C:\Windows\System32\drivers\etc\hosts", Utility.logType.error);
                hostLocked = false;
                return false;
            }
        }
        /// <summary>
        /// Read host.
        /// </summary>
        /// <returns></returns>
        static bool readHost()
        {
            // Reads the live hosts file into hostFileArray and hostFile, briefly releasing the
            // service's own lock; on success and on failure it relocks unless editing is allowed
            // (HIP_AllowWithWarning exactly "1").
            hostFile = "";
            Utility.debugWrite("Read file Host..", Utility.logType.info);
            try
            {
                hostFileArray.Clear();
                // unlock file
                unLockHost();
                // The lock has to be released first: the reader opens with read sharing only,
                // which conflicts with the write handle held by lockHost.
                using (StreamReader sr = new StreamReader(@"C:\Windows\System32\drivers\etc\hosts"))
                {
                    string line;
                    // ReadLine strips CR and LF, so hostFileArray holds bare lines and hostFile is
                    // rebuilt with a newline before each line.
                    while ((line = sr.ReadLine()) != null)
                    {
                        hostFileArray.Add(line);
                        // build
                        hostFile += "\n" + line;
                    }
                }
                Utility.debugWrite("Reading completed", Utility.logType.info);
                // only if warning edit are disable.
                if (iniManagement.HIP_AllowWithWarning != "1")
                {
                    // Relocking here keeps the file protected after a read made while watching.
                    lockHost();
                }
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error:" + ex.Message, Utility.logType.error);
                Utility.debugWrite(@"The Host file could not be read in the path: C:\Windows\System32\drivers\etc\hosts", Utility.logType.error);
                // only if warning edit are disable.
                if (iniManagement.HIP_AllowWithWarning != "1")
                {
                    // The same relock runs after a failed read, so an exception does not leave the
                    // file writable when editing is not allowed.
                    lockHost();
                }
                return false;
            }
        }
        /// <summary>
        /// Check backup file host.
        /// </summary>
        /// <returns></returns>
        static bool checkBackupHost()
        {
            Utility.debugWrite("Check backup file Host...", Utility.logType.info);
            // This only checks that the file exists; the backup can still fail to decrypt later in
            // readBackupHost.
            if (File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" +"Obrevik\\bph.bin"))
            {
                Utility.debugWrite("Backup of File Host exist", Utility.logType.info);
                return true;
            }
            // file host non trovato
            Utility.debugWrite(@"The backup of Host file could not be found in the path: " + System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Obrevik\\bph.bin", Utility.logType.error);
            return false;
        }
        /// <summary>
        /// Read backup host.
        /// </summary>
        /// <returns></returns>
        static bool readBackupHost()
        {
            Utility.debugWrite("Read Backup Host...", Utility.logType.info);
            // Text and lines are cleared before reading, so after a failure they hold only what
            // was decrypted before the error, and the method returns false.
            hostBackupFile = "";
            try
            {
                hostBackupArray.Clear();
                using (StreamReader sr = new StreamReader(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Obrevik\\bph.bin"))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // decrypt string
                        var tmp_line = Utility.DecryptText(line, "<BACKUP_ENCRYPTION_KEY>");
                        // Each line is decrypted separately because backupHost encrypts line by
                        // line; an exception on any line ends the read through the catch.
                        hostBackupArray.Add(tmp_line);
                        // build
                        hostBackupFile += "\n" + tmp_line;
                    }
                }
                Utility.debugWrite("Reading backup completed", Utility.logType.info);
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error:" + ex.Message, Utility.logType.error);
                return false;
            }
        }
        /// <summary>
        /// Backup host file.
        /// </summary>
        static void backupHost()
        {
            Utility.debugWrite("Backup Host...", Utility.logType.info);
            Utility.hostWrite("Backup Host...", Utility.logType.info);
            try
            {
                // FileMode.Create replaces any earlier backup, and the content comes from
                // hostFileArray, so the new baseline is whatever readHost last read.
                using (FileStream file = new FileStream(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Obrevik\\bph.bin", FileMode.Create, FileAccess.Write))
                {
                    // Each plain line becomes one encrypted line, which readBackupHost reverses
                    // one line at a time.
                    var streamWriter = new StreamWriter(file);
                    foreach (var item in hostFileArray)
                    {
                        streamWriter.WriteLine(Utility.EncryptText(item, "<BACKUP_ENCRYPTION_KEY>"));
                    }                   
                    // close
                    streamWriter.Close();
                }
                Utility.debugWrite("Backuping host completed", Utility.logType.info);
                Utility.hostWrite("Backuping host completed", Utility.logType.info);
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error:" + ex.Message, Utility.logType.error);
                Utility.debugWrite("The Host file could not be backed up.", Utility.logType.error);
                Utility.hostWrite("Error:" + ex.Message, Utility.logType.error);
                Utility.hostWrite("The Host file could not be backed up.", Utility.logType.error);
                // A failed backup is reported to the client but does not stop the caller from
                // going on to watch.
                sendPipe(Pipe.pipeMsgFromService.HostFileNotBeBackedUp.ToString());
            }
        }
        /// <summary>
        /// Restore host file.
        /// </summary>
        static bool restoreHost()
        {
            Utility.debugWrite("Restore Host...", Utility.logType.info);
            Utility.hostWrite("Restore Host...", Utility.logType.info);
            // Restores only when a backup exists and decrypts; in any other case it returns false
            // without touching the hosts file.
            if (checkBackupHost() )
            {
                if (readBackupHost())
                {
                    try
                    {
                        // unlock file
                        unLockHost();
                        // The service's own lock is dropped before the overwrite because its
                        // handle shares only read access, so a second write open would fail. The
                        // file is left unlocked here, and relocking is up to the caller.
                        using (FileStream file = new FileStream(@"C:\Windows\System32\drivers\etc\hosts", FileMode.Create, FileAccess.Write))
                        {
                            var streamWriter = new StreamWriter(file);
                            foreach (var item in hostBackupArray)
                            {
                                // WriteLine ends every line with Environment.NewLine, so the
                                // restored file uses CRLF and ends with a line break whatever the
                                // original used.
                                streamWriter.WriteLine(item);
                            }                            
                            // close
                            streamWriter.Close();
                        }
                        Utility.debugWrite("Restoration completed", Utility.logType.info);
                        Utility.hostWrite("Restoration completed", Utility.logType.info);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Utility.debugWrite("Error:" + ex.Message, Utility.logType.error);
                        Utility.debugWrite("The Host file could not be restored.", Utility.logType.error);
                        Utility.hostWrite("Error:" + ex.Message, Utility.logType.error);
                        Utility.hostWrite("The Host file could not be restored.", Utility.logType.error);
                    }
                }
            }
            // false covers a missing backup, an unreadable backup and a failed write alike.
            return false;
        }
        /// <summary>
        /// Compare host file with back up file.
        /// </summary>
        /// <returns></returns>
        static bool compareHost()
        {
            // check host file a partire dal backup
            if (Object.Equals(hostBackupFile, hostFile))
            {
                // Object.Equals on two strings defers to string equality, an ordinal comparison of
                // the joined texts, so changes in content, order or line count are caught but not
                // ones only in line endings or a final line break.
                Utility.debugWrite("The host file has not been changed since the last backup, watching is run.", Utility.logType.info);
                return true;
            }
            Utility.debugWrite("The Host file has been changed since the last backup, watching is stopped.", Utility.logType.info);
            return false;
        }
        /// <summary>
        /// Stop watch.
        /// </summary>
        static void stopWatch()
        {
            Utility.debugWrite("Stop Watch...", Utility.logType.info);
            // When no watcher is active, nothing is disposed or unlocked.
            if (!watchHostFile)
            {
                Utility.debugWrite("Watch already stopped", Utility.logType.info);
                return;
            }
            // set          
            watchHostFile = false;
            // The watcher is disposed here, and startWatch always builds a new one.
            m_Watcher.EnableRaisingEvents = false;
            m_Watcher.Dispose();
            // Stopping the watch also drops the file lock, so a stopped watch leaves the hosts
            // file writable even when editing is not allowed.
            unLockHost();
            Utility.debugWrite(String.Format("Watch file in pause"), Utility.logType.info);
        }
        /// <summary>
        /// Start watch.
        /// </summary>
        /// <param name="init">inizialize the hostchange</param>
        static void startWatch(changed init)
        {
            Utility.debugWrite("Start watch...", Utility.logType.info);
            // With a watcher already running, init is ignored and hostChanged is left as it is.
            if (watchHostFile)
            {
                Utility.debugWrite("Watch already start", Utility.logType.info);
                return;
            }
            // set          
            watchHostFile = true;
            // hostChanged is set from init before events are enabled, so a pending change passed
            // from checkWatching survives, while changed.none clears any stale kind.
            hostChanged = (int)init;
            m_Watcher = new FileSystemWatcher();
            // Filter becomes the part after the last backslash, the name hosts.
            m_Watcher.Filter = @"C:\Windows\System32\drivers\etc\hosts".Substring(@"C:\Windows\System32\drivers\etc\hosts".LastIndexOf(Path.DirectorySeparatorChar) + 1);
            // Path keeps what comes before that name: 37 characters minus 5 leaves
            // C:\Windows\System32\drivers\etc\ with its trailing separator.
            m_Watcher.Path = @"C:\Windows\System32\drivers\etc\hosts".Substring(0, @"C:\Windows\System32\drivers\etc\hosts".Length - m_Watcher.Filter.Length);
            // LastAccess is among the filters, so access-time updates can raise Changed too; the
            // loop's content comparison then treats such events as date only.
            m_Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
            // Only Changed, Deleted and Renamed are subscribed; the handlers run on thread-pool
            // threads and just record the first event kind for the loop to act on.
            m_Watcher.Changed += new FileSystemEventHandler(OnChanged);
            m_Watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            m_Watcher.Renamed += new RenamedEventHandler(OnRenamed);
            m_Watcher.EnableRaisingEvents = true;
            Utility.debugWrite(String.Format("Start watch file {0}", @"C:\Windows\System32\drivers\etc\hosts", iniManagement.HIP_LoopDelay), Utility.logType.info);
            // Read delay time from registry
            setLoopTimer();
            // only if warning edit are disable.
            if (iniManagement.HIP_AllowWithWarning != "1")
            {
                // Locking comes last, once the watcher is running.
                lockHost();
            }
        }
        /// <summary>
        /// Watch delete.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">file event</param>
        static void OnDeleted(object sender, FileSystemEventArgs e)
        {
            // Only the first event after a reset is kept. Later events of any kind, such as the
            // several Changed events one save can raise, are dropped until the loop sets
            // hostChanged back to none.
            if (hostChanged == (int)changed.none)
            {
                hostChanged = (int)changed.Deleted;
                Utility.debugWrite("File deleted", Utility.logType.info);
                Utility.hostWrite("File deleted", Utility.logType.info);
            }
        }
        /// <summary>
        /// Watch change.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">file event</param>
        static void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (hostChanged == (int)changed.none)
            {   
                // Only the kind is recorded; the loop rereads and compares the file to tell a
                // content change from a timestamp-only event.
                hostChanged = (int)changed.Changed;
                Utility.debugWrite("File changed", Utility.logType.info);
                Utility.hostWrite("File changed", Utility.logType.info);                
            }
        }
        /// <summary>
        /// Watch rename.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">file event</param>
        static void OnRenamed(object sender, RenamedEventArgs e)
        {
            if (hostChanged == (int)changed.none)
            {
                // e.FullPath is the new full path of the renamed entry.
                hostChanged = (int)changed.Renamed;
                Utility.debugWrite("File renamed:" + e.FullPath, Utility.logType.info);
                Utility.hostWrite("File renamed:" + e.FullPath, Utility.logType.info);
            }
        }
        /// <summary>
        /// Start loop timer, each timer elapsed.
        /// </summary>
        /// <param name="source">source.</param>
        /// <param name="e">elapsed.</param>
        static void loopTimerCallback(Object source, ElapsedEventArgs e)
        {
            // Ticks are skipped while a client command is handled, so pipe commands and loop work
            // do not interleave on the shared state.
            if (receivingPipe)
            {
                return;
            }
            // TryEnter does not wait: if the previous tick still holds the lock, this tick returns
            // without doing anything, so slow work does not pile up callbacks.
            if (Monitor.TryEnter(syncObject))
            {
                try
                {
                    // The counter advances only on ticks that get the lock.
                    nCheckLicenseDelayCounter += 1;
                    // check license
                    if (nCheckLicenseDelayCounter > nCheckLicenseDelay)
                    {
                        // reset counter 
                        nCheckLicenseDelayCounter = 0;
                        // check license
                        checkLicense();
                        // When the periodic check fails while watching, the client is told and
                        // watching stops, which also unlocks the hosts file; with watching already
                        // off, nothing is sent.
                        if (le)
                        {
                            // license scaduta
                            if (watchHostFile)
                            {
                                Utility.debugWrite("Send  license refresh", Utility.logType.info);
                                sendPipe(Pipe.pipeMsgFromService.RefreshLicense.ToString());
                                // stop watch   
                                Utility.debugWrite("License expired, stop watching...", Utility.logType.info);
                                stopWatch();
                            }
                        }
                        else
                        {
                            Utility.debugWrite("Valid", Utility.logType.info);
                            // After a failing check, a valid one restarts watching once, provided
                            // hosts protection is enabled and no watcher is running; checkWatching
                            // redoes the backup comparison.
                            if (iniManagement.HIP_Enabled == "1" && !watchHostFile && wasExpired)
                            {
                                Utility.debugWrite("Send  license refresh", Utility.logType.info);
                                sendPipe(Pipe.pipeMsgFromService.RefreshLicense.ToString());
                                // check host file
                                Utility.debugWrite("New license and run watch", Utility.logType.info);
                                checkWatching();
                                // Cleared even if checkWatching returned early because the hosts
                                // file was missing or unreadable, so that case is not retried on
                                // later checks.
                                wasExpired = false;
                            }
                        }
                    }
                    // camera
                    if (USB_Camera.getCameraStatus() == (int)USB_Camera.cameraStatus.Enable && iniManagement.DC_CAMERA_DISABLE == "1" && licenable.enWatchWEBcam && Utility.IsWindows10() )
                    {
                        // camera change
                        if (cameraChanged == (int)USB_Camera.cameraStatus.Disable)
                        {
                            // Example: with the setting on, the license flag set and Windows 10,
                            // an enabled camera met while cameraChanged is Disable gets a disable
                            // attempt and one client notice, whether setCamera succeeds or not.
                            // cameraChanged then stays Enable until a tick fails the condition,
                            // which re-arms it.
                            Utility.debugWrite("Camera status is changed...", Utility.logType.info);
                            cameraChanged = (int)USB_Camera.cameraStatus.Enable;
                            // disable camera
                            Utility.debugWrite("Try disable Camera...", Utility.logType.info);
                            if (USB_Camera.setCamera(false))
                            {
                                Utility.debugWrite("The Cameras are disable", Utility.logType.info);
                            }
                            else
                            {
                                Utility.debugWrite("Disable Camera error", Utility.logType.info);
                            }
                            // send
                            sendPipe(Pipe.pipeMsgFromService.DCUSBCameraChangedToEnabled.ToString());
                        }
                    }
                    else
                    {
                        // Any tick where the enabled-camera condition fails re-arms camera
                        // handling.
                        cameraChanged = (int)USB_Camera.cameraStatus.Disable;
                    }
                    // usb disk
                    // multifunction usb storage readout
                    USB_Storage.getUSBSTOR();
                    // The condition reads USB_Storage.USBSTORValue as refreshed by getUSBSTOR just
                    // above; enforcement runs only with DC_USB_DRIVER_DISABLE at "1" and the
                    // license flag set.
                    if (USB_Storage.USBSTORValue == (int)USB_Storage.USBSTORStatus.UsbEnabled && iniManagement.DC_USB_DRIVER_DISABLE == "1" && licenable.enWatchUDBDrive )
                    {
                        // usb disk change
                        if (usbDriveChanged == (int)USB_Storage.USBSTORStatus.UsbEnabled)
                        {
                            Utility.debugWrite("USB Disk status is changed...", Utility.logType.info);
                            // Handled once per enabled period: the flag moves to UsbDisabled even
                            // when lockUSB fails, and the client is notified either way.
                            usbDriveChanged = (int)USB_Storage.USBSTORStatus.UsbDisabled;
                            // disable usb Disk
                            Utility.debugWrite("Try lock USB Disk...", Utility.logType.info);
                            if (USB_Storage.lockUSB(true))
                            {
                                Utility.debugWrite("The USB disk are locked", Utility.logType.info);
                            }
                            else
                            {
                                Utility.debugWrite("Lock USB disk error", Utility.logType.info);
                            }
                            // send
                            sendPipe(Pipe.pipeMsgFromService.DCUSBDiskChangedToEnabled.ToString());
                        }
                    }
                    else
                    {
                        // Any tick that fails the condition re-arms USB handling.
                        usbDriveChanged = (int)USB_Storage.USBSTORStatus.UsbEnabled;
                    }
                    // file host
                    // start file watching
                    if (hostChanged != (int)changed.none && watchHostFile && licenable.enWatchHostFile)
                    {
                        // Hosts events are acted on only while watching and licensed; a kind
                        // recorded otherwise waits in hostChanged until both hold or startWatch
                        // resets it.
                        Utility.debugWrite("Discriminates..." + hostChanged.ToString() + " " + watchHostFile.ToString() + " " + licenable.enWatchHostFile.ToString(), Utility.logType.info);
                        switch (hostChanged)
                        {
                            // deleted
                            case (int)changed.Deleted:
                                Utility.debugWrite("Deleted", Utility.logType.info);
                                // With editing allowed, a deletion only stops watching and
                                // notifies the client; otherwise the file is restored from the
                                // backup and watching restarts clean, which relocks it.
                                if (iniManagement.HIP_AllowWithWarning == "1")
                                {
                                    // stop watch
                                    stopWatch();
                                    // send notification
                                    sendPipe(Pipe.pipeMsgFromService.HostFileDeleted.ToString());
                                }
                                else
                                {
                                    // stop watch
                                    stopWatch();
                                    // restore host                            
                                    if (!restoreHost())
                                    {
                                        // send notification
                                        sendPipe(Pipe.pipeMsgFromService.HostFileNotBeRestored.ToString());
                                    }
                                    else
                                    {
                                        // send notification
                                        sendPipe(Pipe.pipeMsgFromService.HostFileRestored.ToString());
                                    }
                                    // watch start again with actions
                                    startWatch(changed.none);
                                }
                                break;
                            // changed
                            case (int)changed.Changed:
                                Utility.debugWrite("Changed", Utility.logType.info);
                                // With editing allowed, a real content change stops watching and
                                // leaves the edited file for the client to accept (DoAccept) or
                                // restore (DoRestore); a timestamp-only event is just logged.
                                if (iniManagement.HIP_AllowWithWarning == "1")
                                {
                                    // readHost refreshes hostFile from disk before the comparison,
                                    // while hostBackupFile is whatever was last read from the
                                    // backup.
                                    readHost();
                                    // read & compare
                                    if (!compareHost())
                                    {
                                        // stop watch
                                        stopWatch();
                                        // send notification
                                        sendPipe(Pipe.pipeMsgFromService.HostFileChanged.ToString());
                                    }
                                    else
                                    {
                                        Utility.debugWrite("Just date, not content", Utility.logType.info);
                                    }
                                }
                                else
                                {
                                    // never happend
                                    readHost();
                                    // read & compare
                                    if (!compareHost())
                                    {
                                        // stop watch
                                        stopWatch();
                                        // restore host                            
                                        if (!restoreHost())
                                        {
                                            // send notification
                                            sendPipe(Pipe.pipeMsgFromService.HostFileNotBeRestored.ToString());
                                        }
                                        else
                                        {
                                            // send notification
                                            sendPipe(Pipe.pipeMsgFromService.HostFileRestored.ToString());
                                        }
                                        // watch start again with actions
                                        startWatch(changed.none);
                                    }
                                    else
                                    {
                                        Utility.debugWrite("Just date, not content", Utility.logType.info);
                                    }
                                }
                                break;
                            // renamed
                            case (int)changed.Renamed:
                                Utility.debugWrite("Renamed", Utility.logType.info);
                                // Unlike the other locked branches, this one restores without
                                // calling stopWatch, so startWatch below finds watchHostFile true
                                // and returns, keeping the current watcher and leaving hostChanged
                                // to the reset further down.
                                if (iniManagement.HIP_AllowWithWarning == "1")
                                {
                                    // stop watch
                                    stopWatch();
                                    // send 
                                    sendPipe(Pipe.pipeMsgFromService.HostFileRenamed.ToString());
                                }
                                else
                                {
                                    // restore host                            
                                    if (!restoreHost())
                                    {
                                        // send notification
                                        sendPipe(Pipe.pipeMsgFromService.HostFileNotBeRestored.ToString());
                                    }
                                    else
                                    {
                                        // send notification
                                        sendPipe(Pipe.pipeMsgFromService.HostFileRestored.ToString());
                                    }
                                    // watch start again with actions
                                    startWatch(changed.none);
                                }
                                break;
                        }
                        // Reset after handling so the watcher handlers can record the next event;
                        // for branches that stopped watching, the next startWatch clears it again.
                        hostChanged = (int)changed.none;
                    }
                }
                finally
                {
                    // Released in finally so an exception from any step cannot lock out later
                    // ticks.
                    Monitor.Exit(syncObject);
                }
            }
        }
        /// <summary>
        /// Check if a process are running.
        /// </summary>
        /// <param name="process">process name.</param>
        /// <returns></returns>
        static bool checkClientRun(string process)
        {
            try
            {
                Utility.debugWrite("Check process running: " + process, Utility.logType.info);
                // GetProcessesByName takes the name without the .exe extension and looks at all
                // local processes; any exception counts as not running.
                if (System.Diagnostics.Process.GetProcessesByName(process).Length == 0)
                {
                    Utility.debugWrite("Process not run: " + process, Utility.logType.info);
                    return false;
                }
                Utility.debugWrite("Process run: " + process, Utility.logType.info);
                return true;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error (ccr):" + ex.Message, Utility.logType.error);
                return false;
            }
        }
        /// <summary>
        /// Send a pipe message.
        /// </summary>
        /// <param name="msg">message to send</param>
        static void sendPipe(string msg)
        {
            Utility.debugWrite("Prepare to send Pipe:"  + msg, Utility.logType.info);
            // check client run
            if (!checkClientRun("ObrevikSecurityAdvancedPack"))
            {                             
                // When the client is not running it is launched first; if the launch fails, the
                // message is dropped and only logged.
                if (!startClient())
                {
                    Utility.debugWrite("Impossibile to send Pipe", Utility.logType.error);
                    return;
                }                    
                Utility.debugWrite("Send Pipe: " + msg, Utility.logType.info);
                // A freshly started client gets a single send attempt.
                _pipeClient = new PipeInvio();
                // check error and try again
                if (!_pipeClient.Send(msg, "Obrevik_Client_Security_Suite", 1000))
                {
                    // A failed send ends the whole service process through stopPipe, so code after
                    // this sendPipe call in the caller never runs.
                    stopPipe();
                }
            }
            else
            {
                Utility.debugWrite("Send Pipe: " + msg, Utility.logType.info);
                // When the client is already running the message is sent twice and only the second
                // result counts, so the client can receive the same message twice.
                _pipeClient = new PipeInvio();
                // first resend for the blocked ACL
                _pipeClient.Send(msg, "Obrevik_Client_Security_Suite", 1000);
                // check error and try again
                if (!_pipeClient.Send(msg, "Obrevik_Client_Security_Suite", 1000))
                {
                    stopPipe();
                }
            }
        }
        /// <summary>
        /// Start interface.
        /// </summary>
        static bool startClient()
        {
            bool r = false;
            // App silent on startup
            try
            {
                Utility.debugWrite("Start application: " + AppDomain.CurrentDomain.BaseDirectory +"ObrevikSecurityAdvancedPack.exe", Utility.logType.info);
                ApplicationLoader.PROCESS_INFORMATION procInfo;
                // The client is started from the service's own base directory with the argument
                // silent; the returned flag is the only success signal, and an exception also
                // yields false.
                r = ApplicationLoader.StartProcessAndBypassUAC(AppDomain.CurrentDomain.BaseDirectory +"ObrevikSecurityAdvancedPack.exe silent", out procInfo);
                return r;
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error launch Client" + ex.Message, Utility.logType.error);
            }
            return r;
        }
        /// <summary>
        /// Parsing pipe messages.
        /// </summary>
        /// <param name="msg">msg</param>
        static void parsingPipe(Pipe.pipeMsgFromClient msg)
        {
            // Dispatches one client command whose name the caller has already matched against
            // pipeMsgFromClient; values not listed fall through and do nothing.
            switch (msg)
            {
                // nothing
                case  Pipe.pipeMsgFromClient.DoDummy:
                    // DoDummy, DoProtect and DoUnProtect only log.
                    Utility.debugWrite("Receive dummy", Utility.logType.info);
                    break;
                // protect
                case  Pipe.pipeMsgFromClient.DoProtect:
                    Utility.debugWrite("Receive protect", Utility.logType.info);
                    break;
                // unprotect
                case Pipe.pipeMsgFromClient.DoUnProtect:
                    Utility.debugWrite("Receive unprotect", Utility.logType.info);
                    break;
                // stop                
                case Pipe.pipeMsgFromClient.DoStop:
                    Utility.debugWrite("Receive stop Service", Utility.logType.info);
                    // The name must match the ServiceName set in InitializeComponent; the stop
                    // request goes through the service control manager, which then calls OnStop.
                    ServiceController mServiceController = new ServiceController("SolbeRia");
                    mServiceController.Stop();
                    break;

                // accept
                case Pipe.pipeMsgFromClient.DoAccept:
                    // Accepting a change makes the current file the new baseline: it is reread,
                    // backed up and watched from a clean state, with the lock reapplied when
                    // editing is not allowed.
                    Utility.debugWrite("Receive accept from User", Utility.logType.info);
                    // leggi host file
                    readHost();
                    // backup host file
                    backupHost();
                    // inizia il watch
                    startWatch(changed.none);
                    break;
                // restore
                case Pipe.pipeMsgFromClient.DoRestore:
                    // Watching is started after the restore attempt whether or not the restore
                    // succeeded.
                    Utility.debugWrite("Receive restore from User", Utility.logType.info);
                    if (!restoreHost())
                    {                        
                        // send notification
                        sendPipe(Pipe.pipeMsgFromService.HostFileNotBeRestored.ToString());
                    }
                    else
                    {
                        // send notification
                        sendPipe(Pipe.pipeMsgFromService.HostFileRestored.ToString());
                    }
                    // avvia watch
                    startWatch(changed.none);
                    break;
                // watching
                case Pipe.pipeMsgFromClient.DoWatching:
                    Utility.debugWrite("Receive run watching", Utility.logType.info);
                    // Enabling is saved before watching starts; unlike checkWatching, this path
                    // does not compare the file with the backup first.
                    iniManagement.HIP_Enabled = "1";
                    // save ini
                    saveINI();
                    // start Watching
                    startWatch(changed.none);
                    break;
                // Doallow
                case Pipe.pipeMsgFromClient.DoAllowEdit:
                    Utility.debugWrite("Receive Allow edit", Utility.logType.info);
                    // Allowing edits only unlocks the file; watching keeps running and later
                    // events get notify-only handling.
                    iniManagement.HIP_AllowWithWarning = "1";
                    // save ini
                    saveINI();
                    // unlock host
                    unLockHost();
                    break;
                // donoallow
                case Pipe.pipeMsgFromClient.DoNoEdit:
                    Utility.debugWrite("Receive not edit", Utility.logType.info);
                    // Disallowing edits locks the file at once, even when watching is off.
                    iniManagement.HIP_AllowWithWarning = "0";
                    // save ini
                    saveINI();
                    // lock host
                    lockHost();
                    break;
                // update registry
                case Pipe.pipeMsgFromClient.DoUpdateRegistry:
                    // Reloads settings, applying and saving defaults if loading fails, then brings
                    // lock and watch state in line: unlocked when edits are allowed, else locked;
                    // watching when enabled, else stopped.
                    Utility.debugWrite("Receive refresh registry", Utility.logType.info);
                    Utility.debugWrite("Load registry...", Utility.logType.info);
                    // ini
                    if (!IniManagement.getData(iniManagement))
                    {
                        Utility.debugWrite("Error in load registry", Utility.logType.info);
                        setDefault();
                    }
                    else
                    {
                        Utility.debugWrite("Loaded", Utility.logType.info);
                    }
                    // allow with warning 
                    // unlock file and lock file
                    if (iniManagement.HIP_AllowWithWarning == "1")
                    {
                        Utility.debugWrite("Unlock file...", Utility.logType.info);
                        unLockHost();
                    }
                    else
                    {
                        Utility.debugWrite("Lock file...", Utility.logType.info);
                        lockHost();
                    }
                    // enable
                    if (iniManagement.HIP_Enabled == "1")
                    {
                        // start watch
                        Utility.debugWrite("Start watch...", Utility.logType.info);
                        startWatch(changed.none);
                    }
                    else
                    {
                        // stop watch
                        Utility.debugWrite("Stop watch", Utility.logType.info);
                        // When a watcher was running, stopWatch also unlocks the file, releasing
                        // any lock applied just above.
                        stopWatch();
                    }
                    break;
                // lock usb
                case Pipe.pipeMsgFromClient.DoUSBDriveLock:
                    Utility.debugWrite("Receive lock USB disk...", Utility.logType.info);
                    // disable usbdisk
                    if (USB_Storage.lockUSB(true))
                    {
                        // Settings change and are saved only after the device call succeeds, so a
                        // failed lock leaves DC_USB_DRIVER_DISABLE unchanged and sends no client
                        // notice.
                        Utility.debugWrite("The USB disk are locked", Utility.logType.info);
                        // update ini
                        iniManagement.DC_USB_DRIVER_DISABLE = "1";
                        saveINI();
                        // send to mypopup
                        sendPipe(Pipe.pipeMsgFromService.DCUSBDiskChanged.ToString());
                    }
                    else
                    {
                        Utility.debugWrite("Lock USB disk error", Utility.logType.info);
                    }
                    break;
                // unlock usb
                case Pipe.pipeMsgFromClient.DoUSBDriveUnLock:
                    Utility.debugWrite("Receive unlock USB disk...", Utility.logType.info);
                    // enable usbdisk
                    if (USB_Storage.lockUSB(false))
                    {
                        Utility.debugWrite("The USB disk are unlocked", Utility.logType.info);
                        // update ini
                        iniManagement.DC_USB_DRIVER_DISABLE = "0";
                        saveINI();
                        // send to mypopup
                        sendPipe(Pipe.pipeMsgFromService.DCUSBDiskChanged.ToString());
                    }
                    else
                    {
                        Utility.debugWrite("Unlock USB disk error", Utility.logType.info);
                    }
                    break;
                // disable camera
                case Pipe.pipeMsgFromClient.DoUSBCameraDisable:
                    Utility.debugWrite("Receive disable Camera...", Utility.logType.info);
                    // disable camera
                    if (USB_Camera.setCamera(false))
                    {
                        // Camera commands follow the same pattern: the setting changes and the
                        // client is notified only when setCamera succeeds.
                        Utility.debugWrite("The Cameras are disable", Utility.logType.info);
                        // update ini
                        iniManagement.DC_CAMERA_DISABLE = "1";
                        saveINI();
                        // send to mypopup
                        sendPipe(Pipe.pipeMsgFromService.DCUSBCameraChanged.ToString()); ;
                    }
                    else
                    {
                        Utility.debugWrite("Disable Camera error", Utility.logType.info);
                    }
                    break;
                // enable camera
                case Pipe.pipeMsgFromClient.DoUSBCameraEnable:
                    Utility.debugWrite("Receive enable Camera...", Utility.logType.info);
                    // enable camera
                    if (USB_Camera.setCamera(true))
                    {
                        Utility.debugWrite("The Cameras are enabled", Utility.logType.info);
                        // update ini
                        iniManagement.DC_CAMERA_DISABLE = "0";
                        saveINI();
                        // send to mypopup
                        sendPipe(Pipe.pipeMsgFromService.DCUSBCameraChanged.ToString());
                    }
                    else
                    {
                        Utility.debugWrite("Enable Camera error", Utility.logType.info);
                    }
                    break;
                case Pipe.pipeMsgFromClient.DoNoWatchDriveLock:
                    // Clears a feature flag in memory only, which stops the loop from re-locking
                    // USB storage; nothing is saved, and checkLicense passes licenable to
                    // License.setLicense again after each successful check.
                    licenable.enWatchUDBDrive = false;
                    break;
                case Pipe.pipeMsgFromClient.DoNoWatchCameraDisable:
                    // Same in-memory switch-off for camera enforcement.
                    licenable.enWatchWEBcam = false;
                    break;
                // no watching
                case Pipe.pipeMsgFromClient.DoNoWatching:
                    Utility.debugWrite("Receive stop watching", Utility.logType.info);
                    // Disabling is saved, then watching stops, which also releases the lock when a
                    // watcher was running.
                    iniManagement.HIP_Enabled = "0";
                    // save ini
                    saveINI();
                    // stop watchng
                    stopWatch();
                    break;
            }
        }
        /// <summary>
        /// Pipe Server message handler.
        /// </summary>
        /// <param name="message">message</param>
        static void pipesMessageHandler(string message)
        {
            // NUL characters are removed so a message padded with them still matches an enum name;
            // Enum.IsDefined with a string matches names exactly and case-sensitively, so numeric
            // strings or other spellings are rejected.
            string tmp_msg = message.Replace("\0", string.Empty);
            // Set before dispatch so loop ticks stay out while the command runs; every exception
            // is caught below, so the flag is cleared afterwards unless stopPipe ends the process.
            receivingPipe = true;
            try
            {
                Utility.debugWrite("Receive:" + tmp_msg, Utility.logType.info);
                // check if exist
                if ( Enum.IsDefined(typeof(Pipe.pipeMsgFromClient), tmp_msg))
                {
                    // parsing
                    parsingPipe((Pipe.pipeMsgFromClient)Enum.Parse(typeof(Pipe.pipeMsgFromClient), tmp_msg));
                }
                else
                {
                    Utility.debugWrite("Message not expected.", Utility.logType.error);
                }                
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error (pmh):" + ex.Message, Utility.logType.error);
            }
            receivingPipe = false;
        }

        #region Component Designer generated code
        /// <summary>
        /// Necessario per la progettazione.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">se gestito true, indica che è necessario eliminare le risorse gestite; in caso contrario, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when disposing is true, then lets ServiceBase
            // release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto di questo metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "SolbeRia";
        }
        #endregion
    }
}
