/*
 * Example of the media list control (005) as the TV app uses it: a window holding an ItemView with
 * a few columns and items, driven through IMediaListView, whose events it handles.
 */
using System.Windows;
using System.Windows.Controls;
using CoverListViewTV;
using MediaSourcesTV;

namespace SimpleTapHost
{
    /// <summary>
    /// Window that builds its whole UI in code: a toolbar with a search box and three buttons,
    /// docked above an ItemView that is filled with five sample tracks.
    /// </summary>
    public class MediaListWindow : Window
    {
        /// <summary>
        /// Refers to the same object as the local itemView, but typed as the interface, so every
        /// list call below goes through IMediaListView members.
        /// </summary>
        private readonly IMediaListView m_list;

        public MediaListWindow()
        {
            Title = "Media list";
            Width = 800;
            Height = 600;
            // The concrete ItemView is kept as well because it must be added to the DockPanel as a
            // control, while m_list reaches it through the interface.
            ItemView itemView = new ItemView();
            m_list = itemView;
            // The columns are set up before any item is loaded; the three text columns pass names
            // that match MediaData properties.
            m_list.AddPlayButtonColumnToView(24);
            m_list.AddColumnToView("Title", 220);
            m_list.AddColumnToView("Artist", 160);
            m_list.AddColumnToView("Album", 160);
            m_list.AddBuyButtonColumnToView(50);
            // The sample items are added only between StartLoading and EndLoading, as one batch.
            m_list.StartLoading();
            Add("Morning Light", "The Harbour Band", "Coastline", 1);
            Add("Low Tide", "The Harbour Band", "Coastline", 2);
            Add("City Rain", "Nora Vale", "Streets", 1);
            Add("Neon Avenue", "Nora Vale", "Streets", 2);
            Add("Quiet Hours", "Elm Quartet", "Night Music", 1);
            m_list.EndLoading();

            // Selecting an item puts its title in the window title, launch and pause-launch set
            // that item's playing state, and the buy column's button shows a message box captioned
            // with the current window title.
            m_list.ItemSelected += (s, e) => Title = "Media list: " + e.Item.Title;
            m_list.ItemLaunched += (s, e) => m_list.SetItemPlayingState(e.Item, PlayingStateType.Playing);
            m_list.ItemPauseLaunched += (s, e) => m_list.SetItemPlayingState(e.Item, PlayingStateType.Paused);
            m_list.ItemButtonLaunched += (s, e) => MessageBox.Show("Buy " + e.Item.Title, Title);

            TextBox search = new TextBox { Width = 200, Margin = new Thickness(5) };
            // Each text change passes the box's whole current text to SetSearch.
            search.TextChanged += (s, e) => m_list.SetSearch(search.Text);
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal };
            bar.Children.Add(search);
            // Button here is the helper below, which takes the interface method as an Action.
            bar.Children.Add(Button("Hide list", m_list.HideListView));
            bar.Children.Add(Button("Restore list", m_list.RestoreListView));
            bar.Children.Add(Button("Maximize list", m_list.MaximizeListView));
            DockPanel layout = new DockPanel();
            // The bar is docked to the top and itemView is added last, so the DockPanel's default
            // LastChildFill gives the list the rest of the window.
            DockPanel.SetDock(bar, Dock.Top);
            layout.Children.Add(bar);
            layout.Children.Add(itemView);
            Content = layout;
        }

        /// <summary>
        /// The Genre is always Pop, and the file path is built from the artist, album and title;
        /// for example, Add("Low Tide", "The Harbour Band", "Coastline", 2) gives C:\Music\The
        /// Harbour Band\Coastline\Low Tide.mp3.
        /// </summary>
        private void Add(string title, string artist, string album, int track)
        {
            m_list.AddItemToView(new MediaData
            {
                Title = title,
                Artist = artist,
                Album = album,
                Genre = "Pop",
                Track = track,
                File = @"C:\Music\" + artist + @"\" + album + @"\" + title + ".mp3"
            });
        }

        /// <summary>
        /// Returns a button with a margin that calls action on each click; the method has the same
        /// name as the Button type it returns.
        /// </summary>
        private static Button Button(string text, System.Action action)
        {
            Button button = new Button { Content = text, Margin = new Thickness(5) };
            button.Click += (s, e) => action();
            return button;
        }
    }
}
