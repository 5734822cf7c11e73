/*
 * Edits an ordered list of 80 site slots copied from the caller, letting the user move, insert and
 * delete entries while keeping NewAutoHomeSite pointing at the same site as items shift. Each
 * button handler changes SortedSites, adjusts the home index, then calls ReTestButtons to enable
 * or disable buttons for the current position. OK pads the list back to 80 and returns true
 * through DialogResult so the caller can read SortedSites and NewAutoHomeSite; Cancel just closes.
 */
namespace elleFen
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Set User Sorted Sit List.
    /// </summary>
    public partial class SetupSort : Window, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Storage for Sorted Sites.
        /// </summary>
        private ObservableCollection<Site> _sortedSites = new ObservableCollection<Site>();

        /// <summary>
        /// Storage for Selected index.
        /// </summary>
        private int _selectedSiteIndex;

        /// <summary>
        /// Storage for New Auto Home Site.
        /// </summary>
        private int _newAutoHomeSite;

        #endregion

        #region Constructors

        public SetupSort(ObservableCollection<Site> fromSetup, int AutoHomeSiteNumber)
        {
            this.InitializeComponent();

            // The temporary background is applied only when set, otherwise the XAML background
            // stays.
            if (GlobalVars.TempBgColour != string.Empty)
            {
                this.Background = GlobalVars.TempBgColourBrush;
            }

            this.SortedSites.Clear();
            // Exactly the first 80 entries are copied, so fromSetup must hold at least 80 items.
            for (int i = 0; i < 80; i++)
            {
                this.SortedSites.Add(fromSetup[i]);
            }

            this.NewAutoHomeSite = AutoHomeSiteNumber;

            // Insert is allowed only when the last slot has an empty name, because inserting
            // pushes the final entry out.
            if (this.SortedSites[79].Name == string.Empty)
            {
                btnInsert.IsEnabled = true;
            }
            else
            {
                btnInsert.IsEnabled = false;
            }

            btnUp.IsEnabled = false;
            btnDelete.IsEnabled = true;
            btnDown.IsEnabled = true;
            this.SelectedSiteIndex = 0;

            // Delete stays enabled only when the selected item's text is empty; a null selection
            // also disables it.
            if (this.siteList.SelectedItem?.ToString() != string.Empty)
            {
                btnDelete.IsEnabled = false;
            }

            this.siteList.Focus();
        }

        #endregion

        #region Setters and Getters

        /// <summary>
        /// Gets or Sets User Sorted Site List.
        /// </summary>
        public ObservableCollection<Site> SortedSites
        {
            get { return this._sortedSites; }
            set { this._sortedSites = value; }
        }

        /// <summary>
        /// Gets or Sets Site selected index.
        /// </summary>
        public int SelectedSiteIndex
        {
            get
            {
                return this._selectedSiteIndex;
            }

            set
            {
                this._selectedSiteIndex = value;
                // Raising PropertyChanged lets anything bound to SelectedSiteIndex follow changes
                // made by the handlers.
                this.NotifyPropertyChanged("SelectedSiteIndex");
            }
        }

        /// <summary>
        /// Gets or Sets New Auto Home Site.
        /// </summary>
        public int NewAutoHomeSite
        {
            get { return this._newAutoHomeSite; }
            set { this._newAutoHomeSite = value; }
        }

        #endregion

        #region  INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        // Raise the PropertyChanged event
        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Handler for setupsort loaded.
        /// </summary>
        private void SetupSortBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handler for move site up.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // Moving up swaps the item with its neighbour above, so the home index follows: if the
            // selected item is home it moves up one, and if the item above is home it moves down
            // one. Example: home 3, selected 4, home becomes 4.
            int newPos = this.SelectedSiteIndex - 1;
            if (this.SelectedSiteIndex > 0)
            {
                if (this.SelectedSiteIndex == this.NewAutoHomeSite)
                {
                    this.NewAutoHomeSite = this.NewAutoHomeSite - 1;
                }
                else if (newPos == this.NewAutoHomeSite)
                {
                    this.NewAutoHomeSite = this.NewAutoHomeSite + 1;
                }

                // Move leaves the count unchanged; buttons are re-evaluated for the new position.
                this.SortedSites.Move(this.SelectedSiteIndex, newPos);

                this.ReTestButtons(newPos);
            }
        }

        /// <summary>
        /// Handler for move site down.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // Slot 79 is the last, so only indexes 0 through 78 can move down; any other index, -1
            // included, only refreshes the buttons.
            if (this.SelectedSiteIndex >= 0 && this.SelectedSiteIndex < 79)
            {
                int newPos = this.SelectedSiteIndex + 1;
                // Mirror of the up case, e.g. home 6 with selected 5 leaves home at 5 once the two
                // swap.
                if (this.SelectedSiteIndex == this.NewAutoHomeSite)
                {
                    this.NewAutoHomeSite = this.NewAutoHomeSite + 1;
                }
                else if (newPos == this.NewAutoHomeSite)
                {
                    this.NewAutoHomeSite = this.NewAutoHomeSite - 1;
                }

                // Only when the list is short of 80 and the selection is its last item is a filler
                // site inserted at the selected index before the move.
                if (this.SelectedSiteIndex == this.SortedSites.Count - 1 && this.SortedSites.Count < 80)
                {
                    // 80 site limit
                    this.SortedSites.Insert(this.SelectedSiteIndex, new Site(",,,,false,,"));
                }

                this.SortedSites.Move(this.SelectedSiteIndex, newPos);

                this.ReTestButtons(this.SelectedSiteIndex);
            }
            else
            {
                this.ReTestButtons(this.SelectedSiteIndex);
            }
        }

        /// <summary>
        /// Handler for add site.
        /// </summary>
        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedSiteIndex >= 0 && this.SelectedSiteIndex < 79)
            {
                // A full list whose last slot is unnamed gives up that slot, making room for the
                // new filler while keeping the total at 80.
                if (this.SortedSites.Count == 80 && this.SortedSites[79].Name == string.Empty)
                {
                    // bingo, overfilled
                    this.SortedSites.RemoveAt(79);
                }

                // A full list whose last slot is named gets nothing inserted. Inserting at or
                // before home shifts it down: home 5, insert at 2, home becomes 6.
                if (this.SortedSites.Count < 80)
                {
                    if (this.SelectedSiteIndex <= this.NewAutoHomeSite)
                    {
                        this.NewAutoHomeSite = this.NewAutoHomeSite + 1;
                    }

                    this.SortedSites.Insert(this.SelectedSiteIndex, new Site(",,,,false,,"));
                }
            }

            this.ReTestButtons(this.SelectedSiteIndex);
        }

        /// <summary>
        /// Handler for delete site.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The home index drops by one whenever the deleted index is at or before it, e.g. home
            // 5 with a delete at 5 or at 2 gives 4.
            if (this.SelectedSiteIndex <= this.NewAutoHomeSite)
            {
                this.NewAutoHomeSite = this.NewAutoHomeSite - 1;
            }
            
            int Index = this.SelectedSiteIndex;
            if (this.SelectedSiteIndex >= 0)
            {
                this.SortedSites.RemoveAt(this.SelectedSiteIndex);
                // A filler appended at the end keeps the list at 80 entries after the removal.
                this.SortedSites.Insert(this.SortedSites.Count, new Site(",,,,false,,"));
            }

            // The same index stays selected, now holding the next entry, or the last index if the
            // removal left it past the end.
            if (Index <= this.SortedSites.Count - 1)
            {
                this.SelectedSiteIndex = Index;
            }
            else
            {
                this.SelectedSiteIndex = this.SortedSites.Count - 1;
            }

            this.ReTestButtons(this.SelectedSiteIndex);
        }

        /// <summary>
        /// Handler for OK button.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Fill the list in case it was not been populated
            for (int j = this.SortedSites.Count; j < 80; j++)
            {
                // Padding tops up any shortfall so the caller receives 80 entries; setting
                // DialogResult to true closes a window shown with ShowDialog.
                this.SortedSites.Add(new Site(",,,,false,,"));
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Handler for Cancel button.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog then returns false; edits went only into this window's own SortedSites
            // collection, not into fromSetup.
            this.Close();
        }

        /// <summary>
        /// Events called when selection has changed.
        /// </summary>
        private void siteList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scrolling is skipped here so a click or arrow key does not recentre the list under
            // the user.
            this.ReTestButtons(this.SelectedSiteIndex, false);
        }

        /// <summary>
        /// Validates button on conditions.
        /// </summary>
        /// <param name="CurrentIndex">The item selected.</param>
        private void ReTestButtons(int CurrentIndex, bool scrollToCentre = true)
        {
            // An index of -1 means no selection, so every editing button is disabled.
            if (CurrentIndex == -1)
            {
                btnUp.IsEnabled = false;
                btnDown.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnInsert.IsEnabled = false;
            }
            else
            {
                if (scrollToCentre)
                {
                    this.siteList.ScrollToCenterOfView(this.siteList.SelectedItem);
                }

                // Up is off at slot 0 and Down at slot 79; every other slot allows both.
                switch (CurrentIndex)
                {
                    case 0:
                        btnUp.IsEnabled = false;
                        btnDown.IsEnabled = true;
                        break;
                    case 79:
                        btnUp.IsEnabled = true;
                        btnDown.IsEnabled = false;
                        break;
                    default:
                        btnUp.IsEnabled = true;
                        btnDown.IsEnabled = true;
                        break;
                }

                // Same rule as in the constructor: Delete is enabled only for an entry whose text
                // is empty; CurrentIndex must be below SortedSites.Count here.
                if (this.SortedSites[CurrentIndex].ToString() == string.Empty)
                {
                    btnDelete.IsEnabled = true;
                }
                else
                {
                    btnDelete.IsEnabled = false;
                }

                // Insert needs room: either fewer than 80 entries or a last slot with an empty
                // name that can be dropped.
                if (this.SortedSites.Count == 80 && this.SortedSites[79].Name == string.Empty)
                {
                    btnInsert.IsEnabled = true;
                }
                else if (this.SortedSites.Count < 80)
                {
                    btnInsert.IsEnabled = true;
                }
                else
                {
                    btnInsert.IsEnabled = false;
                }
            }

            // Applied after the branches so that at slot 79 Down and Insert stay disabled whatever
            // the earlier checks set; the insert handler also refuses index 79.
            if (CurrentIndex == 79)
            {
                btnDown.IsEnabled = false;
                btnInsert.IsEnabled = false;
            }
        }
        #endregion
    }
}
