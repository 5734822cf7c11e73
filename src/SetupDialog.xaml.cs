/*
 * Lets the user edit up to 80 site entries and the application's options, then commits them to
 * App.SiteList and Properties.Settings only when OK passes validation. The constructor loads the
 * saved sites and settings into the form. Until OK, all edits live in the controls and in
 * GlobalVars' temporary colours. The site controls are held in parallel lists indexed 0–79, and
 * every handler finds its row by looking up the sender in the matching list. Sorting, row deletion
 * and the auto-home site list all work on the form's contents rather than on App.SiteList. Cancel
 * discards the pending edits and colour previews.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;

namespace elleFen
{
    /// <summary>
    /// SetupDialog
    /// </summary>
    public partial class SetupDialog : Window
    {
        /// <summary>
        /// Each of these lists holds one control per site row, in site order, so the same index
        /// selects the same row across all of them. Index 0 is site 1 and index 79 is site 80.
        /// </summary>
        private List<Button> _deleteButtons;
        private List<TextBox> _siteTextBox;
        private List<TextBox> _addressTextBox;
        private List<TextBox> _userNameTextBox;
        private List<PasswordBox> _passwordTextBox;
        private List<TextBox> _intURLTextBox;
        private List<TextBox> _extURLTextBox;
        private List<CheckBox> _checkBox;
        /// <summary>
        /// Zero-based index of the site chosen for auto-home; the combo and the settings use
        /// 1-based numbers and convert at each boundary.
        /// </summary>
        private int iAutoHomeSite;
        private int iAutoHomeHours;
        private int iAutoHomeMins;

        /// <summary>
        /// Bound to cboAutoHomeSiteList; holds only sites whose name box is non-empty, each tagged
        /// with its 1-based site number.
        /// </summary>
        public ObservableCollection<IndexedSiteName> _indexedSiteNameCollection = new ObservableCollection<IndexedSiteName>();
        /// <summary>
        /// Canonical shortcut text such as "Ctrl+Shift+K", using the untranslated modifier tokens;
        /// txtShortcut shows a localized copy, and this field is what gets saved to PopKey.
        /// </summary>
        private string _hotkeyStr = "";
        private List<AvailablePresenceStatuses> AllPresenceList = new List<AvailablePresenceStatuses>();
        /// <summary>
        /// Created only while testing a shortcut in btnShortcutTest_Click.
        /// </summary>
        private HotKeyHandler handler = null;

        /// <summary>
        /// Per-user run key under HKEY_CURRENT_USER; the "elleFen" value there decides whether the
        /// program starts at sign-in.
        /// </summary>
        private const string RunKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// _HotKeyIsGood only picks which status icon is shown for an already saved shortcut.
        /// ShowSiteOrTab is "Options", "" or a zero-based site index as text, and chooses the tab
        /// and focus on opening.
        /// </summary>
        public SetupDialog(bool _HotKeyIsGood, string ShowSiteOrTab)
        {
            InitializeComponent();
            Background = GlobalVars.BgColourBrush;
            TitleBar1_10.Background = GlobalVars.FgColourBrush;
            TitleBar11_20.Background = GlobalVars.FgColourBrush;
            TitleBar21_30.Background = GlobalVars.FgColourBrush;
            TitleBar31_40.Background = GlobalVars.FgColourBrush;
            TitleBar41_50.Background = GlobalVars.FgColourBrush;
            TitleBar51_60.Background = GlobalVars.FgColourBrush;
            TitleBar61_70.Background = GlobalVars.FgColourBrush;
            TitleBar71_80.Background = GlobalVars.FgColourBrush;
            // The temporary colours start equal to the committed ones so a theme preview can be
            // applied and later discarded by Cancel or kept by OK.
            GlobalVars.TempFgColour = GlobalVars.FgColour;
            GlobalVars.TempBgColour = GlobalVars.BgColour;

            // The row lists must be built before PopulateFormFields or any handler runs, since all
            // of them index into these lists.
            _siteTextBox = new List<TextBox> { txtSite1Name, txtSite2Name, txtSite3Name, txtSite4Name, txtSite5Name, txtSite6Name, txtSite7Name, txtSite8Name, txtSite9Name, txtSite10Name, txtSite11Name, txtSite12Name, txtSite13Name, txtSite14Name, txtSite15Name, txtSite16Name, txtSite17Name, txtSite18Name, txtSite19Name, txtSite20Name, txtSite21Name, txtSite22Name, txtSite23Name, txtSite24Name, txtSite25Name, txtSite26Name, txtSite27Name, txtSite28Name, txtSite29Name, txtSite30Name, txtSite31Name, txtSite32Name, txtSite33Name, txtSite34Name, txtSite35Name, txtSite36Name, txtSite37Name, txtSite38Name, txtSite39Name, txtSite40Name, txtSite41Name, txtSite42Name, txtSite43Name, txtSite44Name, txtSite45Name, txtSite46Name, txtSite47Name, txtSite48Name, txtSite49Name, txtSite50Name, txtSite51Name, txtSite52Name, txtSite53Name, txtSite54Name, txtSite55Name, txtSite56Name, txtSite57Name, txtSite58Name, txtSite59Name, txtSite60Name, txtSite61Name, txtSite62Name, txtSite63Name, txtSite64Name, txtSite65Name, txtSite66Name, txtSite67Name, txtSite68Name, txtSite69Name, txtSite70Name, txtSite71Name, txtSite72Name, txtSite73Name, txtSite74Name, txtSite75Name, txtSite76Name, txtSite77Name, txtSite78Name, txtSite79Name, txtSite80Name };
            _addressTextBox = new List<TextBox> { txtSite1Address, txtSite2Address, txtSite3Address, txtSite4Address, txtSite5Address, txtSite6Address, txtSite7Address, txtSite8Address, txtSite9Address, txtSite10Address, txtSite11Address, txtSite12Address, txtSite13Address, txtSite14Address, txtSite15Address, txtSite16Address, txtSite17Address, txtSite18Address, txtSite19Address, txtSite20Address, txtSite21Address, txtSite22Address, txtSite23Address, txtSite24Address, txtSite25Address, txtSite26Address, txtSite27Address, txtSite28Address, txtSite29Address, txtSite30Address, txtSite31Address, txtSite32Address, txtSite33Address, txtSite34Address, txtSite35Address, txtSite36Address, txtSite37Address, txtSite38Address, txtSite39Address, txtSite40Address, txtSite41Address, txtSite42Address, txtSite43Address, txtSite44Address, txtSite45Address, txtSite46Address, txtSite47Address, txtSite48Address, txtSite49Address, txtSite50Address, txtSite51Address, txtSite52Address, txtSite53Address, txtSite54Address, txtSite55Address, txtSite56Address, txtSite57Address, txtSite58Address, txtSite59Address, txtSite60Address, txtSite61Address, txtSite62Address, txtSite63Address, txtSite64Address, txtSite65Address, txtSite66Address, txtSite67Address, txtSite68Address, txtSite69Address, txtSite70Address, txtSite71Address, txtSite72Address, txtSite73Address, txtSite74Address, txtSite75Address, txtSite76Address, txtSite77Address, txtSite78Address, txtSite79Address, txtSite80Address };
            _userNameTextBox = new List<TextBox> { txtSite1UserName, txtSite2UserName, txtSite3UserName, txtSite4UserName, txtSite5UserName, txtSite6UserName, txtSite7UserName, txtSite8UserName, txtSite9UserName, txtSite10UserName, txtSite11UserName, txtSite12UserName, txtSite13UserName, txtSite14UserName, txtSite15UserName, txtSite16UserName, txtSite17UserName, txtSite18UserName, txtSite19UserName, txtSite20UserName, txtSite21UserName, txtSite22UserName, txtSite23UserName, txtSite24UserName, txtSite25UserName, txtSite26UserName, txtSite27UserName, txtSite28UserName, txtSite29UserName, txtSite30UserName, txtSite31UserName, txtSite32UserName, txtSite33UserName, txtSite34UserName, txtSite35UserName, txtSite36UserName, txtSite37UserName, txtSite38UserName, txtSite39UserName, txtSite40UserName, txtSite41UserName, txtSite42UserName, txtSite43UserName, txtSite44UserName, txtSite45UserName, txtSite46UserName, txtSite47UserName, txtSite48UserName, txtSite49UserName, txtSite50UserName, txtSite51UserName, txtSite52UserName, txtSite53UserName, txtSite54UserName, txtSite55UserName, txtSite56UserName, txtSite57UserName, txtSite58UserName, txtSite59UserName, txtSite60UserName, txtSite61UserName, txtSite62UserName, txtSite63UserName, txtSite64UserName, txtSite65UserName, txtSite66UserName, txtSite67UserName, txtSite68UserName, txtSite69UserName, txtSite70UserName, txtSite71UserName, txtSite72UserName, txtSite73UserName, txtSite74UserName, txtSite75UserName, txtSite76UserName, txtSite77UserName, txtSite78UserName, txtSite79UserName, txtSite80UserName };
            _passwordTextBox = new List<PasswordBox> { txtSite1Password, txtSite2Password, txtSite3Password, txtSite4Password, txtSite5Password, txtSite6Password, txtSite7Password, txtSite8Password, txtSite9Password, txtSite10Password, txtSite11Password, txtSite12Password, txtSite13Password, txtSite14Password, txtSite15Password, txtSite16Password, txtSite17Password, txtSite18Password, txtSite19Password, txtSite20Password, txtSite21Password, txtSite22Password, txtSite23Password, txtSite24Password, txtSite25Password, txtSite26Password, txtSite27Password, txtSite28Password, txtSite29Password, txtSite30Password, txtSite31Password, txtSite32Password, txtSite33Password, txtSite34Password, txtSite35Password, txtSite36Password, txtSite37Password, txtSite38Password, txtSite39Password, txtSite40Password, txtSite41Password, txtSite42Password, txtSite43Password, txtSite44Password, txtSite45Password, txtSite46Password, txtSite47Password, txtSite48Password, txtSite49Password, txtSite50Password, txtSite51Password, txtSite52Password, txtSite53Password, txtSite54Password, txtSite55Password, txtSite56Password, txtSite57Password, txtSite58Password, txtSite59Password, txtSite60Password, txtSite61Password, txtSite62Password, txtSite63Password, txtSite64Password, txtSite65Password, txtSite66Password, txtSite67Password, txtSite68Password, txtSite69Password, txtSite70Password, txtSite71Password, txtSite72Password, txtSite73Password, txtSite74Password, txtSite75Password, txtSite76Password, txtSite77Password, txtSite78Password, txtSite79Password, txtSite80Password };
            _checkBox = new List<CheckBox> { cbxSite1M, cbxSite2M, cbxSite3M, cbxSite4M, cbxSite5M, cbxSite6M, cbxSite7M, cbxSite8M, cbxSite9M, cbxSite10M, cbxSite11M, cbxSite12M, cbxSite13M, cbxSite14M, cbxSite15M, cbxSite16M, cbxSite17M, cbxSite18M, cbxSite19M, cbxSite20M, cbxSite21M, cbxSite22M, cbxSite23M, cbxSite24M, cbxSite25M, cbxSite26M, cbxSite27M, cbxSite28M, cbxSite29M, cbxSite30M, cbxSite31M, cbxSite32M, cbxSite33M, cbxSite34M, cbxSite35M, cbxSite36M, cbxSite37M, cbxSite38M, cbxSite39M, cbxSite40M, cbxSite41M, cbxSite42M, cbxSite43M, cbxSite44M, cbxSite45M, cbxSite46M, cbxSite47M, cbxSite48M, cbxSite49M, cbxSite50M, cbxSite51M, cbxSite52M, cbxSite53M, cbxSite54M, cbxSite55M, cbxSite56M, cbxSite57M, cbxSite58M, cbxSite59M, cbxSite60M, cbxSite61M, cbxSite62M, cbxSite63M, cbxSite64M, cbxSite65M, cbxSite66M, cbxSite67M, cbxSite68M, cbxSite69M, cbxSite70M, cbxSite71M, cbxSite72M, cbxSite73M, cbxSite74M, cbxSite75M, cbxSite76M, cbxSite77M, cbxSite78M, cbxSite79M, cbxSite80M };
            _intURLTextBox = new List<TextBox> { txtSite1IntURL, txtSite2IntURL, txtSite3IntURL, txtSite4IntURL, txtSite5IntURL, txtSite6IntURL, txtSite7IntURL, txtSite8IntURL, txtSite9IntURL, txtSite10IntURL, txtSite11IntURL, txtSite12IntURL, txtSite13IntURL, txtSite14IntURL, txtSite15IntURL, txtSite16IntURL, txtSite17IntURL, txtSite18IntURL, txtSite19IntURL, txtSite20IntURL, txtSite21IntURL, txtSite22IntURL, txtSite23IntURL, txtSite24IntURL, txtSite25IntURL, txtSite26IntURL, txtSite27IntURL, txtSite28IntURL, txtSite29IntURL, txtSite30IntURL, txtSite31IntURL, txtSite32IntURL, txtSite33IntURL, txtSite34IntURL, txtSite35IntURL, txtSite36IntURL, txtSite37IntURL, txtSite38IntURL, txtSite39IntURL, txtSite40IntURL, txtSite41IntURL, txtSite42IntURL, txtSite43IntURL, txtSite44IntURL, txtSite45IntURL, txtSite46IntURL, txtSite47IntURL, txtSite48IntURL, txtSite49IntURL, txtSite50IntURL, txtSite51IntURL, txtSite52IntURL, txtSite53IntURL, txtSite54IntURL, txtSite55IntURL, txtSite56IntURL, txtSite57IntURL, txtSite58IntURL, txtSite59IntURL, txtSite60IntURL, txtSite61IntURL, txtSite62IntURL, txtSite63IntURL, txtSite64IntURL, txtSite65IntURL, txtSite66IntURL, txtSite67IntURL, txtSite68IntURL, txtSite69IntURL, txtSite70IntURL, txtSite71IntURL, txtSite72IntURL, txtSite73IntURL, txtSite74IntURL, txtSite75IntURL, txtSite76IntURL, txtSite77IntURL, txtSite78IntURL, txtSite79IntURL, txtSite80IntURL };
            _extURLTextBox = new List<TextBox> { txtSite1ExtURL, txtSite2ExtURL, txtSite3ExtURL, txtSite4ExtURL, txtSite5ExtURL, txtSite6ExtURL, txtSite7ExtURL, txtSite8ExtURL, txtSite9ExtURL, txtSite10ExtURL, txtSite11ExtURL, txtSite12ExtURL, txtSite13ExtURL, txtSite14ExtURL, txtSite15ExtURL, txtSite16ExtURL, txtSite17ExtURL, txtSite18ExtURL, txtSite19ExtURL, txtSite20ExtURL, txtSite21ExtURL, txtSite22ExtURL, txtSite23ExtURL, txtSite24ExtURL, txtSite25ExtURL, txtSite26ExtURL, txtSite27ExtURL, txtSite28ExtURL, txtSite29ExtURL, txtSite30ExtURL, txtSite31ExtURL, txtSite32ExtURL, txtSite33ExtURL, txtSite34ExtURL, txtSite35ExtURL, txtSite36ExtURL, txtSite37ExtURL, txtSite38ExtURL, txtSite39ExtURL, txtSite40ExtURL, txtSite41ExtURL, txtSite42ExtURL, txtSite43ExtURL, txtSite44ExtURL, txtSite45ExtURL, txtSite46ExtURL, txtSite47ExtURL, txtSite48ExtURL, txtSite49ExtURL, txtSite50ExtURL, txtSite51ExtURL, txtSite52ExtURL, txtSite53ExtURL, txtSite54ExtURL, txtSite55ExtURL, txtSite56ExtURL, txtSite57ExtURL, txtSite58ExtURL, txtSite59ExtURL, txtSite60ExtURL, txtSite61ExtURL, txtSite62ExtURL, txtSite63ExtURL, txtSite64ExtURL, txtSite65ExtURL, txtSite66ExtURL, txtSite67ExtURL, txtSite68ExtURL, txtSite69ExtURL, txtSite70ExtURL, txtSite71ExtURL, txtSite72ExtURL, txtSite73ExtURL, txtSite74ExtURL, txtSite75ExtURL, txtSite76ExtURL, txtSite77ExtURL, txtSite78ExtURL, txtSite79ExtURL, txtSite80ExtURL };
            _deleteButtons = new List<Button> { Site1Delete, Site2Delete, Site3Delete, Site4Delete, Site5Delete, Site6Delete, Site7Delete, Site8Delete, Site9Delete, Site10Delete, Site11Delete, Site12Delete, Site13Delete, Site14Delete, Site15Delete, Site16Delete, Site17Delete, Site18Delete, Site19Delete, Site20Delete, Site21Delete, Site22Delete, Site23Delete, Site24Delete, Site25Delete, Site26Delete, Site27Delete, Site28Delete, Site29Delete, Site30Delete, Site31Delete, Site32Delete, Site33Delete, Site34Delete, Site35Delete, Site36Delete, Site37Delete, Site38Delete, Site39Delete, Site40Delete, Site41Delete, Site42Delete, Site43Delete, Site44Delete, Site45Delete, Site46Delete, Site47Delete, Site48Delete, Site49Delete, Site50Delete, Site51Delete, Site52Delete, Site53Delete, Site54Delete, Site55Delete, Site56Delete, Site57Delete, Site58Delete, Site59Delete, Site60Delete, Site61Delete, Site62Delete, Site63Delete, Site64Delete, Site65Delete, Site66Delete, Site67Delete, Site68Delete, Site69Delete, Site70Delete, Site71Delete, Site72Delete, Site73Delete, Site74Delete, Site75Delete, Site76Delete, Site77Delete, Site78Delete, Site79Delete, Site80Delete };

            // Fills the rows from the live site list; nothing in App.SiteList changes until
            // SetupOK copies the boxes back.
            PopulateFormFields(App.SiteList);

            AllPresenceList.Add(new AvailablePresenceStatuses("Free", "LimeGreen", (string)Application.Current.FindResource("setup-Status-Available")));
            AllPresenceList.Add(new AvailablePresenceStatuses("FreeIdle", "Yellow", (string)Application.Current.FindResource("setup-Status-Inactive")));
            AllPresenceList.Add(new AvailablePresenceStatuses("TemporarilyAway", "Yellow", (string)Application.Current.FindResource("setup-Status-BRB")));
            AllPresenceList.Add(new AvailablePresenceStatuses("Away", "Yellow", (string)Application.Current.FindResource("setup-Status-AppearAway")));
            AllPresenceList.Add(new AvailablePresenceStatuses("Busy", "Red", (string)Application.Current.FindResource("setup-Status-Busy")));
            AllPresenceList.Add(new AvailablePresenceStatuses("DoNotDisturb", "Purple", (string)Application.Current.FindResource("setup-Status-DND")));
            AllPresenceList.Add(new AvailablePresenceStatuses("Offline", "LightSlateGray", (string)Application.Current.FindResource("setup-Status-AppearOffline")));
            AllPresenceList.Add(new AvailablePresenceStatuses("None", "White", (string)Application.Current.FindResource("setup-Status-ResetStatus")));
            cboPresenceList.ItemsSource = AllPresenceList;
            // SelectedValue is read from each entry's Id property, so the saved SignInAs string is
            // matched against it in the branch below.
            cboPresenceList.SelectedValuePath = "Id";

            cboAutoHomeHours.ItemsSource = Enumerable.Range(0, 24);
            // Minutes are offered in steps of five: 0, 5, ..., 55.
            cboAutoHomeMinutes.ItemsSource = Enumerable.Range(0, 60).Where(n => n % 5 == 0);

            // The "hh" and "mm" TimeSpan formats give the hours and minutes components as two
            // digits. For example, an idle timer of 2:15 gives 2 and 15. The fallbacks of 1 hour
            // and 0 minutes apply only if parsing fails.
            if (!int.TryParse(GlobalVars.IdleTimer.ToString("hh"), out iAutoHomeHours))
            {
                iAutoHomeHours = 1;
            }
            cboAutoHomeHours.SelectedValue = iAutoHomeHours;
            if (!int.TryParse(GlobalVars.IdleTimer.ToString("mm"), out iAutoHomeMins))
            {
                iAutoHomeMins = 0;
            }
            cboAutoHomeMinutes.SelectedValue = iAutoHomeMins;

            // OnLogin is stored as 1 for Quit and 2 for Minimise; any other value selects Stay.
            // SetupOK writes back the same mapping, with 0 for Stay.
            switch (Properties.Settings.Default.OnLogin)
            {
                case 1:
                    Quit.IsChecked = true;
                    break;
                case 2:
                    Minimise.IsChecked = true;
                    break;
                default:
                    Stay.IsChecked = true;
                    break;
            }

            if (Properties.Settings.Default.MinimiseToTray)
            {
                Tray.IsChecked = true;
            }
            else
            {
                TaskBar.IsChecked = true;
            }

            // "NotSet" means no sign-in status was ever saved, so the first entry in the presence
            // list is preselected.
            if (Properties.Settings.Default.SignInAs == "NotSet")
            {
                cboPresenceList.SelectedIndex = 0;
            }
            else
            {
                cboPresenceList.SelectedValue = Properties.Settings.Default.SignInAs;
            }

            // Any exception while opening or reading the run key, including the key not being
            // present, lands in the catch. The auto-start checkbox is then disabled, and SetupOK
            // skips touching the registry.
            try
            {
                bool autoStartSet;
                using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(RunKeyPath))
                {
                    autoStartSet = runKey.GetValue("elleFen") != null;
                }
                cbxAutoStart.IsEnabled = true;
                cbxAutoStart.IsChecked = autoStartSet;
            }
            catch (Exception)
            {
                cbxAutoStart.IsEnabled = false;
            }

            ClientRestart.IsChecked = Properties.Settings.Default.BounceClient;

            if (Properties.Settings.Default.ColourTheme == 1)
            {
                cboColourTheme.SelectedIndex = 1;
            }
            else
            {
                cboColourTheme.SelectedIndex = 0;
            }

            // A saved shortcut is shown with its modifier tokens swapped for localized text.
            // _hotkeyStr keeps the canonical form. The Delete button replaces Test because the
            // shortcut is already in place.
            if (Properties.Settings.Default.PopKey != string.Empty)
            {
                StringBuilder shortcutText = new StringBuilder();
                btnShortcutDelete.IsEnabled = true;
                btnShortcutDelete.Visibility = Visibility.Visible;
                btnShortcutTest.Visibility = Visibility.Hidden;
                _hotkeyStr = Properties.Settings.Default.PopKey;
                shortcutText.Append(_hotkeyStr);
                shortcutText.Replace("Shift+", (string)Application.Current.FindResource("setup-Shortcut-Shift+"));
                shortcutText.Replace("Alt+", (string)Application.Current.FindResource("setup-Shortcut-Alt+"));
                shortcutText.Replace("Ctrl+", (string)Application.Current.FindResource("setup-Shortcut-Ctrl+"));
                txtShortcut.Text = shortcutText.ToString();
                if (_HotKeyIsGood)
                {
                    ImageShortCutOK.Visibility = Visibility.Visible;
                    ImageShortCutBad.Visibility = Visibility.Hidden;
                }
                else
                {
                    ImageShortCutOK.Visibility = Visibility.Hidden;
                    ImageShortCutBad.Visibility = Visibility.Visible;
                }
            }
            else
            {
                _hotkeyStr = "";
                txtShortcut.Text = "";
                ImageShortCutOK.Visibility = Visibility.Hidden;
                ImageShortCutBad.Visibility = Visibility.Hidden;
                btnShortcutTest.IsEnabled = false;
                btnShortcutTest.Visibility = Visibility.Visible;
                btnShortcutDelete.Visibility = Visibility.Hidden;
            }

            AutoHomeEnable.IsChecked = Properties.Settings.Default.AutoHomeEnabled;

            // The saved auto-home index is accepted only in the 0–79 range of site rows; anything
            // else falls back to the first site.
            if (Properties.Settings.Default.AutoHomeTo >= 0 && Properties.Settings.Default.AutoHomeTo <= 79)
            {
                iAutoHomeSite = Properties.Settings.Default.AutoHomeTo;
            }
            else
            {
                iAutoHomeSite = 0;
            }
            // The ItemsSource must be set before BuildAutoHomeSiteList so that the selection it
            // makes applies to the bound collection.
            cboAutoHomeSiteList.ItemsSource = _indexedSiteNameCollection;
            BuildAutoHomeSiteList();

            AutoHomePrompt.IsChecked = Properties.Settings.Default.AutoHomePrompt;
            AutoHomeStale.IsChecked = Properties.Settings.Default.AutoHomeInactiveIsIdle;

            // Each tab holds ten sites, so a zero-based site index divided by ten gives its tab.
            // For example, site index 23 is on tab 2, which holds sites 21–30. Tab 8 is the
            // options tab. Any other non-numeric string leaves the default tab and focus.
            switch (ShowSiteOrTab)
            {
                case "Options":
                    SetupTabs.SelectedIndex = 8;
                    break;
                case "":
                    // Focuses the first row with an empty name, so the user lands on the next free
                    // slot. If all rows are named, nothing is moved.
                    for (int i = 0; i < App.SiteList.Count; i++)
                    {
                        if (_siteTextBox[i].Text == string.Empty)
                        {
                            SetupTabs.SelectedIndex = i / 10;
                            _siteTextBox[i].Focus();
                            break;
                        }
                    }
                    break;
                default:
                    int siteIndex;
                    if (int.TryParse(ShowSiteOrTab, out siteIndex))
                    {
                        SetupTabs.SelectedIndex = siteIndex / 10;
                        _siteTextBox[siteIndex].Focus();
                    }
                    break;
            }
        }

        /// <summary>
        /// A row passes in four cases. It is fully blank with manual DNS off. It is fully blank
        /// with manual DNS on and both URLs empty. It is complete with manual DNS off. It is
        /// complete with manual DNS on and both URLs filled. Complete means a name, an address
        /// containing "@" and a username; the password is not required. For example, a blank row
        /// with manual DNS ticked and an internal URL filled in fails.
        /// </summary>
        public bool ValidateSite(string name, string address, string username, string password, bool manualDNS, string inturl, string exturl)
        {
            bool allEmpty = name == string.Empty && address == string.Empty && username == string.Empty && password == string.Empty;
            bool complete = name != string.Empty && address.Contains("@") && username != string.Empty;

            if (allEmpty && !manualDNS)
                return true;
            if (allEmpty && manualDNS && inturl == string.Empty && exturl == string.Empty)
                return true;
            if (complete && !manualDNS)
                return true;
            if (complete && manualDNS && inturl != string.Empty && exturl != string.Empty)
                return true;
            return false;
        }

        /// <summary>
        /// Returns an empty string when every row is valid. Otherwise it returns the failing
        /// 1-based site numbers, each preceded by ", ". For example, rows at indexes 2 and 6
        /// failing give ", 3, 7". SetupOK relies on that leading separator and strips it.
        /// </summary>
        public string ValidateAllSites()
        {
            string invalidSites = "";
            for (int i = 0; i < _siteTextBox.Count; i++)
            {
                if (!ValidateSite(_siteTextBox[i].Text, _addressTextBox[i].Text, _userNameTextBox[i].Text, _passwordTextBox[i].Password, _checkBox[i].IsChecked.Value, _intURLTextBox[i].Text, _extURLTextBox[i].Text))
                {
                    invalidSites = invalidSites + ", " + (i + 1).ToString();
                }
            }
            return invalidSites;
        }

        /// <summary>
        /// Commits everything only if ValidateAllSites reports no bad rows. Otherwise it builds a
        /// short list of the failing site numbers and shows it in an error dialog, leaving this
        /// dialog open.
        /// </summary>
        private void SetupOK(object sender, RoutedEventArgs e)
        {
            string invalidSites = ValidateAllSites();
            if (invalidSites == string.Empty)
            {
                // Copies all 80 rows back into the shared site list; the password comes from
                // PasswordBox.Password, since PasswordBox has no Text.
                for (int n = 0; n < 80; n++)
                {
                    App.SiteList[n].Name = _siteTextBox[n].Text;
                    App.SiteList[n].Address = _addressTextBox[n].Text;
                    App.SiteList[n].Username = _userNameTextBox[n].Text;
                    App.SiteList[n].Password = _passwordTextBox[n].Password;
                    App.SiteList[n].IntUrl = _intURLTextBox[n].Text;
                    App.SiteList[n].ExtUrl = _extURLTextBox[n].Text;
                    App.SiteList[n].ManualDNS = _checkBox[n].IsChecked == true;
                }

                if (Quit.IsChecked == true)
                {
                    Properties.Settings.Default.OnLogin = 1;
                }
                else if (Minimise.IsChecked == true)
                {
                    Properties.Settings.Default.OnLogin = 2;
                }
                else
                {
                    Properties.Settings.Default.OnLogin = 0;
                }

                Properties.Settings.Default.MinimiseToTray = Tray.IsChecked == true;

                if (Properties.Settings.Default.SignInAs != cboPresenceList.SelectedValue.ToString())
                {
                    Properties.Settings.Default.SignInAs = cboPresenceList.SelectedValue.ToString();
                }

                // The registry is written only when the constructor could read the run key. The
                // value is added only if it is missing and removed only if it is present. It holds
                // the quoted path of the running assembly followed by "/tray".
                if (cbxAutoStart.IsEnabled)
                {
                    try
                    {
                        using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
                        {
                            if (cbxAutoStart.IsChecked == true)
                            {
                                if (runKey.GetValue("elleFen") == null)
                                    runKey.SetValue("elleFen", "\"" + Assembly.GetExecutingAssembly().Location + "\" /tray");
                            }
                            else
                            {
                                if (runKey.GetValue("elleFen") != null)
                                    runKey.DeleteValue("elleFen");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A registry failure shows a non-modal warning, and saving of the other
                        // settings goes on.
                        CustomDlgBox policyDialog = new CustomDlgBox((string)Application.Current.FindResource("cont-GPO1"), (string)Application.Current.FindResource("cont-GPO2"), "Warn");
                        policyDialog.Owner = Application.Current.MainWindow;
                        policyDialog.Show();
                    }
                }

                Properties.Settings.Default.BounceClient = ClientRestart.IsChecked == true;

                // Promotes the previewed theme colours to the committed ones and stores them in
                // the settings.
                GlobalVars.FgColour = GlobalVars.TempFgColour;
                GlobalVars.BgColour = GlobalVars.TempBgColour;
                Properties.Settings.Default.BackgroundColour = GlobalVars.BgColour;
                Properties.Settings.Default.HighlightColour = GlobalVars.FgColour;

                if (cboColourTheme.SelectedIndex == 1)
                {
                    Properties.Settings.Default.ColourTheme = 1;
                }
                else
                {
                    Properties.Settings.Default.ColourTheme = 0;
                }

                Properties.Settings.Default.PopKey = _hotkeyStr;

                Properties.Settings.Default.AutoHomeEnabled = AutoHomeEnable.IsChecked == true;
                Properties.Settings.Default.AutoHomePrompt = AutoHomePrompt.IsChecked == true;
                Properties.Settings.Default.AutoHomeInactiveIsIdle = AutoHomeStale.IsChecked == true;

                // The selected item's string form is parsed as a 1-based site number and stored
                // zero-based. If there is no selection, its ToString throws and the catch runs. If
                // it does not parse, the else runs. Either way, auto-home is switched off instead
                // of saving a bad target.
                try
                {
                    if (int.TryParse(cboAutoHomeSiteList.SelectedItem.ToString(), out iAutoHomeSite))
                    {
                        iAutoHomeSite--;
                        Properties.Settings.Default.AutoHomeTo = iAutoHomeSite;
                    }
                    else
                    {
                        Properties.Settings.Default.AutoHomeEnabled = false;
                    }
                }
                catch
                {
                    Properties.Settings.Default.AutoHomeEnabled = false;
                }

                int.TryParse(cboAutoHomeHours.SelectedValue.ToString(), out iAutoHomeHours);
                int.TryParse(cboAutoHomeMinutes.SelectedValue.ToString(), out iAutoHomeMins);
                // A zero delay is not kept: 0 h 0 min becomes one hour. Otherwise, for example, 2
                // h and 15 min give a TimeSpan of 2:15, saved as "02:15" by the escaped "hh\:mm"
                // format.
                if (iAutoHomeHours == 0 && iAutoHomeMins == 0)
                {
                    GlobalVars.IdleTimer = new TimeSpan(0, 1, 0, 0);
                }
                else
                {
                    GlobalVars.IdleTimer = new TimeSpan(0, iAutoHomeHours, iAutoHomeMins, 0);
                }
                Properties.Settings.Default.AutoHomeDelay = GlobalVars.IdleTimer.ToString("hh\\:mm");

                try
                {
                    // Each site is serialized with ConvertToString into the settings keys "Site1"
                    // to "Site80", then everything is saved at once.
                    for (int i = 0; i < 80; i++)
                    {
                        Properties.Settings.Default["Site" + (i + 1).ToString()] = App.SiteList[i].ConvertToString();
                    }
                    Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    MessageBox.Show((string)FindResource("setup-SaveError") + ex.Message, (string)FindResource("Main-Title"));
                }

                // Setting DialogResult closes the dialog. This runs after the save attempt,
                // whether or not the save threw.
                DialogResult = true;
            }
            else
            {
                // The message text is built in steps. For failures at sites 3 and 12, ", 3, 12"
                // becomes "3, 12", then gets the resource prefix. Its last comma then becomes " &
                // ", giving a double space that the loop below collapses, so the result reads "...
                // 3 & 12".
                if (invalidSites.IndexOf(", ") == 0)
                    invalidSites = invalidSites.Remove(0, 2);

                // Any comma left means more than one site failed, which selects the
                // "setup-Incomplete3" text; a single site gets "setup-Incomplete2".
                if (invalidSites.Count(ch => ch == ',') >= 1)
                {
                    invalidSites = (string)FindResource("setup-Incomplete3") + " " + invalidSites;
                }
                else
                {
                    invalidSites = (string)FindResource("setup-Incomplete2") + " " + invalidSites;
                }

                int lastComma = invalidSites.LastIndexOf(",");
                if (lastComma != -1)
                    invalidSites = invalidSites.Remove(lastComma, 1).Insert(lastComma, " & ");

                // Long lists are cut to 38 characters and then back to the last comma, so no site
                // number is left half shown, before "..." is added.
                if (invalidSites.Length >= 40)
                {
                    invalidSites = invalidSites.Substring(0, 38);
                    if (invalidSites.LastIndexOf(",") != -1)
                        invalidSites = invalidSites.Substring(0, invalidSites.LastIndexOf(","));
                    invalidSites += "...";
                }

                while (invalidSites.Contains("  "))
                {
                    invalidSites = invalidSites.Replace("  ", " ");
                }

                CustomDlgBox errorDialog = new CustomDlgBox((string)FindResource("setup-Incomplete1"), invalidSites, "Error");
                errorDialog.Owner = Application.Current.MainWindow;
                errorDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Throws away any theme preview by resetting the temporary colours to the committed ones;
        /// sites and settings were never written, so closing is enough.
        /// </summary>
        private void SetupCancel(object sender, RoutedEventArgs e)
        {
            GlobalVars.TempBgColour = GlobalVars.BgColour;
            GlobalVars.TempFgColour = GlobalVars.FgColour;
            Close();
        }

        /// <summary>
        /// The row is found from the clicked button's position in _deleteButtons. Clearing only
        /// empties the controls; App.SiteList is unchanged until OK.
        /// </summary>
        private void btnDelete(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            int index = _deleteButtons.IndexOf(button);
            _siteTextBox[index].Text = string.Empty;
            _userNameTextBox[index].Text = string.Empty;
            _addressTextBox[index].Text = string.Empty;
            _passwordTextBox[index].Password = string.Empty;
            _checkBox[index].IsChecked = false;
            _extURLTextBox[index].Text = string.Empty;
            _intURLTextBox[index].Text = string.Empty;
            _siteTextBox[index].Focus();
        }

        private void AddressLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            int index = _addressTextBox.IndexOf(textBox);
            if (_userNameTextBox[index].Text == string.Empty)
            {
                string address = _addressTextBox[index].Text;
                if (address.IndexOf("@") != -1)
                {
                    _userNameTextBox[index].Text = address.Remove(0, address.IndexOf("@") + 1);
                    if (_userNameTextBox[index].Text.IndexOf(".") != -1)
                        _userNameTextBox[index].Text = _userNameTextBox[index].Text.Remove(_userNameTextBox[index].Text.IndexOf("."));
                    _userNameTextBox[index].Text += "\\";
                    _userNameTextBox[index].Text += address.Substring(0, address.IndexOf("@"));
                }
            }
        }

        /// <summary>
        /// Placing the caret at the end of the text and then running SelectToLineStart selects from
        /// the end back to the start of the line, so typing replaces the entry.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            textBox.Select(textBox.Text.Length, 1);
            EditingCommands.SelectToLineStart.Execute(null, textBox);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as PasswordBox).SelectAll();
        }

        /// <summary>
        /// Up and Down move focus between name boxes but never leave the current tab of ten. From
        /// index 9, Down gives 10, which is a multiple of ten, so it steps back to 9 and focus
        /// stays. From index 10, Up gives 9, which ends in 9, so it steps back to 10. From index 0,
        /// Up is held at 0.
        /// </summary>
        private void AliasTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = _siteTextBox.IndexOf((TextBox)sender);
            if (e.IsDown && e.Key == Key.Down)
            {
                index++;
                if (index % 10 == 0) index--;
                _siteTextBox[index].Focus();
                e.Handled = true;
            }
            if (e.IsDown && e.Key == Key.Up)
            {
                index--;
                if (index < 0) index = 0;
                if (index % 10 == 9) index++;
                _siteTextBox[index].Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same tab-bounded Up/Down movement as the name boxes, applied to the address boxes.
        /// </summary>
        private void UriTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = _addressTextBox.IndexOf((TextBox)sender);
            if (e.IsDown && e.Key == Key.Down)
            {
                index++;
                if (index % 10 == 0) index--;
                _addressTextBox[index].Focus();
                e.Handled = true;
            }
            if (e.IsDown && e.Key == Key.Up)
            {
                index--;
                if (index < 0) index = 0;
                if (index % 10 == 9) index++;
                _addressTextBox[index].Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same tab-bounded Up/Down movement, applied to the username boxes.
        /// </summary>
        private void AccountTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = _userNameTextBox.IndexOf((TextBox)sender);
            if (e.IsDown && e.Key == Key.Down)
            {
                index++;
                if (index % 10 == 0) index--;
                _userNameTextBox[index].Focus();
                e.Handled = true;
            }
            if (e.IsDown && e.Key == Key.Up)
            {
                index--;
                if (index < 0) index = 0;
                if (index % 10 == 9) index++;
                _userNameTextBox[index].Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same tab-bounded Up/Down movement, applied to the password boxes.
        /// </summary>
        private void PasswordTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = _passwordTextBox.IndexOf((PasswordBox)sender);
            if (e.IsDown && e.Key == Key.Down)
            {
                index++;
                if (index % 10 == 0) index--;
                _passwordTextBox[index].Focus();
                e.Handled = true;
            }
            if (e.IsDown && e.Key == Key.Up)
            {
                index--;
                if (index < 0) index = 0;
                if (index % 10 == 9) index++;
                _passwordTextBox[index].Focus();
                e.Handled = true;
            }
        }

        private void IntTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveToManualDnsBox(_intURLTextBox, (TextBox)sender, e);
        }

        private void ExtTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveToManualDnsBox(_extURLTextBox, (TextBox)sender, e);
        }

        /// <summary>
        /// Like the other Up/Down handlers, but it skips rows whose manual DNS box is unticked and
        /// searches only within the current tab. Down scans from the next row to the tab's last
        /// row. From index 3, that is rows 4 to 9, because Ceiling(4/10)*10-1 is 9. Up scans from
        /// the previous row down to the tab's first row. If no ticked row is found, focus stays
        /// put, but the key is still marked handled.
        /// </summary>
        private void MoveToManualDnsBox(List<TextBox> boxes, TextBox current, KeyEventArgs e)
        {
            int index = boxes.IndexOf(current);
            if (e.IsDown && e.Key == Key.Down)
            {
                index++;
                if (index % 10 == 0) index--;
                for (int x = index; x <= Math.Ceiling(index / 10d) * 10d - 1d; x++)
                {
                    if (_checkBox[x].IsChecked == true)
                    {
                        boxes[x].Focus();
                        break;
                    }
                }
                e.Handled = true;
            }
            if (e.IsDown && e.Key == Key.Up)
            {
                index--;
                if (index < 0) index = 0;
                if (index % 10 == 9) index++;
                for (int x = index; x >= index / 10 * 10; x--)
                {
                    if (_checkBox[x].IsChecked == true)
                    {
                        boxes[x].Focus();
                        break;
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// A triple click selects the whole text, beyond the default word selection on double
        /// click.
        /// </summary>
        private void TextBox_PreviewLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3)
            {
                (sender as TextBox).SelectAll();
            }
        }

        /// <summary>
        /// Previews a theme. "Windows" takes its colours from the current system colours, and any
        /// other choice uses a fixed set. Only the window background and title bars use the
        /// temporary colours, which wait for OK. The menu colours and the application-wide
        /// MenuBackgroundBrush resource change at once.
        /// </summary>
        private void cboColourTheme_DropDownClosed(object sender, EventArgs e)
        {
            switch ((sender as ComboBox).Text)
            {
                case "Windows":
                    GlobalVars.TempBgColour = SystemColors.WindowColor.ToString();
                    GlobalVars.TempFgColour = SystemColors.MenuBarColor.ToString();
                    GlobalVars.MnuBackgroundColour = SystemColors.MenuColor.ToString();
                    GlobalVars.MnuTextColour = SystemColors.MenuTextBrush.ToString();
                    GlobalVars.MnuHighlightColour = SystemColors.MenuHighlightColor.ToString();
                    break;
                default:
                    GlobalVars.TempBgColour = "#FFF0FFFF";
                    GlobalVars.TempFgColour = "#FFA9D1F4";
                    GlobalVars.MnuBackgroundColour = "#FFD3D3D3";
                    GlobalVars.MnuTextColour = "#FF000000";
                    GlobalVars.MnuHighlightColour = "#FF6B8E23";
                    break;
            }
            Application.Current.Resources["MenuBackgroundBrush"] = GlobalVars.MnuBackgroundColourBrush;
            Background = GlobalVars.TempBgColourBrush;
            TitleBar1_10.Background = GlobalVars.TempFgColourBrush;
            TitleBar11_20.Background = GlobalVars.TempFgColourBrush;
            TitleBar21_30.Background = GlobalVars.TempFgColourBrush;
            TitleBar31_40.Background = GlobalVars.TempFgColourBrush;
            TitleBar41_50.Background = GlobalVars.TempFgColourBrush;
            TitleBar51_60.Background = GlobalVars.TempFgColourBrush;
            TitleBar61_70.Background = GlobalVars.TempFgColourBrush;
            TitleBar71_80.Background = GlobalVars.TempFgColourBrush;
        }

        /// <summary>
        /// Sorting works on the current form contents, not App.SiteList, so unsaved edits are
        /// sorted too. Each row is rebuilt into the comma-joined string the Site constructor takes:
        /// name, address, username, password, "True" or "False" for manual DNS, internal URL, then
        /// external URL. Each text field passes through Site.Escape first.
        /// </summary>
        private void btnSortClicked(object sender, RoutedEventArgs e)
        {
            ObservableCollection<Site> sites = new ObservableCollection<Site>();
            for (int n = 0; n < 80; n++)
            {
                string manualDns = _checkBox[n].IsChecked == true ? ",True," : ",False,";
                sites.Add(new Site(Site.Escape(_siteTextBox[n].Text) + "," + Site.Escape(_addressTextBox[n].Text) + "," + Site.Escape(_userNameTextBox[n].Text) + "," + Site.Escape(_passwordTextBox[n].Password) + manualDns + Site.Escape(_intURLTextBox[n].Text) + "," + Site.Escape(_extURLTextBox[n].Text)));
            }

            // The auto-home target is read from the combo the same way SetupOK reads it, and falls
            // back to the first site. It is passed to the sort so the sort can report where that
            // site ends up.
            try
            {
                if (int.TryParse(cboAutoHomeSiteList.SelectedItem.ToString(), out iAutoHomeSite))
                {
                    iAutoHomeSite--;
                }
                else
                {
                    iAutoHomeSite = 0;
                }
            }
            catch
            {
                iAutoHomeSite = 0;
            }

            SetupSort sortDialog = new SetupSort(sites, iAutoHomeSite);
            sortDialog.Owner = this;
            sortDialog.ShowDialog();

            // Only an accepted sort with a result repopulates the rows and rebuilds the auto-home
            // list around the moved target; cancelling leaves the form as it was.
            if (sortDialog.DialogResult == true && sortDialog.SortedSites != null)
            {
                iAutoHomeSite = sortDialog.NewAutoHomeSite;
                PopulateFormFields(sortDialog.SortedSites);
                BuildAutoHomeSiteList();
            }
        }

        /// <summary>
        /// On key release, if the box holds only modifier tokens, the stored shortcut is cleared
        /// and Test is disabled. This happens, for example, after pressing Ctrl alone, which
        /// PreviewKeyDown shows as "Ctrl+". Otherwise Test is enabled.
        /// </summary>
        private void PopShortcut_KeyUp(object sender, KeyEventArgs e)
        {
            StringBuilder keyText = new StringBuilder();
            keyText.Append((sender as TextBox).Text);
            keyText.Replace("Ctrl+", "");
            keyText.Replace("Alt+", "");
            keyText.Replace("Shift+", "");
            keyText.Replace("Win+", "");
            if (keyText.Length == 0)
            {
                _hotkeyStr = "";
                btnShortcutDelete.IsEnabled = false;
                btnShortcutDelete.Visibility = Visibility.Hidden;
                btnShortcutTest.IsEnabled = false;
                btnShortcutTest.Visibility = Visibility.Visible;
            }
            else
            {
                btnShortcutDelete.IsEnabled = true;
                btnShortcutDelete.Visibility = Visibility.Hidden;
                btnShortcutTest.IsEnabled = true;
                btnShortcutTest.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Marking the key handled stops the TextBox from inserting typed characters; the box text
        /// is built here instead. With Alt held, WPF reports Key.System, and the real key is in
        /// SystemKey.
        /// </summary>
        private void PopShortcut_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            StringBuilder shortcut = new StringBuilder();
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                shortcut.Append("Ctrl+");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                shortcut.Append("Shift+");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                shortcut.Append("Alt+");
            }

            // Digit keys are named "D0" to "D9", so a two-character name containing "D" loses it:
            // "D5" becomes "5". Only a single letter or digit is appended, so keys such as F1 or
            // Space add nothing to the shortcut.
            string keyName = key.ToString();
            if (keyName.Contains("D") && keyName.Length == 2)
                keyName = Regex.Replace(keyName, "D", "");
            if (Regex.IsMatch(keyName, "[a-zA-Z0-9]") && keyName.Length == 1)
                shortcut.Append(keyName);

            // A key pressed without Ctrl, Shift or Alt clears the shortcut. With modifiers, the
            // canonical form is kept in _hotkeyStr and the localized form is shown.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                _hotkeyStr = "";
                txtShortcut.Text = _hotkeyStr;
            }
            else
            {
                _hotkeyStr = shortcut.ToString();
                shortcut.Replace("Shift+", (string)Application.Current.FindResource("setup-Shortcut-Shift+"));
                shortcut.Replace("Alt+", (string)Application.Current.FindResource("setup-Shortcut-Alt+"));
                shortcut.Replace("Ctrl+", (string)Application.Current.FindResource("setup-Shortcut-Ctrl+"));
                txtShortcut.Text = shortcut.ToString();
            }

            // Any new entry clears the status icons and disables Test until KeyUp confirms that a
            // real key follows the modifiers.
            ImageShortCutOK.Visibility = Visibility.Hidden;
            ImageShortCutBad.Visibility = Visibility.Hidden;
            btnShortcutDelete.IsEnabled = true;
            btnShortcutDelete.Visibility = Visibility.Hidden;
            btnShortcutTest.IsEnabled = false;
            btnShortcutTest.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Tries to register _hotkeyStr as a system hotkey to see whether it is free. For
        /// "Ctrl+Shift+K", the ctrl and shift flags are set, "K" remains and converts to Key.K, and
        /// Control and Shift are combined into the modifier mask. Success shows the OK icon and
        /// Delete; failure shows the bad icon. Any exception, for example an unconvertible key
        /// name, also shows the bad icon.
        /// </summary>
        private void btnShortcutTest_Click(object sender, RoutedEventArgs e)
        {
            if (handler != null)
            {
                handler.Dispose();
            }
            handler = new HotKeyHandler(this);

            StringBuilder keyText = new StringBuilder();
            keyText.Append(_hotkeyStr);
            bool ctrl = false;
            bool alt = false;
            bool shift = false;
            bool win = false;
            if (keyText.ToString().Contains("Ctrl+"))
            {
                keyText.Replace("Ctrl+", "");
                ctrl = true;
            }
            if (keyText.ToString().Contains("Alt+"))
            {
                keyText.Replace("Alt+", "");
                alt = true;
            }
            if (keyText.ToString().Contains("Shift+"))
            {
                keyText.Replace("Shift+", "");
                shift = true;
            }
            if (keyText.ToString().Contains("Win+"))
            {
                keyText.Replace("Win+", "");
                win = true;
            }

            try
            {
                // Registration is tried only with at least one modifier and a non-empty key;
                // otherwise neither icon changes.
                if ((shift || ctrl || alt || win) && keyText.ToString() != string.Empty)
                {
                    KeyConverter converter = new KeyConverter();
                    Key key = (Key)converter.ConvertFromString(keyText.ToString());
                    AccessModifierKeys modifiers = default(AccessModifierKeys);
                    if (win) modifiers |= AccessModifierKeys.Win;
                    if (shift) modifiers |= AccessModifierKeys.Shift;
                    if (ctrl) modifiers |= AccessModifierKeys.Control;
                    if (alt) modifiers |= AccessModifierKeys.Alt;
                    if (handler.RegisterHotKey(modifiers, key))
                    {
                        ImageShortCutOK.Visibility = Visibility.Visible;
                        ImageShortCutBad.Visibility = Visibility.Hidden;
                        btnShortcutDelete.IsEnabled = true;
                        btnShortcutDelete.Visibility = Visibility.Visible;
                        btnShortcutTest.IsEnabled = false;
                        btnShortcutTest.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ImageShortCutOK.Visibility = Visibility.Hidden;
                        ImageShortCutBad.Visibility = Visibility.Visible;
                        btnShortcutTest.IsEnabled = false;
                        btnShortcutTest.Visibility = Visibility.Visible;
                    }
                }
            }
            catch
            {
                ImageShortCutOK.Visibility = Visibility.Hidden;
                ImageShortCutBad.Visibility = Visibility.Visible;
            }

            // The handler is disposed after the trial, so the test does not keep the hotkey for
            // this window.
            if (handler != null)
            {
                handler.Dispose();
            }
            btnShortcutTest.IsEnabled = false;
        }

        /// <summary>
        /// Clears only the pending shortcut; an empty PopKey is saved when OK is pressed.
        /// </summary>
        private void btnShortcutDelete_Click(object sender, RoutedEventArgs e)
        {
            _hotkeyStr = "";
            txtShortcut.Text = "";
            ImageShortCutOK.Visibility = Visibility.Hidden;
            ImageShortCutBad.Visibility = Visibility.Hidden;
            btnShortcutDelete.IsEnabled = false;
            btnShortcutTest.IsEnabled = false;
        }

        /// <summary>
        /// Tab 8 holds the auto-home combo, so its list is rebuilt on arrival to pick up names
        /// edited on the site tabs.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SetupTabs.SelectedIndex == 8)
            {
                BuildAutoHomeSiteList();
            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so a combo box inside a tab would also
        /// reach the TabControl's handler; marking it handled stops it there.
        /// </summary>
        private void cbo_IgnoreSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Lists only named rows with 1-based numbers, then reselects the entry for iAutoHomeSite.
        /// If that site has no name, FirstOrDefault gives null and the combo is left without a
        /// selection, which SetupOK treats as auto-home off.
        /// </summary>
        private void BuildAutoHomeSiteList()
        {
            _indexedSiteNameCollection.Clear();
            for (int i = 0; i < 80; i++)
            {
                if (_siteTextBox[i].Text != string.Empty)
                {
                    _indexedSiteNameCollection.Add(new IndexedSiteName { Index = i + 1, Name = _siteTextBox[i].Text });
                }
            }
            cboAutoHomeSiteList.SelectedValue = _indexedSiteNameCollection.FirstOrDefault(s => s.Index == iAutoHomeSite + 1);
        }

        /// <summary>
        /// Copies each Site into the row with the same index. The list is expected to hold no more
        /// entries than the 80 rows, and rows beyond its count keep their current contents.
        /// </summary>
        private void PopulateFormFields(ObservableCollection<Site> _tempSiteList)
        {
            for (int i = 0; i < _tempSiteList.Count; i++)
            {
                Site site = _tempSiteList[i];
                _siteTextBox[i].Text = site.Name;
                _addressTextBox[i].Text = site.Address;
                _userNameTextBox[i].Text = site.Username;
                _passwordTextBox[i].Password = site.Password;
                _checkBox[i].IsChecked = site.ManualDNS;
                _intURLTextBox[i].Text = site.IntUrl;
                _extURLTextBox[i].Text = site.ExtUrl;
            }
        }
    }
}
