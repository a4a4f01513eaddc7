using System;
using System.Windows.Forms;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Enters a collection event's CEID, name and enabled flag. The GEM qualifier of the event is
    /// shown; it can be chosen only while the qualifier is not read-only.
    /// </summary>
    public class AddEventForm : GemCcDialog
    {
        private readonly NumericUpDown numericId;
        private readonly TextBox textBoxDescription;
        private readonly ComboBox comboBoxQualifier;
        private readonly CheckBox checkBoxEnabled;

        public AddEventForm(CollectionEvent ce)
        {
            Text = "Add Event";
            // Maximum is raised so any uint CEID fits. Minimum keeps its default of 0, so the cast
            // to uint in Id stays in range.
            numericId = AddRow("CEID", new NumericUpDown { Maximum = uint.MaxValue });
            textBoxDescription = AddRow("Name", new TextBox());
            comboBoxQualifier = AddRow("Qualifier", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            checkBoxEnabled = AddRow(null, new CheckBox { Text = "Enabled" });
            // Items are enum names, not values, because the selection below is made with
            // ce.Qualifier.ToString().
            comboBoxQualifier.Items.AddRange(Array.ConvertAll(Enum.GetNames(typeof(GemCollectionEvent)), n => (object)n));

            // A null EcId shows as 0.
            numericId.Value = ce.EcId == null ? 0 : ce.EcId.Value;
            textBoxDescription.Text = ce.Name;
            comboBoxQualifier.SelectedItem = ce.Qualifier.ToString();
            checkBoxEnabled.Checked = ce.Enabled;
        }

        public string EditButtonName
        {
            get { return ButtonName; }
            set { ButtonName = value; }
        }

        public uint Id
        {
            get { return (uint)numericId.Value; }
        }

        public string Description
        {
            get { return textBoxDescription.Text; }
        }

        public bool EventEnabled
        {
            get { return checkBoxEnabled.Checked; }
        }

        /// <summary>
        /// While disabled, the box still shows the qualifier but cannot be changed.
        /// </summary>
        public void SetQualifierReadOnly()
        {
            comboBoxQualifier.Enabled = false;
        }

        public void ResetQualifierReadOnly()
        {
            comboBoxQualifier.Enabled = true;
        }
    }
}
