/*
 * Drives the message center panel: it loads engine messages on the UI dispatcher, filters them
 * into the shown list, pages through them one at a time in a Windows Forms message control hosted
 * in WPF, and records per-user policy changes. OriginalMessages holds every fetched message, while
 * Messages holds only those whose McpUser policy lacks DoNotShowAgain. MsgCounter indexes
 * Messages, and Counter exposes that index one-based for the position text. Viewing a message
 * stamps LastShown and dismissing it sets DoNotShowAgain; both edit the objects in
 * OriginalMessages, which SaveTimestamps passes to SaveMessages. Binding waits until
 * fetchOperation_Completed sets InitializationState, and LaunchSettings starts the path found by
 * IsMessageCenterPlusInstalled.
 */
using Evritra.MCP.Core;

using Evritra.MCP.Core.Message;

using Evritra.MCP.Core.MessageControl;

using Evritra.MCP.Core.Engine;

using Evritra.SimpleTapAddOns.MessageCenterPlus;

using Evritra.SimpleTapAddOns.MessageCenterPlus.Model;

using System.Collections.ObjectModel;

using System.Collections;

using System;

using System.Collections.Generic;

using System.Resources;


using System.Threading;


using System.Windows.Forms.Integration;

using System.Linq;


using System.Windows;

using Evritra.TVT.Core.Logging;

using System.Collections.Concurrent;

using Evritra.SimpleTapAddOns.Commands;

using System.Diagnostics;

using System.IO;

namespace Evritra.SimpleTapAddOns.MessageCenterPlus.ViewModel
{
    public class MessagecenterplusViewModel : BaseViewModel
    {

        #region private members

        /// <summary>
        /// Filtered view of OriginalMessages that keeps only messages whose McpUser policy lacks
        /// DoNotShowAgain. Each GetMessageCenterPlusMessages call rebuilds it as a new collection,
        /// and MsgCounter indexes into it.
        /// </summary>
        private ObservableCollection<CMessage> m_Messages;
        /// <summary>
        /// Every message returned by the fetch, dismissed or not. Policy edits are made on these
        /// objects, so this is the list passed to SaveMessages.
        /// </summary>
        private ArrayList m_OriginalMessages;

        /// <summary>
        /// Typed object for binding, but this class only ever stores a CMessage here; the
        /// navigation and dismiss code casts it back.
        /// </summary>
        private object m_DisplayMessage;

        private Visibility m_NoMessageGridVisible;
        private string m_DismissText;
        private string m_HeaderText;
        private bool m_InitializationState;
        private RelayCommand m_NavigateForward;
        private RelayCommand m_NavigateBack;
        private RelayCommand m_SettingsCommand;
        private int m_UnReadMessageCount;
        private int m_MessageCount;
        private string m_NoMessage;
        /// <summary>
        /// Null until BindToViewer first runs with messages, when it is set to msgViewer; the code
        /// that assigns MyContainer.Child checks it first.
        /// </summary>
        private CMessageControl m_MyControl;
        private string m_SettingsHeading;
        /// <summary>
        /// Zero-based index into Messages of the message on display.
        /// </summary>
        private int m_msgCounter;
        private string m_ShowingText;
        private string m_OfText;
        private string m_Previous;
        private string m_Next;
        private string m_Settings;
        /// <summary>
        /// The single message control created in Initializeviewdata; every bind and navigation
        /// updates its CurrentMessage instead of creating a new control.
        /// </summary>
        private CMessageControl msgViewer;
        private string m_NewMessage;
        private string m_NewMessageHeading;
        /// <summary>
        /// Filled by GetDismissMessages and never cleared, so a second call on the same instance
        /// meets keys that already exist.
        /// </summary>
        private Dictionary<string, string> ComboDismiss;
        /// <summary>
        /// Never reassigned, because the SelectedOption setter acts on the incoming value without
        /// storing it.
        /// </summary>
        private string m_SelectedOption = "dismissdefault";
        private WindowsFormsHost m_MyContainer;
        /// <summary>
        /// Holds the dispatcher operation queued by FetchMessages; it is only assigned, and its
        /// Completed event is not attached.
        /// </summary>
        private System.Windows.Threading.DispatcherOperation fetchOperation;
        /// <summary>
        /// Static cache behind DismissMessageTranslation, shared by all instances and filled on the
        /// first read.
        /// </summary>
        private static Dictionary<string, string> m_DismissMessageTranslation;
        private Visibility m_IsComboVisible;
        // Start the command from the application argument
        private string m_StartApplication = "–startapplication";
        /// <summary>
        /// Static, and set only by IsMessageCenterPlusInstalled once the registry gives a folder.
        /// LaunchSettings uses it as the file to start, so it stays null until that check has run.
        /// </summary>
        static string MCPLaunchPath = null;
        /// <summary>
        /// Starts as "page=basic", but Initializeviewdata overwrites it with "/page=basic" in both
        /// constructors.
        /// </summary>
        private string m_SettingOption = "page=basic";


