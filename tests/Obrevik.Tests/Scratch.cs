using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Obrevik;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrevik.Tests
{
    /// <summary>
    /// One scratch folder for the whole run: the registry, the WMI file and every folder that the
    /// programs clean point into it, for this process and the service that it starts.
    /// </summary>
    static class Scratch
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "obrevik-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string Repo;
        public static readonly string ProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obrevik\\";

        static Scratch()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!System.IO.File.Exists(Path.Combine(dir, "Obrevik.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            Repo = dir;
            Directory.CreateDirectory(Root);
            // the pipes are sockets in the temp folder, which Mono takes from TMPDIR before TEMP
            Environment.SetEnvironmentVariable("TMPDIR", Path.GetTempPath());
            set("MONO_REGISTRY_PATH", "reg");
            set("OBREVIK_WMI_FILE", "wmi.txt");
            foreach (string name in new[] { "TEMP", "SYSTEMROOT", "PROGRAMDATA", "USERPROFILE", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME" })
            {
                Directory.CreateDirectory(set(name, name.ToLower()));
            }
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Repo, "stubs", "rundll32") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Utility.ConfigureLog4Net();
        }

        static string set(string name, string folder)
        {
            string path = Path.Combine(Root, folder);
            Environment.SetEnvironmentVariable(name, path);
            return path;
        }

        /// <summary>
        /// Creates a file, with its folders, under a scratch variable's folder.
        /// </summary>
        public static string MakeFile(string variable, string relative)
        {
            string path = Environment.GetEnvironmentVariable(variable) + relative;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, "x");
            return path;
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// A frmMain on a UI thread of its own, with its message loop running. There is one for the whole
    /// run, as in the program: it listens on the client's pipe until the process ends.
    /// </summary>
    class FormHost
    {
        public static readonly FormHost Shared = new FormHost();
        public frmMain Form;
        readonly Thread thread;

        FormHost()
        {
            // the scratch environment comes first
            Directory.CreateDirectory(Scratch.Root);
            using (ManualResetEvent shown = new ManualResetEvent(false))
            {
                thread = new Thread(() =>
                {
                    Form = new frmMain(new string[0]);
                    Form.Shown += (s, e) => shown.Set();
                    Application.Run(Form);
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                Assert.True(shown.WaitOne(20000), "the form did not open");
            }
        }

        public T Ui<T>(Func<T> work)
        {
            return (T)Form.Invoke(work);
        }

        public void Ui(Action work)
        {
            Form.Invoke(work);
        }

        public string Status
        {
            get { return Ui(() => Form.lblStatus.Text); }
        }
    }
}
