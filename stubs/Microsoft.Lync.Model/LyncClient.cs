// Stand-in for the Lync client SDK (Microsoft.Lync.Model): one simulated running client with
// only the members that elleFen's LyncController calls. It signs in and out at once, without a
// server. Reference the SDK's own Microsoft.Lync.Model.dll instead to talk to a real client.
namespace Microsoft.Lync.Model
{
    using System;
    using System.Threading;
    using Microsoft.Lync.Model.Conversation;

    public enum ClientState
    {
        Invalid = -1,
        Uninitialized = 0,
        SignedOut = 1,
        SigningIn = 2,
        SignedIn = 3,
        SigningOut = 4,
        ShuttingDown = 5,
        Initializing = 6
    }

    public enum ContactAvailability
    {
        None,
        Free,
        FreeIdle,
        Busy,
        BusyIdle,
        DoNotDisturb,
        TemporarilyAway,
        Away,
        Offline
    }

    public enum LyncClientConfigurationMode
    {
        Auto,
        Manual
    }

    public class ClientNotFoundException : Exception
    {
        public ClientNotFoundException() : base("The Lync client is not running.") { }
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        public ClientStateChangedEventArgs(ClientState newState) { NewState = newState; }

        public ClientState NewState { get; private set; }
    }

    public class SignInDelayedEventArgs : EventArgs
    {
    }

    public class Contact
    {
        public string Uri { get; internal set; }
    }

    public class Self
    {
        private readonly Contact _contact = new Contact();

        public Contact Contact { get { return _contact; } }
    }

    public class SignInConfiguration
    {
        public LyncClientConfigurationMode Mode { get; set; }
        public ContactAvailability SignInAsAvailability { get; set; }
        public string InternalServerUrl { get; set; }
        public string ExternalServerUrl { get; set; }
    }

    public class LyncClient
    {
        private static readonly LyncClient _client = new LyncClient();
        private static bool _running = true;

        private readonly Self _self = new Self();
        private readonly SignInConfiguration _signInConfiguration = new SignInConfiguration();
        private readonly ConversationManager _conversationManager = new ConversationManager();

        private LyncClient()
        {
            State = ClientState.SignedOut;
        }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
        public event EventHandler ClientDisconnected;
        public event EventHandler<SignInDelayedEventArgs> SignInDelayed;

        /// <summary>
        /// Whether the simulated client is running. Stopping it disconnects it from its callers.
        /// </summary>
        public static bool Running
        {
            get { return _running; }
            set
            {
                _running = value;
                if (!value && _client.ClientDisconnected != null) _client.ClientDisconnected(_client, EventArgs.Empty);
            }
        }

        public static LyncClient GetClient(bool sideBySide)
        {
            if (!_running) throw new ClientNotFoundException();
            return _client;
        }

        public ClientState State { get; private set; }

        public Self Self { get { return _self; } }

        public SignInConfiguration SignInConfiguration { get { return _signInConfiguration; } }

        public ConversationManager ConversationManager { get { return _conversationManager; } }

        /// <summary>
        /// Runs entirely on the caller's thread: SigningIn, SignedIn and then the callback all
        /// happen before this returns, whereas the SDK's BeginSignIn returns first and completes
        /// later on another thread.
        /// </summary>
        public IAsyncResult BeginSignIn(string userUri, string domainAndUserName, string password, AsyncCallback callback, object state)
        {
            ChangeState(ClientState.SigningIn);
            _self.Contact.Uri = userUri;
            ChangeState(ClientState.SignedIn);
            return Complete(callback, state);
        }

        public IAsyncResult BeginSignOut(AsyncCallback callback, object state)
        {
            ChangeState(ClientState.SigningOut);
            ChangeState(ClientState.SignedOut);
            return Complete(callback, state);
        }

        /// <summary>
        /// Empty in this stub, so it never reports a failed sign-out, whereas the SDK's EndSignOut
        /// throws the error of a failed operation.
        /// </summary>
        public void EndSignOut(IAsyncResult asyncResult)
        {
        }

        private void ChangeState(ClientState newState)
        {
            State = newState;
            if (StateChanged != null) StateChanged(this, new ClientStateChangedEventArgs(newState));
        }

        private static IAsyncResult Complete(AsyncCallback callback, object state)
        {
            IAsyncResult result = new CompletedResult(state);
            if (callback != null) callback(result);
            return result;
        }

        private class CompletedResult : IAsyncResult
        {
            private readonly object _state;
            private readonly WaitHandle _waitHandle = new ManualResetEvent(true);

            public CompletedResult(object state) { _state = state; }

            public object AsyncState { get { return _state; } }
            public WaitHandle AsyncWaitHandle { get { return _waitHandle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
