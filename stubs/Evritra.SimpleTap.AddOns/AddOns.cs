/*
 * STAND-IN for the tile host's add-on SDK (Evritra.SimpleTap.AddOns). The host program that loads
 * the tiles is not part of this project; this file holds only the types and members the three tiles
 * and the example host use, so that the tiles build and can be hosted by examples/SimpleTapHost.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evritra.SimpleTap.AddOns
{
    /// <summary>Where the host shows a tile's window.</summary>
    public enum Container
    {
        MiddleBottom,
        Canvas,
        SimpleTap
    }

    /// <summary>Which part of the container a tile's window prefers.</summary>
    public enum Position
    {
        NoPreference,
        BottomCenter,
        OverTile
    }

    /// <summary>Arguments of a tile's request to close its window.</summary>
    public class ClosingUIEventArgs : EventArgs
    {
        /// <summary>True when the host's main window should close as well.</summary>
        public bool CloseMainWindow { get; set; }
    }

    public delegate void ClosingUIEventHandler(object sender, ClosingUIEventArgs args);

    /// <summary>The host as a tile sees it.</summary>
    public interface IAddOnHost
    {
        event EventHandler MainWindowShown;
        event EventHandler MainWindowHidden;
    }

    /// <summary>Start and end of an add-on's life in the host.</summary>
    public interface IAddOnInit
    {
        bool Initialize(IAddOnHost host, StringDictionary stringTable);
        void Uninitialize();
    }

    /// <summary>A tile the host shows and whose window it opens.</summary>
    public interface IPluggableTile : IAddOnInit
    {
        event ClosingUIEventHandler ClosingUI;
        bool IsApplicable { get; }
        object TileContent { get; }
        Control ShowUI(Rect containerRect, Rect tileRect);
        void HideUI();
        void AdjustUI(Rect tileRect, Rect tileUIRect);
        Container UIContainer { get; }
        Position UIPosition { get; }
        Brush UIFill { get; }
        Brush UIStroke { get; }
        double UIStrokeThickness { get; }
    }
}
