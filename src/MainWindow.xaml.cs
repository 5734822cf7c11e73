/*
 * Main window that lists the named sites, shows the Lync client's state and starts sign-ins. A
 * 30-second timer drives reconnection, probing and the idle-time return to the home site.
 * Controller events are marshalled to the dispatcher before they touch the UI or the sign-in
 * flags. A sign-in the program starts sets signInPending; with BounceClient it first restarts the
 * client and keeps bounceSite, signing in only after the client has been seen lost and then signed
 * out, and OnLogin is applied at the next signed-in state. The pop-up shortcut is registered once
 * the window has a handle, and released while the setup dialog is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using elleFen.Properties;

namespace elleFen
{
    /// <summary>
    /// The start screen: the named sites, the client's state, sign in and out, and the dialogs.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32's LASTINPUTINFO: dwTime is the tick count of the last keyboard or mouse input, and
        /// cbSize must hold the struct's size before GetLastInputInfo is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public int cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Its events are subscribed in the constructor, but the client is first looked for on
        /// Loaded and again on each timer tick.
        /// </summary>
        public LyncController _controller = new LyncController();

        /// <summary>
        /// Whether the pop-up shortcut is registered now; it is handed to SetupDialog.
        /// </summary>
        private bool hotKeyIsGood = false;
        private HotKeyHandler hotKeyHandler = null;
        private WarningImage warnings = new WarningImage();
        private System.Windows.Forms.NotifyIcon trayIcon = null;
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Set on the first lcnsInitialised, so a later reconnect does not replay arguments such as
        /// /site=N.
        /// </summary>
        private bool argumentsHandled = false;
        // A sign-in that the program started, waiting for lcsSignedIn to apply OnLogin.
        private bool signInPending = false;
        // The site to sign in to once the restarted client is found again and signed out.
        private Site bounceSite = null;
        /// <summary>
        /// Set when the client is reported unknown or not running. A bounce signs in only after
        /// this, so a signed-out state seen before the old client goes away does not start the
        /// sign-in.
        /// </summary>
        private bool clientLost = false;
        // The home site is chosen at most once per idle period.
        private bool homeDone = false;

        public MainWindow()
        {
            GlobalVars.BgColour = GlobalVars.TempBgColour = Settings.Default.BackgroundColour;
            GlobalVars.FgColour = GlobalVars.TempFgColour = Settings.Default.HighlightColour;
            TimeSpan idleTimer;
            // A missing or unreadable AutoHomeDelay gives one hour; "01:30:00" would give 90
            // minutes.
            if (!TimeSpan.TryParse(Settings.Default.AutoHomeDelay, out idleTimer)) idleTimer = new TimeSpan(1, 0, 0);
            GlobalVars.IdleTimer = idleTimer;
            // The menu colour of the saved theme, as SetupDialog sets it when a theme is chosen.
            GlobalVars.MnuBackgroundColour = Settings.Default.ColourTheme == 1 ? SystemColors.MenuColor.ToString() : "#FFD3D3D3";
            Application.Current.Resources["MenuBackgroundBrush"] = GlobalVars.MnuBackgroundColourBrush;

            InitializeComponent();
            Background = GlobalVars.BgColourBrush;
            WarningMark.DataContext = warnings;
            ShowSites();

            // Subscribed before Init runs on Loaded, so the first state reports are not missed.
            _controller.ClientStateChanged += Controller_ClientStateChanged;
            _controller.ControllerStateChanged += Controller_ControllerStateChanged;

            // Started on Loaded, after the first Init.
            timer.Interval = TimeSpan.FromSeconds(30);
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Signs in to a site for the program (the list, /site=N, the home site): restarts the
        /// client first when BounceClient is set, and applies OnLogin once signed in.
        /// </summary>
        public void SignInToSite(Site site)
        {
            signInPending = true;
            // A restart needs an initialised controller; without one, or with BounceClient off,
            // the sign-in starts straight away.
            if (Settings.Default.BounceClient && _controller.ControllerState == LyncControllerState.lcnsInitialised)
            {
                bounceSite = site;
                // Reset so that only a loss seen after this restart lets bounceSite go ahead.
                clientLost = false;
                _controller.RestartClient();
            }
            else
            {
                _controller.BeginSignin(site);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Placement and the hot key both need the window's handle, which exists from this
            // point on.
            this.SetPlacement(Settings.Default.MainWindowPlacement);
            RegisterPopKey();
        }

        private void RegisterPopKey()
        {
            // A new handler each time, as ShowSetup disposes the previous one before it calls here
            // again.
            hotKeyHandler = new HotKeyHandler(this);
            // The shortcut is handled as a launch that gives only the executable path, through the
            // same App method that receives the arguments of a later launch.
            hotKeyHandler.HotKeyPressed += (sender, e) =>
                ((App)Application.Current).SignalExternalCommandLineArgs(new List<string> { Environment.GetCommandLineArgs()[0] });

            // No configured key counts as not good but raises no warning; for example, an empty
            // PopKey gives Key.None, so hotKeyIsGood is false and the warning is cleared.
            hotKeyIsGood = App.PopKeys.Key != Key.None && hotKeyHandler.RegisterHotKey(App.PopKeys.Modifiers, App.PopKeys.Key);
            if (hotKeyIsGood || App.PopKeys.Key == Key.None)
                warnings.ClearWarning((string)FindResource("main-Warn-HotKey"));
            else
                warnings.AddWarning((string)FindResource("main-Warn-HotKey"));
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _controller.Init();
            timer.Start();
            // /tray starts the window minimised, which with MinimiseToTray also hides it to the
            // tray through StateChanged.
            if (Environment.GetCommandLineArgs().Any(arg => arg.ToLower() == "/tray"))
            {
                WindowState = WindowState.Minimized;
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            timer.Stop();
            // The placement saved here is restored in OnSourceInitialized on the next start.
            Settings.Default.MainWindowPlacement = this.GetPlacement();
            Settings.Default.Save();
            _controller.DeInit();
            if (hotKeyHandler != null) hotKeyHandler.Dispose();
            if (trayIcon != null) trayIcon.Dispose();
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Hiding removes the taskbar button; after that only the tray icon's Click brings the
            // window back.
            if (WindowState == WindowState.Minimized && Settings.Default.MinimiseToTray)
            {
                // The icon is made once and reused, shown or hidden as the window is minimised or
                // restored.
                if (trayIcon == null)
                {
                    trayIcon = new System.Windows.Forms.NotifyIcon();
                    trayIcon.Icon = System.Drawing.SystemIcons.Application;
                    trayIcon.Click += TrayIcon_Click;
                }
                trayIcon.Text = Title;
                trayIcon.Visible = true;
                Hide();
            }
            else if (WindowState != WindowState.Minimized && trayIcon != null)
            {
                trayIcon.Visible = false;
            }
        }

        private void TrayIcon_Click(object sender, EventArgs e)
        {
            Show();
            // Show alone would leave the window minimised, so its state is set back to normal.
            WindowState = WindowState.Normal;
            Activate();
        }

        private void Controller_ClientStateChanged(object sender, LyncClientStateChangeEventArgs e)
        {
            // Raised on the thread that changed the state, often one of the client's own.
            Dispatcher.BeginInvoke(new Action(() => ClientStateChanged(e.State)));
        }

        private void ClientStateChanged(LyncClientState state)
        {
            txtStatus.Text = LyncController.GetHumanReadableState(state);
            // WhoAmI is read only when signed in, and gives empty text if the client has gone.
            if (state == LyncClientState.lcsSignedIn) txtStatus.Text += ": " + WhoAmI();

            if (state == LyncClientState.lcsUnknown || state == LyncClientState.lcsNotRunning)
            {
                clientLost = true;
            }
            else if (state == LyncClientState.lcsSignedOut && bounceSite != null && clientLost)
            {
                // Second step of a bounce: the restarted client has been found again and reports
                // signed out, so the kept site is signed in. Clearing bounceSite lets the next
                // lcsSignedIn complete the pending sign-in.
                Site site = bounceSite;
                bounceSite = null;
                _controller.BeginSignin(site);
            }
            else if (state == LyncClientState.lcsSignedIn && signInPending && bounceSite == null)
            {
                // OnLogin 1 closes the window, 2 minimises it, and any other value leaves it as it
                // is. The bounceSite check keeps a signed-in report from the client being
                // restarted from using up signInPending.
                signInPending = false;
                if (Settings.Default.OnLogin == 1) Close();
                else if (Settings.Default.OnLogin == 2) WindowState = WindowState.Minimized;
            }
        }

        private void Controller_ControllerStateChanged(object sender, LyncControllerStateChangeEventArgs e)
        {
            if (e.State == LyncControllerState.lcnsError)
            {
                // The warning stays until a later Init succeeds; the timer retries every 30
                // seconds.
                warnings.AddWarning((string)FindResource("main-Warn-NoClient"));
            }
            else if (e.State == LyncControllerState.lcnsInitialised)
            {
                warnings.ClearWarning((string)FindResource("main-Warn-NoClient"));
                // The program's own arguments, such as /site=N from the Run entry, once.
                if (!argumentsHandled && Environment.GetCommandLineArgs().Length > 1)
                {
                    // GetCommandLineArgs lists the executable path first, so more than one entry
                    // means real arguments were given.
                    argumentsHandled = true;
                    ((App)Application.Current).SignalExternalCommandLineArgs(Environment.GetCommandLineArgs());
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // A client that was not found, or that went away (a disconnect leaves the controller
            // uninitialised), is looked for again.
            if (_controller.ControllerState != LyncControllerState.lcnsInitialised)
            {
                _controller.Init();
            }
            else
            {
                _controller.Probe();
            }
            // Runs on every tick, connected or not; GoHomeWhenIdle returns early unless the
            // controller is initialised.
            GoHomeWhenIdle();
        }

        private void GoHomeWhenIdle()
        {
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            lastInput.cbSize = Marshal.SizeOf(lastInput);
            GetLastInputInfo(ref lastInput);
            // Both values count milliseconds since boot, and the unchecked uint subtraction stays
            // right when TickCount wraps: TickCount 5000 after the wrap and dwTime 4294966296 give
            // 6000 ms.
            TimeSpan idle = TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - lastInput.dwTime));
            if (idle < GlobalVars.IdleTimer)
            {
                // Any input within IdleTimer resets homeDone, so the next idle period may go home
                // again.
                homeDone = false;
                return;
            }

            // AutoHomeTo is a 0-based index into App.SiteList; negative or too large values, such
            // as -1, skip the rest.
            int homeIndex = Settings.Default.AutoHomeTo;
            if (homeDone || !Settings.Default.AutoHomeEnabled || homeIndex < 0 || homeIndex >= App.SiteList.Count
                || _controller.ControllerState != LyncControllerState.lcnsInitialised)
                return;

            Site home = App.SiteList[homeIndex];
            // AutoHomeInactiveIsIdle chooses the busy test: with it set, only an active
            // conversation counts; without it, any conversation counts.
            bool inConversation = Settings.Default.AutoHomeInactiveIsIdle ? _controller.ActiveConversations : _controller.ConversationCounter > 0;
            // An unnamed home site, a conversation, or already being signed in as the home address
            // (compared without case, with a sip: prefix) returns before homeDone is set, so a
            // later tick tries again.
            if (home.Name == string.Empty || inConversation
                || string.Equals(WhoAmI(), "sip:" + home.Address, StringComparison.OrdinalIgnoreCase))
                return;

            // Set before the prompt, so answering No also skips the rest of this idle period.
            homeDone = true;
            if (Settings.Default.AutoHomePrompt
                && MessageBox.Show((string)FindResource("main-AutoHome-Prompt") + " " + home.Name, (string)FindResource("Main-Title"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            SignInToSite(home);
        }

        private string WhoAmI()
        {
            // The client may go away at any time, and WhoAmI then has none to read.
            try { return _controller.WhoAmI; }
            catch (NullReferenceException) { return string.Empty; }
        }

        private void ShowSites()
        {
            // Sites with an empty name are hidden; Edit_Click finds a shown site's place in
            // App.SiteList again with IndexOf.
            siteList.ItemsSource = App.SiteList.Where(site => site.Name != string.Empty).ToList();
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            Site site = siteList.SelectedItem as Site;
            if (site != null) SignInToSite(site);
        }

        private void SignOut_Click(object sender, RoutedEventArgs e)
        {
            _controller.SignMeOut();
        }

        private void SiteList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SignIn_Click(sender, e);
        }

        private void SiteList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) SignIn_Click(sender, e);
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            Site site = siteList.SelectedItem as Site;
            // The index goes to SetupDialog as text; MenuSetup_Click passes an empty text and
            // MenuOptions_Click passes "Options".
            if (site != null) ShowSetup(App.SiteList.IndexOf(site).ToString());
        }

        private void MenuSetup_Click(object sender, RoutedEventArgs e)
        {
            ShowSetup("");
        }

        private void MenuOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowSetup("Options");
        }

        private void ShowSetup(string showSiteOrTab)
        {
            SetupDialog setup = new SetupDialog(hotKeyIsGood, showSiteOrTab);
            setup.Owner = this;
            // The shortcut is let go meanwhile, so that the dialog's test can register it.
            hotKeyHandler.Dispose();
            string menuColour = GlobalVars.MnuBackgroundColour;
            if (setup.ShowDialog() == true)
            {
                ShowSites();
                Background = GlobalVars.BgColourBrush;
                // Only OK re-reads PopKey; RegisterPopKey below then registers whatever
                // App.PopKeys holds.
                App.PopKeys = new ActionSet(Settings.Default.PopKey);
            }
            else
            {
                // The dialog shows a theme while it is chosen; Cancel puts back the saved one.
                GlobalVars.MnuBackgroundColour = menuColour;
            }
            // Reapplied on both paths, because the dialog may change the colour while it is open.
            Application.Current.Resources["MenuBackgroundBrush"] = GlobalVars.MnuBackgroundColourBrush;
            RegisterPopKey();
        }

        private void MenuLanguage_Click(object sender, RoutedEventArgs e)
        {
            ChgLangDlgBox language = new ChgLangDlgBox();
            language.Owner = this;
            language.ShowDialog();
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            HelpAboutDialog about = new HelpAboutDialog();
            about.Owner = this;
            about.ShowDialog();
        }

        private void MenuRestart_Click(object sender, RoutedEventArgs e)
        {
            // A restart from the menu sets no bounceSite, so no sign-in follows it.
            _controller.RestartClient();
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
