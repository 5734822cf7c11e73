/*
 * Saves and restores a window's position, size and show state as an XML string by round-tripping
 * the Win32 WINDOWPLACEMENT structure through XmlSerializer and the user32 Get/SetWindowPlacement
 * calls. GetPlacement produces the text that SetPlacement later accepts, and the Window overloads
 * obtain the native handle and delegate to the handle-based versions.
 */
namespace elleFen
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using System.Xml;
    using System.Xml.Serialization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Main Windows placement.
    /// </summary>
    public static class MainWindowPlacement
    {
        /// <summary>
        /// Win32 show-command values held in showCmd; only the minimized state is remapped on
        /// restore.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        private static Encoding encoding = new UTF8Encoding();
        /// <summary>
        /// One serializer is built once and shared, since constructing an XmlSerializer for a type
        /// is costly; it writes the struct's public fields.
        /// </summary>
        private static XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

        /// <summary>
        /// Sets the window placement.
        /// </summary>
        /// <param name="windowHandle">The window handle.</param>
        /// <param name="placementXml">The placement XML.</param>
        public static void SetPlacement(IntPtr windowHandle, string placementXml)
        {
            // Null or empty input means nothing was saved, so the window keeps its current
            // placement.
            if (string.IsNullOrEmpty(placementXml))
            {
                return;
            }

            byte[] xmlBytes = encoding.GetBytes(placementXml);
            // Malformed XML makes Deserialize throw InvalidOperationException, which is swallowed
            // so a bad saved value leaves the window unchanged.
            try
            {
                WINDOWPLACEMENT input;
                using (MemoryStream memoryStream = new MemoryStream(xmlBytes))
                {
                    input = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
                }

                // The API requires length to equal the native struct size, which the stored XML
                // cannot be relied on to carry; flags are cleared.
                input.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                input.flags = 0;
                // A window saved while minimized comes back in its normal state, e.g. showCmd 2
                // becomes 1; other values pass through.
                input.showCmd = input.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : input.showCmd;
                SetWindowPlacement(windowHandle, ref input);
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Gets the window placement.
        /// </summary>
        /// <param name="windowHandle">The window handle.</param>
        public static string GetPlacement(IntPtr windowHandle)
        {
            WINDOWPLACEMENT output;
            output = new WINDOWPLACEMENT();
            GetWindowPlacement(windowHandle, out output);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
                {
                    serializer.Serialize(xmlTextWriter, output);
                    byte[] xmlBytes = memoryStream.ToArray();
                    return encoding.GetString(xmlBytes);
                }
            }
        }

        /// <summary>
        /// Sets the placement.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="placementXml">The placement XML.</param>
        public static void SetPlacement(this Window window, string placementXml)
        {
            // WindowInteropHelper.Handle is zero until the window's native window exists, so these
            // overloads need a window whose source has been created.
            SetPlacement(new WindowInteropHelper(window).Handle, placementXml);
        }

        /// <summary>
        /// Gets the placement.
        /// </summary>
        /// <param name="window">The window.</param>
        public static string GetPlacement(this Window window)
        {
            return GetPlacement(new WindowInteropHelper(window).Handle);
        }
    }
}
