/*
 * Runs a weather tile for a host that loads IPluggableTile add-ons. The first read of TileContent
 * builds the tile visual and starts a DispatcherTimer. Each timer tick starts a background thread
 * that fetches weather through CylaTosDAL. That thread then hands off to the UI dispatcher to set
 * the tile icon, city name, alarm marker and tooltip. The timer interval changes with state: 3
 * seconds after a (re)start, 15 seconds while fetches fail, and 30 minutes once data exists or
 * after six failures in a row. ShowUI opens a ForecastUI popup and pauses polling, and HideUI
 * takes back the popup's data and restarts polling.
 */
#region Using Directives
using Microsoft.Win32;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Collections.Specialized;
using System;
using System.Text;
using Evritra.SimpleTap.AddOns;
using System.IO.IsolatedStorage;
#endregion

namespace GarroTo.SimpleTapAddons.CylaTo
{
public class DesktopUI : IPluggableTile
{
    #region Member variables   

    /// <summary>
    /// Holds the single fetch thread; OnTimer starts a new one only when this is null or no longer
    /// alive, so fetches never overlap.
    /// </summary>
    private Thread wxThread = null;

    private DispatcherTimer tileTimer = null;
    /// <summary>
    /// False means the next tick is the first since the timer was (re)started at 3 seconds, so
    /// OnTimer must replace that interval through SetTimer.
    /// </summary>
    private bool timerStarted = false;
    /// <summary>
    /// Used both as the normal polling interval and as the age limit after which getWeather treats
    /// wxData as stale.
    /// </summary>
    private int timerDelayMin = 30;
    private int timerDelayBadSec = 15;
    delegate void setImage(Uri path);
    private const int MaxRetries = 6;
    /// <summary>
    /// Counts failed updates in a row. It rises on the UI thread, and a success, Initialize or
    /// HideUI sets it back to 0. Above 3 the tooltip shows the error text, and at MaxRetries
    /// SetTimer switches to slow polling.
    /// </summary>
    private int errorCount = 0;
    /// <summary>
    /// Read when the object is built and read again only in HideUI, so a city change is seen after
    /// the popup closes.
    /// </summary>
    private LocationEntity theLoc = RegistryAccess.GetActiveCity();
    /// <summary>
    /// The fetch thread writes this and the UI thread reads it; null means there is no usable data
    /// yet, which drives fast retries.
    /// </summary>
    private WeatherDataEntity wxData = null;
    private ForecastUI m_window = null;
    #endregion

    #region Private Member Functions
    private DesktopTileContent m_tileContent;
    private IAddOnHost m_tileHost;
    public event ClosingUIEventHandler ClosingUI;

    #endregion //Private Member Functions

    #region IPluggableTile Interface methods

    /// <summary>
    /// Any exception during setup is swallowed, so the host always gets true.
    /// </summary>
    public bool Initialize(IAddOnHost host, StringDictionary stringTable)
    {
        try
        {
            errorCount = 0;
            m_tileHost = host;
            m_tileHost.MainWindowShown += new EventHandler(host_MainWindowShown);
            m_tileHost.MainWindowHidden += new EventHandler(host_MainWindowHidden);

            LanguagesEntity theLang = RegistryAccess.GetLangId();
            GlobalizationUtils.SetCulture(theLang);

        }
        catch (Exception)
        {

        }

        return true;
    }  

