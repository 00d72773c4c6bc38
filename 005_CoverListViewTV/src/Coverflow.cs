using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MediaSourcesTV;

namespace CoverListViewTV
{
    /// <summary>
    /// The cover-flow panel above the media list: one cover per item of listView, in the list's
    /// sorted and filtered order, the current cover in the centre and the others smaller to its
    /// sides. A click on a cover makes it current and raises selection_changed, a double click
    /// raises selection_doubleclicked, each with the cover's MediaData as sender; Left and Right
    /// move the current cover.
    /// </summary>
    public class Coverflow : Canvas
    {
        private static readonly Duration AnimationDuration = new Duration(TimeSpan.FromMilliseconds(300));

        /// <summary>Side covers are drawn at this scale, and overlap by this share of a cover.</summary>
        private const double SideScale = 0.7;
        private const double SideStep = 0.3;

        private readonly Dictionary<MediaData, Image> m_covers = new Dictionary<MediaData, Image>();

        /// <summary>The items with a visible cover, in the list's order; an item's CoverFlowIndex is its place here.</summary>
        private readonly List<MediaData> m_order = new List<MediaData>();

        private int m_current;
        private bool m_loading;

        /// <summary>The list whose items the covers show.</summary>
        public ListView listView;

        public event EventHandler selection_changed;

        public event EventHandler selection_doubleclicked;

        public Coverflow()
        {
            ClipToBounds = true;
            Focusable = true;
            SizeChanged += (sender, e) => Layout(false);
            KeyDown += OnKeyDown;
        }

        /// <summary>Adds a cover for the item and, unless loading, lays the covers out again.</summary>
        public void addImage(MediaData item)
        {
            Cover(item);
            if (!m_loading)
            {
                updateImageIndexes();
            }
        }

        /// <summary>Takes the item's picture again; updateIndexes also lays the covers out again.</summary>
        public void replaceImage(MediaData item, bool updateIndexes)
        {
            Cover(item).Source = Picture(item);
            if (updateIndexes && !m_loading)
            {
                updateImageIndexes();
            }
        }

        /// <summary>
        /// Puts the covers in listView.Items' order, gives each item its CoverFlowIndex, hides the
        /// covers of items the list no longer shows and centres the list's selected item when shown.
        /// </summary>
        public bool updateImageIndexes()
        {
            if (listView == null)
            {
                return false;
            }
            m_order.Clear();
            foreach (object entry in listView.Items)
            {
                MediaData item = entry as MediaData;
                if (item != null)
                {
                    item.CoverFlowIndex = m_order.Count;
                    m_order.Add(item);
                    Cover(item);
                }
            }
            HashSet<MediaData> shown = new HashSet<MediaData>(m_order);
            foreach (KeyValuePair<MediaData, Image> cover in m_covers)
            {
                cover.Value.Visibility = shown.Contains(cover.Key) ? Visibility.Visible : Visibility.Collapsed;
            }
            MediaData selected = listView.SelectedItem as MediaData;
            m_current = selected != null && shown.Contains(selected) ? selected.CoverFlowIndex
                : Math.Max(0, Math.Min(m_current, m_order.Count - 1));
            Layout(false);
            return true;
        }

        /// <summary>Makes the cover at index current, moving the covers there.</summary>
        public void animateTo(int index)
        {
            if (index >= 0 && index < m_order.Count)
            {
                m_current = index;
                Layout(true);
            }
        }

        /// <summary>Removes every cover.</summary>
        public void ClearViewport()
        {
            foreach (Image cover in m_covers.Values)
            {
                Children.Remove(cover);
            }
            m_covers.Clear();
            m_order.Clear();
            m_current = 0;
        }

        /// <summary>Holds the layout while many items are added.</summary>
        public bool startLoading()
        {
            m_loading = true;
            return true;
        }

        /// <summary>Ends loading and lays the covers out for all that was added.</summary>
        public bool endLoading()
        {
            m_loading = false;
            return updateImageIndexes();
        }

        /// <summary>Left and Right make the previous or next cover current and raise selection_changed.</summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            int index = e.Key == Key.Left ? m_current - 1 : e.Key == Key.Right ? m_current + 1 : -1;
            if (index >= 0 && index < m_order.Count)
            {
                animateTo(index);
                Raise(selection_changed, m_order[index]);
                e.Handled = true;
            }
        }

        private static void Raise(EventHandler handler, MediaData item)
        {
            if (handler != null)
            {
                handler(item, EventArgs.Empty);
            }
        }

        /// <summary>The item's cover, made when it has none yet.</summary>
        private Image Cover(MediaData item)
        {
            Image cover;
            if (!m_covers.TryGetValue(item, out cover))
            {
                TransformGroup transform = new TransformGroup();
                transform.Children.Add(new ScaleTransform());
                transform.Children.Add(new TranslateTransform());
                cover = new Image { Stretch = Stretch.Uniform, Source = Picture(item), RenderTransform = transform };
                cover.MouseLeftButtonDown += (sender, e) => Cover_MouseLeftButtonDown(item, e);
                m_covers.Add(item, cover);
                Children.Add(cover);
            }
            return cover;
        }

        /// <summary>The picture cached under the item's album, else the default picture.</summary>
        private static ImageSource Picture(MediaData item)
        {
            return ItemView.GetImageFromCache(item.Album) as ImageSource ?? ItemView.DefaultImage;
        }

        private void Cover_MouseLeftButtonDown(MediaData item, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Raise(selection_doubleclicked, item);
            }
            else
            {
                animateTo(item.CoverFlowIndex);
                Raise(selection_changed, item);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Places each shown cover by its distance from the current one: the current cover in the
        /// centre at full size, the others smaller and further out, the nearer ones on top.
        /// </summary>
        private void Layout(bool animate)
        {
            double size = ActualHeight * 0.8;
            if (size <= 0)
            {
                return;
            }
            for (int i = 0; i < m_order.Count; i++)
            {
                Image cover = m_covers[m_order[i]];
                int distance = i - m_current;
                cover.Width = size;
                cover.Height = size;
                SetTop(cover, (ActualHeight - size) / 2);
                SetZIndex(cover, -Math.Abs(distance));
                TransformGroup transform = (TransformGroup)cover.RenderTransform;
                ScaleTransform scale = (ScaleTransform)transform.Children[0];
                scale.CenterX = size / 2;
                scale.CenterY = size / 2;
                double factor = distance == 0 ? 1 : SideScale;
                Move(scale, ScaleTransform.ScaleXProperty, factor, animate);
                Move(scale, ScaleTransform.ScaleYProperty, factor, animate);
                Move(transform.Children[1], TranslateTransform.XProperty,
                    (ActualWidth - size) / 2 + distance * size * SideStep + Math.Sign(distance) * size * SideScale / 2, animate);
            }
        }

        private static void Move(Animatable target, DependencyProperty property, double to, bool animate)
        {
            if (animate)
            {
                target.BeginAnimation(property, new DoubleAnimation(to, AnimationDuration));
            }
            else
            {
                target.BeginAnimation(property, null);
                target.SetValue(property, to);
            }
        }
    }
}
