/*
 * Holds process-wide appearance settings as static colour strings plus an idle interval, and turns
 * each colour that has a brush property into a fresh SolidColorBrush on every read. Values are
 * plain static fields with no change notification, so a window sees a new colour only when it next
 * reads a brush, as the dialogs here do in their constructors.
 */
namespace elleFen
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    /// <summary>
    /// Global variables
    /// </summary>
    public class GlobalVars
    {
        #region Back and Fore Colours

        /// <summary>
        /// Main colours, stored as strings in any form BrushConverter accepts, such as a named
        /// colour or "#RRGGBB".
        /// </summary>
        private static string _BgColour;
        private static string _FgColour;

        /// <summary>
        /// A second background and foreground pair kept apart from the main pair; SetupSort reads
        /// the temporary background only when it is not empty.
        /// </summary>
        private static string _tempBgColour;
        private static string _tempFgColour;

        /// <summary>
        /// Border colour is stored as a string only; unlike the others it has no brush property
        /// here.
        /// </summary>
        private static string _BorderColour;

        /// <summary>
        /// Menu text, highlight and background colours, each with a matching brush property.
        /// </summary>
        private static string _mnuTextColour;
        private static string _mnuHighlightColour;
        private static string _mnuBackgroundColour;

        /// <summary>
        /// Colours for site states, exposed as SiteActiveBrush, SiteEmptyBrush and
        /// SiteInactiveBrush.
        /// </summary>
        private static string _SiteActiveColour;
        private static string _SiteEmptyColour;
        private static string _SiteInactiveColour;

        /// <summary>
        /// Normal and alert status colours, exposed as StatusNormalBrush and StatusAlertBrush.
        /// </summary>
        private static string _StatusNormalColour;
        private static string _StatusAlertColour;

        #endregion

        #region Idle Timer

        /// <summary>
        /// Idle interval, stored and returned unchanged; nothing in this class acts on it.
        /// </summary>
        private static TimeSpan _IdleTimer;

        #endregion

        #region Colours

        public static string BgColour
        {
            get { return _BgColour; }
            set
            { _BgColour = value; }
        }

        /// <summary>
        /// A new BrushConverter parses the string on each call, so callers get a new brush instance
        /// every time and changing one returned brush does not alter another. A string the
        /// converter cannot parse makes this getter throw.
        /// </summary>
        public static SolidColorBrush BgColourBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(BgColour) as System.Windows.Media.SolidColorBrush;
            }           
        }

        public static string FgColour
        {
            get { return _FgColour; }
            set
            {
                _FgColour = value;
            }
        }

        /// <summary>
        /// Same per-read conversion as BgColourBrush, applied to FgColour.
        /// </summary>
        public static SolidColorBrush FgColourBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(FgColour) as System.Windows.Media.SolidColorBrush;

            }
        }

        /// <summary>
        /// Temporary background; SetupSort compares it with the empty string before reading
        /// TempBgColourBrush, so an empty value is never converted there.
        /// </summary>
        public static string TempBgColour
        {
            get { return _tempBgColour; }
            set
            { _tempBgColour = value; }
        }

        /// <summary>
        /// Built on each read like the other brushes; a caller that keeps the result will not see
        /// later changes to TempBgColour.
        /// </summary>
        public static SolidColorBrush TempBgColourBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(TempBgColour) as System.Windows.Media.SolidColorBrush;
            }
        }

        public static string TempFgColour
        {
            get { return _tempFgColour; }
            set
            {
                _tempFgColour = value;
            }
        }

        /// <summary>
        /// Same per-read conversion for the temporary foreground.
        /// </summary>
        public static SolidColorBrush TempFgColourBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(TempFgColour) as System.Windows.Media.SolidColorBrush;

            }
        }

        public static string BorderColour
        {
            get { return _BorderColour; }
            set
            {
                _BorderColour = value;
            }
        }

        public static string MnuTextColour
        {
            get { return _mnuTextColour; }
            set
            {
                _mnuTextColour = value;
            }
        }

        /// <summary>
        /// Menu brushes follow the same pattern: parse the current string and return a new
        /// SolidColorBrush.
        /// </summary>
        public static SolidColorBrush MnuTextColourBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(MnuTextColour) as System.Windows.Media.SolidColorBrush;

            }
        }

        public static string MnuHighlightColour
        {
            get { return _mnuHighlightColour; }
            set
            {
                _mnuHighlightColour = value;
            }
        }

        public static SolidColorBrush MnuHighlightColourBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(MnuHighlightColour) as System.Windows.Media.SolidColorBrush;

            }
        }

        public static string MnuBackgroundColour
        {
            get { return _mnuBackgroundColour; }
            set
            {
                _mnuBackgroundColour = value;
            }
        }

        public static SolidColorBrush MnuBackgroundColourBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(MnuBackgroundColour) as System.Windows.Media.SolidColorBrush;

            }
        }

        public static string SiteActiveColour
        {
            get { return _SiteActiveColour; }
            set
            {
                _SiteActiveColour = value;
            }
        }

        /// <summary>
        /// Example: with SiteActiveColour set to "#00FF00", each read yields a new opaque green
        /// SolidColorBrush.
        /// </summary>
        public static SolidColorBrush SiteActiveBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(SiteActiveColour) as System.Windows.Media.SolidColorBrush;
            }
        }

        public static string SiteEmptyColour
        {
            get { return _SiteEmptyColour; }
            set
            {
                _SiteEmptyColour = value;
            }
        }

        public static SolidColorBrush SiteEmptyBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(SiteEmptyColour) as System.Windows.Media.SolidColorBrush;
            }
        }

        public static string SiteInactiveColour
        {
            get { return _SiteInactiveColour; }
            set
            {
                _SiteInactiveColour = value;
            }
        }

        public static SolidColorBrush SiteInactiveBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(SiteInactiveColour) as System.Windows.Media.SolidColorBrush;
            }
        }

        public static string StatusNormalColour
        {

            get { return _StatusNormalColour; }
            set
            {
                _StatusNormalColour = value;
            }
        }

        /// <summary>
        /// Status brushes reflect whatever string was last assigned, so updating StatusNormalColour
        /// or StatusAlertColour takes effect on the next read.
        /// </summary>
        public static SolidColorBrush StatusNormalBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(StatusNormalColour) as System.Windows.Media.SolidColorBrush;
            }
        }


        public static string StatusAlertColour
        {
            get { return _StatusAlertColour; }
            set
            {
                _StatusAlertColour = value;
            }
        }


        public static SolidColorBrush StatusAlertBrush
        {
            get
            {
                var converter = new System.Windows.Media.BrushConverter();
                return converter.ConvertFromString(StatusAlertColour) as System.Windows.Media.SolidColorBrush;
            }
        }
        #endregion

        #region Timer

        /// <summary>
        /// Plain static storage; assigning a new TimeSpan replaces the value for every reader in
        /// the process.
        /// </summary>
        public static TimeSpan IdleTimer
        {
            get { return _IdleTimer; }
            set { _IdleTimer = value; }

        }
        #endregion

    }
}
