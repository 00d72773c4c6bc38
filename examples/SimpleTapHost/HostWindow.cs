/*
 * Example host. The tile launcher is not part of this project; this window does its part for the
 * tiles: it initializes each tile with its string table, shows the applicable ones, opens the
 * control a tile returns from ShowUI, calls HideUI when the tile raises ClosingUI, and
 * uninitializes the tiles it shows on exit. Beside it, it shows the media list control (MediaListWindow).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Evritra.SimpleTap.AddOns;
using Evritra.SimpleTapAddOns.MessageCenterPlus;
using Evritra.SimpleTapAddOns.MSOfficeNS;
using GarroTo.SimpleTapAddons.CylaTo;

namespace SimpleTapHost
{
    /// <summary>
    /// Serves as the IAddOnHost every tile is initialized with, and raises MainWindowShown or
    /// MainWindowHidden whenever the window's visibility changes.
    /// </summary>
    public class HostWindow : Window, IAddOnHost
    {
        private readonly List<IPluggableTile> m_tiles = new List<IPluggableTile>();
        private readonly WrapPanel m_tileBar = new WrapPanel();
        private readonly ContentControl m_uiArea = new ContentControl();
        /// <summary>
        /// This is the tile whose UI is open, or null. Only one UI is open at a time, because
        /// OpenTile closes the previous one first.
        /// </summary>
        private IPluggableTile m_openTile;

        public event EventHandler MainWindowShown;
        public event EventHandler MainWindowHidden;

        [STAThread]
        public static void Main()
        {
            new Application().Run(new HostWindow());
        }

        public HostWindow()
        {
            Title = "SimpleTap example host";
            Width = 900;
            Height = 700;
            DockPanel layout = new DockPanel();
            DockPanel.SetDock(m_tileBar, Dock.Top);
            layout.Children.Add(m_tileBar);
            layout.Children.Add(m_uiArea);
            Content = layout;

            // Each table maps the keys a tile looks up to its texts, and for Message Center Plus
            // also to a registry key path and a value name.
            AddTile(new MSOffice(), "Office", Table(
                "buynow1_label", "Buy the office suite",
                "buynow2_label", "Fast, easy download from the official store",
                "Browser", "The browser could not be started.",
                "BrowserUrl", "http://store.office.example/",
                "word_label", "Word", "powerpoint_label", "PowerPoint", "outlook_label", "Outlook",
                "excel_label", "Excel", "onenote_label", "OneNote", "access_label", "Access",
                "publisher_label", "Publisher"));
            AddTile(new MessageCenterPlus_Impl(), "Messages", Table(
                "ShowingText", "Showing", "Of", "of", "Previous", "Previous", "Next", "Next",
                "Settings", "Settings", "NewMessageHeader", "New messages", "MCPHeader", "Message Center Plus",
                "DismissText", "Dismiss:", "NoMessage", "There are no messages.",
                "DismissBoxItems", "dismissone:This message,dismissall:All messages",
                "HoverNewMessages", "new messages", "HoverTotalMessages", "messages in all",
                "MCPLaunchPath", @"Software\Evritra\MessageCenterPlus", "MCPKey", "InstallDir"));
            // The weather tile gets an empty table.
            AddTile(new DesktopUI(), "Weather", new StringDictionary());

            IsVisibleChanged += (s, e) =>
            {
                EventHandler handler = IsVisible ? MainWindowShown : MainWindowHidden;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            };
            Loaded += (s, e) => new MediaListWindow { Owner = this }.Show();
            // Only the tiles kept by AddTile, the applicable ones, are uninitialized here.
            Closed += (s, e) => m_tiles.ForEach(tile => tile.Uninitialize());
        }

        private static StringDictionary Table(params string[] keysAndTexts)
        {
            StringDictionary table = new StringDictionary();
            // Keys and texts alternate, so Table("a", "A", "b", "B") maps a to A and b to B.
            // StringDictionary stores keys in lower case, so lookups ignore case.
            for (int i = 0; i < keysAndTexts.Length; i += 2)
            {
                table.Add(keysAndTexts[i], keysAndTexts[i + 1]);
            }
            return table;
        }

        private void AddTile(IPluggableTile tile, string name, StringDictionary stringTable)
        {
            // IsApplicable is read only after Initialize has given the tile this host and its
            // strings.
            tile.Initialize(this, stringTable);
            if (!tile.IsApplicable)
            {
                return;
            }
            m_tiles.Add(tile);
            tile.ClosingUI += OnClosingUI;
            // The tile's TileContent, when set, is the button face; otherwise the name is.
            Button button = new Button { Content = tile.TileContent ?? name, Width = 100, Height = 100, Margin = new Thickness(5) };
            button.Click += (s, e) => OpenTile(tile, button);
            m_tileBar.Children.Add(button);
        }

        private void OpenTile(IPluggableTile tile, Button button)
        {
            CloseOpenTile();
            // The button's top-left in window coordinates plus its size gives the tile's
            // rectangle. The first button, with its 5-pixel margin and 100×100 size, gives Rect(5,
            // 5, 100, 100).
            Rect tileRect = new Rect(button.TranslatePoint(new Point(), this), button.RenderSize);
            Control ui = tile.ShowUI(new Rect(RenderSize), tileRect);
            // With no control there is nothing to show, and m_openTile stays null.
            if (ui == null)
            {
                return;
            }
            m_openTile = tile;
            // A Window opens on its own; any other control is framed in the UI area with the
            // tile's fill and stroke.
            Window window = ui as Window;
            if (window != null)
            {
                window.Show();
            }
            else
            {
                m_uiArea.Content = new Border
                {
                    Background = tile.UIFill,
                    BorderBrush = tile.UIStroke,
                    BorderThickness = new Thickness(double.IsNaN(tile.UIStrokeThickness) ? 0 : tile.UIStrokeThickness),
                    Child = ui
                };
            }
        }

        private void CloseOpenTile()
        {
            // m_openTile is cleared before HideUI runs. A ClosingUI that the tile raises from
            // HideUI then no longer matches it and does not close it a second time.
            IPluggableTile tile = m_openTile;
            m_openTile = null;
            m_uiArea.Content = null;
            if (tile != null)
            {
                tile.HideUI();
            }
        }

        private void OnClosingUI(object sender, ClosingUIEventArgs args)
        {
            // ClosingUI from a tile that isn't open is acted on only for CloseMainWindow.
            if (sender == m_openTile)
            {
                CloseOpenTile();
            }
            if (args.CloseMainWindow)
            {
                // The host minimizes rather than closes, so the tiles stay initialized.
                WindowState = WindowState.Minimized;
            }
        }
    }
}
