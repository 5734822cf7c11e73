/*
 * Lets the user pick a culture code from a fixed list and, on confirmation, loads the matching
 * XAML resource dictionary into the application's merged dictionaries so localized resources
 * change, then closes the dialog.
 */
namespace elleFen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public partial class ChgLangDlgBox : Window
    {
        #region Constructor
        public ChgLangDlgBox()
        {
            this.InitializeComponent();
            this.Background = GlobalVars.BgColourBrush;
            comboBox1.Items.Add("da-DK");
            comboBox1.Items.Add("de-DE");
            comboBox1.Items.Add("en-AU");
            comboBox1.Items.Add("en-US");
            comboBox1.Items.Add("es-ES");
            comboBox1.Items.Add("fr-CA");
            comboBox1.Items.Add("fr-FR");
            comboBox1.Items.Add("it-IT");
            comboBox1.Items.Add("nb-NO");
            comboBox1.Items.Add("nl-NL");
            comboBox1.Items.Add("ru-RU");
            comboBox1.Items.Add("pt-PT");
            comboBox1.Items.Add("sv-SE");
            // The first entry is preselected, so confirming without a change loads the da-DK
            // dictionary.
            comboBox1.SelectedIndex = 0;
        }
        #endregion

        #region "Private Methods"

        /// <summary>
        /// Confirm selected change.
        /// </summary>
        private void BoxOK(object sender, RoutedEventArgs e)
        {
            string locale = comboBox1.SelectedItem as string;

            // Only an empty-string item is replaced by en-AU; every entry added in the constructor
            // is a non-empty code.
            if (locale == string.Empty) locale = "en-AU";

            // The code becomes part of a relative path, e.g. "fr-FR" gives
            // ..\Resources\Languages\Dictionary.fr-FR.xaml.
            Uri dictionaryUri = new Uri(@"..\Resources\Languages\Dictionary." + locale + ".xaml", UriKind.Relative);

             try
              {
             ResourceDictionary dictionaryResource = (ResourceDictionary)Application.LoadComponent(dictionaryUri);
             // Dictionaries merged later take precedence for duplicate keys, so the added language
             // overrides earlier entries; a load or cast failure falls to the message box and the
             // dialog still closes.
             if (!Application.Current.Resources.MergedDictionaries.Contains(dictionaryResource))
             Application.Current.Resources.MergedDictionaries.Add(dictionaryResource);
               }
               catch { System.Windows.Forms.MessageBox.Show("Unable to change language"); }
 
            this.Close();
        }

        /// <summary>
        /// Dialogue box loaded.
        /// </summary>
        private void ChgLangDlgBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.comboBox1.Focus();
        }

        /// <summary>
        ///  Kill dialogue box.
        /// </summary>
        private void CloseCommand_Executed(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
