/*
 * xUnit tests that drive InstallerEngine and InstallOptions against real folders, real processes
 * and the current-user registry. Each test inherits TestEnvironment, so it starts with no Software
 * key under HKCU. Several tests read back what another call wrote. RegisterUninstallInfo feeds
 * both the default folder that InstallOptions.Parse picks and GetExistingInstallLocation, so these
 * tests fix the contract between the writing side and the reading side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Paprwork.Installer;
using Xunit;

namespace Paprwork.Tests
{
    public class InstallerEngineTests : TestEnvironment
    {
        [Fact]
        public void OptionsParseFlagsAndDefaultToThePreviousInstallFolder()
        {
            // Registering a folder makes it the default for the next parse when no argument names
            // one.
            string previous = NewFolder();
            InstallerEngine.RegisterUninstallInfo(previous);
            InstallOptions defaults = InstallOptions.Parse(new string[0]);
            Assert.Equal(previous, defaults.InstallDirectory);
            Assert.False(defaults.IsSilent);
            Assert.True(defaults.LaunchAfterInstall);

            // A registered folder that is gone falls back to the per-user default.
            Directory.Delete(previous);
            string fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Paprwork");
            // Parse accepts null as well as an empty array, and a registered folder that no longer
            // exists falls back to the per-user default.
            Assert.Equal(fallback, InstallOptions.Parse(null).InstallDirectory);

            // The padded " /s " still counts as silent, quotes around a folder are stripped, the
            // later --dir wins over /D, and unknown switches are ignored without an error. With
            // these arguments launch-after-install is false while the other three options stay on.
            InstallOptions options = InstallOptions.Parse(new[] { " /s ", "/D=\"/opt/a b\"", "--dir=\"/opt/c\"", "/NORESTART", "/unknown" });
            Assert.True(options.IsSilent);
            Assert.Equal("/opt/c", options.InstallDirectory);
            Assert.False(options.LaunchAfterInstall);
            Assert.True(options.CreateDesktopShortcut && options.CreateStartMenuShortcut && options.RegisterContextMenu);
        }

        [Fact]
        public void CloseRunningPaprworkEndsItsProcesses()
        {
            string installDir = NewFolder();
            // An exe file is written into installDir so the Uninstall fake started beside it is
            // treated as the app's own uninstaller.
            File.WriteAllText(Path.Combine(installDir, "Paprwork.exe"), "x");
            using (var paprwork = StartFakeProcess("Paprwork"))
            using (var uninstaller = StartFakeProcess("Uninstall", installDir))
            using (var otherUninstaller = StartFakeProcess("Uninstall"))
            {
                Assert.True(InstallerEngine.IsPaprworkRunning());
                InstallerEngine.CloseRunningPaprwork();
                // WaitForExit gives each ended process up to 5 s; the fakes would otherwise sleep
                // for 60.
                Assert.True(paprwork.WaitForExit(5000));
                Assert.True(uninstaller.WaitForExit(5000));
                Assert.False(InstallerEngine.IsPaprworkRunning());
                // Another product's uninstaller of the same name, away from Paprwork.exe, is
                // left running.
                Assert.False(otherUninstaller.HasExited);
                // Killed here so the sleep copy does not outlive the test.
                otherUninstaller.Kill();
            }
        }

        [Fact]
        public void CleanPreviousInstallationEmptiesTheFolderAndTempRemnants()
        {
            string dir = NewFolder();
            // An empty folder has no existing files, but a single empty subfolder is enough to
            // count.
            Assert.False(InstallerEngine.HasExistingFiles(dir));
            Directory.CreateDirectory(Path.Combine(dir, "empty"));
            Assert.True(InstallerEngine.HasExistingFiles(dir));
            Directory.CreateDirectory(Path.Combine(dir, "locales"));
            File.WriteAllText(Path.Combine(dir, "locales", "en.pak"), "x");
            File.WriteAllText(Path.Combine(dir, "Paprwork.exe"), "x");
            string remnant = Path.Combine(Path.GetTempPath(), "paprwork_install_err.log");
            File.WriteAllText(remnant, "x");
            string keptFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "paprwork_folder")).FullName;

            var statuses = new List<string>();
            InstallerEngine.CleanPreviousInstallation(dir, statuses.Add);

            Assert.True(Directory.Exists(dir));
            Assert.False(InstallerEngine.HasExistingFiles(dir));
            // The install error log in temp is removed, the temp folder named paprwork_folder is
            // kept, and the run reported exactly two statuses.
            Assert.False(File.Exists(remnant));
            Assert.True(Directory.Exists(keptFolder));
            Assert.Equal(2, statuses.Count);
            // A missing folder is left alone and reports nothing.
            InstallerEngine.CleanPreviousInstallation(Path.Combine(dir, "missing"), statuses.Add);
            Assert.Equal(2, statuses.Count);
        }

        [Fact]
        public void ExtractPayloadUnpacksTheEmbeddedUninstaller()
        {
            // The target folder does not exist yet, so ExtractPayload must create it.
            string dir = Path.Combine(NewFolder(), "new");
            var reports = new List<Tuple<string, double>>();
            InstallerEngine.ExtractPayload(dir, (name, fraction, done, total) => reports.Add(Tuple.Create(name, fraction)));

            string uninstaller = typeof(UninstallerEngine).Assembly.Location;
            // The extracted Uninstall.exe must match, byte for byte, the assembly that holds
            // UninstallerEngine.
            Assert.Equal(File.ReadAllBytes(uninstaller), File.ReadAllBytes(Path.Combine(dir, "Uninstall.exe")));
            // Progress starts at 0.0 with the first file's name and ends with a "Done" report at
            // 1.0.
            Assert.Equal(Tuple.Create("Uninstall.exe", 0.0), reports[0]);
            Assert.Equal(Tuple.Create("Done", 1.0), reports[reports.Count - 1]);

            Assert.True(InstallerEngine.GetAvailableFreeSpace(dir) > 0);
            // A path containing a NUL character yields -1 rather than throwing; this is the value
            // MainWindow treats as unknown free space.
            Assert.Equal(-1, InstallerEngine.GetAvailableFreeSpace("bad\0path"));
        }

        [Fact]
        public void RegisterContextMenuAddsTheFivePdfVerbs()
        {
            string dir = NewFolder();
            string exe = Path.Combine(dir, "Paprwork.exe");
            // No exe is written into dir, so registration does not depend on the exe being
            // present.
            InstallerEngine.RegisterContextMenu(dir);

            string shell = @"Software\Classes\SystemFileAssociations\.pdf\shell\";
            foreach (string tool in new[] { "Merge", "Compress", "Purge", "Redact", "Split" })
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(shell + "Paprwork" + tool))
                using (RegistryKey command = Registry.CurrentUser.OpenSubKey(shell + "Paprwork" + tool + @"\command"))
                {
                    Assert.EndsWith(" with Paprwork", (string)key.GetValue(""));
                    // Without icon.ico the exe's first icon is used.
                    Assert.Equal(exe + ",0", key.GetValue("Icon"));
                    // The command quotes the exe path, the lowercased --tool switch and the %1
                    // argument separately, giving for example "…\Paprwork.exe" "--tool=merge"
                    // "%1".
                    Assert.Equal("\"" + exe + "\" \"--tool=" + tool.ToLowerInvariant() + "\" \"%1\"", command.GetValue(""));
                }
            }

            File.WriteAllText(Path.Combine(dir, "icon.ico"), "x");
            // Registering again after icon.ico appears replaces the Icon value on the existing
            // key.
            InstallerEngine.RegisterContextMenu(dir);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(shell + "PaprworkMerge"))
            {
                Assert.Equal(Path.Combine(dir, "icon.ico"), key.GetValue("Icon"));
            }
        }

        [Fact]
        public void RegisterUninstallInfoIsReadBackAsThePreviousInstall()
        {
            // With the registry emptied by the base class, neither reader finds a previous
            // install.
            Assert.Null(InstallerEngine.GetExistingInstallLocation());
            Assert.Null(InstallerEngine.GetExistingInstalledVersion());

            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "resources"));
            // 5 × 1024 + 100 = 5220 bytes in the folder; EstimatedSize below comes out as 5, whole
            // kilobytes rounded down.
            File.WriteAllBytes(Path.Combine(dir, "resources", "app.asar"), new byte[5 * 1024 + 100]);
            InstallerEngine.RegisterUninstallInfo(dir);

            Assert.Equal(dir, InstallerEngine.GetExistingInstallLocation());
            Assert.Equal("2.0.0", InstallerEngine.GetExistingInstalledVersion());
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Paprwork"))
            using (RegistryKey appKey = Registry.CurrentUser.OpenSubKey(@"Software\Paprwork"))
            {
                string uninstaller = Path.Combine(dir, "Uninstall.exe");
                // UninstallString quotes the uninstaller path, and the quiet form appends /S
                // outside the quotes.
                Assert.Equal("\"" + uninstaller + "\"", key.GetValue("UninstallString"));
                Assert.Equal("\"" + uninstaller + "\" /S", key.GetValue("QuietUninstallString"));
                Assert.Equal(Path.Combine(dir, "Paprwork.exe"), key.GetValue("DisplayIcon"));
                Assert.Equal(5, key.GetValue("EstimatedSize"));
                // The default value of the app's own key under Software also holds the folder.
                Assert.Equal(dir, appKey.GetValue(""));
            }
        }
    }
}
