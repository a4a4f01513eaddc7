using System.Windows.Forms;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Enters a remote command's name, description and whether it needs Online Remote.
    /// </summary>
    public class AddRemoteCommandForm : GemCcDialog
    {
        private readonly TextBox textBoxName;
        private readonly TextBox textBoxDescription;
        private readonly CheckBox checkBoxRemote;

        public AddRemoteCommandForm()
        {
            Text = "Add remote command";
            // RCMD is returned as the raw text entered.
            textBoxName = AddRow("Command (RCMD)", new TextBox());
            textBoxDescription = AddRow("Description", new TextBox());
            // IsRemote reflects this box, which starts unchecked, so a new command defaults to
            // Online Local.
            checkBoxRemote = AddRow(null, new CheckBox { Text = "Allowed in Online Remote only (else Online Local)" });
        }

        public string CommandName
        {
            get { return textBoxName.Text; }
            set { textBoxName.Text = value; }
        }

        public string Description
        {
            get { return textBoxDescription.Text; }
            set { textBoxDescription.Text = value; }
        }

        public bool IsRemote
        {
            get { return checkBoxRemote.Checked; }
            set { checkBoxRemote.Checked = value; }
        }
    }
}
