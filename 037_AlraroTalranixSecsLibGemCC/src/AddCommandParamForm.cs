using System.Windows.Forms;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Enters a remote command parameter's name (CPNAME) and value format.
    /// </summary>
    public class AddCommandParamForm : GemCcDialog
    {
        private readonly TextBox textBoxName;
        private readonly ComboBox comboBoxFormat;

        public AddCommandParamForm()
        {
            Text = "Add command parameter";
            textBoxName = AddRow("Name", new TextBox());
            comboBoxFormat = AddRow("Format", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            // The SECS-II format list is shared with AddVariableForm, so both dialogs offer the
            // same choices, including L.
            comboBoxFormat.Items.AddRange(AddVariableForm.Formats);
            // Defaults to A. Because the drop-down list accepts no free text, Format stays one of
            // the listed names.
            comboBoxFormat.SelectedItem = "A";
        }

        public string ParameterName
        {
            get { return textBoxName.Text; }
        }

        public string Format
        {
            get { return (string)comboBoxFormat.SelectedItem; }
        }
    }
}
