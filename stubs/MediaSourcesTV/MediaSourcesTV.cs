/*
 * STAND-IN for the TV app's media library (MediaSourcesTV). The TV app is not part of this project;
 * this file holds only the types and members the media list control (005) and its example use.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace MediaSourcesTV
{
    /// <summary>Where an item stands in playback; the list shows a play, playing or paused image by it.</summary>
    public enum PlayingStateType
    {
        Undefined,
        Stopped,
        Playing,
        Paused
    }

    /// <summary>One media item of the list.</summary>
    public class MediaData : INotifyPropertyChanged
    {
        private PlayingStateType m_playingState;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string Genre { get; set; }

        public int Track { get; set; }

        /// <summary>The item's file path.</summary>
        public string File { get; set; }

        /// <summary>The item's position in the cover flow.</summary>
        public int CoverFlowIndex { get; set; }

        public PlayingStateType PlayingState
        {
            get { return m_playingState; }
            set
            {
                m_playingState = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("PlayingState"));
                }
            }
        }
    }

    public class MediaEventArgs : EventArgs
    {
        public MediaData Item { get; set; }
    }

    /// <summary>A list of media items as the TV app drives it.</summary>
    public interface IMediaListView
    {
        event EventHandler<MediaEventArgs> ItemSelected;
        event EventHandler<MediaEventArgs> ItemLaunched;
        event EventHandler<MediaEventArgs> ItemPauseLaunched;
        event EventHandler<MediaEventArgs> ItemButtonLaunched;

        void AddColumnToView(string field, int width);
        void AddPlayButtonColumnToView(int width);
        void AddBuyButtonColumnToView(int width);
        bool StartLoading();
        bool AddItemToView(MediaData value);
        bool EndLoading();
        void SetItemPlayingState(MediaData value, PlayingStateType state);
        bool SetSearch(string value);
        void HideListView();
        void RestoreListView();
        void MaximizeListView();
    }

    /// <summary>A message box that reads right to left where the culture does.</summary>
    public static class MessageBoxRightToLeft
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult result)
        {
            MessageBoxOptions options = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft
                ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading
                : MessageBoxOptions.None;
            return MessageBox.Show(text, caption, button, image, result, options);
        }
    }
}
