namespace elleFen
{
    /// <summary>
    /// State of the Lync client as the controller reports it. The first eight values mirror
    /// Lync's ClientState, so a cast maps one to the other; the rest are the controller's own.
    /// </summary>
    public enum LyncClientState
    {
        lcsInvalid = -1,
        lcsUninitialized = 0,
        lcsSignedOut = 1,
        lcsSigningIn = 2,
        lcsSignedIn = 3,
        lcsSigningOut = 4,
        lcsShuttingDown = 5,
        lcsInitializing = 6,
        lcsUnknown,
        lcsNotRunning,
        lcsSignInDelayed
    }
}
