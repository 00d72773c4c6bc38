/*
 * A WPF list control that shows MediaData items in a GridView and drives a Coverflow instance, cf,
 * placed in dockTop. Items enter through AddItemToView into an observable collection; collection
 * changes are forwarded to cf, selection moves both ways between the list and cf, and user actions
 * reach the host through ItemSelected, ItemLaunched, ItemPauseLaunched and ItemButtonLaunched.
 * Sorting and searching both work on the default collection view of the list's items source. The
 * chosen sort column and direction are stored under a registry key so the next instance starts
 * with them. The list row and an extra side column are shown, hidden and resized by GridLength
 * animations, and a static cache keyed by name holds images for all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MediaSourcesTV;
using Evritra.SimpleTapAddOns.MSOfficeNS;
using System.Windows.Interop;
using System.Globalization;

namespace CoverListViewTV
{
    public sealed partial class ItemView : UserControl, IMediaListView, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store that AddItemToView, ClearAllItems and SetItemPlayingState work on; it is
        /// replaced only through MyDataCollection.
        /// </summary>
        ObservableCollection<MediaData> _MyDataCollection = new ObservableCollection<MediaData>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; any exception thrown by a handler is caught
        /// and dropped, so it never reaches the caller of the setter.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Set to DateTime.Now whenever the view changes, including content changes and sorting; a
        /// sort updates this value but not CurrentViewContentTime.
        /// </summary>
        public System.DateTime CurrentViewTime { get; set; }

        /// <summary>
        /// Set to DateTime.Now only when the items or the filter change: adding, clearing,
        /// searching.
        /// </summary>
        public System.DateTime CurrentViewContentTime { get; set; }

        public bool CurrentViewIsPlaylist { get; set; }


        /// <summary>
        /// The setter swaps the backing collection and raises PropertyChanged so bindings can
        /// follow; the collection view, filter and CollectionChanged subscriptions made in the
        /// constructor are not redone here.
        /// </summary>
        public ObservableCollection<MediaData> MyDataCollection
        {
            get
            {
                return _MyDataCollection;
            }
            set
            {
                _MyDataCollection = value;
                OnPropertyChanged("MyDataCollection");
            }
        }

        /// <summary>
        /// ItemSelected comes from a list selection; ItemLaunched from
        /// listViewItem_MouseDoubleClick, the play image, a cover double-click or LaunchItem;
        /// ItemPauseLaunched from the playing image; ItemButtonLaunched from the buy button.
        /// </summary>
        public event EventHandler<MediaEventArgs> ItemSelected;
        public event EventHandler<MediaEventArgs> ItemLaunched;
        public event EventHandler<MediaEventArgs> ItemPauseLaunched;
        public event EventHandler<MediaEventArgs> ItemButtonLaunched;

        public ListView ListViewObject
        {
            get { return this.listView; }
        }

        /// <summary>
        /// Set by AddPlayButtonColumnToView and cleared by RemoveAllColumns; it decides whether
        /// items start as Stopped or Undefined.
        /// </summary>
        bool showPlayButtons;

        /// <summary>
        /// Swapped in by the hover handlers below; all four are loaded once in the constructor from
        /// pack URIs into this assembly's Resources folder.
        /// </summary>
        BitmapImage PlayHover;
        BitmapImage PlayAct;
        BitmapImage PlayClicked;
        BitmapImage PauseHover;

        #region Last Sorted Dirction and column
        /// <summary>
        /// Defaults used when no sort is stored. The direction is a string, and the constructor
        /// compares it with "Ascending", so any other value sorts descending.
        /// </summary>
        private string m_LastSortedDirection = "Ascending";
        private string m_LastSortedColumn = "Album";

        public string LastSortedDirection
        {
            get
            {
                return m_LastSortedDirection;
            }
            set
            {
                m_LastSortedDirection = value;
            }
        }

        public string LastSortedColumn
        {
            get
            {
                return m_LastSortedColumn;
            }
            set
            {
                m_LastSortedColumn = value;
            }
        }
        /// <summary>
        /// Loads the saved sort from RootKeys.HCU. Nothing happens unless the base key exists. If
        /// the Settings subkey exists, both values are read with Ascending and Album as fallbacks.
        /// If it does not, the defaults are written, which creates Settings, and the properties
        /// keep their initial values. Each successful OpenSubKey is followed by CloseSubKey before
        /// another key is opened.
        /// </summary>
        public void GetLastSortedDirectionandColumn()
        {
            string path = @"Software\Evritra\SimpleTap\Add-ons\Evritra\EvritraTV";


            Boolean rootKeyExists = RegistryScanWrapper.OpenSubKey(RootKeys.HCU, path);
            if (rootKeyExists)
            {
                RegistryScanWrapper.CloseSubKey();
                // The stored values live one level down, in Settings.
                path = path + @"\Settings";
                rootKeyExists = RegistryScanWrapper.OpenSubKey(RootKeys.HCU, path);
                if (rootKeyExists)
                {

                    LastSortedDirection = RegistryScanWrapper.GetData("SortDirection", "Ascending").ToString();
                    LastSortedColumn = RegistryScanWrapper.GetData("SortColumn", "Album").ToString();

                    RegistryScanWrapper.CloseSubKey();
                }
                else
                {
                    //we need to write the registry keys
                    SetLastSortedColumn("SortColumn", "Album");
                    SetLastSortedDirection("SortDirection", "Ascending");

                }
            }

        }
        /// <summary>
        /// Writes one string value into Settings, creating that subkey through CreateSubKey if
        /// needed, but only when the base key already exists; otherwise the call does nothing.
        /// </summary>
        public void SetLastSortedColumn(string ColumnName, string ColValue)
        {

            string path = @"Software\Evritra\SimpleTap\Add-ons\Evritra\EvritraTV";


            Boolean rootKeyExists = RegistryScanWrapper.OpenSubKey(RootKeys.HCU, path);
            if (rootKeyExists)
            {
                RegistryScanWrapper.CloseSubKey();

                path = path + @"\Settings";
                rootKeyExists = RegistryScanWrapper.CreateSubKey(RootKeys.HCU, path);
                if (rootKeyExists)
                {

                    RegistryScanWrapper.SetValue(ColumnName, ColValue, Microsoft.Win32.RegistryValueKind.String);
                    RegistryScanWrapper.CloseSubKey();

                }
            }



        }
        /// <summary>
        /// Same steps as SetLastSortedColumn; the two differ only in parameter names.
        /// </summary>
        public void SetLastSortedDirection(string Direction, string DirectionValue)
        {

            string path = @"Software\Evritra\SimpleTap\Add-ons\Evritra\EvritraTV";


            Boolean rootKeyExists = RegistryScanWrapper.OpenSubKey(RootKeys.HCU, path);
            if (rootKeyExists)
            {
                RegistryScanWrapper.CloseSubKey();

                path = path + @"\Settings";
                rootKeyExists = RegistryScanWrapper.CreateSubKey(RootKeys.HCU, path);
                if (rootKeyExists)
                {

                    RegistryScanWrapper.SetValue(Direction, DirectionValue, Microsoft.Win32.RegistryValueKind.String);
                    RegistryScanWrapper.CloseSubKey();

                }
            }

        }
        #endregion

        /// <summary>
        /// The playing state is reset even for an item already in the collection, because the
        /// duplicate check comes after it. A duplicate is not added again, yet the method still
        /// returns true and stamps both view times.
        /// </summary>
        public bool AddItemToView(MediaData value)
        {
            if (showPlayButtons)
                value.PlayingState = PlayingStateType.Stopped;
            else
                value.PlayingState = PlayingStateType.Undefined;

            if (!_MyDataCollection.Contains(value))
                _MyDataCollection.Add(value);

            this.CurrentViewTime = this.CurrentViewContentTime =  DateTime.Now;
            return true;
        }

        /// <summary>
        /// Calls cf.ClearViewport before clearing the items, then stamps both view times.
        /// </summary>
        public void ClearAllItems()
        {
            cf.ClearViewport();
            _MyDataCollection.Clear();

            this.CurrentViewTime = this.CurrentViewContentTime = DateTime.Now;
        }

        /// <summary>
        /// Both loading calls pass straight through to cf and return its result.
        /// </summary>
        public bool StartLoading()
        {
            return cf.startLoading();
        }

        public bool EndLoading()
        {
            return cf.endLoading();
        }

        /// <summary>
        /// Checks listView.Items, the sorted and filtered view, so an item hidden by the current
        /// search returns false even when it is in the collection.
        /// </summary>
        public bool SelectItem(MediaData value)
        {
            if (listView.Items.Contains(value))
            {
                listView.SelectedItem = value;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Selects the item, then reuses the double-click handler with null event args. That
        /// handler reads only the selection, so ItemLaunched fires for each selected item.
        /// </summary>
        public bool LaunchItem(MediaData value)
        {
            if (listView.Items.Contains(value))
            {
                listView.SelectedItem = value;
                listViewItem_MouseDoubleClick(this, null);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The index counts in the displayed order of listView.Items; an index at or past Count
        /// returns false without changing the selection.
        /// </summary>
        public bool LaunchItem(int itemIndex)
        {
            if (itemIndex < listView.Items.Count)
            {
                listView.SelectedIndex = itemIndex;
                listViewItem_MouseDoubleClick(this, null);
                return true;
            }
            else
                return false;
        }

        public void SetItemPlayingState(MediaData value, PlayingStateType state)
        {
            // Looked up in the backing collection, so an item that was never added is ignored.
            int index = _MyDataCollection.IndexOf(value);
            if (index < 0)
                return;

            if (!showPlayButtons && state != PlayingStateType.Playing && state != PlayingStateType.Paused)
                state = PlayingStateType.Undefined;
            else
                _MyDataCollection[index].PlayingState = state;

            // Leaves exactly one item with a playing state. The item at index gets the state
            // passed in (Undefined when play buttons are hidden and it is neither playing nor
            // paused), and every other item is reset to Undefined, so the cell triggers show at
            // most one play, playing or paused image.
            for (int i = 0; i < _MyDataCollection.Count; ++i)
            {
                if (i == index)
                    _MyDataCollection[i].PlayingState = state;
                else
                    _MyDataCollection[i].PlayingState = PlayingStateType.Undefined;
            }
        }

        /// <summary>
        /// The index counts in the sorted, filtered order; an index at or past Count gives null.
        /// </summary>
        public MediaData GetItem(int index)
        {
            if (index < listView.Items.Count)
                return (MediaData)listView.Items[index];
            else
                return null;
        }

        /// <summary>
        /// Wraps around: with 5 items, the last one (index 4) sets index to -1, so item 0 is
        /// returned. An item not in the view gives null.
        /// </summary>
        public MediaData GetNextItem(MediaData value)
        {
            int index = listView.Items.IndexOf(value);
            if (index < 0)
                return null;

            if (index >= listView.Items.Count - 1)
                index = -1;

            return (MediaData)listView.Items[index + 1];
        }

        /// <summary>
        /// Mirror of GetNextItem: index 0 becomes Count, so with 5 items item 4 is returned.
        /// </summary>
        public MediaData GetPreviousItem(MediaData value)
        {
            int index = listView.Items.IndexOf(value);
            if (index < 0)
                return null;

            if (index <= 0)
                index = listView.Items.Count;

            return (MediaData)listView.Items[index - 1];
        }

        #region Group Entry point
        /// <summary>
        /// Created in the constructor and added to dockTop; list changes, selection and keys are
        /// forwarded to it.
        /// </summary>
        private Coverflow cf = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Order matters: InitializeComponent must run first, because listView, dockTop and the
        /// grid rows come from the markup, and the saved sort is read before the first
        /// SortDescription is added.
        /// </summary>
        public ItemView()
        {
            InitializeComponent();

            // filter is the predicate SetSearch installs on view. view is the default collection
            // view of listView.ItemsSource, which sorting and searching share.
            if (filter == null)
                filter = FilterCallback;

            if (view == null)
                view = CollectionViewSource.GetDefaultView(listView.ItemsSource);

            GetLastSortedDirectionandColumn();

            // Only one sort key is applied at startup; a header click later adds Artist, Album and
            // Track as tie-breakers.
            if (LastSortedDirection == "Ascending")
                view.SortDescriptions.Add(new SortDescription(LastSortedColumn, System.ComponentModel.ListSortDirection.Ascending));
            else
                view.SortDescriptions.Add(new SortDescription(LastSortedColumn, System.ComponentModel.ListSortDirection.Descending));       
           
            ((INotifyCollectionChanged)listView.ItemsSource).CollectionChanged += listView_CollectionChanged;
            ((INotifyCollectionChanged)listView.Items).CollectionChanged += listView_CollectionChanged;

            // Wires cf both ways: it gets the list it mirrors, and its selection events come back
            // through cf_selection_changed and cf_selection_doubleclicked.
            cf = new Coverflow();
            dockTop.Children.Add(cf);
            cf.listView = listView;
            cf.selection_changed += this.cf_selection_changed;
            cf.selection_doubleclicked += this.cf_selection_doubleclicked;

            // Only Left and Right are forwarded to cf; other keys stay with the list.
            listView.KeyDown += this.gridBottom_KeyDown;



            PlayAct = new BitmapImage(new Uri("pack://application:,,,/CoverListViewTV;component/Resources/PlayAct.png"));
            PlayHover = new BitmapImage(new Uri("pack://application:,,,/CoverListViewTV;component/Resources/PlayRollo.png"));
            PlayClicked = new BitmapImage(new Uri("pack://application:,,,/CoverListViewTV;component/Resources/PlayClicked.png"));
            PauseHover = new BitmapImage(new Uri("pack://application:,,,/CoverListViewTV;component/Resources/PauseRollo.png"));



            
            // One animation object serves hide, restore and maximize; each sets From and To before
            // starting it, and Completed pins the final height.
            listviewAnimation = new GridLengthAnimation();
            listviewAnimation.Duration = TimeSpan.FromMilliseconds(250);
            listviewAnimation.Completed += ListViewAnimationCompleted;

            // One-shot timer: scrollSelectedItemIntoView starts it and ScrollTimerTick stops it on
            // its first tick, 5 ms later.
            scrolltimer = new DispatcherTimer();
            scrolltimer.Interval = TimeSpan.FromMilliseconds(5);
            scrolltimer.Tick += this.ScrollTimerTick;
            scrolltimer.Stop();

            this.CurrentViewTime = this.CurrentViewContentTime = DateTime.Now;
        }
       
        #endregion

        #region Public Methods
        /// <summary>
        /// Relies on the layout kept by AddColumnToView: the play column at index 0, the buy column
        /// last, data columns between. With five columns (play, a, b, c, buy), the loop removes
        /// indices 3, 2 and 1, counting down so the remaining indices stay valid. It leaves play
        /// and buy, and both are then set to width 0.
        /// </summary>
        public void RemoveAllColumns()
        {
            if (listView.View != null)
            {
                GridView gridView = (GridView)listView.View;

                // Collapse the buy button column.
                if (gridView.Columns.Count > 0)
                    gridView.Columns[gridView.Columns.Count - 1].Width = 0;

                // Remove everything but the play button.
                for (int i = gridView.Columns.Count - 2; i > 0; i--)
                {
                    gridView.Columns.RemoveAt(i);
                }

                // Collapse the play button.
                gridView.Columns[0].Width = 0;
            }

            showPlayButtons = false;
        }

        public void AddPlayButtonColumnToView(int width)
        {
            AddPlayButtonColumnToView(width, true);
        }

        /// <summary>
        /// The flag only changes showPlayButtons; column 0 gets the given width in both cases.
        /// </summary>
        public void AddPlayButtonColumnToView(int width, bool alwaysShowPlayButtons)
        {
            if (alwaysShowPlayButtons)
                showPlayButtons = true;
            else
                showPlayButtons = false;

            ((GridView)listView.View).Columns[0].Width = width;
        }

        /// <summary>
        /// The buy column is whichever column is last, so the view must already have columns.
        /// </summary>
        public void AddBuyButtonColumnToView(int width)
        {
            GridView gridView = (GridView)listView.View;
            gridView.Columns[gridView.Columns.Count - 1].Width = width;
        }

        /// <summary>
        /// Creates a reorderable GridView on first use. field serves as both the binding path and
        /// the header text, and listView_Click later sorts by that header text as a property name.
        /// </summary>
        public void AddColumnToView(String field, int width)
        {
            GridView gridView;

            if(listView.View == null)
            {
                gridView = new GridView();
                gridView.AllowsColumnReorder = true;
                listView.View = gridView;
            }
            else
            {
                gridView = (GridView)listView.View;
            }

            GridViewColumn titleColumn = new GridViewColumn();
            if (titleColumn != null)
            {
                titleColumn.DisplayMemberBinding = new Binding(field);
                titleColumn.Header = field;
                titleColumn.Width = width;

                // Inserts before the last slot so the buy button column always stays last and the
                // play column stays first, the layout that RemoveAllColumns and
                // AddBuyButtonColumnToView rely on. A new, empty view takes it at index 0.
                gridView.Columns.Insert(Math.Max(gridView.Columns.Count - 1, 0), titleColumn);
            }

        }

        /// <summary>
        /// Removing the filter shows all items again. search goes back to null only after the
        /// filter is gone, so FilterCallback never sees it null while installed.
        /// </summary>
        public void ClearSearch()
        {
            view.Filter = null;
            search = null;

            this.CurrentViewTime = this.CurrentViewContentTime = DateTime.Now;
        }

        /// <summary>
        /// Returns true when no filter is active afterwards, which happens for a null or empty
        /// value; any other text installs the filter and returns false. cf.updateImageIndexes runs
        /// in both cases, after the view has changed.
        /// </summary>
        public bool SetSearch(String value)
        {
            search = value;

            if (search == null || search.Length == 0)
                ClearSearch();
            else
                view.Filter = filter;

            cf.updateImageIndexes();

            this.CurrentViewTime = this.CurrentViewContentTime = DateTime.Now;

            return view.Filter == null;
        }

        String search = null;
        Predicate<Object> filter;
        ICollectionView view;

        /// <summary>
        /// Set true on the first Replace notification and never reset.
        /// </summary>
        Boolean firstUpdate = false;
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Ignored while UpdateOnItemChange(false) is in effect; UpdateOnItemChange(true) calls
        /// cf.updateImageIndexes to catch up. Add passes each new item to cf.addImage, Reset asks
        /// cf to recompute indexes, Replace passes each new item to cf.replaceImage, and Remove
        /// does nothing.
        /// </summary>
        void listView_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!this.UpdateItemChange)
                return;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object o in e.NewItems)
                {
                    MediaData mdata = (MediaData)o;

                    cf.addImage(mdata);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                cf.updateImageIndexes();
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
              
                // Not supported in WPF right now.
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (!firstUpdate)
                    firstUpdate = true;

                foreach (object o in e.NewItems)
                {
                    MediaData mdata = (MediaData)o;
                    cf.replaceImage(mdata, firstUpdate);
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match: both sides are upper-cased with the current culture,
        /// so a search of "beat" keeps an item whose Artist is "The Beatles", because "THE BEATLES"
        /// contains "BEAT". Null fields never match. An item passes if any of album, artist, title
        /// or genre matches. This runs only while search is non-empty, because SetSearch installs
        /// the filter only then.
        /// </summary>
        bool FilterCallback(Object item)
        {
            MediaData mdata = (MediaData)item;
            bool album_match = false;
            bool artist_match = false;
            bool title_match = false;
            bool genre_match = false;

            if (mdata.Album != null)
                album_match = mdata.Album.ToUpper(CultureInfo.CurrentCulture).Contains(search.ToUpper(CultureInfo.CurrentCulture));

            if (mdata.Artist != null)
                artist_match = mdata.Artist.ToUpper(CultureInfo.CurrentCulture).Contains(search.ToUpper(CultureInfo.CurrentCulture));

            if (mdata.Title != null)
                title_match = mdata.Title.ToUpper(CultureInfo.CurrentCulture).Contains(search.ToUpper(CultureInfo.CurrentCulture));

            if (mdata.Genre != null)
                genre_match = mdata.Genre.ToUpper(CultureInfo.CurrentCulture).Contains(search.ToUpper(CultureInfo.CurrentCulture));

            return album_match || artist_match || title_match || genre_match;
        }

        /// <summary>
        /// Raises ItemLaunched once per selected item; e is never read, which is why LaunchItem can
        /// pass null.
        /// </summary>
        void listViewItem_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            for (int i = 0; i < listView.SelectedItems.Count; ++i)
            {
                if (ItemLaunched != null)
                    ItemLaunched(this, new MediaEventArgs { Item = (MediaData)listView.SelectedItems[i] });
            }
        }

        /// <summary>
        /// Moves cf to the selected item's CoverFlowIndex before telling the host; nothing happens
        /// when the selection becomes empty.
        /// </summary>
        void listView_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                cf.animateTo(((MediaData)listView.SelectedItem).CoverFlowIndex);
                if (ItemSelected != null)
                    ItemSelected(this, new MediaEventArgs { Item = (MediaData)listView.SelectedItem });
              
            }
        }

        /// <summary>
        /// Scrolls num_listview_rows past the selection first, so the rows below it come into view,
        /// then the timer scrolls to the selected row itself. With selection 10 and 8 rows, item 18
        /// is scrolled to. Near the end the target is clamped, for example to 19 in a 20-item list.
        /// </summary>
        void scrollSelectedItemIntoView()
        {
            // We can't scroll a non-existent selection into view
            // ScrollIntoView seems to fail if the selection is negative.
            if (listView.SelectedIndex == -1)
                return;

            int index=listView.SelectedIndex + num_listview_rows;

            if (index >= listView.Items.Count)
                index = listView.Items.Count - 1;
            listView.ScrollIntoView(listView.Items[index]);
            scrolltimer.Start();
        }
        /// <summary>
        /// Selects the item and then scrolls the same way as for a cover click.
        /// </summary>
        public void ScrollItemIntoView(object item)
        {
            listView.SelectedItem=item;
            scrollSelectedItemIntoView();
        }
        /// <summary>
        /// Called when cf reports a chosen cover; the list selection follows and is scrolled into
        /// view.
        /// </summary>
        void cf_selection_changed(object image_clicked, EventArgs e)
        {
            listView.SelectedItem = image_clicked;
           
            scrollSelectedItemIntoView();
        }

        DispatcherTimer scrolltimer;

        /// <summary>
        /// Stops itself first so it fires once per start; a selection cleared in the meantime is
        /// skipped.
        /// </summary>
        private void ScrollTimerTick(object sender, EventArgs e)
        {
            scrolltimer.Stop();
            if (listView.SelectedIndex == -1)
                return;
            listView.ScrollIntoView(listView.SelectedItem);
        }
        /// <summary>
        /// Selects and scrolls to the cover's item, then raises ItemLaunched for that item only,
        /// not for the whole selection.
        /// </summary>
        void cf_selection_doubleclicked(object image_clicked, EventArgs e)
        {
            listView.SelectedItem = image_clicked;
            listView.ScrollIntoView(listView.SelectedItem);
            if (ItemLaunched != null)
                ItemLaunched(this, new MediaEventArgs { Item = (MediaData)image_clicked });
        }

        private void gridBottom_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right || e.Key == Key.Left)
                cf.OnKeyDown(sender, e);
        }

        /// <summary>
        /// Remember the last header and direction so a second click on the same header flips the
        /// direction. Both start unset, so the first click on any header sorts ascending regardless
        /// of the stored sort.
        /// </summary>
        GridViewColumnHeader _lastHeaderClicked = null;
        System.ComponentModel.ListSortDirection _lastDirection = System.ComponentModel.ListSortDirection.Ascending;

        /// <summary>
        /// Sorts by a clicked column header; the padding header that fills space right of the
        /// columns is skipped. The header text is the first key, and Artist, Album and Track follow
        /// as tie-breakers, all in the same direction. The arrow template then moves to this
        /// header, the state is kept for the next click, and column and direction are saved for the
        /// next start.
        /// </summary>
        private void listView_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = (e.OriginalSource as GridViewColumnHeader);

            if (column != null)
            {
                if (column.Role != GridViewColumnHeaderRole.Padding)
                {
                    System.ComponentModel.ListSortDirection direction;
                    String dstr;
                    if (column != _lastHeaderClicked)
                    {
                        direction = System.ComponentModel.ListSortDirection.Ascending;
                        dstr = "Ascending";
                    }
                    else
                    {
                        if (_lastDirection == System.ComponentModel.ListSortDirection.Ascending)
                        {
                            direction = System.ComponentModel.ListSortDirection.Descending;
                            dstr = "Descending";
                        }
                        else
                        {
                            direction = System.ComponentModel.ListSortDirection.Ascending;
                            dstr = "Ascending";
                        }
                    }

                    ICollectionView dataView =
                        CollectionViewSource.GetDefaultView(listView.ItemsSource);

                    dataView.SortDescriptions.Clear();

                    String s = (String)column.Column.Header;  
                    dataView.SortDescriptions.Add(
                        new SortDescription(s, direction));

                    dataView.SortDescriptions.Add(
                        new SortDescription("Artist", direction));

                    dataView.SortDescriptions.Add(
                     new SortDescription("Album", direction));

                    dataView.SortDescriptions.Add(
                      new SortDescription("Track", direction));
                    
                    dataView.Refresh();

                    if (direction == System.ComponentModel.ListSortDirection.Ascending)
                        column.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    else
                        column.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;

                    // Remove arrow from previously sorted header 
                    if (_lastHeaderClicked != null && _lastHeaderClicked != column)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }


                    _lastHeaderClicked = column;
                    _lastDirection = direction;

                    // Only CurrentViewTime changes, since sorting reorders without changing
                    // content. Both values go through SetLastSortedColumn, which writes whatever
                    // value name it is given, so the direction is stored under SortDirection.
                    this.CurrentViewTime = DateTime.Now;
                    SetLastSortedColumn("SortColumn", _lastHeaderClicked.Column.Header.ToString());
                    SetLastSortedColumn("SortDirection", dstr);
                }
            }
        }
        #endregion

        GridLengthAnimation listviewAnimation;
        GridLength listviewGridLength;

        #region Click
        /// <summary>
        /// Image_ handlers toggle PlayHover and PlayAct, ImagePlaying_ handlers toggle PlayAct and
        /// PlayClicked, and ImagePaused_ handlers toggle PlayHover and PlayClicked.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Image)sender).Source = PlayHover;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Image)sender).Source = PlayAct;
        }

        private void ImagePlaying_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Image)sender).Source = PlayAct;
        }

        private void ImagePlaying_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Image)sender).Source = PlayClicked;
        }

        private void ImagePaused_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Image)sender).Source = PlayHover;
        }

        private void ImagePaused_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Image)sender).Source = PlayClicked;
        }

        /// <summary>
        /// Walks up the visual tree from the event source until a ListViewItem is found; the source
        /// itself counts if it already is one. Returns null when the root is reached first, such as
        /// for a click outside any row, so callers must check.
        /// </summary>
        static ListViewItem FindOwningListViewItem(Object obj)
        {
            DependencyObject temp = (DependencyObject)obj;
            ListViewItem item = temp as ListViewItem;

            while (temp != null && item == null)
            {
                temp = VisualTreeHelper.GetParent(temp);
                if (temp != null)
                    item = temp as ListViewItem;
                else
                    item = null;
            }
            return item;
        }

        /// <summary>
        /// The item comes from the row under the click, not from the selection, so a play image
        /// launches its own row even when another row is selected.
        /// </summary>
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ItemLaunched != null)
            {
                ListViewItem item = ItemView.FindOwningListViewItem(e.OriginalSource);
                if (item != null)
                    ItemLaunched(this, new MediaEventArgs { Item = (MediaData)item.Content });
            }
        }

        private void ImagePlaying_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ItemPauseLaunched != null)
            {
                ListViewItem item = ItemView.FindOwningListViewItem(e.OriginalSource);
                if (item != null)
                    ItemPauseLaunched(this, new MediaEventArgs { Item = (MediaData)item.Content });
            }
        }

        /// <summary>
        /// Shows the full file path of the row under the right click, titled Location.
        /// </summary>
        private void listView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = ItemView.FindOwningListViewItem(e.OriginalSource);
            // File path
            if (item != null)
                MediaSourcesTV.MessageBoxRightToLeft.Show((((MediaData)item.Content).File), "Location",
                       MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }

        private void ButtonBuy_Click(object sender, RoutedEventArgs e)
        {
            if (ItemButtonLaunched != null)
            {
                ListViewItem item = ItemView.FindOwningListViewItem(e.OriginalSource);
                if (item != null)
                    ItemButtonLaunched(this, new MediaEventArgs { Item = (MediaData)item.Content });
            }
        }

        /// <summary>
        /// Rebuilds a one-entry menu on every opening. The entry shows just the file name, or the
        /// raw path when FileInfo rejects it with ArgumentException, for example for an empty path.
        /// The item travels in CommandParameter to ContextMenu_Click.
        /// </summary>
        private void listView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ListViewItem elem = (ListViewItem)sender;

            if (elem.Content != null)
            {
                if (elem.ContextMenu == null)
                    elem.ContextMenu = new ContextMenu();

                elem.ContextMenu.Items.Clear();
                MenuItem mi = new MenuItem();
                try
                {
                    System.IO.FileInfo fileObj = new System.IO.FileInfo(((MediaData)elem.Content).File);
                    mi.Header = fileObj.Name;
                }
                catch (ArgumentException)
                {
                    mi.Header = ((MediaData)elem.Content).File;
                }
                mi.Click += new RoutedEventHandler(this.ContextMenu_Click);
                mi.CommandParameter = elem.Content;
                elem.ContextMenu.Items.Add(mi);
                elem.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// The as-cast leaves mdata null for a menu item without a MediaData parameter, and then
        /// nothing is shown.
        /// </summary>
        private void ContextMenu_Click(Object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            MediaData mdata = item.CommandParameter as MediaData;

            if (mdata != null)
                MediaSourcesTV.MessageBoxRightToLeft.Show(mdata.File, "Location",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }
        #endregion


        #region mouse drag handler
              
        /// <summary>
        /// Rows of 25 pixels that fit, less one: a 230-pixel list gives 230/25 = 9, minus 1 = 8. A
        /// list under 25 pixels high would give -1 and is raised to 1. Used as the look-ahead in
        /// scrollSelectedItemIntoView.
        /// </summary>
        int num_listview_rows;
        private void listView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            num_listview_rows=(int)(listView.ActualHeight/25)-1;
            if (num_listview_rows < 0)
                num_listview_rows = 1;
        }

        /// <summary>
        /// Tracks whether listView_PreviewMouseMove is attached, so it is detached at most once per
        /// press.
        /// </summary>
        bool mouseMoveHooked = false;
        Point startDragPoint;
        /// <summary>
        /// Starts a drag only while the left button is held and the pointer has moved past the
        /// system drag distance on either axis from where it was pressed. The data is the row's
        /// MediaData under the format name "MediaData", offered as a move. DoDragDrop blocks until
        /// the drop ends, so the handler is detached afterwards and stays off until the next press.
        /// </summary>
        private void listView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (mouseMoveHooked && e.LeftButton == MouseButtonState.Pressed)
            {
                // Get the current mouse position
                Point mousePos = e.GetPosition(null);
                Vector diff = startDragPoint - mousePos;

                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Get the dragged ListViewItem
                    ListViewItem listViewItem = ItemView.FindOwningListViewItem(e.OriginalSource);

                    if (listViewItem != null)
                    {
                        // Find the data behind the ListViewItem
                        DataObject data = new DataObject("MediaData", (MediaData)listViewItem.Content);
                            

                        // Initialize the drag & drop operation
                        DragDrop.DoDragDrop(listViewItem, data,
                          DragDropEffects.Move);


                        // Let's stop handling the mouse move for a while
                        if (mouseMoveHooked)
                        {
                            mouseMoveHooked = false;
                            listView.PreviewMouseMove -= listView_PreviewMouseMove;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both this and the move handler measure with GetPosition(null), so the start point and
        /// later positions share one frame.
        /// </summary>
        private void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hook up to handle mouse movements after the dragging, once even when the last
            // press was released outside the list
            listView.PreviewMouseMove -= listView_PreviewMouseMove;
            listView.PreviewMouseMove += listView_PreviewMouseMove;
            mouseMoveHooked = true;

            // Store the starting drag position.
            startDragPoint = e.GetPosition(null);
        }


         private void listView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Let's stop handling the mouse move
            if (mouseMoveHooked)
            {
                mouseMoveHooked = false;
                listView.PreviewMouseMove -= listView_PreviewMouseMove;
            }
        }
        #endregion

        /// <summary>
        /// maxListView records the layout: null is normal, false hidden, true maximized. Hiding
        /// animates from the row's current height to 0.
        /// </summary>
        public void HideListView()
        {
            listviewGridLength = listviewContentRow.Height;
            listviewAnimation.From = listviewGridLength;
            listviewAnimation.To = zeroGridLength;

            maxListView = false;
            listviewContentRow.BeginAnimation(RowDefinition.HeightProperty,
                listviewAnimation);
        }

        GridLength zeroGridLength = new GridLength(0);
        GridLength defaultGridLength = new GridLength(220);
        bool? maxListView = null;

        /// <summary>
        /// Does nothing in the normal state. From maximized it starts at the pixel height of
        /// gridCoverList, from hidden at 0, and in both cases it ends at 40* and sets the state
        /// back to null.
        /// </summary>
        public void RestoreListView()
        {
            if (maxListView.HasValue)
            {
                if (maxListView.Value) 
                    listviewAnimation.From = new GridLength(gridCoverList.ActualHeight); 
                else 
                    listviewAnimation.From = zeroGridLength;

                listviewAnimation.To = new GridLength(40, GridUnitType.Star);
                maxListView = null;

                listviewContentRow.BeginAnimation(RowDefinition.HeightProperty,
                    listviewAnimation);
            }
        }

        /// <summary>
        /// Always starts from 40*, not from the current height, and ends at the pixel height
        /// gridCoverList has right now.
        /// </summary>
        public void MaximizeListView()
        {
            listviewGridLength = new GridLength(40, GridUnitType.Star);
            listviewAnimation.From = listviewGridLength;
            listviewAnimation.To = new GridLength(gridCoverList.ActualHeight);

            maxListView = true;
			
            listviewContentRow.BeginAnimation(RowDefinition.HeightProperty,
                 listviewAnimation);
        }

        private void ListViewAnimationCompleted(object sender, EventArgs e)
        {
            // Keep the listview collapsed. Without this, a collapsed listview magically
            // appears when we move focus somewhere else.
            listviewContentRow.Height = listviewContentRow.Height;
            // The current animated height was just assigned as a local value, so detaching the
            // animation keeps that height instead of falling back to the value from before it
            // started.
            listviewContentRow.BeginAnimation(RowDefinition.HeightProperty, null);
        }

        /// <summary>
        /// Shared by every ItemView; keys are image names and values are whatever callers store.
        /// Nothing removes entries except ClearImageCache.
        /// </summary>
        static Hashtable ImageCache = new Hashtable();

        public static void ClearImageCache()
        {
            ImageCache.Clear();
        }

        /// <summary>
        /// A null or empty name, or a name not present, yields null.
        /// </summary>
        public static Object GetImageFromCache(String imageName)
        {
            if (!String.IsNullOrEmpty(imageName))
                return ImageCache[imageName];
            else
                return null;
        }

        /// <summary>
        /// The first value stored under a name wins; later adds for it are ignored, and so is a
        /// null name.
        /// </summary>
        public static void AddImageToCache(String imageName, Object img_source)
        {
            if (null != imageName)
            {
                if (null == ImageCache[imageName])
                    ImageCache.Add(imageName, img_source);
            }
        }

        private static BitmapImage Default_Image;

        /// <summary>
        /// Built once on first access and shared by all instances: the GenericMusicLg resource
        /// bitmap is saved as JPEG bytes, copied into a fresh MemoryStream and decoded at 225 by
        /// 225 pixels. Later reads return the same BitmapImage.
        /// </summary>
        public static ImageSource DefaultImage
        {
            get
            {
                if (Default_Image == null)
                {
                    System.IO.MemoryStream img_stream = new System.IO.MemoryStream();

                    CoverListViewTV.Properties.Resources.GenericMusicLg.Save(img_stream, System.Drawing.Imaging.ImageFormat.Jpeg);

                    Default_Image = new BitmapImage();
                    Default_Image.BeginInit();
                    Default_Image.DecodePixelWidth = 225;
                    Default_Image.DecodePixelHeight = 225;
                    Default_Image.CreateOptions = BitmapCreateOptions.None;
                    Default_Image.CacheOption = BitmapCacheOption.Default;
                    Default_Image.StreamSource = new MemoryStream(img_stream.ToArray());
                    Default_Image.EndInit();
                }

                return Default_Image;
            }
        }


#region Public functions

        /// <summary>
        /// Background of dockTop, the panel cf was added to.
        /// </summary>
        public Brush CoverBackground
        {
            get { return dockTop.Background; }
            set { dockTop.Background = value; }
        }

        /// <summary>
        /// Elements go into cf.Children; the return value is the index that UIElementCollection.Add
        /// gives.
        /// </summary>
        public int Add(UIElement element)
        {
            return cf.Children.Add(element);
        }

        public void Remove(UIElement element)
        {
            cf.Children.Remove(element);
        }

        public void SetFocusOnCoverFlow()
        {
            cf.Focus();
        }

        /// <summary>
        /// Bounds are strict: a point exactly on cf's left or top edge, or at ActualWidth or
        /// ActualHeight, counts as outside.
        /// </summary>
        public bool IsMouseInsideCoverFlow(MouseEventArgs e)
        {
            return ((e.GetPosition(cf).X > 0) && (e.GetPosition(cf).Y > 0) && (e.GetPosition(cf).X < cf.ActualWidth) && (e.GetPosition(cf).Y < cf.ActualHeight));
        }

        /// <summary>
        /// While false, listView_CollectionChanged ignores every notification. Switching back on
        /// calls cf.updateImageIndexes once and returns its result; switching off returns true.
        /// </summary>
        private bool UpdateItemChange = true;
        public bool UpdateOnItemChange(bool update)
        {
            UpdateItemChange = update;
            if (UpdateItemChange)
                return cf.updateImageIndexes();
            return true;
        }

        public MediaData SelectNextItem()
        {
            return this.SelectNextItem(null);
        }

        /// <summary>
        /// Moves one step down the displayed order. With nothing selected, SelectedIndex is -1, so
        /// the first item is chosen. At the last item, or in an empty list, it returns null and
        /// leaves the selection alone; unlike GetNextItem, it does not wrap.
        /// </summary>
        public MediaData SelectNextItem(MediaData currentItem)
        {
            if (currentItem != null)
                listView.SelectedItem = currentItem;

            if (listView.SelectedIndex < listView.Items.Count - 1)
            {
                ++listView.SelectedIndex;
                return (MediaData)listView.SelectedItem;
            }
            else
                return null;
        }

        public MediaData SelectPreviousItem()
        {
            return this.SelectPreviousItem(null);
        }

        /// <summary>
        /// Moves one step up; returns null at the first item or when nothing is selected, since -1
        /// is not above 0.
        /// </summary>
        public MediaData SelectPreviousItem(MediaData currentItem)
        {
            if (currentItem != null)
                listView.SelectedItem = currentItem;

            if (listView.SelectedIndex > 0)
            {
                --listView.SelectedIndex;
                return (MediaData)listView.SelectedItem;
            }
            else
                return null;
        }

        public ItemCollection ItemsInView
        {
            get { return listView.Items; }
        }

        /// <summary>
        /// extraAnimation moves extraContentColumn between 0 and 220 pixels.
        /// ExtraAnimationCompleted swaps its From and To, so a show must complete before
        /// RemoveExtraContentFromListView has 0 as its target.
        /// </summary>
        UIElement extralistViewContent = null;
        GridLengthAnimation extraAnimation;

        /// <summary>
        /// The animation is built once, on first use, as 250 ms from 0 to 220. The control is only
        /// stored in extralistViewContent; what is animated is the column width.
        /// </summary>
        public void AddExtraContentToListView(UIElement control)
        {
            // Setup the animation
            if (extraAnimation == null)
            {
                extraAnimation = new GridLengthAnimation();
                extraAnimation.From = zeroGridLength;
                extraAnimation.To = defaultGridLength;
                extraAnimation.Duration = TimeSpan.FromMilliseconds(250);
                extraAnimation.Completed += ExtraAnimationCompleted;
            }

            if (extralistViewContent != null)
            {
                extralistViewContent = null;
            }

            // Store it, and make it visible
            extralistViewContent = control;

            extraContentColumn.BeginAnimation(ColumnDefinition.WidthProperty,
               extraAnimation);
        }

        /// <summary>
        /// Animates from the current width toward extraAnimation.To, which is 0 only after a show
        /// animation has completed.
        /// </summary>
        public void RemoveExtraContentFromListView()
        {
            extraAnimation.From = extraContentColumn.Width;
            extraContentColumn.BeginAnimation(ColumnDefinition.WidthProperty,
                extraAnimation);
        }

        /// <summary>
        /// Runs after either direction. After a show, the width is fixed at 220 as a local value,
        /// the animation is detached, and To is set to 0 for the next removal. After a removal,
        /// From and To go back to 0 and 220 and the stored content is dropped.
        /// </summary>
        private void ExtraAnimationCompleted(object sender, EventArgs e)
        {
            if (extraContentColumn.Width != zeroGridLength)
            {
                extraContentColumn.Width = defaultGridLength;
                extraContentColumn.BeginAnimation(ColumnDefinition.WidthProperty, null);
                extraAnimation.To = zeroGridLength;
            }
            else
            {
                extraAnimation.From = zeroGridLength;
                extraAnimation.To = defaultGridLength;
                extralistViewContent = null;
            }
        }
        #endregion
    }
}