        #endregion private members

        /// <summary>
        /// The engine goes into a static field of MessagecenterplusMessage, so every
        /// MessagecenterplusMessage later created by FetchMessages or SaveTimestamps shares it. It
        /// is assigned before Initializeviewdata runs. Unlike the parameterless constructor, this
        /// one does not catch an exception thrown during setup.
        /// </summary>
        public MessagecenterplusViewModel(CMessageEngine CMessageEngineObj)
        {
            //Assigning the engine object to get and save the messages.
            MessagecenterplusMessage.m_engine = CMessageEngineObj;
            Initializeviewdata();
        }



        #region Constructor

        /// <summary>
        /// Loads every label from culture resources and creates the message control and forms host.
        /// Both grids start collapsed, so nothing shows until BindToViewer picks one of them.
        /// </summary>
        private void Initializeviewdata()
        {
            ShowingText = MessageCenterPlus_Impl.RetrieveCultureInfo("ShowingText");
            OfText = MessageCenterPlus_Impl.RetrieveCultureInfo("Of");
            Previous = MessageCenterPlus_Impl.RetrieveCultureInfo("Previous");
            Next = MessageCenterPlus_Impl.RetrieveCultureInfo("Next");
            Settings = MessageCenterPlus_Impl.RetrieveCultureInfo("Settings");

            MainGridVisible = Visibility.Collapsed;
            NoMessageGridVisible = Visibility.Collapsed;
            NewMessageHeading = MessageCenterPlus_Impl.RetrieveCultureInfo("NewMessageHeader");
            HeaderText = MessageCenterPlus_Impl.RetrieveCultureInfo("MCPHeader");
            DismissText = MessageCenterPlus_Impl.RetrieveCultureInfo("DismissText");
            msgViewer = CMessageEngine.CreateMessageControl();
            m_MyContainer = new WindowsFormsHost();
            ComboDismiss = new Dictionary<string, string>();
            /// Parameter to start configuration control application in basic mode
            SettingsOption = "/page=basic";
        }

        /// <summary>
        /// Instantiates a new instance of Messagecenterplus class
        /// </summary>
        public MessagecenterplusViewModel()
        {
            try
            {
                // Exceptions are logged and swallowed, so the instance can exist with only part of
                // its labels or controls set; DismissMessageTranslation builds its instance
                // through this constructor.
                Initializeviewdata();
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "MCPViewModel", ex);
            }
        }

        #endregion

        #region Public Properties


        /// <summary>
        /// Prviousoly navigated message.
        /// </summary>
        public RelayCommand NavigateBack
        {
            get
            {
                // Created on first read and cached, so every binding reuses the same command
                // instance.
                if (m_NavigateBack == null)
                {
                    this.m_NavigateBack = new RelayCommand(param => this.NavigatePrevious());
                }

                return m_NavigateBack;

            }
        }

