using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Obrevik;
using Xunit;

namespace Obrevik.Tests
{
    public class FreshService : IDisposable
    {
        internal ServiceHost Service;

        public FreshService()
        {
            // Settings are cleared first so that this start finds nothing to load and has to write
            // the defaults.
            ServiceHost.ClearSettings();
            Service = new ServiceHost();
        }

        public void Dispose()
        {
            Service.Dispose();
        }
    }

    /// <summary>
    /// The service's jobs, each through its pipe as the client sends them.
    /// </summary>
    public class ServiceTests : IClassFixture<FreshService>
    {
        /// <summary>
        /// One host is shared by every test in the class, and test order is not fixed, so each test
        /// leaves settings as it found them.
        /// </summary>
        readonly ServiceHost service;

        public ServiceTests(FreshService fixture)
        {
            service = fixture.Service;
        }

        [Fact]
        public void Start_WritesDefaultsThenReadsThem_ListensAndRefusesWithoutLicence()
        {
            // A first start fails to load settings, writes the defaults and finds no licence.
            Assert.Contains("Error in load registry", service.StartLog);
            Assert.Contains("Set Default", service.StartLog);
            Assert.Contains("Error reading license data, reinstall the application.", service.StartLog);
            Assert.Contains("Prepare to send Pipe:RefreshLicense", service.StartLog);
            Assert.Equal("500", ServiceHost.Setting("HIP_LoopDelay"));
            Assert.Contains("Receive dummy", ServiceHost.Command("DoDummy", "Receive dummy"));

            service.Stop();
            // After a restart the saved defaults are loaded, so they are not written again.
            service.Start();
            Assert.Contains("Loaded", service.StartLog);
            Assert.DoesNotContain("Set Default", service.StartLog);
        }

        [Fact]
        public void AcceptBacksUpEncrypted_RestoreWritesItBack()
        {
            // Read before DoAccept so the backup can be compared with the hosts file as it was.
            string[] hosts = File.ReadAllLines(service.HostsFile);
            // DoAccept ends when its watch has locked the hosts file again
            ServiceHost.Command("DoAccept", "Backuping host completed[\\s\\S]*(Watch already start|File already lock|File locked)");
            string[] backup = File.ReadAllLines(ServiceHost.Backup);
            Assert.Equal(hosts.Length, backup.Length);
            // The backup is encrypted line by line, so no plain host name appears and the line
            // counts match.
            Assert.DoesNotContain("localhost", File.ReadAllText(ServiceHost.Backup));
            Assert.Equal(hosts, backup.Select(line => Utility.DecryptText(line, "<BACKUP_ENCRYPTION_KEY>")).ToArray());

            // This added line must be gone after the restore.
            File.AppendAllText(service.HostsFile, "10.6.6.6 bank.example\n");
            Assert.Contains("Prepare to send Pipe:HostFileRestored", ServiceHost.Command("DoRestore", "Prepare to send Pipe:"));
            Assert.Equal(hosts, File.ReadAllLines(service.HostsFile));

            // Without a backup, the restore reports that nothing was restored.
            File.Delete(ServiceHost.Backup);
            Assert.Contains("Prepare to send Pipe:HostFileNotBeRestored", ServiceHost.Command("DoRestore", "Prepare to send Pipe:"));
        }

        [Fact]
        public void WatchingAndEditMessages_SaveSettingsAndLockTheHostsFile()
        {
            // The watch may already be stopped, depending on which tests ran before.
            ServiceHost.Command("DoNoWatching", "Watch (file in pause|already stopped)");
            Assert.Contains("File locked", ServiceHost.Command("DoWatching", "Start watch file"));
            Assert.Equal("1", ServiceHost.Setting("HIP_Enabled"));
            Assert.Contains("File unlocked", ServiceHost.Command("DoAllowEdit", "File unlocked"));
            Assert.Equal("1", ServiceHost.Setting("HIP_AllowWithWarning"));
            Assert.Contains("File locked", ServiceHost.Command("DoNoEdit", "File locked"));
            Assert.Equal("0", ServiceHost.Setting("HIP_AllowWithWarning"));
            ServiceHost.Command("DoNoWatching", "Watch file in pause");
            Assert.Equal("0", ServiceHost.Setting("HIP_Enabled"));

            string log = ServiceHost.Command("DoUpdateRegistry", "Stop watch");
            Assert.Contains("Loaded", log);
            Assert.Contains("Lock file...", log);
        }

