using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obrevik.Localization;

namespace Obrevik
{
    /// <summary>
    /// The client's window: the Privacy cleaner, the Host Intrusion Prevention and Device Control
    /// settings that the service applies, and the service's notices in the status line.
    /// </summary>
    public class frmMain : Form
    {
        const string SERVICE_PIPE = "Obrevik_Service_Security_Suite";
        const string CLIENT_PIPE = "Obrevik_Client_Security_Suite";

        private Privacy privacy = new Privacy();
        private PipeRicezione pipeServer;
        /// <summary>
        /// Set by the Stop pass event or by the stop check after an item; it picks the final status
        /// text.
        /// </summary>
        private bool cleaningStopped;
        /// <summary>
        /// While true, setting_CheckedChanged sends nothing, so a loaded setting is not echoed back
        /// to the service.
        /// </summary>
        private bool loadingSettings;

        public frmMain(string[] args)
        {
            InitializeComponent();
            privacy.PassInfoEvent += new PrvInfoEventHandler(privacy_PassInfoEvent);
            // started by the service
            if (Array.IndexOf(args, Settings.RUNFROMSERVICE) >= 0)
            {
                // Started by the service, the window stays minimized until askHostFile needs the
                // user.
                WindowState = FormWindowState.Minimized;
            }
            // This runs before Load, so the checkboxes show the registry state before the pipe
            // listens.
            loadSettings();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            pipeServer = new PipeRicezione();
            pipeServer.PipeMessage += new DelegateMessage(pipeServer_PipeMessage);
            try
            {
                // If listening fails, the window still runs but gets no notices from the service.
                pipeServer.Listen(CLIENT_PIPE);
            }
            catch (Exception ex)
            {
                Utility.debugWrite("Error listening:" + ex.Message, Utility.logType.error);
            }
        }

