/*
 * Base class for the ribbon application windows. It loads shared resources and wires keyboard
 * shortcuts, help launching, close prompting, window placement and user activity logging, and
 * leaves the ribbon, menus, prompting and command-line handling to derived windows. Help from F1,
 * the help button and formula editors all goes through LaunchHelpFile, which picks a localized or
 * default help file and opens it with a PDF reader found once in the registry or file system, or
 * else through the shell. Closing stores RestoreBounds in Settings, and OnStateChanged reads it
 * back once to place the window on a normal restore. SaveState persists settings only after
 * LoadState has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using SELRODEX.Kaluza.CFR.UserMgnt.Utilities;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.UserMgnt;
using DevComponents.WpfRibbon;
using System.Windows.Media;
using System.IO;
using System.Diagnostics;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;

namespace SELRODEX.Kaluza.UI.Common
{    /// <summary>
     /// Generalizes methods and logic common across Ribbon type applications in Kaluza.
     /// </summary>
    public abstract class KaluzaWindow : RibbonWindow, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Registers FormulaHelp once for every FormulaEditor in the process, with handledEventsToo
        /// set so help requests the editor already marked handled still reach it.
        /// </summary>
        static KaluzaWindow()
        {
            EventManager.RegisterClassHandler(typeof(FormulaEditor), FormulaEditor.FormulaHelpEvent, new RoutedEventHandler(FormulaHelp), true);
        }

        /// <summary>
        /// Identifier of the activity started by the last logged press; a negative value means none
        /// is open, and HandleEndActivity then does nothing. After each end it holds whatever
        /// Activity.EndActivity returned.
        /// </summary>
        private long CurrentActivityID = -1;

        /// <summary>
        /// Application resources are loaded first so later steps can find styles, close prompting
        /// defaults to on, and the activity logging hooks are added last.
        /// </summary>
        protected KaluzaWindow()
        {
            // Application.Current is null when running tests
            if (Application.Current != null)
            {
                AllStyles.LoadApplicationResources(Application.Current.Resources);
            }
            PerformClosePrompting = true;
            PreviewKeyDown += KaluzaWindow_PreviewKeyDown;
            Loaded += KaluzaWindow_Loaded;
            DragDropManager.RegisterDropWindow(this);
            KaluzaCursors.CurrentCursors.SetCursor(this, "Arrow");
            PlotControl.CursorProvider = KaluzaCursors.CurrentCursors;
            // Gestures are collected from CommandBindings at each key press, so bindings added by
            // derived windows and activities are logged as shortcuts.
            HookActivityLogging();
        }

        /// <summary>
        /// Runs once the derived window's ribbon, application menu and quick access toolbar exist,
        /// so the abstract properties are read here and not in the constructor. Setting
        /// CommandTarget on the menu items routes their commands to this window even when keyboard
        /// focus is elsewhere.
        /// </summary>
        private void KaluzaWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            RibbonHelpers.ClearLocallySetTitleFont(RibbonMain);
            AssignCommandTargets(ApplicationMenu.Items);
            AssignCommandTargets(QatMenu.Items);
        }

        public virtual void ReloadControlText()
        {
        }

        private void KaluzaWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 inside a formula editor is left to the editor's own help event, which
                // FormulaHelp handles with formula-specific arguments.
                if (!(e.OriginalSource is FormulaEditor))
                {
                    LaunchHelpFile(path => path);
                    e.Handled = true;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F)
            {
                // Alt+F arrives as a system key, so the letter is read from SystemKey; the
                // application menu opens and takes keyboard focus.
                ApplicationMenu.IsPopupOpen = true;
                Keyboard.Focus(ApplicationMenu);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handler for derived windows to attach to menu buttons. Right opens the button's popup
        /// and focuses the first ButtonDropDown found inside it, and Left closes the popup; other
        /// keys and senders of other types pass through unhandled.
        /// </summary>
        protected void ApplicationButtonPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ButtonDropDown menu = sender as ButtonDropDown;

            if (e.Key == Key.Right && menu != null)
            {
                menu.IsPopupOpen = true;
                FrameworkElement first = menu.Popup.Child.FindVisualChild<ButtonDropDown>();
                Keyboard.Focus(first);
                e.Handled = true;
            }
            else if (e.Key == Key.Left && menu != null)
            {
                menu.IsPopupOpen = false;
                e.Handled = true;
            }
        }

        protected void HelpClick(object sender, RoutedEventArgs e)
        {
            LaunchHelpFile(path => path);
        }

        /// <summary>
        /// getHelpArguments turns the quoted help file path into the reader's command-line
        /// arguments and is only called when a reader was found. The default file is HelpFilePath
        /// beside the entry assembly. When the UI culture differs from the default display
        /// language, a copy under a folder named after the culture, such as de-DE, replaces it if
        /// that copy exists. Returns on success; otherwise it throws a KaluzaException carrying the
        /// missing-file or open-error message.
        /// </summary>
        protected static void LaunchHelpFile(Func<string, string> getHelpArguments)
        {
            string helpFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), HelpFilePath);
            if (System.Threading.Thread.CurrentThread.CurrentUICulture != Settings.Default.Default_Options_Display_Language)
            {
                string localizedUserManual = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
                localizedUserManual = Path.Combine(localizedUserManual, HelpFilePath);
                if (File.Exists(localizedUserManual))
                {
                    helpFile = localizedUserManual;
                }
            }
            KaluzaMessage message;
            if (File.Exists(helpFile))
            {
                message = ShowHelpFile(helpFile, getHelpArguments);
                if (message == null)
                {
                    return; // Success!
                }
                else if (!string.IsNullOrEmpty(HelpReader))
                {
                    // There may have been an error launching the help reader that we found in the registry.
                    // We'll change plans and try again without the help reader.
                    _HelpReader = string.Empty;
                    // Setting the cache to empty rather than null stops later calls from searching
                    // again and makes ShowHelpFile open the file through the shell, so the null
                    // argument function is never invoked.
                    message = ShowHelpFile(helpFile, null);
                    if (message == null)
                    {
                        return; // Success!
                    }
                }
            }
            else
            {
                message = CommonMessages.HelpFileMissingError(helpFile);
            }

            // Reached when the file is missing, or when opening failed with no reader in use, or
            // when the shell retry failed as well.
            throw new KaluzaException(message);
        }

        /// <summary>
        /// Returns null on success, or an open-error message for each of the three caught exception
        /// types; any other exception propagates to LaunchHelpFile's caller.
        /// </summary>
        private static KaluzaMessage ShowHelpFile(String helpFile, Func<string, string> getHelpArguments)
        {
            // Quoting keeps a path that contains spaces together as one argument; the shell start
            // receives the quoted path as well.
            helpFile = '"' + helpFile + '"';

            try
            {
                if (!string.IsNullOrEmpty(HelpReader))
                {
                    Process.Start(HelpReader, getHelpArguments(helpFile));
                }
                else
                {
                    Process.Start(helpFile);
                }
                return null; // Success!
            }
            catch (ArgumentException)
            {
                return CommonMessages.HelpFileOpenError(helpFile);
            }
            catch (ObjectDisposedException)
            {
                return CommonMessages.HelpFileOpenError(helpFile);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return CommonMessages.HelpFileOpenError(helpFile);
            }
        }

        /// <summary>
        /// Searches only once, trying the registry first and then the file system. The result is
        /// cached in _HelpReader for the life of the process, or an empty string when both searches
        /// fail.
        /// </summary>
        private static string HelpReader
        {
            get
            {
                if (_HelpReader == null)
                {
                    _HelpReader = FindPdfReaderInRegistry();
                    if (!string.IsNullOrEmpty(_HelpReader))
                    {
                        return _HelpReader;
                    }
                    _HelpReader = FindPdfReaderInFileSystem();
                    if (!string.IsNullOrEmpty(_HelpReader))
                    {
                        return _HelpReader;
                    }
                    _HelpReader = string.Empty;
                }
                return _HelpReader;
            }
        }

        /// <summary>
        /// A value of null indicates no search has been performed yet. An empty string indicates the search failed.
        /// </summary>
        private static string _HelpReader;

        /// <summary>
        /// Follows the .pdf file association under HKEY_CLASSES_ROOT. The default value of .pdf
        /// gives a ProgID, and that key's CurVer default value, when present, names a ProgID that
        /// is tried first. For each ProgID, the Open and then the Read verb's shell command is read
        /// and its executable path extracted. Any exception, such as a denied key, yields null like
        /// a failed search.
        /// </summary>
        private static string FindPdfReaderInRegistry()
        {
            try
            {
                Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.ClassesRoot;
                string progId = GetRegistryValue(root, new[] { ".pdf" }, "", "");
                if (!string.IsNullOrEmpty(progId))
                {
                    string curver = GetRegistryValue(root, new[] { progId, "CurVer" }, "", "");
                    foreach (string clsId in new[] { curver, progId })
                    {
                        if (!string.IsNullOrEmpty(clsId))
                        {
                            foreach (string verb in new[] { "Open", "Read" })
                            {
                                string value = GetRegistryValue(root, new[] { clsId, "Shell", verb, "Command" }, "", "");
                                if (!string.IsNullOrEmpty(value))
                                {
                                    string path = GetPathFromCommand(value);
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        return path;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Opens each element of path in turn below root and returns the named value as a string;
        /// an empty name reads the key's default value. Returns defaultValue as soon as a key on
        /// the path is missing, or when the value is absent.
        /// </summary>
        private static string GetRegistryValue(Microsoft.Win32.RegistryKey root, IEnumerable<string> path, string name,
                                               string defaultValue)
        {
            Microsoft.Win32.RegistryKey subKey = root;
            foreach (string element in path)
            {
                subKey = subKey.OpenSubKey(element);
                if (subKey == null)
                {
                    return defaultValue;
                }
            }

            return subKey.GetValue(name, defaultValue).ToString();
        }

        /// <summary>
        /// Extracts the executable from a shell command line. Leading whitespace is skipped. A
        /// quoted start returns the text up to the closing quote, or to the end if the quote is
        /// never closed; otherwise the text runs up to the next whitespace. "C:\Apps\reader.exe"
        /// "%1" gives C:\Apps\reader.exe, C:\reader.exe /p gives C:\reader.exe, and an empty or
        /// all-whitespace command gives null.
        /// </summary>
        private static string GetPathFromCommand(string command)
        {
            for (int i = 0; i < command.Length; ++i)
            {
                char c = command[i];
                if (!char.IsWhiteSpace(c))
                {
                    if (c == '"')
                    {
                        // i moves past the opening quote, so the substring and the search for the
                        // closing quote both start after it.
                        for (int j = i = i + 1; j < command.Length; ++j)
                        {
                            c = command[j];
                            if (c == '\"')
                            {
                                return command.Substring(i, j - i);
                            }
                        }

                        return command.Substring(i);
                    }
                    else
                    {
                        for (int j = i + 1; j < command.Length; ++j)
                        {
                            c = command[j];
                            if (char.IsWhiteSpace(c))
                            {
                                return command.Substring(i, j - i);
                            }
                        }

                        return command.Substring(i);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fallback search: under each C:\Program Files* directory, it looks in one fixed vendor
        /// folder and returns the first executable matching each pattern in order, searching all
        /// subdirectories. Any exception, such as an inaccessible folder, ends the search with
        /// null.
        /// </summary>
        private static string FindPdfReaderInFileSystem()
        {
            try
            {
                foreach (string rootDir in Directory.GetDirectories(@"C:\", "Program Files*"))
                {
                    foreach (string adobeDir in Directory.GetDirectories(rootDir, "Adobe"))
                    {
                        foreach (string searchPattern in new[] { "AcroRd*.exe", "Acrobat.exe" })
                        {
                            foreach (string file in Directory.GetFiles(adobeDir, searchPattern, SearchOption.AllDirectories))
                            {
                                return file;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Class handler for every FormulaEditor's help event. When the event source is an editor,
        /// its GetFormulaHelpArguments builds the reader arguments from the quoted help path;
        /// otherwise the path is passed unchanged.
        /// </summary>
        private static void FormulaHelp(object sender, RoutedEventArgs e)
        {
            FormulaEditor editor = e.Source as FormulaEditor;

            // If the command sender is a formula editor, pass along the formula organism when opening help
            LaunchHelpFile(path => editor != null ? editor.GetFormulaHelpArguments(path) : path);
        }

        /// <summary>
        /// Derived windows return false to keep the window open; this is only consulted while
        /// PerformClosePrompting is true.
        /// </summary>
        protected abstract bool PromptBeforeClosing();

        /// <summary>
        /// Pending text box edits are committed before prompting so the prompt sees them. The
        /// restore bounds are saved even when closing is cancelled. An empty RestoreBounds stores
        /// the marker (-1, -1, 1150, 850), which OnStateChanged treats as a request to center the
        /// window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            CommonCommands.CommitTextBoxChanges(this);
            if (PerformClosePrompting)
            {
                e.Cancel = !PromptBeforeClosing();
            }

            if (this.RestoreBounds == Rect.Empty)
            {
                Settings.Default.RestoreBounds = new Rect(-1, -1, 1150, 850);
            }
            else
            {
                Settings.Default.RestoreBounds = this.RestoreBounds;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Settings are saved before any logout. When the application mode is not 0 and a user is
        /// logged in, that user is logged out, and if UserInfoCtrl reports a logout in progress the
        /// application restarts through Windows Forms.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            IsClosed = true;
            SaveState();
            DragDropManager.UnregisterDropWindow(this);
            if (ApplicationMode.CurrentMode != 0 && UserSession.CurrentLoginUser != null)
            {
                LogoutAssistant.Logout();
                if (UserInfoCtrl.IsLoggingOut)
                {
                    System.Windows.Forms.Application.Restart();
                }
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Records the last Maximized or Normal state. On a return to Normal, the nearest monitor's
        /// work area is measured in device pixels and converted to WPF units. Saved bounds from
        /// Settings are applied once and then reset to Rect.Empty, so later restores keep WPF's own
        /// placement.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                LastRestoredWindowState = WindowState.Maximized;
            }
            else if (WindowState == WindowState.Normal)
            {
                LastRestoredWindowState = WindowState.Normal;

                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
                IntPtr hMonitor = NativeMethods.MonitorFromWindow(windowInteropHelper.Handle, NativeMethods.MONITOR_DEFAULTTONEAREST);

                NativeMethods.MONITORINFOEX monitorInfoExMonitor = new NativeMethods.MONITORINFOEX();
                monitorInfoExMonitor.cbSize = NativeMethods.MONITORINFOEXSize;
                NativeMethods.GetMonitorInfo(new HandleRef(this, hMonitor), monitorInfoExMonitor);

                HwndSource source = HwndSource.FromHwnd(windowInteropHelper.Handle);

                Matrix deviceFromWpfDevice = source.CompositionTarget.TransformFromDevice; // System.Windows.Media.Matrix
                NativeMethods.RECT rectWorkAreaMonitor = monitorInfoExMonitor.rcWork;
                int workWidthMonitor = rectWorkAreaMonitor.Right - rectWorkAreaMonitor.Left;
                int workHeightMonitor = rectWorkAreaMonitor.Bottom - rectWorkAreaMonitor.Top;
                System.Windows.Point workAreaMonitorWpf = deviceFromWpfDevice.Transform(new System.Windows.Point(workWidthMonitor, workHeightMonitor));

                // A window larger than the work area, or the (-1, -1) marker, is centered on the
                // monitor using the saved size, or MinWidth and MinHeight when the saved bounds
                // are empty. With a work area starting at 0 and 1920 pixels wide, a width of 1150
                // and a multiplier of 1.0, restoreX is (1920 - 1150) / 2 = 385.
                if (Width > workAreaMonitorWpf.X || Height > workAreaMonitorWpf.Y ||
                    (Settings.Default.RestoreBounds.X == -1 && Settings.Default.RestoreBounds.Y == -1))
                {
                    const uint SWP_SHOWWINDOW = 0x0040;
                    double dpiMultiplier = this.GetDpiMultiplier();
                    int restoreWidth = (int)Math.Floor(Settings.Default.RestoreBounds.IsEmpty == false ? Settings.Default.RestoreBounds.Width : MinWidth);
                    int restoreHeight = (int)Math.Floor(Settings.Default.RestoreBounds.IsEmpty == false ? Settings.Default.RestoreBounds.Height : MinHeight);
                    int restoreX = (int)(rectWorkAreaMonitor.Left + (workWidthMonitor - restoreWidth * dpiMultiplier) / 2);
                    int restoreY = (int)(rectWorkAreaMonitor.Top + (workHeightMonitor - restoreHeight * dpiMultiplier) / 2);
                    NativeMethods.SetWindowPos(windowInteropHelper.Handle, NativeMethods.HWND_TOP, restoreX, restoreY, restoreWidth, restoreHeight, SWP_SHOWWINDOW);
                    Top = restoreY;
                    Left = restoreX;
                    Settings.Default.RestoreBounds = Rect.Empty;
                }
                else if (Settings.Default.RestoreBounds != Rect.Empty)
                {
                    // Otherwise the saved position is used, with each coordinate reset to 0 when
                    // it lies outside the monitor's work area, and the saved size is applied as it
                    // is.
                    if (Settings.Default.RestoreBounds.X < rectWorkAreaMonitor.Left || Settings.Default.RestoreBounds.X > rectWorkAreaMonitor.Right)
                    {
                        Left = 0;
                    }
                    else
                    {
                        Left = Settings.Default.RestoreBounds.X;
                    }

                    if (Settings.Default.RestoreBounds.Y < rectWorkAreaMonitor.Top || Settings.Default.RestoreBounds.Y > rectWorkAreaMonitor.Bottom)
                    {
                        Top = 0;
                    }
                    else
                    {
                        Top = Settings.Default.RestoreBounds.Y;
                    }

                    Width = Settings.Default.RestoreBounds.Width;
                    Height = Settings.Default.RestoreBounds.Height;
                    Settings.Default.RestoreBounds = Rect.Empty;
                }
            }

            base.OnStateChanged(e);
        }

        /// <summary>
        /// Marks settings as loaded and raises PropertyChanged with an empty name, which tells WPF
        /// bindings that every property may have changed.
        /// </summary>
        public virtual void LoadState()
        {
            IsStateLoaded = true;
            OnChanged(string.Empty);
        }

        /// <summary>
        /// Persists Settings only after LoadState has run, so a window closed before loading does
        /// not save settings it never read.
        /// </summary>
        public virtual void SaveState()
        {
            if (IsStateLoaded)
            {
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Sets this window as CommandTarget on every ButtonDropDown in items and recurses into
        /// their submenus. Items of other types are skipped and their children are not visited, and
        /// a null collection does nothing.
        /// </summary>
        protected void AssignCommandTargets(IEnumerable items)
        {
            if (items == null)
            {
                return;
            }

            foreach (object item in items)
            {
                ButtonDropDown data = item as ButtonDropDown;
                if (data != null)
                {
                    data.CommandTarget = this;
                    AssignCommandTargets(data.Items);
                }
            }
        }

        protected bool IsStateLoaded
        {
            get;
            set;
        }

        protected bool IsClosed
        {
            get;
            set;
        }

        protected bool PerformClosePrompting
        {
            get;
            set;
        }

        /// <summary>
        /// Setting a new notifier disposes the previous one, so the window owns whichever notifier
        /// it currently holds.
        /// </summary>
        public ComputeEngineNotifier Notifier
        {
            get { return _Notifier; }
            protected set
            {
                if (_Notifier != null) _Notifier.Dispose();
                _Notifier = value;
            }
        }
        private ComputeEngineNotifier _Notifier;

        /// <summary>
        /// Holds Maximized or Normal, whichever OnStateChanged saw last. Minimizing leaves it
        /// unchanged, and it starts at Normal, the enum's default value.
        /// </summary>
        public WindowState LastRestoredWindowState
        {
            get;
            private set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        protected abstract ApplicationMenu ApplicationMenu { get; }

        protected abstract Ribbon RibbonMain { get; }

        protected abstract Qat QatMenu { get; }

        public abstract void ProcessCommandLineFiles(IList<string> list);

        /// <summary>
        /// Relative path of the help file, shared by all windows; LaunchHelpFile combines it with
        /// the entry assembly's directory and, when localized, with a culture folder.
        /// </summary>
        protected static string HelpFilePath { get; set; }

        #region IDisposable Members

        private bool disposed;

        ~KaluzaWindow()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose unhooks the Loaded and PreviewKeyDown handlers, and only the
        /// first time it is called; the finalizer path does nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && disposed == false)
            {

                this.Loaded -= KaluzaWindow_Loaded;
                this.PreviewKeyDown -= KaluzaWindow_PreviewKeyDown;
                this.disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Installs the routed handlers that feed Activity. A button press or a recognised shortcut
        /// starts an activity and logs it as user input, and mouse up or key up ends it. The mouse
        /// handlers use handledEventsToo, so clicks that buttons mark handled are still logged.
        /// </summary>
        private void HookActivityLogging()
        {
            // Log button clicks.
            this.AddHandler(ButtonBase.PreviewMouseDownEvent, new MouseButtonEventHandler(HandleButtonPress), true);
            this.AddHandler(ButtonBase.MouseUpEvent, new MouseButtonEventHandler(HandleEndActivity), true);

            // Find out which keys can start commands we're authorized to log.
            var validGestures = new List<Pair<KeyGesture, string>>();
            // Rebuilds the gesture list from the window's current command bindings each time it
            // runs, pairing each KeyGesture with its command's name.
            Action collectValidGestures = () =>
            {
                validGestures.Clear();
                foreach (CommandBinding binding in this.CommandBindings)
                {
                    // Every binding is cast to RoutedCommand, so a binding with any other ICommand
                    // throws here.
                    RoutedCommand command = (RoutedCommand)binding.Command;

                    foreach (var gesture in command.InputGestures)
                    {
                        KeyGesture keyGesture = gesture as KeyGesture;
                        if (keyGesture != null)
                        {
                            // Credit commands for any key gestures they have registered.
                            validGestures.Add(new Pair<KeyGesture, string>(keyGesture, command.Name));
                        }
                    }
                }
            };

            // Log keyboard shortcuts.
            this.AddHandler(Keyboard.PreviewKeyDownEvent, new RoutedEventHandler((sender, e) =>
            {
                KeyEventArgs keyEvent = (KeyEventArgs)e;

                // These keys (usually) activate a button. We handle them later for regular button clicks.
                if (keyEvent.Key == Key.Return || keyEvent.Key == Key.Space)
                {
                    // Enter and Space go through the button path, so a focused button or drop-down
                    // is logged with type Keyboard, because KeyEventArgs is not a MouseEventArgs.
                    HandleButtonPress(sender, keyEvent);
                    return;
                }

                collectValidGestures();
                // SingleOrDefault expects at most one binding for each key and exact modifier set,
                // and two bindings with the same gesture make it throw. Ctrl+S matches only a
                // gesture with Control alone, not one with Control and Shift.
                var matchingGesture = validGestures.SingleOrDefault(g =>
                    g.First.Key == keyEvent.Key &&
                    g.First.Modifiers == keyEvent.KeyboardDevice.Modifiers);

                if (matchingGesture == null)
                {
                    return;
                }

                // Builds text such as CTRL + SHIFT + S, with modifiers always listed in the order
                // Alt, Ctrl, Shift, Windows.
                string gestureDisplay = "";
                if (keyEvent.KeyboardDevice.Modifiers.Has(ModifierKeys.Alt)) gestureDisplay += "ALT + ";
                if (keyEvent.KeyboardDevice.Modifiers.Has(ModifierKeys.Control)) gestureDisplay += "CTRL + ";
                if (keyEvent.KeyboardDevice.Modifiers.Has(ModifierKeys.Shift)) gestureDisplay += "SHIFT + ";
                if (keyEvent.KeyboardDevice.Modifiers.Has(ModifierKeys.Windows)) gestureDisplay += "WINDOWS + ";
                gestureDisplay += keyEvent.Key;

                // The new activity ID replaces any activity still open, and the key up handler
                // ends it.
                CurrentActivityID = Activity.StartActivity("User");
                Activity.LogUser("Keyboard", gestureDisplay, "", matchingGesture.Second);
            }), true);

            // Conclude keyboard input on Key Up.
            this.AddHandler(Keyboard.KeyUpEvent, new RoutedEventHandler(this.HandleEndActivity));
        }

        /// <summary>
        /// Logs a press on a ButtonBase, or failing that on a ButtonDropDown, found from the event;
        /// presses anywhere else start no activity. The input type is Mouse for mouse events and
        /// Keyboard otherwise.
        /// </summary>
        private void HandleButtonPress(object sender, RoutedEventArgs e)
        {
            string name;
            string text;
            string command;

            if (TryGetDetails<ButtonBase>(e, out name, out text, out command) ||
                TryGetDetails<ButtonDropDown>(e, out name, out text, out command))
            {
                string type = e is MouseEventArgs ? "Mouse" : "Keyboard";
                CurrentActivityID = Activity.StartActivity("User");
                Activity.LogUser(type, name, text, command);
            }
        }

        /// <summary>
        /// Ends the open activity and stores whatever Activity.EndActivity returns as the new
        /// CurrentActivityID.
        /// </summary>
        private void HandleEndActivity(object sender, RoutedEventArgs e)
        {
            if (CurrentActivityID < 0) return;

            CurrentActivityID = Activity.EndActivity(CurrentActivityID, null);
        }

        /// <summary>
        /// Fills name from the control's Name, text from the first TextBlock found in its visual
        /// tree, and command from its command's Name when that command is a RoutedCommand; anything
        /// not found stays empty. Returns false only when no source of type T is found.
        /// </summary>
        private static bool TryGetDetails<T>(RoutedEventArgs e, out string name, out string text, out string command)
            where T : Control, ICommandSource
        {
            name = "";
            text = "";
            command = "";

            T source = GetSource<T>(e);

            if (source == null) return false;

            name = source.Name;

            TextBlock textElement = source.FindVisualChild<TextBlock>();
            RoutedCommand routedCommand = source.Command as RoutedCommand;

            if (textElement != null) text = textElement.Text;
            if (routedCommand != null) command = routedCommand.Name;

            return true;
        }

        /// <summary>
        /// Tries four places in order: OriginalSource itself, its FindVisualParent result, then
        /// Source, then Source's FindVisualParent result. Returns null when none of them matches.
        /// </summary>
        private static T GetSource<T>(RoutedEventArgs e) where T : DependencyObject
        {
            T source = e.OriginalSource as T;
            if (source == null) source = ((DependencyObject)e.OriginalSource).FindVisualParent<T>();
            if (source == null) source = e.Source as T;
            if (source == null) source = ((DependencyObject)e.Source).FindVisualParent<T>();
            return source;
        }
    }
}
