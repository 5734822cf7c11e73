/*
 * Registers one system-wide shortcut with Win32 RegisterHotKey on a WPF window's handle and hooks
 * that window's messages. HotKeyPressed is raised when a WM_HOTKEY carrying this handler's id
 * arrives. The window must already have a handle when the constructor runs. RegisterHotKey may be
 * called again to change the key, and Dispose unregisters it and removes the hook.
 */
namespace elleFen
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>
    /// Modifier keys of a global hot key, with Win32's MOD_ values.
    /// </summary>
    [Flags]
    public enum AccessModifierKeys
    {
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }

    /// <summary>
    /// Registers a global hot key on a window that has a handle, and raises HotKeyPressed when
    /// the window receives it.
    /// </summary>
    public sealed class HotKeyHandler : IDisposable
    {
        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        private static extern bool NativeRegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey")]
        private static extern bool NativeUnregisterHotKey(IntPtr hWnd, int id);

        private const int WM_HOTKEY = 0x0312;

        private static int _lastId;

        /// <summary>
        /// Each handler takes its own id from the shared counter, so several handlers on one window
        /// don't clash and WndProc can pick out its own message.
        /// </summary>
        private readonly int _id = Interlocked.Increment(ref _lastId);
        private readonly HwndSource _source;
        private bool _registered;

        public event EventHandler HotKeyPressed;

        public HotKeyHandler(Window window)
        {
            _source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            _source.AddHook(WndProc);
        }

        public bool RegisterHotKey(AccessModifierKeys modifiers, Key key)
        {
            // Re-registering under the same id releases the old key first, so a new key that fails
            // to register leaves no key registered and returns false.
            if (_registered) NativeUnregisterHotKey(_source.Handle, _id);
            // The WPF Key is converted to a Win32 virtual-key code, while the modifier flags pass
            // through unchanged.
            _registered = NativeRegisterHotKey(_source.Handle, _id, (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key));
            return _registered;
        }

        public void Dispose()
        {
            if (_registered) NativeUnregisterHotKey(_source.Handle, _id);
            _registered = false;
            _source.RemoveHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // wParam carries the id given at registration; any other hot key message is left
            // unhandled for the window's other hooks.
            if (msg == WM_HOTKEY && wParam.ToInt32() == _id)
            {
                if (HotKeyPressed != null) HotKeyPressed(this, EventArgs.Empty);
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
