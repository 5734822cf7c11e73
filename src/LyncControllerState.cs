namespace elleFen
{
    /// <summary>
    /// Whether the controller is attached to a running Lync client.
    /// </summary>
    public enum LyncControllerState
    {
        lcnsUninitialised,
        lcnsInitialised,
        lcnsError
    }
}
