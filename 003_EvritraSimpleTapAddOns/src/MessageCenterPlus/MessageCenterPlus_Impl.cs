/*
 * Provides a pluggable tile for the add-on host that shows a message-count badge and opens a
 * message panel. Initialize checks whether the message center is installed and, if it is, queues
 * creation of the view model and a count refresh on the UI dispatcher. Reading TileContent builds
 * an empty 100x100 grid and queues InitializationTileImage to fill it with the background image,
 * the badge and a tooltip. ShowUI hides the badge and binds a MessageCenterPlusUI to a view model
 * with freshly fetched messages. HideUI and Uninitialize call SaveUserDetails, which saves
 * timestamps, queues a count refresh, shows the badge again and drops the view model. The counts,
 * the string table and the badge grid are static, so every instance in the process shares them.
 */
namespace Evritra.SimpleTapAddOns.MessageCenterPlus
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Evritra.MCP.Core.Engine;
    using Evritra.SimpleTap.AddOns;
    using Evritra.SimpleTapAddOns.MessageCenterPlus.Model;
    using Evritra.SimpleTapAddOns.MessageCenterPlus.ViewModel;
    using Evritra.TVT.Core.Logging;

    public class MessageCenterPlus_Impl : IPluggableTile, IAddOnInit
    {
        /// <summary>The UI container to present the state of this plugin.</summary>
        private static Grid objGrid;
        /// <summary>Indicates whether the message center is installed or not.</summary>
        private bool IsMCPInstalled;
        /// <summary>
        /// Host passed to Initialize, kept so that Uninitialize can remove the window event
        /// handlers.
        /// </summary>
        private IAddOnHost m_host;
        /// <summary>
        /// Null until the queued work from Initialize runs, and again after each SaveUserDetails;
        /// ShowUI and the refresh delegate rebuild it when null.
        /// </summary>
        private MessagecenterplusViewModel m_MCPViewModel;

        /// <summary>
        /// Localized strings from the host, read by RetrieveCultureInfo for the tooltip text.
        /// </summary>
        private static StringDictionary TileInfoCollection;
        /// <summary>
        /// Written only by FillMessageCounts and read when the badge and tooltip text are built;
        /// both values stay 0 until the first refresh.
        /// </summary>
        private static int NoofMessages;
        private static int UnreadMessages;

        #region Custom Tile

        /// <summary>The tile content.</summary>
        private static Grid m_TileContent;

        /// <summary>The no of messages.</summary>
        private TextBlock tbnoOfMessages;
        /// <summary>
        /// Badge grid, replaced on each read of TileContent; ShowUI collapses it and
        /// SaveUserDetails makes it visible again.
        /// </summary>
        private static Grid objInnerGrid;
        /// <summary>
        /// Tooltip text, rewritten by op_Completed after each refresh.
        /// </summary>
        private TextBlock txttooltip;

        #endregion

        public event ClosingUIEventHandler ClosingUI;

        #region Initialization

        /// <summary>The initialize.</summary>
        /// <param name="host">The host.</param>
        /// <param name="stringTable">
        /// The string table.
        /// </param>
        /// <returns>
        /// The initialize.
        /// </returns>
        public bool Initialize(IAddOnHost host, StringDictionary stringTable)
        {
            // The outer try means Initialize returns true even if subscribing to the host events
            // throws.
            try
            {
                TileInfoCollection = stringTable;
                m_host = host;
                try
                {
                    IsMCPInstalled = MessagecenterplusViewModel.IsMessageCenterPlusInstalled();
                    if (IsMCPInstalled)
                    {
                        // BeginInvoke only queues the work, so Initialize returns before the view
                        // model and the counts exist.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (System.Threading.ThreadStart)delegate
                        {
                            CMessageEngine objengine = new CMessageEngine();
                            m_MCPViewModel = new MessagecenterplusViewModel(objengine);
                            FillMessageCounts();
                        });

                    }
                }
                catch (Exception ex)
                {
                    CLog.writeException(ex.Message, "GetAllMessages", ex, 0, null, null);
                }
                m_host.MainWindowShown += this.OnMainWindowShown;
                m_host.MainWindowHidden += this.OnMainWindowHidden;
            }
            catch (Exception exinit)
            {
                CLog.writeException(exinit.Message, "Initialize", exinit, 0, null, null);
            }
            // Returns true whether or not the message center is installed; the host learns that
            // through IsApplicable.
            return true;
        }

        /// <summary>The initialization tile image.</summary>
        public Grid InitializationTileImage()
        {
            // Relies on objInnerGrid and m_TileContent being created by the TileContent getter; if
            // they are null, the exception is logged and m_TileContent is returned as it stands.
            try
            {
                objInnerGrid.Height = 26;
                objInnerGrid.Width = 26;
                objInnerGrid.Margin = new Thickness(60, -10, 5, 0);
                ImageBrush brushTest = new ImageBrush();
                brushTest.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MessageCenterPlus;component/Images/yellowblank.png"));
                objInnerGrid.Background = brushTest;
                objInnerGrid.VerticalAlignment = VerticalAlignment.Top;
                objInnerGrid.HorizontalAlignment = HorizontalAlignment.Right;


                tbnoOfMessages = new TextBlock();
                // Shows the count held at build time, which is 0 if FillMessageCounts has not run
                // yet; op_Completed updates it later.
                tbnoOfMessages.Text = NoofMessages.ToString(System.Globalization.CultureInfo.CurrentCulture);
                tbnoOfMessages.Margin = new Thickness(10, 5, 0, 0);
                tbnoOfMessages.Foreground = new SolidColorBrush(Colors.White);
                tbnoOfMessages.FontWeight = System.Windows.FontWeights.Bold;

                Grid.SetColumn(tbnoOfMessages, 0);
                objInnerGrid.Children.Add(tbnoOfMessages);

                objGrid = new Grid();
                objGrid.Height = 100;
                objGrid.Width = 100;
                ImageBrush brush = new ImageBrush();

                brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MessageCenterPlus;component/Images/MessageCenterPlus.png"));
                objGrid.Background = brush;
                Grid.SetColumn(objInnerGrid, 0);
                objGrid.VerticalAlignment = VerticalAlignment.Top;
                objGrid.HorizontalAlignment = HorizontalAlignment.Right;
                objGrid.Children.Add(objInnerGrid);

                txttooltip = new TextBlock();
                txttooltip.TextWrapping = TextWrapping.Wrap;
                txttooltip.Width = 100;
                // For example, with 3 unread and 10 total messages this gives "3 " plus the
                // HoverNewMessages string, a line break, then "10 " plus the HoverTotalMessages
                // string.
                txttooltip.Text = UnreadMessages.ToString(System.Globalization.CultureInfo.CurrentCulture) + " " + RetrieveCultureInfo("HoverNewMessages") + Environment.NewLine + NoofMessages.ToString(System.Globalization.CultureInfo.CurrentCulture) + " " + RetrieveCultureInfo("HoverTotalMessages");
                objGrid.ToolTip = txttooltip;

                // Fills the same grid that TileContent has already returned, so the host's tile
                // gets its content once this queued call runs.
                m_TileContent.Children.Add(objGrid);
                m_TileContent.Height = 100;
                m_TileContent.Width = 100;
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "InitializationTileImage", ex, 0, null, null);
            }
            return m_TileContent;
        }

        /// <summary>The uninitialize.</summary>
        public void Uninitialize()
        {
            // Saves and refreshes before the handlers are removed.
            SaveUserDetails();
            if (m_host != null)
            {
                m_host.MainWindowShown -= this.OnMainWindowShown;
                m_host.MainWindowHidden -= this.OnMainWindowHidden;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether is applicable.
        /// </summary>
        public bool IsApplicable
        {
            get
            {
                // Stays false before Initialize, when the installation check returns false, and
                // when that check throws.
                if (!IsMCPInstalled)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>Gets the tile content.</summary>
        public object TileContent
        {
            get
            {
                // New grids are made on each read, so ShowUI and SaveUserDetails act on the badge
                // from the most recent read.
                objInnerGrid = new Grid();
                m_TileContent = new Grid();
                m_TileContent.Height = 100;
                m_TileContent.Width = 100;

                // The caller receives an empty grid at first; the queued call adds the image, the
                // badge and the tooltip to that same grid.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (System.Threading.ThreadStart)delegate
                {
                    m_TileContent = InitializationTileImage();
                });

                return m_TileContent;
            }
        }

        #endregion

        /// <summary>The show UI.</summary>
        /// <param name="containerRect">The container rect.</param>
        /// <param name="tileRect">The tile rect.</param>
        public Control ShowUI(Rect containerRect, Rect tileRect)
        {
            MessageCenterPlusUI objMessageCenterPlusUI = null;

            try
            {
                objMessageCenterPlusUI = new MessageCenterPlusUI();
                // If TileContent was never read, objInnerGrid is null: the exception is logged and
                // the control is returned without a DataContext.
                objInnerGrid.Visibility = Visibility.Collapsed;
                // The view model is null after SaveUserDetails, or before Initialize's queued work
                // has run; here it is built with the parameterless constructor instead of the
                // engine one.
                if (m_MCPViewModel == null)
                {
                    m_MCPViewModel = new MessagecenterplusViewModel();
                }

                m_MCPViewModel.FetchMessages();
                objMessageCenterPlusUI.DataContext = m_MCPViewModel;
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "ShowUI", ex, 0, null, null);
            }

            // Null only if constructing the control threw.
            return objMessageCenterPlusUI;
        }

        /// <summary>
        /// Gets the UI container.
        /// </summary>
        public Container UIContainer
        {
            get
            {
                return Container.Canvas;
            }
        }

        /// <summary>
        /// Gets the UI position.
        /// </summary>
        public Position UIPosition
        {
            get
            {
                return Position.BottomCenter;
            }
        }

        /// <summary>
        /// Gets the UI fill.
        /// </summary>
        public Brush UIFill
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the UI stroke.
        /// </summary>
        public Brush UIStroke
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the UI stroke thickness.
        /// </summary>
        public double UIStrokeThickness
        {
            get
            {
                return double.NaN;
            }
        }

        /// <summary>The adjust UI.</summary>
        /// <param name="tileRect">The tile rect.</param>
        /// <param name="tileUIRect">The tile UI rect.</param>
        public void AdjustUI(Rect tileRect, Rect tileUIRect)
        {
        }

        /// <summary>The hide UI.</summary>
        public void HideUI()
        {
            // Closing the panel saves timestamps and refreshes the tile counts.
            SaveUserDetails();
        }

        public void SaveUserDetails()
        {
            try
            {
                // If the view model is already null, for example on a second call with no ShowUI
                // in between, this throws: it is logged, no refresh is queued, the badge is still
                // shown and the field is cleared.
                m_MCPViewModel.SaveTimestamps();

                // If the delegate runs after the field is cleared at the end of this method, the
                // null check builds a fresh view model, so the counts come from a new model.
                DispatcherOperation dispResult = Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (System.Threading.ThreadStart)delegate
                {
                    if (m_MCPViewModel == null)
                    {
                        m_MCPViewModel = new MessagecenterplusViewModel();
                    }
                    FillMessageCounts();
                });
                // op_Completed copies the refreshed static counts into the badge and the tooltip.
                dispResult.Completed += this.op_Completed;
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "GetAllMessages", ex, 0, null, null);
            }
            // The count badge exists only once the tile content has been built.
            if (objInnerGrid != null)
            {
                objInnerGrid.Visibility = Visibility.Visible;
            }
            // Clearing the field makes the next ShowUI or refresh build a new view model.
            m_MCPViewModel = null;
        }

        private void op_Completed(object sender, EventArgs e)
        {
            // tbnoOfMessages and txttooltip are created only by InitializationTileImage, so the
            // tile content must have been built before this runs.
            tbnoOfMessages.Text = "";
            tbnoOfMessages.Text = NoofMessages.ToString(System.Globalization.CultureInfo.CurrentCulture);
            txttooltip.Text = UnreadMessages.ToString(System.Globalization.CultureInfo.CurrentCulture) + " " + RetrieveCultureInfo("HoverNewMessages") + Environment.NewLine + NoofMessages.ToString(System.Globalization.CultureInfo.CurrentCulture) + " " + RetrieveCultureInfo("HoverTotalMessages");
        }

        public void FillMessageCounts()
        {
            // Order matters: OriginalMessages is set first and then passed in, and the counts are
            // read only after GetMessageCenterPlusMessages has processed it; m_MCPViewModel must
            // be non-null, which every caller here ensures first.
            MessagecenterplusMessage objmcpmsg = new MessagecenterplusMessage();
            m_MCPViewModel.OriginalMessages = objmcpmsg.GetMessages();
            m_MCPViewModel.GetMessageCenterPlusMessages(m_MCPViewModel.OriginalMessages);
            NoofMessages = m_MCPViewModel.MessageCount;
            UnreadMessages = m_MCPViewModel.UnReadMessageCount;
        }

        /// <summary>
        /// The same method groups are used in the += and -= calls, so Uninitialize removes exactly
        /// these handlers.
        /// </summary>
        private void OnMainWindowShown(object sender, EventArgs args)
        {
            //do nothing
        }

        private void OnMainWindowHidden(object sender, EventArgs args)
        {
            //do nothing
        }

        /// <summary>The on closing UI.</summary>
        /// <param name="args">The args.</param>
        protected void OnClosingUI(ClosingUIEventArgs args)
        {
            if (this.ClosingUI != null)
            {
                this.ClosingUI(this, args);
            }
        }

        /// <summary>
        /// The retrieve culture info.
        /// </summary>
        /// <param name="nodeName">
        /// The node name.
        /// </param>
        /// <returns>
        /// The retrieve culture info.
        /// </returns>
        public static string RetrieveCultureInfo(string nodeName)
        {
            // Empty is returned when the table is empty, the key is missing, or the lookup throws.
            string retVal = String.Empty;
            try
            {
                // A null table, before Initialize, throws here and the exception is logged;
                // StringDictionary compares keys without regard to case.
                if (TileInfoCollection.Count > 0)
                {
                    if (TileInfoCollection.ContainsKey(nodeName))
                    {
                        // A key stored with a null value makes ToString throw; that is logged and
                        // the empty string is returned.
                        retVal = TileInfoCollection[nodeName].ToString();
                    }
                    else
                    {
                        retVal = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.writeException("Unable to retrieve Culture Info", "Message Center Plus", ex, 0, null, null);
            }

            //result
            return retVal;
        }

    }
}
