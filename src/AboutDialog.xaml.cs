using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Reflection;
using System.Diagnostics;

namespace elleFen
{
    public partial class HelpAboutDialog : Window
    {
        public HelpAboutDialog()
        {
            this.InitializeComponent();

            // colour the dialog
            this.Background = GlobalVars.BgColourBrush;

            // get the current assembly version and insert it into the string

            string v;
            // GetCallingAssembly is the assembly that called this constructor, so the version
            // shown depends on who creates the dialog.
            v = Assembly.GetCallingAssembly().GetName().Version.ToString();
            // add the version component of the XAML FindResource into the About version box
            textBlock1.Inlines.Add(new Run(FindResource("about-Version") + " " + v));

            textBlock1.Inlines.Add(new LineBreak());
            textBlock1.Inlines.Add(new LineBreak());
            
            // The cast assumes about-Translation is a string resource; FindResource throws if the
            // key is in no merged dictionary.
            textBlock1.Inlines.Add(new Run((string)FindResource("about-Translation")));
        }

        private void HelpAboutOK(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Process.Start hands the URI to the shell, so mailto links open the default mail
            // client and web links the default browser.
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        private void HelpAboutBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to OK once loaded so Enter or Space closes the dialog straight away.
            button1.Focus();
        }
    }

}
