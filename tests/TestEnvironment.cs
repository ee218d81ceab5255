using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The tests share one emulated registry, one temp folder and the process list.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Paprwork.Tests
{
    /// <summary>
    /// test.runsettings gives the test host its own HOME and TMPDIR; each test starts from an
    /// empty HKCU\Software and works in that HOME.
    /// </summary>
    public abstract class TestEnvironment
    {
        protected TestEnvironment()
        {
            Directory.CreateDirectory(Path.GetTempPath());
            // Mono has no Start Menu folder and gives "" for it, so the code's relative
            // Paprwork folder lands in HOME too.
            Environment.CurrentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Registry.CurrentUser.DeleteSubKeyTree("Software", false);
        }

        protected static string NewFolder(string name = "install")
        {
            string dir = Path.Combine(Path.GetTempPath(), name + " " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A copy of sleep named Paprwork stands for a running Paprwork.exe, one named Uninstall
        /// for a running Uninstall.exe.
        /// </summary>
        protected static Process StartFakeProcess(string name, string folder = null)
        {
            string exe = Path.Combine(folder ?? NewFolder("bin"), name);
            File.Copy("/bin/sleep", exe);
            Process process = Process.Start(exe, "60");
            // The child takes the name only once it has exec'd.
            for (int i = 0; i < 100 && !Array.Exists(Process.GetProcessesByName(name), p => p.Id == process.Id); i++)
            {
                Thread.Sleep(20);
            }
            return process;
        }
    }
}
