/*
 * Log messages arrive over TCP as zero-terminated byte frames, are decoded into LogMessage objects
 * and placed on a queue. A background thread takes them off the queue and hands each one to the UI
 * thread, which adds it to a "General" tab and to a tab for its logger name. Tabs are created on
 * first use and kept in logPages, keyed by logger. A second tab control can be opened for
 * side-by-side comparison. In that mode, scrolling, selection and row removal are mirrored between
 * the two selected pages, and empty rows are inserted so both pages line up by time.
 * ConnectToLogger only records the target; a timer makes the connection, and the write thread
 * starts once the socket reports it is connected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alraro.Common;
using Alraro.Logger.Factory;
using Alraro.Logger.Forms.Data;
using Alraro.Logger.Forms.Search;

namespace Alraro.Logger.Forms
{
    public partial class LogControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Set by ConnectToLogger and cleared by Disconnect. timerConnect_Tick tries to connect
        /// only while this is true.
        /// </summary>
        private bool doConnect;
        private string ipAddres;
        private int port;
        private AsyncTcpSocket tcpSocket;
        /// <summary>
        /// Holds the bytes of the frame still being received, which may span several ReceivedData
        /// calls. Every access to it is made under lock.
        /// </summary>
        private List<byte> recvList = new List<byte>();
        /// <summary>
        /// Passes messages from EnqueueMessage to the Write thread. Disconnect and Dispose push
        /// LogMessage.ExitMessage after setting exit; Write skips that item and then rechecks exit.
        /// </summary>
        private SyncQueue<LogMessage> string_queue = new SyncQueue<LogMessage>();
        /// <summary>
        /// One page per logger name plus the "General" page. GetLogTabPage is the only method that
        /// adds to it.
        /// </summary>
        private Dictionary<string, LogTabPage> logPages = new Dictionary<string, LogTabPage>();
        /// <summary>
        /// Copied onto each page that GetLogTabPage creates.
        /// </summary>
        private int maxLogMessages = 500;
        private int repaintTime = 100;
        /// <summary>
        /// Assigned by StartWrite and set back to null by Write when its loop ends, so that
        /// StartWrite can start a new thread later.
        /// </summary>
        private System.Threading.Thread writeThread;
        /// <summary>
        /// Stop flag for the Write loop. Disconnect and Dispose set it; ConnectToLogger and Clear
        /// reset it.
        /// </summary>
        private bool exit;
        private bool showExtras = true;
        private Timer visibleCheck = new Timer();

        /// <summary>
        /// Static, so every LogControl shares one search window. button_Search_Click points it at
        /// whichever control opened it last.
        /// </summary>
        private static SearchForm searchForm;

        /// <summary>
        /// Runs every 2000 ms. While the control is hidden, it clears the row selection on every
        /// page.
        /// </summary>
        private void visibleCheck_Tick(object sender, EventArgs e)
        {
            if (!Visible)
                foreach (LogTabPage logPage in logPages.Values)
                    logPage.ClearSelection();
        }

        #endregion

        #region Editor Properties

        /// <summary>
        /// Max. anzeigbare Logs
        /// </summary>
        public int MaxLogMessages
        {
            get
            {
                return maxLogMessages;
            }
            set
            {
                // Pages that already exist are updated here; pages created later get the value in
                // GetLogTabPage.
                maxLogMessages = value;
                foreach (LogTabPage logPage in logPages.Values)
                    logPage.MaxLogMessages = value;
            }
        }

        /// <summary>
        /// Repaint Zeit
        /// </summary>
        public int RepaintTime
        {
            get
            {
                return repaintTime;
            }
            set
            {
                // Only pages that exist at this moment receive the new value.
                repaintTime = value;
                foreach (LogTabPage logPage in logPages.Values)
                    logPage.RepaintTime = value;
            }
        }


        /// <summary>
        /// CompareMode
        /// </summary>
        public bool CompareMode
        {
            get
            {
                // Compare mode means the second panel, which holds tabControl_Compare, is shown.
                return !splitContainer1.Panel2Collapsed;
            }
        }

        /// <summary>
        /// Copied into IsParser on each new page created by GetLogTabPage.
        /// </summary>
        [DefaultValue(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsParserControl { get; set; }

        /// <summary>
        /// Logger Bar anzeigen
        /// </summary>
        [DefaultValue(true)]
        public bool ShowExtras
        {
            get
            {
                return showExtras;
            }
            set
            {
                // Shows or hides the bottom bar with the severity toggles and the search button.
                showExtras = value;
                panel_Extras.Visible = value;
                panel_Extras.Width = value ? 35 : 0;
            }
        }

        #endregion


        #region Constructor

        public LogControl()
        {
            // Must run first, because the labels used below are created there.
            InitializeComponent();

            // Received bytes go to tcpSocket_ReceivedData; a successful connect starts the write
            // thread.
            tcpSocket = new AsyncTcpSocket();
            tcpSocket.ReceivedData += tcpSocket_ReceivedData;
            tcpSocket.Connected += tcpSocket_Connected;

            // Each toggle label carries its Severity in Tag, which toggleLabel_IsCheckedChanged
            // reads back.
            label_Error.Tag = Severity.Error;
            label_Warning.Tag = Severity.Warning;
            label_Info.Tag = Severity.Info;
            label_Debug.Tag = Severity.Debug;
            label_LowLevel.Tag = Severity.LowLvl;

            // All severities start out visible. logPages is still empty here, so a change handler
            // that runs at this point filters nothing.
            label_Error.IsChecked = true;
            label_Warning.IsChecked = true;
            label_Info.IsChecked = true;
            label_Debug.IsChecked = true;
            label_LowLevel.IsChecked = true;

            visibleCheck.Tick += new EventHandler(visibleCheck_Tick);
            visibleCheck.Interval = 2000;
            visibleCheck.Start();
        }
        #endregion



        #region Tcp

        /// <summary>
        /// Splits the byte stream on 0 bytes. Example: bytes 41 42 00 43 decode the frame "41 42"
        /// and leave 43 in recvList until its terminator arrives. While GuiLoggingEnabled is false,
        /// incoming bytes are not buffered at all.
        /// </summary>
        private void tcpSocket_ReceivedData(object sender, DataEventArgs e)
        {
            if (LogManager.GetInstance().GuiLoggingEnabled)
            {
                try
                {
                    for (int i = 0; i < e.Data.Length; i++)
                        lock (recvList)
                            if (e.Data[i] == 0)
                            {
                                // Copies the frame out of recvList and then empties recvList, so
                                // the next frame starts fresh.
                                byte[] b = new byte[recvList.Count];

                                Array.Copy(recvList.ToArray(), 0, b, 0, recvList.Count);
                                recvList.RemoveRange(0, recvList.Count);

                                var message = LogMessage.FromByteArray(b);

                                // Frames that FromByteArray cannot turn into a message are
                                // dropped.
                                if (message != null)
                                    EnqueueMessage(message);
                            }
                            else
                                recvList.Add(e.Data[i]);
                }
                catch
                {

                }
            }
        }

        #endregion

        #region Socket

        /// <summary>
        /// Fires every 2000 ms and retries StartConnect while a connection is wanted and absent.
        /// </summary>
        private void timerConnect_Tick(object sender, EventArgs e)
        {
            if (doConnect && !tcpSocket.IsConnected)
                tcpSocket.StartConnect(ipAddres, port);
        }

        /// <summary>
        /// Raised on each connect. StartWrite does nothing if the write thread is still alive.
        /// </summary>
        private void tcpSocket_Connected(object sender, EventArgs e)
        {
            StartWrite();
        }

        #endregion


        #region TabChanged

        /// <summary>
        /// Both tab controls use this handler, so switching tabs on either side realigns the
        /// compared pages.
        /// </summary>
        private void tabControl_Selected(object sender, TabControlEventArgs e)
        {
            if (e.Action == TabControlAction.Selected)
                UpdateLogTabPages();
        }

        #endregion


        #region ContextMenu

        /// <summary>
        /// Holds the page whose tab was last right-clicked; the Compare and Remove menu items act
        /// on it.
        /// </summary>
        private LogTabPage currentSelectedPage;

        /// <summary>
        /// A right-click on a compare tab offers only Remove, which moves that page back to the
        /// main side.
        /// </summary>
        private void tabControl_Compare_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                for (int i = 0; i < (sender as TabControl).TabCount; i++)
                    if ((sender as TabControl).GetTabRect(i).Contains(e.Location))
                    {
                        currentSelectedPage = (LogTabPage)(sender as TabControl).TabPages[i];
                        toolStripMenuItem_Compare.Visible = false;
                        toolStripMenuItem_Remove.Visible = true;
                        currentSelectedPage.ContextMenuStrip = contextMenuStrip_TabControl;
                        currentSelectedPage.ContextMenuStrip.Show(sender as TabControl, e.Location);
                    }
        }

        /// <summary>
        /// Compare is offered only when the main side has more than one tab, so the main side keeps
        /// at least one page.
        /// </summary>
        private void tabControl_Main_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                for (int i = 0; i < tabControl_Main.TabCount; i++)
                    if (tabControl_Main.GetTabRect(i).Contains(e.Location))
                    {
                        currentSelectedPage = (LogTabPage)(sender as TabControl).TabPages[i];
                        toolStripMenuItem_Compare.Visible = tabControl_Main.TabCount > 1;
                        toolStripMenuItem_Remove.Visible = false;
                        currentSelectedPage.ContextMenuStrip = contextMenuStrip_TabControl;
                        currentSelectedPage.ContextMenuStrip.Show(tabControl_Main, e.Location);
                    }
            }
        }

        /// <summary>
        /// A ClearAll raised by any page clears every page.
        /// </summary>
        private void logTabPage_ClearAll(object sender, EventArgs e)
        {
            foreach (var logPage in logPages.Values)
                logPage.Clear();
        }

        /// <summary>
        /// Re-entrancy guard. Scrolling or selecting on the opposite page can raise that page's own
        /// event, and this flag stops it from echoing back.
        /// </summary>
        private bool locked = false;

        /// <summary>
        /// Scrolls the page on the other side to the same row index. This works because
        /// UpdateLogTabPages pads both pages so their row indexes match.
        /// </summary>
        private void logTabPage_DataScroll(object sender, DataScrollEventArgs e)
        {
            if (locked || tabControl_Compare.TabCount == 0)
                return;

            locked = true;

            var logPage = tabControl_Main.TabPages.Contains((TabPage)sender) ? (LogTabPage)tabControl_Compare.SelectedTab : (LogTabPage)tabControl_Main.SelectedTab;
            logPage.ScrollTo(e.Index);

            locked = false;
        }

        /// <summary>
        /// Mirrors a row selection to the selected page on the other side, using the same index.
        /// </summary>
        private void logTabPage_SelectedIndexChanged(object sender, IndexEventArgs e)
        {
            if (locked || tabControl_Compare.TabCount == 0)
                return;

            locked = true;

            var logPage = tabControl_Main.TabPages.Contains((TabPage)sender) ? (LogTabPage)tabControl_Compare.SelectedTab : (LogTabPage)tabControl_Main.SelectedTab;
            logPage.SelectRow(e.Index);

            locked = false;
        }

        /// <summary>
        /// When a compared page drops a range of rows, the same range is removed from the opposite
        /// page, unless that page is "General".
        /// </summary>
        private void logTabPage_MessageRemoved(object sender, RemoveRangeEventArgs e)
        {
            if (!CompareMode)
                return;

            if (sender == tabControl_Main.SelectedTab && !((LogTabPage)tabControl_Compare.SelectedTab).Text.Equals("General"))
                ((LogTabPage)tabControl_Compare.SelectedTab).RemoveRange(e.Index, e.Count);
            else if (sender == tabControl_Compare.SelectedTab && !((LogTabPage)tabControl_Main.SelectedTab).Text.Equals("General"))
                ((LogTabPage)tabControl_Main.SelectedTab).RemoveRange(e.Index, e.Count);
        }

        /// <summary>
        /// The first Compare opens the split at half the width, fixes the splitter and moves the
        /// page across. Later Compares add the page and select it. Adding a TabPage to another
        /// TabControl moves it out of the one it was in.
        /// </summary>
        private void toolStripMenuItem_Compare_Click(object sender, EventArgs e)
        {
            if (!CompareMode)
            {
                splitContainer1.SplitterDistance = splitContainer1.Width / 2;
                splitContainer1.IsSplitterFixed = true;
                splitContainer1.Panel2Collapsed = false;

                tabControl_Compare.TabPages.Add(currentSelectedPage);
            }
            else if (CompareMode)
            {
                tabControl_Compare.TabPages.Add(currentSelectedPage);
                tabControl_Compare.SelectTab(tabControl_Compare.TabPages.Count - 1);
            }

            UpdateLogTabPages();
        }

        /// <summary>
        /// Moves the selected compare page back to the main side. If it was the last one, every
        /// page's extended list is reset and the compare panel is collapsed.
        /// </summary>
        private void toolStripMenuItem_Remove_Click(object sender, EventArgs e)
        {
            if (tabControl_Compare.TabCount == 1)
            {
                tabControl_Main.TabPages.Add(tabControl_Compare.SelectedTab);

                foreach (var logPage in logPages.Values)
                    logPage.ResetExtMessageList();

                splitContainer1.Panel2Collapsed = true;
            }
            else if (tabControl_Compare.TabCount > 1)
                tabControl_Main.TabPages.Add(tabControl_Compare.SelectedTab);

            UpdateLogTabPages();
        }
        #endregion



        /// <summary>
        /// Applies one severity's on/off state to every page.
        /// </summary>
        private void toggleLabel_IsCheckedChanged(object sender, EventArgs e)
        {
            Severity severity = (Severity)(sender as ToggleLabel).Tag;
            bool isChecked = (sender as ToggleLabel).IsChecked;

            foreach (var logPage in logPages.Values)
                logPage.Filter(severity, isChecked);

            Invalidate();
        }

        /// <summary>
        /// A new window is created if none exists or the previous one was closed.
        /// </summary>
        private void button_Search_Click(object sender, EventArgs e)
        {
            if (searchForm == null || searchForm.IsDisposed)
                searchForm = new SearchForm();

            searchForm.LogControl = this;
            searchForm.Show();
            searchForm.TopMost = true;
            searchForm.BringToFront();
        }

        /// <summary>
        /// F3 searches forward and Shift+F3 searches backward in the last search window, if one
        /// exists.
        /// </summary>
        private void LogControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.F3 && searchForm != null)
                if ((e.Modifiers & Keys.Shift) > 0)
                    searchForm.FindPrevious();
                else
                    searchForm.FindNext();
        }

        #region Public Methods

        /// <summary>
        /// Messages queued here are shown only while the Write thread is running.
        /// </summary>
        public void EnqueueMessage(LogMessage message)
        {
            string_queue.Enqueue(message);
        }

        /// <summary>
        /// Removes every page and all queued messages and closes compare mode. It does not stop the
        /// write thread; it clears exit so the thread can keep running.
        /// </summary>
        public void Clear()
        {
            foreach (var logPage in logPages.Values)
                logPage.Clear();

            logPages.Clear();

            string_queue.Clear();

            tabControl_Main.TabPages.Clear();
            tabControl_Compare.TabPages.Clear();

            splitContainer1.Panel2Collapsed = true;

            exit = false;
        }

        /// <summary>
        /// Starts a new Write thread only if none is running.
        /// </summary>
        public void StartWrite()
        {
            if ((writeThread == null) || !writeThread.IsAlive)
            {
                writeThread = new System.Threading.Thread(Write);
                writeThread.Start();
            }
        }


        /// <summary>
        /// Only stores the target and allows connecting; timerConnect_Tick makes the actual attempt
        /// within about 2000 ms.
        /// </summary>
        public void ConnectToLogger(string ip, int port)
        {
            exit = false;

            this.ipAddres = ip;
            this.port = port;
            doConnect = true;
        }

        /// <summary>
        /// exit is set before ExitMessage is queued, so Write sees exit right after skipping the
        /// marker. Write also calls this method itself when it hits an InvalidOperationException.
        /// </summary>
        public void Disconnect()
        {
            doConnect = false;

            exit = true;
            string_queue.Enqueue(LogMessage.ExitMessage);

            if (tcpSocket != null && tcpSocket.IsConnected)
                tcpSocket.StopConnect();

            if (tcpSocket != null)
                tcpSocket.Close();

            UpdateLogTabPages();
        }


        /// <summary>
        /// Appends the messages of the "General" page, one per line. If no "General" page exists
        /// yet, the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public void SaveToFile(string file)
        {
            StringBuilder addStr = new StringBuilder();

            foreach (var message in logPages["General"].MessageList)
                addStr.AppendLine(message.ToString());

            System.IO.File.AppendAllText(file, addStr.ToString());
        }


        /// <summary>
        /// Lets callers open the same search window that the button opens.
        /// </summary>
        public void OpenSearchDialog()
        {
            button_Search_Click(this, EventArgs.Empty);
        }

        #endregion


        #region Parser

        /// <summary>
        /// Parser path: fills the pages directly instead of going through the queue. It adds to
        /// "General" first, then to one page per logger group, pumping UI events after each batch.
        /// messages must not be empty, since RemoveAt(0) throws otherwise. Example: with m1(A),
        /// m2(B), m3(A), "General" receives [m1] and then [m2, m3], page A receives [m1] and then
        /// [m3], and page B receives [m2].
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void AddMessageList(List<LogMessage> messages)
        {
            List<LogMessage> messagesWithoutFirst = new List<LogMessage>(messages);
            messagesWithoutFirst.RemoveAt(0);

            SplitAddMessages(new List<LogMessage>() { messages[0] }, true);
            if (messagesWithoutFirst.Count > 0)
                SplitAddMessages(new List<LogMessage>(messagesWithoutFirst), true);

            Application.DoEvents();

            var groups = messages.GroupBy(p => p.Logger);


            foreach (IGrouping<string, LogMessage> messageGroup in groups)
            {
                List<LogMessage> messageList = new List<LogMessage>(messageGroup);
                List<LogMessage> messageListSkip = new List<LogMessage>(messageGroup);
                messageListSkip.RemoveAt(0);

                SplitAddMessages(new List<LogMessage>() { messageList[0] }, false);
                if (messageListSkip.Count > 0)
                    SplitAddMessages(new List<LogMessage>(messageListSkip), false);

                Application.DoEvents();
            }
        }

        #endregion

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);

            foreach (var style in DataGridFormat.SeverityStyleList.Values)
            {
            }
        }


        /// <summary>
        /// Ctrl+F opens the search window; the key is still passed on to the base class.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.F | Keys.Control))
                OpenSearchDialog();    

            return base.ProcessCmdKey(ref msg, keyData);
        }


        /// <summary>
        /// Returns the page for a logger, creating it on first use. A new page gets the current
        /// settings, its events are wired to this control's handlers, and it is added to the main
        /// tab control.
        /// </summary>
        private LogTabPage GetLogTabPage(string logger)
        {
            if (logPages.ContainsKey(logger))
                return logPages[logger];

            LogTabPage logPage = new LogTabPage();
            logPage.IsParser = IsParserControl;
            logPage.MaxLogMessages = MaxLogMessages;
            logPage.Logger = logger;
            logPage.SelectedIndexChanged += new EventHandler<IndexEventArgs>(logTabPage_SelectedIndexChanged);
            logPage.DataScroll += new EventHandler<DataScrollEventArgs>(logTabPage_DataScroll);
            logPage.MessageRemoved += new EventHandler<RemoveRangeEventArgs>(logTabPage_MessageRemoved);
            logPage.ClearAll += new EventHandler(logTabPage_ClearAll);

            logPages.Add(logger, logPage);

            tabControl_Main.TabPages.Add(logPage);
           
            return logPage;            
        }


        /// <summary>
        /// Background loop. It waits in 100 ms steps until the control's window handle exists, then
        /// takes each queued message and posts it to the UI thread.
        /// </summary>
        private void Write()
        {
            while (!exit)
            {
                try
                {
                    MethodInvoker splitAddMessage = null;
                    
                    //Falls die Form noch nicht geladen ist(z.B. wenn der Viewer gestartet wird(Form wird dalvitix Timer geladen))
                    if (!IsHandleCreated)
                        System.Threading.Thread.Sleep(100);
                    else
                    {
                        var msg = string_queue.Dequeue();

                        // The exit marker only wakes the loop; it is never displayed.
                        if (ReferenceEquals(msg, LogMessage.ExitMessage) || msg.Equals(LogMessage.ExitMessage))
                            continue;

                        if (!exit && msg != null && !Disposing && !IsDisposed && Created && IsHandleCreated)
                        {
                            if (splitAddMessage == null)
                            {
                                splitAddMessage = new MethodInvoker(() => { SplitAddMessage(msg); });
                            }

                            // BeginInvoke does not wait. Messages are posted in the order they
                            // were dequeued, and the UI thread runs them in that order.
                            BeginInvoke(splitAddMessage);
                            Application.DoEvents();
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // Stops the connection and leaves the loop; writeThread is then set to null
                    // below.
                    Disconnect();
                    break;
                }
            }

            writeThread = null;
        }


        /// <summary>
        /// Runs on the UI thread. A message whose text splits on '\n' into more than two non-empty
        /// parts becomes several rows: the first row keeps the logger name and the rest have logger
        /// "". Example: "a\nb\nc" gives three rows, while "a\nb" has only two parts and becomes one
        /// row "ab".
        /// </summary>
        private void SplitAddMessage(LogMessage message)
        {
            LogTabPage generalPage = GetLogTabPage("General");
            LogTabPage logPage = GetLogTabPage(message.Logger);
            //Wenn der Logger \n hat wird es was eigene Logmessages aufgeteilt, ausser reines \n
            var split = message.Message.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length > 2)
            {
                List<LogMessage> messages = new List<LogMessage>();
                messages.Add(new LogMessage(message.Logger, split[0], message.Severity, message.Time));

                for (int i = 1; i < split.Length; i++)
                    messages.Add(new LogMessage("", split[i], message.Severity, message.Time));

                AddMessage(generalPage, logPage, messages, message.Logger);
            }
            else
            {
                message.SetMessage(message.Message.Replace("\n", ""));
                AddMessage(generalPage, logPage, message, message.Logger);
            }
        }

        /// <summary>
        /// Applies the same splitting to a batch and adds it to a single page, either "General" or
        /// the logger's own page. generalPage is passed as null, so no compare padding is done.
        /// </summary>
        private void SplitAddMessages(List<LogMessage> messages, bool isGeneral)
        {
            string logger = messages[0].Logger;
            LogTabPage curLogPage = isGeneral ? GetLogTabPage("General") : GetLogTabPage(logger);
            List<LogMessage> resultMessages = new List<LogMessage>();

            foreach (var message in messages)
            {
                var split = message.Message.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                if (split.Length > 2)
                {
                    resultMessages.Add(new LogMessage(message.Logger, split[0], message.Severity, message.Time));

                    for (int i = 1; i < split.Length; i++)
                        resultMessages.Add(new LogMessage("", split[i], message.Severity, message.Time));
                }
                else
                {
                    message.SetMessage(message.Message.Replace("\n", ""));
                    resultMessages.Add(message);
                }
            }

            AddMessage(null, curLogPage, resultMessages, logger);
        }


        //aktualisiert die Logpages
        private void UpdateLogTabPages()
        {
            // Realignment needs a selected page on both sides; with either tab control empty,
            // nothing happens.
            if (tabControl_Main.TabCount == 0 || tabControl_Compare.TabCount == 0)
                return;

            UpdateLogTabPages((LogTabPage)tabControl_Main.SelectedTab, (LogTabPage)tabControl_Compare.SelectedTab);
        }

        private void UpdateLogTabPages(LogTabPage main, LogTabPage compare)
        {
            MethodInvoker updateLogPages = null;
            // Runs synchronously on the UI thread by calling itself through Invoke.
            if (InvokeRequired)
            {
                if (updateLogPages == null)
                {
                    updateLogPages = new MethodInvoker(() => { UpdateLogTabPages(main, compare); });
                }
                Invoke(updateLogPages);
                return;
            }


            // With no compare page, compare display is switched off and every page's extended list
            // is reset.
            if (compare == null)
            {
                foreach (LogTabPage logPage in logPages.Values)
                {
                    logPage.SetDisplayMode(DisplayMode.Compare, false);
                    logPage.ResetExtMessageList();
                }
                return;
            }

            // Both extended lists are rebuilt from scratch before padding, so placeholders from an
            // earlier alignment do not pile up.
            main.ResetExtMessageList();
            compare.ResetExtMessageList();

            main.SetDisplayMode(DisplayMode.Compare, true);
            compare.SetDisplayMode(DisplayMode.Compare, true);

            // The longer page is the reference, but "General" always takes that role. Example:
            // logger page with 5 rows against "General" with 3 rows: "General" is still bigList.
            LogTabPage bigList = main.MessageList.Count >= compare.MessageList.Count ? main : compare;

            if (main.Text.Equals("General"))
                bigList = main;
            else if (compare.Text.Equals("General"))
                bigList = compare;

            LogTabPage smallList = ReferenceEquals(bigList, main) ? compare : main;

            // Equal counts with "General" on one side mean there is nothing to pad.
            if (bigList.MessageList.Count == smallList.MessageList.Count)
                if (bigList.Text.Equals("General") || smallList.Text.Equals("General"))
                    return;

            // Against "General", a placeholder goes into the small page wherever the two entries
            // are not the same object. Otherwise the entry with the earlier or equal time gets a
            // placeholder on the other side. The bound is reread on each pass, so inserts into
            // bigList lengthen the loop. Example: big times [1, 3], small [2]: i=0 inserts time 1
            // at index 0 of small; i=1 inserts time 2 at index 1 of big; i=2 appends a time-2
            // placeholder to small.
            for (int i = 0; i < bigList.ExtMessageList.Count; i++)
            {
                if (bigList.Text.Equals("General"))
                {
                    if (i >= smallList.ExtMessageList.Count)
                        smallList.InsertEmpty(smallList.ExtMessageList[smallList.ExtMessageList.Count - 1].Time, smallList.ExtMessageList.Count);
                    else if (!ReferenceEquals(bigList.ExtMessageList[i], smallList.ExtMessageList[i]))
                        smallList.InsertEmpty(bigList.ExtMessageList[i].Time, i);
                }
                else if (i >= smallList.ExtMessageList.Count)
                    smallList.InsertEmpty(smallList.ExtMessageList[smallList.ExtMessageList.Count - 1].Time, smallList.ExtMessageList.Count);
                else if (bigList.ExtMessageList[i].Time <= smallList.ExtMessageList[i].Time)
                    smallList.InsertEmpty(bigList.ExtMessageList[i].Time, i);
                else
                    bigList.InsertEmpty(smallList.ExtMessageList[i].Time, i);

            }

            // Pads whichever list is still shorter at its end, using the time of the matching
            // entry in the longer list, until both counts match.
            while (smallList.ExtMessageList.Count != bigList.ExtMessageList.Count)
                if (smallList.ExtMessageList.Count > bigList.ExtMessageList.Count)
                    for (int i = 0; i < smallList.ExtMessageList.Count - bigList.ExtMessageList.Count; i++)
                        bigList.AddEmpty(smallList.ExtMessageList[bigList.ExtMessageList.Count].Time);
                else if (bigList.ExtMessageList.Count > smallList.ExtMessageList.Count)
                    for (int i = 0; i < bigList.ExtMessageList.Count - smallList.ExtMessageList.Count; i++)
                        smallList.AddEmpty(bigList.ExtMessageList[smallList.ExtMessageList.Count].Time);
        }

        private void AddMessage(LogTabPage generalPage, LogTabPage logPage, LogMessage message, string logger)
        {
            AddMessage(generalPage, logPage, new List<LogMessage>() { message }, logger);
        }

        /// <summary>
        /// Runs synchronously on the UI thread through Invoke. Rows go to the logger's page and
        /// then to "General". In compare mode, the side not receiving them gets the same number of
        /// empty rows, stamped with the first message's time, so row indexes stay aligned.
        /// </summary>
        private void AddMessage(LogTabPage generalPage, LogTabPage logPage, List<LogMessage> messages, string logger)
        {
            MethodInvoker addMessage = null;
            if (InvokeRequired)
            {
                if (addMessage == null)
                {
                    addMessage = new MethodInvoker(() => { AddMessage(generalPage, logPage, messages, logger); });
                }
                Invoke(addMessage);
                return;
            }

            logPage.AddRange(messages);
            
            // A null generalPage comes from SplitAddMessages and skips both the "General" update
            // and the padding.
            if (generalPage == null)
                return;

            generalPage.AddRange(messages);

            if (!CompareMode)
                return;
            
            LogTabPage main = (LogTabPage)tabControl_Main.SelectedTab;
            LogTabPage compare = (LogTabPage)tabControl_Compare.SelectedTab;

            // When "General" is on the main side, it already has the rows. The compare side is
            // padded only if it is not the page that just received them.
            if (main.Logger.Equals("General"))
            {
                if (ReferenceEquals(logPage, compare))
                    return;

                compare.AddEmptyRange(messages[0].Time, messages.Count);
            }
            else if (compare.Logger.Equals("General"))
            {
                if (ReferenceEquals(logPage, main))
                    return;

                main.AddEmptyRange(messages[0].Time, messages.Count);
            }
            else if(main.Logger.Equals(logger))
                compare.AddEmptyRange(messages[0].Time, messages.Count);
            else if (compare.Logger.Equals(logger))
                main.AddEmptyRange(messages[0].Time, messages.Count);
        }

        /// <summary>
        /// exit is set and the queue is emptied before ExitMessage is queued, so the marker is the
        /// only pending item and Write stops after it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            exit = true;

            string_queue.Clear();
            string_queue.Enqueue(LogMessage.ExitMessage);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
