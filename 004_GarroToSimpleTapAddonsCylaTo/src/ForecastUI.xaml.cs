/*
 * Shows current conditions and a three-day forecast for one saved location at a time, plus a
 * settings page and an add-location page inside the same window, switched by the visibility of
 * LayoutRoot, LocLayoutRoot and AddLoc. Weather results are cached per registry location slot in
 * wxData. Window_Loaded starts a DispatcherTimer whose first tick comes after 50 ms; OnTimer then
 * reschedules it and runs loadWeather on the UI dispatcher, which fetches through CylaTosDAL only
 * when the slot's data are missing or over 30 minutes old, then redraws through modUIWeather.
 * Settings edits are written to RegistryAccess at once and flagged in hasChanged and cityChanged,
 * so onSettingsClosing can reload cities, clear the cache and fetch again. ClosingShop stops the
 * timer and the fetch thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Evritra.SimpleTap.AddOns;

namespace GarroTo.SimpleTapAddons.CylaTo
{
    public partial class ForecastUI : Window
    {
        /// <summary>
        /// One cached weather result per registry location slot, sized to RegistryAccess.MaxLocs; a
        /// null entry makes loadWeather fetch that slot on its next run.
        /// </summary>
        private WeatherDataEntity[] wxData;
        /// <summary>
        /// Locations as read by GetCities, indexed by the same slot number as wxData; it is read
        /// again only when onSettingsClosing sees a city change.
        /// </summary>
        private List<LocationEntity> locList;
        /// <summary>
        /// Counts only entries with a non-empty city, not the list length; Refresh shows the arrows
        /// only when it is above 1, and loadWeather uses it to decide whether currentLocIndex can
        /// index locList.
        /// </summary>
        private int locCount;
        /// <summary>
        /// Slot stored as active in the registry; wdDefaultLocWx reads and writes wxData through
        /// it.
        /// </summary>
        private int defaultLocIndex;
        /// <summary>
        /// Slot whose data are on screen; the navigation handlers set it together with
        /// defaultLocIndex.
        /// </summary>
        private int currentLocIndex;
        /// <summary>
        /// Chooses the day or night half of each ForecastDayEntity in modUIForecast; ToggleDayNight
        /// flips it.
        /// </summary>
        private bool isDayForecast = true;
       
        /// <summary>
        /// Get/set the weatherdata object in our array for the default location.
        /// </summary>
        public WeatherDataEntity wdDefaultLocWx
        {
            // Returns null instead of throwing when the index is past the array, for example index
            // 5 with five slots.
            get
            {
                if (wxData.Length > defaultLocIndex)
                {
                    return wxData[defaultLocIndex];
                }
                else return null;
            }
            // An index past the array is ignored and nothing is stored.
            set
            {
                if (wxData.Length > defaultLocIndex)
                {
                    wxData[defaultLocIndex] = value;
                }
            }
        }

        /// <summary>
        /// Used only by the Escape handler to ask for the UI to close, where it is dereferenced
        /// without a null check, so it needs assigning before the main page can get an Escape key.
        /// </summary>
        public DesktopUI mainWindow;

        /// <summary>
        /// Created once in Window_Loaded. OnTimer sets its Interval to minutes on every tick, and
        /// loadWeather may then shorten it to seconds after a failed fetch. Refresh draws weather
        /// only while it exists.
        /// </summary>
        private DispatcherTimer uiTimer;
        /// <summary>
        /// Worker started on a tick; OnTimer starts a new one only when this is null or has
        /// finished.
        /// </summary>
        private Thread wxThread;
        /// <summary>
        /// Thirty minutes, used both as the age after which cached data are fetched again and as
        /// the longest timer interval.
        /// </summary>
        private int timerDelayMin = 30;
        /// <summary>
        /// Retry delay in seconds after a fetch that returned no data.
        /// </summary>
        private int timerDelayBadSec = 15;
        /// <summary>
        /// Once errorCount reaches this, loadWeather stops shortening the interval, so retries fall
        /// back to the interval OnTimer set.
        /// </summary>
        private int MaxRetries = 6;
        /// <summary>
        /// Consecutive fetches that produced no data; set to 0 by any successful fetch, and from 3
        /// on the city label reads Error.
        /// </summary>
        private int errorCount;

        // Our various links
        private string urlCurcon = "http://www.weather-forecast.example";
        /// <summary>
        /// The three day links are replaced by modUIForecast for day indexes 0, 1 and 2; until data
        /// arrive the click handlers open these starting values.
        /// </summary>
        private string urlDay1 = "http://www.weather-forecast.example";
        private string urlDay2 = "http://www.weather-forecast.example";
        private string urlDay3 = "http://www.weather-forecast.example";
        /// <summary>
        /// Replaced from wdUI.warning.url on every draw, whether the warning is active or not.
        /// </summary>
        private string urlWatchWarn = "http://www.weather-forecast.example";

        // Settings Page
        private CultureInfo ciUserCulture;
        /// <summary>
        /// A separate copy re-read by every SettingsRefresh; RemoveCity edits it and writes it
        /// back, while locList stays as it was until onSettingsClosing calls GetCities.
        /// </summary>
        private List<LocationEntity> settingsLocList;

        /// <summary>
        /// Language in effect when settings opened or the add page was opened; the language handler
        /// compares against it and then replaces it.
        /// </summary>
        private LanguagesEntity curLang;
        /// <summary>
        /// Unit baseline for the settings session; the unit buttons set hasChanged only when the
        /// choice differs from it.
        /// </summary>
        private bool curMetric;
        /// <summary>
        /// Active city as read from the registry when the settings page opens.
        /// </summary>
        private LocationEntity curLoc;
        /// <summary>
        /// Set by the checkbox on the add page; findLocation uses it only when the UI language code
        /// does not start with en.
        /// </summary>
        private bool englishOnly;

        /// <summary>
        /// Set by any unit, language or city change in the settings session; onSettingsClosing then
        /// clears every cached slot and fetches again.
        /// </summary>
        private bool hasChanged;
        /// <summary>
        /// Set when the location list or the active city changed; onSettingsClosing then also
        /// reloads locList and takes both indexes from the registry.
        /// </summary>
        private bool cityChanged;

        /// <summary>
        /// findLocation turns it off while it selects the first of several results, so that
        /// selection does not insert a city; with a single result it stays on, so the selection
        /// inserts it at once.
        /// </summary>
        private bool handleCitySelection = true;       // For containing 'selection changed' events in the settings page

        /// <summary>
        /// Ctor: pass in the weatherdata entity from main weather provider
        /// </summary>
        /// <param name="wd"></param>
        public ForecastUI(WeatherDataEntity wd)
        {
            // GetCities runs first so locCount is valid for the Refresh call at the end of the
            // constructor.
            errorCount = 0;
            GetCities();

            wxData = new WeatherDataEntity[RegistryAccess.MaxLocs];
            // Array elements already start as null; the loop states that every slot begins
            // unfetched.
            for (int wdIndex = 0; wdIndex < wxData.Length; wdIndex++)
            {
                wxData[wdIndex] = null;
            }
            // The passed-in data go into the registry's active slot, so the first tick reuses them
            // unless their lastUpdate is more than 30 minutes old.
            defaultLocIndex = RegistryAccess.GetActiveLocationIndex();
            currentLocIndex = defaultLocIndex;
            ciUserCulture = CultureInfo.CurrentCulture;
            wxData[currentLocIndex] = wd;

            // InitializeComponent has to come before Refresh because Refresh sets properties on
            // the named controls.
            InitializeComponent();    
            // uiTimer is still null here, so this call only sets tooltips and arrow visibility and
            // draws no weather.
            Refresh();
        }

        /// <summary>
        /// Window has been loaded.  Start timer.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Start on the main page with the settings and add-location pages hidden.
            LayoutRoot.Visibility = Visibility.Visible;
            AddLoc.Visibility = Visibility.Hidden;
            LocLayoutRoot.Visibility = Visibility.Hidden;

            // Shown until the first loadWeather puts a city name in the label.
            lblCityName.Content = GlobalizationUtils.GetString("Loading");

            try
            {
                // The null check keeps a second load of the window from adding another Tick
                // handler to the same timer.
                if (uiTimer == null)
                {
                    uiTimer = new DispatcherTimer();
                    uiTimer.Tick += new EventHandler(OnTimer);
                    // 50 ms makes the first tick, and so the first load, come almost at once;
                    // OnTimer replaces this interval with minutes.
                    uiTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                    uiTimer.Start();
                }
            }
            catch
            {
                // With no timer, Refresh skips the weather labels and no tick ever calls
                // loadWeather.
                uiTimer = null;
            }
        }

        /// <summary>
        /// Window has been unloaded.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reset the pages and stop the timer and thread.
        /// </summary>
        public void ClosingShop()
        {
            // After a settings change the active slot is re-read and its cached data dropped, so
            // it is fetched again next time.
            if (hasChanged)
            {
                defaultLocIndex = RegistryAccess.GetActiveLocationIndex();
                wxData[defaultLocIndex] = null;
            }
            wdDefaultLocWx = wxData[defaultLocIndex];
            // All three panels are left visible; Window_Loaded hides the settings and add pages
            // again on the next load.
            LayoutRoot.Visibility = Visibility.Visible;
            AddLoc.Visibility = Visibility.Visible;
            LocLayoutRoot.Visibility = Visibility.Visible;

            // Stop the timer and the fetch thread so no tick or load runs after the window is put
            // away.
            if (uiTimer != null)
            {
                uiTimer.Stop();
            }
            if (wxThread != null)
            {
                wxThread.Abort();
                wxThread = null;
            }
        }

        /// <summary>
        /// Callback timer event.  Refresh the UI every X mins.
        /// </summary>
        /// <param name="source">Object sending the event.</param>
        /// <param name="e">Arguments related to the event.</param>
        public void OnTimer(Object source, EventArgs e)
        {
            if (uiTimer != null)
            {
                // Schedules the next tick for when the shown data turn 30 minutes old. Example:
                // lastUpdate 10 minutes ago, delayCheck is now minus 30, the difference is 20
                // minutes, so mins is 20. Missing or older data keep 30. lastUpdate is compared
                // against UTC, and ts.Minutes takes only the minutes part, so a gap under one
                // minute gives 0.
                int mins = timerDelayMin;
                if (wxData[currentLocIndex] != null)
                {
                    DateTime delayCheck = DateTime.UtcNow;
                    delayCheck = delayCheck.AddMinutes(-timerDelayMin);
                    if (wxData[currentLocIndex].lastUpdate > delayCheck)
                    {
                        TimeSpan ts = wxData[currentLocIndex].lastUpdate.Subtract(delayCheck);
                        mins = ts.Minutes;
                    }
                }
                uiTimer.Interval = new TimeSpan(0, mins, 0);
            }
            // Only one fetch thread runs at a time; a tick that finds the last one still alive
            // starts no other.
            if (wxThread == null || wxThread.IsAlive == false)
            {
                // Start thread
                wxThread = new Thread(() =>
                {
                    //  Our labels are created by the main window's UI thread, so
                    //  we need to use its Disptacher to make changes to the labels.
                    lblCopyRight.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                    {
                        try
                        {
                            lblCopyRight.Content = "Copyright " + DateTime.UtcNow.Year + " GarroTo.com";
                            //  Load the current data for the room:
                            loadWeather();
                        }
                        // UI Thread locks can happen, but we are OK with missing an update
                        // and we want to protect the rest of the app from any issues.
                        catch (Exception)
                        {
                        }
                    });
                });
                // The thread ends as soon as the dispatched delegate returns.
                wxThread.Start();
            }
        }

        /// <summary>
        /// Change labels to local language.
        /// </summary>
        public void Refresh()
        {
            // Every visible string comes from GlobalizationUtils, so calling Refresh after a
            // language change relabels the page.
            btnSettings.ToolTip = GlobalizationUtils.GetString("Setup");
            lblCurRF.Content = GlobalizationUtils.GetString("RealFeel");
            imgAlarm.ToolTip = GlobalizationUtils.GetString("Warnings");
            btnPrevCity.ToolTip = GlobalizationUtils.GetString("Previous");
            btnNextCity.ToolTip = GlobalizationUtils.GetString("Next");
            // The day/night tooltip names the mode the button switches to, not the mode shown.
            if (isDayForecast)
            {
                btnDayNight.ToolTip = GlobalizationUtils.GetString("Night");
            }
            else
            {
                btnDayNight.ToolTip = GlobalizationUtils.GetString("Day");
            }

            // The arrows appear only when more than one slot holds a named city.
            if (locCount > 1)
            {
                btnNextCity.Visibility = Visibility.Visible;
                btnPrevCity.Visibility = Visibility.Visible;
                btnPrevCity.Cursor = Cursors.Hand;
                btnNextCity.Cursor = Cursors.Hand;
            }
            else
            {
                btnNextCity.Visibility = Visibility.Hidden;
                btnPrevCity.Visibility = Visibility.Hidden;
            }

            // Draws the current slot's cached data without fetching; a null slot shows the
            // placeholder labels.
            if (uiTimer != null)
            {
                modUIWeather(wxData[currentLocIndex]);
            }
        }

        /// <summary>
        /// Update our user interface
        /// </summary>
        /// <param name="wdUI"></param>
        private void modUIWeather(WeatherDataEntity wdUI)
        {
            // Get format information for the local language so we can properly convert the 
            // weather values we receive into the local language.
            CultureInfo weatherCulture = GlobalizationUtils.wxCulture;
            // textInfo is used only to title-case the word at in the placeholder time label.
            TextInfo textInfo = weatherCulture.TextInfo;

            if (wdUI != null)
            {
                // With data present, the city name, current conditions, warning icon and each
                // forecast day are redrawn in turn.
                lblCityName.Content = wdUI.cityName;
                modUICurrent(wdUI);

                // The warning link is updated even when the warning is inactive, though its icon
                // is hidden then.
                urlWatchWarn = wdUI.warning.url;
                if (wdUI.warning.isActive)
                {
                    imgAlarm.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAlarm.Visibility = Visibility.Hidden;
                }

                // dayIndex counts days in the order given; modUIForecast fills columns only for 0
                // to 2 and ignores the rest.
                int dayIndex = 0;
                foreach (ForecastDayEntity fde in wdUI.days)
                {
                    modUIForecast(fde, dayIndex);
                    dayIndex++;
                }
            }
            else
            {
                // Placeholders for time and wind while there is no data for the slot.
                lblTime.Content = textInfo.ToTitleCase(GlobalizationUtils.GetString("at")) + " --:--";
                txtWind.Text = GlobalizationUtils.GetString("Winds") + ": - --";
                // Shows Loading through the first two failures and Error from the third.
                // loadWeather draws before it increments errorCount, so on the third failure this
                // branch still sees 2 and shows Loading, and loadWeather then writes Error itself.
                if (errorCount < 3)
                {
                    lblCityName.Content = GlobalizationUtils.GetString("Loading");
                }
                else
                {
                    lblCityName.Content = GlobalizationUtils.GetString("Error");
                }
            }
        }

        /// <summary>
        /// Update the Current Conditions
        /// </summary>
        /// <param name="wdUI"></param>
        private void modUICurrent(WeatherDataEntity wdUI)
        {
            // Get weather image
            Uri iconUri = null;
            string iconPath = "";
            string icon = "";

            // Update the UI
            lblCurTemp.Content = wdUI.current.temperature + "°";
            lblCurRFTemp.Content = wdUI.current.realFeel + "°";
            imgCurcon.ToolTip = wdUI.current.wxText;
            // Observation time in the current culture's short time format.
            lblTime.Content = wdUI.current.obsDate.ToShortTimeString();
            urlCurcon = wdUI.current.url;
            string wxWindDirection = wdUI.current.windDirection;
            // Wind reads as direction, speed and then the unit text carried in wdUI.speed.
            txtWind.Text = GlobalizationUtils.GetString("Winds") + ": " +
                wxWindDirection + " " + wdUI.current.windSpeed + " " + wdUI.speed;

            // Set icon
            icon = WeatherUtils.wxIcon2curIcon(wdUI.current.wxIcon);
            if (!((icon == null) | (icon == "")))
            {
                // Pack URI to an image embedded in the CylaTo assembly.
                iconPath = @"/CylaTo;component/icons/" + icon + ".png";
                try
                {
                    // If the image cannot be built, the exception is swallowed and the old image
                    // stays.
                    iconUri = new Uri(iconPath, UriKind.Relative);
                    imgCurcon.Source = new BitmapImage(iconUri);
                }
                catch
                {
                    iconUri = null;
                }
            }
        }

        /// <summary>
        /// Update a forecast day (there can only be 3).
        /// </summary>
        /// <param name="fde">The ForecastDayEntity object</param>
        /// <param name="dayNum">The day # (0 to 2)</param>
        private void modUIForecast(ForecastDayEntity fde, int dayNum)
        {
            Uri iconUri = null;
            string iconPath = "";
            string icon = "";
            ForecastEntity fpe = null;

            // The same day entity carries both halves; isDayForecast chooses which half fills the
            // column.
            if (isDayForecast)
            {
                fpe = fde.day;
            }
            else
            {
                fpe = fde.night;
            }
            // The icon name goes into the image path as given.
            icon = fpe.weatherIcon;

            // Set icon path
            iconPath = @"/CylaTo;component/icons/" + icon + ".png";
            try
            {
                iconUri = new Uri(iconPath, UriKind.Relative);
            }
            catch
            {
                iconUri = null;
            }

            // Removes the year from the short date so the column stays narrow. A short date like
            // M/d/yyyy loses its last five characters, the separator and four-digit year, leaving
            // M/d; a yyyy-MM-dd form loses its first five, leaving MM-dd. Formats with the year in
            // the middle are left whole.
            string fdeDate = fde.obsDate.ToShortDateString();
            if (fdeDate.EndsWith(fde.obsDate.Year.ToString()))
            {
                fdeDate = fdeDate.Substring(0, fdeDate.Length - 5);
            }
            else if (fdeDate.StartsWith(fde.obsDate.Year.ToString()))
            {
                fdeDate = fdeDate.Substring(5);
            }

            // dayNum picks one of three fixed columns; any other value changes nothing.
            switch (dayNum)
            {
                case 0:
                    // An exception while filling the column is swallowed; fields after the failing
                    // one keep their previous values.
                    try
                    {
                        lblDay1Day.Content = fde.weekDay;
                        lblDay1Date.Content = fdeDate;
                        lblDay1High.Content = fpe.highTemp + "°";
                        lblDay1Low.Content = fpe.lowTemp + "°";
                        lblDay1Text.Text = fpe.shortText;
                        urlDay1 = fde.url;
                    }
                    catch { }
                    // The image changes only when the Uri was built; an image load failure leaves
                    // the old picture.
                    if (iconUri != null)
                    {
                        try
                        {
                            imgDay1.Source = new BitmapImage(iconUri);
                        }
                        catch { }
                    }
                    break;

                case 1:
                    try
                    {
                        lblDay2Day.Content = fde.weekDay;
                        lblDay2Date.Content = fdeDate;
                        lblDay2High.Content = fpe.highTemp + "°";
                        lblDay2Low.Content = fpe.lowTemp + "°";
                        lblDay2Text.Text = fpe.shortText;
                        urlDay2 = fde.url;
                    }
                    catch { }
                    if (iconUri != null)
                    {
                        try
                        {
                            imgDay2.Source = new BitmapImage(iconUri);
                        }
                        catch { }
                    }
                    break;

                case 2:
                    try
                    {
                        lblDay3Day.Content = fde.weekDay;
                        lblDay3Date.Content = fdeDate;
                        lblDay3High.Content = fpe.highTemp + "°";
                        lblDay3Low.Content = fpe.lowTemp + "°";
                        lblDay3Text.Text = fpe.shortText;
                        urlDay3 = fde.url;
                    }
                    catch { }
                    if (iconUri != null)
                    {
                        try
                        {
                            imgDay3.Source = new BitmapImage(iconUri);
                        }
                        catch { }
                    }
                    break;
            }
        }

        /// <summary>
        /// Click event for each forecast icon.
        /// Invoke the GarroTo link in a browser window.
        /// </summary>
        /// <param name="sender">Object that initaited the event.</param>
        /// <param name="e">Event Parameters.</param>
        private void imgCurcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the link captured from the current conditions when they were last drawn.
            OpenUrl(urlCurcon);
        }

        /// <summary>
        /// Click event for each forecast icon.
        /// Invoke the GarroTo link in a browser window.
        /// </summary>
        /// <param name="sender">Object that initaited the event.</param>
        /// <param name="e">Event Parameters.</param>
        private void imgDay1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Link of forecast column 0.
            OpenUrl(urlDay1);
        }

        /// <summary>
        /// Click event for each forecast icon.
        /// Invoke the GarroTo link in a browser window.
        /// </summary>
        /// <param name="sender">Object that initaited the event.</param>
        /// <param name="e">Event Parameters.</param>
        private void imgDay2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Link of forecast column 1.
            OpenUrl(urlDay2);
        }

        /// <summary>
        /// Click event for each forecast icon.
        /// Invoke the GarroTo link in a browser window.
        /// </summary>
        /// <param name="sender">Object that initaited the event.</param>
        /// <param name="e">Event Parameters.</param>
        private void imgDay3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Link of forecast column 2.
            OpenUrl(urlDay3);
        }

        /// <summary>
        /// We have clicked on the watch warning image.
        /// Invoke the GarroTo link in a browser window.
        /// </summary>
        /// <param name="sender">Object that initaited the event.</param>
        /// <param name="e">Event Arguments.</param>
        private void lblWeatherAlert_Clicked(object sender, RoutedEventArgs e)
        {
            // Link of the warning, updated on each draw.
            OpenUrl(urlWatchWarn);
        }

        /// <summary>
        /// Open a browser at the url.
        /// </summary>
        /// <param name="url"></param>
        private void OpenUrl(string url)
        {
            try
            {
                // Process.Start with a URL string hands it to the shell to open; any exception,
                // such as for an empty string, is ignored.
                System.Diagnostics.Process.Start(url);
            }
            catch { }
        }

        /// <summary>
        /// We need to load the weather data
        /// </summary>
        private void loadWeather()
        {
            // Every failure inside this method is swallowed, so a tick with an exception leaves
            // the screen and errorCount unchanged.
            try
            {
                // Get data files
                bool chkWeather = false;
                LocationEntity currentLocation = null;
                // Language id for the request is read from the registry on each call.
                LanguagesEntity currentLanguage = RegistryAccess.GetLangId();
                // Uses locList while currentLocIndex is below the number of named cities;
                // otherwise falls back to the registry's active city.
                if (locCount > currentLocIndex)
                {
                    // Get the current location which we can base our weather values on.
                    currentLocation = locList[currentLocIndex];
                }
                else
                {
                    currentLocation = RegistryAccess.GetActiveCity();
                }
                // If the default slot has no city name, the registry's active city is used
                // instead.
                if (currentLocIndex == defaultLocIndex && string.IsNullOrEmpty(currentLocation.city))
                {
                    currentLocation = RegistryAccess.GetActiveCity();
                }
                // The unit choice travels to the data layer as the string 1 for metric and 0
                // otherwise.
                string getmetric = "0";
                if (RegistryAccess.GetIsMetric())
                {
                    getmetric = "1";
                }

                // Reuses cached data younger than 30 minutes. Example: lastUpdate 45 minutes ago
                // is before now minus 30, so data are fetched; 10 minutes ago keeps the cache and
                // only redraws.
                if (wxData[currentLocIndex] != null)
                {
                    // Check the time
                    DateTime dtWxTime = DateTime.UtcNow.AddMinutes(-timerDelayMin);
                    // Need another 30 mins.
                    if (wxData[currentLocIndex].lastUpdate < dtWxTime)
                    {
                        chkWeather = true;
                    }
                }
                else
                {
                    chkWeather = true;
                }

                if (chkWeather)
                {
                    // The result replaces the cache slot; if it is null the slot stays empty and
                    // the next call fetches again.
                    wxData[currentLocIndex] = CylaTosDAL.getWeatherData(currentLocation.cityId, currentLanguage.langId.ToString(), getmetric);
                }
                // The screen is drawn before errorCount is updated, which affects the Loading or
                // Error text chosen by modUIWeather.
                modUIWeather(wxData[currentLocIndex]);
                if (wxData[currentLocIndex] != null)
                {
                    errorCount = 0;
                }
                else
                {
                    // Example: errorCount goes 1, 2, 3; from 3 the city label reads Error.
                    errorCount++;
                    if (errorCount > 2)
                    {
                        lblCityName.Content = GlobalizationUtils.GetString("Error");
                    }
                    // For failures 1 to 5 the next tick comes in 15 seconds, overriding the
                    // minutes OnTimer set earlier in this tick; from the sixth on the interval is
                    // left as OnTimer set it, 30 minutes when the slot is empty.
                    if (errorCount < MaxRetries)
                    {
                        uiTimer.Interval = new TimeSpan(0, 0, timerDelayBadSec);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Go to the next location.
        /// </summary>
        /// <param name="sender">Object activating the event.</param>
        /// <param name="e"></param>
        private void GoNextLocation(object sender, RoutedEventArgs e)
        {
            // With no slots, or with no city in slot 1, there is only one location, so the index
            // goes to 0 and the method returns without saving or reloading.
            if (wxData.Length == 0)
            {
                currentLocIndex = 0;
                return;
            }
            else if (string.IsNullOrEmpty(locList[1].city))
            {
                currentLocIndex = 0;
                return;
            }

            // Steps forward and wraps to slot 0 at the end of the array or at the first unnamed
            // slot. Example with five slots: from 4, 5 is past the end, so 0; from 1 with slot 2
            // empty, 0. Named cities are expected packed from slot 0, as RemoveCity leaves them.
            int otherIndex = currentLocIndex + 1;
            if (otherIndex >= wxData.Length)
            {
                otherIndex = 0;
            }
            else if (string.IsNullOrEmpty(locList[otherIndex].city))
            {
                otherIndex = 0;
            }

            // The shown slot also becomes the default and is saved as active in the registry.
            currentLocIndex = otherIndex;
            defaultLocIndex = otherIndex;
            RegistryAccess.SetActiveLocationIndex(currentLocIndex);

            // Loads or reuses data for the new slot, then Refresh relabels and redraws.
            loadWeather();
            Refresh();
        }

        /// <summary>
        /// Go to the previous location.
        /// </summary>
        /// <param name="sender">Object activating the event.</param>
        /// <param name="e"></param>
        private void GoPrevLocation(object sender, RoutedEventArgs e)
        {
            // Same single-location check as GoNextLocation, returning early when slot 1 has no
            // city.
            if (wxData.Length == 0)
            {
                currentLocIndex = 0;
                return;
            }
            else if (wxData.Length > 1 && string.IsNullOrEmpty(locList[1].city))
            {
                currentLocIndex = 0;
                return;
            }

            // Steps back one slot; from slot 0 it searches down from locCount minus 1 for the last
            // named city. Example: three named cities, from 0 it lands on 2. Setting i to -1 ends
            // the search at the first match.
            int otherIndex = currentLocIndex - 1;
            if (otherIndex < 0)
            {
                otherIndex = -1;
                for (int i = locCount - 1; i > -1; i--)
                {
                    if (!string.IsNullOrEmpty(locList[i].city))
                    {
                        otherIndex = i;
                        i = -1;
                    }
                }
            }

            // The chosen slot becomes the shown one, the default, and the registry's active index.
            currentLocIndex = otherIndex;
            defaultLocIndex = otherIndex;
            RegistryAccess.SetActiveLocationIndex(currentLocIndex);

            loadWeather();
            Refresh();
        }

        /// <summary>
        /// Toggle between day and night forecasts
        /// </summary>
        /// <param name="sender">Object activating the event.</param>
        /// <param name="e">Event parameter.</param>
        private void ToggleDayNight(object sender, RoutedEventArgs e)
        {
            Uri iconUri = null;
            string iconPath;

            // The button image shows the mode the next click switches to: after changing to night
            // it shows the day icon, and the reverse.
            if (isDayForecast)
            {
                isDayForecast = false;
                iconPath = @"/CylaTo;component/icons/day.png";
            }
            else
            {
                isDayForecast = true;
                iconPath = @"/CylaTo;component/icons/night.png";
            }

            iconUri = new Uri(iconPath, UriKind.Relative);
            btnDayNight.Source = new BitmapImage(iconUri);

            // Redraws the forecast columns from cached data with the other half; no fetch happens.
            Refresh();
        }

        /// <summary>
        /// Refresh our global list of locations from the registry
        /// </summary>
        private void GetCities()
        {
            // locList keeps every registry entry, empty ones included; locCount counts only the
            // named ones.
            locList = RegistryAccess.GetAllLocations();
            locCount = 0;
            foreach (LocationEntity loc in locList)
            {
                if (!string.IsNullOrEmpty(loc.city))
                {
                    locCount++;
                }
            }
        }

        /// <summary>
        /// Bring up the suplimental settings dialog
        /// </summary>
        /// <param name="sender">Object activating the event.</param>
        /// <param name="e">Event parameter.</param>
        private void ShowSettingsDialog(object sender, RoutedEventArgs e)
        {
            // The timer is paused so no tick fetches or redraws while the settings page is open;
            // onSettingsClosing restarts it.
            uiTimer.Stop();
            // Both flags start clear for each settings session.
            hasChanged = false;
            cityChanged = false;
            LayoutRoot.Visibility = Visibility.Hidden;
            LocLayoutRoot.Visibility = Visibility.Visible;

            // Get current settings
            curMetric = RegistryAccess.GetIsMetric();
            curLang = RegistryAccess.GetLangId();
            curLoc = RegistryAccess.GetActiveCity();
            // Highlights the active row, which also writes that same index back to the registry.
            SetHighlightDefaultCity(RegistryAccess.GetActiveLocationIndex());

            // Fills the settings page labels, rows and language list.
            SettingsRefresh();
        }

        /// <summary>
        /// onSettingsClosing
        /// </summary>
        public void onSettingsClosing()
        {
            // Back to the main page and restart the timer that ShowSettingsDialog stopped.
            LocLayoutRoot.Visibility = Visibility.Hidden;
            AddLoc.Visibility = Visibility.Hidden;
            LayoutRoot.Visibility = Visibility.Visible;
            uiTimer.Start();

            if (hasChanged)
            {
                // Location changes rebuild locList and locCount and move both indexes to the
                // registry's active slot.
                if (cityChanged)
                {
                    GetCities();
                    defaultLocIndex = RegistryAccess.GetActiveLocationIndex();
                    currentLocIndex = defaultLocIndex;
                }
                // Any change, including units or language, makes every cached slot stale, so all
                // are cleared.
                for (int wdIndex = 0; wdIndex < wxData.Length; wdIndex++)
                {
                    wxData[wdIndex] = null;
                }
                // Fetches the shown slot right away instead of waiting for the next tick.
                loadWeather();
            }
            // Relabels in the possibly new language and redraws.
            Refresh();
        }

        // Our hover events

        /// <summary>
        /// Change the button image when hovering over
        /// </summary>
        /// <param name="sender">Object activating the event.</param>
        /// <param name="e">Event Parameters.</param>
        private void btnPrevCity_MouseEnter(object sender, MouseEventArgs e)
        {
            string btnPath;
            Uri btnUri;

            // While hovered the arrow shows the Left image; leaving restores the LeftWhite image.
            btnPath = @"/CylaTo;component/icons/Left.png";
            btnUri = new Uri(btnPath, UriKind.Relative);
            btnPrevCity.Source = new BitmapImage(btnUri);
        }

        /// <summary>
        /// Change the button image back when not hovering
        /// </summary>
        /// <param name="sender">Object activating the event.</param>
        /// <param name="e">Event Parameters.</param>
        private void btnPrevCity_MouseLeave(object sender, MouseEventArgs e)
        {
            string btnPath;
            Uri btnUri;

            // Restores the image shown when not hovered.
            btnPath = @"/CylaTo;component/icons/LeftWhite.png";
            btnUri = new Uri(btnPath, UriKind.Relative);
            btnPrevCity.Source = new BitmapImage(btnUri);
        }

        /// <summary>
        /// Change the button image when hovering over
        /// </summary>
        /// <param name="sender">Object activating the event.</param>
        /// <param name="e">Event Parameters.</param>
        private void btnNextCity_MouseEnter(object sender, MouseEventArgs e)
        {
            string btnPath;
            Uri btnUri;

            // While hovered the arrow shows the Right image; leaving restores the RightWhite
            // image.
            btnPath = @"/CylaTo;component/icons/Right.png";
            btnUri = new Uri(btnPath, UriKind.Relative);
            btnNextCity.Source = new BitmapImage(btnUri);
        }

        /// <summary>
        /// Change the button image back when not hovering
        /// </summary>
        /// <param name="sender">Object activating the event.</param>
        /// <param name="e">Event Parameters.</param>
        private void btnNextCity_MouseLeave(object sender, MouseEventArgs e)
        {
            string btnPath;
            Uri btnUri;

            // Restores the image shown when not hovered.
            btnPath = @"/CylaTo;component/icons/RightWhite.png";
            btnUri = new Uri(btnPath, UriKind.Relative);
            btnNextCity.Source = new BitmapImage(btnUri);
        }

        /// <summary>
        /// Full refresh of settings page
        /// </summary>
        private void SettingsRefresh()
        {
            // Every label is set again on each call, so a language change relabels the page at
            // once.
            lblSettings.Content = GlobalizationUtils.GetString("Setup");
            btnAddLocation.Content = GlobalizationUtils.GetString("AddLocation");
            btnEnglish.Content = "°" + GlobalizationUtils.GetString("Fahrenheit");
            btnMetric.Content = "°" + GlobalizationUtils.GetString("Celsius");
            btnCloseSettings.Content = GlobalizationUtils.GetString("Close");

            btnDeleteCity0.ToolTip = GlobalizationUtils.GetString("RemoveCity");
            btnDeleteCity1.ToolTip = GlobalizationUtils.GetString("RemoveCity");
            btnDeleteCity2.ToolTip = GlobalizationUtils.GetString("RemoveCity");
            btnDeleteCity3.ToolTip = GlobalizationUtils.GetString("RemoveCity");
            btnDeleteCity4.ToolTip = GlobalizationUtils.GetString("RemoveCity");

            // Re-read on every refresh so additions and removals written to the registry show up.
            settingsLocList = RegistryAccess.GetAllLocations();

            // Metric-enlgish
            if (RegistryAccess.GetIsMetric())
            {
                // The selected unit button is shown in light blue and the other in white smoke.
                btnMetric.Background = Brushes.LightBlue;
                btnEnglish.Background = Brushes.WhiteSmoke;
            }
            else
            {
                btnMetric.Background = Brushes.WhiteSmoke;
                btnEnglish.Background = Brushes.LightBlue;
            }

            // Cities            
            int cityCount = 0;
            // All delete buttons start hidden; SetCityLabel shows them again only for named rows.
            btnDeleteCity0.Visibility = Visibility.Hidden;
            btnDeleteCity1.Visibility = Visibility.Hidden;
            btnDeleteCity2.Visibility = Visibility.Hidden;
            btnDeleteCity3.Visibility = Visibility.Hidden;
            btnDeleteCity4.Visibility = Visibility.Hidden;

            // Rows 0 to 4 are fixed controls; list entries past the fifth have no row. Each row
            // takes the entry's ToString, trimmed, and an empty result blanks the row.
            for (int i = 0; i < settingsLocList.Count; i++)
            {
                if (!string.IsNullOrEmpty(settingsLocList[i].city))
                    cityCount++;

                switch (i)
                {
                    case 0: SetCityLabel(lblCity0, btnDeleteCity0, settingsLocList[i].ToString().Trim());
                        break;
                    case 1: SetCityLabel(lblCity1, btnDeleteCity1, settingsLocList[i].ToString().Trim());
                        break;
                    case 2: SetCityLabel(lblCity2, btnDeleteCity2, settingsLocList[i].ToString().Trim());
                        break;
                    case 3: SetCityLabel(lblCity3, btnDeleteCity3, settingsLocList[i].ToString().Trim());
                        break;
                    case 4: SetCityLabel(lblCity4, btnDeleteCity4, settingsLocList[i].ToString().Trim());
                        break;
                    default: break;
                }
            }
            // The add button is hidden once every one of the MaxLocs slots is named.
            if (cityCount < RegistryAccess.MaxLocs)
            {
                btnAddLocation.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddLocation.Visibility = Visibility.Hidden;
            }

            // Get current city
            SetHighlightDefaultCity(RegistryAccess.GetActiveLocationIndex());

            // Languages
            if (cbLanguages.Items.Count == 0)
            {
                // The language list is filled only once; later calls just reselect.
                List<LanguagesEntity> languages = GlobalizationUtils.GetLanguages();
                foreach (LanguagesEntity le in languages)
                {
                    cbLanguages.Items.Add(le);
                }
            }

            // Select current language
            for (int i = 0; i < cbLanguages.Items.Count; i++)
            {
                // Selects the entry whose langId matches curLang. Changing SelectedIndex raises
                // SelectionChanged, which calls SettingsRefresh again; that nested call finds the
                // same index already selected and ends.
                LanguagesEntity le = (LanguagesEntity)cbLanguages.Items[i];
                if (le.langId == curLang.langId)
                {
                    cbLanguages.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Select another city
        /// </summary>
        /// <param name="boxId"></param>
        private void SetHighlightDefaultCity(int boxId)
        {
            // All five rows are reset first so only one is ever highlighted.
            lblCity0.Background = Brushes.Black;
            lblCity0.Foreground = Brushes.WhiteSmoke;
            lblCity1.Background = Brushes.Black;
            lblCity1.Foreground = Brushes.WhiteSmoke;
            lblCity2.Background = Brushes.Black;
            lblCity2.Foreground = Brushes.WhiteSmoke;
            lblCity3.Background = Brushes.Black;
            lblCity3.Foreground = Brushes.WhiteSmoke;
            lblCity4.Background = Brushes.Black;
            lblCity4.Foreground = Brushes.WhiteSmoke;

            int wdIndex = 0;
            // boxId 0 to 4 highlights that row; any other value highlights none and leaves wdIndex
            // at 0.
            switch (boxId)
            {
                case 0: wdIndex = 0;
                    lblCity0.Background = Brushes.DarkGray;
                    break;
                case 1: wdIndex = 1;
                    lblCity1.Background = Brushes.DarkGray;
                    break;
                case 2: wdIndex = 2;
                    lblCity2.Background = Brushes.DarkGray;
                    break;
                case 3: wdIndex = 3;
                    lblCity3.Background = Brushes.DarkGray;
                    break;
                case 4: wdIndex = 4;
                    lblCity4.Background = Brushes.DarkGray;
                    break;
            }
            // Highlighting also saves the index as the registry's active location, which is how a
            // double-clicked row becomes the default.
            RegistryAccess.SetActiveLocationIndex(wdIndex);
        }

        /// <summary>
        /// Util for setting the label of a city if there is anything specified
        /// </summary>
        /// <param name="tb">city label</param>
        /// <param name="bt">delete button</param>
        /// <param name="newText"></param>
        private void SetCityLabel(Label tb, Button bt, string newText)
        {
            // Named rows get text, a visible delete button and a hand cursor; empty rows are
            // cleared and lose the button.
            if (!string.IsNullOrEmpty(newText))
            {
                tb.Content = newText;
                bt.Visibility = Visibility.Visible;
                tb.Cursor = Cursors.Hand;
            }
            else
            {
                tb.Content = "";
                bt.Visibility = Visibility.Hidden;
                tb.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Click event for Metric Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMetric_Click(object sender, RoutedEventArgs e)
        {
            // The unit is saved at once; hasChanged is set only when it differs from the session
            // baseline, which then becomes the new baseline.
            RegistryAccess.SetIsMetric(true);
            if (!curMetric)
                hasChanged = true;
            curMetric = true;
            SettingsRefresh();
        }

        /// <summary>
        /// Click event for English Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEnglish_Click(object sender, RoutedEventArgs e)
        {
            // Same as the metric handler with the opposite choice.
            RegistryAccess.SetIsMetric(false);
            if (curMetric)
                hasChanged = true;
            curMetric = false;
            SettingsRefresh();
        }

        /// <summary>
        /// Click event for Add City Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddLocation_Click(object sender, RoutedEventArgs e)
        {
            // The add button and a double click on an empty row both open the add page.
            OpenAddLocation();
        }

        /// <summary>
        /// Event to select another language from the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The culture is applied at once. hasChanged is set when code or id differ from the
            // previous choice, which then becomes the baseline; SettingsRefresh relabels the page
            // in the new language.
            LanguagesEntity le = (LanguagesEntity)cbLanguages.Items[cbLanguages.SelectedIndex];
            GlobalizationUtils.SetCulture(le);
            if ((le.langCode != curLang.langCode) || (le.langId != curLang.langId))
                hasChanged = true;
            curLang = le;
            SettingsRefresh();
        }

        /// <summary>
        /// Event for a click on one of our cities.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void City_DoubleClick(object sender, RoutedEventArgs e)
        {
            // An empty row opens the add page instead of selecting.
            Label newCur = (Label)sender;
            if (!string.IsNullOrEmpty(newCur.Content.ToString()))
            {
                if (newCur.Name.StartsWith("lblCity"))
                {
                    // The slot number is the text after the seven characters of lblCity; lblCity3
                    // gives 3.
                    string locNum = newCur.Name.Remove(0, 7);
                    try
                    {
                        // A suffix that is not a number throws and the click is ignored.
                        int loc = System.Convert.ToInt32(locNum);
                        // Highlights and saves the row as active; both flags make
                        // onSettingsClosing reload cities and move to that slot.
                        SetHighlightDefaultCity(loc);
                        hasChanged = true;
                        cityChanged = true;
                    }
                    catch { }
                }
            }
            else
            {
                OpenAddLocation();
            }
        }

        /// <summary>
        /// Event for a click on a delete city button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveCity_DoubleClick(object sender, RoutedEventArgs e)
        {
            Button removeCur = (Button)sender;
            if (removeCur.Name.StartsWith("btnDeleteCity"))
            {
                // The slot number is the text after the thirteen characters of btnDeleteCity;
                // btnDeleteCity2 gives 2.
                string locNum = removeCur.Name.Remove(0, 13);
                try
                {
                    int loc = System.Convert.ToInt32(locNum);
                    RemoveCity(loc);
                }
                catch { }
            }
            // The page is refreshed whether or not a city was removed.
            SettingsRefresh();
        }

        /// <summary>
        /// Event to close settings page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseSettings_Click(object sender, RoutedEventArgs e)
        {
            onSettingsClosing();
        }

        /// <summary>
        /// Remove a city from the settings list
        /// </summary>
        /// <param name="boxId"></param>
        private void RemoveCity(int boxId)
        {
            // Indexes outside the loaded list are ignored.
            if (settingsLocList != null && boxId < settingsLocList.Count)
            {
                // Compacts the registry so named cities stay packed from slot 0. Example with five
                // slots A B C D E and boxId 1: the list becomes A C D E, slots 1 to 3 are
                // rewritten with C D E, and the loop below writes an empty entry to slot 4.
                settingsLocList.RemoveAt(boxId);
                int wrtLoc = boxId;
                for (int i = boxId; i < settingsLocList.Count; i++)
                {
                    RegistryAccess.WriteLocation(wrtLoc, settingsLocList[i]);
                    wrtLoc++;
                }

                // One empty LocationEntity is written into every slot after the shifted ones.
                LocationEntity le = new LocationEntity();
                for (int i = wrtLoc; i < RegistryAccess.MaxLocs; i++)
                {
                    RegistryAccess.WriteLocation(i, le);
                }

                // Opps, reset active location if we deleted it.
                int newActiveLoc = RegistryAccess.GetActiveLocationIndex();
                // Keeps the active index on the same city. Example: deleting the active slot
                // resets it to 0; active 3 with boxId 1 becomes 2; an active slot before boxId is
                // unchanged.
                if (newActiveLoc == boxId)
                {
                    newActiveLoc = 0;
                }
                else if( newActiveLoc > boxId)
                {
                    newActiveLoc--;
                    if( newActiveLoc < 0)
                    {
                        newActiveLoc = 0;
                    }
                }
                RegistryAccess.SetActiveLocationIndex(newActiveLoc);

                // Both flags make onSettingsClosing reload the list and clear the cache.
                hasChanged = true;
                cityChanged = true;
            }
        }

        /// <summary>
        /// Open the add location page.
        /// </summary>
        private void OpenAddLocation()
        {
            // Swaps the settings page for the add page and clears any earlier search and results.
            LocLayoutRoot.Visibility = Visibility.Hidden;
            AddLoc.Visibility = Visibility.Visible;
            cbCityList.Items.Clear();
            tbSearchBox.Text = "";
            cbCityList.Visibility = Visibility.Hidden;
            // The language is re-read and becomes the search language. A code starting with en
            // gets langId 1 on this object and the checkbox visibility is not changed here; for
            // other codes the English-only checkbox is shown.
            curLang = RegistryAccess.GetLangId();

            // Languages
            lblAddLocation.Content = GlobalizationUtils.GetString("AddLocation");
            btnDone.Content = GlobalizationUtils.GetString("Close");
            lblCitySearch.Content = GlobalizationUtils.GetString("EnterCity");
            btnCitySearch.ToolTip = GlobalizationUtils.GetString("Search");
            if (curLang.langCode.StartsWith("en"))
            {
                curLang.langId = 1;
            }
            else
            {
                cbEnglisOnly.Visibility = Visibility.Visible;
            }
            cbEnglisOnly.Content = GlobalizationUtils.GetString("EnglishSearch");
        }

        /// <summary>
        /// Close the add location page
        /// </summary>
        private void onAddLocationClose()
        {
            // Back to the settings page. Any change in the session, even a unit or language one,
            // also sets cityChanged here, and the rows are refreshed.
            LocLayoutRoot.Visibility = Visibility.Visible;
            AddLoc.Visibility = Visibility.Hidden;
            if (hasChanged)
            {
                cityChanged = true;
                SettingsRefresh();
            }
        }

        /// <summary>
        /// Start the search for your city
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCitySearch_Click(object sender, RoutedEventArgs e)
        {
            // The search button and the Return key both run the same search.
            findLocation();
        }

        /// <summary>
        /// Intercept return key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddLocation_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled keeps Return from reaching other handlers.
                e.Handled = true;
                findLocation();
            }
        }


        /// <summary>
        /// Find requested geo location
        /// </summary>
        private void findLocation()
        {
            // The search text is sent as typed.
            string citySearch = tbSearchBox.Text;
            int laId = curLang.langId;
            // English-only search applies only when the UI language code does not start with en;
            // it then searches with langId 1.
            if (!curLang.langCode.StartsWith("en") && englishOnly)
            {
                laId = 1;
            }
            // The result list is hidden until the new results are loaded.
            List<LocationEntity> searchLocList = CylaTosDAL.SearchCity(citySearch, laId);
            cbCityList.Visibility = Visibility.Hidden;
            // At most ten results are listed.
            if (searchLocList.Count > 0)
            {
                cbCityList.Items.Clear();
                for (int i = 0; i < searchLocList.Count && i < 10; i++)
                {
                    cbCityList.Items.Add(searchLocList[i]);
                }
                cbCityList.Visibility = Visibility.Visible;
                // With several results the first is preselected without inserting, so the user
                // chooses; with exactly one, its selection runs the handler, which inserts it and
                // closes the page when the insert returns an empty string.
                if (cbCityList.Items.Count > 1)
                {
                    handleCitySelection = false;
                    cbCityList.SelectedIndex = 0;
                    handleCitySelection = true;
                }
                else
                {
                    handleCitySelection = true;
                    cbCityList.SelectedIndex = 0;
                }
                lblCitySearch.Content = GlobalizationUtils.GetString("EnterCity");
            }
            else
            {
                // No results: the list stays hidden and the label reports it.
                lblCitySearch.Content = GlobalizationUtils.GetString("CityNotFound");
            }
        }

        /// <summary>
        /// Save city info and close add location page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Inserts the selected result, if any, ignoring InsertLocation's returned text, and
            // always returns to the settings page.
            if (cbCityList.Items.Count > 0 && cbCityList.SelectedIndex > -1)
            {
                RegistryAccess.InsertLocation((LocationEntity)cbCityList.Items[cbCityList.SelectedIndex]);
                hasChanged = true;
            }
            onAddLocationClose();
        }

        /// <summary>
        /// A selection made while the handler is on inserts the city at once; an empty string from
        /// InsertLocation counts as success and closes the page, while any other text leaves it
        /// open.
        /// </summary>
        private void cbCityList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (handleCitySelection && cbCityList.Items.Count > 0 && cbCityList.SelectedIndex > -1)
            {
                string rsltAdd = RegistryAccess.InsertLocation((LocationEntity)cbCityList.Items[cbCityList.SelectedIndex]);
                if (rsltAdd == "")
                {
                    hasChanged = true;
                    onAddLocationClose();
                }
            }
        }

        /// <summary>
        /// Event to insure we only lookup locations with valid weather data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbEnglisOnly_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit true turns English-only on.
            englishOnly = cbEnglisOnly.IsChecked == true;
        }

        /// <summary>
        /// Escape key handling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ForecastWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the innermost visible page first: the add page, then settings, and
            // only on the main page does it ask mainWindow to close the UI with CloseMainWindow
            // set to false.
            if (e.Key == Key.Escape)
            {
                // Escape key, Add Location Close.
                if (AddLoc.Visibility == Visibility.Visible)
                {
                    onAddLocationClose();
                }
                // Escape key, Settings Close.
                else if (LocLayoutRoot.Visibility == Visibility.Visible)
                {
                    onSettingsClosing();
                }
                // Escape key, Main Page close.
                else if (LayoutRoot.Visibility == Visibility.Visible)
                {
                    ClosingUIEventArgs args = new ClosingUIEventArgs();
                    args.CloseMainWindow = false;
                    mainWindow.OnClosingUI(args);
                }
            }
        }

        /// <summary>
        /// Add the selected city on double click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCityList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking inserts the current selection, which lets the user add the first
            // result that findLocation preselected with the handler off.
            if (handleCitySelection && cbCityList.Items.Count > 0 && cbCityList.SelectedIndex > -1)
            {
                string rsltAdd = RegistryAccess.InsertLocation((LocationEntity)cbCityList.Items[cbCityList.SelectedIndex]);
                if (rsltAdd == "")
                {
                    hasChanged = true;
                    onAddLocationClose();
                }
            }
        }
    }
}
