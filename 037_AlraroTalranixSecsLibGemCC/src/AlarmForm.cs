/*
 * Lets the user view and edit the alarms held in the shared equipment configuration reached
 * through MainForm.GetInstace(), and link each alarm to one collection event for set and one for
 * clear. FillAlarmList rebuilds the upper list from EqConfig.AlarmCollection and stores each Alarm
 * object in its row's Tag. Handlers read the selection back through that Tag, act on the alarm or
 * the collection, and then redraw the list they touched. Selecting an alarm fills the lower list
 * through FillEventList. When Program.ReadOnly is set at load, the editing controls and menus are
 * hidden, but Refresh stays.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alraro.Talranix.SecsLib.Gem;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.GemCC
{
    public partial class AlarmForm : GemCcForm
    {
        /// <summary>
        /// Compared with AddEventToAlarmForm.EventStatus to pick which link of an alarm is written.
        /// EVENT_SET fills EventSet and EVENT_CLEAR fills EventClear. NO_EVENT matches neither
        /// branch, so nothing is linked.
        /// </summary>
        public enum AlarmEvent
        {
            EVENT_SET = 0,
            EVENT_CLEAR = 1,
            NO_EVENT = 2
        };

        public AlarmForm()
        {
            InitializeComponent();
        }

        // Fills the Alarm Listview
        private void FillAlarmList()
        {
            // Every change ends by calling this again, so clearing first keeps rows from piling up
            // as duplicates.
            this.listViewAlarm.Items.Clear();
            foreach (Alarm alarm in MainForm.GetInstace().EqConfig.AlarmCollection.Values)
            {
                // The row text is the description, and the Tag keeps the Alarm object itself.
                // Every handler below casts Tag back to Alarm to find what it acts on.
                ListViewItem lvi = new ListViewItem(alarm.Description);
                lvi.Tag = alarm;
                // Subitems must follow the designer's column order: ALID, Enabled, Set.
                lvi.SubItems.Add(alarm.AlId.Value.ToString());
                if (alarm.Enabled)
                    lvi.SubItems.Add("Yes");
                else
                    lvi.SubItems.Add("No");
                if (alarm.AlarmSet)
                    lvi.SubItems.Add("Yes");
                else
                    lvi.SubItems.Add("No");

                this.listViewAlarm.Items.Add(lvi);
            }
        }

        private void buttonSet_Click(object sender, EventArgs e)
        {
            // Each selected alarm goes to the GEM controller by its numeric ALID. The list is
            // rebuilt afterwards, so the Set column shows AlarmSet as read after the calls.
            foreach (ListViewItem lvi in listViewAlarm.SelectedItems)
            {
                Alarm alarm = (Alarm)(lvi.Tag);
                MainForm.GetInstace().GemController.AlarmSet(alarm.AlId.Value);
            }
            FillAlarmList();
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            // Same pattern as Set, calling AlarmClear for each selected ALID.
            foreach (ListViewItem lvi in listViewAlarm.SelectedItems)
            {
                Alarm alarm = (Alarm)(lvi.Tag);
                MainForm.GetInstace().GemController.AlarmClear(alarm.AlId.Value);
            }
            FillAlarmList();
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // Nothing happens when no alarm is selected; otherwise one confirmation covers the
            // whole selection.
            if (this.listViewAlarm.SelectedItems.Count>0)
            {
                if (MessageBox.Show("Are you sure to delete the selected alarm(s)?", "Warning", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }

                foreach (ListViewItem lvi in this.listViewAlarm.SelectedItems)
                {
                    Alarm alarm = (Alarm)lvi.Tag;
                    // Removal is by the AlId key, the same key that the Edit path uses with Remove
                    // and ContainsKey.
                    MainForm.GetInstace().EqConfig.AlarmCollection.Remove(alarm.AlId);
                }
                FillAlarmList();
            }
  
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            // One dialog object is reused and shown once per selected alarm, preloaded each time
            // with that alarm's description, id and enabled flag.
            AddAlarmForm form = new AddAlarmForm();
            if (this.listViewAlarm.SelectedItems.Count > 0)
            {
                form.ButtonName = "Apply";
                form.Text = "Edit Alarm";
                foreach (ListViewItem lvi in this.listViewAlarm.SelectedItems)
                {
                    Alarm alarm = (Alarm)lvi.Tag;

                    form.Description = alarm.Description;
                    form.Id = alarm.AlId.Value.ToString();
                    form.AlarmEnabled = alarm.Enabled;

                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // If the entered id cannot be turned into an ALID, this line throws
                            // and the error message is shown, before the alarm is changed.
                            Alraro.Talranix.SecsLib.Items.UInt4Item alId = Alarm.CreateAlId(form.Id);
                            var alarms = MainForm.GetInstace().EqConfig.AlarmCollection;
                            // The collection is keyed by AlId, so a changed Id is stored again under the new key.
                            if (!alId.Equals(alarm.AlId) && alarms.ContainsKey(alId))
                                throw new ArgumentException("Alarm Id already exists");
                            alarm.Description = form.Description;
                            // Removing under the old key before changing AlId and adding again
                            // keeps the key equal to the alarm's AlId. For example, editing ALID 5
                            // to 7 leaves the alarm stored only under 7.
                            alarms.Remove(alarm.AlId);
                            alarm.AlId = alId;
                            alarms.Add(alarm);
                            alarm.Enabled = form.AlarmEnabled;
                            FillAlarmList();
                        }
                        catch
                        {
                            MessageBox.Show("Invalid alarm");
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("No Items selected");
            }
            
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            AddAlarmForm form = new AddAlarmForm();

            if (form.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // uint.Parse throws on text that is not a whole number from 0 to 4294967295,
                    // such as "-1" or "abc". The alarm is never built in that case. That failure,
                    // or any exception from Add, ends in the Invalid alarm message.
                    Alarm alarm = new Alarm(uint.Parse(form.Id), form.Description);
                    alarm.Enabled = form.AlarmEnabled;
                    MainForm.GetInstace().EqConfig.AlarmCollection.Add(alarm);
                    FillAlarmList();
                }
                catch
                {
                    MessageBox.Show("Invalid alarm");
                }
            }
        }

        private void AlarmForm_Load(object sender, EventArgs e)
        {
            // Read-only mode hides every editing button and detaches both context menus, so a
            // right-click shows nothing. Refresh stays visible, and the list is filled in both
            // modes.
            if (Program.ReadOnly)
            {
                this.buttonAdd.Visible = false;
                this.buttonDelete.Visible = false;
                this.buttonEdit.Visible = false;
                this.buttonAddEventToAlarm.Visible = false;
                this.buttonDeleteEventFromAlarm.Visible = false;
                this.buttonSet.Visible = false;
                this.buttonClear.Visible = false;
                this.listViewAlarm.ContextMenuStrip = null;
                this.listViewAlarmEvents.ContextMenuStrip = null;
            }
            FillAlarmList();
        }

        private void listViewAlarm_MouseUp(object sender, MouseEventArgs e)
        {
            // Menu states are computed on right-button release; the read-only check matters
            // because the menu is detached then.
            if (e.Button == MouseButtons.Right && !Program.ReadOnly)
            {
                if (this.listViewAlarm.SelectedItems.Count > 0)
                {
                    // States are reset and recomputed for each selected alarm in turn, so with
                    // several selected the last one decides. For example, if the last alarm is
                    // enabled and set, Enable and Set end up greyed.
                    foreach (ListViewItem lvi in this.listViewAlarm.SelectedItems)
                    {
                        // Indexes 0 to 3 are Enable, Disable, Set and Clear, in the order the
                        // designer adds them, so reordering the menu changes which item gets
                        // greyed. The loop's cast needs every item to be a ToolStripMenuItem with
                        // a Tag. The menu is also attached to the event list, where this handler
                        // is not wired.
                        foreach (ToolStripMenuItem tmi in this.listViewAlarm.ContextMenuStrip.Items)
                        {
                            if (tmi.Tag.ToString() != "add")
                                tmi.Enabled = true;
                            else
                                tmi.Enabled = false;
                        }

                        Alarm alarm = (Alarm)lvi.Tag;
                        if (alarm.Enabled == true)
                            this.listViewAlarm.ContextMenuStrip.Items[0].Enabled = false;
                        else
                            this.listViewAlarm.ContextMenuStrip.Items[1].Enabled = false;

                        if (alarm.AlarmSet == true)
                            this.listViewAlarm.ContextMenuStrip.Items[2].Enabled = false;
                        else
                            this.listViewAlarm.ContextMenuStrip.Items[3].Enabled = false;

                    }
                }
                else
                {
                    // With nothing selected, only Add is available.
                    foreach (ToolStripMenuItem tmi in this.listViewAlarm.ContextMenuStrip.Items)
                    {
                        if (tmi.Tag.ToString() != "add")
                            tmi.Enabled = false;
                        else
                            tmi.Enabled = true;
                    }
                }
            }
        }

        private void toolStripMenuItemEnable_Click(object sender, EventArgs e)
        {
            // Only the alarm object's Enabled flag changes here. Unlike Set and Clear, no GEM
            // controller call is made.
            foreach (ListViewItem lvi in this.listViewAlarm.SelectedItems)
            {
                Alarm alarm = (Alarm)lvi.Tag;
                alarm.Enabled = true;
            }
            FillAlarmList();
        }

        private void toolStripMenuItemDisable_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in this.listViewAlarm.SelectedItems)
            {
                Alarm alarm = (Alarm)lvi.Tag;
                alarm.Enabled = false;
            }
            FillAlarmList();
        }

        /// <summary>
        /// Menu clicks go through the virtual On* methods, which by default call the matching
        /// button handler. The buttons are wired straight to their handlers, so overriding an On*
        /// method changes the menu action only.
        /// </summary>
        private void ToolStripMenuItemSet_Click(object sender, EventArgs e)
        {
            OnSetEvent(sender, e);
        }

        private void ToolStripMenuItemClear_Click(object sender, EventArgs e)
        {
            OnClearEvent(sender, e);
        }

        private void ToolStripMenuItemAdd_Click(object sender, EventArgs e)
        {
            OnAddEvent(sender, e);
        }

        private void ToolStripMenuItemDelete_Click(object sender, EventArgs e)
        {
            OnDeleteEvent(sender, e);
        }

        private void ToolStripMenuItemEdit_Click(object sender, EventArgs e)
        {
            OnEditEvent(sender, e);
        }

        /// <summary>
        /// With TwoClick activation set in the designer, this fires on the second click of an item.
        /// In read-only mode it does nothing.
        /// </summary>
        private void listViewAlarm_ItemActivate(object sender, EventArgs e)
        {
            if (Program.ReadOnly)
                return;
            OnEditEvent(sender, e);
        }

        protected virtual void OnSetEvent(object sender, EventArgs e)
        {
            this.buttonSet_Click(sender, e);
        }

        protected virtual void OnClearEvent(object sender, EventArgs e)
        {
            this.buttonClear_Click(sender, e);
        }
        protected virtual void OnAddEvent(object sender, EventArgs e)
        {
            this.buttonAdd_Click(sender, e);
        }

        protected virtual void OnEditEvent(object sender, EventArgs e)
        {
            this.buttonEdit_Click(sender, e);
        }

        protected virtual void OnDeleteEvent(object sender, EventArgs e)
        {
            this.buttonDelete_Click(sender, e);
        }

        protected virtual void OnAddEventToAlarm(object sender, EventArgs e)
        {
            this.buttonAddEventToAlarm_Click(sender, e);
        }

        protected virtual void OnDeleteEventFromAlarm(object sender, EventArgs e)
        {
            this.buttonDeleteEventFromAlarm_Click(sender, e);
        }

        private void addEventToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OnAddEventToAlarm(sender, e);
        }

        private void listViewAlarm_SelectedIndexChanged(object sender, EventArgs e)
        {
            // FillEventList clears the lower list each time, so with several alarms selected it
            // shows the events of the last one. When the selection becomes empty, the loop doesn't
            // run and the previous events stay listed.
            foreach (ListViewItem lvi in this.listViewAlarm.SelectedItems)
            {
                Alarm alarm = (Alarm)lvi.Tag;
                FillEventList(alarm);
            }
        }

        private void FillEventList(Alarm alarm)
        {
            // This produces at most two rows: the set link first, then the clear link. A link
            // whose id is not a key of EventCollection is left out rather than raising an error.
            listViewAlarmEvents.Items.Clear();
            if (alarm.EventSet != null && MainForm.GetInstace().EqConfig.EventCollection.ContainsKey(alarm.EventSet))
            {
                CollectionEvent ce = MainForm.GetInstace().EqConfig.EventCollection[alarm.EventSet];
                ListViewItem lvi = new ListViewItem(ce.Name);
                // The CollectionEvent kept in Tag is what the delete handler compares against the
                // alarm's links.
                lvi.Tag = ce;
                lvi.SubItems.Add(ce.EcId.ToString());
                lvi.SubItems.Add("Alarm is set");
                listViewAlarmEvents.Items.Add(lvi);
            }
            if (alarm.EventClear != null && MainForm.GetInstace().EqConfig.EventCollection.ContainsKey(alarm.EventClear))
            {
                CollectionEvent ce = MainForm.GetInstace().EqConfig.EventCollection[alarm.EventClear];
                ListViewItem lvi = new ListViewItem(ce.Name);
                lvi.Tag = ce;
                lvi.SubItems.Add(ce.EcId.ToString());
                lvi.SubItems.Add("Alarm is cleared");
                listViewAlarmEvents.Items.Add(lvi);
            }
        }

        private void buttonAddEventToAlarm_Click(object sender, EventArgs e)
        {
            if (this.listViewAlarm.SelectedItems.Count == 0)
            {
                MessageBox.Show("No Item(s) selected!");
                return;
            }
            foreach (ListViewItem lvi in this.listViewAlarm.SelectedItems)
            {
                Alarm alarm = (Alarm)lvi.Tag;
                AddEventToAlarmForm form = new AddEventToAlarmForm(alarm);
                // An alarm with both links filled gets the message and no dialog; with one or none
                // filled, the dialog opens. The dialog object is built before this check either
                // way.
                if (alarm.EventClear != null && alarm.EventSet != null)
                    MessageBox.Show("You cannot add more than two events to an alarm");
                else
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // Every event picked writes the slot chosen by EventStatus,
                            // overwriting any existing link there. If several are picked, only the
                            // last one stays.
                            foreach (ListViewItem selectedLvi in form.SelectedItems)
                            {
                                if (form.EventStatus == AlarmEvent.EVENT_SET)
                                    alarm.EventSet = ((CollectionEvent)(selectedLvi.Tag)).EcId;
                                else if (form.EventStatus == AlarmEvent.EVENT_CLEAR)
                                    alarm.EventClear = ((CollectionEvent)(selectedLvi.Tag)).EcId;
                            }
                            FillEventList(alarm);
                        }
                        catch 
                        {
                            MessageBox.Show("Invalid event");
                        }
                    }
                }
            }
        }

        private void buttonDeleteEventFromAlarm_Click(object sender, EventArgs e)
        {
            if (this.listViewAlarm.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Are you sure to delete the selected event(s) from alarm?", "Warning", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                // FillEventList clears the event list, which also empties its selection. As a
                // result, only the first selected alarm has links removed; later alarms are just
                // redrawn.
                foreach (ListViewItem selectedLvi in this.listViewAlarm.SelectedItems)
                {
                    Alarm alarm = (Alarm)selectedLvi.Tag;

                    // Each selected row of the event list is unlinked. A row that does
                    // not match EventSet is treated as the clear event.
                    foreach (ListViewItem lvi in this.listViewAlarmEvents.SelectedItems)
                    {
                        CollectionEvent ce = (CollectionEvent)lvi.Tag;
                        if (alarm.EventSet == ce.EcId)
                            alarm.EventSet = null;
                        else
                            alarm.EventClear = null;
                    }
                    FillEventList(alarm);
                }
            }
            else
            {
                MessageBox.Show("No Item(s) selected!");
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // The configuration is updated from the service first and the list is built after, so
            // rows and their Tag objects come from the collection as it stands after the update.
            // The event list is not refilled here.
            MainForm.GetInstace().UpdateEqConfigFromService();
            FillAlarmList();
        }   
    }
}