        /// <summary>
        /// Navigates to previously shown message.
        /// </summary>
        private void NavigatePrevious()
        {
            try
            {
                // At index 0 nothing happens; this lower bound keeps Messages[MsgCounter] in
                // range.
                if (MsgCounter > 0)
                {
                    MsgCounter = MsgCounter - 1;
                    DisplayMessage = Messages[MsgCounter];
                    msgViewer.CurrentMessage =
                        (CMessage)DisplayMessage;

                    // The dismiss combo is hidden for messages flagged HideDoNotShow and shown for
                    // all others.
                    if (((CMessage)DisplayMessage).HideDoNotShow)
                    {
                        IsComboVisible = Visibility.Collapsed;
                    }
                    else
                    {
                        IsComboVisible = Visibility.Visible;
                    }
                    // Stamps LastShown on the newly shown message, so the next rebuild no longer
                    // counts it as unread.
                    ModifyTimeStamps();
                    // Assigns MsgCounter to itself; what matters is the "Counter" change
                    // notification, which refreshes the one-based position in the view.
                    Counter = MsgCounter;
                }
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "NavigatePrevious", ex);
            }
        }

        /// <summary>
        /// Navigation Of Error/Alert messages.
        /// </summary>
        public RelayCommand NavigateForward
        {
            get
            {
                if (m_NavigateForward == null)
                {
                    m_NavigateForward = new RelayCommand(param => this.NavigateMessageForward());
                }

                return m_NavigateForward;
            }
        }

        /// <summary>
        ///Navigates to next errors/message on the list.
        /// </summary>
        private void NavigateMessageForward()
        {
            try
            {
                // The upper bound is MessageCount - 1, so forward navigation does nothing on the
                // last message or when there are no messages (MessageCount 0).
                if (MsgCounter < MessageCount - 1)
                {
                    MsgCounter = MsgCounter + 1;
                    DisplayMessage = Messages[MsgCounter];
                    msgViewer.CurrentMessage =
                       (CMessage)DisplayMessage;

                    if (((CMessage)DisplayMessage).HideDoNotShow)
                    {
                        IsComboVisible = Visibility.Collapsed;
                    }
                    else
                    {
                        IsComboVisible = Visibility.Visible;
                    }
                    ModifyTimeStamps();
                    Counter = MsgCounter;
                }
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "NavigateMessageForward", ex);
            }
        }

        /// <summary>
        /// Saves the Time stamp in mcp registry, so that the previously viewed Messages are managed.
        /// Ex:Pre Navigation, error, Normal.
        /// </summary>
        private void ModifyTimeStamps()
        {
            try
            {
                // Walks the full list rather than Messages, matches the displayed message with ==,
                // and writes the changed policy back through AddPolicy. Nothing is saved until
                // SaveTimestamps runs.
                foreach (CMessage line in OriginalMessages)
                {
                    if (line == (CMessage)DisplayMessage)
                    {
                        CMessagePolicy policy = line.GetPolicy(CMessage.McpUser);
                        // Local time. GetMessageCenterPlusMessages treats any LastShown value as
                        // read.
                        policy.LastShown = System.DateTime.Now;
                        line.AddPolicy(policy);
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "ModifyTimeStamps", ex);
            }
        }

        /// <summary>
        /// Post user selection for dismiss current message.
        /// </summary>
        private void DismissCurrentMessage()
        {
            try
            {
                // With no fetched messages, the dismiss choice is ignored.
                if (OriginalMessages != null && OriginalMessages.Count > 0)
                {
                    foreach (CMessage line in OriginalMessages)
                    {

                        if (line == (CMessage)DisplayMessage)
                        {
                            CMessagePolicy policy = line.GetPolicy(CMessage.McpUser);
                            policy.DoNotShowAgain = true;
                            line.AddPolicy(policy);
                            line.HideDoNotShow = true;
                            // Advances the index to the next message and wraps to 0 from the last;
                            // the rebuild below then subtracts one from any nonzero index. Example
                            // with A, B, C and B showing at 1: the index becomes 2, B is filtered
                            // out leaving A and C, the rebuild sets the index to 1, and C is
                            // shown. If C is showing at 2, the index wraps to 0, the rebuild keeps
                            // it, and A is shown.
                            if (MsgCounter < MessageCount - 1)
                            {
                                MsgCounter = MsgCounter + 1;
                            }
                            else if (MsgCounter == MessageCount - 1)
                            {
                                MsgCounter = 0;
                            }
                            // Rebuilds Messages without the dismissed message and, once
                            // InitializationState is true, rebinds the viewer at the adjusted
                            // index.
                            GetMessageCenterPlusMessages(OriginalMessages);
                            if (MyControl != null)
                            {
                                // Hosts the control again after the rebind, so the container takes
                                // the size BindToViewer gave it.
                                MyContainer.Child = MyControl;
                            }
                            MyContainer.Height = MyControl.Height;
                            MyContainer.Width = MyControl.Width;
                            // Only the first matching message is dismissed.
                            break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "DismissCurrentMessages", ex);
            }
        }

        /// <summary>
        /// Post user selection for dismiss all messages.
        /// </summary>
        private void DismissAllMessages()
        {
            try
            {
                foreach (CMessage line in OriginalMessages)
                {
                    // Messages already flagged HideDoNotShow keep their policy unchanged, so they
                    // remain in Messages after the rebuild below.
                    if (!line.HideDoNotShow)
                    {
                        CMessagePolicy policy = line.GetPolicy(CMessage.McpUser);
                        policy.DoNotShowAgain = true;
                        line.AddPolicy(policy);
                    }
                }

                // The rebuild keeps only the messages skipped above. If none were skipped,
                // MessageCount becomes 0 and, once initialized, BindToViewer shows the no-message
                // grid.
                GetMessageCenterPlusMessages(OriginalMessages);
                if (MyControl != null)
                {
                    MyContainer.Child = MyControl;
                }
                MyContainer.Height = MyControl.Height;
                MyContainer.Width = MyControl.Width;
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "DismissAllMessages", ex);
            }
        }

        /// <summary>
        /// To Engage Messages in mcp 
        /// </summary>
        public ObservableCollection<CMessage> Messages
        {
            get
            {
                return m_Messages;
            }
            set
            {
                m_Messages = value;
            }
        }

        /// <summary>
        /// Save the original messages to save the timestamp.
        /// </summary>
        public ArrayList OriginalMessages
        {
            get { return m_OriginalMessages; }
            set { m_OriginalMessages = value; }
        }

        /// <summary>
        /// UnReadMessage Count
        /// </summary>
        public int UnReadMessageCount
        {
            get
            {
                return m_UnReadMessageCount;
            }
            set
            {
                m_UnReadMessageCount = value;
                OnPropertyChanged("UnReadMessageCount");
            }
        }

        /// <summary>
        /// Message Count
        /// </summary>
        public int MessageCount
        {
            get
            {
                return m_MessageCount;
            }
            set
            {
                m_MessageCount = value;
                OnPropertyChanged("MessageCount");
            }
        }

        /// <summary>
        /// The message display on the viewer.For Instance.No Message.
        /// </summary>
        public string NoMessage
        {
            get { return m_NoMessage; }
            set
            {
                // Ignores the incoming value and reloads the "NoMessage" culture string on every
                // set, then notifies the view.
                m_NoMessage = MessageCenterPlus_Impl.RetrieveCultureInfo("NoMessage");
                OnPropertyChanged("NoMessage");
            }
        }

        /// <summary>
        /// Messages to be displayed on the viewer.
        /// </summary>
        public object DisplayMessage
        {
            get
            {
                return m_DisplayMessage;
            }

            set
            {
                m_DisplayMessage = value;
                OnPropertyChanged("DisplayMessage");
            }
        }

        /// <summary>
        /// Settings Heading--
        /// </summary>
        public string SettingsHeading
        {
            get { return m_SettingsHeading; }
            set
            {
                m_SettingsHeading = value;
                OnPropertyChanged("SettingsHeading");
            }
        }

        /// <summary>
        /// For Command binding for the combo box selection.
        /// </summary>
        public string SelectedOption
        {
            get
            {
                return m_SelectedOption;
            }
            set
            {
                try
                {
                    // Only "dismissone" and "dismissall" trigger an action; any other value just
                    // raises the notification.
                    if (value == "dismissone")
                        DismissCurrentMessage();
                    if (value == "dismissall")
                        DismissAllMessages();
                    // The value is never stored, so reads after a choice still return
                    // "dismissdefault".
                    OnPropertyChanged("SelectedOption");
                }
                catch (Exception ex)
                {
                    CLog.writeException(ex.Message, "SelectedOption", ex);
                }
            }
        }

        /// <summary>
        /// To Display Dismiss window box messages.
        /// </summary>
        public static Dictionary<string, string> DismissMessageTranslation
        {
            get
            {
                // One view model, with its forms host and message control, serves every read.
                if (m_DismissMessageTranslation == null)
                {
                    var dismissViewModel = new MessagecenterplusViewModel();
                    // Whatever GetDismissMessages returns, even an empty dictionary, is cached and
                    // never rebuilt.
                    m_DismissMessageTranslation = dismissViewModel.GetDismissMessages();
                }
                return m_DismissMessageTranslation;
            }
        }

        /// <summary>
        /// BackGround worker fetch messages.
        /// </summary>
        public void FetchMessages()
        {
            try
            {
                // The started thread only queues work on the application dispatcher at Send
                // priority. Fetching, filtering and binding all run on the UI thread, where they
                // can touch the WPF and forms objects.
                System.Threading.ThreadStart job = () =>
                    {
                        fetchOperation = System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
                        {
                            MessagecenterplusMessage messages = new MessagecenterplusMessage();
                            // OriginalMessages is replaced before filtering, so later policy edits
                            // and saves work on this fetch.
                            OriginalMessages = messages.GetMessages();
                            // On the first fetch InitializationState is still false, so this call
                            // only builds Messages and the counts, and binding waits for
                            // fetchOperation_Completed. On later fetches it binds here and again
                            // in fetchOperation_Completed.
                            GetMessageCenterPlusMessages(OriginalMessages);
                            // Called here rather than from the operation's Completed event, which
                            // this thread could attach only after the operation had already run.
                            fetchOperation_Completed(this, EventArgs.Empty);
                        }));
                    };
                Thread thread = new Thread(job);
                // The surrounding try only covers creating and starting the thread; the queued
                // delegate runs later on the dispatcher, outside it.
                thread.Start();
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "FetchMessages", ex);
            }
        }
        /// <summary>
        /// Runs on the UI thread at the end of the dispatcher operation, once the messages are in.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">threading args</param>
        private void fetchOperation_Completed(object sender, EventArgs e)
        {
            try
            {
                // Binds at the current MsgCounter and resets it to 0 if it lies past the end of
                // the new list.
                BindToViewer();
                // MyControl stays null when there were no messages to bind, so the container keeps
                // its previous child and size.
                if (MyControl != null)
                {
                    MyContainer.Child = MyControl;
                    MyContainer.Height = MyControl.Height;
                    MyContainer.Width = MyControl.Width;
                }
                //These are  actually indicating that, the engagement manager fetch the engaged messages
                // then the messagecenterplus project loaded the viewer with the messages.
                InitializationState = true;
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "worker_RunWorkerCompleted", ex);
            }
        }


        /// <summary>
        /// Back ground worker to fetch messeages.
        /// </summary>
        /// <param name="originalMessages">Message list</param>
        public void GetMessageCenterPlusMessages(ArrayList originalMessages)
        {
            try
            {
                // Replacing Messages raises no change notification; the viewer is updated through
                // msgViewer in BindToViewer instead.
                Messages = new ObservableCollection<CMessage>();
                UnReadMessageCount = 0;
                foreach (CMessage mcpMessage in originalMessages)
                {
                    CMessagePolicy policy = mcpMessage.GetPolicy(CMessage.McpUser);
                    // Dismissed messages are left out of Messages but stay in originalMessages.
                    if (!policy.DoNotShowAgain)
                    {
                        //UnreadMessageCount is checking for the NEW messages.It checks the LastShown property in mcp registry. Please donot
                        //mistaken with checking for parameters from mcp registry.
                        if (!policy.LastShown.HasValue)
                        {
                            UnReadMessageCount = UnReadMessageCount + 1;
                        }
                        Messages.Add(mcpMessage);
                    }
                }
                // MessageCount counts shown messages only, so it bounds both navigation and the
                // position text.
                MessageCount = Messages.Count;
                // A nonzero index moves back one through the Counter setter, which writes
                // MsgCounter directly: index 2 becomes 1, while index 0 stays 0. When
                // DismissCurrentMessage has advanced the index first, this step leaves it on the
                // message that followed the dismissed one.
                if (MsgCounter == 0)
                {
                    Counter = MsgCounter;
                }
                else
                {
                    Counter = MsgCounter - 1;
                }
                // Nothing is bound here before the first completed fetch.
                if (InitializationState)
                {
                    BindToViewer();
                }
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "GetMCPMessages", ex);
            }
        }

        /// <summary>
        /// Returns the messages control.
        /// </summary>
        public CMessageControl MyControl
        {
            get { return m_MyControl; }
            set
            {
                m_MyControl = value;
                OnPropertyChanged("MyControl");
            }
        }

        /// <summary>
        ///Save the post user Instruction.
        /// </summary>
        public void SaveTimestamps()
        {
            try
            {
                // Passes the full list, dismissed messages included, so both LastShown and
                // DoNotShowAgain edits reach SaveMessages.
                MessagecenterplusMessage messages = new MessagecenterplusMessage();
                messages.SaveMessages(OriginalMessages);
                messages = null;

            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "SaveTimeStamps", ex);
            }
        }

        /// <summary>
        /// Method that binds the messages to the messagecontrol.
        /// </summary>
        public void BindToViewer()
        {
            try
            {
                // With at least one message the message grid and control are shown; otherwise the
                // no-message grid is shown.
                if (MessageCount > 0)
                {
                    // Keeps the index in range after the list shrinks; for example, index 3 with 2
                    // messages goes to 0.
                    if (MsgCounter >= MessageCount)
                        MsgCounter = 0;
                    float fontPoints;
                    DisplayMessage = Messages[MsgCounter];
                    msgViewer.CurrentMessage =
                        (CMessage)DisplayMessage;
                    // Binding counts as viewing, so the shown message also gets its LastShown
                    // stamp here.
                    ModifyTimeStamps();
                    if (((CMessage)DisplayMessage).HideDoNotShow)
                        IsComboVisible = Visibility.Collapsed;
                    else
                        IsComboVisible = Visibility.Visible;
                    // The primary screen width, in WPF device-independent units, picks one of two
                    // fixed layouts. Widths above 1400 get the larger control, grid and font.
                    double resolutionScreen = SystemParameters.PrimaryScreenWidth;
                    if (resolutionScreen > 1400)
                    {
                        fontPoints = 11;
                        msgViewer.Size = new System.Drawing.Size(510, 355);
                        GridHeight = 505;
                        GridWidth = 530;
                        GridVisibility = Visibility.Visible;
                        MainGridVisible = Visibility.Visible;
                    }                                        
                    else
                    {
                        fontPoints = 9;
                        msgViewer.Size = new System.Drawing.Size(383, 272);
                        GridHeight = 420;
                        GridWidth = 403;
                        GridVisibility = Visibility.Visible;
                        MainGridVisible = Visibility.Visible;
                    }
                    // Converts points to pixels at 4/3 pixels per point (96 per inch over 72 per
                    // inch): 11 points gives about 14.67 pixels, and 9 points gives 12.
                    msgViewer.Font = new System.Drawing.Font("Verdana", (fontPoints * 4f / 3f), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
                    // Set after sizing, so the container reads the final size from MyControl.
                    MyControl = msgViewer;
                   
                }
                else
                {
                    MainGridVisible = Visibility.Collapsed;
                    NoMessageGridVisible = Visibility.Visible;
                    GridHeight = 400;
                    GridWidth = 400;
                    GridVisibility = Visibility.Collapsed;
                    // Goes through the NoMessage setter, which loads the same string again by
                    // itself.
                    NoMessage = MessageCenterPlus_Impl.RetrieveCultureInfo("NoMessage");
                }
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "BindToViewer", ex);
            }
        }

        /// <summary>
        /// Keeps Track of the Message counting order.
        /// </summary>
        public int MsgCounter
        {
            get
            {
                return m_msgCounter;
            }
            // No bounds check. Callers keep the value within Messages, and BindToViewer resets it
            // to 0 when it lies past the end.
            set
            {
                m_msgCounter = value;
                OnPropertyChanged("MsgCounter");
            }
        }

        /// <summary>
        /// Handles the <c>MsgCounter</c> property for persisting the order of the messages counter i.e ../..shown.
        /// </summary>
        public int Counter
        {
            get
            {
                // Reads one-based for display: index 0 of 3 messages reads 1, and with no messages
                // it reads 0. The setter takes a zero-based value and writes MsgCounter directly,
                // so a read right after a write returns one more than the value written.
                if (MessageCount == 0)
                    return 0;
                else
                    return MsgCounter + 1;
            }
            set
            {
                MsgCounter = value;
                OnPropertyChanged("Counter");
            }
        }

        /// <summary>
        /// Title string.
        /// </summary>
        public string HeaderText
        {
            get { return m_HeaderText; }
            set
            {
                m_HeaderText = value;
                OnPropertyChanged("HeaderText");
            }
        }

        /// <summary>
        /// For displying the combo datasource.
        /// </summary>
        public string DismissText
        {
            get { return m_DismissText; }
            set
            {
                m_DismissText = value;
                OnPropertyChanged("DismissText");
            }
        }

        /// <summary>
        /// For displying the combo datasource.
        /// </summary>
        public string NewMessageHeading
        {
            get { return m_NewMessageHeading; }
            set
            {
                m_NewMessageHeading = value;
                OnPropertyChanged("NewMessageHeading");
            }
        }



        /// <summary>
        /// Per Binds message
        /// </summary>
        public bool InitializationState
        {
            // Raises no change notification. It only decides whether GetMessageCenterPlusMessages
            // binds the viewer itself.
            get { return m_InitializationState; }
            set { m_InitializationState = value; }
        }

        /// <summary>
        /// For displying the Showing text details above the messages control.
        /// </summary>
        public string ShowingText
        {
            get { return m_ShowingText; }
            set
            {
                m_ShowingText = value;
                OnPropertyChanged("ShowingText");
            }
        }

        /// <summary>
        /// For displying the Of text details above the messages control.
        /// </summary>
        public string OfText
        {
            get { return m_OfText; }
            set
            {
                m_OfText = value;
                OnPropertyChanged("OfText");
            }
        }

        /// <summary>
        /// For displying the navigation button-Previous.
        /// </summary>
        public string Previous
        {
            get { return m_Previous; }
            set
            {
                m_Previous = value;
                OnPropertyChanged("Previous");
            }
        }

        /// <summary>
        /// For displying the navigation button-Next.
        /// </summary>
        public string Next
        {
            get { return m_Next; }
            set
            {
                m_Next = value;
                OnPropertyChanged("Next");
            }
        }

        /// <summary>
        /// For displying the Settings button.
        /// </summary>
        public string Settings
        {
            get { return m_Settings; }
            set
            {
                m_Settings = value;
                OnPropertyChanged("Settings");
            }
        }

        /// <summary>
        /// For Display Panel Title XAML
        /// </summary>
        public string NewMessage
        {
            get { return m_NewMessage; }
            set
            {
                m_NewMessage = value;
                OnPropertyChanged("NewMessage");
            }
        }

        /// <summary>
        /// Container game for holding the custom control instance of messages.
        /// </summary>
        public WindowsFormsHost MyContainer
        {
            // Created once in Initializeviewdata; after the first bind with messages, its Child is
            // the message control.
            get { return m_MyContainer; }
            set
            {
                m_MyContainer = value;
                OnPropertyChanged("MyContainer");
            }
        }

        /// <summary>
        /// Fetches Dismissbox items from AddInsResource.
        /// </summary>
        /// <returns>Dismiss Box translation</returns>
        public Dictionary<string, string> GetDismissMessages()
        {
            // The resource holds comma-separated key:text pairs, each split on ':' and trimmed;
            // "a:First, b:Second" maps "a" to "First" and "b" to "Second". The resource is read
            // outside the try, so any exception from that read reaches the caller.
            string[] split = MessageCenterPlus_Impl.RetrieveCultureInfo("DismissBoxItems").Split(',');
            try
            {
                foreach (string s in split)
                {
                    string[] pair = s.Split(':');
                    // A duplicate key or an item without ':' throws, and the catch logs it; the
                    // dictionary comes back holding the pairs added before that item. For an item
                    // with more than one ':', the text is only the part between the first and
                    // second colon.
                    ComboDismiss.Add(pair[0].Trim(), pair[1].Trim());
                }
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "GetDismissMessages", ex);
            }
            return ComboDismiss;
        }


        /// <summary>
        /// Starts collapsed; BindToViewer makes it visible only when there are messages.
        /// </summary>
        private Visibility m_MainGridVisible = Visibility.Collapsed;

        public Visibility MainGridVisible
        {
            get { return m_MainGridVisible; }
            set 
            { 
                m_MainGridVisible = value;
                OnPropertyChanged("MainGridVisible");
            }
        }

        public Visibility NoMessageGridVisible
        {
            get { return m_NoMessageGridVisible; }
            set 
            { 
                m_NoMessageGridVisible = value;
                OnPropertyChanged("NoMessageGridVisible");
            }
        }

        /// <summary>
        /// The 400 by 400 default matches the size set for the no-message layout.
        /// </summary>
        private double m_GridHeight = 400;

        public double GridHeight
        {
            get { return m_GridHeight; }
            set { m_GridHeight = value;
            OnPropertyChanged("GridHeight");
            }
        }

        private double m_GridWidth = 400;

        public double GridWidth
        {
            get { return m_GridWidth; }
            set { m_GridWidth = value;
            OnPropertyChanged("GridWidth");
            }
        }

        private Visibility m_GridVisibility = Visibility.Collapsed;

        public Visibility GridVisibility
        {
            get 
            {

                return m_GridVisibility; 
            }
            set 
            { 
                m_GridVisibility = value;
                OnPropertyChanged("GridVisibility");
            }
        }

         /// <summary>
         /// Static, so it can run before any view model exists. Besides returning the result, it
         /// sets MCPLaunchPath, which LaunchSettings depends on.
         /// </summary>
         public static bool IsMessageCenterPlusInstalled()
        {
            bool bIsMCPInstalled = false;
            try
            {
                RegistryInfo regInfo = new RegistryInfo();
                // The registry path and value names come from culture resources rather than
                // literals.
                string launchPath = regInfo.GetLaunchPath(MessageCenterPlus_Impl.RetrieveCultureInfo("MCPLaunchPath"), MessageCenterPlus_Impl.RetrieveCultureInfo("MCPKey"));
                
                if (!string.IsNullOrEmpty(launchPath))
                {
                    // Appends the fixed executable name to the folder read from the registry.
                    // MCPLaunchPath is set even when that file turns out to be missing, but the
                    // method returns true only when the file exists.
                    MCPLaunchPath = launchPath + "\\" + "MCPConfig.exe";

                    if (MCPLaunchPath != null)
                    {
                        if (File.Exists(MCPLaunchPath))
                        {
                            bIsMCPInstalled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.writeException("Unable to check if SBA is installed", "IsSBAInstalled", ex);
            }
            return bIsMCPInstalled;
        }  
        
        /// <summary>
        /// Command that opens the configuration application.
        /// </summary>
        public RelayCommand SettingsCommand
        {
            get
            {                
                if (m_SettingsCommand == null)
                {
                    // The command parameter is cast to string, so a binding must pass a string or
                    // null; that value becomes the page argument.
                    this.m_SettingsCommand = new RelayCommand(parameter => this.LaunchSettings((string)parameter));
                }
                return m_SettingsCommand;
            }

        }
        /// <summary>
        /// Launches the configuration application with the given settings page.
        /// </summary>
        public void LaunchSettings(string parameter)
        {
            // There is no try block here, so a failure to start, including an unset MCPLaunchPath,
            // surfaces to the command's caller.
            bool isStarted = false;

            Process process = new Process();
            process.StartInfo.UseShellExecute = true; //runas no longer works when set to false

            process.StartInfo.FileName = MCPLaunchPath;
            // The start switch and the parameter are joined by one space; with "/page=basic" the
            // argument string ends in " /page=basic".
            process.StartInfo.Arguments = m_StartApplication + " " + parameter;
            isStarted = process.Start();
            if (isStarted)
            {
                // Close and Dispose release only this Process object's resources; the started
                // application keeps running.
                process.Close();
                process.Dispose();
            }
        }

        public Visibility IsComboVisible
        {
            get
            {
                return m_IsComboVisible;
            }
            set
            {
                // Set from HideDoNotShow on each navigation and bind, so the combo follows the
                // message on display.
                m_IsComboVisible = value;
                OnPropertyChanged("IsComboVisible");
            }
        }

        /// <summary>
        /// Property through which setting view is switched when settings button is clicked 
        /// </summary>
        public string SettingsOption
        {
            get
            { 
                return m_SettingOption;
            }
            set
            {
                m_SettingOption = value;
                OnPropertyChanged("SettingsOption");
            }
        }


        #endregion Public Properties
   }
}
