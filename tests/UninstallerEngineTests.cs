/*
 * xUnit tests for UninstallerEngine that set up the files, registry keys and processes an install
 * leaves behind, run one cleanup step, and check exactly what it removes and what it keeps.
 * CleanRegistry is checked against what InstallerEngine itself registers, so both engines must
 * agree on key names.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Paprwork.Installer;
using Xunit;

namespace Paprwork.Tests
{
    public class UninstallerEngineTests : TestEnvironment
    {
        [Fact]
        public void KillRunningProcessesEndsPaprwork()
        {
            using (var paprwork = StartFakeProcess("Paprwork"))
            {
                // Starts a fake with the app's name and expects the kill step to end it within 5
                // s.
                UninstallerEngine.KillRunningProcesses();
                Assert.True(paprwork.WaitForExit(5000));
            }
        }

        [Fact]
        public void CleanShortcutsKeepsUserDataThatCleanUserDataRemoves()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Desktop is created first, since the test HOME may not have it.
            Directory.CreateDirectory(desktop);
            string desktopLink = Path.Combine(desktop, "Paprwork.lnk");
            File.WriteAllText(desktopLink, "x");
            string startMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Paprwork");
            Directory.CreateDirectory(startMenu);
            File.WriteAllText(Path.Combine(startMenu, "Paprwork.lnk"), "x");
            string roaming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Paprwork");
            string local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Paprwork");
            Directory.CreateDirectory(roaming);
            Directory.CreateDirectory(Path.Combine(local, "cache"));
            string tempFile = Path.Combine(Path.GetTempPath(), "paprwork_uninstall_error.log");
            File.WriteAllText(tempFile, "x");

            // CleanShortcuts takes the desktop link and the whole Start Menu folder but leaves the
            // roaming data, the local data and the temp log. CleanUserData then removes those
            // three.
            UninstallerEngine.CleanShortcuts();
            Assert.False(File.Exists(desktopLink));
            Assert.False(Directory.Exists(startMenu));
            Assert.True(Directory.Exists(roaming) && Directory.Exists(local) && File.Exists(tempFile));

            UninstallerEngine.CleanUserData();
            Assert.False(Directory.Exists(roaming) || Directory.Exists(local) || File.Exists(tempFile));
        }

        [Fact]
        public void CleanRegistryRemovesWhatTheInstallerWrote()
        {
            string dir = NewFolder();
            InstallerEngine.RegisterContextMenu(dir);
            InstallerEngine.RegisterUninstallInfo(dir);

            UninstallerEngine.CleanRegistry();

            using (RegistryKey shell = Registry.CurrentUser.OpenSubKey(@"Software\Classes\SystemFileAssociations\.pdf\shell"))
            {
                // No subkeys remain under the .pdf shell key, so all five verbs were removed.
                Assert.Empty(shell.GetSubKeyNames());
            }
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Paprwork"));
            Assert.Null(InstallerEngine.GetExistingInstallLocation());
            // Running it again, with nothing left, does not throw.
            UninstallerEngine.CleanRegistry();
        }

        [Fact]
        public void ScheduleSelfCleanupRemovesTheInstallFolderAndItsBatch()
        {
            // Walks up from the test binaries to the first folder that holds a stubs directory,
            // then puts that directory first on PATH so commands the cleanup runs are looked up
            // there first.
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
            {
                stubs = Path.GetDirectoryName(stubs);
            }
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // The second folder's name is not ASCII, as under an accented user name.
            string[] dirs = { NewFolder(), NewFolder("Jos\u00e9") };
            foreach (string dir in dirs)
            {
                Directory.CreateDirectory(Path.Combine(dir, "resources"));
                File.WriteAllText(Path.Combine(dir, "resources", "app.asar"), "x");
                UninstallerEngine.ScheduleSelfCleanup(dir);
            }

            // The batch waits a second before it removes anything.
            Assert.True(dirs.All(Directory.Exists));
            // Polls up to 100 times at 100 ms, about 10 s in all, then waits 200 ms more before
            // checking that both folders are gone and that no cleanup batch is left in temp.
            for (int i = 0; i < 100 && dirs.Any(Directory.Exists); i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(200);
            Assert.DoesNotContain(dirs, Directory.Exists);
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "paprwork_cleanup_*.bat"));
        }
    }
}
