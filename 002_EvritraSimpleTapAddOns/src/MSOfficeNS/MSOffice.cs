/*
 * Exposes the office-suite launcher as a tile for the host. The host calls Initialize with itself
 * and a string table, reads layout and colour settings through the properties, and calls ShowUI to
 * get the tile control, which is built with a reference back to this object. The stored string
 * table serves localized labels through ExternalStringLabels and RetrieveCultureInfo. OnClosingUI
 * passes close requests on to whoever subscribed to ClosingUI. Uninitialize detaches the
 * window-shown and window-hidden handlers that Initialize attached.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Evritra.TVT.Core.Logging;
using Evritra.SimpleTap.AddOns;

namespace Evritra.SimpleTapAddOns.MSOfficeNS
{
    /// <summary>
    /// MS Office plugin.
    /// This class implements IAddOntile 
    /// </summary>
    public class MSOffice : IPluggableTile, IAddOnInit
    {

        #region constants
        //string constants for logging
        private const string uException = "Unhandled exception";
        private const string initialize = "Initialize";
        private const string showUi = "ShowUI";
        /// <summary>
        /// An #AARRGGBB string that UIFill parses with ColorConverter: black that is mostly opaque.
        /// </summary>
        private const string colorPallete = "#E5000000";
        private const string msofficeTile = "MsOffice Tile";
        private static string noCulture = "Unable to retrieve Culture Info";
        #endregion

        #region variables
        //Interface variables
        private IAddOnHost m_host;

        //extended strings dictionary
        private System.Collections.Specialized.StringDictionary m_StringDictionary;
        #endregion

        #region IAddOnTile methods implemented
        /// <summary>
        /// Event Handler that is called by the Container to close the Tile plugin application's UI
        /// </summary>
        public event ClosingUIEventHandler ClosingUI;

        /// <summary>
        /// This method is called by Container of the MS Office Plugin. This will initialize the plugin
        /// and the host events. 
        /// </summary>
        /// <param name="host">reference of incoming MS Office plugin</param>
        /// <param name="stringTable">resource file</param>
        /// <returns></returns>
        public bool Initialize(IAddOnHost host, System.Collections.Specialized.StringDictionary stringTable)
        {
            try
            {
                // The host and the string table are stored before the events are attached. With a
                // null host, attaching throws a NullReferenceException, which is logged, and
                // m_host stays null.
                m_host = host;
                m_StringDictionary = stringTable;
                m_host.MainWindowShown += new EventHandler(OnMainWindowShown);
                m_host.MainWindowHidden += new EventHandler(OnMainWindowHidden);
            }
            catch (Exception e)
            {
                CLog.writeException(uException, initialize, e);
            }

            // True is returned even after a logged exception, so the host treats the tile as
            // initialized either way.
            return true;
        }

        /// <summary>
        /// Uninitialize the Plugin
        /// </summary>
        public void Uninitialize()
        {
            // The guard makes Uninitialize harmless before Initialize, or after an Initialize
            // whose host was null.
            if (m_host != null)
            {
                // A newly made delegate still removes the earlier subscription, because delegate
                // equality compares the target object and the method, not the instance.
                m_host.MainWindowShown -= new EventHandler(OnMainWindowShown);
                m_host.MainWindowHidden -= new EventHandler(OnMainWindowHidden);
            }
        }

        /// <summary>
        /// Tells the Container whether the plugin applies. Always returns true.
        /// </summary>
        public bool IsApplicable
        {
            get { return true; }
        }

        /// <summary>
        /// This UI is needed if the plugin want to own the file extension (e.g. .bgi) or protocol (e.g. bgi://) 
        /// then it should return the UI in TileContent to be embeded in File Explorer, IM, or browser
        /// </summary>
        public object TileContent
        {
            get { return null; }
        }

        /// <summary>
        /// Called by Container if this plugin needs to show a Tiled UI
        /// </summary>
        /// <param name="containerRect">containerRect is the rectangle area of SimpleTap that is available for this plugin</param>
        /// <param name="tileRect">tileRect is the allocated rectangle area of SimpleTap for this plugin.</param>
        /// <returns></returns>
        public System.Windows.Controls.Control ShowUI(System.Windows.Rect containerRect, System.Windows.Rect tileRect)
        {
            MSOfficeTile_UI ui = null;
            try
            {
                // The control gets this tile so it can reach the labels and raise closing requests
                // through it.
                ui = new MSOfficeTile_UI(this);
            }
            catch (Exception e)
            {
                CLog.writeException(uException, showUi, e);
            }
            // Null is returned when the control's constructor throws, after the exception is
            // logged.
            return ui;
        }

        /// <summary>
        /// SimpleTap will ask Container in which Container it will allow user to show its window.
        /// It could be either:
        /// None - the add-on is responsible for its own communication with the host.
        /// Screen - The SimpleTap will show this application covering the entire screen area. 
        /// Middle - The SimpleTap will show this application to fill the middle row ground.  
        /// Bottom - The SimpleTap will show this application that fill up the bottom area.
        /// </summary>
        public Evritra.SimpleTap.AddOns.Container UIContainer
        {
            get { return Container.MiddleBottom; }
        }

        /// <summary>
        /// If Container requests Bottom or Middle, then 
        /// this value specify Which Helper part to show when Helper is available.
        /// </summary>
        public Evritra.SimpleTap.AddOns.Position UIPosition
        {
            get { return Position.NoPreference; }
        }

        /// <summary>
        /// Returns the plugin Fill color.
        /// </summary>
        public Brush UIFill
        {
            get
            {
                // Every read parses the colour and returns a new brush, so no two callers share a
                // brush instance.
                return new SolidColorBrush((Color)new ColorConverter().ConvertFromInvariantString(colorPallete));
            }
        }

        /// <summary>
        /// Returns the plugin Stroke color.
        /// </summary>
        public Brush UIStroke
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the plugin StrokeThickness.
        /// </summary>
        public double UIStrokeThickness
        {
            get { return double.NaN; }
        }

        /// <summary>
        /// Called by Container to adjust the UI size.
        /// For example if container's size is changed, add-in's UI also need to be changed its size accordingly. 
        /// </summary>
        public void AdjustUI(System.Windows.Rect tileRect, System.Windows.Rect tileUIRect)
        {
        }

        /// <summary>
        /// Hide MS Office plugin UI.
        /// </summary>
        public void HideUI()
        {
        } 

        /// <summary>
        /// This method lets plugin to retrieve external string labels
        /// at run time
        /// </summary>
        /// <param name="nodeName"> Name of the node</param>
        /// <returns>string</returns>
        public string RetrieveCultureInfo(string nodeName)
        {
            string cultureLabel = string.Empty;
            try
            {
                // A null dictionary, as before Initialize, throws here; the exception is caught
                // and logged, and the method returns an empty string. An absent key also gives an
                // empty string, and keys match regardless of case.
                if (ExternalStringLabels.Count > 0)
                {
                    if (ExternalStringLabels.ContainsKey(nodeName))
                        cultureLabel = ExternalStringLabels[nodeName].ToString();
                }

            }
            catch (Exception e)
            {
                CLog.writeException(noCulture, msofficeTile, e);
            }
            return cultureLabel;
        }
        #endregion

        #region private methods
        /// <summary>
        /// When Simple Tap main window is to shown, this event will be called
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMainWindowShown(object sender, EventArgs args)
        {

        }

        /// <summary>
        /// When Simple Tap main window is hidden, this event will be called.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMainWindowHidden(object sender, EventArgs args)
        {

        }

        #region Misc Methods

        /// <summary>
        /// This method lets the Plugin handle the events to close the Plugin 
        /// UI when a click in the Simple Tap UI element happens
        /// </summary>
        /// <param name="args">Closing UI Event Arguments</param>
        public void OnClosingUI(ClosingUIEventArgs args)
        {
            // With no subscribers this does nothing. Otherwise ClosingUI is raised with this tile
            // as the sender and the arguments unchanged.
            if (this.ClosingUI != null)
            {
                ClosingUI(this, args);
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Extended Labels Dictionary 
        /// </summary>
        public System.Collections.Specialized.StringDictionary ExternalStringLabels
        {
            // Returns the same dictionary the host passed to Initialize, not a copy, or null
            // before Initialize has run.
            get { return m_StringDictionary; }
        }
    }
}