        #region Privacy
        private void btnStartCleaning_Click(object sender, EventArgs e)
        {
            List<clearSystem> items = new List<clearSystem>();
            foreach (KeyValuePair<clearSystem, CheckBox> item in privacyItems)
            {
                if (item.Value.Checked)
                {
                    items.Add(item.Key);
                }
            }
            if (items.Count == 0)
            {
                lblStatus.Text = LocalizedText.Youhavetoselectinordertostartthe;
                return;
            }
            // Only an explicit Yes keeps the recycle bin. If it was the only item, startCleaning
            // still runs and reports completed.
            if (items.Contains(clearSystem.RecycleBin) && MessageBox.Show(LocalizedText.Areyousuretodeleteallitemsinrecyclebin, Settings.OBREVIK_CLIENT, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                items.Remove(clearSystem.RecycleBin);
            }
            startCleaning(items);
        }

        /// <summary>
        /// Runs Privacy for each item in order on the UI thread; Privacy pumps the messages meanwhile.
        /// </summary>
        internal void startCleaning(List<clearSystem> items)
        {
            btnStartCleaning.Enabled = false;
            cleaningStopped = false;
            privacy.privacyStatus = prvStatus.running;
            foreach (clearSystem item in items)
            {
                // Runs on the UI thread. A stop is only seen between items, once the current
                // myPrivacy returns.
                privacy.myPrivacy(item);
                if (cleaningStopped || privacy.privacyStatus == prvStatus.pendingStop)
                {
                    cleaningStopped = true;
                    break;
                }
            }
            lblStatus.Text = cleaningStopped ? LocalizedText.Operationstopped : LocalizedText.Operationcompleted;
            // Reset to stop, so a Stop click after this does not carry into the next run.
            privacy.privacyStatus = prvStatus.stop;
            btnStartCleaning.Enabled = true;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Only flags the stop; startCleaning checks it after the current item.
            privacy.privacyStatus = prvStatus.pendingStop;
        }

        private void privacy_PassInfoEvent(PrvInfoEventArgs e)
        {
            if (e.CurrentPass == clearSystem.Stop)
            {
                cleaningStopped = true;
                return;
            }
            // Any pass other than Stop must be a key of privacyItems, or the lookup throws.
            lblStatus.Text = LocalizedText.Cleaning + " " + privacyItems[e.CurrentPass].Text;
        }
        #endregion

        #region Service
        /// <summary>
        /// On the pipe's thread: hands the notice to the UI thread and returns at once.
        /// </summary>
        private void pipeServer_PipeMessage(string message)
        {
            // BeginInvoke needs the window handle. Listening only starts in Load, when the handle
            // exists.
            BeginInvoke(new DelegateMessage(showNotice), message);
        }

        private void showNotice(string message)
        {
            Pipe.pipeMsgFromService notice;
            Utility.debugWrite("Receive:" + message, Utility.logType.info);
            // NUL characters are stripped before parsing; messages that are not a name of the enum
            // are ignored.
            if (!Enum.TryParse(message.Replace("\0", string.Empty), out notice))
            {
                return;
            }
            switch (notice)
            {
                case Pipe.pipeMsgFromService.HostFileChanged:
                    askHostFile(LocalizedText.TheWindowsHostfilehasbeenchangedHowToproceed);
                    break;
                case Pipe.pipeMsgFromService.HostFileDeleted:
                    askHostFile(LocalizedText.TheWindowsHostfilehasbeendeletedHowToProceed);
                    break;
                case Pipe.pipeMsgFromService.HostFileRestored:
                    lblStatus.Text = LocalizedText.TheWindowsHOSTfilehasbeenrestored;
                    break;
                case Pipe.pipeMsgFromService.HostFileNotBeRestored:
                    lblStatus.Text = LocalizedText.TheWindowsHOSTfilecouldnotberestored;
                    break;
                case Pipe.pipeMsgFromService.HostFileNotFound:
                    lblStatus.Text = LocalizedText.TheWindowsHostfilecouldnotbefoundinthepath;
                    break;
                case Pipe.pipeMsgFromService.HostFileNotBeRead:
                    lblStatus.Text = LocalizedText.TheWindowsHostfilecouldnotbereadinthepath;
                    break;
                case Pipe.pipeMsgFromService.HostFileNotBeBackedUp:
                    lblStatus.Text = LocalizedText.TheWindowsHostfilecouldnotbebackedup;
                    break;
                case Pipe.pipeMsgFromService.HostFileRenamed:
                    lblStatus.Text = LocalizedText.TheWindowsHostfilehasbeenrenamed;
                    break;
                case Pipe.pipeMsgFromService.DCUSBDiskChangedToEnabled:
                    lblStatus.Text = LocalizedText.TheUSBDiskdisablehasbeenrestored;
                    break;
                case Pipe.pipeMsgFromService.DCUSBCameraChangedToEnabled:
                    lblStatus.Text = LocalizedText.TheWEBCAMdisablehasbeenrestored;
                    break;
                case Pipe.pipeMsgFromService.DCUSBDiskChanged:
                case Pipe.pipeMsgFromService.DCUSBCameraChanged:
                    // Reloading under loadingSettings shows the service's change without sending
                    // it back.
                    loadSettings();
                    break;
                case Pipe.pipeMsgFromService.RefreshLicense:
                    License license = new License();
                    // license_expired is the string "true" or "false" set by getLicenseData.
                    if (!License.getLicenseData(license))
                    {
                        lblStatus.Text = LocalizedText.ReadLicenseErrorReinstall;
                    }
                    else if (license.license_expired == "true")
                    {
                        lblStatus.Text = LocalizedText.LicenseHasExpired;
                    }
                    else
                    {
                        lblStatus.Text = LocalizedText.Valid;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the hosts-file question in the window; its buttons answer the service.
        /// </summary>
        private void askHostFile(string question)
        {
            lblHostFile.Text = question;
            pnlHostFile.Visible = true;
            // The service may have started the window minimized; the question has to be seen to be
            // answered.
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            Activate();
        }

        private void btnAccept_Click(object sender, EventArgs e)
        {
            // The panel hides before sending, so a failed send leaves no question on screen; only
            // the status line reports it.
            pnlHostFile.Visible = false;
            sendService(Pipe.pipeMsgFromClient.DoAccept);
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            pnlHostFile.Visible = false;
            sendService(Pipe.pipeMsgFromClient.DoRestore);
        }

        /// <summary>
        /// Shows the saved settings without sending them back.
        /// </summary>
        private void loadSettings()
        {
            IniManagement ini = new IniManagement();
            if (!IniManagement.getData(ini))
            {
                // On a failed read the checkboxes keep whatever they showed before.
                return;
            }
            loadingSettings = true;
            chkHIPEnable.Checked = ini.HIP_Enabled == "1";
            chkAllowModification.Checked = ini.HIP_AllowWithWarning == "1";
            chkUSBDisk.Checked = ini.DC_USB_DRIVER_DISABLE == "1";
            chkDisableCam.Checked = ini.DC_CAMERA_DISABLE == "1";
            loadingSettings = false;
        }

        /// <summary>
        /// The four setting checkboxes share this handler; any other sender falls to the camera
        /// branch.
        /// </summary>
        private void setting_CheckedChanged(object sender, EventArgs e)
        {
            if (loadingSettings)
            {
                return;
            }
            if (sender == chkHIPEnable)
            {
                sendService(chkHIPEnable.Checked ? Pipe.pipeMsgFromClient.DoWatching : Pipe.pipeMsgFromClient.DoNoWatching);
            }
            else if (sender == chkAllowModification)
            {
                sendService(chkAllowModification.Checked ? Pipe.pipeMsgFromClient.DoAllowEdit : Pipe.pipeMsgFromClient.DoNoEdit);
            }
            else if (sender == chkUSBDisk)
            {
                sendService(chkUSBDisk.Checked ? Pipe.pipeMsgFromClient.DoUSBDriveLock : Pipe.pipeMsgFromClient.DoUSBDriveUnLock);
            }
            else
            {
                sendService(chkDisableCam.Checked ? Pipe.pipeMsgFromClient.DoUSBCameraDisable : Pipe.pipeMsgFromClient.DoUSBCameraEnable);
            }
        }

        private void sendService(Pipe.pipeMsgFromClient msg)
        {
            Utility.debugWrite("Send Pipe: " + msg, Utility.logType.info);
            // On failure only the status line changes. The checkbox keeps its new state, so window
            // and service can disagree until the next load.
            if (!new PipeInvio().Send(msg.ToString(), SERVICE_PIPE, 1000))
            {
                lblStatus.Text = Settings.OBREVIK_SERVICES + " " + LocalizedText.isNotRespondingInOrder;
            }
        }
        #endregion

        #region Windows Form Designer generated code
        internal Dictionary<clearSystem, CheckBox> privacyItems;
        internal GroupBox grpPrivacy;
        internal Button btnStartCleaning;
        internal Button btnStop;
        internal GroupBox grpHIP;
        internal CheckBox chkHIPEnable;
        internal CheckBox chkAllowModification;
        internal GroupBox grpDeviceControl;
        internal CheckBox chkUSBDisk;
        internal CheckBox chkDisableCam;
        internal Panel pnlHostFile;
        internal Label lblHostFile;
        internal Button btnAccept;
        internal Button btnRestore;
        internal StatusStrip statusStrip;
        internal ToolStripStatusLabel lblStatus;

        private void InitializeComponent()
        {
            string[] privacyTexts = { LocalizedText.EmptyRecycle, LocalizedText.TemporaryFiles, LocalizedText.Clipboard, LocalizedText.MemoryDumps,
                LocalizedText.WindowsLogFiles, LocalizedText.WindowsErrRep, LocalizedText.Prefetch, LocalizedText.RecentFiles, LocalizedText.ThumbnailImages,
                LocalizedText.MicrosoftEdge, LocalizedText.MicrosoftIE, LocalizedText.GoogleChrome, LocalizedText.Firefox };
            this.grpPrivacy = new GroupBox();
            this.privacyItems = new Dictionary<clearSystem, CheckBox>();
            for (int i = 0; i < privacyTexts.Length; i++)
            {
                CheckBox chk = new CheckBox();
                chk.Text = privacyTexts[i];
                chk.Location = new Point(12 + (i / 7) * 230, 22 + (i % 7) * 26);
                chk.Size = new Size(220, 22);
                this.privacyItems.Add((clearSystem)i, chk);
                this.grpPrivacy.Controls.Add(chk);
            }
            this.btnStartCleaning = new Button();
            this.btnStartCleaning.Text = LocalizedText.StartCleaning;
            this.btnStartCleaning.Location = new Point(242, 200);
            this.btnStartCleaning.Size = new Size(110, 28);
            this.btnStartCleaning.Click += new EventHandler(this.btnStartCleaning_Click);
            this.btnStop = new Button();
            this.btnStop.Text = LocalizedText.Stop;
            this.btnStop.Location = new Point(358, 200);
            this.btnStop.Size = new Size(100, 28);
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            this.grpPrivacy.Controls.Add(this.btnStartCleaning);
            this.grpPrivacy.Controls.Add(this.btnStop);
            this.grpPrivacy.Text = LocalizedText.Privacy;
            this.grpPrivacy.Location = new Point(12, 12);
            this.grpPrivacy.Size = new Size(476, 240);

            this.chkHIPEnable = new CheckBox();
            this.chkHIPEnable.Text = LocalizedText.Enable;
            this.chkHIPEnable.Location = new Point(12, 22);
            this.chkHIPEnable.Size = new Size(210, 22);
            this.chkAllowModification = new CheckBox();
            this.chkAllowModification.Text = LocalizedText.AllowModification;
            this.chkAllowModification.Location = new Point(12, 48);
            this.chkAllowModification.Size = new Size(210, 22);
            this.grpHIP = new GroupBox();
            this.grpHIP.Controls.Add(this.chkHIPEnable);
            this.grpHIP.Controls.Add(this.chkAllowModification);
            this.grpHIP.Text = LocalizedText.HostIntrusionPrevention;
            this.grpHIP.Location = new Point(12, 258);
            this.grpHIP.Size = new Size(235, 80);

            this.chkUSBDisk = new CheckBox();
            this.chkUSBDisk.Text = LocalizedText.USBDisk;
            this.chkUSBDisk.Location = new Point(12, 22);
            this.chkUSBDisk.Size = new Size(210, 22);
            this.chkDisableCam = new CheckBox();
            this.chkDisableCam.Text = LocalizedText.DisableCam;
            this.chkDisableCam.Location = new Point(12, 48);
            this.chkDisableCam.Size = new Size(210, 22);
            this.grpDeviceControl = new GroupBox();
            this.grpDeviceControl.Controls.Add(this.chkUSBDisk);
            this.grpDeviceControl.Controls.Add(this.chkDisableCam);
            this.grpDeviceControl.Text = LocalizedText.DeviceControl;
            this.grpDeviceControl.Location = new Point(253, 258);
            this.grpDeviceControl.Size = new Size(235, 80);
            this.chkHIPEnable.CheckedChanged += new EventHandler(this.setting_CheckedChanged);
            this.chkAllowModification.CheckedChanged += new EventHandler(this.setting_CheckedChanged);
            this.chkUSBDisk.CheckedChanged += new EventHandler(this.setting_CheckedChanged);
            this.chkDisableCam.CheckedChanged += new EventHandler(this.setting_CheckedChanged);

            this.lblHostFile = new Label();
            this.lblHostFile.Location = new Point(8, 8);
            this.lblHostFile.Size = new Size(460, 36);
            this.btnAccept = new Button();
            this.btnAccept.Text = LocalizedText.Accept;
            this.btnAccept.Location = new Point(242, 46);
            this.btnAccept.Size = new Size(110, 28);
            this.btnAccept.Click += new EventHandler(this.btnAccept_Click);
            this.btnRestore = new Button();
            this.btnRestore.Text = LocalizedText.RESTORE;
            this.btnRestore.Location = new Point(358, 46);
            this.btnRestore.Size = new Size(110, 28);
            this.btnRestore.Click += new EventHandler(this.btnRestore_Click);
            this.pnlHostFile = new Panel();
            this.pnlHostFile.Controls.Add(this.lblHostFile);
            this.pnlHostFile.Controls.Add(this.btnAccept);
            this.pnlHostFile.Controls.Add(this.btnRestore);
            this.pnlHostFile.BorderStyle = BorderStyle.FixedSingle;
            this.pnlHostFile.Location = new Point(12, 344);
            this.pnlHostFile.Size = new Size(476, 82);
            this.pnlHostFile.Visible = false;

            this.lblStatus = new ToolStripStatusLabel();
            this.statusStrip = new StatusStrip();
            this.statusStrip.Items.Add(this.lblStatus);

            this.ClientSize = new Size(500, 456);
            this.Controls.Add(this.grpPrivacy);
            this.Controls.Add(this.grpHIP);
            this.Controls.Add(this.grpDeviceControl);
            this.Controls.Add(this.pnlHostFile);
            this.Controls.Add(this.statusStrip);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Settings.OBREVIK_CLIENT;
            this.Load += new EventHandler(this.frmMain_Load);
        }
        #endregion
    }
}
