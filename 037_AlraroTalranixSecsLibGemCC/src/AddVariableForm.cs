using System;
using System.Windows.Forms;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Enters a status variable, data variable or equipment constant: ID, name, unit, SECS-II
    /// format (the element format too for a list) and value, the GEM qualifier and limits. In
    /// read-only mode it only shows them.
    /// </summary>
    public class AddVariableForm : GemCcDialog
    {
        /// <summary>
        /// SECS-II item formats by type descriptor.
        /// </summary>
        internal static readonly object[] Formats = { "A", "B", "BOOLEAN", "C2", "F4", "F8", "I1", "I2", "I4", "I8", "U1", "U2", "U4", "U8", "L" };

        private readonly TextBox textBoxId;
        private readonly TextBox textBoxDescription;
        private readonly TextBox textBoxUnit;
        private readonly ComboBox comboBoxFormat;
        private readonly ComboBox comboBoxFormatList;
        private readonly TextBox textBoxValue;
        private readonly ComboBox comboBoxGemType;
        private readonly CheckBox checkBoxMinMax;
        private readonly TextBox textBoxMin;
        private readonly TextBox textBoxMax;

        public AddVariableForm(Type variableClass, GemVariableItem qualifier)
        {
            // Any type other than StatusVariable or DataVariable is titled as an equipment
            // constant.
            Text = "Add " + (variableClass == typeof(StatusVariable) ? "Status Variable"
                : variableClass == typeof(DataVariable) ? "Data Variable" : "Equipment Constant");
            textBoxId = AddRow("ID", new TextBox());
            textBoxDescription = AddRow("Name", new TextBox());
            textBoxUnit = AddRow("Unit", new TextBox());
            comboBoxFormat = AddRow("Format", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            // Used for the element format when Format is L. It still gets the same items and a U4
            // default otherwise.
            comboBoxFormatList = AddRow("List element format", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            textBoxValue = AddRow("Value", new TextBox());
            // Disabled, so the qualifier is the one passed to the constructor and cannot be
            // changed here.
            comboBoxGemType = AddRow("GEM variable", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false });
            checkBoxMinMax = AddRow(null, new CheckBox { Text = "Check minimum and maximum" });
            textBoxMin = AddRow("Minimum", new TextBox());
            textBoxMax = AddRow("Maximum", new TextBox());

            comboBoxFormat.Items.AddRange(Formats);
            comboBoxFormatList.Items.AddRange(Formats);
            // Items are enum names, so GemType can select by value.ToString() and read back with
            // Enum.Parse.
            comboBoxGemType.Items.AddRange(Array.ConvertAll(Enum.GetNames(typeof(GemVariableItem)), n => (object)n));
            Format = "U4";
            FormatList = "U4";
            GemType = qualifier;
            // Hiding OK in read-only mode leaves the dialog for showing values only.
            buttonOk.Visible = !Program.ReadOnly;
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

        public string Unit
        {
            get { return textBoxUnit.Text; }
            set { textBoxUnit.Text = value; }
        }

        public string Value
        {
            get { return textBoxValue.Text; }
            set { textBoxValue.Text = value; }
        }

        public string Format
        {
            get { return (string)comboBoxFormat.SelectedItem; }
            set { comboBoxFormat.SelectedItem = value; }
        }

        public string FormatList
        {
            get { return (string)comboBoxFormatList.SelectedItem; }
            set { comboBoxFormatList.SelectedItem = value; }
        }

        public GemVariableItem GemType
        {
            // Enum.Parse throws on a null selection. The selection stays null if the constructor's
            // qualifier has no enum name.
            get { return (GemVariableItem)Enum.Parse(typeof(GemVariableItem), (string)comboBoxGemType.SelectedItem); }
            set { comboBoxGemType.SelectedItem = value.ToString(); }
        }

        public bool MinMaxEnabled
        {
            get { return checkBoxMinMax.Checked; }
            set { checkBoxMinMax.Checked = value; }
        }

        /// <summary>
        /// Kept as plain text and not checked here, whatever MinMaxEnabled says.
        /// </summary>
        public string MinValue
        {
            get { return textBoxMin.Text; }
            set { textBoxMin.Text = value; }
        }

        public string MaxValue
        {
            get { return textBoxMax.Text; }
            set { textBoxMax.Text = value; }
        }
    }
}
