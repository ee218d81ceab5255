/*
 * Performs the installer's file, process and registry work as stateless static helpers that
 * callers run in sequence. Per-user HKCU keys link one run to the next: RegisterUninstallInfo
 * stores InstallLocation, and GetExistingInstallLocation reads it back to pick the default folder.
 * Cleanup closes running copies, clears file attributes, deletes the folder contents and then
 * removes matching temp files. Extraction streams the embedded zip into the folder and reports
 * progress. Many methods catch every exception and return a neutral value or do nothing, so
 * callers get no error signal from them, whereas ExtractPayload lets its exceptions propagate.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using System.Threading;

namespace Paprwork.Installer
{
    public static class InstallerEngine
    {
        /// <summary>
        /// Checks the HKCU registry to find the installed location of Paprwork
        /// </summary>
        public static string GetExistingInstallLocation()
        {
            // A missing key, a missing value or any registry error gives null, and InstallOptions
            // then falls back to its default folder.
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Paprwork"))
                {
                    if (key != null)
                    {
                        object loc = key.GetValue("InstallLocation");
                        if (loc != null)
                        {
                            return loc.ToString();
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Checks registry to find installed version
        /// </summary>
        public static string GetExistingInstalledVersion()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Paprwork"))
                {
                    if (key != null)
                    {
                        // RegisterUninstallInfo writes this value, so the result is the version
                        // recorded by the last install, or null.
                        object ver = key.GetValue("DisplayVersion");
                        if (ver != null)
                        {
                            return ver.ToString();
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Quick check if the target directory has prior files to verify wiping
        /// </summary>
        public static bool HasExistingFiles(string targetDir)
        {
            try
            {
                if (!Directory.Exists(targetDir))
                {
                    return false;
                }
                string[] files = Directory.GetFiles(targetDir);
                string[] dirs = Directory.GetDirectories(targetDir);
                // Because && binds tighter than ||, this is true when either array is non-empty. A
                // missing or unreadable folder yields false, so the caller skips the cleanup.
                return files != null && files.Length > 0 || dirs != null && dirs.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check if Paprwork.exe is currently running in any session
        /// </summary>
        public static bool IsPaprworkRunning()
        {
            try
            {
                // The name is matched without the .exe extension against processes on the local
                // computer, and any failure is reported as false.
                Process[] procs = Process.GetProcessesByName("Paprwork");
                return procs != null && procs.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Detects and kills running Paprwork instances to prevent file locks during cleanup or install
        /// </summary>
        public static void CloseRunningPaprwork()
        {
            try
            {
                // Processes with each of these names are stopped in turn, with the filter below
                // applied only to "Uninstall".
                string[] procNames = new string[] { "Paprwork", "Uninstall" };
                foreach (string procName in procNames)
                {
                    Process[] procs = Process.GetProcessesByName(procName);
                    if (procs != null)
                    {
                        foreach (var p in procs)
                        {
                            // Each process has its own try, so one that can't be inspected or
                            // stopped is skipped and the rest are still handled. Reading
                            // MainModule can throw for processes the caller may not query, which
                            // leaves such an uninstaller running.
                            try
                            {
                                // Only an Uninstall.exe beside Paprwork.exe is Paprwork's own;
                                // another product's uninstaller of that name is left running.
                                if (procName == "Uninstall" && !File.Exists(Path.Combine(Path.GetDirectoryName(p.MainModule.FileName), "Paprwork.exe")))
                                {
                                    continue;
                                }
                                // The process is first asked to close its main window and given up
                                // to 1.5 seconds to exit before it is killed, so every process
                                // found can add that much delay.
                                p.CloseMainWindow();
                                if (!p.WaitForExit(1500))
                                {
                                    p.Kill();
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Wipes the target directory clean before fresh installation, ensuring NO legacy files or remnants remain.
        /// </summary>
        public static void CleanPreviousInstallation(string targetDir, Action<string> statusCallback)
        {
            // The whole method is best effort: it returns when the folder is missing, and any file
            // or subfolder that can't be deleted, for example one still locked, stays behind
            // without an error reaching the caller.
            try
            {
                if (!Directory.Exists(targetDir))
                {
                    return;
                }

                // The callback is optional; the silent install passes null.
                if (statusCallback != null)
                {
                    statusCallback("Closing active application instances...");
                }
                CloseRunningPaprwork();
                // This pause lets processes that were just killed release their file handles
                // before deletion starts.
                Thread.Sleep(400);

                if (statusCallback != null)
                {
                    statusCallback("Purging all previous files and waste remnants...");
                }

                // Delete read-only attributes recursively then wipe everything
                DirectoryInfo di = new DirectoryInfo(targetDir);
                // Read-only files make FileInfo.Delete and recursive directory deletes fail, so
                // every attribute under the folder is cleared first.
                SetAttributesNormal(di);

                // Delete all files
                foreach (FileInfo file in di.GetFiles())
                {
                    try
                    {
                        // The attribute is reset again here, in case SetAttributesNormal stopped
                        // partway through.
                        file.Attributes = FileAttributes.Normal;
                        file.Delete();
                    }
                    catch { }
                }

                // Delete all subdirectories
                foreach (DirectoryInfo dir in di.GetDirectories())
                {
                    try
                    {
                        // Passing true deletes the subfolder and everything inside it.
                        dir.Delete(true);
                    }
                    catch { }
                }

                // Wipe temp remnants
                CleanTempRemnants();
            }
            catch { }
        }

        /// <summary>
        /// Cleans any temp files left by the app in the temp folder
        /// </summary>
        public static void CleanTempRemnants()
        {
            try
            {
                string tempRoot = Path.GetTempPath();
                DirectoryInfo tempDi = new DirectoryInfo(tempRoot);
                // Only files directly in the temp folder are matched, not files in its subfolders.
                foreach (FileInfo f in tempDi.GetFiles("paprwork_*"))
                {
                    try
                    {
                        f.Attributes = FileAttributes.Normal;
                        f.Delete();
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Works depth-first over the tree and changes only file attributes, not directory
        /// attributes. Each level has its own try, so an error stops the rest of that level only;
        /// the parent still continues.
        /// </summary>
        private static void SetAttributesNormal(DirectoryInfo dir)
        {
            try
            {
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    SetAttributesNormal(subDir);
                }
                foreach (FileInfo file in dir.GetFiles())
                {
                    file.Attributes = FileAttributes.Normal;
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets the available free space on the target drive in bytes. Returns -1 on error.
        /// </summary>
        public static long GetAvailableFreeSpace(string targetDir)
        {
            try
            {
                // GetFullPath resolves a relative path against the current directory, and
                // GetPathRoot takes its root, for example "C:\" from C:\Apps\P. Any failure
                // returns -1, so callers should read a negative value as unknown.
                string driveRoot = Path.GetPathRoot(Path.GetFullPath(targetDir));
                System.IO.DriveInfo drive = new System.IO.DriveInfo(driveRoot);
                return drive.AvailableFreeSpace;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Extract embedded ZIP payload into target directory
        /// </summary>
        public static void ExtractPayload(string targetDir, Action<string, double, long, long> progressCallback)
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(targetDir);

            // Read ZIP from embedded manifest resource
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
            {
                if (resource == null)
                {
                    throw new InvalidOperationException("Payload resource 'payload.zip' not found in installer binary.");
                }

                using (ZipArchive archive = new ZipArchive(resource, ZipArchiveMode.Read))
                {
                    // Get total uncompressed size to calculate percentage
                    long totalUncompressed = 0;
                    // This first pass sums the uncompressed Length of every entry, and directory
                    // entries add 0.
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        totalUncompressed += entry.Length;
                    }
                    // Forcing the total to 1 avoids dividing by zero for an empty archive.
                    // Progress then stays 0 until the final "Done" report at 1.0.
                    if (totalUncompressed <= 0) totalUncompressed = 1;

                    long extractedSoFar = 0;
                    byte[] buffer = new byte[65536]; // 64KB buffer for faster extraction

                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Zip entry names use forward slashes, so "bin/x.dll" becomes
                        // targetDir\bin\x.dll.
                        string destPath = Path.Combine(targetDir, entry.FullName.Replace('/', '\\'));

                        // If it's a directory
                        if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                        {
                            Directory.CreateDirectory(destPath);
                            continue;
                        }

                        // Create containing directories
                        string parentDir = Path.GetDirectoryName(destPath);
                        // Parent folders are created here because an archive may contain file
                        // entries with no separate directory entries.
                        if (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
                        {
                            Directory.CreateDirectory(parentDir);
                        }

                        // One report is made before each file starts, giving the bytes written so
                        // far.
                        if (progressCallback != null)
                        {
                            double progress = (double)extractedSoFar / totalUncompressed;
                            progressCallback(entry.Name, progress, extractedSoFar, totalUncompressed);
                        }

                        // Extract file
                        using (Stream entryStream = entry.Open())
                        using (FileStream fileStream = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            int bytesRead;
                            while ((bytesRead = entryStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileStream.Write(buffer, 0, bytesRead);
                                extractedSoFar += bytesRead;

                                // Intermediate reports fire each time the running total passes
                                // a multiple of 512 KB, whatever the earlier files' sizes were.
                                // A read is at most 64 KB, so it crossed one exactly when the
                                // total now lies less than that read's length past a multiple.
                                if (progressCallback != null && (extractedSoFar % (512 * 1024)) < bytesRead) // Update every 512KB for smooth progress
                                {
                                    // For example, a running total of 491,520 bytes plus a
                                    // 65,536-byte read gives 557,056. Since 557,056 mod 524,288 is
                                    // 32,768, which is below 65,536, one report fires here with
                                    // 557,056 divided by the total as its progress.
                                    double progress = (double)extractedSoFar / totalUncompressed;
                                    progressCallback(entry.Name, progress, extractedSoFar, totalUncompressed);
                                }
                            }
                        }
                    }

                    if (progressCallback != null)
                    {
                        // The last report always says 1.0 and uses "Done" in place of an entry
                        // name.
                        progressCallback("Done", 1.0, totalUncompressed, totalUncompressed);
                    }
                }
            }
        }

        /// <summary>
        /// Creates desktop shortcut
        /// </summary>
        public static void CreateDesktopShortcut(string installDir)
        {
            // Any failure is swallowed, so the shortcut may simply not be created.
            try
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string lnkPath = Path.Combine(desktopPath, "Paprwork.lnk");
                string targetExe = Path.Combine(installDir, "Paprwork.exe");
                string iconPath = Path.Combine(installDir, "icon.ico");

                // Without icon.ico the shortcut uses the exe's own icon; CreateShortcut appends
                // the ",0" index.
                if (!File.Exists(iconPath))
                {
                    iconPath = targetExe;
                }

                CreateShortcut(lnkPath, targetExe, installDir, iconPath, "Paprwork PDF Tools");
            }
            catch { }
        }

        /// <summary>
        /// Creates Start Menu shortcuts
        /// </summary>
        public static void CreateStartMenuShortcuts(string installDir)
        {
            try
            {
                // SpecialFolder.Programs is the current user's Start Menu Programs folder, and a
                // Paprwork subfolder is created inside it.
                string startMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Paprwork");
                Directory.CreateDirectory(startMenuDir);

                string lnkPath = Path.Combine(startMenuDir, "Paprwork.lnk");
                string targetExe = Path.Combine(installDir, "Paprwork.exe");
                string iconPath = Path.Combine(installDir, "icon.ico");

                if (!File.Exists(iconPath))
                {
                    iconPath = targetExe;
                }

                CreateShortcut(lnkPath, targetExe, installDir, iconPath, "Paprwork PDF Tools");

                // Create uninstall shortcut
                string uninstallPath = Path.Combine(installDir, "Uninstall.exe");
                // The uninstall shortcut is made only when Uninstall.exe came with the payload,
                // and it reuses the application icon.
                if (File.Exists(uninstallPath))
                {
                    string uninstallLnkPath = Path.Combine(startMenuDir, "Uninstall Paprwork.lnk");
                    CreateShortcut(uninstallLnkPath, uninstallPath, installDir, iconPath, "Uninstall Paprwork");
                }
            }
            catch { }
        }

        /// <summary>
        /// If the WScript.Shell ProgID isn't registered, the type is null and nothing is created.
        /// Because of dynamic, member calls are bound at run time, so binding or COM errors surface
        /// as exceptions that the catch here swallows.
        /// </summary>
        private static void CreateShortcut(string lnkPath, string targetPath, string workingDir, string iconLocation, string description)
        {
            // Create shortcut through the late-bound WScript.Shell COM object
            try
            {
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType != null)
                {
                    dynamic shell = Activator.CreateInstance(shellType);
                    dynamic shortcut = shell.CreateShortcut(lnkPath);
                    shortcut.TargetPath = targetPath;
                    shortcut.WorkingDirectory = workingDir;
                    // ",0" selects the first icon resource in the file.
                    shortcut.IconLocation = iconLocation + ",0";
                    shortcut.Description = description;
                    shortcut.Save();
                }
            }
            catch { }
        }

        /// <summary>
        /// Registers right-click PDF submenu registry keys in HKCU
        /// </summary>
        public static void RegisterContextMenu(string installDir)
        {
            string exePath = Path.Combine(installDir, "Paprwork.exe");
            string iconPath = Path.Combine(installDir, "icon.ico");

            // A missing icon.ico makes the menus use the exe's first icon, written with an
            // explicit ",0" index, while an existing .ico file is used as is.
            if (!File.Exists(iconPath))
            {
                iconPath = exePath + ",0";
            }

            // Each key is the registry verb name and maps to a pair of the menu label and the tool
            // argument passed to the exe.
            var menus = new System.Collections.Generic.Dictionary<string, Tuple<string, string>>
            {
                { "PaprworkMerge", Tuple.Create("Merge with Paprwork", "--tool=merge") },
                { "PaprworkCompress", Tuple.Create("Compress with Paprwork", "--tool=compress") },
                { "PaprworkPurge", Tuple.Create("Purge Metadata with Paprwork", "--tool=purge") },
                { "PaprworkRedact", Tuple.Create("Redact with Paprwork", "--tool=redact") },
                { "PaprworkSplit", Tuple.Create("Split with Paprwork", "--tool=split") }
            };

            foreach (var kvp in menus)
            {
                try
                {
                    // Keys under SystemFileAssociations\.pdf add the verb for .pdf files whichever
                    // program owns the extension, and under HKCU they apply to the current user
                    // only.
                    string shellPath = @"Software\Classes\SystemFileAssociations\.pdf\shell\" + kvp.Key;

                    // Set menu label and icon
                    using (RegistryKey shellKey = Registry.CurrentUser.CreateSubKey(shellPath))
                    {
                        if (shellKey != null)
                        {
                            // The empty name sets the key's default value, which Explorer shows as
                            // the menu text.
                            shellKey.SetValue("", kvp.Value.Item1);
                            shellKey.SetValue("Icon", iconPath);
                        }
                    }

                    // Set execution command
                    using (RegistryKey cmdKey = Registry.CurrentUser.CreateSubKey(shellPath + @"\command"))
                    {
                        if (cmdKey != null)
                        {
                            // This produces, for example, "…\Paprwork.exe" "--tool=merge" "%1",
                            // and Explorer replaces %1 with the path of the clicked file.
                            cmdKey.SetValue("", string.Format("\"{0}\" \"{1}\" \"%1\"", exePath, kvp.Value.Item2));
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Registers uninstall entry in HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall
        /// </summary>
        public static void RegisterUninstallInfo(string installDir)
        {
            // Creates or overwrites the per-user uninstall entry, then stores the folder under
            // HKCU\Software\Paprwork.
            try
            {
                string uninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Paprwork";
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(uninstallKeyPath))
                {
                    if (key != null)
                    {
                        // These paths are recorded even if the files were never extracted.
                        string uninstallerExe = Path.Combine(installDir, "Uninstall.exe");
                        string iconPath = Path.Combine(installDir, "icon.ico");
                        if (!File.Exists(iconPath))
                        {
                            iconPath = Path.Combine(installDir, "Paprwork.exe");
                        }

                        key.SetValue("DisplayName", "Paprwork");
                        key.SetValue("DisplayVersion", "2.0.0");
                        key.SetValue("Publisher", "PELRORA Labs");
                        key.SetValue("InstallLocation", installDir);
                        // The quotes keep paths with spaces intact, and the quiet form adds /S for
                        // a no-UI uninstall.
                        key.SetValue("UninstallString", "\"" + uninstallerExe + "\"");
                        key.SetValue("QuietUninstallString", "\"" + uninstallerExe + "\" /S");
                        key.SetValue("DisplayIcon", iconPath);
                        // InstallDate is written as yyyyMMdd, the format this uninstall-entry
                        // value uses.
                        key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                        // A DWORD of 1 for NoModify and NoRepair leaves only the uninstall action
                        // in the Windows programs list.
                        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                        key.SetValue("URLInfoAbout", "https://labs.pelrora.example");

                        // Estimate installed size in KB
                        long sizeKB = 320000; // fallback 320 MB
                        try
                        {
                            long actual = 0;
                            DirectoryInfo di = new DirectoryInfo(installDir);
                            foreach (FileInfo fi in di.GetFiles("*", SearchOption.AllDirectories))
                            {
                                actual += fi.Length;
                            }
                            // Integer division truncates, so 5,242,880 bytes becomes 5120 KB and
                            // any remainder under 1 KB is dropped.
                            sizeKB = actual / 1024;
                        }
                        catch { }
                        // EstimatedSize is a DWORD, so the long is cast to int before it is
                        // stored.
                        key.SetValue("EstimatedSize", (int)sizeKB, RegistryValueKind.DWord);
                    }
                }

                // Save custom install directory key for launcher
                using (RegistryKey appKey = Registry.CurrentUser.CreateSubKey(@"Software\Paprwork"))
                {
                    if (appKey != null)
                    {
                        // The empty name writes the install folder as the default value of
                        // HKCU\Software\Paprwork.
                        appKey.SetValue("", installDir);
                    }
                }
            }
            catch { }
        }
    }
}
