using System.Drawing;
using System.Windows.Forms;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Base of the GemCC edit dialogs: labelled rows above an OK (renamable to "Apply") and a
    /// Cancel button.
    /// </summary>
    public class GemCcDialog : Form
    {
        protected readonly Button buttonOk = new Button();
        private readonly Button buttonCancel = new Button();
        private int nextTop = 12;

        public GemCcDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            buttonOk.Text = "Add";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            PlaceButtons();
        }

        /// <summary>
        /// The text of the OK button ("Add", or "Apply" when editing).
        /// </summary>
        public string ButtonName
        {
            get { return buttonOk.Text; }
            set { buttonOk.Text = value; }
        }

        /// <summary>
        /// Adds a row; a control taller than a text box gets its own height.
        /// </summary>
        protected T AddRow<T>(string label, T control) where T : Control
        {
            if (label != null)
                Controls.Add(new Label { Text = label, Location = new Point(12, nextTop + 3), AutoSize = true });
            control.Location = new Point(label == null ? 12 : 140, nextTop);
            control.Width = label == null ? 376 : 248;
            Controls.Add(control);
            nextTop += control.Height + 8;
            PlaceButtons();
            return control;
        }

        private void PlaceButtons()
        {
            buttonOk.Location = new Point(232, nextTop + 4);
            buttonCancel.Location = new Point(313, nextTop + 4);
            ClientSize = new Size(400, nextTop + 40);
        }
    }
}
