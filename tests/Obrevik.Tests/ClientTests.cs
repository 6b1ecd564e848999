using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obrevik;
using Obrevik.Localization;
using Xunit;

namespace Obrevik.Tests
{
    /// <summary>
    /// The client's start and its Privacy cleaner, through frmMain, on scratch folders.
    /// </summary>
    public class ClientTests
    {
        static readonly string ClientLog = Scratch.ProgramData + "ObrevikSecurityAdvancedPack.log";

        /// <summary>
        /// Invoke blocks, so this returns only after startCleaning has finished on the UI thread.
        /// </summary>
        static void clean(FormHost host, params clearSystem[] items)
        {
            host.Ui(() => host.Form.startCleaning(items.ToList()));
        }

        [Fact]
        public void Start_MakesTheLogAndOpensTheWindow_MinimizedWhenSilent()
        {
            // Only log text written after this length counts, so an "Open form" from an earlier
            // run cannot pass the wait.
            long mark = File.Exists(ClientLog) ? new FileInfo(ClientLog).Length : 0;
            string bin = Path.Combine(Scratch.Repo, "bin");
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(bin, "ObrevikSecurityAdvancedPack"), Path.Combine(bin, "ObrevikSecurityAdvancedPack.exe"));
            start.UseShellExecute = false;
            // its pipe apart from the one of this process's frmMain
            start.EnvironmentVariables["TMPDIR"] = Environment.GetEnvironmentVariable("TEMP");
            Process client = Process.Start(start);
            try
            {
                Scratch.WaitUntil(() => File.Exists(ClientLog) && new FileInfo(ClientLog).Length > mark && File.ReadAllText(ClientLog).Substring((int)mark).Contains("Open form"), "the client's log");
                Assert.True(Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obrevik"));
            }
            finally
            {
                // In finally, so a timed-out wait does not leave the client running.
                client.Kill();
            }

            // The checks below use this process's shared form, not the one just started.
            FormHost host = FormHost.Shared;
            Assert.Equal(Settings.OBREVIK_CLIENT, host.Ui(() => host.Form.Text));
            Assert.Equal(FormWindowState.Normal, host.Ui(() => host.Form.WindowState));
            Assert.Equal(13, host.Form.privacyItems.Count);
            Assert.Equal(LocalizedText.Firefox, host.Ui(() => host.Form.privacyItems[clearSystem.Firefox].Text));
            Assert.True(host.Ui(() => host.Form.btnStartCleaning.Visible && host.Form.btnStop.Visible && host.Form.chkDisableCam.Visible));
            // without a window manager (Xvfb) a shown window reads back as Normal
            using (frmMain form = new frmMain(new[] { Settings.RUNFROMSERVICE }))
            {
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
            }
        }

        [Fact]
        public void SystemTraces_AreCleaned_AndNothingWithoutATick()
        {
            // MakeFile appends these verbatim; on Linux a backslash is part of a name, not a
            // separator, so each spelling decides which folder the file lands in.
            string[] gone = {
                Scratch.MakeFile("TEMP", "/a.tmp"), Scratch.MakeFile("TEMP", "/sub/b.tmp"),
                Scratch.MakeFile("SYSTEMROOT", "\\TEMP/c.tmp"),
                Scratch.MakeFile("XDG_DATA_HOME", "\\CrashDumps/app.dmp"),
                Scratch.MakeFile("SYSTEMROOT", "/setup.log"), Scratch.MakeFile("SYSTEMROOT", "/inf/deep/driver.log"),
                Scratch.MakeFile("PROGRAMDATA", "\\Microsoft\\Windows\\WER\\ReportArchive/report.wer"),
                Scratch.MakeFile("SYSTEMROOT", "\\Prefetch/APP.pf"),
                Scratch.MakeFile("USERPROFILE", "\\Recent/doc.lnk"),
                Scratch.MakeFile("XDG_CONFIG_HOME", "\\Microsoft\\Windows\\Recent/pic.lnk"),
                Scratch.MakeFile("XDG_DATA_HOME", "\\Microsoft\\Windows\\Explorer/thumbcache_256.db") };
            // These sit beside cleaned files but must not match: driver.inf is no log, iconcache
            // is no thumbcache.
            string[] kept = {
                Scratch.MakeFile("SYSTEMROOT", "/inf/driver.inf"),
                Scratch.MakeFile("XDG_DATA_HOME", "\\Microsoft\\Windows\\Explorer/iconcache_32.db") };

            FormHost host = FormHost.Shared;
            // With nothing ticked, the click only sets the status and deletes nothing.
            host.Ui(() => host.Form.btnStartCleaning.PerformClick());
            Assert.Equal(LocalizedText.Youhavetoselectinordertostartthe, host.Status);
            Assert.All(gone, file => Assert.True(File.Exists(file)));

            // Run through Ui, since the Windows Forms clipboard needs an STA thread; the text
            // gives the Clipboard item something to clear.
            host.Ui(() => Clipboard.SetText("secret"));
            clean(host, clearSystem.TemporaryFiles, clearSystem.Clipboard, clearSystem.MemoryDumps, clearSystem.LogFile,
                clearSystem.WindowsErrorReporting, clearSystem.Prefetch, clearSystem.Recent, clearSystem.Thumbnail);
            Assert.Equal(LocalizedText.Operationcompleted, host.Status);
            Assert.False(host.Ui(() => Clipboard.ContainsText()));
            Assert.All(gone, file => Assert.False(File.Exists(file), file));
            // TEMP's subfolder goes too, not only the files in it.
            Assert.False(Directory.Exists(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "sub")));
            Assert.All(kept, file => Assert.True(File.Exists(file), file));
        }

