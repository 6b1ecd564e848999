using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Obrevik;
using Obrevik.Localization;
using Xunit;

namespace Obrevik.Tests
{
    /// <summary>
    /// Shared by the tests in LinkTests: one service, started once, and the shared form.
    /// </summary>
    public class ClientAndService : IDisposable
    {
        internal FormHost Client;
        internal ServiceHost Service;
        readonly Process clientName;

        public ClientAndService()
        {
            // frmMain runs in this process; the service finds the client by its process name
            string holder = Path.Combine(Scratch.Root, Settings.OBREVIK_CLIENT_PROCESS);
            File.Copy("/bin/sleep", holder, true);
            clientName = Process.Start(holder, "600");
            // One camera with Status=OK; the WMI stub rewrites this line on Disable and Enable.
            File.WriteAllText(Environment.GetEnvironmentVariable("OBREVIK_WMI_FILE"),
                "Win32_PnPEntity\tPNPClass=Camera\tDeviceID=USB\\VID_0001\tName=Front camera\tClassGuid={ca3e7ab9}\tStatus=OK\n");
            // Runs before the service is started below, so the service finds the USB key and no
            // settings.
            ServiceHost.CreateUsbstor();
            ServiceHost.ClearSettings();
            Client = FormHost.Shared;
            Service = new ServiceHost();
        }

        public void Dispose()
        {
            Service.Dispose();
            clientName.Kill();
        }
    }

    /// <summary>
    /// The client and the service joined by their pipes.
    /// </summary>
    public class LinkTests : IClassFixture<ClientAndService>
    {
        readonly FormHost client;
        readonly ServiceHost service;

        public LinkTests(ClientAndService fixture)
        {
            client = fixture.Client;
            service = fixture.Service;
        }

        [Fact]
        public void CheckBoxes_ChangeTheService_AndItsNoticesRefreshThem()
        {
            long mark = ServiceHost.Mark();
            // The change is handled in the other process, so the test waits on the service's log
            // line.
            client.Ui(() => client.Form.chkHIPEnable.Checked = true);
            ServiceHost.WaitLog(mark, "File locked");
            Assert.Equal("1", ServiceHost.Setting("HIP_Enabled"));
            client.Ui(() => client.Form.chkAllowModification.Checked = true);
            ServiceHost.WaitLog(mark, "File unlocked");
            Assert.Equal("1", ServiceHost.Setting("HIP_AllowWithWarning"));
            client.Ui(() => client.Form.chkUSBDisk.Checked = true);
            // Equals compares the value inside the boxed object that UsbstorStart returns.
            Scratch.WaitUntil(() => 4.Equals(ServiceHost.UsbstorStart()) && ServiceHost.Setting("DC_USB_DRIVER_DISABLE") == "1", "the USB lock");
            client.Ui(() => client.Form.chkDisableCam.Checked = true);
            Scratch.WaitUntil(() => File.ReadAllText(Environment.GetEnvironmentVariable("OBREVIK_WMI_FILE")).Contains("Status=Error")
                && ServiceHost.Setting("DC_CAMERA_DISABLE") == "1", "the camera disable");

            // changed by another client: the notices bring the new state
            ServiceHost.Command("DoUSBDriveUnLock", "Send Pipe: DCUSBDiskChanged");
            ServiceHost.Command("DoUSBCameraEnable", "Send Pipe: DCUSBCameraChanged");
            Scratch.WaitUntil(() => client.Ui(() => !client.Form.chkUSBDisk.Checked && !client.Form.chkDisableCam.Checked), "the client to show the service's state");
            Assert.Equal(3, ServiceHost.UsbstorStart());
        }

        [Fact]
        public void ServiceStartedWhileTheClientRuns_ShowsTheLicenceResult()
        {
            service.Stop();
            // Cleared first, so a status left from earlier cannot satisfy the wait.
            client.Ui(() => client.Form.lblStatus.Text = "");
            service.Start();
            // ClearSettings left no licence, so reading the licence fails.
            Scratch.WaitUntil(() => client.Status == LocalizedText.ReadLicenseErrorReinstall, "the licence result");
        }

        [Fact]
        public void HostFileNotices_AcceptBacksUp_RestoreWritesBack()
        {
            PipeInvio pipe = new PipeInvio();
            File.AppendAllText(service.HostsFile, "10.1.1.1 intranet\n");
            string[] accepted = File.ReadAllLines(service.HostsFile);
            // Sent straight to the client's pipe, as the service would send it.
            Assert.True(pipe.Send("HostFileChanged", "Obrevik_Client_Security_Suite", 1000));
            Scratch.WaitUntil(() => client.Ui(() => client.Form.pnlHostFile.Visible && client.Form.lblHostFile.Text == LocalizedText.TheWindowsHostfilehasbeenchangedHowToproceed), "the question");
            long mark = ServiceHost.Mark();
            client.Ui(() => client.Form.btnAccept.PerformClick());
            ServiceHost.WaitLog(mark, "Backuping host completed");
            // Each backup line decrypts to the hosts line at the same place.
            Assert.Equal(accepted, File.ReadAllLines(ServiceHost.Backup).Select(line => Utility.DecryptText(line, "<BACKUP_ENCRYPTION_KEY>")).ToArray());

            // A later change that the restore must undo.
            File.AppendAllText(service.HostsFile, "6.6.6.6 bank.example\n");
            Assert.True(pipe.Send("HostFileDeleted", "Obrevik_Client_Security_Suite", 1000));
            Scratch.WaitUntil(() => client.Ui(() => client.Form.pnlHostFile.Visible && client.Form.lblHostFile.Text == LocalizedText.TheWindowsHostfilehasbeendeletedHowToProceed), "the question");
            client.Ui(() => client.Form.btnRestore.PerformClick());
            Scratch.WaitUntil(() => client.Status == LocalizedText.TheWindowsHOSTfilehasbeenrestored, "the restored notice");
            // The restore writes back the backup, dropping the later line.
            Assert.Equal(accepted, File.ReadAllLines(service.HostsFile));
        }

        [Fact]
        public void ServiceStopped_ACheckBoxChangeSaysItDoesNotAnswer()
        {
            service.Stop();
            try
            {
                // A toggle always fires the change; with the service down, the client's send
                // fails.
                client.Ui(() => client.Form.chkUSBDisk.Checked = !client.Form.chkUSBDisk.Checked);
                Assert.Equal(Settings.OBREVIK_SERVICES + " " + LocalizedText.isNotRespondingInOrder, client.Status);
            }
            finally
            {
                // Toggled back and restarted in finally, so later tests find the same state.
                client.Ui(() => client.Form.chkUSBDisk.Checked = !client.Form.chkUSBDisk.Checked);
                service.Start();
            }
        }
    }
}
