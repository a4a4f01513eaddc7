/*
 * Shows one page of log messages in a virtual DataGridView that reads its cells from the shown
 * snapshot. AddRange, RemoveRange and the empty-row methods only edit the two lists and set dirty.
 * The repaint timer then calls UpdateGrid, which rebuilds shown from one list minus the hidden
 * severities and sets the row count, so a burst of messages costs one redraw. Trimming at
 * MaxLogMessages is reported through MessageRemoved and user scrolls through DataScroll, so a
 * listener can apply the same rows to another page. The scrolling flag keeps scrolls made by code
 * from counting as the user's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alraro.Common;
using Alraro.Logger.Factory;
using Alraro.Logger.Forms.Data;

namespace Alraro.Logger.Forms
{
    /// <summary>
    /// One tab of the LogControl: the messages of one logger (or of all, "General") in a virtual
    /// grid. MessageList holds the received messages; ExtMessageList holds them plus the empty
    /// rows that line the page up with the other page in compare mode.
    /// </summary>
    internal class LogTabPage : TabPage
    {
        private readonly DataGridView grid = new DataGridView();
        private readonly Timer repaintTimer = new Timer();
        private List<LogMessage> messageList = new List<LogMessage>();
        private List<LogMessage> extMessageList = new List<LogMessage>();
        /// <summary>
        /// Grid rows map one-to-one to this list. It is replaced only in UpdateGrid, so between
        /// repaints the grid keeps showing the last snapshot.
        /// </summary>
        private List<LogMessage> shown = new List<LogMessage>();
        /// <summary>
        /// Severities left out of shown. UpdateGrid applies them whether or not the Filtered flag
        /// is set.
        /// </summary>
        private readonly HashSet<Severity> hiddenSeverities = new HashSet<Severity>();
        private DisplayMode displayMode = DisplayMode.Default;
        /// <summary>
        /// Set by every change to the lists or the display mode and cleared by UpdateGrid. The
        /// timer calls UpdateGrid only while this is true.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// True only while ScrollTo moves the grid, so grid_Scroll ignores scrolls the code itself
        /// makes.
        /// </summary>
        private bool scrolling;
        private string logger;

        public event EventHandler<IndexEventArgs> SelectedIndexChanged;
        public event EventHandler<DataScrollEventArgs> DataScroll;
        public event EventHandler<RemoveRangeEventArgs> MessageRemoved;
        public event EventHandler ClearAll;

        public bool IsParser { get; set; }
        /// <summary>
        /// Has no effect while IsParser is true.
        /// </summary>
        public int MaxLogMessages { get; set; } = 500;

        public int RepaintTime
        {
            get { return repaintTimer.Interval; }
            // Timer.Interval rejects values below 1, so anything smaller is raised to 1 ms.
            set { repaintTimer.Interval = Math.Max(1, value); }
        }

        public string Logger
        {
            get { return logger; }
            // The tab caption follows the logger name.
            set { logger = value; Text = value; }
        }

        public List<LogMessage> MessageList { get { return messageList; } }
        public List<LogMessage> ExtMessageList { get { return extMessageList; } }

        public LogTabPage()
        {
            grid.Dock = DockStyle.Fill;
            grid.VirtualMode = true;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            // Column order must match the ColumnIndex switch in grid_CellValueNeeded: 0 is time, 1
            // severity, 2 logger, and any other index the message.
            grid.Columns.Add("Time", "Time");
            grid.Columns.Add("Severity", "Severity");
            grid.Columns.Add("Logger", "Logger");
            grid.Columns.Add("Message", "Message");
            grid.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            grid.CellValueNeeded += grid_CellValueNeeded;
            grid.CellFormatting += grid_CellFormatting;
            grid.SelectionChanged += grid_SelectionChanged;
            grid.Scroll += grid_Scroll;

            var menu = new ContextMenuStrip();
            // The menu item only raises ClearAll and leaves the clearing to the handler, which can
            // clear this page and others.
            menu.Items.Add("Clear all", null, (s, e) => ClearAll?.Invoke(this, EventArgs.Empty));
            grid.ContextMenuStrip = menu;

            Controls.Add(grid);

            repaintTimer.Interval = 100;
            // Skipping ticks while nothing has changed keeps the grid from being rebuilt ten times
            // a second for nothing.
            repaintTimer.Tick += (s, e) => { if (dirty) UpdateGrid(); };
            repaintTimer.Start();
        }

        public void AddRange(List<LogMessage> messages)
        {
            messageList.AddRange(messages);
            extMessageList.AddRange(messages);

            // The parser shows a whole file; a live page keeps only the newest MaxLogMessages.
            int overflow = messageList.Count - MaxLogMessages;
            if (!IsParser && overflow > 0)
            {
                // This is the last message to fall out. For example, 498 kept plus 5 added gives
                // 503, so overflow is 3 and index 2 is the last of the three oldest.
                LogMessage lastRemoved = messageList[overflow - 1];
                messageList.RemoveRange(0, overflow);

                // The extended list may hold empty rows between these messages, so its cut ends at
                // lastRemoved's position there. With two empty rows before it, that position is
                // index 4 and 5 rows go. If the message is not found, IndexOf gives -1 and
                // extCount is 0.
                int extCount = extMessageList.IndexOf(lastRemoved) + 1;
                extMessageList.RemoveRange(0, extCount);
                // The range is given in extended-list rows, the unit RemoveRange takes.
                MessageRemoved?.Invoke(this, new RemoveRangeEventArgs(0, extCount));
            }

            dirty = true;
        }

        /// <summary>
        /// Removes rows mirrored from the other page; raises no MessageRemoved.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            if (index >= extMessageList.Count)
                return;

            // A count past the end is cut to what remains: index 8 with count 5 on 10 rows removes
            // 2.
            count = Math.Min(count, extMessageList.Count - index);
            // GetRange copies the slice before any removal. Empty rows are not in messageList, so
            // Remove finds nothing for them.
            foreach (var message in extMessageList.GetRange(index, count))
                messageList.Remove(message);
            extMessageList.RemoveRange(index, count);
            dirty = true;
        }

        public void Clear()
        {
            messageList.Clear();
            extMessageList.Clear();
            // Repaints at once instead of waiting for the timer, and raises no event.
            UpdateGrid();
        }

        public void ResetExtMessageList()
        {
            // The copy drops every empty row and is independent of messageList afterwards.
            extMessageList = new List<LogMessage>(messageList);
            dirty = true;
        }

        public void InsertEmpty(DateTime time, int index)
        {
            // An index past the end appends the row.
            extMessageList.Insert(Math.Min(index, extMessageList.Count), CreateEmpty(time));
            dirty = true;
        }

        public void AddEmpty(DateTime time)
        {
            extMessageList.Add(CreateEmpty(time));
            dirty = true;
        }

        public void AddEmptyRange(DateTime time, int count)
        {
            for (int i = 0; i < count; i++)
                extMessageList.Add(CreateEmpty(time));
            dirty = true;
        }

        public void SetDisplayMode(DisplayMode mode, bool on)
        {
            // Flags combine, so turning Compare on keeps AutoScrollOff as it was.
            displayMode = on ? displayMode | mode : displayMode & ~mode;
            dirty = true;
        }

        public void Filter(Severity severity, bool visible)
        {
            if (visible)
                hiddenSeverities.Remove(severity);
            else
                hiddenSeverities.Add(severity);

            // The Filtered flag only mirrors whether any severity is hidden. Setting it also marks
            // the page dirty, so the filter shows on the next tick.
            SetDisplayMode(DisplayMode.Filtered, hiddenSeverities.Count > 0);
        }

        public void ClearSelection()
        {
            grid.ClearSelection();
        }

        public void ScrollTo(int index)
        {
            if (index < 0 || index >= grid.RowCount)
                return;

            scrolling = true;
            // The flag around this assignment tells grid_Scroll that any Scroll it raises comes
            // from code.
            grid.FirstDisplayedScrollingRowIndex = index;
            scrolling = false;
        }

        public void SelectRow(int index)
        {
            if (index < 0 || index >= grid.RowCount)
                return;

            grid.ClearSelection();
            // Selecting raises SelectionChanged, which reports the index through
            // SelectedIndexChanged.
            grid.Rows[index].Selected = true;
            ScrollTo(index);
        }

        /// <summary>
        /// Index of the next shown row after (or before) start whose logger or text holds the
        /// text, ignoring case; -1 when there is none.
        /// </summary>
        public int Find(string text, bool forward)
        {
            // With no selection, the start sits just outside the list, so the first step lands on
            // row 0 going forward or on the last row going back. With row 5 selected, forward
            // checks 6 onward and backward checks 4 down to 0.
            int start = grid.SelectedRows.Count > 0 ? grid.SelectedRows[0].Index : (forward ? -1 : shown.Count);
            int step = forward ? 1 : -1;

            // Searches shown, so rows with a hidden severity are never found. Empty rows have
            // blank text and match no non-empty text.
            for (int i = start + step; i >= 0 && i < shown.Count; i += step)
                if (Contains(shown[i].Message, text) || Contains(shown[i].Logger, text))
                    return i;

            return -1;
        }

        private static bool Contains(string value, string text)
        {
            // A null field never matches.
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static LogMessage CreateEmpty(DateTime time)
        {
            // Severity.None marks an empty row, and the grid blanks its time and severity cells.
            return new LogMessage("", "", Severity.None, time);
        }

        private void UpdateGrid()
        {
            dirty = false;

            // Compare mode shows the extended list with its empty alignment rows; otherwise only
            // received messages are shown.
            var source = (displayMode & DisplayMode.Compare) != 0 ? extMessageList : messageList;
            shown = source.Where(m => !hiddenSeverities.Contains(m.Severity)).ToList();

            // RowCount tells the virtual grid how many rows to ask for. Invalidate repaints rows
            // whose count stayed the same but whose content changed.
            grid.RowCount = shown.Count;
            grid.Invalidate();

            // Auto-scroll keeps the newest row in view until the user scrolls away.
            if ((displayMode & DisplayMode.AutoScrollOff) == 0 && shown.Count > 0)
                ScrollTo(shown.Count - 1);
        }

        private void grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex >= shown.Count)
                return;

            var message = shown[e.RowIndex];
            bool empty = message.Severity == Severity.None;

            switch (e.ColumnIndex)
            {
                // Gives, for example, 14:03:07.250. Empty rows show no time.
                case 0: e.Value = empty ? "" : message.Time.ToString("HH:mm:ss.fff"); break;
                case 1: e.Value = empty ? "" : message.Severity.ToString(); break;
                case 2: e.Value = message.Logger; break;
                default: e.Value = message.Message; break;
            }
        }

        private void grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Empty rows take the style stored for Severity.None.
            if (e.RowIndex < shown.Count)
                e.CellStyle.ForeColor = DataGridFormat.SeverityStyleList[shown[e.RowIndex].Severity].ForeColor;
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            if (grid.SelectedRows.Count > 0)
                SelectedIndexChanged?.Invoke(this, new IndexEventArgs(grid.SelectedRows[0].Index));
        }

        /// <summary>
        /// A user scroll away from the last row stops the automatic scroll; scrolling back to the
        /// end turns it on again.
        /// </summary>
        private void grid_Scroll(object sender, ScrollEventArgs e)
        {
            if (scrolling || e.ScrollOrientation != ScrollOrientation.VerticalScroll)
                return;

            // Counts only fully displayed rows. With 100 rows, first row 80 and 20 displayed, 80 +
            // 20 = 100 counts as the end and auto-scroll resumes; first row 50 gives 70 and turns
            // it off.
            bool atEnd = grid.FirstDisplayedScrollingRowIndex + grid.DisplayedRowCount(false) >= grid.RowCount;
            displayMode = atEnd ? displayMode & ~DisplayMode.AutoScrollOff : displayMode | DisplayMode.AutoScrollOff;

            // Only user scrolls reach this point, so listeners never see the effect of ScrollTo
            // calls.
            DataScroll?.Invoke(this, new DataScrollEventArgs(grid.FirstDisplayedScrollingRowIndex));
        }

        protected override void Dispose(bool disposing)
        {
            // The grid is in Controls and goes with the base disposal. The timer is not a control
            // and needs its own.
            if (disposing)
                repaintTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
