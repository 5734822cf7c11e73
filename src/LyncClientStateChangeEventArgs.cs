namespace elleFen
{
    using System;

    /// <summary>
    /// Represents the state change event.
    /// </summary>
    public class LyncClientStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Storage for Lync client state.
        /// </summary>
        private LyncClientState _lcs;

        /// <summary>
        /// Stores the Lync client State.
        /// </summary>
        public LyncClientState State 
        {
            // The state is read-only. It is fixed at construction, so every handler sees the same
            // value.
            get { return this._lcs; }
        }

        /// <summary>
        /// Initializes a new instance of the LyncClientStateChangeEventArgs class.
        /// </summary>
        /// <param name="lcs">Lync Client State.</param>
        public LyncClientStateChangeEventArgs(LyncClientState lcs)
        {
            // The state is stored as passed, with no check.
            this._lcs = lcs;
        }
    }
}
