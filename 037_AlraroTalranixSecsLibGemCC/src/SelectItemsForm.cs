using System.Collections.Generic;
using System.Windows.Forms;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Base of the dialogs that pick configuration items from a list; each row's Tag holds the
    /// item.
    /// </summary>
    public class SelectItemsForm : GemCcDialog
    {
        protected readonly ListView listView;

        public SelectItemsForm(string title, params string[] columns)
        {
            Text = title;
            listView = AddRow(null, new ListView { View = View.Details, FullRowSelect = true, GridLines = true, Height = 220 });
            foreach (string column in columns)
                listView.Columns.Add(column, 180);
        }

        protected void AddItem(object tag, params string[] texts)
        {
            listView.Items.Add(new ListViewItem(texts) { Tag = tag });
        }

        public ListView.SelectedListViewItemCollection SelectedItems
        {
            get { return listView.SelectedItems; }
        }
    }

    /// <summary>
    /// Picks event reports to link to a collection event.
    /// </summary>
    public class AddReportToEventForm : SelectItemsForm
    {
        public AddReportToEventForm() : base("Add report to event", "Report ID", "Report Name")
        {
            foreach (var er in MainForm.GetInstace().EqConfig.EventReportCollection.Values)
                AddItem(er, er.RptId.Value.ToString(), er.Description);
        }
    }

    /// <summary>
    /// Picks variables to add to an event report.
    /// </summary>
    public class AddVariableToReportForm : SelectItemsForm
    {
        public AddVariableToReportForm() : base("Add variable to report", "Variable ID", "Variable Name")
        {
            foreach (var vi in MainForm.GetInstace().EqConfig.VariableCollection.Values)
                AddItem(vi, vi.VId.Value.ToString(), vi.Name);
        }
    }

    /// <summary>
    /// Picks a collection event to report when the alarm is set or when it is cleared; a link
    /// the alarm already has cannot be chosen again.
    /// </summary>
    public class AddEventToAlarmForm : SelectItemsForm
    {
        private readonly RadioButton radioSet;
        private readonly RadioButton radioClear;

        public AddEventToAlarmForm(Gem.DataCollection.Alarm alarm) : base("Add event to alarm", "Event", "CEID")
        {
            foreach (var ce in MainForm.GetInstace().EqConfig.EventCollection.Values)
                AddItem(ce, ce.Name, ce.EcId.Value.ToString());
            listView.MultiSelect = false;
            radioSet = AddRow(null, new RadioButton { Text = "Alarm is set", Enabled = alarm.EventSet == null });
            radioClear = AddRow(null, new RadioButton { Text = "Alarm is cleared", Enabled = alarm.EventClear == null });
            (radioSet.Enabled ? radioSet : radioClear).Checked = true;
        }

        public AlarmForm.AlarmEvent EventStatus
        {
            get
            {
                if (radioSet.Checked && radioSet.Enabled) return AlarmForm.AlarmEvent.EVENT_SET;
                if (radioClear.Checked && radioClear.Enabled) return AlarmForm.AlarmEvent.EVENT_CLEAR;
                return AlarmForm.AlarmEvent.NO_EVENT;
            }
        }
    }
}
