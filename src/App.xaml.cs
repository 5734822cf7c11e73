/*
 * Runs the program as a single instance, restores saved settings and the site list, picks a
 * language dictionary, and reacts to later launches. Main lets only the first instance construct
 * App. The constructor upgrades settings once, repairs the auto-start registry entry and logs what
 * it did. It then fills the static SiteList and PopKeys and merges the culture's dictionary.
 * SignalExternalCommandLineArgs handles the arguments of a later launch: it either brings the main
 * window forward or signs out of, or into, a site from SiteList, so SiteList must already hold its
 * 80 entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Collections;
using System.Reflection;
using Microsoft.Shell;
using System.Windows.Threading;
using System.Globalization;

namespace elleFen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {

        #region Single Instance stuff

        private const string Unique = "GPS-Jalrelor-5af474e2-1997-44bc-8392-5e7a195797c2";

        [STAThread]
        public static void Main()
        {
            // Only the first process using this identifier builds and runs App; any later launch
            // skips this block and ends without creating a window.
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();

                // InitializeComponent must come before Run so the resources and startup settings
                // in App.xaml are loaded first.
                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }



        #endregion
        #region ISingleInstance stuff


        /// <summary>
        /// Handles the argument list of a later launch and always returns true. A single argument
        /// only brings the window forward. Otherwise /idle suppresses all action, /site=0 signs
        /// out, and /site=N with N from 1 to 80 signs in to SiteList[N-1].
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // -1 means no valid site was given; noisy drops to 0 when /idle is present.
            int nSite = -1;
            int noisy = 1;

            // handle command line arguments of second instance

            // show win on re-launch
            if (args.Count == 1)
            {
                MainWindow.Show();
                MainWindow.WindowState = WindowState.Normal;
                MainWindow.Activate();
                // Setting Topmost on and straight off again lifts the window above the others
                // without leaving it pinned on top.
                MainWindow.Topmost = true;  // important
                MainWindow.Topmost = false; // important
            }
            else
            {

                foreach (string rawArg in args)
                {
                    // Lowering the case lets switches such as /IDLE and /Site=5 match.
                    string arg = rawArg.ToLower();

                    switch( arg )
                    {
                        case "/idle":
                            noisy = 0;
                            break;

                    }

                    // Substring(6) skips the six characters of /site=, so /site=12 gives 12. When
                    // several /site= arguments appear, the last one wins because nSite is
                    // overwritten each time.
                    if (arg.Contains("/site="))
                    {
                        string s = arg.Substring(6);

                        if (Int32.TryParse(s, out nSite))
                        {
                            // Values outside 0 to 80, and text that does not parse, fall back to
                            // -1, so neither action below runs.
                            if ((nSite >= 0) && (nSite <= 80))
                            {
                            }
                            else
                            {
                                nSite = -1;
                            }
                        }
                        else
                        {
                            nSite = -1;
                        }
                    }
                }
            
                if( noisy == 0 ) { /* close() does not work on window here */ }
                else
                {
                    if (nSite == 0)
                    {
                        // signout
                        ((MainWindow)this.MainWindow)._controller.SignMeOut();               
                    }

                    // SiteList holds 80 sites from the constructor, so N from 1 to 80 maps to
                    // indexes 0 to 79; /site=1 picks the first site.
                    if ((nSite >= 1) && (nSite <= 80))
                    {
                        // sign in to site on [1..]
                        Site s = SiteList[nSite - 1];
                        ((MainWindow)this.MainWindow).SignInToSite(s);
                    }
            
                }
            }

            return true;
        }

        // static bits

        private string message = "";

        /// <summary>
        /// message collects a plain log of the upgrade steps, which is written to disk only when
        /// the upgrade branch runs.
        /// </summary>
        public App()
        {
            // set up for later observation

            
            message += "Launched\n";

            // Upgrade copies values from the previous version's settings. Clearing the flag and
            // saving stops this block from running on the next launch, and Reload refreshes the
            // in-memory values from the saved store.
            if (elleFen.Properties.Settings.Default.LoadPreviousSettings)
            {
                message += "LoadPreviousSettings = True\n";

                try
                {
                    elleFen.Properties.Settings.Default.Upgrade();
                    elleFen.Properties.Settings.Default.LoadPreviousSettings = false;
                    elleFen.Properties.Settings.Default.Save();
                    elleFen.Properties.Settings.Default.Reload();
                    message += "Loaded Previous Settings OK\n";

                    // test the strength of the current auto launch registry entry

                    //
                    // if start up is broken repair it
                    //

                    using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                    {
                        if (rk.GetValue("elleFen") != null)
                        {
                            message += "Auto-start registry key exists\n";
                            // we have an entry, is it good?

                            Int32 i;
                            string s = "";    // any params

                            // The entry is kept when its text contains the current executable's
                            // path; otherwise it is rewritten to point at this executable.
                            if (rk.GetValue("elleFen").ToString().Contains(System.Reflection.Assembly.GetExecutingAssembly().Location))
                            {
                                message += "Key is good\n";
                            }
                            else
                            {

                                // Trailing switches are kept. For an old value of a quoted path
                                // followed by /idle, i lands on the space before /idle and s
                                // becomes " /idle". The new value is then the current quoted path
                                // plus " /idle". This relies on no " /" appearing inside the path
                                // itself.
                                i = rk.GetValue("elleFen").ToString().LastIndexOf(" /");    // does it have parameters on the end? - tweaked parameters for ActionDetails - must make sure the name contains a space!!!
                                if (i != -1)
                                {
                                    s = rk.GetValue("elleFen").ToString().Substring(i);     // keep them
                                }

                                rk.DeleteValue("elleFen");          // delete and recreate
                                rk.SetValue("elleFen", "\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\"" + s );
                        
                                message += "Key repaired\n";
                            }

                        }
                        else
                        {
                            message += "Auto-start registry key not found\n";
                        }
                    }
                }
                catch( Exception ex )
                {
                    // 
                    // The variables to be upgraded couldn't be, so the application will behave as if it's first run.
                    //

                    message = message + (ex.InnerException != null ? ex.InnerException.Message : ex.Message) + "\n";
                }

                message += "Done\n";

                // The log is written only on this branch, so no log file is made when
                // LoadPreviousSettings is false.
                WriteCrashDump(message);
            }
            else
            {
                // if it's the first run we don't need to do anything ( I think )
            }

            //
            // rehydrate sites from cfg file
            //
            for (int i = 1; i <= 80; ++i )
            {
                // Settings Site1 to Site80 each hold the text that one Site is built from. The
                // loop is 1-based to match the setting names, while SiteList is 0-based.
                Site s = new Site(elleFen.Properties.Settings.Default["Site" + i.ToString()].ToString());
                App.SiteList.Add(s);
            }
            
            //
            // rehydrate popup commands - superceded with actiondetails
            //

            PopKeys = new ActionSet(elleFen.Properties.Settings.Default.PopKey);
         
            //
            // Choose language file to read according to the current language
            //

            ResourceDictionary language = new ResourceDictionary();

            // The culture name picks the dictionary. en-CA shares the en-US file, es-MX uses
            // es-ES, nl-BE uses nl-NL, and any unlisted culture falls back to en-AU. The chosen
            // dictionary is merged into the application resources, so keys such as about-Version
            // looked up with FindResource resolve from it.
            switch (Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "da-DK":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.da-DK.xaml", UriKind.Relative);
                    break;

                case "de-DE":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.de-DE.xaml", UriKind.Relative);
                    break;

                case "en-US":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.en-US.xaml", UriKind.Relative);
                    break;

                case "en-CA":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.en-US.xaml", UriKind.Relative);
                    break;

                case "es-MX":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.es-ES.xaml", UriKind.Relative);
                    break;

                case "fr-CA":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.fr-CA.xaml", UriKind.Relative);
                    break;

                case "fr-FR":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.fr-FR.xaml", UriKind.Relative);
                    break;

                case "nb-NO":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.nb-NO.xaml", UriKind.Relative);
                    break;

                case "nl-NL":
                case "nl-BE":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.nl-NL.xaml", UriKind.Relative);
                    break;

                case "pt-PT":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.pt-PT.xaml", UriKind.Relative);
                    break;

                case "ru-RU":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.ru-RU.xaml", UriKind.Relative);
                    break;

                case "sv-SE":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.sv-SE.xaml", UriKind.Relative);
                    break;

                case "it-IT":
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.it-IT.xaml", UriKind.Relative);
                    break;

                default:
                    language.Source = new Uri("..\\Resources\\Languages\\Dictionary.en-AU.xaml", UriKind.Relative);
                    break;
            }

            // Add the language dictionary to the application's merged dictionaries
            this.Resources.MergedDictionaries.Add(language);
        }

        /// <summary>
        /// Writes the text to a log under the local application data folder, named with the
        /// assembly version and the time to the minute in the pattern yyyyMMdd-HHmm. Any failure,
        /// such as a missing folder, is swallowed, and a second write within the same minute
        /// replaces the first file.
        /// </summary>
        private void WriteCrashDump(string ExceptionTxt)
        {
            try
            {
                // Write a dump file
                // yyyyMMdd-HHmm  file.log
                string CrashTime = DateTime.Now.ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture);

                // get the AppData folder
                string f = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // get the version of the calling assembly
                string v;
                // GetCallingAssembly here gives the assembly of the App constructor that calls
                // this method.
                v = System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString();
        
                // append filename
                string filename = f + "\\jalreLor.com\\jalreLorSetup-" + v + "-" + CrashTime + ".log";

                // write the file - we can't recover from this, so we ignore everything and just write
                System.IO.File.WriteAllText(filename, ExceptionTxt);
            }
            catch
            {
                return;
            }
                
            return;
        }

  
        #endregion

        /// <summary>
        /// Static, and filled once by the App constructor with 80 sites in setting order;
        /// SignalExternalCommandLineArgs indexes into it.
        /// </summary>
        public static ObservableCollection<Site> SiteList = new ObservableCollection<Site>();

        /// <summary>
        /// Replaced in the constructor by the set parsed from the PopKey setting.
        /// </summary>
        public static ActionSet PopKeys = new ActionSet();
    }
}
