using System.Windows.Forms;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Enters an event report's RPTID and description.
    /// </summary>
    public class AddReportForm : GemCcDialog
    {
        private readonly TextBox textBoxId;
        private readonly TextBox textBoxDescription;

        public AddReportForm()
        {
            Text = "Add Event Report";
            // The RPTID is returned as raw text. Unlike the CEID in AddEventForm, no numeric
            // control bounds it.
            textBoxId = AddRow("Report ID", new TextBox());
            textBoxDescription = AddRow("Description", new TextBox());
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
    }
}