    public Control ShowUI(Rect containerRect, Rect tileRect)
    {
        // The popup starts from the tile's current data, and HideUI later takes the popup's
        // wdDefaultLocWx back as the tile's data.
        m_window = new ForecastUI(wxData);
        m_window.Owner = Application.Current.MainWindow;
        m_window.WindowStyle = System.Windows.WindowStyle.None;
        m_window.ResizeMode = System.Windows.ResizeMode.NoResize;
        m_window.ShowInTaskbar = false;

        m_window.mainWindow = this;
        // The timer exists only after TileContent or MainWindowShown has run. While the popup is
        // open, the tile goes back to the plain logo with the name and alarm hidden.
        if (tileTimer != null)
        {
            Uri iconUri = new Uri("/CylaTo;component/icons/logo.png", UriKind.Relative);
            try
            {
                m_tileContent.Logo.Source = new BitmapImage(iconUri);
                m_tileContent.CoName.Visibility = System.Windows.Visibility.Hidden;
                m_tileContent.Alarm.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
            
            tileTimer.Stop();
            if(wxThread != null){
                try
                {
                    // Stops a fetch in progress so it cannot update the tile while the popup is
                    // showing; errors from the abort are ignored.
                    wxThread.Abort();
                }
                catch
                {
                }
                wxThread = null;
            }
        }
        m_window.Closed += new EventHandler(Window_Closed);



        return m_window;
    }

    public void HideUI()
    {
        if (m_window != null)
        {
            m_window.ClosingShop();
            m_window.Close();

            //in case location or units change — update values
            theLoc = RegistryAccess.GetActiveCity(); 
            // If the popup hands back null, the next tick counts as a failure-retry cycle and
            // fetches again for the reread location.
            wxData = m_window.wdDefaultLocWx;
            m_window = null;
        }
        
        if (tileTimer != null)
        {
            // Restarts polling 3 seconds later; with timerStarted false, that first tick picks the
            // proper interval again.
            timerStarted = false;
            tileTimer.Interval = new TimeSpan(0, 0, 3);
            tileTimer.Start();
            errorCount = 0;
        }
        
    }

    #endregion //IPluggableTile Interface methods

    #region helper functions
    public void OnTimer(Object source, EventArgs e)
    {
        // SetTimer here sees wxData and errorCount from before this tick's fetch; getWeather calls
        // SetTimer again once the result is known.
        if (!timerStarted)
        {
            timerStarted = true;
            SetTimer();
        }
        if (wxThread == null || !wxThread.IsAlive)
        {
            // The delegate catches everything, because an unhandled exception on a worker thread
            // would end the whole process.
            wxThread = new Thread(delegate()
            {
                try
                {                       
                    getWeather();
                }
                catch (Exception) { }
            });
            wxThread.Start();
        }
        
    }

    public void SetTimer()
    {
        // Example: wxData null and errorCount 2 gives 15 seconds; wxData null and errorCount 6
        // gives 30 minutes; any non-null data gives 30 minutes.
        if (wxData != null) //good data, normal update
        {
            tileTimer.Interval = new TimeSpan(0, timerDelayMin, 0);
        }
        else //no data — try more quickly
        {
            if (errorCount >= MaxRetries) //give up and poll less frequently
            {
                tileTimer.Interval = new TimeSpan(0, timerDelayMin, 0);
            }
            else
            {
                tileTimer.Interval = new TimeSpan(0, 0, timerDelayBadSec);
            }
        }
    }

    private void CreateTimer()
    {
        try
        {
            if (tileTimer == null)
            {

                tileTimer = new DispatcherTimer();
                tileTimer.Tick += new EventHandler(OnTimer);
                timerStarted = false;
            }
        }
        catch
        {
            //do nothing
        }
        
    }

    void host_MainWindowShown(object sender, EventArgs args){
        try
        {
            CreateTimer();
            if (tileTimer != null)
            {
                tileTimer.Interval = new TimeSpan(0, 0, 3);
                tileTimer.Start();
            }
        }
        catch
        { }
    }

    public void updateIcon() {
        // The icon resource is named after wxData.current.wxIcon. This must run on the UI thread,
        // and it is only called from the dispatched action once wxData is non-null.
        string iconPath = "/CylaTo;component/icons/" + wxData.current.wxIcon + ".png";
        Uri res;
        try
        {      
            res = new Uri(iconPath, UriKind.Relative);
            m_tileContent.Logo.Source = new BitmapImage(res);
            m_tileContent.CoName.Content = wxData.cityName;
            m_tileContent.CoName.Visibility = System.Windows.Visibility.Visible;
            // The alarm marker is shown only while the data reports an active warning.
            if (wxData.warning.isActive)
            {
                m_tileContent.Alarm.Visibility = System.Windows.Visibility.Visible;
                m_tileContent.Alarm.ToolTip = GlobalizationUtils.GetString("Warnings");
            }
            else
            {
                m_tileContent.Alarm.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        catch (Exception)
        {
        }
    
    }

    public void getWeather()
    {
        try
        {
            LanguagesEntity theLang = RegistryAccess.GetLangId();
            string theUnits = "0";
            if (RegistryAccess.GetIsMetric())
            {
                theUnits = "1";
            }

            // Example: at 12:00 UTC the limit is 11:30, so a lastUpdate of 11:20 triggers a
            // refetch, while 11:40 keeps the cached data and only refreshes the tile.
            if (wxData != null) //valid data — same day update based on timer (if forecast day has changed —  get fresh data)
            {
                DateTime lastTimerRefresh = DateTime.UtcNow.AddMinutes(-timerDelayMin);
                if (wxData.lastUpdate < lastTimerRefresh)
                {
                    // A null result replaces good data, so the next ticks fall back to 15-second
                    // retries.
                    wxData = CylaTosDAL.getWeatherData(theLoc.cityId, theLang.langId.ToString(), theUnits);
                }

            }
            else //no data for this location –it probably couldn't find the city
            {
                    wxData = CylaTosDAL.getWeatherData(theLoc.cityId, theLang.langId.ToString(),theUnits);
            }
   

            // Tile controls belong to the UI thread, so every tile update and counter change
            // happens inside this action.
            Action action = delegate
            {

                if (wxData != null)
                {
                    try
                    {
                        updateIcon();  

                        m_tileContent.Logo.ToolTip = wxData.cityName + "\n" + wxData.current.wxText + "\n" + wxData.current.temperature + "°";
                        errorCount = 0; //reset our error counter if everything went correctly
                    }
                    catch
                    {
                        errorCount++;
                    }
                }
                else
                {
                    errorCount++; //no data, error getting weather
                }

                // From the fourth failure in a row onward, the tooltip shows the localized error
                // text instead of stale weather.
                if (errorCount > 3)
                {
                    m_tileContent.Logo.ToolTip = GlobalizationUtils.GetString("Error");
                }

                SetTimer(); //make sure on-tile timer is appropriate for current state  
            };

            // Invoke blocks the fetch thread until the action has finished on the UI thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, action);

        }
        catch (Exception)
        {

        }
    }

    private void host_MainWindowHidden(object sender, EventArgs args)
    {

    }
    #endregion//helper functions

    #region Add-On Member Variables


    /// <summary>
    /// The first read creates the tile and starts polling at 3 seconds; later reads return the same
    /// instance without touching the timer.
    /// </summary>
    public object TileContent
    {
        get
        {
            if (m_tileContent == null)
            {
                m_tileContent = new DesktopTileContent();

                CreateTimer();
                if (tileTimer != null)
                {
                    tileTimer.Interval = new TimeSpan(0, 0, 3);
                    tileTimer.Start();
                }
            }
            return m_tileContent;
        }
    }

    /// <summary>
    /// Cleans up in reverse of setup: stops polling, detaches the host events, then aborts any
    /// running fetch.
    /// </summary>
    public void Uninitialize()
    {
        if (tileTimer != null)
        {
            tileTimer.Stop();
        }
        if (m_tileHost != null)
        {
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler added in Initialize.
            m_tileHost.MainWindowShown -= new EventHandler(host_MainWindowShown);
            m_tileHost.MainWindowHidden -= new EventHandler(host_MainWindowHidden);
        }
        if (wxThread != null)
        {
            if (wxThread.IsAlive)
            {
                try
                {
                    wxThread.Abort();
                }
                catch (Exception)
                {
                }
            }
            wxThread = null;
        }
    }

    #region Add Desktop Tile Add on members
    
    public bool IsApplicable
    {
        get { return true; }
    }

    public Container UIContainer
    {
        get
        {
            return Container.SimpleTap;
        }
    }

    public Position UIPosition
    {
        get
        {
            return Position.OverTile;
        }
    }

    public System.Windows.Media.Brush UIFill
    {
        get { return null; }
    }

    public System.Windows.Media.Brush UIStroke
    {
        get
        {
            return Brushes.Black;
        }
    }

    public double UIStrokeThickness
    {

        get { return 5; }
    }

    public void AdjustUI(Rect tileRect, Rect tileUIRect)
    {

    }
    #endregion

    #endregion //Add-on Member Variables

    #region Event Handlers

    void Window_Closed(object sender, EventArgs e)
    { 
        ClosingUIEventArgs args = new ClosingUIEventArgs();
        // The popup closing is reported to the host as a closing UI, but the flag stops it from
        // closing the host's main window.
        args.CloseMainWindow = false; //the tile shouldn't close the app.

        OnClosingUI(args);
    }

    /// <summary>
    /// Raises ClosingUI only when a handler is attached.
    /// </summary>
    public void OnClosingUI(ClosingUIEventArgs args)
    {
        if (this.ClosingUI != null)
        {
            this.ClosingUI(this, args);
        }
    }

    #endregion //Event Handlers
}
}
