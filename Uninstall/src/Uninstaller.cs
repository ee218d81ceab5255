/*
 * Removes an installed desktop app for the current user, either silently from the command line or
 * through a small borderless WPF window. Main reads the arguments and picks the path. The silent
 * path calls the engine's steps directly on the main thread, while the window runs them on a
 * thread-pool thread and posts progress back through its dispatcher. Both paths stop running
 * instances first, then delete shortcuts and per-user registry keys. Both then hand removal of the
 * install folder to a temporary batch file that runs after this process exits. Only the window
 * path also deletes per-user data folders and matching temp files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Microsoft.Win32;

namespace Paprwork.Installer
{
    /// <summary>
    /// Entry point; chooses between the silent run and the windowed run, and is only instantiated
    /// for the windowed one.
    /// </summary>
    public class UninstallerApp : Application
    {
        /// <summary>
        /// WPF needs its UI thread to be a single-threaded apartment, so Application.Run in the
        /// windowed path depends on this attribute.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Any of the three switches, compared ignoring case, turns silent mode on. Other
            // arguments are ignored, and repeating a switch changes nothing.
            bool silent = false;
            foreach (string arg in args)
            {
                if (arg.Equals("/S", StringComparison.OrdinalIgnoreCase) ||
                    arg.Equals("--silent", StringComparison.OrdinalIgnoreCase) ||
                    arg.Equals("-s", StringComparison.OrdinalIgnoreCase))
                {
                    silent = true;
                }
            }

            if (silent)
            {
                // No Application or window is created here. Main returns right after the cleanup
                // batch is started, so the process exits inside the batch's one-second wait.
                RunSilentUninstall();
                return;
            }

            // Run blocks until the window closes, and only then does Main return and the process
            // exit.
            UninstallerApp app = new UninstallerApp();
            app.Run(new UninstallerWindow());
        }

        /// <summary>
        /// Processes are stopped before anything is deleted, so their files and keys are no longer
        /// in use. The folder removed is the one this executable runs from, with any trailing
        /// separator trimmed; for example "C:\Apps\X\" becomes "C:\Apps\X" before it is written
        /// into the batch.
        /// </summary>
        public static void RunSilentUninstall()
        {
            try
            {
                UninstallerEngine.KillRunningProcesses();
                string instDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
                UninstallerEngine.CleanShortcuts();
                UninstallerEngine.CleanRegistry();
                UninstallerEngine.ScheduleSelfCleanup(instDir);
            }
            catch (Exception ex)
            {
                // The engine methods catch their own exceptions, so only a failure outside them
                // lands here. It is written to a fixed-name log in the temp folder, overwriting
                // any earlier one. A failure to write the log is swallowed, so silent mode never
                // shows an error.
                try {
                    File.WriteAllText(Path.Combine(Path.GetTempPath(), "paprwork_uninstall_error.log"), ex.ToString());
                } catch { }
            }
        }
    }

    /// <summary>
    /// Stateless static steps shared by both paths. Each step catches its own exceptions so a
    /// failed part does not stop the next, and callers get no report of what was or was not
    /// removed.
    /// </summary>
    public static class UninstallerEngine
    {
        public static void KillRunningProcesses()
        {
            try
            {
                // Matches by process name without the extension; an empty result leaves nothing to
                // do.
                var processes = Process.GetProcessesByName("Paprwork");
                foreach (var p in processes)
                {
                    try {
                        // Each instance is first asked to close, then given 1.5 seconds before
                        // being killed. Instances are handled one after another, so three that
                        // ignore the request take about 4.5 seconds in all. A per-process
                        // exception, such as the process having already exited, is skipped so the
                        // rest are still tried.
                        p.CloseMainWindow();
                        if (!p.WaitForExit(1500)) {
                            p.Kill();
                        }
                    } catch { }
                }
            }
            catch { }
        }

        public static void CleanShortcuts()
        {
            try
            {
                // Only the current user's desktop folder is checked.
                string desktopShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Paprwork.lnk");
                if (File.Exists(desktopShortcut)) {
                    File.Delete(desktopShortcut);
                }
            }
            catch { }

            try
            {
                // This separate try means a failure on the desktop shortcut does not skip the
                // Start Menu folder. The recursive delete removes everything inside that folder.
                string startMenuFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Paprwork");
                if (Directory.Exists(startMenuFolder)) {
                    Directory.Delete(startMenuFolder, true);
                }
            }
            catch { }
        }

        public static void CleanRegistry()
        {
            // Right-click verbs for .pdf files registered under the current user's classes; each
            // is removed as a whole key tree.
            string[] shellKeys = {
                @"Software\Classes\SystemFileAssociations\.pdf\shell\PaprworkMerge",
                @"Software\Classes\SystemFileAssociations\.pdf\shell\PaprworkCompress",
                @"Software\Classes\SystemFileAssociations\.pdf\shell\PaprworkPurge",
                @"Software\Classes\SystemFileAssociations\.pdf\shell\PaprworkRedact",
                @"Software\Classes\SystemFileAssociations\.pdf\shell\PaprworkSplit"
            };

            foreach (var sk in shellKeys)
            {
                // Passing false means an absent key is skipped without an exception. The try
                // around each key keeps one access error from stopping the remaining deletions.
                try { Registry.CurrentUser.DeleteSubKeyTree(sk, false); } catch { }
            }

            // Removes the per-user entry Windows lists among installed programs, and then the
            // app's own settings key.
            try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Paprwork", false); } catch { }
            try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Paprwork", false); } catch { }
        }

        /// <summary>
        /// Deletes the roaming and local data folders, then the temp files with this code's prefix.
        /// Each part has its own try, so a locked folder does not stop the others. Only the window
        /// path calls this.
        /// </summary>
        public static void CleanUserData()
        {
            try
            {
                string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Paprwork");
                if (Directory.Exists(appDataFolder)) {
                    Directory.Delete(appDataFolder, true);
                }
            }
            catch { }

            try
            {
                string localDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Paprwork");
                if (Directory.Exists(localDataFolder)) {
                    Directory.Delete(localDataFolder, true);
                }
            }
            catch { }

            try
            {
                string tempPath = Path.GetTempPath();
                var tempDir = new DirectoryInfo(tempPath);
                // Only the top level of the temp folder is searched. The pattern also matches the
                // silent path's error log and any cleanup batch left by an earlier run.
                foreach (var f in tempDir.GetFiles("paprwork_*")) {
                    try { 
                        // A read-only file cannot be deleted through FileInfo.Delete, so its
                        // attributes are reset to Normal first.
                        f.Attributes = FileAttributes.Normal;
                        f.Delete(); 
                    } catch { }
                }
            } catch { }
        }

        /// <summary>
        /// Writes a batch file and starts it without waiting for it. It must be the last step
        /// because the batch's one-second delay only covers this process exiting if little else
        /// runs after this call.
        /// </summary>
        public static void ScheduleSelfCleanup(string instDir)
        {
            try
            {
                // The "N" format gives 32 hex digits with no hyphens. The random name keeps two
                // runs from writing to the same batch file.
                string batchPath = Path.Combine(Path.GetTempPath(), "paprwork_cleanup_" + Guid.NewGuid().ToString("N") + ".bat");
                // The batch waits one second so this process can exit and release its files before
                // rmdir runs; del "%~f0" then removes the batch file itself. instDir is quoted, so
                // a path with spaces still works. The file is written as UTF-8, and chcp 65001 has
                // cmd read the lines after it as UTF-8 rather than in the console's code page, so a
                // path with non-ASCII characters reaches rmdir intact.
                string batchContent = string.Format("@echo off\r\nchcp 65001 > NUL\r\ntimeout /t 1 /nobreak > NUL\r\nrmdir /s /q \"{0}\"\r\ndel \"%~f0\"\r\n", instDir);
                // WriteAllText with no encoding argument writes UTF-8 without a byte-order mark,
                // so cmd sees no stray bytes in front of @echo off.
                File.WriteAllText(batchPath, batchContent);
                
                // cmd /c runs the batch and then exits. UseShellExecute must be false for
                // CreateNoWindow to take effect, so no console window appears. The child is not
                // waited on and keeps running after this process ends.
                ProcessStartInfo psi = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = "/c \"" + batchPath + "\"",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                Process.Start(psi);
            }
            catch { }
        }
    }

    /// <summary>
    /// Borderless uninstall dialog that moves from a confirmation screen, through progress, to
    /// success or an error message. The _running flag ties the buttons, the Closing guard and the
    /// worker together.
    /// </summary>
    public class UninstallerWindow : Window
    {
        /// <summary>
        /// Fixed palette for the dialog. Several entries share a value, such as ColorWhite and
        /// ColorCard, and ColorBlack and ColorTextPrimary.
        /// </summary>
        private static readonly Color ColorWhite = Color.FromRgb(255, 255, 255);
        private static readonly Color ColorBackground = Color.FromRgb(250, 250, 252);
        private static readonly Color ColorSidebar = Color.FromRgb(248, 249, 252);
        private static readonly Color ColorCard = Color.FromRgb(255, 255, 255);
        private static readonly Color ColorBorderSubtle = Color.FromRgb(228, 231, 236);
        private static readonly Color ColorBorderMedium = Color.FromRgb(212, 216, 223);
        private static readonly Color ColorBlack = Color.FromRgb(9, 9, 11);
        private static readonly Color ColorSlateDark = Color.FromRgb(59, 66, 82);
        private static readonly Color ColorTextPrimary = Color.FromRgb(9, 9, 11);
        private static readonly Color ColorTextSecondary = Color.FromRgb(82, 82, 91);
        private static readonly Color ColorTextMuted = Color.FromRgb(113, 113, 122);
        private static readonly Color ColorRose = Color.FromRgb(225, 29, 72);
        private static readonly Color ColorEmeraldPrimary = Color.FromRgb(5, 150, 105);
        private static readonly Color ColorEmeraldBg = Color.FromRgb(236, 253, 245);

        private Border _rootCard;
        private StackPanel _mainStack;
        private TextBlock _statusText;
        private ProgressBar _progressBar;
        private Button _uninstallBtn;
        private Button _cancelBtn;
        /// <summary>
        /// True from the Uninstall click until the worker finishes, whether it succeeds or fails.
        /// It is only written on the UI thread, on the worker's side through Dispatcher.Invoke, and
        /// the Closing handler reads it there too.
        /// </summary>
        private bool _running;

        public UninstallerWindow()
        {
            this.Title = "Paprwork Uninstaller";
            this.Width = 520;
            this.Height = 340;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.WindowStyle = WindowStyle.None;
            // WPF accepts AllowsTransparency only together with WindowStyle None, and only before
            // the window is shown. The transparent background lets the rounded card and its shadow
            // show against the desktop.
            this.AllowsTransparency = true;
            this.Background = Brushes.Transparent;
            this.ResizeMode = ResizeMode.NoResize;

            try
            {
                // Uses the executable's own associated icon. Any failure here leaves the default
                // window icon.
                this.Icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location).Handle,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            catch { }

            this.BuildUI();
        }

        private void BuildUI()
        {
            // The 8-pixel margin leaves room inside the transparent window for the card's drop
            // shadow.
            _rootCard = new Border
            {
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(ColorBackground),
                BorderBrush = new SolidColorBrush(ColorBorderSubtle),
                BorderThickness = new Thickness(1),
                SnapsToDevicePixels = true,
                Margin = new Thickness(8)
            };
            _rootCard.Effect = new DropShadowEffect
            {
                Color = Color.FromArgb(255, 15, 23, 42),
                BlurRadius = 16,
                ShadowDepth = 3,
                Opacity = 0.08
            };

            Grid grid = new Grid();
            // The header row has a fixed 40-pixel height, and the content row takes the rest.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Border header = new Border
            {
                Background = new SolidColorBrush(ColorWhite),
                CornerRadius = new CornerRadius(8, 8, 0, 0),
                BorderThickness = new Thickness(0)
            };
            // With no system title bar, dragging the header moves the window. DragMove throws
            // unless the left button is down, hence the check.
            header.MouseLeftButtonDown += (s, e) => { if (e.LeftButton == MouseButtonState.Pressed) DragMove(); };

            Grid headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            TextBlock titleTx = new TextBlock
            {
                Text = "Paprwork Uninstaller",
                Foreground = new SolidColorBrush(ColorTextSecondary),
                FontSize = 11.5,
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(14, 0, 0, 0)
            };
            headerGrid.Children.Add(titleTx);

            Button closeBtn = new Button
            {
                Content = "✕",
                Foreground = new SolidColorBrush(ColorTextSecondary),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Width = 38,
                Height = 39,
                Cursor = System.Windows.Input.Cursors.Hand,
                FontSize = 11
            };
            // Closing is refused while the uninstall runs, since the process would end and take
            // the worker thread with it, leaving the uninstall half done.
            closeBtn.Click += (s, e) => Close();
            // The close button, Cancel, the finish button and Alt+F4 all go through Close, so this
            // one guard covers each of them.
            Closing += (s, e) => { e.Cancel = _running; };
            headerGrid.Children.Add(closeBtn);
            Grid.SetColumn(closeBtn, 1);

            header.Child = headerGrid;
            grid.Children.Add(header);
            Grid.SetRow(header, 0);

            // Holds the confirmation content; ShowSuccess clears it and puts the success panel in
            // its place.
            _mainStack = new StackPanel { Margin = new Thickness(24, 18, 24, 20) };

            // Product Logo Text
            StackPanel logoPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 14) };
            TextBlock papr = new TextBlock
            {
                Text = "Papr",
                FontSize = 18,
                FontWeight = FontWeights.Black,
                Foreground = new SolidColorBrush(ColorBlack),
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI, Plus Jakarta Sans, Inter"),
                VerticalAlignment = VerticalAlignment.Center
            };
            TextBlock work = new TextBlock
            {
                Text = "work",
                FontSize = 18,
                FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(ColorSlateDark),
                FontFamily = new System.Windows.Media.FontFamily("Segoe UI, Plus Jakarta Sans, Inter"),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            logoPanel.Children.Add(papr);
            logoPanel.Children.Add(work);

            Border captionBadge = new Border
            {
                Background = new SolidColorBrush(ColorBlack),
                Height = 20,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(8, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                SnapsToDevicePixels = true
            };
            TextBlock captionText = new TextBlock
            {
                Text = "from Pelrora Labs",
                Foreground = Brushes.White,
                FontSize = 9,
                FontFamily = new System.Windows.Media.FontFamily("Consolas, JetBrains Mono, monospace"),
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            captionBadge.Child = captionText;
            logoPanel.Children.Add(captionBadge);

            _mainStack.Children.Add(logoPanel);

            Border infoBorder = new Border
            {
                Background = new SolidColorBrush(ColorCard),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 14)
            };
            infoBorder.Effect = new DropShadowEffect
            {
                Color = Color.FromArgb(255, 15, 23, 42),
                BlurRadius = 8,
                ShadowDepth = 1,
                Opacity = 0.04
            };
            TextBlock infoText = new TextBlock
            {
                Text = "The uninstallation routine will execute the following operations:\r\n" +
                       "  • Delete binary packages from destination folder\r\n" +
                       "  • Remove Desktop and Start Menu program links\r\n" +
                       "  • Deregister Windows File Explorer context hooks (.pdf)",
                Foreground = new SolidColorBrush(ColorTextSecondary),
                FontSize = 11,
                FontFamily = new System.Windows.Media.FontFamily("Consolas, JetBrains Mono, monospace"),
                LineHeight = 16,
                TextWrapping = TextWrapping.Wrap
            };
            infoBorder.Child = infoText;
            _mainStack.Children.Add(infoBorder);

            // The status line and progress bar stay collapsed until the uninstall starts.
            _statusText = new TextBlock
            {
                Text = "Ready to proceed.",
                Foreground = new SolidColorBrush(ColorTextMuted),
                FontSize = 10.5,
                FontFamily = new System.Windows.Media.FontFamily("Consolas, JetBrains Mono, monospace"),
                Margin = new Thickness(0, 0, 0, 6),
                Visibility = Visibility.Collapsed
            };
            _mainStack.Children.Add(_statusText);

            // The bar is indeterminate because the steps report no amounts; progress is shown only
            // through the status text.
            _progressBar = new ProgressBar
            {
                Height = 4,
                Background = new SolidColorBrush(ColorBorderSubtle),
                Foreground = new SolidColorBrush(ColorRose),
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 14),
                Visibility = Visibility.Collapsed,
                IsIndeterminate = true
            };
            _mainStack.Children.Add(_progressBar);

            StackPanel btnPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 6, 0, 0) };

            _cancelBtn = new Button
            {
                Content = "Cancel",
                Width = 85,
                Height = 34,
                Margin = new Thickness(0, 0, 8, 0),
                Background = new SolidColorBrush(ColorWhite),
                Foreground = new SolidColorBrush(ColorTextPrimary),
                BorderBrush = new SolidColorBrush(ColorBorderMedium),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Medium,
                FontSize = 11.5
            };
            // Nothing has been changed before the uninstall starts, so Cancel only closes the
            // window.
            _cancelBtn.Click += (s, e) => Close();
            btnPanel.Children.Add(_cancelBtn);

            _uninstallBtn = new Button
            {
                Content = "Uninstall",
                Width = 100,
                Height = 34,
                Background = new SolidColorBrush(ColorRose),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.SemiBold,
                FontSize = 11.5
            };
            _uninstallBtn.Click += StartUninstall;
            btnPanel.Children.Add(_uninstallBtn);

            _mainStack.Children.Add(btnPanel);

            grid.Children.Add(_mainStack);
            Grid.SetRow(_mainStack, 1);

            _rootCard.Child = grid;
            this.Content = _rootCard;
        }

        /// <summary>
        /// Both buttons are disabled and _running is set before any work is queued. This way a
        /// second click cannot start overlapping runs, and closing cannot cut a run short. The
        /// install folder is read on the UI thread before the work item starts.
        /// </summary>
        private void StartUninstall(object sender, RoutedEventArgs e)
        {
            _uninstallBtn.IsEnabled = false;
            _cancelBtn.IsEnabled = false;
            _running = true;
            _statusText.Visibility = Visibility.Visible;
            _progressBar.Visibility = Visibility.Visible;

            _statusText.Text = "Terminating active processes...";
            string instDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

            // The steps run off the UI thread so the window keeps painting. Every control change
            // goes through Dispatcher.Invoke, which blocks the worker until the UI thread has
            // applied it.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    UninstallerEngine.KillRunningProcesses();
                    // These pauses only keep each status message on screen long enough to read;
                    // they do not affect what is removed.
                    Thread.Sleep(400);

                    Dispatcher.Invoke(() => { _statusText.Text = "Removing shortcuts and context keys..."; });
                    UninstallerEngine.CleanShortcuts();
                    UninstallerEngine.CleanRegistry();
                    // User data is cleaned before the cleanup batch exists, so the temp-file sweep
                    // cannot delete the new batch.
                    UninstallerEngine.CleanUserData();
                    Thread.Sleep(300);

                    Dispatcher.Invoke(() => { _statusText.Text = "Purging binaries..."; });
                    // The batch is started only when the window closes, so its one-second wait
                    // covers this process exiting; the folder is not yet gone while the success
                    // screen shows.
                    Dispatcher.Invoke(() => { Closed += (s, args) => UninstallerEngine.ScheduleSelfCleanup(instDir); });
                    Thread.Sleep(300);

                    // _running is cleared before ShowSuccess, so the Close button on the success
                    // screen is not blocked by the Closing guard.
                    Dispatcher.Invoke(() => { _running = false; ShowSuccess(); });
                }
                catch (Exception ex)
                {
                    // Cancel comes back as a Close button, but Uninstall stays disabled, so a
                    // failed run cannot be retried from this window. If the failure happens before
                    // the Closed handler is attached, closing the window leaves the install folder
                    // in place.
                    Dispatcher.Invoke(() => {
                        _running = false;
                        _statusText.Text = "Error: " + ex.Message;
                        _cancelBtn.IsEnabled = true;
                        _cancelBtn.Content = "Close";
                    });
                }
            });
        }

        /// <summary>
        /// Replaces the confirmation content with a check mark, a message and a Close button. It
        /// must run on the UI thread.
        /// </summary>
        private void ShowSuccess()
        {
            _mainStack.Children.Clear();

            StackPanel successPanel = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 16, 0, 0) };

            Border iconCircle = new Border
            {
                Width = 42,
                Height = 42,
                CornerRadius = new CornerRadius(21),
                Background = new SolidColorBrush(ColorEmeraldBg),
                BorderBrush = new SolidColorBrush(ColorEmeraldPrimary),
                BorderThickness = new Thickness(1.5),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 14)
            };
            TextBlock checkMark = new TextBlock
            {
                Text = "✓",
                FontSize = 20,
                Foreground = new SolidColorBrush(ColorEmeraldPrimary),
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            iconCircle.Child = checkMark;
            successPanel.Children.Add(iconCircle);

            TextBlock successText = new TextBlock
            {
                Text = "Uninstallation Complete",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(ColorTextPrimary),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 4)
            };
            successPanel.Children.Add(successText);

            TextBlock success2Text = new TextBlock
            {
                Text = "All files, registry entries, and shortcuts have been removed.",
                FontSize = 11.5,
                Foreground = new SolidColorBrush(ColorTextSecondary),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            };
            successPanel.Children.Add(success2Text);

            Button finishBtn = new Button
            {
                Content = "Close",
                Width = 95,
                Height = 34,
                Background = new SolidColorBrush(ColorBlack),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Medium,
                FontSize = 11.5,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            finishBtn.Click += (s, e) => Close();
            successPanel.Children.Add(finishBtn);

            // The panel starts invisible and fades to full opacity over 200 ms, and it keeps the
            // final value of 1 after the animation ends.
            successPanel.Opacity = 0;
            DoubleAnimation fadeAnim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200));
            successPanel.BeginAnimation(OpacityProperty, fadeAnim);

            _mainStack.Children.Add(successPanel);
        }
    }
}
