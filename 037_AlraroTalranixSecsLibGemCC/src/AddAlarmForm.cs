using System.Windows.Forms;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Enters an alarm's ALID, text and enabled flag.
    /// </summary>
    public class AddAlarmForm : GemCcDialog
    {
        private readonly TextBox textBoxId;
        private readonly TextBox textBoxDescription;
        private readonly CheckBox checkBoxEnabled;

        public AddAlarmForm()
        {
            Text = "Add Alarm";
            // The ALID comes back as the raw text entered; this form does no numeric check.
            textBoxId = AddRow("ALID", new TextBox());
            textBoxDescription = AddRow("Description", new TextBox());
            // The checkbox row has no label, and a new alarm starts enabled.
            checkBoxEnabled = AddRow(null, new CheckBox { Text = "Enabled", Checked = true });
        }

        public string Id
        {
            get { return textBoxId.Text; }
            set { textBoxId.Text = value; }
        }

        public string Description
        {
            get { return textBoxDescription.Text; }
            set { textBoxDescription.Text = value; }
        }

        public bool AlarmEnabled
        {
            get { return checkBoxEnabled.Checked; }
            set { checkBoxEnabled.Checked = value; }
        }
    }
}
