/*
 * Shows the collection events from the main form's equipment configuration in one list, with name,
 * CEID and Yes/No enabled state, and shows the reports linked to the selected event in a second
 * list. Buttons, context-menu items and item activation all go through protected virtual On*
 * methods to the same button handlers, so each action has a single implementation. Each handler
 * that changes the configuration rebuilds the affected list and then calls OnDataChanged, which
 * tells the main form and marks the title as unsaved until OnDataSaved resets it. Each list item's
 * Tag holds the CollectionEvent or EventReport object, and later handlers cast it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.GemCC.Properties;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.GemCC
{
    public partial class EventForm : GemCcForm
    {
        public EventForm()
        {
            InitializeComponent();

            // Activating an event item opens the edit dialog through OnEditEvent; Load removes
            // this handler again in read-only mode.
            listViewEvent.ItemActivate += OnEditEvent;
        }

        private void EventForm_Load(object sender, EventArgs e)
        {
            // In read-only mode every editing button is hidden and both context menus are
            // detached, but Refresh stays visible. The MouseUp handlers check Program.ReadOnly
            // before touching ContextMenuStrip, which is null from here on.
            if (Program.ReadOnly)
            {
                buttonAddEvent.Visible = false;
                buttonAddReport.Visible = false;
                buttonRaiseEvent.Visible = false;
                buttonDeleteReport.Visible = false;
                buttonDeleteEvent.Visible = false;
                buttonEditEvent.Visible = false;
                listViewEvent.ContextMenuStrip = null;
                listViewEventReport.ContextMenuStrip = null;
                listViewEvent.ItemActivate -= OnEditEvent;
            }

            FillEventList();
        }

        /// <summary>
        /// Rebuilds the event list from scratch on every call, so it reflects whatever the
        /// configuration currently holds, including changes made directly on the tagged objects.
        /// </summary>
        private void FillEventList()
        {
            listViewEvent.Items.Clear();

            foreach (CollectionEvent ce in MainForm.GetInstace().EqConfig.EventCollection.Values)
            {
                ListViewItem lvi = new ListViewItem(ce.Name);
                lvi.Tag = ce;

                // The second column shows the numeric value of the event's EcId, which is also the
                // key used to raise, remove and look up the event.
                lvi.SubItems.Add(ce.EcId.Value.ToString());
                if (ce.Enabled)
                    lvi.SubItems.Add("Yes");
                else
                    lvi.SubItems.Add("No");

                listViewEvent.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Raises each selected event by its EcId value through the GemController. The first
        /// failure shows a message and stops, so selected events after it are not raised.
        /// </summary>
        private void buttonRaise_Click(object sender, EventArgs e)
        {
            if (listViewEvent.SelectedItems.Count > 0)
            {
                foreach (ListViewItem lvi in listViewEvent.SelectedItems)
                {
                    CollectionEvent ce = (CollectionEvent)lvi.Tag;
                    try
                    {
                        MainForm.GetInstace().GemController.RaiseEvent(ce.EcId.Value);
                    }
                    catch
                    {
                        MessageBox.Show("Could not raise event");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from a blank CollectionEvent. Unlike the edit path, which calls
        /// SetQualifierReadOnly, this leaves the dialog's qualifier fields editable.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            AddEventForm frm = new AddEventForm(new CollectionEvent());
            frm.ResetQualifierReadOnly();

            if (frm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Any exception from the UInt32 cast, the constructor or Add shows "Invalid
                    // event", and the list and data-changed state stay untouched.
                    CollectionEvent ce = new CollectionEvent((UInt32)frm.Id, frm.Description);
                    ce.Enabled = frm.EventEnabled;
                    MainForm.GetInstace().EqConfig.EventCollection.Add(ce);

                    FillEventList();
                    OnDataChanged();
                }
                catch
                {
                    MessageBox.Show("Invalid event");
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first, then removes each selected event from the configuration by
        /// its EcId. The report list is cleared because it showed reports of events that no longer
        /// exist.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (listViewEvent.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Are you sure to delete the selected event(s)?", "Warning", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;

                foreach (ListViewItem lvi in listViewEvent.SelectedItems)
                {
                    CollectionEvent ce = (CollectionEvent)lvi.Tag;
                    MainForm.GetInstace().EqConfig.EventCollection.Remove(ce.EcId);
                }

                FillEventList();
                listViewEventReport.Items.Clear();
                OnDataChanged();
            }
        }


        private void listViewEvent_ItemActivate(object sender, EventArgs e)
        {
            buttonEdit_Click(sender, e);
        }

        /// <summary>
        /// Walks the selected events and opens an edit dialog for each. With nothing selected it
        /// only shows a message.
        /// </summary>
        private void buttonEdit_Click(object sender, EventArgs e)
        {
            if (listViewEvent.SelectedItems.Count > 0)
            {
                foreach (ListViewItem lvi in listViewEvent.SelectedItems)
                {
                    CollectionEvent ce = (CollectionEvent)lvi.Tag;
                    AddEventForm frm = new AddEventForm(ce);
                    frm.EditButtonName = "Apply";
                    frm.Text = "Edit Event";
                    frm.SetQualifierReadOnly();

                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // Update runs before Name and Enabled are assigned. If it throws, the
                            // event keeps its old name and enabled flag. A DataCollectionException
                            // shows its own message, and any other exception shows a generic one.
                            MainForm.GetInstace().EqConfig.EventCollection.Update(ce, CollectionEvent.CreateEcId((UInt32)frm.Id));
                            ce.Name = frm.Description;
                            ce.Enabled = frm.EventEnabled;

                            FillEventList();
                            OnDataChanged();
                        }
                        catch (DataCollectionException ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        catch
                        {
                            MessageBox.Show("Invalid event");
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("No Items selected");
            }
        }


        /// <summary>
        /// Prepares the event context menu before it opens. With a selection, every item except the
        /// one tagged "add" is enabled. Then item 0 (Enable) is disabled if the event is already
        /// enabled, otherwise item 1 (Disable). This relies on the designer's menu order. The loop
        /// resets the menu for each selected item, so with several selected the last one decides.
        /// </summary>
        private void listViewEvent_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && !Program.ReadOnly)
            {
                if (listViewEvent.SelectedItems.Count > 0)
                {
                    foreach (ListViewItem lvi in listViewEvent.SelectedItems)
                    {

                        foreach (ToolStripMenuItem tsC in listViewEvent.ContextMenuStrip.Items)
                        {
                            if (tsC.Tag.ToString() != "add")
                            {
                                tsC.Enabled = true;
                            }
                            else
                            {
                                tsC.Enabled = false;
                            }
                        }

                        if (((CollectionEvent)lvi.Tag).Enabled == true)
                        {
                            listViewEvent.ContextMenuStrip.Items[0].Enabled = false;
                        }
                        else
                        {
                            listViewEvent.ContextMenuStrip.Items[1].Enabled = false;
                        }
                    }
                }
                else
                {
                    // With no selection only the Add item is enabled. The "Add  Report" item is
                    // tagged "addReport", not "add", so it is disabled too.
                    foreach (ToolStripMenuItem tsI in listViewEvent.ContextMenuStrip.Items)
                    {
                        if (tsI.Tag.ToString() != "add")
                        {
                            tsI.Enabled = false;
                        }
                        else
                        {
                            tsI.Enabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the flag directly on the tagged event objects, then rebuilds the list so the
        /// Enabled column shows the new state.
        /// </summary>
        private void toolStripMenuItemEnable_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in listViewEvent.SelectedItems)
            {
                ((CollectionEvent)lvi.Tag).Enabled = true;
            }

            FillEventList();
            OnDataChanged();
        }

        private void toolStripMenuItemDisable_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in listViewEvent.SelectedItems)
            {
                ((CollectionEvent)lvi.Tag).Enabled = false;
            }

            FillEventList();
            OnDataChanged();
        }

        /// <summary>
        /// Context-menu handlers forward to the overridable On* hooks rather than to the button
        /// handlers directly.
        /// </summary>
        private void raiseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnRaiseEvent(sender, e);
        }

        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnAddEvent(sender, e);
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnDeleteEvent(sender, e);
        }

        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnEditEvent(sender, e);
        }

        /// <summary>
        /// Keeps the main form's change tracking and this form's title in step. Both must happen on
        /// every change for OnDataSaved to undo the title later.
        /// </summary>
        private void OnDataChanged()
        {
            MainForm.GetInstace().OnDataChanged();

            Title = "Collection Event (unsaved changes)";
        }

        public void OnDataSaved()
        {
            Title = "Collection Event";
        }

        #region Event Reports
        /// <summary>
        /// Adds the RptId of every report chosen in the dialog to each selected event. After each
        /// event the report list is redrawn for it, so with several events selected the list ends
        /// up showing the last one. An exception shows "Invalid report", and reports added before
        /// it stay added.
        /// </summary>
        private void buttonAddReport_Click(object sender, EventArgs e)
        {
            AddReportToEventForm frm = new AddReportToEventForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {

                try
                {
                    foreach (ListViewItem lvi in listViewEvent.SelectedItems)
                    {
                        CollectionEvent ce = (CollectionEvent)lvi.Tag;
                        foreach (ListViewItem lvit in frm.SelectedItems)
                        {
                            EventReport er = (EventReport)lvit.Tag;

                            ce.EventReports.Add(er.RptId);
                            OnDataChanged();
                        }
                        FillReportList(ce);
                    }
                }
                catch
                {

                    MessageBox.Show("Invalid report");
                }

            }

        }

        /// <summary>
        /// Selected reports are copied out first because FillReportList clears listViewEventReport,
        /// which would otherwise empty the selection being enumerated. Each event is looked up
        /// again in the configuration by its EcId instead of using the tagged object.
        /// </summary>
        private void buttonDeleteReport_Click(object sender, EventArgs e)
        {
            if (listViewEventReport.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Are you sure to delete the selected report(s) from the event?", "Warning", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;

                List<EventReport> reports = new List<EventReport>();
                foreach (ListViewItem lvi in listViewEventReport.SelectedItems)
                {
                    reports.Add((EventReport)lvi.Tag);
                }

                foreach (ListViewItem ldi in listViewEvent.SelectedItems)
                {
                    CollectionEvent tempCe = (CollectionEvent)ldi.Tag;
                    CollectionEvent ce = MainForm.GetInstace().EqConfig.EventCollection[tempCe.EcId];
                    foreach (EventReport er in reports)
                    {
                        ce.EventReports.Remove(er.RptId);
                        FillReportList(ce);
                    }
                }
                OnDataChanged();
            }
            else
            {
                MessageBox.Show("No Item(s) selected!");
            }
        }

        /// <summary>
        /// The report list is cleared only when something is selected, so deselecting everything
        /// leaves the last reports on screen. FillReportList clears before filling, so with several
        /// events selected only the last one's reports remain.
        /// </summary>
        private void listViewEvent_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewEvent.SelectedItems.Count > 0)
            {
                ClearReportList();
            }

            foreach (ListViewItem lvi in listViewEvent.SelectedItems)
            {
                CollectionEvent ce = (CollectionEvent)lvi.Tag;

                FillReportList(ce);
            }
        }


        /// <summary>
        /// Report IDs in the event that have no entry in EventReportCollection are skipped
        /// silently. Each row shows the report ID text first and the description as a sub-item.
        /// </summary>
        private void FillReportList(CollectionEvent ce)
        {
            listViewEventReport.Items.Clear();

            foreach (UInt4Item rpt in ce.EventReports)
            {
                if (MainForm.GetInstace().EqConfig.EventReportCollection.ContainsKey(rpt))
                {
                    EventReport er = MainForm.GetInstace().EqConfig.EventReportCollection[rpt];

                    ListViewItem lvi = new ListViewItem(er.RptId.Value.ToString());
                    lvi.Tag = er;
                    lvi.SubItems.Add(er.Description);

                    listViewEventReport.Items.Add(lvi);
                }
            }
        }

        private void ClearReportList()
        {
            listViewEventReport.Items.Clear();

        }

        /// <summary>
        /// Report menu logic: with a selection, Delete (tagged "deleteEvent") is enabled and Add
        /// (tagged "add") disabled. With no selection it is the reverse. The outer loop only
        /// repeats the same assignment for each selected report.
        /// </summary>
        private void listViewEventReport_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && !Program.ReadOnly)
            {
                if (listViewEventReport.SelectedItems.Count > 0)
                {
                    foreach (ListViewItem lvi in listViewEventReport.SelectedItems)
                    {
                        foreach (ToolStripMenuItem tsC in listViewEventReport.ContextMenuStrip.Items)
                        {
                            if (tsC.Tag.ToString() != "add")
                            {
                                tsC.Enabled = true;
                            }
                            else
                            {
                                tsC.Enabled = false;
                            }
                        }
                    }
                }
                else
                {
                    foreach (ToolStripMenuItem tsI in listViewEventReport.ContextMenuStrip.Items)
                    {
                        if (tsI.Tag.ToString() != "add")
                        {
                            tsI.Enabled = false;
                        }
                        else
                        {
                            tsI.Enabled = true;
                        }
                    }
                }
            }
        }

        private void toolStripMenuItemAddReport_Click(object sender, EventArgs e)
        {
            OnAddReportEvent(sender, e);
        }

        private void toolStripMenuItemDeleteReport_Click(object sender, EventArgs e)
        {
            OnDeleteReportEvent(sender, e);
        }

        /// <summary>
        /// Overridable hooks that each delegate to the matching button handler. A subclass can
        /// change what a menu item or activation does without touching the handlers.
        /// </summary>
        protected virtual void OnRaiseEvent(object sender, EventArgs e)
        {
            buttonRaise_Click(sender, e);
        }

        protected virtual void OnEditEvent(object sender, EventArgs e)
        {
            buttonEdit_Click(sender, e);
        }

        protected virtual void OnAddEvent(object sender, EventArgs e)
        {
            buttonAdd_Click(sender, e);
        }

        protected virtual void OnDeleteEvent(object sender, EventArgs e)
        {
            buttonDelete_Click(sender, e);
        }

        protected virtual void OnAddReportEvent(object sender, EventArgs e)
        {
            buttonAddReport_Click(sender, e);
        }

        protected virtual void OnDeleteReportEvent(object sender, EventArgs e)
        {
            buttonDeleteReport_Click(sender, e);
        }

        /// <summary>
        /// The event menu's "Add  Report" item ends in the same report-adding path as the Add
        /// button under the report list.
        /// </summary>
        private void addToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            OnAddReportEvent(sender, e);
        }
        #endregion

        /// <summary>
        /// Rebuilds only the event list. The report list and the unsaved-changes title are left as
        /// they are.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            FillEventList();
        }

    }
}
