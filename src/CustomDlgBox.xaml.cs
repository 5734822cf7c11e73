/*
 * Shows a two-line message with one of three icons chosen from a type string, painted with the
 * shared background brush, and closes on OK.
 */
namespace elleFen
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class CustomDlgBox : Window
    {
        #region Constructors
        /// <summary>
        /// Display custom message dialogue box.
        /// </summary>
        public CustomDlgBox(string Line1, string Line2, string MsgType)
        {
            this.InitializeComponent();

            // Reading BgColourBrush converts GlobalVars.BgColour, so that string must hold a
            // convertible colour before this dialog is built.
            this.Background = GlobalVars.BgColourBrush;
            this.Msg1.Text = Line1;
            this.Msg2.Text = Line2;
            // "Error" and "Info" select their icons; any other value, null included, shows the
            // warning icon, and each branch hides the other two so exactly one icon is visible.
            switch (MsgType)
            {
                case "Error":
                    this.ImageInfo.Visibility = Visibility.Hidden;
                    this.ImageWarn.Visibility = Visibility.Hidden;
                    this.ImageError.Visibility = Visibility.Visible;
                    break;
                case "Info":
                    this.ImageError.Visibility = Visibility.Hidden;
                    this.ImageWarn.Visibility = Visibility.Hidden;
                    this.ImageInfo.Visibility = Visibility.Visible;
                    break;
                default:
                    this.ImageInfo.Visibility = Visibility.Hidden;
                    this.ImageError.Visibility = Visibility.Hidden;
                    this.ImageWarn.Visibility = Visibility.Visible;
                    break;
            }
        }
        #endregion

        #region Events Handlers

        /// <summary>
        /// Confirmation dialogue box dismissed.
        /// </summary>
        private void BtnOK(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Dialogue box loaded.
        /// </summary>
        private void CustomDlgBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing OK on load lets the keyboard dismiss the box without clicking into it
            // first.
            this.OKbutton.Focus();
        }
        #endregion
    }
}
