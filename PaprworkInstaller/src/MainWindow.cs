/*
 * Shows the setup options in a borderless WPF window, runs the install steps on a pool thread,
 * then swaps the window's content for a success panel. The constructor builds the whole tree once
 * through BuildUI, prefilled from the InstallOptions it is given. Clicking Install copies the
 * controls' state back into that same object before any work starts. After that, the worker reads
 * only that object and the captured folder. The _running flag links the Closing handler to the
 * worker, so closing is refused from the moment the work is queued until it has ended, whether it
 * succeeded or failed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Paprwork.Installer
{
    /// <summary>
    /// The UI is built entirely in code; the fields keep the controls that StartInstall, the worker
    /// and ShowSuccess still need after BuildUI returns.
    /// </summary>
    public class MainWindow : Window
    {
        /// <summary>
        /// Fixed palette as plain RGB values, each wrapped in a new SolidColorBrush where it is
        /// used; some entries share values, such as ColorWhite and ColorCard, or ColorBlack and
        /// ColorTextPrimary.
        /// </summary>
        private static readonly Color ColorWhite = Color.FromRgb(255, 255, 255);
        private static readonly Color ColorBackground = Color.FromRgb(250, 250, 252);
        private static readonly Color ColorCard = Color.FromRgb(255, 255, 255);
        private static readonly Color ColorBorderSubtle = Color.FromRgb(228, 231, 236);
        private static readonly Color ColorBorderMedium = Color.FromRgb(212, 216, 223);
        private static readonly Color ColorBlack = Color.FromRgb(9, 9, 11);
        private static readonly Color ColorSlateDark = Color.FromRgb(59, 66, 82);
        private static readonly Color ColorTextPrimary = Color.FromRgb(9, 9, 11);
        private static readonly Color ColorTextSecondary = Color.FromRgb(82, 82, 91);
        private static readonly Color ColorTextMuted = Color.FromRgb(113, 113, 122);
        private static readonly Color ColorEmeraldPrimary = Color.FromRgb(5, 150, 105);
        private static readonly Color ColorEmeraldBg = Color.FromRgb(236, 253, 245);

        // The size that RegisterUninstallInfo falls back to (320000 KB) is what the install needs.
        private const long RequiredBytes = 320000L * 1024;

        /// <summary>
        /// Shared with the caller: StartInstall overwrites its five fields from the controls, so
        /// after a click it holds what the user chose rather than the parsed defaults.
        /// </summary>
        private readonly InstallOptions _options;
        /// <summary>
        /// Holds everything below the header; ShowSuccess clears it, so the controls kept in the
        /// fields below are detached once an install succeeds.
        /// </summary>
        private StackPanel _mainStack;
        private TextBox _dirBox;
        private CheckBox _desktopBox;
        private CheckBox _startMenuBox;
        private CheckBox _contextMenuBox;
        private CheckBox _launchBox;
        private TextBlock _statusText;
        private ProgressBar _progressBar;
        /// <summary>
        /// True from the moment Install passes the space check until the worker reports back. Only
        /// the UI thread writes it, since both resets go through Dispatcher.Invoke, and the Closing
        /// handler reads it on every close attempt.
        /// </summary>
        private bool _running;
        private Button _installBtn;
        private Button _cancelBtn;

        public MainWindow(InstallOptions options)
        {
            _options = options;
            this.Title = "Paprwork Setup";
            this.Width = 520;
            this.Height = 470;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Borderless and transparent like the uninstaller, so the rounded card with its
            // shadow is the whole frame.
            this.WindowStyle = WindowStyle.None;
            // WPF allows a transparent window only when WindowStyle is None, which is why the
            // style is set just above.
            this.AllowsTransparency = true;
            this.Background = Brushes.Transparent;
            this.ResizeMode = ResizeMode.NoResize;

            // BuildUI reads _options to prefill the folder box and check boxes, so it must run
            // after that field is assigned.
            this.BuildUI();
        }

        private void BuildUI()
        {
            // The 8 px margin leaves a transparent strip inside the window for the drop shadow to
            // draw in; the card itself is the visible frame.
            Border rootCard = new Border
            {
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(ColorBackground),
                BorderBrush = new SolidColorBrush(ColorBorderSubtle),
                BorderThickness = new Thickness(1),
                SnapsToDevicePixels = true,
                Margin = new Thickness(8)
            };
            // The shadow colour is a dark slate at full alpha; all of its faintness comes from the
            // 0.08 Opacity.
            rootCard.Effect = new DropShadowEffect
            {
                Color = Color.FromArgb(255, 15, 23, 42),
                BlurRadius = 16,
                ShadowDepth = 3,
                Opacity = 0.08
            };

            Grid grid = new Grid();
            // Row 0 is the fixed 40 px header strip; row 1 takes the rest of the height for
            // _mainStack.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The top corners match the card's 8 px radius, so the white header does not square
            // off the card's rounded top.
            Border header = new Border
            {
                Background = new SolidColorBrush(ColorWhite),
                CornerRadius = new CornerRadius(8, 8, 0, 0),
                BorderThickness = new Thickness(0)
            };
            // With no title bar, dragging the header is the only way to move the window. DragMove
            // is called only while the left button is down, since WPF throws if it is called
            // otherwise.
            header.MouseLeftButtonDown += (s, e) => { if (e.LeftButton == MouseButtonState.Pressed) DragMove(); };

            Grid headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The title fills column 0; the close button takes only its own width in column 1.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            TextBlock titleTx = new TextBlock
            {
                Text = "Paprwork Setup",
                Foreground = new SolidColorBrush(ColorTextSecondary),
                FontSize = 11.5,
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(14, 0, 0, 0)
            };
            headerGrid.Children.Add(titleTx);

            // A height of 39 keeps the button inside the 40 px header row.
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
            // Closing is refused while the install runs, since the process would end and take
            // the worker thread with it, leaving the install half done.
            closeBtn.Click += (s, e) => Close();
            // Cancel, this close button and the success panel's button all go through Close, so
            // this one handler guards them all. The flag is read at each attempt, not captured
            // when the handler is attached.
            Closing += (s, e) => { e.Cancel = _running; };
            headerGrid.Children.Add(closeBtn);
            Grid.SetColumn(closeBtn, 1);

            header.Child = headerGrid;
            grid.Children.Add(header);
            Grid.SetRow(header, 0);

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

            // A corner radius of 10 is half the 20 px height, which rounds the badge into a pill.
            Border captionBadge = new Border
            {
                Background = new SolidColorBrush(ColorBlack),
                Height = 20,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(8, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                SnapsToDevicePixels = true
            };
            captionBadge.Child = new TextBlock
            {
                Text = "from Pelrora Labs",
                Foreground = Brushes.White,
                FontSize = 9,
                FontFamily = new System.Windows.Media.FontFamily("Consolas, JetBrains Mono, monospace"),
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            logoPanel.Children.Add(captionBadge);

            _mainStack.Children.Add(logoPanel);

            Border optionsBorder = new Border
            {
                Background = new SolidColorBrush(ColorCard),
                BorderThickness = new Thickness(0),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 14)
            };
            optionsBorder.Effect = new DropShadowEffect
            {
                Color = Color.FromArgb(255, 15, 23, 42),
                BlurRadius = 8,
                ShadowDepth = 1,
                Opacity = 0.04
            };
            StackPanel optionsStack = new StackPanel();
            optionsStack.Children.Add(new TextBlock
            {
                Text = "Install folder",
                Foreground = new SolidColorBrush(ColorTextSecondary),
                FontSize = 11,
                FontWeight = FontWeights.Medium,
                Margin = new Thickness(0, 0, 0, 4)
            });
            // Free text with no check at this point; whatever it holds when Install is clicked
            // becomes the install folder.
            _dirBox = new TextBox
            {
                Text = _options.InstallDirectory,
                FontSize = 11,
                FontFamily = new System.Windows.Media.FontFamily("Consolas, JetBrains Mono, monospace"),
                Padding = new Thickness(4, 3, 4, 3),
                BorderBrush = new SolidColorBrush(ColorBorderMedium),
                Margin = new Thickness(0, 0, 0, 10)
            };
            optionsStack.Children.Add(_dirBox);
            // Each box starts in the state the parsed options give it. AddOption returns the box
            // so that StartInstall can read IsChecked later.
            _desktopBox = AddOption(optionsStack, "Create a desktop shortcut", _options.CreateDesktopShortcut);
            _startMenuBox = AddOption(optionsStack, "Create Start Menu shortcuts", _options.CreateStartMenuShortcut);
            _contextMenuBox = AddOption(optionsStack, "Add Paprwork tools to the right-click menu of PDF files", _options.RegisterContextMenu);
            _launchBox = AddOption(optionsStack, "Launch Paprwork when setup is done", _options.LaunchAfterInstall);
            optionsBorder.Child = optionsStack;
            _mainStack.Children.Add(optionsBorder);

            // What the install will replace or close is said before it starts.
            string installedVersion = InstallerEngine.GetExistingInstalledVersion();
            // Both notices are worked out once, while the window is built, and are not refreshed
            // if the state changes before Install is clicked.
            if (installedVersion != null)
            {
                AddNotice("Paprwork " + installedVersion + " is installed; its files will be replaced.");
            }
            if (InstallerEngine.IsPaprworkRunning())
            {
                AddNotice("Paprwork is running and will be closed.");
            }

            // Stays collapsed until Install is clicked; ellipsis trimming keeps a long file name
            // or error message on one line.
            _statusText = new TextBlock
            {
                Text = "Ready to proceed.",
                Foreground = new SolidColorBrush(ColorTextMuted),
                FontSize = 10.5,
                FontFamily = new System.Windows.Media.FontFamily("Consolas, JetBrains Mono, monospace"),
                Margin = new Thickness(0, 0, 0, 6),
                TextTrimming = TextTrimming.CharacterEllipsis,
                Visibility = Visibility.Collapsed
            };
            _mainStack.Children.Add(_statusText);

            // A Maximum of 1 lets the extraction fraction go straight into Value. The bar stays
            // indeterminate through the closing and cleaning steps until the first extraction
            // report.
            _progressBar = new ProgressBar
            {
                Height = 4,
                Maximum = 1,
                Background = new SolidColorBrush(ColorBorderSubtle),
                Foreground = new SolidColorBrush(ColorEmeraldPrimary),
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
            // After an error this button reads Close; by then _running is false, so the Closing
            // handler lets it through.
            _cancelBtn.Click += (s, e) => Close();
            btnPanel.Children.Add(_cancelBtn);

            _installBtn = new Button
            {
                Content = "Install",
                Width = 100,
                Height = 34,
                Background = new SolidColorBrush(ColorBlack),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.SemiBold,
                FontSize = 11.5
            };
            _installBtn.Click += StartInstall;
            btnPanel.Children.Add(_installBtn);

            _mainStack.Children.Add(btnPanel);

            grid.Children.Add(_mainStack);
            Grid.SetRow(_mainStack, 1);

            rootCard.Child = grid;
            this.Content = rootCard;
        }

        /// <summary>
        /// Appends a styled check box to the given panel and returns it; the order of the calls
        /// sets the order on screen.
        /// </summary>
        private CheckBox AddOption(StackPanel panel, string text, bool isChecked)
        {
            CheckBox box = new CheckBox
            {
                Content = text,
                IsChecked = isChecked,
                Foreground = new SolidColorBrush(ColorTextPrimary),
                FontSize = 11.5,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 0, 5)
            };
            panel.Children.Add(box);
            return box;
        }

        /// <summary>
        /// Appends to _mainStack itself, so the notice's position depends on what was added before
        /// it. Called from BuildUI, it lands between the options card and the status line.
        /// </summary>
        private void AddNotice(string text)
        {
            _mainStack.Children.Add(new TextBlock
            {
                Text = text,
                Foreground = new SolidColorBrush(ColorTextSecondary),
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 6)
            });
        }

        /// <summary>
        /// Runs on the UI thread and reads every control before anything is queued, since the
        /// worker must not touch WPF controls that belong to the UI thread. A low-space result
        /// returns early with both buttons still enabled, so the user can change the folder and
        /// click again.
        /// </summary>
        private void StartInstall(object sender, RoutedEventArgs e)
        {
            _options.InstallDirectory = _dirBox.Text;
            _options.CreateDesktopShortcut = _desktopBox.IsChecked == true;
            _options.CreateStartMenuShortcut = _startMenuBox.IsChecked == true;
            _options.RegisterContextMenu = _contextMenuBox.IsChecked == true;
            _options.LaunchAfterInstall = _launchBox.IsChecked == true;
            string dir = _options.InstallDirectory;
            _statusText.Visibility = Visibility.Visible;

            // -1 means the free space is unknown, which does not stop the install.
            long freeBytes = InstallerEngine.GetAvailableFreeSpace(dir);
            if (freeBytes != -1 && freeBytes < RequiredBytes)
            {
                // Example: 200 MB free is 209,715,200 bytes, below the 327,680,000 required
                // (320000 × 1024). The message then reads "312 MB needed, 200 MB free", because
                // integer division drops the half from 312.5.
                _statusText.Text = string.Format("Not enough free space: {0} MB needed, {1} MB free.", RequiredBytes / (1024 * 1024), freeBytes / (1024 * 1024));
                return;
            }

            // Both buttons are disabled before the work is queued, so a second click cannot start
            // a second worker on the same folder.
            _installBtn.IsEnabled = false;
            _cancelBtn.IsEnabled = false;
            _running = true;
            _progressBar.Visibility = Visibility.Visible;
            // This first status matches the worker's first step.
            _statusText.Text = "Closing active application instances...";

            // The steps are those of the silent install, in the same order, on a pool thread so
            // the window keeps repainting; every UI change goes back through Dispatcher.Invoke.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    InstallerEngine.CloseRunningPaprwork();
                    // Pauses 300 ms between ending the app's processes and touching files in the
                    // folder.
                    Thread.Sleep(300);

                    // Cleaning runs only when the folder already holds something. Its status
                    // callback hops to the UI thread for each message.
                    if (InstallerEngine.HasExistingFiles(dir))
                    {
                        InstallerEngine.CleanPreviousInstallation(dir, status => Dispatcher.Invoke(() => { _statusText.Text = status; }));
                    }

                    // Creates the folder when it is new and does nothing if it already exists; an
                    // invalid path throws here and ends in the catch below.
                    Directory.CreateDirectory(dir);

                    // Each report carries a fraction from 0 to 1; the first one switches the bar
                    // from indeterminate to a real value.
                    InstallerEngine.ExtractPayload(dir, (name, fraction, done, total) => Dispatcher.Invoke(() =>
                    {
                        _statusText.Text = "Extracting " + name;
                        _progressBar.IsIndeterminate = false;
                        _progressBar.Value = fraction;
                    }));

                    Dispatcher.Invoke(() => { _statusText.Text = "Creating shortcuts and registry entries..."; });
                    // The optional steps follow the choices copied into _options before the worker
                    // started.
                    if (_options.CreateDesktopShortcut)
                    {
                        InstallerEngine.CreateDesktopShortcut(dir);
                    }
                    if (_options.CreateStartMenuShortcut)
                    {
                        InstallerEngine.CreateStartMenuShortcuts(dir);
                    }
                    if (_options.RegisterContextMenu)
                    {
                        InstallerEngine.RegisterContextMenu(dir);
                    }
                    // Runs on every install, whatever the boxes say. The tests show this is what
                    // later lets the options parser and the existing-install lookups find this
                    // folder.
                    InstallerEngine.RegisterUninstallInfo(dir);

                    string exePath = Path.Combine(dir, "Paprwork.exe");
                    // As in silent mode, the launch is skipped if the payload held no Paprwork.exe.
                    if (_options.LaunchAfterInstall && File.Exists(exePath))
                    {
                        // The working directory is set to the install folder, so the app does not
                        // start in the installer's current directory.
                        Process.Start(new ProcessStartInfo(exePath) { WorkingDirectory = dir });
                    }

                    // The flag and the success panel change together on the UI thread. ShowSuccess
                    // replaces all the controls, so the buttons left disabled are simply dropped.
                    Dispatcher.Invoke(() => { _running = false; ShowSuccess(dir); });
                }
                catch (Exception ex)
                {
                    // Any exception from any step ends up here, including one thrown back through
                    // a callback's Dispatcher.Invoke. Steps already done are not undone.
                    Dispatcher.Invoke(() =>
                    {
                        _running = false;
                        // The message is shown as it comes, trimmed with an ellipsis if it runs
                        // past one line.
                        _statusText.Text = "Error: " + ex.Message;
                        // Only Cancel comes back, as Close; Install stays disabled.
                        _cancelBtn.IsEnabled = true;
                        _cancelBtn.Content = "Close";
                    });
                }
            });
        }

        /// <summary>
        /// Reached only through Dispatcher.Invoke from the worker. Clearing _mainStack removes the
        /// options, notices, status line and buttons, leaving this panel and its Close button.
        /// </summary>
        private void ShowSuccess(string dir)
        {
            _mainStack.Children.Clear();

            StackPanel successPanel = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 40, 0, 0) };

            // A corner radius of 21 is half of the 42 px size, so the border draws as a circle.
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
            iconCircle.Child = new TextBlock
            {
                Text = "✓",
                FontSize = 20,
                Foreground = new SolidColorBrush(ColorEmeraldPrimary),
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            successPanel.Children.Add(iconCircle);

            successPanel.Children.Add(new TextBlock
            {
                Text = "Installation Complete",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(ColorTextPrimary),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 4)
            });

            successPanel.Children.Add(new TextBlock
            {
                Text = "Paprwork has been installed to " + dir,
                FontSize = 11.5,
                Foreground = new SolidColorBrush(ColorTextSecondary),
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            });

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
            // _running is already false when this panel appears, so Close goes through.
            finishBtn.Click += (s, e) => Close();
            successPanel.Children.Add(finishBtn);

            // The panel fades in over 200 ms, as in the uninstaller.
            successPanel.Opacity = 0;
            // Opacity is set to 0 first, so the panel does not show at full strength before the
            // animation's first frame.
            successPanel.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));

            _mainStack.Children.Add(successPanel);
        }
    }
}