        [Fact]
        public void WatchingStartedAgainAndAgain_KeepsOneLoopTimer()
        {
            ServiceHost.Command("DoNoWatching", "Watch (file in pause|already stopped)");
            ServiceHost.SetSetting("HIP_LoopDelay", "10");
            // The new delay only takes effect once DoUpdateRegistry reloads the settings.
            ServiceHost.Command("DoUpdateRegistry", "Stop watch");
            // If each start added a loop timer, 20 starts would run many loops and multiply the
            // licence checks.
            for (int i = 0; i < 20; i++)
            {
                ServiceHost.Command("DoWatching", "Start watch file[\\s\\S]*File (locked|already lock)");
                ServiceHost.Command("DoNoWatching", "Watch file in pause");
            }
            // one loop of 10 ms checks the licence every 3600 ticks, 36 s
            long mark = ServiceHost.Mark();
            System.Threading.Thread.Sleep(8000);
            int checks = ServiceHost.Since(mark).Split('\n').Count(line => line.Contains("Check license"));

            // The 500 ms delay is put back before the assertion, so a failure does not leave a
            // fast loop running for later tests.
            ServiceHost.SetSetting("HIP_LoopDelay", "500");
            ServiceHost.Command("DoUpdateRegistry", "Stop watch");
            ServiceHost.Command("DoWatching", "Start watch file");
            ServiceHost.Command("DoNoWatching", "Watch file in pause");
            Assert.True(checks <= 1, checks + " licence checks in 8 s");
        }

        [Fact]
        public void UsbDriveLock_SetsUsbstorStart_AndLogsAMissingKey()
        {
            ServiceHost.CreateUsbstor();
            ServiceHost.Command("DoUSBDriveLock", "Prepare to send Pipe:DCUSBDiskChanged");
            // A Start value of 4 disables the USBSTOR driver and 3 sets it to start on demand.
            Assert.Equal(4, ServiceHost.UsbstorStart());
            Assert.Equal("1", ServiceHost.Setting("DC_USB_DRIVER_DISABLE"));
            ServiceHost.Command("DoUSBDriveUnLock", "Prepare to send Pipe:DCUSBDiskChanged");
            Assert.Equal(3, ServiceHost.UsbstorStart());
            Assert.Equal("0", ServiceHost.Setting("DC_USB_DRIVER_DISABLE"));

            // With the key gone, the lock fails and logs instead of creating it.
            Registry.LocalMachine.DeleteSubKeyTree(ServiceHost.USBSTOR);
            string log = ServiceHost.Command("DoUSBDriveLock", "Lock USB disk error");
            Assert.Contains("lockUSB: USBSTOR key not found", log);
        }

        [Fact]
        public void CameraDisableAndEnable_ChangeTheCameras()
        {
            string wmi = Environment.GetEnvironmentVariable("OBREVIK_WMI_FILE");
            // Only the camera entries should change status; the keyboard entry must stay OK.
            File.WriteAllLines(wmi, new[] {
                "Win32_PnPEntity\tPNPClass=Camera\tDeviceID=USB\\VID_0001\tName=Front camera\tClassGuid={ca3e7ab9}\tStatus=OK",
                "Win32_PnPEntity\tPNPClass=Camera\tDeviceID=USB\\VID_0002\tName=Rear camera\tClassGuid={ca3e7ab9}\tStatus=OK",
                "Win32_PnPEntity\tPNPClass=Keyboard\tDeviceID=USB\\VID_0003\tName=Keyboard\tClassGuid={4d36e96b}\tStatus=OK" });
            ServiceHost.Command("DoUSBCameraDisable", "Prepare to send Pipe:DCUSBCameraChanged");
            string[] devices = File.ReadAllLines(wmi);
            Assert.EndsWith("Status=Error", devices[0]);
            Assert.EndsWith("Status=Error", devices[1]);
            Assert.EndsWith("Status=OK", devices[2]);
            Assert.Equal("1", ServiceHost.Setting("DC_CAMERA_DISABLE"));

            ServiceHost.Command("DoUSBCameraEnable", "Prepare to send Pipe:DCUSBCameraChanged");
            Assert.All(File.ReadAllLines(wmi), device => Assert.EndsWith("Status=OK", device));
            Assert.Equal("0", ServiceHost.Setting("DC_CAMERA_DISABLE"));
        }

        [Fact]
        public void UnknownMessage_IsOnlyLogged()
        {
            long mark = ServiceHost.Mark();
            ServiceHost.Command("DoFormatDisk", "Message not expected.");
            // The wait lets any later output reach the log, so exactly two lines proves nothing
            // else was done.
            System.Threading.Thread.Sleep(1000);
            string[] lines = ServiceHost.Since(mark).Split('\n').Where(line => line.Trim() != "").ToArray();
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("Receive:DoFormatDisk", lines[0].Trim());
        }
    }
}
