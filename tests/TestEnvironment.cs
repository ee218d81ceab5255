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
        /// A copy of sleep named Paprwork stands for a running Paprwork.exe.
        /// </summary>
        protected static Process StartFakePaprwork()
        {
            string exe = Path.Combine(NewFolder("bin"), "Paprwork");
            File.Copy("/bin/sleep", exe);
            Process process = Process.Start(exe, "60");
            // The child takes the name Paprwork only once it has exec'd.
            for (int i = 0; i < 100 && Process.GetProcessesByName("Paprwork").Length == 0; i++)
            {
                Thread.Sleep(20);
            }
            return process;
        }
    }
}
