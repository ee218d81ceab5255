/*
 * Runs the install either through a WPF window or with no UI, depending on the command line. Parse
 * builds an InstallOptions whose constructor first fills defaults, reusing any registered install
 * folder, and then lets the arguments override them. A silent run calls the InstallerEngine steps
 * in a fixed order: stop running copies, empty an existing target, extract, add shortcuts and
 * context menu entries, write the uninstall registration, and optionally launch. It ends the
 * process with exit code 0, or writes the exception text to a temp-folder log and exits with 1.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace Paprwork.Installer
{
    public class InstallerApp : Application
    {
        /// <summary>
        /// WPF requires its UI thread to be a single-threaded apartment, so the attribute has to
        /// sit on the entry point that creates the window.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            InstallOptions options = InstallOptions.Parse(args);

            // The silent branch returns before any Application object exists, so no window is ever
            // created in that mode.
            if (options.IsSilent)
            {
                RunSilentInstall(options);
                return;
            }

            // Interactive launch
            InstallerApp app = new InstallerApp();
            app.Run(new MainWindow(options));
        }

        /// <summary>
        /// An exception that escapes any step skips every later step, including the uninstall
        /// registration. ExtractPayload throws when the payload is missing or a file can't be
        /// written, while several other InstallerEngine calls catch their own errors and never
        /// reach the handler below.
        /// </summary>
        private static void RunSilentInstall(InstallOptions options)
        {
            try
            {
                // Close existing instances of Paprwork and Uninstaller
                InstallerEngine.CloseRunningPaprwork();
                // This short pause gives processes that were just closed or killed time to release
                // file handles before the folder is emptied.
                Thread.Sleep(300);

                // If the folder exists and contains older app files, wipe it cleanly for a clean install
                if (InstallerEngine.HasExistingFiles(options.InstallDirectory))
                {
                    // A null status callback is passed because there is no UI to report progress
                    // to in silent mode.
                    InstallerEngine.CleanPreviousInstallation(options.InstallDirectory, null);
                }

                // Create target folder if it doesn't exist
                Directory.CreateDirectory(options.InstallDirectory);

                // Extract archive
                InstallerEngine.ExtractPayload(options.InstallDirectory, null);

                // Create shortcuts
                if (options.CreateDesktopShortcut)
                {
                    InstallerEngine.CreateDesktopShortcut(options.InstallDirectory);
                }

                if (options.CreateStartMenuShortcut)
                {
                    InstallerEngine.CreateStartMenuShortcuts(options.InstallDirectory);
                }

                // Register Context Menu entries
                if (options.RegisterContextMenu)
                {
                    InstallerEngine.RegisterContextMenu(options.InstallDirectory);
                }

                // Register Uninstall entry in Add or Remove Programs
                InstallerEngine.RegisterUninstallInfo(options.InstallDirectory);

                // This defaults to true and is cleared only by the /NORUN or /NORESTART arguments.
                if (options.LaunchAfterInstall)
                {
                    string exePath = Path.Combine(options.InstallDirectory, "Paprwork.exe");
                    // If the payload held no Paprwork.exe, the launch is skipped without error and
                    // the run still exits with 0.
                    if (File.Exists(exePath))
                    {
                        // The working directory is set to the install folder so that relative
                        // paths in the launched program resolve there.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exePath)
                        {
                            WorkingDirectory = options.InstallDirectory
                        });
                    }
                }

                // Success - close installer
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Logging is best effort, and the empty catch makes sure a failed log write still
                // reaches Exit(1).
                try
                {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "paprwork_install_err.log"), ex.ToString());
                }
                catch { }
                Environment.Exit(1);
            }
        }
    }

    /// <summary>
    /// Holds the settings for one install run; the constructor sets defaults and Parse overrides
    /// some of them from the arguments.
    /// </summary>
    public class InstallOptions
    {
        public bool IsSilent { get; set; }
        public string InstallDirectory { get; set; }
        public bool CreateDesktopShortcut { get; set; }
        public bool CreateStartMenuShortcut { get; set; }
        public bool RegisterContextMenu { get; set; }
        public bool LaunchAfterInstall { get; set; }

        /// <summary>
        /// Each construction reads the registry, so building an InstallOptions is not free of side
        /// effects.
        /// </summary>
        public InstallOptions()
        {
            IsSilent = false;

            // Determine if existing install path exists in registry to default
            string existingPath = InstallerEngine.GetExistingInstallLocation();
            // A registered location is reused only while that folder still exists; otherwise the
            // per-user default LocalApplicationData\Programs\Paprwork is used.
            if (!string.IsNullOrEmpty(existingPath) && Directory.Exists(existingPath))
            {
                InstallDirectory = existingPath;
            }
            else
            {
                InstallDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Paprwork");
            }

            // Parse has no flag that clears these three, so they stay on in every silent run.
            CreateDesktopShortcut = true;
            CreateStartMenuShortcut = true;
            RegisterContextMenu = true;
            LaunchAfterInstall = true;
        }

        /// <summary>
        /// Arguments are trimmed and compared case-insensitively, unknown ones are ignored, and
        /// when a flag repeats the last one wins. A null array yields the defaults.
        /// </summary>
        public static InstallOptions Parse(string[] args)
        {
            InstallOptions options = new InstallOptions();

            if (args == null)
            {
                return options;
            }

            foreach (string arg in args)
            {
                if (string.IsNullOrEmpty(arg))
                {
                    continue;
                }

                string normalizedArg = arg.Trim();

                // Silent flags
                if (normalizedArg.Equals("/S", StringComparison.OrdinalIgnoreCase) ||
                    normalizedArg.Equals("--silent", StringComparison.OrdinalIgnoreCase) ||
                    normalizedArg.Equals("-s", StringComparison.OrdinalIgnoreCase))
                {
                    options.IsSilent = true;
                }
                // Install directory flag: /D=C:\My\Path or --dir="C:\My\Path"
                else if (normalizedArg.StartsWith("/D=", StringComparison.OrdinalIgnoreCase))
                {
                    // "/D=" is three characters. For example, /D="C:\Apps\P" gives "C:\Apps\P"
                    // with quotes after Substring(3), and Trim('"') then leaves C:\Apps\P.
                    options.InstallDirectory = normalizedArg.Substring(3).Trim('\"');
                }
                else if (normalizedArg.StartsWith("--dir=", StringComparison.OrdinalIgnoreCase))
                {
                    // "--dir=" is six characters, so --dir=D:\Tools gives D:\Tools.
                    options.InstallDirectory = normalizedArg.Substring(6).Trim('\"');
                }
                // Disable autolaunch flag
                else if (normalizedArg.Equals("/NORESTART", StringComparison.OrdinalIgnoreCase) ||
                         normalizedArg.Equals("/NORUN", StringComparison.OrdinalIgnoreCase))
                {
                    options.LaunchAfterInstall = false;
                }
            }

            return options;
        }
    }
}