        [Fact]
        public void RecycleBin_IsEmptied()
        {
            string trash = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Trash");
            string[] files = { Scratch.MakeFile("XDG_DATA_HOME", "/Trash/files/old.txt"), Scratch.MakeFile("XDG_DATA_HOME", "/Trash/info/old.txt.trashinfo") };
            FormHost host = FormHost.Shared;
            clean(host, clearSystem.RecycleBin);
            Assert.Equal(LocalizedText.Operationcompleted, host.Status);
            Assert.All(files, file => Assert.False(File.Exists(file), file));
            // Only the contents go; the Trash/files folder itself stays.
            Assert.True(Directory.Exists(Path.Combine(trash, "files")));
        }

        [Fact]
        public void Browsers_AreCleaned()
        {
            string[] gone = {
                Scratch.MakeFile("XDG_DATA_HOME", "\\Packages\\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\\AC\\/Cache/edge.dat"),
                Scratch.MakeFile("XDG_DATA_HOME", "\\Microsoft\\Internet Explorer\\DOMStore/ie.xml"),
                Scratch.MakeFile("XDG_DATA_HOME", "\\Google\\Chrome\\User Data\\Default\\Cache/data_1"),
                Scratch.MakeFile("XDG_DATA_HOME", "\\Google\\Chrome\\User Data\\Default\\History"),
                Scratch.MakeFile("XDG_CONFIG_HOME", "\\Mozilla\\Firefox\\Profiles\\/abc.default/places.sqlite") };
            // This is in the same profile as places.sqlite but is kept, because Firefox cleaning
            // leaves the profile's settings.
            string kept = Scratch.MakeFile("XDG_CONFIG_HOME", "\\Mozilla\\Firefox\\Profiles\\/abc.default/prefs.js");
            FormHost host = FormHost.Shared;
            clean(host, clearSystem.Edge, clearSystem.Explorer, clearSystem.Chrome, clearSystem.Firefox);
            Assert.Equal(LocalizedText.Operationcompleted, host.Status);
            Assert.All(gone, file => Assert.False(File.Exists(file), file));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void Stop_DuringALongClean_EndsItStopped()
        {
            List<string> logs = new List<string>();
            // 200 nested folders make the walk long enough for the queued stop to be handled.
            for (int i = 0; i < 200; i++)
            {
                logs.Add(Scratch.MakeFile("SYSTEMROOT", "/big/" + i + "/" + i + "/trace.log"));
            }
            FormHost host = FormHost.Shared;
            // the stop waits in the message queue until the walk pumps it
            IAsyncResult run = host.Form.BeginInvoke((Action)(() => host.Form.startCleaning(new List<clearSystem> { clearSystem.LogFile, clearSystem.Prefetch })));
            host.Form.BeginInvoke((Action)(() => host.Form.btnStop.PerformClick()));
            // Waits for startCleaning to return, which it does after handling the stop.
            host.Form.EndInvoke(run);
            Assert.Equal(LocalizedText.Operationstopped, host.Status);
            // Every file survives, so the stop must act before the first deletion.
            Assert.All(logs, file => Assert.True(File.Exists(file), file));
        }
    }
}
