/*
 * Wraps the running Lync client. Init attaches to the running client, takes its conversation
 * manager and subscribes to client and conversation events. DeInit unsubscribes and drops both
 * references. Client events are turned into the ClientState and ControllerState properties, whose
 * setters raise this class's own events. Conversation events are forwarded as ConvoCountChanged
 * and ConvoStateChanged. BeginSignin applies settings from a Site, signs out any current session
 * and then starts a new sign-in. WhoAmI, ConversationCounter and AutoManual use the client fields
 * without null checks, so Init must have succeeded before they are read.
 */
using System;
using Microsoft.Lync.Model;
using System.Diagnostics;
using Microsoft.Lync.Model.Conversation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace elleFen
{
    public class LyncController
    {
        /// <summary>
        /// These user32 imports are used by PopLync to find the Lync main window and bring it to
        /// the front.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Win32 show command passed to ShowWindowAsync so a minimised or hidden window is restored
        /// and shown.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;

        private LyncClient _lyncClient;
        private ConversationManager _conversationManager;

        public event EventHandler<LyncClientStateChangeEventArgs> ClientStateChanged;
        public event EventHandler<LyncControllerStateChangeEventArgs> ControllerStateChanged;
        public event EventHandler ConvoCountChanged;
        public event EventHandler ConvoStateChanged;

        /// <summary>
        /// Set after the first failure to change the sign-in server settings, so that warning is
        /// shown at most once per controller instance.
        /// </summary>
        private bool _SuppressGpoMsg = false;

        private LyncClientState _clientState = LyncClientState.lcsNotRunning;
        public LyncClientState ClientState {
            get { return _clientState; }
            protected set {
                _clientState = value;
                // The setter raises the event on every assignment, even when the value has not
                // changed.
                if (ClientStateChanged != null )
                {
                    try
                    {
                        // Invoke runs the handlers synchronously on the current thread's
                        // dispatcher. Any exception from a handler is swallowed, so a failing
                        // subscriber cannot break the caller.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(ClientStateChanged, this, new LyncClientStateChangeEventArgs(value));
                    }
                    catch (System.Exception) { }
                }
            }
        }

        private LyncControllerState _controllerState = LyncControllerState.lcnsUninitialised;
        public LyncControllerState ControllerState {
            get { return _controllerState; }
            protected set {
                _controllerState = value;
                if (ControllerStateChanged != null)
                {
                    try
                    {
                        // Unlike ClientState, BeginInvoke only queues the event at Input priority.
                        // Handlers therefore run later, after the setter and its caller have
                        // returned.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(ControllerStateChanged, 
                            System.Windows.Threading.DispatcherPriority.Input, this, new LyncControllerStateChangeEventArgs(value));
                    }
                    catch (System.Exception) { }
                }
            }
        }

        public string WhoAmI
        {
            get
            {
                // Returns an empty string when the signed-in contact has no URI. This throws if
                // Init has not attached a client.
                if (_lyncClient.Self.Contact.Uri != null)
                    return _lyncClient.Self.Contact.Uri;
                else
                    return string.Empty;
            }
        }

        public int ConversationCounter
        {
            // Counts every conversation the manager holds, whatever its state.
            get { return _conversationManager.Conversations.Count; }
        }

        public bool ActiveConversations
        {
            get
            {
                // Any exception, including one from an uninitialised manager, gives false rather
                // than propagating.
                try
                {
                    foreach (Conversation c in _conversationManager.Conversations)
                    {
                        if (c.State == ConversationState.Active) return (true);
                    }
                    return (false);
                }
                catch { return (false); }
            }
        }

        public LyncClientConfigurationMode AutoManual
        {
            get
            {
                return _lyncClient.SignInConfiguration.Mode;
            }
        }

        public void RestartClient()
        {
            // The restart runs on a background thread, so waiting for Lync to exit does not block
            // the caller or keep this process alive at shutdown.
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                RestartClient2();

            }).Start();
            
            
        }

        private delegate void RestartClientDelegate();

        public void RestartClient2()
        {
            // For each process named Lync, the executable path is read before closing, because the
            // path is needed to start it again. The process is asked to close its main window,
            // waited on with no timeout, paused for 400 ms and then relaunched. A failure on one
            // process skips only that process.
            Process[] processCollection = Process.GetProcessesByName("Lync");
            foreach (Process p in processCollection)
            {
                try
                {
                    string pf = p.MainModule.FileName;
                    p.CloseMainWindow();
                    p.WaitForExit();
                    Thread.Sleep(400);
                    Process.Start(pf);
                }
                catch { }
            }
        }

        public void Init()
        {
            try
            {
                _lyncClient = LyncClient.GetClient(false);

                if (_lyncClient != null)
                {
                    // SetupLyncClient must run before WireUpEvents, which subscribes on the
                    // conversation manager that SetupLyncClient assigns.
                    SetupLyncClient();
                    WireUpEvents();
                    // The enum-to-enum cast maps by numeric value, so LyncClientState values must
                    // line up with the Lync model's ClientState values.
                    ClientState = (LyncClientState)_lyncClient.State;
                    ControllerState = LyncControllerState.lcnsInitialised;
                }
            }
            catch (ClientNotFoundException)
            {
                ClientState = LyncClientState.lcsNotRunning;
                ControllerState = LyncControllerState.lcnsError;
            }
            catch (System.NullReferenceException e)
            {
                // A null reference counts as "not running" only when no client was obtained.
                // Otherwise the exception is rethrown.
                if (_lyncClient == null)
                {
                    ClientState = LyncClientState.lcsNotRunning;
                    ControllerState = LyncControllerState.lcnsError;
                }
                else throw e;
            }
            catch (System.Exception)
            {
                // Any other failure marks the controller as being in error and leaves ClientState
                // as it was.
                ControllerState = LyncControllerState.lcnsError;
            }
        }

        public void DeInit()
        {
            // ControllerState goes back to uninitialised only when a client was attached. Because
            // both blocks check for null, calling this again does nothing.
            if (_lyncClient != null)
            {
                _lyncClient.StateChanged -= LyncClient_StateChanged;
                _lyncClient.ClientDisconnected -= LyncClient_ClientDisconnected;
                _lyncClient.SignInDelayed -= LyncClient_SignInDelayed;
                _lyncClient = null;
                ControllerState = LyncControllerState.lcnsUninitialised;
            }
            if (_conversationManager != null)
            {
                _conversationManager.ConversationAdded -= Conversations_ConversationAdded;
                _conversationManager.ConversationRemoved -= Conversations_ConversationRemoved;
                _conversationManager = null;
            }

        }

        public void Probe()
        {
            try
            {
                if (_lyncClient != null)
                {
                    // Re-reads the client state and raises ClientStateChanged even if the state is
                    // unchanged. An exception, such as one from a disconnected client, reports the
                    // client as not running and the controller as in error.
                    ClientState = (LyncClientState)_lyncClient.State;
                }
            }
            catch (System.Exception)
            {
                ClientState = LyncClientState.lcsNotRunning;
                ControllerState = LyncControllerState.lcnsError;
            }
        }

        public void SignMeOut()
        {
            if (_lyncClient != null)
            {
                // Only a session that is signed in or signing in is signed out. BeginSignout
                // blocks until the operation completes.
                if (_lyncClient.State == Microsoft.Lync.Model.ClientState.SignedIn || _lyncClient.State == Microsoft.Lync.Model.ClientState.SigningIn)
                {
                    BeginSignout();
                }


            }
        }

        public void BeginSignin( Site site, bool quiet = false)
        {
            string sipUri = "";
            string username = "";
            string password = "";
            bool manualDNS = false;
            string intUrl = "";
            string extUrl = "";

            try
            {
                // Listed setting names are parsed into the matching ContactAvailability value.
                // "NotSet" and unknown names give None. Any failure, including a null client, is
                // ignored and sign-in continues.
                switch (elleFen.Properties.Settings.Default.SignInAs)
                {
                    case "NotSet":
                        _lyncClient.SignInConfiguration.SignInAsAvailability = ContactAvailability.None;
                        break;

                    case "Free":
                    case "FreeIdle":
                    case "Busy":
                    case "BusyIdle":
                    case "DoNotDisturb":
                    case "TemporarilyAway":
                    case "Away":
                    case "Offline":
                        _lyncClient.SignInConfiguration.SignInAsAvailability = (ContactAvailability)Enum.Parse(typeof(ContactAvailability), Properties.Settings.Default.SignInAs);
                        break;

                    default:
                        _lyncClient.SignInConfiguration.SignInAsAvailability = ContactAvailability.None;
                        break;
                }
            }
            catch { };

            // Check all required fields are filled
            if (site.Address == string.Empty || site.Username == string.Empty)
            {

            }
            else
            {

                sipUri = "sip:" + site.Address;
                username = site.Username;
                password = site.Password;
                manualDNS = site.ManualDNS;
                if (manualDNS) { intUrl = site.IntUrl; extUrl = site.ExtUrl; }

                // Do the signin
                if (_lyncClient != null)
                {
                    // Check manual server settings allowed (GPO)
                    try
                    {
                        // Manual sites switch the mode to Manual and write each server URL only
                        // when it differs from the current value. Non-manual sites switch a Manual
                        // mode back to Auto.
                        if (manualDNS)
                        {
                            if (_lyncClient.SignInConfiguration.Mode == LyncClientConfigurationMode.Auto)
                            {
                                _lyncClient.SignInConfiguration.Mode = LyncClientConfigurationMode.Manual;
                            }

                            if (_lyncClient.SignInConfiguration.ExternalServerUrl != extUrl)
                            {
                                _lyncClient.SignInConfiguration.ExternalServerUrl = extUrl;
                            }

                            if (_lyncClient.SignInConfiguration.InternalServerUrl != intUrl)
                            {
                                _lyncClient.SignInConfiguration.InternalServerUrl = intUrl;
                            }
                        }
                        else
                        {
                            if (_lyncClient.SignInConfiguration.Mode == LyncClientConfigurationMode.Manual)
                            {
                                _lyncClient.SignInConfiguration.Mode = LyncClientConfigurationMode.Auto;
                            }
                        }
                    }
                    catch
                    {
                        // The warning is shown non-modally and sign-in carries on with whatever
                        // settings the client already has.
                        if (!_SuppressGpoMsg)
                        {
                            CustomDlgBox Custombox = new CustomDlgBox((string)System.Windows.Application.Current.FindResource("cont-GPO1"),
                                (string)System.Windows.Application.Current.FindResource("cont-GPO2"), "Warn");
                            Custombox.Owner = System.Windows.Application.Current.MainWindow;
                            Custombox.Show();
                            _SuppressGpoMsg = true;
                        }
                    }

                    // Write hint for internal lync
                    try
                    {
                        // The key is opened writable, and each value is replaced only if it
                        // already exists. If the key is missing, OpenSubKey returns null and the
                        // resulting exception is swallowed.
                        using (RegistryKey LyncKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\15.0\Lync", true))
                        {
                            if (LyncKey.GetValue("ServerSipUri") != null) LyncKey.SetValue("ServerSipUri", site.Address);
                            if (LyncKey.GetValue("ServerUsername") != null) LyncKey.SetValue("ServerUsername", site.Username);
                        }
                    }
                    catch { }

                    if (!quiet)
                    {

                        // A quiet sign-in leaves the Lync window where it is.
                        PopLync();
                    }

                    // BeginSignout waits for the sign-out operation, so the check below normally
                    // finds the client signed out or signing out.
                    if (_lyncClient.State == Microsoft.Lync.Model.ClientState.SignedIn || _lyncClient.State == Microsoft.Lync.Model.ClientState.SigningIn)
                    {
                        BeginSignout();
                    }

                    // Sign-in starts only from SignedOut or SigningOut. Any other state, such as
                    // still SignedIn, marks the controller as in error.
                    if (_lyncClient.State == Microsoft.Lync.Model.ClientState.SignedOut || _lyncClient.State == Microsoft.Lync.Model.ClientState.SigningOut)
                    {
                        try
                        {
                            // No callback is passed, so the outcome of the sign-in arrives only
                            // through the client's StateChanged event. Only exceptions thrown
                            // while starting the call reach the catch below, which shows a modal
                            // credentials error.
                            _lyncClient.BeginSignIn(sipUri, username, password, null, null);
                        }
                        catch
                        {
                            CustomDlgBox Custombox = new CustomDlgBox((string)System.Windows.Application.Current.FindResource("cont-BadCreds1"),
                                (string)System.Windows.Application.Current.FindResource("cont-BadCreds2"), "Error");
                            Custombox.Owner = System.Windows.Application.Current.MainWindow;
                            Custombox.ShowDialog();
                        }
                    }
                    else
                    {
                        ControllerState = LyncControllerState.lcnsError;
                    }

                }
                else
                {
                    // Without an attached client, both states are reset so the UI shows that Init
                    // must run again.
                    ClientState = LyncClientState.lcsNotRunning;
                    ControllerState = LyncControllerState.lcnsUninitialised;
                }
            }
        }

        public void BeginSignout()
        {

            try
            {
                // The async state holds the client and an empty string; SignOutCallback does not
                // read it.
                object[] asyncState = { _lyncClient, "" };
                IAsyncResult result = _lyncClient.BeginSignOut(SignOutCallback, asyncState);
                // Blocks the calling thread until sign-out finishes. SignOutCallback completes it
                // with EndSignOut. Exceptions from starting the call are swallowed.
                result.AsyncWaitHandle.WaitOne(); // Wait for the operation to complete
            }
            catch (System.Exception) { }

        }

        private void SignOutCallback(IAsyncResult ar)
        {
            // An exception from EndSignOut is not caught here and surfaces on the thread running
            // the callback.
            if (ar.IsCompleted)
            {
                // Callback completed normally.
                _lyncClient.EndSignOut(ar);
            }
        }

        public void PopLync()
        {
            // Looks up the top-level window by class name only. If no window is found, the handle
            // is zero and both calls below fail without effect, since their results are ignored.
            IntPtr winHwnd = FindWindow("CommunicatorMainWindowClass", null);

            ShowWindowAsync(winHwnd, SW_SHOWNORMAL);
            SetForegroundWindow(winHwnd);
        }

        public static string GetHumanReadableState(LyncClientState lcs)
        {
            switch (lcs)
            {
                case LyncClientState.lcsInitializing:
                    return "Initialising";

                case LyncClientState.lcsInvalid:
                    return "Invalid";

                case LyncClientState.lcsShuttingDown:
                    return "Shutting Down";

                case LyncClientState.lcsSignedIn:
                    return "Signed In";

                case LyncClientState.lcsSignedOut:
                    return "Signed Out";

                case LyncClientState.lcsSigningIn:
                    return "Signing In";

                case LyncClientState.lcsSigningOut:
                    return "Signing Out";

                case LyncClientState.lcsUninitialized:
                    return "Uninitialised";

                case LyncClientState.lcsUnknown:
                    return "Unknown";

                case LyncClientState.lcsNotRunning:
                    return "Not Running";

                case LyncClientState.lcsSignInDelayed:
                    return "SignIn Delayed";

                // Values with no case fall back to "Unknown", the same text as lcsUnknown.
                default:
                    return "Unknown";

            }
        }

        private void WireUpEvents()
        {
            // Every subscription here is undone in DeInit, which must remove the same handlers.
            _lyncClient.StateChanged += LyncClient_StateChanged;
            _lyncClient.ClientDisconnected += LyncClient_ClientDisconnected;
            _lyncClient.SignInDelayed += LyncClient_SignInDelayed;

            _conversationManager.ConversationAdded += Conversations_ConversationAdded;
            _conversationManager.ConversationRemoved += Conversations_ConversationRemoved;

        }

        private void SetupLyncClient()
        {
            // Fetches the client only if Init has not already done so, then takes its conversation
            // manager for WireUpEvents.
            if (_lyncClient == null) _lyncClient = LyncClient.GetClient(false);
            _conversationManager = _lyncClient.ConversationManager;
        }

        public void LyncClient_StateChanged(object sender, ClientStateChangedEventArgs a)
        {
            // Uses the same numeric cast as Init, so the two enums must stay aligned.
            ClientState = (LyncClientState)a.NewState;
        }

        public void LyncClient_ClientDisconnected(object sender, EventArgs a)
        {
            // Detaches and drops the client so later calls see it as gone, and Init must run
            // again to reconnect.
            DeInit();
            // Set after DeInit, so the uninitialised ControllerStateChanged event is queued before
            // this ClientStateChanged event is raised.
            ClientState = LyncClientState.lcsUnknown;
        }

        public void LyncClient_SignInDelayed(object sender, SignInDelayedEventArgs a)
        {
            ClientState = LyncClientState.lcsSignInDelayed;
        }

        private void Conversations_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            // Each new conversation is subscribed, so ConvoStateChanged covers every conversation
            // the manager holds. The count event is raised directly on the thread that delivers
            // the Lync event, not through a dispatcher.
            e.Conversation.StateChanged += Conversation_StateChanged;
            if (ConvoCountChanged != null) ConvoCountChanged.Invoke(this, e);
        }

        private void Conversations_ConversationRemoved(object sender, ConversationManagerEventArgs e)
        {
            // Unsubscribing the removed conversation keeps it from raising ConvoStateChanged after
            // removal.
            e.Conversation.StateChanged -= Conversation_StateChanged;
            if (ConvoCountChanged != null) ConvoCountChanged.Invoke(this, e);
        }

        private void Conversation_StateChanged(object sender, ConversationStateChangedEventArgs e)
        {
            // Handlers receive this controller as the sender, not the conversation; the
            // conversation's own event arguments are passed on.
            if (ConvoStateChanged != null) ConvoStateChanged.Invoke(this, e);
        }


    }
}
