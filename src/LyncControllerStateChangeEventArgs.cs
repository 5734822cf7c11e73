/*
 * Carries the new LyncControllerState to ControllerStateChanged handlers; it is set once in the
 * constructor and is read-only.
 */
using System;

namespace elleFen
{
    public class LyncControllerStateChangeEventArgs : EventArgs
    {
        private LyncControllerState _state;
        public LyncControllerState State
        {
            get { return _state; }
        }

        public LyncControllerStateChangeEventArgs(LyncControllerState state)
        {
            _state = state;
        }
    }
}
